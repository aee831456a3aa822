/*
 * Pairs an MD5 byte array with an unsigned 32-bit length; the constructor keeps the array
 * reference it is given.
 */
using System;

namespace Zenlefen.Patcher.Data
{
    [Serializable]
    public struct SMD5AndLength
    {
        public byte[] MD5;
        public uint Length;

        public SMD5AndLength(byte[] md5, uint len)
        {
            MD5 = md5;
            Length = len;
        }
    }
}
