/*
 * Holds one serializable record tying a stagger group and delay to a product and version, and
 * parses the server address from its text on each read.
 */
using System;
using System.Net;

namespace Zenlefen.Patcher.Data
{
    [Serializable]
    public class StaggeredDispatch
    {
        public int StaggerID;
        public int ProductID;
        public int VersionInfoID;
        public int StaggerGroup;
        public int DelayMinutes;

        public string IPString;

        //<summary>Returns IPAddress.None if no IP is listed for this server</summary>
        public IPAddress IPAddr
        {
            get
            {
                // A null or empty IPString skips parsing and returns None.
                IPAddress addr = IPAddress.None;
                if (!string.IsNullOrEmpty(IPString))
                    IPAddress.TryParse(IPString, out addr);
                return addr;
            }
        }
    }
}
