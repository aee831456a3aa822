/*
 * Tests whether an address lies in an inclusive range by comparing its bytes against both bounds,
 * from the most significant byte to the least.
 */
using System;
using System.Net;

namespace Zenlefen.Patcher.Data
{
    [Serializable]
    public class IPMap
    {
        public int IPMapID;
        public IPAddress RangeStart;
        public IPAddress RangeEnd;
        public int ZoneID;
        public Zone Zone;

        // inclusive end points
        public bool ContainsIP(IPAddress ip)
        {
            byte[] ipBytes = ip.GetAddressBytes();
            byte[] rs = this.RangeStart.GetAddressBytes();
            byte[] re = this.RangeEnd.GetAddressBytes();

            bool aboveStart = false;
            bool belowEnd = false;

            // Each bound is compared only until the address is known to be strictly past it. For
            // example, with start {10,0,0,0}, end {10,0,255,255} and address {10,0,5,7}, byte 2 (5
            // against 0 and 255) settles both bounds, so byte 3 is never compared. A byte equal to
            // a bound sets no flag, which keeps both end points inside the range.
            for (int i = 0; i < ipBytes.Length; ++i)
            {
                if (!aboveStart)
                {
                    if (ipBytes[i] < rs[i])
                        return false;
                    if (ipBytes[i] > rs[i])
                        aboveStart = true;
                }

                if (!belowEnd)
                {
                    if (ipBytes[i] > re[i])
                        return false;
                    if (ipBytes[i] < re[i])
                        belowEnd = true;
                }
            }
            return true;
        }
    }
}
