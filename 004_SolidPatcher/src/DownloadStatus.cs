/*
 * Holds one snapshot of a download's state, byte counts, incoming rates and piece progress, handed
 * by value to DownloadStatusHandler callbacks.
 */
using System;

namespace Solid.Patcher
{
    /// <summary>
    /// A default instance has State Invalid and every counter and rate at zero.
    /// </summary>
    public struct DownloadStatus
    {
        public DownloadStates State;
        public int Active;
        public UInt64 TotalBytes;
        public UInt64 BytesLeft;
        public double MaxIncoming;
        public double AverageIncoming;
        public double CurrentIncoming;
        public UInt64 BytesRead;
        public UInt64 BytesSent;
        public int CheckCurrentPiece;
        public int TotalPieces;
        public int PieceLength;
    }
}
