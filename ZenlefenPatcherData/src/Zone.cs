/*
 * Groups IP ranges under a zone. ContainsIP checks each IPMap in list order and returns true at
 * the first range holding the address, or false when IPMaps is null or nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Zenlefen.Patcher.Data
{
    [Serializable]
    public class Zone
    {
        public int ZoneID;
        public string Description;
        public List<IPMap> IPMaps;

        public bool ContainsIP(IPAddress ip)
        {
            if (this.IPMaps == null)
                return false;

            foreach (IPMap m in IPMaps)
            {
                if (m.ContainsIP(ip))
                    return true;
            }
            return false;
        }

        public override string ToString()
        {
            return ZoneID + " - " + Description;
        }
    }
}
