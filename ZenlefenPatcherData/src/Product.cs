/*
 * Holds one product's metadata, its list of versions and some runtime state kept only in memory.
 * AddVersion keeps Versions sorted, and the GetVersion overloads filter that list by VERSIONTYPE
 * flags. InstalledVersion drives IsRunnable, IsSteam and DeleteDLCFiles. Some string fields carry
 * packed data: TwitterURL holds driver rules in DriverEnforce format, and UserWindowURL holds a
 * flag plus video URLs. Static helpers look up products and encode per-product status and version
 * maps as an "A"-separated string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Zenlefen.Patcher.Data
{
    [Serializable]
    public class Product : IComparable<Product>
    {
        public int ProductID;
        public string Name;
        public string DefaultSubDir;
        public string TwitterURL;
        [NonSerialized]
        [Obsolete]
        public List<string> ConnectionIPs = new List<string>(); // leftover from old code
        [NonSerialized]
        [Obsolete]
        public List<string> CommandOptions = new List<string>(); // leftover from old code
        public string UserWindowURL;
        public bool RequiresKey;
        public string AccessCode;
        public int GameID;
        public string DiscoverEXE;
        public string PreserveFiles;
        public const int DLC_MIN_ID = 100000;
        public bool IsVisibleOnWeb;
        public string Password;
        public List<VersionInfo> Versions;
        public int ZenlefenLaunchCount;
        public int SteamLaunchCount;

        #region Server Status
        public enum SERVER_STATUS
        {
            UNKNOWN,
            DOWN,
            LIMITED, // down for some people
            UP
        }

        [NonSerialized]
        [Obsolete] // server status is only cached here as StatusOfServer
        string ServerStatus;
        /// <summary>
        /// Status and description live only in memory and are reached through SetServerStatus and
        /// GetServerStatus, which always read and write them as a pair.
        /// </summary>
        [NonSerialized]
        SERVER_STATUS StatusOfServer;
        [NonSerialized]
        string ServerStatusDescription;
        [NonSerialized]
        [Obsolete]
        public DateTime ServerStatusTime;
        [NonSerialized]
        public bool LauncherIsUp;
        [NonSerialized]
        public bool RecheckImportAndDelete = false; // not persisted, just kept in memory
        [NonSerialized]
        [Obsolete]
        public bool CheckDispatchForNews = false;
        [NonSerialized]
        public bool OverrideAsSteam = false; // not persisted, just kept in memory. Used to flash UI for "what-if" independent of slider value (required to pause still)
        [NonSerialized]
        public bool LaunchedAsSteamAtLeastOnce = false;
        [Obsolete]
        public string URLForUI; // actually for UI from News
        public void SetServerStatus(SERVER_STATUS status, string desc)
        {
            StatusOfServer = status;
            ServerStatusDescription = desc;
        }

        public void GetServerStatus(out SERVER_STATUS status, out string desc)
        {
            status = StatusOfServer;
            desc = ServerStatusDescription;
        }
        #endregion

        public bool Subscribed;

        public string OptionalCommandLine;

        /// <summary>
        /// WebSerialize sends these values as their integer positions, so inserting or reordering
        /// members changes what a stored or received number means. The obsolete members keep their
        /// slots.
        /// </summary>
        public enum LOCAL_STATUS
        {
            UNKNOWN, // initialized, but not yet checked
            NOT_INSTALLED, // we scanned PC install location, nothing here
            WAITING_OTHER_PRODUCT, // patch request and other product is busy
            INSTALLED_NOT_READY, // installed, but nothing found, pre-save area does not exist either
            INSTALLED_WORK_IN_PROGRESS, // patching to version
            INSTALLED_READY, // at max level installed in base file area
            INSTALLED_DAMAGED, // install source exists but probably corrupted
            INSTALLED_PLAYING,
            [Obsolete] INSTALLED_PRELOADED, // patching but ready to cut over
            INSTALLED_RUNNING_PREREQS,
            INSTALLED_WAIT_STEAM_PATCH, // waiting for steam client to complete known patches (lets user see it in UI and fix any steam quirks)
            INSTALLED_PAUSED_BY_USER,
            REINSTALL_REQUIRED,
            [Obsolete] DECOMPRESS,
        }

        /// <summary>
        /// Re-sorts the whole list after each add using VersionInfo's own ordering, which is the
        /// order GetVersion walks. Adding the same version twice keeps both entries.
        /// </summary>
        public void AddVersion(VersionInfo info)
        {
            if (Versions == null)
                Versions = new List<VersionInfo>();
            Versions.Add(info);
            Versions.Sort();
        }

        /// <summary>
        /// Writes the id, the status as an integer and the version for each status entry, each
        /// followed by "A". A missing version is written as 0, and version entries with no status
        /// are not written. Example: product 7 with INSTALLED_READY and version 12 gives "7A5A12A".
        /// </summary>
        public static string WebSerialize(Dictionary<int, LOCAL_STATUS> statusDict, Dictionary<int, ulong> verDict)
        {
            string rval = "";
            foreach (int key in statusDict.Keys)
            {
                rval += key.ToString() + "A" + ((int)statusDict[key]).ToString() + "A" + (verDict.ContainsKey(key) ? verDict[key].ToString() : "0") + "A";
            }

            return rval;
        }

        /// <summary>
        /// Reads the triples back, and the trailing "A" leaves an empty last element that the
        /// Length - 2 bound skips. For example, "7A5A12A" splits into four parts, giving product 7
        /// status 5 and version 12. A version of 0 is left out of verDict, mirroring WebSerialize
        /// writing 0 for a missing version. The enum cast accepts any integer, and any parse
        /// failure is rethrown with the triple index and the whole input.
        /// </summary>
        public static void WebDeserialize(string val, out Dictionary<int, LOCAL_STATUS> statusDict, out Dictionary<int, ulong> verDict)
        {
            statusDict = new Dictionary<int, LOCAL_STATUS>();
            verDict = new Dictionary<int, ulong>();
            string[] ar = val.Split('A');
            int i = 0;
            try
            {
                for (i = 0; i < ar.Length - 2; i += 3)
                {
                    int productID = int.Parse(ar[i]);
                    statusDict[productID] = (LOCAL_STATUS)int.Parse(ar[i + 1]);
                    verDict[productID] = ulong.Parse(ar[i + 2]);
                    if (verDict[productID] == 0)
                    {
                        // do not store zeroes (anything new)
                        verDict.Remove(productID);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("WebDeserialize n=" + i + ", (" + val + ") " + e.Message);
            }
        }

        public int ConsecutiveBadPatches = 0;

        /// <summary>
        /// TwitterURL stores the driver rules as entries joined by "|", each entry in
        /// DriverEnforce's "^" format. The getter returns an empty list for a null or empty string
        /// and drops any entry that Parse rejects, so one bad entry does not hide the rest.
        /// </summary>
        public List<DriverEnforce> DriverRules
        {
            get
            {
                List<DriverEnforce> rv = new List<DriverEnforce>();
                if (string.IsNullOrEmpty(TwitterURL))
                    return rv;
                try
                {
                    var entries = TwitterURL.Split('|');
                    foreach (string s in entries)
                    {
                        try
                        {
                            rv.Add(DriverEnforce.Parse(s));
                        }
                        catch
                        {
                            // ignore- this is intentionally for to avoid #/0 and invalid parse
                        }
                    }
                }
                catch
                {
                    // ignore- this is intentionally for to avoid #/0 and invalid parse
                }

                return rv;
            }
            // Rewrites TwitterURL from the list. An empty list stores an empty string, and a null
            // list throws.
            set
            {
                var val = "";
                for (int i = 0; i < value.Count; i++)
                {
                    val += value[i].ToString();
                    if (i != value.Count - 1)
                    {
                        val += "|";
                    }
                }

                TwitterURL = val;
            }
        }

        /// <summary>
        /// UserWindowURL packs a flag and a comma list of video URLs as "flag|urls". The getter
        /// returns false unless there are exactly two parts and the first parses as a bool.
        /// </summary>
        public bool UseSecurityInjection
        {
            get
            {
                if (null == UserWindowURL)
                    return false;
                try
                {
                    string[] parts = UserWindowURL.Split('|');
                    if (parts.Length != 2)
                        return false;
                    return bool.Parse(parts[0]);
                }
                catch
                {
                    return false;
                }
            }
            // Replaces UserWindowURL with "True|" or "False|". The getter then reads two parts,
            // and VideoURLs finds an empty URL part.
            set
            {
                System.Text.StringBuilder b = new System.Text.StringBuilder();
                b.Append(value);
                b.Append("|");
                this.UserWindowURL = b.ToString();
            }
        }

        /// <summary>
        /// Returns URLs from the part after "|" only when UserWindowURL splits into exactly two
        /// parts. A null UserWindowURL throws inside the try and yields an empty list.
        /// </summary>
        public List<string> VideoURLs
        {
            get
            {
                List<string> rv = new List<string>();
                try
                {
                    string[] parts = this.UserWindowURL.Split('|');
                    if (parts.Length == 2)
                    {
                        string[] urls = parts[1].Split(',');
                        foreach (string s in urls)
                        {
                            // Pieces of ten characters or fewer are dropped, which also removes
                            // the empty piece left by an empty URL part or a trailing comma.
                            if (s.Length > 10)
                                rv.Add(s);
                        }
                    }
                }
                catch
                {
                    // ignored
                }
                return rv;
            }
        }

        /// <summary>
        /// Depends only on DLCParent; DLCProductIDs plays no part.
        /// </summary>
        public bool IsDLC
        {
            get
            {
                return DLCParent.HasValue;
            }
        }

        // O L D
        public List<int> DLCProductIDs = new List<int>();

        // N E W
        public int? DLCParent = null;

        public List<string> DamagedFiles = new List<string>();

        public DateTime LastModifiedTimeGMT = DateTime.MinValue;

        #region Mapping to Current Dll
        public VersionInfo InstalledVersion;
        [Obsolete]
        public VersionInfo OnDeckVersion;
        #endregion

        /// <summary>
        /// A linear search for an exact version number. It returns null when the list is missing,
        /// empty or has no match.
        /// </summary>
        public VersionInfo GetVersion(ulong versionNumber)
        {
            if (Versions == null || Versions.Count == 0)
                return null;
            foreach (VersionInfo v in Versions)
            {
                if (v.VersionNumber == versionNumber)
                    return v;
            }
            return null;
        }

        public bool IsRunnable
        {
            get
            {
                if (this.InstalledVersion == null)
                    return false;
                return this.InstalledVersion.IsRunnable;
            }
        }

        /// <summary>
        /// OverrideAsSteam wins over the installed version, so a product can report as Steam with
        /// nothing installed.
        /// </summary>
        public bool IsSteam
        {
            get
            {
                if (OverrideAsSteam)
                    return true;
                if (this.InstalledVersion == null)
                    return false;
                return this.InstalledVersion.IsSteamBased;
            }
        }

        public bool IsPatcher
        {
            get
            {
                return ProductID == 0;
            }
        }

        public VersionInfo GetVersion(VERSIONTYPE type)
        {
            return GetVersion(type, 0, 0);
        }

        public VersionInfo GetVersion(VERSIONTYPE type, ulong patchFromVersionNumber)
        {
            return GetVersion(type, patchFromVersionNumber, 0);
        }

        /// <summary>
        /// Returns the first version that passes every filter the VERSIONTYPE flags request. The
        /// walk goes from the list's last entry back to the first, or from the first forward when
        /// OLDEST is set. A patchFromVersionNumber or targetFinalVersionNummber of 0 turns that
        /// filter off. Example: with LIVE and patch-from 5, the result is the first entry reached
        /// that is live and patches from 5.
        /// </summary>
        public VersionInfo GetVersion(VERSIONTYPE type, ulong patchFromVersionNumber, ulong targetFinalVersionNummber)
        {
            if (Versions == null || Versions.Count == 0)
                return null;
            int start = Versions.Count - 1;
            int stop = -1;
            int step = -1;
            if ((type & VERSIONTYPE.OLDEST) != 0) // backwards logic since we want patch path from old to new
            {
                start = 0;
                stop = Versions.Count;
                step = 1;
            }
            bool isLive = ((type & VERSIONTYPE.LIVE) != 0);
            bool isNewInstall = ((type & VERSIONTYPE.NEW_INSTALL) != 0);
            bool isPatch = ((type & VERSIONTYPE.PATCH) != 0);
            bool isRunnable = ((type & VERSIONTYPE.RUNNABLE) != 0);
            bool isImported = ((type & VERSIONTYPE.IMPORTED) != 0);
            bool isEffectiveNow = ((type & VERSIONTYPE.EFFECTIVE_NOW) != 0);
            // Set when NON_TEST_ENABLED is requested; it drops versions not enabled for all
            // clients (disabled or test clients only).
            bool isNonTestEnabled = ((type & VERSIONTYPE.NON_TEST_ENABLED) != 0);
            for (int idx = start; idx != stop; idx += step)
            {
                VersionInfo v = Versions[idx];
                // DEBUG_1 skips two fixed version numbers of one product ID; all other products
                // are unaffected.
                if ((type & VERSIONTYPE.DEBUG_1) != 0 && v.ProductID == 307 &&
                    (v.VersionNumber == 1000247800000UL || v.VersionNumber == 1000247800001UL))
                    continue;

                if (isLive && !v.IsLive)
                    continue;
                // PATCH and NEW_INSTALL test the same NewInstall flag in opposite directions, so
                // asking for both matches nothing.
                if (isPatch && v.NewInstall)
                    continue;
                if (isNewInstall && !v.NewInstall)
                    continue;
                if (patchFromVersionNumber > 0 && patchFromVersionNumber != v.PatchFromVersionNumber)
                    continue;
                if (targetFinalVersionNummber > 0 && targetFinalVersionNummber != v.VersionNumber)
                    continue;
                if (isRunnable && !v.IsRunnable)
                    continue;
                if (isImported && v.Status != VersionInfo.STATUS.IMPORTED)
                    continue;
                // Effective dates are compared against the current time converted to UTC.
                if (isEffectiveNow)
                    if (v.EffectiveDateGMT > DateTime.Now.ToUniversalTime())
                        continue; // showed up in query but it has an effective date that is in the future
                if (isEffectiveNow && (v.IsObsolete)) // obsolete == pretends it is too new, but really it is too old. Same as effective date test.
                    continue;
                if (isNonTestEnabled && v.EnableMode < VersionInfo.ENABLE_MODE.ALL_CLIENTS)
                    continue;
                return v;
            }
            return null;
        }

        /// <summary>
        /// Always adds LIVE, RUNNABLE and DEBUG_1 to the caller's filter. It returns 0 when nothing
        /// qualifies.
        /// </summary>
        public ulong LiveVersionNumber(VERSIONTYPE filter)
        {
            VersionInfo lv = GetVersion(VERSIONTYPE.LIVE | VERSIONTYPE.RUNNABLE | VERSIONTYPE.DEBUG_1 | filter);
            if (lv == null)
                return 0;
            return lv.VersionNumber;
        }

        /// <summary>
        /// Returns the first product with the ID, or null for a null sequence or no match.
        /// </summary>
        public static Product FindByID(int ID, IEnumerable<Product> products)
        {
            if (products == null)
                return null;
            foreach (Product p in products)
            {
                if (p.ProductID == ID)
                    return p;
            }

            return null;
        }

        /// <summary>
        /// Keeps the input order, and unlike FindByID it does not check products for null.
        /// </summary>
        public static List<Product> FilterProductsByGameID(int gameID, IEnumerable<Product> products)
        {
            List<Product> rv = new List<Product>();
            foreach (Product p in products)
            {
                if (p.GameID == gameID)
                    rv.Add(p);
            }
            return rv;
        }

        public bool SteamAlwaysPatches
        {
            get
            {
                return (this.ProductID >= 16 || this.ProductID == 10);
            }
        }

        /// <summary>
        /// Checks every entry in the list by number rather than by list position. It returns true
        /// if any version numbered above versionNumber reports through GetDBRequireSteamToPatch
        /// that it needs Steam to patch.
        /// </summary>
        public bool SteamBlockExistsAfter(ulong versionNumber)
        {
            if (Versions == null || Versions.Count == 0)
                return false;
            foreach (VersionInfo v in Versions)
            {
                if (v.VersionNumber > versionNumber && v.GetDBRequireSteamToPatch())
                    return true;
            }

            return false;
        }

        public override string ToString()
        {
            return this.ProductID.ToString() + " - " + this.Name;
        }

        /// <summary>
        /// Orders products by ProductID alone, so two products with the same ID compare as equal.
        /// </summary>
        public int CompareTo(Product other)
        {
            return this.ProductID.CompareTo(other.ProductID);
        }

        /// <summary>
        /// Throws InvalidOperationException unless this is DLC. With no installed version nothing
        /// is deleted. With one, a missing or empty derived manifest throws; otherwise every file
        /// listed in it is deleted.
        /// </summary>
        public void DeleteDLCFiles()
        {
            if (!IsDLC)
                throw new InvalidOperationException();
            if (this.InstalledVersion != null)
            {
                if (this.InstalledVersion.DerivedManifest == null || this.InstalledVersion.DerivedManifest.Count == 0)
                    throw new InvalidDataException("No derived manifest to clear files");
                foreach (VersionInfo.MANIFEST_ENTRY e in this.InstalledVersion.DerivedManifest.Values)
                {
                    Utilities.ZenlefenUtils.DeleteFileIgnoreRO(e.FullPathFilename);
                }
            }
            // do not update derived manifest- we need it to know we have pre-reqs to install (falls back on steam)
        }
    }
}
