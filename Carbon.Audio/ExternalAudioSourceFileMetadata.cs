/*
 * Serializable record for one external audio source file: its filename, an optional loc ID, and
 * its length in milliseconds. kNoLocID marks a file with no loc ID. The metadata service reports
 * kInvalidLength when a lookup finds nothing.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Audio
{
    [Serializable]
    public class ExternalAudioSourceFileMetadata
    {
        public const int kNoLocID = 0;
        public const int kNoLength = 0;
        public const int kInvalidLength = -1;

        private string mFilename;
        private int mLocID;
        private int mLengthMs;

        public string Filename { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mFilename; [MethodImpl(MethodImplOptions.NoInlining)] set => this.mFilename = value; }
        public int LocID { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mLocID; [MethodImpl(MethodImplOptions.NoInlining)] set => this.mLocID = value; }
        public int LengthMs { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mLengthMs; [MethodImpl(MethodImplOptions.NoInlining)] set => this.mLengthMs = value; }

        public bool HasLocID { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mLocID != kNoLocID; }
    }
}
