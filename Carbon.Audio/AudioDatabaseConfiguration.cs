/*
 * Carries the key values and master key that an AudioDatabase copies into its own properties when
 * it is constructed.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Audio
{
    public struct AudioDatabaseConfiguration
    {
        public AudioDatabaseKeyValues KeyValues;
        public WwiseShortID MasterKey;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AudioDatabaseConfiguration(AudioDatabaseKeyValues keyValues, WwiseShortID masterKey)
        {
            this.KeyValues = keyValues;
            this.MasterKey = masterKey;
        }
    }
}
