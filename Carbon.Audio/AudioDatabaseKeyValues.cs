/*
 * Records which values each tag key accepts, the rollback value for each, and a default value per
 * key, and answers lookups on them for AudioDatabase. AudioDatabase gathers the distinct rollback
 * values of a key's value set as fallbacks to try, and it checks ContainsValue and the key's
 * default when filtering tags. It also falls back to GetDefaultValue for keys a query definition
 * leaves out. Value sets and defaults are stored apart, so a key can have a default without any
 * registered values, and the reverse.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections.Extensions;

namespace Carbon.Audio
{
    /// <summary>
    /// One registered value of a tag key, with the value to fall back to when it cannot be matched.
    /// </summary>
    public struct AudioDatabaseKeyValue
    {
        /// <summary>
        /// Every field is None, including the rollback value.
        /// </summary>
        public static readonly AudioDatabaseKeyValue Empty = new AudioDatabaseKeyValue { Key = WwiseShortID.None, Value = WwiseShortID.None, RollbackValue = WwiseShortID.None };

        private WwiseShortID mKey;
        private WwiseShortID mValue;
        /// <summary>
        /// Across one key's value set, AudioDatabase keeps one fallback per distinct rollback
        /// value, in no sorted order.
        /// </summary>
        private WwiseShortID mRollbackValue;

        public WwiseShortID Key { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mKey; [MethodImpl(MethodImplOptions.NoInlining)] set => this.mKey = value; }
        public WwiseShortID Value { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mValue; [MethodImpl(MethodImplOptions.NoInlining)] set => this.mValue = value; }
        public WwiseShortID RollbackValue { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mRollbackValue; [MethodImpl(MethodImplOptions.NoInlining)] set => this.mRollbackValue = value; }
    }

    public class AudioDatabaseKeyValues
    {
        private const int kInitialDictionaryCapacity = 16;
        private const int kInitialValueToKeyCapacity = 256;

        /// <summary>
        /// Key to a map from value to its full record, so checking whether a key accepts a value is
        /// a single lookup.
        /// </summary>
        private readonly Dictionary<WwiseShortID, Dictionary<WwiseShortID, AudioDatabaseKeyValue>> mKeyValueSets;
        /// <summary>
        /// Reverse map from value to key; it holds one key per value even when several keys
        /// register that value.
        /// </summary>
        private readonly Dictionary<WwiseShortID, WwiseShortID> mValueToKey;
        /// <summary>
        /// Defaults are set only through SetDefaultValue and are never checked against the key's
        /// registered values.
        /// </summary>
        private readonly Dictionary<WwiseShortID, WwiseShortID> mDefaultValues;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AudioDatabaseKeyValues()
        {
            this.mKeyValueSets = new Dictionary<WwiseShortID, Dictionary<WwiseShortID, AudioDatabaseKeyValue>>(kInitialDictionaryCapacity);
            this.mValueToKey = new Dictionary<WwiseShortID, WwiseShortID>(kInitialValueToKeyCapacity);
            this.mDefaultValues = new Dictionary<WwiseShortID, WwiseShortID>(kInitialDictionaryCapacity);
        }

        /// <summary>
        /// A repeated value under the same key keeps the first record in the value set, while the
        /// reverse map keeps the key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(AudioDatabaseKeyValue keyValue)
        {
            if (this.mKeyValueSets.TryGetValue(keyValue.Key, out var valueSet) == false)
            {
                // A key's value set is created on its first Add, so keys with only a default have
                // no value set.
                valueSet = new Dictionary<WwiseShortID, AudioDatabaseKeyValue>(kInitialDictionaryCapacity);
                this.mKeyValueSets.Add(keyValue.Key, valueSet);
            }
            valueSet.TryAdd(keyValue.Value, keyValue);

            // Values must be unique across keys; a clash asserts, and the reverse map then points
            // at the newest key.
            if (this.mValueToKey.TryGetValue(keyValue.Value, out var existingKey) && existingKey != keyValue.Key)
            {
                Assert.Fail($"AudioDatabaseKeyValues contains a value '{keyValue.Value}' for key '{existingKey}', but is being asked to add another key for the same value: '{keyValue.Key}'! The AudioDatabaseKeyValue structure doesn't support the use of duplicate values at this time; for more detailed information, please see https://tracker.example/issues/400");
            }
            this.mValueToKey[keyValue.Value] = keyValue.Key;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetDefaultValue(WwiseShortID key, WwiseShortID value)
        {
            // A later call replaces the earlier default for the key.
            this.mDefaultValues[key] = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetDefaultValue(WwiseShortID key, out WwiseShortID value)
        {
            return this.mDefaultValues.TryGetValue(key, out value);
        }

        /// <summary>
        /// Asserts when no default is set and returns WwiseShortID.None.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WwiseShortID GetDefaultValue(WwiseShortID key)
        {
            if (this.mDefaultValues.TryGetValue(key, out var value) == false)
            {
                Assert.Fail($"Failed to find key {key} in default values");
                return WwiseShortID.None;
            }
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsKey(WwiseShortID key)
        {
            // Only keys that have had at least one Add count; setting a default alone does not.
            return this.mKeyValueSets.ContainsKey(key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsValue(WwiseShortID key, WwiseShortID value)
        {
            // An unknown key yields false rather than asserting.
            if (this.mKeyValueSets.TryGetValue(key, out var valueSet))
            {
                return valueSet.ContainsKey(value);
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetKeyValueSet(WwiseShortID key, out Dictionary<WwiseShortID, AudioDatabaseKeyValue> keyValueSet)
        {
            // For an unknown key the out value is null, which AudioDatabase treats as an empty
            // value set.
            return this.mKeyValueSets.TryGetValue(key, out keyValueSet);
        }

        /// <summary>
        /// Returns WwiseShortID.None for a value never added.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WwiseShortID FindKeyForValue(WwiseShortID value)
        {
            if (this.mValueToKey.TryGetValue(value, out var key))
            {
                return key;
            }
            return WwiseShortID.None;
        }
    }
}
