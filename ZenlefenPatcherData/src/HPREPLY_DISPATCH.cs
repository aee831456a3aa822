/*
 * Holds one dispatch instruction in which Action selects which payload field carries data.
 * ToString builds a log line that reads only the field tied to that action.
 */
using System;

namespace Zenlefen.Patcher.Data
{
    [Serializable]
    public class HPREPLY_DISPATCH
    {
        [Serializable]
        public enum ACTION
        {
            NOTHING = 0,
            META,
            UPDATE_PRODUCT,
            ACTIVATE_IMPORTED,
            DELETE_IMPORTED,
            GET,
            /// <summary>
            /// NOTHING and MAX match no case in ToString, so they print only the prefix, e.g.
            /// "Dispatch: NOTHING".
            /// </summary>
            MAX
        }

        public ACTION Action;
        public DateTime MEffectiveGMT = DateTime.MinValue;
        public VersionInfo VersionToGet = null;
        public Product UpdatedProduct = null;
        public byte[][] Meta = null;
        public object Other = null;

        public override string ToString()
        {
            string ret = "Dispatch: " + Action;

            switch (Action)
            {
                case ACTION.META:
                    // Prints only the effective time and the length of the first Meta array, so
                    // for META the Meta field needs at least one element.
                    ret += "; " + MEffectiveGMT + "," + Meta[0].Length;
                    break;
                case ACTION.UPDATE_PRODUCT:
                    ret += "; " + UpdatedProduct.ToString();
                    break;
                case ACTION.ACTIVATE_IMPORTED:
                // These three actions share one branch and all print VersionToGet.
                case ACTION.DELETE_IMPORTED:
                case ACTION.GET:
                    ret += "; " + VersionToGet.ToString();
                    break;
            }

            return ret;
        }
    }
}
