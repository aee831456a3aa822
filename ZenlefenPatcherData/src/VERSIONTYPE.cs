/*
 * Bit flags combinable with bitwise OR, each a distinct power of two; the value 64 is skipped.
 */
using System;

namespace Zenlefen.Patcher.Data
{
    [Flags]
    public enum VERSIONTYPE
    {
        LIVE = 1,
        /// <summary>
        /// ON_DECK keeps its bit, but any use of it compiles with an obsolete warning.
        /// </summary>
        [Obsolete]
        ON_DECK = 2,
        PATCH = 4,
        NEW_INSTALL = 8,
        OLDEST = 16,
        NEWEST = 32,
        RUNNABLE = 128,
        IMPORTED = 256,
        EFFECTIVE_NOW = 512,
        NON_TEST_ENABLED = 1024,
        DEBUG_1 = 2048
    }
}
