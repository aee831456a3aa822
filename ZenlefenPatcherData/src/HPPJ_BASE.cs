using System;
using System.Collections.Generic;

namespace Zenlefen.Patcher.Data
{
    /// <summary>
    /// Base class with common information for requests sent from the patcher to the server.
    /// </summary>
    [Serializable]
    public abstract class HPPJ_BASE
    {
        /// <summary>
        /// The name of the request type.
        /// </summary>
        public abstract string NAME { get; }

        public Guid SiteID;

        // other security
        public string MachineName;
        public UInt64 X;   // hash token, see SetHash
        public byte[] B;   // MAC address

        public bool Steam;
        public string WinVer;
        public UInt64 HPVer;
        public int FreeGB;       // free space on drive where game is                

        /// <summary>
        /// Compute a straight-forward hash based on the object's fields.
        /// </summary>
        public UInt64 CalcHash()
        {
            UInt64 toReturn = 25913241;
            byte[] bGuid = this.SiteID.ToByteArray();
            UInt64 iIncr = 0x33;

            for (int i = 0; i < bGuid.Length; ++i)
            {
                toReturn *= iIncr * (((UInt64)bGuid[i] ^ 190) | 1);
                iIncr += 5;
            }

            if (this.B != null)
                for (int i = 0; i < this.B.Length; ++i)
                {
                    toReturn *= iIncr * (((UInt64)this.B[i] ^ 165) | 1);
                    iIncr += 9;
                }

            if (this.MachineName != null)
                foreach (char c in this.MachineName.ToCharArray())
                {
                    toReturn *= iIncr * (UInt64)(c | 1);
                    iIncr += 99;
                }
            
            return toReturn;
        }

        /// <summary>
        /// Compute and assign the hash value
        /// </summary>
        public void SetHash()
        {
            this.X = this.CalcHash();
        }

        /// <summary>
        /// Returns true if the stored hash matches the one computed from the current fields.
        /// </summary>
        public bool HashIsOK
        {
            get
            {
                return (this.X == this.CalcHash());
            }
        }
    }       

    /// <summary>
    /// Patcher update check, or meta-file check only if ProductToCheck is null.
    /// </summary>
    [Serializable]
    public class HPPJ_VERSION_CHECK : HPPJ_BASE
    {
        public List<int> DeferList = new List<int>();
        public Product ProductToCheck;

        public DateTime LastLaunchGMT;   

        public bool TestClient;

        public override string NAME
        {
            get { return "VERSION_CHECK"; }
        }

        public bool IsMetaCheckOny
        {
            get
            {
                return this.ProductToCheck == null;
            }
        }

        public DateTime MetaModifedTimeGMT;

        public bool Valid = true;
        public string Lang;

        public override string ToString()
        {
            return "VERSION_CHECK " + (this.IsMetaCheckOny ? "META" : this.ProductToCheck.ProductID.ToString());
        }
    }

    [Serializable]
    public class HPPJ_PING : HPPJ_BASE
    {
        public int PingNumber = -1;

        public override string NAME
        {
            get { return "PING"; }
        }

        public override string ToString()
        {
            return "PING";
        }
    }

    /// <summary>
    /// Report a new install.
    /// </summary>
    [Serializable]
    public class HPPJ_REPORT_INSTALL : HPPJ_BASE
    {
        public override string NAME
        {
            get { return "REPORT_INSTALL"; }
        }

        public override string ToString()
        {
            return "REPORT_INSTALL " + this.SiteID + " :: " + this.Source;
        }

        /// <summary>
        /// Source for a new install.
        /// </summary>
        public int Source = -1;
    }

    /// <summary>
    /// Report install progress.
    /// </summary>
    [Serializable]
    public class HPPJ_INSTALL_PROGRESS : HPPJ_BASE
    {
        public override string NAME
        {
            get { return "INSTALL_PROGRESS"; }
        }

        public override string ToString()
        {
            return "INSTALL_PROGRESS " + this.SiteID;
        }

        /// <summary>
        /// Indicates what user step number the user reached
        /// </summary>
        public int? NewUserStep = null;
        public int? PortalID = null;
        public int? DownloadMB = null;      // package length in MB (approx)
        public int? BandwidthKBs = null;    // download speed in KB/s

        public string CDN;
        public string OS;
        public string AN;   // account name
        public string WinPerf;
    }

    [Serializable]
    public class HPPJ_REPORT_UNINSTALL : HPPJ_BASE
    {
        public override string NAME
        {
            get { return "REPORT_UNINSTALL"; }
        }

        public override string ToString()
        {
            return "REPORT_UNINSTALL " + this.SiteID;
        }
    }

    [Serializable]
    public class HPPJ_ERROR_REPORT : HPPJ_BASE
    {
        public int Code = -1;
        public long PatcherVersion;
        public string OS;
        public string Error;

        public override string NAME
        {
            get { return "ERROR_REPORT"; }
        }

        public override string ToString()
        {
            return "ERROR_REPORT";
        }
    }

    [Serializable]
    public class HPPJ_FLUSH_CACHE : HPPJ_BASE
    {
        public override string NAME
        {
            get { return "FLUSH_CACHE"; }
        }

        public int FC = -1;
        public bool OK
        {
            get { return (this.FC == 12416103); }
        }

        public override string ToString()
        {
            return "FLUSH_CACHE";
        }
    }

    /// <summary>
    /// Query the server for server status for products.  Returns HPREPLY_SERVER_STATUS
    /// </summary>
    [Serializable]
    public class HPPJ_SERVER_STATUS : HPPJ_BASE
    {
        public List<int> ProductIDs = new List<int>();

        public override string NAME
        {
            get { return "SERVER_STATUS"; }
        }

        public override string ToString()
        {
            return "SERVER_STATUS " + (this.ProductIDs.Count == 0 ? "-" : this.ProductIDs[0].ToString());
        }
    }
}
