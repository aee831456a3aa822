/*
 * Records a banned client identifier as raw bytes, with a hex-string view for editing and a lookup
 * over a list of bans. A ban is valid only when its identifier holds exactly 16 bytes. Setting
 * CIDString with text the hex parser rejects clears the identifier instead of throwing, and
 * IsValid then reports false.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Zenlefen.Utilities;

namespace Zenlefen.Patcher.Data
{
    [Serializable]
    public class Ban
    {
        public byte[] HashForCID;
        public DateTime Time;
        public string Info;

        public bool IsValid
        {
            get { return (this.HashForCID != null && this.HashForCID.Length == 16); }
        }

        public string CIDString
        {
            get
            {
                if (this.HashForCID == null)
                    return null;

                return ZenlefenUtils.BytesToHexString(this.HashForCID);
            }
            set
            {
                try
                {
                    this.HashForCID = ZenlefenUtils.HexStringToBytes(value);
                }
                catch
                {
                    this.HashForCID = null;
                }
            }
        }

        /// <summary>
        /// Walks the list in order and stops at the first byte-for-byte match on the identifier; a
        /// null list yields false.
        /// </summary>
        public static bool Contains(IEnumerable<Ban> list, byte[] cid)
        {
            if (list != null)
            {
                foreach (Ban b in list)
                {
                    if (ZenlefenUtils.AreByteArraysEqual(b.HashForCID, cid))
                        return true;
                }
            }
            return false;
        }
    }
}
