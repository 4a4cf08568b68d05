/*
 * Hands out reusable AudioTagCollection instances from one static stack pool shared by all
 * callers. AudioDatabase reserves one as scratch space and releases it before returning.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Pooling;

namespace Carbon.Audio
{
    /// <summary>
    /// Pooled collection; every Reserve must be paired with Release, and a reserved collection
    /// starts empty.
    /// </summary>
    public class PooledAudioTagCollection : AudioTagCollection, IReleasable
    {
        private const int kDefaultPoolSize = 128;
        private const int kDefaultPoolGrowthAmount = 32;

        private static readonly StackPool<PooledAudioTagCollection> sPool;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static PooledAudioTagCollection()
        {
            // The pool builds new instances on demand through this factory.
            sPool = new StackPool<PooledAudioTagCollection>(() => new PooledAudioTagCollection(), kDefaultPoolSize, kDefaultPoolGrowthAmount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PooledAudioTagCollection()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PooledAudioTagCollection Reserve()
        {
            var collection = sPool.Reserve();
            // Cleared here rather than on release, so a released collection keeps its tags until
            // it is reserved again.
            collection.Clear();
            return collection;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            // The collection goes back to the pool, so the caller must drop all references to it.
            sPool.Release(this);
        }
    }
}
