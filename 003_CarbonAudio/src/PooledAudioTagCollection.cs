using System.Runtime.CompilerServices;
using Carbon.Core.Pooling;

namespace Carbon.Audio
{
    /// <summary>
    /// Pooled collection; every Reserve must be paired with Release, and contents are not cleared
    /// by the code here.
    /// </summary>
    public class PooledAudioTagCollection : AudioTagCollection, IReleasable
    {
        private const int kDefaultPoolSize = 128;
        private const int kDefaultPoolGrowthAmount = 32;

        private static readonly StackPool<PooledAudioTagCollection> sPool;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static PooledAudioTagCollection()
        {
            sPool = new StackPool<PooledAudioTagCollection>(() => new PooledAudioTagCollection(), kDefaultPoolSize, kDefaultPoolGrowthAmount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PooledAudioTagCollection()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PooledAudioTagCollection Reserve()
        {
            return sPool.Reserve();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            sPool.Release(this);
        }
    }
}
