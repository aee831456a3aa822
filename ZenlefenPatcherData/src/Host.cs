/*
 * Describes a download host and tracks how reachable it is. SetAccessTime and MarkOffline set the
 * measured access time, and RecordGoodAccess counts consecutive failures. IsVisibleOnWeb combines
 * both: a host is visible only while its time is not UInt32.MaxValue and fewer than four failures
 * in a row have been recorded. Type selects global, region or individual-file hosting, or marks a
 * flag entry.
 */
using System;

namespace Zenlefen.Patcher.Data
{
    [Serializable]
    public class Host
    {
        public int HostID;
        public string URL;

        [Obsolete]
        public int ZoneID;
        [Obsolete]
        public Zone Zone;  

        public int Type;
        public bool Active;

        [NonSerialized]
        private UInt32 _AccessTime = UInt32.MaxValue;
        [NonSerialized]
        private UInt32 ConsecutiveFailures;
        
        /// <summary>
        /// A success resets the failure streak to zero, so one good access makes a host visible
        /// again, provided it also has a measured access time.
        /// </summary>
        public void RecordGoodAccess(bool good)
        {
            if (good)
                this.ConsecutiveFailures = 0;
            else
                this.ConsecutiveFailures += 1;
        }

        // UInt32.MaxValue if unmeasured
        public UInt32 AccessTime 
        { 
            get { return this._AccessTime; }
        }
        public void MarkOffline()
        {
            this._AccessTime = UInt32.MaxValue;
        }

        public void SetAccessTime(UInt32 time)
        {
            this._AccessTime = time;
        }

        public bool IsVisibleOnWeb
        {
            get { return (this._AccessTime != UInt32.MaxValue) && (this.ConsecutiveFailures < 4); }
        }

        public bool IsFlatHost
        {
            get
            {
                return (this.Type == (int)TYPE.INDIVIDUAL_FILE);
            }
        }

        public enum TYPE
        {
            GLOBAL = 0,
            REGION = 1,
            INDIVIDUAL_FILE = 2,
            FLAG_USE_IN_ORDER = 99
        };

        public bool IsFlagForInOrder
        {
            get
            {
                return (this.Type == (int)TYPE.FLAG_USE_IN_ORDER);
            }
        }

        public override string ToString()
        {
            return this.HostID + " - " + URL;
        }
    }
}
