/*
 * A key and value pair of Wwise short IDs, compared by both parts. The database and its readers
 * use it as the unit of every insertion record and query.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Audio
{
    public struct AudioTag : IEquatable<AudioTag>
    {
        /// <summary>
        /// Both parts are WwiseShortID.None.
        /// </summary>
        public static readonly AudioTag None = new AudioTag(WwiseShortID.None, WwiseShortID.None);

        public WwiseShortID Key;
        public WwiseShortID Value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AudioTag(AudioTag tag) : this(tag.Key, tag.Value)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AudioTag(WwiseShortID key, WwiseShortID value)
        {
            this.Key = key;
            this.Value = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(AudioTag a, AudioTag b)
        {
            return a.Key == b.Key && a.Value == b.Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(AudioTag a, AudioTag b)
        {
            return a.Key != b.Key || a.Value != b.Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object o)
        {
            // Boxed tags compare by value; any other type gives false.
            return o is AudioTag t && this.Equals(t);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(AudioTag o)
        {
            return this.Key == o.Key && this.Value == o.Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // XOR hash: (A,B) and (B,A) hash the same but are not equal, and a tag with equal key
            // and value always hashes to the same result.
            return (int) this.Key ^ (int) this.Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return $"AudioTag(Key: '{this.Key}', Value:'{this.Value}')";
        }

        /// <summary>
        /// ReconcileInsertionRecordWithQueryDefinitions uses this to tell a tag the query filled in
        /// from an empty slot.
        /// </summary>
        public bool IsValid { [MethodImpl(MethodImplOptions.NoInlining)] get => this.Key.IsValid && this.Value.IsValid; }
    }
}
