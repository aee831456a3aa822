/*
 * Serializable container bundling products, games, hosts, bans, test client addresses, whitelisted
 * executables, byte arrays and server status keyed by int.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Zenlefen.Patcher.Data
{
    [Serializable]
    public class UnifiedPatcherDB
    {
        public Product[] Products;
        public Game[] Games;
        public Host[] Hosts;
        public Ban[] Bans;
        public List<IPAddress> TestClients;
        public List<WhitelistExecutable> WhitelistEXEs;
        /// <summary>
        /// This and Code1EffectiveGMT default to DateTime.MaxValue, which is later than any real
        /// date, until assigned.
        /// </summary>
        public DateTime CheatEffectiveGMT = DateTime.MaxValue;
        public DateTime Code1EffectiveGMT = DateTime.MaxValue;
        public byte[] Code1;
        public byte[] Code2;
        public byte[] CheatEXEManifest;
        public Dictionary<int, Product.SERVER_STATUS> ServerStatus;
    }
}
