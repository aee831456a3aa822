/*
 * Holds the tracking data for one install and estimates from it whether the user gave up before
 * playing.
 */
using System;

namespace Zenlefen.Patcher.Data
{
    [Serializable]
    public class InstallRecord
    {
        public Guid ID;
        public string IP;
        public DateTime InstallTime;
        public DateTime? UninstallTime;
        public DateTime LastPing;

        public int? Source;
        public int? PortalID;
        public int? CompletedStep;
        public int? CompletedMB;
        public int? BandwidthKBsec;
        public string CDN;

        public string OS;

        public string Username;

        public string Country;
        public string Continent;

        /// <summary>
        /// The checks run in order. A recorded uninstall, when asked for, means quit, and reaching
        /// the play step means not quit. Otherwise the hours since LastPing decide: over 48 means
        /// quit, under 6 means still active, and in between it means quit only if the step is
        /// unknown or no later than GAME_FINISH_DOWNLOAD.
        /// </summary>
        public bool ProbablyQuitBeforePlay(bool lookAtUninstall)
        {
            if (lookAtUninstall && this.UninstallTime.HasValue)
                return true;

            // pressed play, must have made it
            if ((this.CompletedStep ?? 0) >= (int)NEWUSER_STEP.PLAY_PRESSED)
                return false;

            // LastPing is subtracted from the current UTC time, so it must be stored in UTC.
            TimeSpan ts = DateTime.Now.ToUniversalTime() - this.LastPing;
            if (ts.TotalHours > 48)
                return true;

            // of course this could be a coffee break
            if (ts.TotalHours < 6)
                return false;

            if (this.CompletedStep == null || this.CompletedStep <= (int)NEWUSER_STEP.GAME_FINISH_DOWNLOAD)
                return true;

            return false;
        }
    }
}
