/*
 * An ordered list of audio tags, keyed by each tag's Key. XOR of the values or keys gives single
 * IDs that the database uses as entry and query definition keys. Order matters for values, since
 * CombineValues(count) only combines the leading tags. Key combinations ignore order.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Audio
{
    public class AudioTagCollection : KeyedCollection<WwiseShortID, AudioTag>, IAudioTagContainer
    {
        /// <summary>
        /// One shared instance, used as the master query definition's key list.
        /// </summary>
        public static readonly AudioTagCollection Empty = new AudioTagCollection();
        private const int kDefaultCapacity = 1;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override WwiseShortID GetKeyForItem(AudioTag item)
        {
            return item.Key;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(WwiseShortID key, WwiseShortID value)
        {
            AudioTag tag;
            tag.Key = key;
            tag.Value = value;

            this.Add(tag);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetTagForKey(WwiseShortID key, out AudioTag tag)
        {
            return this.TryGetValue(key, out tag);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WwiseShortID CombineValues()
        {
            // Combines all tags, the full-depth key.
            return this.CombineValues(this.Count);
        }

        /// <summary>
        /// XOR of the values of the first count tags, the leading subset that a query of that
        /// depth looks up.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WwiseShortID CombineValues(int count)
        {
            // Starts from None. With values A, B and C, depth 2 combines A and B and leaves C out,
            // so each depth is a different database key.
            var result = WwiseShortID.None;
            for (int i = 0; i < count; ++i)
            {
                // Cast to int so the XOR works on the raw ID bits.
                result = new WwiseShortID((int) result ^ (int) this[i].Value);
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WwiseShortID CombineKeys()
        {
            var result = WwiseShortID.None;
            // Because XOR ignores order, records with the same key set in any order find the same
            // query definition.
            for (int i = 0, count = this.Count; i < count; ++i)
            {
                result = new WwiseShortID((int) result ^ (int) this[i].Key);
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearValues()
        {
            // Keeps the keys and their order. Each tag is a struct copy, so it must be written
            // back through the indexer.
            for (int i = 0, count = this.Count; i < count; ++i)
            {
                var tag = this[i];
                tag.Value = WwiseShortID.None;
                this[i] = tag;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AudioTagCollection CreateCopy()
        {
            // Tags are structs, so the copy's tags are independent of this collection's.
            var copy = new AudioTagCollection();
            foreach (var item in this)
            {
                copy.Add(item);
            }

            return copy;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Joins each tag's ToString with single spaces.
            return string.Join(" ", this);
        }
    }
}
