using System;
using System.Net;

namespace Zenlefen.Patcher.Data
{
    /// <summary>
    /// Ping times per 3-byte chunks of IP addresses.
    /// </summary>
    [Serializable]
    public class PingHistory
    {
        public int PingHistoryID;

        public Int64 IP; // IP as a number; the 3-byte constructor keeps only the high 3 bytes
        public string IPAsString;   // dotted form of the address, not in db

        public int AveragePing;
        public int TotalPings;

        public PingHistory()
        {
        }

        public static ulong GetULongFromIP(IPAddress ipIn)
        {
            byte[] bytes = ipIn.GetAddressBytes();
            // .net gives most significant byte first, we need to assemble this in a little-endian style word
            Array.Reverse(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }

        public static int GetHigh3BytesForIP(IPAddress ip)
        {
            UInt64 ulIp = GetULongFromIP(ip);

            ulIp = ulIp & ~(UInt64)0xFF;

            if (ulIp >= (1L << 32))
                return 0;

            ulIp = ulIp >> 8;    // as integer is fine!

            return (int)ulIp;
        }

        public PingHistory(int i3ByteAdr, int totalTime, int totalPings)
        {
            // scale up for comparison purposes
            Int64 iShift = ((Int64)i3ByteAdr << 8);
            this.IP = iShift;

            // need most significant first, like IPAddress.Parse
            byte[] high3Bytes = BitConverter.GetBytes((Int32)iShift);
            Array.Reverse(high3Bytes);

            IPAddress adr = new IPAddress(BitConverter.ToInt32(high3Bytes, 0));
            
            this.IPAsString = adr.ToString();

            this.TotalPings = totalPings;

            if (totalPings == 0)
                this.AveragePing = 0;
            else
                this.AveragePing = totalTime / totalPings;
        }

        public PingHistory(IPAddress ipAddr, int totalTime, int totalPings)
        {
            UInt64 ulIp = GetULongFromIP(ipAddr);

            this.IP = (Int64)ulIp;
            this.IPAsString = ipAddr.ToString();

            this.TotalPings = totalPings;

            if (totalPings == 0)
                this.AveragePing = 0;
            else
                this.AveragePing = totalTime / totalPings;
        }
    }
}
