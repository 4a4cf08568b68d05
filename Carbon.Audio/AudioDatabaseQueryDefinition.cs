/*
 * Pairs a query's key tags with the XOR of those keys, computed once at construction, so later
 * changes to Keys do not update CombinedKeys.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Audio
{
    public struct AudioDatabaseQueryDefinition
    {
        public readonly AudioTagCollection Keys;

        public readonly WwiseShortID CombinedKeys;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AudioDatabaseQueryDefinition(AudioTagCollection keys)
        {
            this.Keys = keys;

            this.CombinedKeys = keys.CombineKeys();
        }
    }
}
