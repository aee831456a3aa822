/*
 * Unit tests of the shared patcher data types, each pinning behaviour with concrete examples. They
 * cover how Product.GetVersion combines its flags, the web and driver-rule string formats,
 * splitting a launch command, and manifest checks on real temp files. They also cover version
 * sizes and labels, hosts, install keys, request hashes, game icons, bans, address ranges,
 * password forms and install records. Most tests assert exact outputs, so a changed format or pick
 * order fails here first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Xunit;
using Zenlefen.Patcher.Data;
using Zenlefen.Utilities;

public class DataLibraryTests
{
    /// <summary>
    /// Builds an executable version that is by default live, enabled for all clients and in product
    /// 5, so each test changes only the fields it examines.
    /// </summary>
    static VersionInfo V(ulong number, bool live = true, bool newInstall = false, ulong from = 0,
        VersionInfo.ENABLE_MODE mode = VersionInfo.ENABLE_MODE.ALL_CLIENTS, int productID = 5)
    {
        return new VersionInfo
        {
            ProductID = productID, VersionNumber = number, IsLive = live, NewInstall = newInstall,
            PatchFromVersionNumber = from, EnableMode = mode, Status = VersionInfo.STATUS.EXECUTABLE
        };
    }

    [Fact]
    public void GetVersionAppliesEachFlag()
    {
        Product p = new Product { ProductID = 5 };
        p.AddVersion(V(30, newInstall: true));
        p.AddVersion(V(10));
        p.AddVersion(V(20, from: 10));
        p.AddVersion(V(40, live: false));

        // Flags of 0 apply no filter and give the highest number, 40, even though it is not live.
        // LIVE drops 40 and gives 30.
        Assert.Equal(40UL, p.GetVersion((VERSIONTYPE)0).VersionNumber);
        Assert.Equal(30UL, p.GetVersion(VERSIONTYPE.LIVE).VersionNumber);
        // OLDEST turns the pick to the lowest live number, 10. PATCH gives 20, the version with a
        // PatchFromVersionNumber, and NEW_INSTALL gives 30, the only version marked for new
        // installs.
        Assert.Equal(10UL, p.GetVersion(VERSIONTYPE.LIVE | VERSIONTYPE.OLDEST).VersionNumber);
        Assert.Equal(20UL, p.GetVersion(VERSIONTYPE.LIVE | VERSIONTYPE.PATCH).VersionNumber);
        Assert.Equal(30UL, p.GetVersion(VERSIONTYPE.NEW_INSTALL).VersionNumber);
        // With 10 as the second argument the answer is 20, the version patching from 10. With 10
        // as the third argument the answer is 10 itself.
        Assert.Equal(20UL, p.GetVersion(VERSIONTYPE.LIVE, 10).VersionNumber);
        Assert.Equal(10UL, p.GetVersion(VERSIONTYPE.LIVE, 0, 10).VersionNumber);

        // Marking 30 out of date removes it from RUNNABLE, and LiveVersionNumber(0) follows the
        // same pick, giving 20.
        p.GetVersion(30UL).OutOfDate = true;
        Assert.Equal(20UL, p.GetVersion(VERSIONTYPE.RUNNABLE).VersionNumber);
        Assert.Equal(20UL, p.LiveVersionNumber(0));

        // Putting 20's effective date a day ahead and making 30 obsolete leaves 10 as the only
        // live version in effect now.
        p.GetVersion(20UL).EffectiveDateGMT = DateTime.UtcNow.AddDays(1);
        p.GetVersion(30UL).IsObsolete = true;
        Assert.Equal(10UL, p.GetVersion(VERSIONTYPE.LIVE | VERSIONTYPE.EFFECTIVE_NOW).VersionNumber);

        // NON_TEST_ENABLED rejects both a test-clients-only version and a disabled one, so again
        // only 10 qualifies. No version is imported, and an empty product gives null rather than
        // throwing.
        p.GetVersion(30UL).EnableMode = VersionInfo.ENABLE_MODE.TEST_CLIENTS;
        p.GetVersion(20UL).EnableMode = VersionInfo.ENABLE_MODE.DISABLED;
        Assert.Equal(10UL, p.GetVersion(VERSIONTYPE.LIVE | VERSIONTYPE.NON_TEST_ENABLED).VersionNumber);
        Assert.Null(p.GetVersion(VERSIONTYPE.IMPORTED));
        Assert.Null(new Product().GetVersion(VERSIONTYPE.LIVE));
    }

    [Fact]
    public void Debug1SkipsTheTwoNamedVersionsOfProduct307()
    {
        Product p = new Product { ProductID = 307 };
        p.AddVersion(V(1000247700000, productID: 307));
        p.AddVersion(V(1000247800001, productID: 307));
        // Plain LIVE picks the higher number, 1.0.2478.1. With DEBUG_1 that version is skipped for
        // product 307, and LiveVersionNumber(0) is expected to skip it too.
        Assert.Equal(1000247800001UL, p.GetVersion(VERSIONTYPE.LIVE).VersionNumber);
        Assert.Equal(1000247700000UL, p.GetVersion(VERSIONTYPE.LIVE | VERSIONTYPE.DEBUG_1).VersionNumber);
        Assert.Equal(1000247700000UL, p.LiveVersionNumber(0));
        // Once Versions[0] is no longer live, LiveVersionNumber gives 0 rather than falling back
        // to the remaining live version.
        p.Versions[0].IsLive = false;
        Assert.Equal(0UL, p.LiveVersionNumber(0));
    }

    [Fact]
    public void SteamBlockAndProductLookups()
    {
        Product p = new Product { ProductID = 8, GameID = 2 };
        p.AddVersion(V(10));
        p.AddVersion(V(20));
        // Only 20 needs the block, so a block exists after 10 but not after 20 itself.
        p.GetVersion(20UL).SetDBRequireSteamToPatch(true);
        Assert.True(p.SteamBlockExistsAfter(10));
        Assert.False(p.SteamBlockExistsAfter(20));

        var products = new[] { p, new Product { ProductID = 9, GameID = 3 }, new Product { ProductID = 10, GameID = 2 } };
        Assert.Same(products[1], Product.FindByID(9, products));
        Assert.Null(Product.FindByID(11, products));
        // Filtering by game keeps products 8 and 10 in input order. VersionInfo.FindByID matches
        // the default database id 0, so with the first version skipped it returns the second.
        Assert.Equal(new[] { 8, 10 }, Product.FilterProductsByGameID(2, products).Select(x => x.ProductID));
        Assert.Same(p.Versions[1], VersionInfo.FindByID(0, p.Versions.Skip(1)));
    }

    [Fact]
    public void WebSerializeRoundTripsAndDropsZeroVersions()
    {
        var status = new Dictionary<int, Product.LOCAL_STATUS> { { 5, Product.LOCAL_STATUS.INSTALLED_READY }, { 7, Product.LOCAL_STATUS.NOT_INSTALLED } };
        var versions = new Dictionary<int, ulong> { { 5, 42 } };
        string s = Product.WebSerialize(status, versions);
        // Each product is written as its ID, status number and version, each followed by A:
        // product 5 gives 5A5A42A and product 7 gives 7A1A0A.
        Assert.Equal("5A5A42A7A1A0A", s);

        Dictionary<int, Product.LOCAL_STATUS> status2;
        Dictionary<int, ulong> versions2;
        Product.WebDeserialize(s, out status2, out versions2);
        // A version of 0 is written but not read back, so versions2 holds only product 5 and
        // equals an input that never had 7.
        Assert.Equal(status, status2);
        Assert.Equal(versions, versions2);

        // The x where a number belongs fails the parse, and the failure surfaces as a plain
        // Exception whose message quotes the whole input.
        Exception e = Assert.Throws<Exception>(() => Product.WebDeserialize("5AxA1A", out status2, out versions2));
        Assert.StartsWith("WebDeserialize n=0, (5AxA1A)", e.Message);
    }

    [Fact]
    public void DriverRulesParseCompareAndExplain()
    {
        // A rule is six caret-separated fields, among them the comparison and the version 1.2.9.
        // ToString rebuilds exactly the same text.
        DriverEnforce d = DriverEnforce.Parse("NV^Video driver^GreaterOrEqual^HKLM\\x^1.2.9^http://example.test/d");
        Assert.Equal("NV^Video driver^GreaterOrEqual^HKLM\\x^1.2.9^http://example.test/d", d.ToString());
        // Versions compare part by part as numbers, so 1.2.10 beats 1.2.9 even though it sorts
        // lower as text. 1.3 beta passes on its leading parts, and null never meets a rule.
        Assert.True(d.MeetsRule("1.2.10"));
        Assert.True(d.MeetsRule("1.3 beta"));
        Assert.False(d.MeetsRule("1.2.8"));
        Assert.False(d.MeetsRule(null));
        // 9 against 10 confirms the numeric order, since as strings 10 would sort before 9.
        Assert.True(new DriverEnforce { Version = "9" }.MeetsRule("10"));
        Assert.Contains("Your version is not at least v 1.2.9.", d.ErrorString);

        d.Version = "1.2";
        d.Type = DriverEnforce.TYPE.Equal;
        // Equal treats missing parts as zero, so 1.2 matches 1.2.0 but not 1.2.1.
        Assert.True(d.MeetsRule("1.2.0"));
        Assert.False(d.MeetsRule("1.2.1"));
        Assert.Contains("does not match v 1.2.", d.ErrorString);

        d.Type = DriverEnforce.TYPE.NotEqual;
        // A version that is not numeric still compares, so abd differs from the known bad abc and
        // passes.
        d.Version = "abc";
        Assert.True(d.MeetsRule("abd"));
        Assert.False(d.MeetsRule("abc"));
        Assert.Contains("known bad number v abc.", d.ErrorString);

        // Fewer than six fields throw IndexOutOfRangeException on Parse. Inside TwitterURL,
        // though, a broken entry between | separators is passed over, leaving two rules.
        Assert.Throws<IndexOutOfRangeException>(() => DriverEnforce.Parse("A^B^Equal"));
        Product p = new Product { TwitterURL = d + "|broken|" + d };
        Assert.Equal(2, p.DriverRules.Count);
        // Assigning DriverRules writes the rules back into TwitterURL as the same text.
        p.DriverRules = new List<DriverEnforce> { d };
        Assert.Equal(d.ToString(), p.TwitterURL);
    }

    [Fact]
    public void WindowUrlSettings()
    {
        Product p = new Product { UserWindowURL = "true|http://example.test/a.mp4,short,http://example.test/b.mp4" };
        // Before the | is the injection flag, and after it a comma list of video URLs from which
        // the short entry is dropped.
        Assert.True(p.UseSecurityInjection);
        Assert.Equal(new[] { "http://example.test/a.mp4", "http://example.test/b.mp4" }, p.VideoURLs);
        // Setting the flag rewrites the whole value as False| and loses the video list.
        p.UseSecurityInjection = false;
        Assert.Equal("False|", p.UserWindowURL);
        Assert.Empty(p.VideoURLs);
        // Only true is accepted, and without a | even true reads as false. An unset value gives an
        // empty video list, not null.
        Assert.False(new Product { UserWindowURL = "maybe|x" }.UseSecurityInjection);
        Assert.False(new Product { UserWindowURL = "true" }.UseSecurityInjection);
        Assert.Empty(new Product().VideoURLs);
    }

    [Fact]
    public void LaunchCommandParts()
    {
        VersionInfo v = new VersionInfo { ProductID = 5, CommandLine = "\"C:\\My Games\\g.exe\" -a -b {bin}" };
        // A quoted executable keeps its quotes. The {bin} token becomes the working directory and
        // leaves its surrounding spaces in the arguments.
        Assert.Equal("\"C:\\My Games\\g.exe\"", v.ExecutableName);
        Assert.Equal("bin", v.RelativeWorkingDirectory);
        Assert.Equal(" -a -b ", v.GetArgumentsForCommandLine("esp"));
        v.Product = new Product { OptionalCommandLine = "-x -benchmark" };
        // The product's optional line is appended after a space with -benchmark taken out, and the
        // language esp is added as -LANGUAGE=ESL.
        Assert.Equal(" -a -b  -x  -LANGUAGE=ESL", v.GetArgumentsForCommandLine("esp"));
        v.Product.OptionalCommandLine = "-language=DEU";
        // When the optional line already has a -language switch, no language switch is added for
        // brp.
        Assert.Equal(" -a -b  -language=DEU", v.GetArgumentsForCommandLine("brp"));

        v.CommandLine = "game.exe -host=1";
        Assert.Equal("game.exe", v.ExecutableName);
        // Without a brace token there is no working directory. A null command line gives
        // ERRORNOTFOUND and empty arguments.
        Assert.Null(v.RelativeWorkingDirectory);
        v.CommandLine = "game.exe";
        Assert.Equal("game.exe", v.ExecutableName);
        v.CommandLine = null;
        Assert.Equal("ERRORNOTFOUND", v.ExecutableName);
        Assert.Equal("", v.GetArgumentsForCommandLine("ENG"));
    }

    static string NewDir()
    {
        // A fresh GUID-named folder in the temp path, so the tests never touch each other's files.
        string dir = Path.Combine(Path.GetTempPath(), "zlf" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    static VersionInfo.MANIFEST_ENTRY Entry(string dir, string name, string content)
    {
        string full = Path.Combine(dir, name);
        File.WriteAllText(full, content);
        // The MD5 is taken from the file as first written, so any later change to the file shows
        // as a mismatch.
        return new VersionInfo.MANIFEST_ENTRY { Filename = name, FullPathFilename = full, MD5 = ZenlefenUtils.MD5FileHash(full) };
    }

    [Fact]
    public void ValidateManifestListsMissingAndAlteredFiles()
    {
        string dir = NewDir();
        VersionInfo v = new VersionInfo { DerivedManifest = new Dictionary<string, VersionInfo.MANIFEST_ENTRY>() };
        v.DerivedManifest["a"] = Entry(dir, "a.txt", "alpha");
        v.DerivedManifest["b"] = Entry(dir, "b.txt", "beta");
        v.DerivedManifest["c"] = Entry(dir, "c.txt", "gamma");
        // After these two steps, a is intact, b is altered and c is missing.
        File.WriteAllText(Path.Combine(dir, "b.txt"), "changed");
        File.Delete(Path.Combine(dir, "c.txt"));

        double progress = 0.5;
        int pauses = 0;
        // Starting at 0.5 with a weight of 0.5, the pause callback is handed 1 for each of the
        // three entries, and progress is expected to end at 0.5 + 0.5 * 12 / 13.
        List<string> bad = v.ValidateManifest(dir, ref progress, 0.5, x => pauses += x, 1, () => false);
        // Both the altered file and the missing file are reported by file name, in that order.
        Assert.Equal(new[] { "b.txt", "c.txt" }, bad);
        Assert.Equal(3, pauses);
        Assert.Equal(0.5 + 0.5 * 12 / 13, progress, 6);

        // A cancel check that returns true aborts with OperationCanceledException. A version with
        // no manifest is refused with InvalidOperationException.
        Assert.Throws<OperationCanceledException>(() => v.ValidateManifest(dir, ref progress, 1, null, 0, () => true));
        Assert.Throws<InvalidOperationException>(() => new VersionInfo().ValidateManifest(dir, ref progress, 1, null, 0, () => false));
    }

    [Fact]
    public void DeleteDLCFilesRemovesOnlyForDLC()
    {
        string dir = NewDir();
        VersionInfo v = new VersionInfo { DerivedManifest = new Dictionary<string, VersionInfo.MANIFEST_ENTRY>() };
        v.DerivedManifest["a"] = Entry(dir, "a.pak", "a");
        // The file is made read-only so that the later delete must get past that flag.
        File.SetAttributes(Path.Combine(dir, "a.pak"), FileAttributes.ReadOnly);
        Product p = new Product { ProductID = 100001, InstalledVersion = v };
        // A product without a DLCParent refuses and leaves the file in place. Once DLCParent is
        // set, the same call deletes the file, and an empty manifest then raises
        // InvalidDataException.
        Assert.Throws<InvalidOperationException>(() => p.DeleteDLCFiles());
        Assert.True(File.Exists(Path.Combine(dir, "a.pak")));

        p.DLCParent = 5;
        p.DeleteDLCFiles();
        Assert.False(File.Exists(Path.Combine(dir, "a.pak")));
        v.DerivedManifest.Clear();
        Assert.Throws<InvalidDataException>(() => p.DeleteDLCFiles());
    }

    [Fact]
    public void VersionFacts()
    {
        VersionInfo v = V(1000247800001, newInstall: true);
        // 1000247800001 splits into major 1, minor 1000 % 1000 = 0, build 10002478 % 10000 = 2478
        // and revision 1, giving 1.0.2478.1. A small number such as 42 is shown as is.
        Assert.Equal("1.0.2478.1", v.VersionString);
        Assert.Equal("42", V(42).VersionString);

        v.PackageSize = 10 * 1024 * 1024;
        v.TotalSizeOfFiles = 100 * 1024 * 1024;
        // With a 10 MB package and 100 MB of files the need is 2158 MB. Clearing NewInstall lowers
        // it by exactly the 100 MB of files, to 2058.
        Assert.Equal(2158, v.DiskSpaceMBNeeded);
        v.NewInstall = false;
        Assert.Equal(2058, v.DiskSpaceMBNeeded);

        Assert.Equal("ENABLED", v.ShortEnableString());
        v.EnableMode = VersionInfo.ENABLE_MODE.TEST_CLIENTS;
        Assert.Equal("Test Cln", v.ShortEnableString());
        v.EnableMode = VersionInfo.ENABLE_MODE.DISABLED;
        Assert.Equal("Disabled", v.ShortEnableString());
        // The require-to-patch flag shows as EM99 even over Disabled, and Obsolete outranks it in
        // turn.
        v.SetDispatchRequiresSteamToPatch(true);
        Assert.Equal("EM99", v.ShortEnableString());
        v.IsObsolete = true;
        Assert.Equal("Obsolete", v.ShortEnableString());

        // PackageStats is null until assigned, and an assigned entry keeps its MD5 bytes and
        // length.
        Assert.Null(v.PackageStats);
        v.PackageStats = new List<SMD5AndLength> { new SMD5AndLength(new byte[] { 1, 2, 3 }, 77) };
        Assert.Equal(77u, v.PackageStats[0].Length);
        Assert.Equal(new byte[] { 1, 2, 3 }, v.PackageStats[0].MD5);

        VersionInfo c = v.CloneShallow();
        Assert.Equal(v.ToString(), c.ToString());
        Assert.Equal(v.BytesForPackageCRC, c.BytesForPackageCRC);
        // The clone's BytesForPackageCRC equals the source's but is a different array. A blank
        // version clones to an empty array rather than null.
        Assert.NotSame(v.BytesForPackageCRC, c.BytesForPackageCRC);
        Assert.Empty(new VersionInfo().CloneShallow().BytesForPackageCRC);
    }

    [Fact]
    public void HostsOnInternetNeedActiveMeasuredHostsOfTheKind()
    {
        Host flat = new Host { Active = true, Type = (int)Host.TYPE.INDIVIDUAL_FILE };
        Host region = new Host { Active = true, Type = (int)Host.TYPE.REGION };
        Host down = new Host { Active = false, Type = (int)Host.TYPE.REGION };
        region.SetAccessTime(20);
        down.SetAccessTime(20);
        VersionInfo v = new VersionInfo { Hosts = new List<Host> { flat, region, down } };
        // Without the flag, only the active REGION host with an access time counts, and the
        // inactive one is ignored even though it is measured. The flat host counts only after
        // MarkAllFlatHostsAsAvailable.
        Assert.Equal(new[] { region }, v.GetHostsOnInternet(false));
        Assert.False(v.HasAnyHostsOnInternet(true));
        v.MarkAllFlatHostsAsAvailable();
        Assert.Equal(new[] { flat }, v.GetHostsOnInternet(true));
        // After four RecordGoodAccess(false) calls, the region host no longer counts as on the
        // internet.
        for (int i = 0; i < 4; i++)
            region.RecordGoodAccess(false);
        Assert.Empty(v.GetHostsOnInternet(false));
    }

    [Fact]
    public void InstallKeys()
    {
        // Dashes, spaces and dots are removed and letters are upper-cased, leaving 25 characters.
        // Two groups alone are refused.
        Assert.Equal("ABCDE12345FGHIJ67890KLMNO", InstallKey.ValidateAndRemoveSeparators("abcde-12345 fghij.67890-klmno"));
        Assert.Throws<InvalidDataException>(() => InstallKey.ValidateAndRemoveSeparators("abcde-12345"));
        // 200 fixed seeds make the check repeatable: every key is 25 upper-case letters or digits
        // and never has four letters in a row.
        for (int seed = 0; seed < 200; seed++)
        {
            string key = InstallKey.MakeKey(new Random(seed));
            Assert.Matches("^[A-Z0-9]{25}$", key);
            Assert.DoesNotMatch("[A-Z]{4}", key);
        }
    }

    [Fact]
    public void RequestHashDetectsChangedFields()
    {
        HPPJ_REPORT_INSTALL r = new HPPJ_REPORT_INSTALL { SiteID = Guid.NewGuid(), MachineName = "pc", B = new byte[] { 1, 2, 3, 4, 5, 6 } };
        r.SetHash();
        Assert.True(r.HashIsOK);
        // Each change comes after SetHash, and the other field is restored first, so each failing
        // check isolates one field. A change to one byte inside B counts, so the hash covers the
        // array's contents.
        r.MachineName = "pd";
        Assert.False(r.HashIsOK);
        r.MachineName = "pc";
        r.B[0] = 9;
        Assert.False(r.HashIsOK);

        Assert.Equal("Dispatch: NOTHING", new HPREPLY_DISPATCH().ToString());
        HPREPLY_DISPATCH d = new HPREPLY_DISPATCH { Action = HPREPLY_DISPATCH.ACTION.GET, VersionToGet = V(42) };
        Assert.Equal("Dispatch: GET;  P#5 version #42 (dbid=0) EXECUTABLE LIVE", d.ToString());
        d.Action = HPREPLY_DISPATCH.ACTION.META;
        Assert.Throws<NullReferenceException>(() => d.ToString());
        // With one 3-byte meta entry, the text ends in ,3.
        d.Meta = new[] { new byte[3] };
        Assert.EndsWith(",3", d.ToString());
        d = new HPREPLY_DISPATCH { Action = HPREPLY_DISPATCH.ACTION.UPDATE_PRODUCT, UpdatedProduct = new Product { ProductID = 3, Name = "Game" } };
        Assert.Equal("Dispatch: UPDATE_PRODUCT; 3 - Game", d.ToString());
        Assert.Equal("VERSION_CHECK META", new HPPJ_VERSION_CHECK().ToString());
    }

    [Fact]
    public void GameIconHashAndLookup()
    {
        Game g = new Game { ID = 424242, Name = "Game" };
        using (Bitmap bmp = new Bitmap(4, 3))
        {
            bmp.SetPixel(1, 1, Color.Red);
            // Icon is set inside the using block, and IconBytes is expected to keep the picture
            // after the bitmap is disposed. A second Game built from those bytes rebuilds the 4 by
            // 3 image with its red pixel.
            g.Icon = bmp;
        }
        Game copy = new Game { ID = 424243, Name = "Game", IconBytes = g.IconBytes };
        Bitmap back = new Bitmap(copy.Icon);
        Assert.Equal(new Size(4, 3), back.Size);
        Assert.Equal(Color.Red.ToArgb(), back.GetPixel(1, 1).ToArgb());
        using (Bitmap bmp = new Bitmap(2, 2))
            copy.Icon = bmp;
        Assert.Equal(new Size(2, 2), copy.Icon.Size);

        ulong h = Game.Hash(new[] { g });
        // Game.Hash compares icon bytes by content, not by reference, and changes when the name
        // changes or the icon is missing. The ID stays the same in each case, so only one field
        // differs.
        Assert.Equal(h, Game.Hash(new[] { new Game { ID = g.ID, Name = "Game", IconBytes = (byte[])g.IconBytes.Clone() } }));
        Assert.NotEqual(h, Game.Hash(new[] { new Game { ID = g.ID, Name = "Hame", IconBytes = g.IconBytes } }));
        Assert.NotEqual(h, Game.Hash(new[] { new Game { ID = g.ID, Name = "Game" } }));
        Assert.Same(copy, Game.FindByID(424243, new[] { g, copy }));
        // A game without icon bytes returns a null Icon.
        Assert.Null(new Game().Icon);
    }

    [Fact]
    public void BanCidStringAndContains()
    {
        Ban b = new Ban { CIDString = "00112233445566778899aabbccddeeff" };
        // Lower-case hex is accepted and stored upper-case. Contains matches by content, passes
        // over an empty Ban, and treats a null list as no match.
        Assert.True(b.IsValid);
        Assert.Equal("00112233445566778899AABBCCDDEEFF", b.CIDString);
        Assert.True(Ban.Contains(new[] { new Ban(), b }, (byte[])b.HashForCID.Clone()));
        Assert.False(Ban.Contains(new[] { b }, new byte[16]));
        Assert.False(Ban.Contains(null, new byte[16]));
        // An invalid hex digit clears both the hash and the string rather than throwing.
        b.CIDString = "0g";
        Assert.Null(b.HashForCID);
        Assert.Null(b.CIDString);
    }

    [Fact]
    public void AddressRules()
    {
        IPMap m = new IPMap { RangeStart = IPAddress.Parse("10.0.0.5"), RangeEnd = IPAddress.Parse("10.0.1.10") };
        Assert.True(m.ContainsIP(IPAddress.Parse("10.0.0.5")));
        Assert.True(m.ContainsIP(IPAddress.Parse("10.0.1.10")));
        Assert.True(m.ContainsIP(IPAddress.Parse("10.0.0.200")));
        Assert.False(m.ContainsIP(IPAddress.Parse("10.0.0.4")));
        Assert.False(m.ContainsIP(IPAddress.Parse("10.0.1.11")));
        Zone z = new Zone { ZoneID = 1, Description = "eu" };
        // A zone without maps contains no address.
        Assert.False(z.ContainsIP(IPAddress.Parse("10.0.0.5")));
        z.IPMaps = new List<IPMap> { m };
        Assert.True(z.ContainsIP(IPAddress.Parse("10.0.0.5")));

        PingHistory ph = new PingHistory(IPAddress.Parse("10.1.2.3"), 300, 4);
        Assert.Equal(0x0A010203L, ph.IP);
        Assert.Equal(75, ph.AveragePing);
        PingHistory ph3 = new PingHistory(PingHistory.GetHigh3BytesForIP(IPAddress.Parse("10.1.2.3")), 10, 0);
        // GetHigh3BytesForIP drops the last octet, so the address prints as 10.1.2.0.
        Assert.Equal("10.1.2.0", ph3.IPAsString);
        Assert.Equal(0, ph3.AveragePing);

        // An unset IPString gives IPAddress.None, but an unparsable one gives null.
        Assert.Equal(IPAddress.None, new StaggeredDispatch().IPAddr);
        Assert.Equal(IPAddress.Parse("10.1.2.3"), new StaggeredDispatch { IPString = "10.1.2.3" }.IPAddr);
        Assert.Null(new StaggeredDispatch { IPString = "not an address" }.IPAddr);

        // IPAddressConverter writes an address as its dotted string and reads it back. Text that
        // is not an address throws FormatException, and a null address stays null both ways.
        string json = JsonConvert.SerializeObject(new InstallKey { UsedIP = IPAddress.Parse("10.1.2.3") }, new IPAddressConverter());
        Assert.Contains("\"UsedIP\":\"10.1.2.3\"", json);
        Assert.Equal(IPAddress.Parse("10.1.2.3"), JsonConvert.DeserializeObject<InstallKey>(json, new IPAddressConverter()).UsedIP);
        Assert.Throws<FormatException>(() => JsonConvert.DeserializeObject<IPAddress>("\"nope\"", new IPAddressConverter()));
        json = JsonConvert.SerializeObject(new InstallKey(), new IPAddressConverter());
        Assert.Null(JsonConvert.DeserializeObject<InstallKey>(json, new IPAddressConverter()).UsedIP);
    }

    [Fact]
    public void PasswordForms()
    {
        // The server hash is 16 bytes and stays the same for the same name and password. A
        // one-letter change alters it.
        byte[] h = ZenleFenPasswordHash.MakeServerHash("user", "pass");
        Assert.Equal(16, h.Length);
        Assert.Equal(h, ZenleFenPasswordHash.MakeServerHash("user", "pass"));
        Assert.NotEqual(h, ZenleFenPasswordHash.MakeServerHash("user", "pasT"));

        // The command-line form is 64 upper-case hex characters and depends on the 6-byte value
        // passed with it.
        string a = ZenleFenPasswordHash.EncryptPasswordForCommandLine("secret", new byte[] { 1, 2, 3, 4, 5, 6 });
        Assert.Matches("^[0-9A-F]{64}$", a);
        Assert.NotEqual(a, ZenleFenPasswordHash.EncryptPasswordForCommandLine("secret", new byte[] { 1, 2, 3, 4, 5, 7 }));
        Assert.Equal(ZenleFenPasswordHash.EncryptPasswordForCommandLine("secret", null),
            ZenleFenPasswordHash.EncryptPasswordForCommandLine("secret", new byte[6]));
        Assert.Matches("^[0-9A-F]{64}$", ZenleFenPasswordHash.EncryptPasswordForCommandLine("secret"));
    }

    [Fact]
    public void ProbablyQuitBeforePlay()
    {
        DateTime now = DateTime.UtcNow;
        // An uninstall time with step 10 completed counts only when the argument is true.
        Assert.True(new InstallRecord { UninstallTime = now, CompletedStep = 10, LastPing = now }.ProbablyQuitBeforePlay(true));
        Assert.False(new InstallRecord { UninstallTime = now, CompletedStep = 10, LastPing = now }.ProbablyQuitBeforePlay(false));
        // Step 9 with a 5-day-old ping is expected false, while step 7 with a 3-day-old ping is
        // true. A record with no step and an hour-old ping is false.
        Assert.False(new InstallRecord { CompletedStep = 9, LastPing = now.AddDays(-5) }.ProbablyQuitBeforePlay(true));
        Assert.True(new InstallRecord { CompletedStep = 7, LastPing = now.AddDays(-3) }.ProbablyQuitBeforePlay(true));
        Assert.False(new InstallRecord { LastPing = now.AddHours(-1) }.ProbablyQuitBeforePlay(true));
        // At the same ten-hour age, step 5 gives true and step 6 gives false.
        Assert.True(new InstallRecord { CompletedStep = 5, LastPing = now.AddHours(-10) }.ProbablyQuitBeforePlay(true));
        Assert.False(new InstallRecord { CompletedStep = 6, LastPing = now.AddHours(-10) }.ProbablyQuitBeforePlay(true));
    }
}
