/*
 * Describes one product version or patch: its package, enable state, status, hosts and launch
 * command line. Values such as disk space, runnability, executable name and arguments are computed
 * from the stored fields on each call. ValidateManifest requires DerivedManifest to be filled in
 * first. It returns the names of files that are missing, cannot be inspected or fail their MD5
 * check. Host selection reads the reachability kept on the Host objects, and CloneShallow shares
 * those objects by reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zenlefen.Utilities;

namespace Zenlefen.Patcher.Data
{
    [Serializable]
    public class VersionInfo : IComparable<VersionInfo>
    {
        public const int FREE_DISK_MB_MINIMUM = 2048;  
        //  2GB of free space kept as a cushion.
        const long MEGABYTE = (1024L * 1024L);

        public int VersionID;
        public int ProductID;
        [NonSerialized]
        public Product Product;
        public UInt64 VersionNumber;
        public UInt64 PatchFromVersionNumber;
        public bool NewInstall;

        public string PackageFileName;
        public int TotalFiles;
        public int TotalChunkFiles;
        public int FinishedFileCount;

        /// <summary>
        /// Stores ENABLE_MODE as a plain int, and EnableMode casts it, so values outside the enum
        /// still round-trip; ShortEnableString shows them as EM followed by the number.
        /// </summary>
        public int _EnabledMode;
        public DateTime? EnabledTime;
        public DateTime EffectiveDateGMT;

        public long PackageSize;

        /// <summary>
        /// Obsolescence is checked first, so an obsolete version reads Obsolete whatever its mode.
        /// STEAM_MUST_PATCH and any unlisted value fall through to the EM form, e.g. EM99.
        /// </summary>
        public string ShortEnableString()
        {            
            if (this.IsObsolete)
                return "Obsolete";
            
            if (this.EnableMode == ENABLE_MODE.DISABLED)
                return "Disabled";
            else if (this.EnableMode == ENABLE_MODE.TEST_CLIENTS)
                return "Test Cln";
            else if (this.EnableMode == ENABLE_MODE.ALL_CLIENTS)
                return "ENABLED";
            else
                return "EM" + this._EnabledMode;
        }

        [Obsolete]
        public int ChunkSize;

        public String Description;
        public bool IsLive;
        public String CommandLine;
        
        public byte[] BytesForPackageCRC;
        [Obsolete]
        public byte[] BytesForManifest;     // NULL if no manifest
        public long TotalSizeOfFiles;  // used for precisely knowing the diskspace needed
        public UInt64 TotalBytesOfChangedFiles;
        public UInt64 FinishedChangedBytes;
        public bool UseHostsInOrder;
        
        public List<Host> Hosts;

        public string SourceOfInstall; // eg, manually via key entry or steam via steam ID
        
        public string ProductName;

        public String LocalInstallDirectory;
        
        public ENABLE_MODE EnableMode
        {
            get { return (ENABLE_MODE)this._EnabledMode; }
            set { this._EnabledMode = (int)value; }
        }

        /// <summary>
        /// Package size and, for new installs, total file size are each truncated to whole
        /// megabytes before the cushion is added. For example, a 1.5 MB package on a new install
        /// with 3.9 MB of files gives 1 + 2048 + 3 = 2052.
        /// </summary>
        public int DiskSpaceMBNeeded
        {
            get
            {
                int MB = (int)(this.PackageSize / VersionInfo.MEGABYTE);

                MB += VersionInfo.FREE_DISK_MB_MINIMUM;

                if (this.NewInstall)
                    MB += (int)(this.TotalSizeOfFiles / VersionInfo.MEGABYTE);

                return MB;
            }
        }

        /// <summary>
        /// Kept apart from the Dispatch pair below, which keeps its flag in EnableMode instead of a
        /// field.
        /// </summary>
        [NonSerialized]
        private bool DBRequireSteamToPatch;
        public bool GetDBRequireSteamToPatch()
        {
            return DBRequireSteamToPatch;
        }
        public void SetDBRequireSteamToPatch(bool val)
        {
            this.DBRequireSteamToPatch = val;
        }

        public STATUS Status;

        // transient
        public bool OutOfDate;

        // transient
        // Dictionary<name of prereq, data object filled in by custom pre-req code>
        public Dictionary<string, Dictionary<string, string>> PreReqs;
        public Dictionary<string, object> PreReqsToRun;

        public bool WaitForPlayBeforePatchSteamImport;


        // transient, not serialized
        [NonSerialized]
        public int PromotionsFailed;

        /// <summary>
        /// Linear search that returns the first version with a matching VersionID; a null list or
        /// no match gives null.
        /// </summary>
        public static VersionInfo FindByID(int ID, IEnumerable<VersionInfo> versions)
        {
            if (versions == null)
                return null;

            foreach (VersionInfo vi in versions)
            {
                if (vi.VersionID == ID)
                    return vi;
            }
            return null;
        }

        /// <summary>
        /// Product, PreReqs, PreReqsToRun, DerivedManifest and Hosts are shared with the source, so
        /// marking a host offline through the copy also affects the original. Fields not assigned
        /// here keep their defaults on the copy, among them UseHostsInOrder, EnabledTime,
        /// PromotionsFailed and the DB Steam flag.
        /// </summary>
        public VersionInfo CloneShallow()
        {
            VersionInfo vi = new VersionInfo();
            vi.VersionID = this.VersionID;
            vi.ProductID = this.ProductID;
            vi.Product = this.Product;
            vi.VersionNumber = this.VersionNumber;
            vi.PatchFromVersionNumber = this.PatchFromVersionNumber;
            vi.NewInstall = this.NewInstall;
            vi.PackageFileName = this.PackageFileName;
            vi.TotalChunkFiles = this.TotalChunkFiles;
            vi.TotalFiles = this.TotalFiles;
            vi.FinishedChangedBytes = this.FinishedChangedBytes;
            vi.TotalBytesOfChangedFiles = this.TotalBytesOfChangedFiles;
            vi.FinishedFileCount = this.FinishedFileCount;
            vi.EffectiveDateGMT = this.EffectiveDateGMT;
            vi.PackageSize = this.PackageSize;
            vi.Description = this.Description;
            vi.CommandLine = this.CommandLine;
            
            // Null becomes an empty array, and PackageStats treats an empty array the same as
            // null.
            if (this.BytesForPackageCRC == null)
                vi.BytesForPackageCRC = new byte[0];
            else
                vi.BytesForPackageCRC = (byte[])this.BytesForPackageCRC.Clone();

            vi.TotalSizeOfFiles = this.TotalSizeOfFiles;

            vi.IsLive = this.IsLive;
            vi._EnabledMode = this._EnabledMode;
            vi.SourceOfInstall = this.SourceOfInstall;
            vi.ProductName = this.ProductName;
            vi.LocalInstallDirectory = this.LocalInstallDirectory;
            vi.Status = this.Status;
            vi.OutOfDate = this.OutOfDate;
            vi.PreReqs = this.PreReqs;
            vi.PreReqsToRun = this.PreReqsToRun;
            vi.DerivedManifest = this.DerivedManifest;
            vi.Hosts = this.Hosts;

            return vi;
        }
        
        public Dictionary<string, MANIFEST_ENTRY> DerivedManifest;    // transient in memory client-side
        
        public bool GetDispatchRequiresSteamToPatch()
        {
            return this.EnableMode == ENABLE_MODE.STEAM_MUST_PATCH;
        }

        /// <summary>
        /// False always switches the mode to ALL_CLIENTS, even when the version was disabled or
        /// test-only before it was set to STEAM_MUST_PATCH.
        /// </summary>
        public void SetDispatchRequiresSteamToPatch(bool val)
        {
            if (val == true)
                this.EnableMode = ENABLE_MODE.STEAM_MUST_PATCH;
            else
                this.EnableMode = ENABLE_MODE.ALL_CLIENTS;
        }

        /// <summary>
        /// Follows the ShouldSerialize naming pattern that serializers such as XmlSerializer
        /// honour, so IsObsolete is left out of the output and survives only through Description.
        /// </summary>
        public bool ShouldSerializeIsObsolete()
        {
            // don't serialize! THis is just a wrapper for Description
            return false;
        }

        /// <summary>
        /// Obsolescence is stored as the exact Description text OBSOLETE. Setting false leaves
        /// Description unchanged, so this property cannot clear the flag.
        /// </summary>
        public bool IsObsolete
        {
            get
            {
                return (this.Description == "OBSOLETE");
            }
            set
            {

                if (value == true)
                    this.Description = "OBSOLETE";
            }
        }

        /// <summary>
        /// A ProductID of 0 marks the patcher itself rather than a game product.
        /// </summary>
        public bool IsPatcher
        {
            get
            {
                return (this.ProductID == 0);
            }
        }
        
        public System.Version DotNetVersion
        {
            get
            {
                try
                {
                    return ZenlefenUtils.GetVersionFrom64BitNumber(this.VersionNumber);
                }
                catch
                {
                    return new Version("0.0.0.0");
                }
            }
        }

        /// <summary>
        /// Shares the executable, live and up-to-date test with IsRunnable and differs only in
        /// whether prerequisites remain, so at most one of the two is true at a time.
        /// </summary>
        public bool NeedsPreReqs
        {
            get
            {
                return (this.Status == STATUS.EXECUTABLE
                    && (this.IsLive && !this.OutOfDate)
                    && (this.PreReqsToRun != null) && (this.PreReqsToRun.Count > 0));
            }
        }

        public bool IsRunnable
        {
            get
            {
                return (this.Status == STATUS.EXECUTABLE && (this.IsLive && !this.OutOfDate)
                    && (this.PreReqsToRun == null || this.PreReqsToRun.Count == 0));
            }
        }
        

        [Serializable]
        public struct MANIFEST_ENTRY
        {
            // transient
            public MANIFEST_ENTRY Clone()
            {
                // Info is reset so that each clone gets its own FileInfo in ValidateManifest; the
                // MD5 array reference is shared with the source, not copied.
                MANIFEST_ENTRY me = new MANIFEST_ENTRY();

                me.Filename = this.Filename;
                me.FullPathFilename = this.FullPathFilename;
                me.MD5 = this.MD5;
                me.FileLen = this.FileLen;
                me.Info = null;

                return me;
            }

            public string Filename;       
            public string FullPathFilename;
            public byte[] MD5;
            public long FileLen;     // optional, 0 for none

            // for disk
            [NonSerialized]
            public FileInfo Info;

            // transient
            public bool ValidFileMD5
            {
                get
                {
                    // A missing MD5 counts as valid, while any exception during hashing counts as
                    // invalid.
                    if (this.MD5 == null)
                        return true;

                    try
                    {
                        byte[] fileHash = ZenlefenUtils.MD5FileHash(this.FullPathFilename);
                        return ZenlefenUtils.CompareMD5s(fileHash, this.MD5);
                    }
                    catch
                    {
                    }
                    return false;
                }
            }
        }

        public enum ENABLE_MODE
        {
            DISABLED = 0,
            TEST_CLIENTS = 1,
            ALL_CLIENTS = 2,
            STEAM_MUST_PATCH = 99,
            UNUSED = 999999999
        }

        public enum STATUS
        {
            NONE = 0,
            IMPORTED = 1,
            READY_FOR_DOWNLOAD = 2,
            [Obsolete]
            ON_DECK_READY = 3,
            EXECUTABLE = 4,
            VALIDATING = 5,
            DAMAGED_FILES = 6,
            DELETING = 7,
            XXX_UNUSED_DEFRAGMENT = 8,
            REINSTALL_REQUIRED = 9,
            [Obsolete]
            LOCAL_IMPORT_FILE = 10,
            GET_METADATA_ONLY = 11
        }
        
        /// <summary>
        /// The list is held as serialized bytes in BytesForPackageCRC, and each get deserializes a
        /// fresh list. Edits to the returned list change nothing until the list is assigned back.
        /// </summary>
        public List<SMD5AndLength> PackageStats
        {
            get
            {
                if (BytesForPackageCRC == null || BytesForPackageCRC.Length == 0)
                    return null;

                return (List<SMD5AndLength>)ZenlefenUtils.DeserializeFromBytes(BytesForPackageCRC);
            }
            set
            {
                if (value == null)
                    BytesForPackageCRC = null;
                else
                    BytesForPackageCRC = ZenlefenUtils.SerializeToBytes(value);
            }
        }

        /// <summary>
        /// Returns a new list of the hosts that are active, visible on the web and of the requested
        /// flat or non-flat kind, in the order of Hosts. A null Hosts gives an empty list.
        /// </summary>
        public List<Host> GetHostsOnInternet(bool isFlat)
        {
            List<Host> hosts = new List<Host>();
            
            if (this.Hosts != null)
            {
                foreach (Host h in this.Hosts)
                {
                    if (h.Active && h.IsVisibleOnWeb && (h.IsFlatHost == isFlat))
                        hosts.Add(h);
                }
            }

            return hosts;
        }

        /// <summary>
        /// Gives every individual-file host a measured access time so it no longer fails the
        /// unmeasured check in IsVisibleOnWeb; its failure count still applies.
        /// </summary>
        public void MarkAllFlatHostsAsAvailable()
        {
            if (this.Hosts != null)
                foreach (Host h in this.Hosts)
                    if (h.IsFlatHost)
                        h.SetAccessTime(99999);
        }

        public bool HasAnyHostsOnInternet(bool isFlat)
        {
            return GetHostsOnInternet(isFlat).Count > 0;
        }

        /// <summary>
        /// A quoted command line yields everything up to and including the second quote mark, e.g.
        /// "C:\Game Dir\run.exe" -x gives the quoted path. An unquoted one yields the first
        /// space-separated word, e.g. game.exe -a gives game.exe, and a single word is returned
        /// trimmed.
        /// </summary>
        public string ExecutableName
        {
            get
            {
                if (this.CommandLine == null || this.CommandLine == "")
                    return "ERRORNOTFOUND";         // very unlikely

                // handle spaces in file names and directories
                if (CommandLine[0] == '"')    // quoted
                {
                    int i = ZenlefenUtils.GetIndexOfNthCharacter(this.CommandLine, '"', 2);
                    return this.CommandLine.Substring(0, i + 1);   // exe name includes closing quote mark
                }
                else   // No quotes, so if there are spaces in the name we just return the FIRST seemingly works for now.
                {
                    string[] words = this.CommandLine.Split(' ');

                    if (words.Length < 2)
                        return this.CommandLine.Trim();

                    return words[0].Trim();
                }
            }
        }

        public string GetArgumentsForCommandLine(string languageCode)
        {
            if (this.CommandLine == null || this.CommandLine == "")
                return "";

            // Removes every occurrence of the executable text, so the arguments are whatever
            // remains, including the leading space.
            string toReturn = this.CommandLine.Replace(this.ExecutableName, "");

            // For product 17, a fixed pair of host arguments is replaced by a single space.
            if (this.ProductID == 17)
                toReturn = toReturn.Replace("-host=203.0.113.32 -host2=203.0.113.25", " ");

            // Everything from the first brace on is the working-directory part read by
            // RelativeWorkingDirectory, so it is cut from the arguments.
            if (toReturn.Contains("{"))
                toReturn = toReturn.Substring(0, toReturn.IndexOf("{"));

            if (this.Product != null && this.Product.OptionalCommandLine != null)
            {
                // the optional command line's language overrides the default one
                if (this.ProductID == 307 && this.Product.OptionalCommandLine.ToUpper().Contains("-LANGUAGE="))
                    toReturn = toReturn.Replace("-language=CHN", " ");
                
                toReturn = toReturn + " " + this.Product.OptionalCommandLine;
                int i;

                // Removes the first -BENCHMARK (10 characters) in any letter case, then one bare
                // BENCHMARK (9 characters) found after position 0. Only one occurrence of each is
                // removed.
                if ((i = toReturn.ToUpper().IndexOf("-BENCHMARK")) >= 0)
                    toReturn = toReturn.Substring(0, i) + toReturn.Substring(i + 10);

                if ((i = toReturn.ToUpper().IndexOf("BENCHMARK")) > 0)
                    toReturn = toReturn.Substring(0, i) + toReturn.Substring(i + 9);
            }

            // some clients require languages and some don't, so we add the local one anyway.
            if (!toReturn.ToUpper().Contains("-LANGUAGE=") && this.Product != null)
            {
                // Runs only when a Product is attached and no -LANGUAGE= switch is present in any
                // case. ESP and BRP, all upper or all lower case, are remapped to ESL and POR
                // before the code is appended.
                if (languageCode == "ESP" || languageCode == "esp")
                    languageCode = "ESL";

                if (languageCode == "BRP" || languageCode == "brp")
                    languageCode = "POR";

                toReturn = toReturn + " -LANGUAGE=" + languageCode;
            }
            return toReturn;
        }

        /// <summary>
        /// Returns the text after the first opening brace with every closing brace removed, e.g.
        /// game.exe -x {bin\win} gives bin\win; a null command line or one without a brace gives
        /// null.
        /// </summary>
        public string RelativeWorkingDirectory
        {
            get
            {
                if (this.CommandLine == null || !this.CommandLine.Contains("{"))
                    return null;

                string s = this.CommandLine.Substring(this.CommandLine.IndexOf("{") + 1);
                return s.Replace("}", "");
            }
        }

        public static string FixSlash(string s)
        {
            return s.Replace(@"\", "/");
        }

        // pure function for use client or server side
        public List<string> ValidateManifest(string rootDir, ref double progress, double progressRatio,
            ZenlefenUtils.PauseDelegate pauseFunction, int pauseParam, IsAbortingCallback fnIsAborting)
        {
            if (this.DerivedManifest == null)
                throw new InvalidOperationException("No derived manifest for validation");

            // progress is a ref parameter only so that the caller sees updates; it moves from its
            // starting value toward start plus progressRatio as bytes are checked.
            double initialProgress = progress;     // do not use the ref after this point

            List<string> toReturn = new List<string>();

            DateTime heartbeat = DateTime.Now.AddSeconds(1);
            DateTime forceGarbageCollection = DateTime.Now.AddSeconds(30);

            // Total size is not known up front, so this is a 2-step process, reading info, then md5
            long TotalBytes = 1;
            // TotalBytes starts at 1 above, so the progress division never divides by zero, even
            // when no listed file exists.
            long BytesChecked = 0;

            // First pass
            List<MANIFEST_ENTRY> entries = new List<MANIFEST_ENTRY>();
            // The first pass clones each entry, resolves its path under rootDir with forward
            // slashes and sums the sizes of existing files. An entry whose path cannot be built or
            // inspected goes straight into the result and is skipped by the second pass.
            foreach (MANIFEST_ENTRY me in DerivedManifest.Values)
            {
                if (fnIsAborting())
                    throw new OperationCanceledException();

                try
                {
                    MANIFEST_ENTRY toAdd = me.Clone();
                    string fullPath = FixSlash(Path.Combine(rootDir, me.Filename));
                    toAdd.Info = new FileInfo(fullPath);

                    toAdd.FullPathFilename = fullPath.ToLower();

                    if (toAdd.Info.Exists)
                        TotalBytes += toAdd.Info.Length;

                    entries.Add(toAdd);
                }
                catch
                {
                    toReturn.Add(me.Filename);    // cannot be inspected, so it needs repair
                }
            }

            // Second pass
            foreach (MANIFEST_ENTRY me in entries)
            {
                // Abort is polled before every file and throws OperationCanceledException. After
                // each second of work the loop sleeps 100 ms, and every 30 seconds it forces a
                // garbage collection.
                if (fnIsAborting())
                    throw new OperationCanceledException();

                if (DateTime.Now > heartbeat)
                {
                    System.Threading.Thread.Sleep(100);
                    heartbeat = DateTime.Now.AddSeconds(1);
                }

                if (DateTime.Now > forceGarbageCollection)
                {
                    GC.Collect();
                    forceGarbageCollection = DateTime.Now.AddSeconds(30);
                }

                // A missing file is reported without hashing. An existing file is reported if its
                // MD5 does not match, and its length still counts toward progress.
                if (!me.Info.Exists)
                    toReturn.Add(me.Filename);
                else
                {
                    if (!me.ValidFileMD5)
                        toReturn.Add(me.Filename);

                    try
                    {
                        BytesChecked += me.Info.Length;
                        // For example, start 0.2, ratio 0.5 and TotalBytes 101 (100 bytes of files
                        // plus the initial 1) with 40 bytes checked gives 0.2 + 0.5 * 40 / 101 ≈
                        // 0.398.
                        progress = initialProgress + progressRatio * BytesChecked / TotalBytes;
                    }
                    catch
                    {
                    }
                }

                // When a pause function is given, it runs after every file, including missing
                // ones, with pauseParam.
                if (pauseFunction != null)
                    pauseFunction(pauseParam);
            }
            return toReturn;
        }
        
        public string VersionString
        {
            get
            {
                string s = this.VersionNumber.ToString();

                // Numbers above 10000 are shown as the dotted version unpacked from the 64-bit
                // value; smaller ones print as plain integers.
                if (this.VersionNumber > 10000)
                    s = this.DotNetVersion.ToString();

                return s;
            }
        }

        public bool IsSteamBased
        {
            get
            {
                if (this.SourceOfInstall == null)
                    return false;
                // Case-insensitive substring match on the install source text.
                return (this.SourceOfInstall.ToLower().Contains("steam"));
            }
        }

        public override string ToString()
        {
            // Uses the attached Product's name when there is one, otherwise ProductName, and falls
            // back to P# plus the ID when that is null or empty.
            string product = this.Product == null ? this.ProductName : this.Product.Name;

            if (String.IsNullOrEmpty(product))
                product = " P#" + this.ProductID;

            return product + " version #" + this.VersionString
                    + " (dbid=" + this.VersionID.ToString() + ") " + this.Status.ToString()
                    + (this.IsLive ? " LIVE" : "")
                    + (this.OutOfDate ? " OUT-OF-DATE" : "")
                    + (this.IsSteamBased ? " STEAM" : "")
                    + (this.IsObsolete ? " OBSOLETE" : "");
        }

        /// <summary>
        /// For each version it checks the attached Product's ID before the stored ProductID and
        /// returns the first version that matches either. A null library throws when enumerated.
        /// </summary>
        public static VersionInfo FindProduct(IEnumerable<VersionInfo> library, int productID)
        {
            foreach (VersionInfo v in library)
            {
                if (v.Product != null && v.Product.ProductID == productID)
                    return v;

                if (v.ProductID == productID)
                    return v;
            }
            return null;
        }

        /// <summary>
        /// Matches on version number and product ID only, so entries that differ just in
        /// PatchFromVersionNumber count as the same version.
        /// </summary>
        public static bool ListContainsVersion(IEnumerable<VersionInfo> vList, VersionInfo viTest)
        {
            foreach (VersionInfo vi in vList)
            {
                if (vi.VersionNumber == viTest.VersionNumber && vi.ProductID == viTest.ProductID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Orders by VersionNumber and breaks ties by PatchFromVersionNumber, e.g. version 5
        /// patched from 3 sorts before version 5 patched from 4.
        /// </summary>
        public int CompareTo(VersionInfo other)
        {
            int result = this.VersionNumber.CompareTo(other.VersionNumber);
            if (result != 0)
                return result;

            return this.PatchFromVersionNumber.CompareTo(other.PatchFromVersionNumber);
        }
    }
}
