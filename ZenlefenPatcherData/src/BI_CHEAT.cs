/*
 * Declares serializable classes with public fields and no logic. Each one bundles the values for a
 * single record, such as a flagged process, an error, a stat count, launch counts, a download
 * audit, an install, or a server's state. Whatever fills and reads them does all validation. The
 * install-update class uses nullable ints so that a value can be absent rather than zero.
 */
using System;

namespace Zenlefen.Patcher.Data
{
    [Serializable]
    public class PJ_ADD_CHEAT
    {
        public string ipAddr;
        public string os;
        public long patcherVersion;
        public string username;
        public int productID;
        public string process;
        public string dir;
        public long fileLen;
        public string fileVer;
        public long memory;
        public int seconds;
        public int pixelCheatID;
        /// <summary>
        /// Raw pixel bytes, stored next to pixelWidth; the class itself never checks that the two
        /// agree.
        /// </summary>
        public byte[] pixelBitmap;
        public int pixelWidth;
        public string cid;
    }

    [Serializable]
    public class PJ_ADD_ERROR
    {
        public string ipAddr;
        public int code;
        public string os;
        public long patcherVersion;
        public string error;
    }

    [Serializable]
    public class PJ_ADD_STATS
    {
        /// <summary>
        /// Holds a PATCHER_STAT value, so the stored number depends on that enum's member order.
        /// </summary>
        public PATCHER_STAT typeID;
        public string subtype;
        public int count;
    }

    [Serializable]
    public class PJ_ADD_LAUNCHES
    {
        public int productID;
        public int zenlefen;
        public int steam;
    }

    [Serializable]
    public class PJ_AUDIT_DOWNLOAD
    {
        public string ipAddr;
        public int versionInfoID;
        public long totalBytes;
        /// <summary>
        /// Declared ulong, while patcherVersion in PJ_ADD_CHEAT and PJ_ADD_ERROR is long, so moving
        /// a value between them needs a conversion.
        /// </summary>
        public ulong patcherVersion;
    }

    [Serializable]
    public class PJ_ADD_INSTALL
    {
        public string ipAddr;
        public Guid installID;
        public bool newInstall;
        public int installSource;
    }

    [Serializable]
    public class PJ_ADD_SERVER_REPORT
    {
        public string machineName;
        public string ipAddr;
        public int productID;
        public ulong swVer;
        public ulong patcherVer;
        public bool isRunning;
        public bool updateInProgress;
        public string missingEXEs;
        public int freeC;
        public int freeD;
    }

    [Serializable]
    public class PJ_ADD_AUDIT_TRAFFIC
    {
        public int uniqueIPs;
    }

    [Serializable]
    public class PJ_CLEAR_AUDIT_DOWNLOAD
    {
        public string ipAddr;
        public int versionInfoID;
    }

    [Serializable]
    public class PJ_UPDATE_INSTALL_USER
    {
        public Guid installID;
        public string userName;
    }

    [Serializable]
    public class PJ_UPDATE_INSTALL_PERF
    {
        public Guid installID;
        public string performance;
    }

    [Serializable]
    public class PJ_UPDATE_INSTALL_0
    {
        public Guid installID;
        public string ipAddr;
        /// <summary>
        /// Null here means "not supplied", which stays distinct from 0; the same holds for the
        /// other int? fields below.
        /// </summary>
        public int? portalID;
        public int? newUserStep;
        public int? downloadedMB;
        public int? bandwidthKBytesPerSec;
        public string cdn;
        public string os;
    }
}
