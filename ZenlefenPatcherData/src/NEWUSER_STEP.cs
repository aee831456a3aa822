/*
 * Numbers the steps of a new user's path from installer through download, prerequisites and play.
 * A separate block starting at 100 covers game boot progress.
 */
using System;

namespace Zenlefen.Patcher.Data
{
    [Serializable]
    public enum NEWUSER_STEP
    {
        NONE = 0,
        MSI = 1,
        START_LAUNCHER = 2,
        GAME_START_DOWNLOAD = 3,
        GAME_DOWNLOAD_IN_PROGRESS = 4,
        GAME_FINISH_DOWNLOAD = 5,
        GAME_FINISH_INSTALL = 6,
        PREREQS_STARTED = 7,
        REREQS_FINISHED = 8,
        PLAY_PRESSED = 9,
        DONE_MATCH_ENTERED = 10,
        DONE_MATCH_PLUS_2ND_PLAY_PRESSED = 11,
        /// <summary>
        /// Each later member takes an implicit value one higher, so GAME_BOOT_PROGRESS_17 is 117,
        /// and inserting a member shifts every value after it.
        /// </summary>
        GAME_BOOT_PROGRESS_0 = 100,
        GAME_BOOT_PROGRESS_1,
        GAME_BOOT_PROGRESS_2,
        GAME_BOOT_PROGRESS_3,
        GAME_BOOT_PROGRESS_4,
        GAME_BOOT_PROGRESS_5,
        GAME_BOOT_PROGRESS_6,
        GAME_BOOT_PROGRESS_7,
        GAME_BOOT_PROGRESS_8,
        GAME_BOOT_PROGRESS_9,
        GAME_BOOT_PROGRESS_10,
        GAME_BOOT_PROGRESS_11,
        GAME_BOOT_PROGRESS_12,
        GAME_BOOT_PROGRESS_13,
        GAME_BOOT_PROGRESS_14,
        GAME_BOOT_PROGRESS_15,
        GAME_BOOT_PROGRESS_16,
        GAME_BOOT_PROGRESS_17,
        /// <summary>
        /// Fixed at 999, outside both numbered ranges.
        /// </summary>
        UNKNOWN_BACKWARDS_COMPATIBLE = 999
    }
}
