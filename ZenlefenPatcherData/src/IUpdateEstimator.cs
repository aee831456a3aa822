/*
 * Declares two parameterless delegates, one to request an abort and one to query it, plus a
 * contract exposing byte totals, progress and an ETA.
 */
using System;

namespace Zenlefen.Patcher.Data
{
    public delegate void AbortWorkCallback();
    public delegate bool IsAbortingCallback();

    public interface IUpdateEstimator
    {
        double OverallRatio { get; set; }
        double Progress { get; }
        ulong TotalBytes { get; }
        ulong BytesFinished { get; }
        TimeSpan ETA { get; }
        bool Dirty { get; }
    }
}
