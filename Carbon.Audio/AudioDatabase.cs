using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Collections.Extensions;

namespace Carbon.Audio
{
    /// <summary>
    /// The audio database is a structured set of entries allowing for flexible query operations based on a set of constraints defined by a combination of audio tags.
    /// In the context of Wwise audio event query operations, the audio database is useful for finding state dependent media to play back an audio object in a given context.
    /// Design notes:
    /// - Each database entry is defined by a tag combination which is the result of combining all of its constituent tags into a string hash.
    /// - Each query operation is performed against a database query definition, which is a compound string hash of tag keys which defines the tags to query; we ignore
    ///   any extraneous tags in the query and we prioritize tag subset queries from largest to smallest; we can check if a database contains a particular query key in
    ///   constant time.  Note that when a new entry is inserted, we only need to compare and insert as many combinations as there are tags to query, considering the
    ///   memory guarantees and lookup performance guarantees of a dictionary insertion operation, insertion (on average) is not an expensive operation and querying (on
    ///   average) is performed in constant time.
    /// - Each audio tag key has a logical "rollback value", which is the next tag to query if a specific tag value isn't found in the database.  Rollback values arrive
    ///   from gameplay as a deviation from the expected satisfaction os the tag.  Rollback values are specified on a per-query basis.
    /// - We have a master key, guaranteed to preexist in any database instance; the master key is queried for tags which are not specified in a query.
    /// </summary>
    public class AudioDatabase<Entry>
    {
        /// <summary>
        /// Starting capacity for the rollback tag collections; it only sizes the first allocation.
        /// </summary>
        private const int kInitialCollectionSize = 8;
        private const int kInitialQuerySize = 16;
        private const int kInitialQueryDefinitionSize = 16;

        /// <summary>
        /// Entries keyed by the XOR of their tag values; a duplicate combined value is rejected by
        /// TryAdd and never overwrites.
        /// </summary>
        private readonly Dictionary<WwiseShortID, Entry> mEntries;
        /// <summary>
        /// Reused by FindTagRollbackValues to collect distinct rollback values without allocating
        /// per call; cleared on each use.
        /// </summary>
        private readonly Dictionary<WwiseShortID, int> mKeyIndexScratchpad;
        /// <summary>
        /// One rollback collection per tag position in the current record, kept index-aligned with
        /// mRollbackTagEnumerators.
        /// </summary>
        private Collection<Collection<AudioTag>> mRollbackTags;
        /// <summary>
        /// Enumerators are structs, so each one advanced or reset must be written back into this
        /// collection to keep its position.
        /// </summary>
        private Collection<Collection<AudioTag>.Enumerator> mRollbackTagEnumerators;

        public AudioTagCollection Query { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public AudioDatabaseKeyValues KeyValues { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Dictionary<WwiseShortID, AudioDatabaseQueryDefinition> QueryDefinitions { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public WwiseShortID MasterKey { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AudioDatabase(AudioDatabaseConfiguration configuration)
        {
            this.mEntries = new Dictionary<WwiseShortID, Entry>();
            this.mKeyIndexScratchpad = new Dictionary<WwiseShortID, int>(kInitialCollectionSize);
            this.mRollbackTags = new Collection<Collection<AudioTag>>();
            this.mRollbackTagEnumerators = new Collection<Collection<AudioTag>.Enumerator>();
            this.Query = new AudioTagCollection();
            this.KeyValues = configuration.KeyValues;
            this.QueryDefinitions = new Dictionary<WwiseShortID, AudioDatabaseQueryDefinition>(kInitialQueryDefinitionSize);
            this.MasterKey = configuration.MasterKey;
        }

        public DictionaryExtensions.ValueIterator<WwiseShortID, Entry> Values { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mEntries.GetValueIterator<WwiseShortID, Entry>(); }

        /// <summary>
        /// Adds the entry under the combined values of the whole record and then of each smaller
        /// leading subset of its tags, the keys that a query tries from largest to smallest.
        /// Returns false on the first combined value that is already present, leaving any earlier
        /// insertions from this call in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryAddEntry(AudioTagCollection insertionRecord, Entry entry)
        {
            // Rollback collections must be sized to the record before the loop, since the loop
            // iterates over them.
            this.ExpandRollbackTagsToFitRecord(insertionRecord);
            var queryDepth = insertionRecord.Count;
            foreach (var rollbackTags in this.mRollbackTags)
            {
                var combinedTagValues = insertionRecord.CombineValues(queryDepth--);
                if (!this.TryAddEntry(combinedTagValues, entry))
                {
                    return false;
                }

                // Steps the enumerator odometer; the subsets inserted here come from the record,
                // not from Query.
                this.AdvanceRollbackTags(this.mRollbackTagEnumerators);
            }

            return true;
        }

        /// <summary>
        /// Resizes both parallel rollback collections to exactly one per record tag, then refills
        /// each from the key's value set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExpandRollbackTagsToFitRecord(AudioTagCollection insertionRecord)
        {
            var rollbackTagCount = insertionRecord.Count;

            // Grow and shrink in lockstep so index i always pairs a rollback collection with its
            // own enumerator.
            while (this.mRollbackTags.Count < rollbackTagCount)
            {
                var rollbackTags = new Collection<AudioTag>();
                this.mRollbackTags.Add(rollbackTags);
                this.mRollbackTagEnumerators.Add(rollbackTags.GetEnumerator());
            }

            while (this.mRollbackTags.Count > rollbackTagCount)
            {
                this.mRollbackTags.TryRemoveAt(this.mRollbackTags.Count - 1);
                this.mRollbackTagEnumerators.TryRemoveAt(this.mRollbackTagEnumerators.Count - 1);
            }

            // Filled after resizing because FindTagRollbackValues writes by index into an existing
            // collection. Query starts as the record itself, and each enumerator starts again
            // before the first rollback value.
            this.Query.Clear();
            for (int i = 0; i < rollbackTagCount; ++i)
            {
                this.Query.Add(insertionRecord[i]);
                this.FindTagRollbackValues(insertionRecord[i], this.mRollbackTags[i]);
                this.mRollbackTagEnumerators[i] = this.mRollbackTags[i].GetEnumerator();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryAddEntry(WwiseShortID combinedTagValues, Entry entry)
        {
            return this.mEntries.TryAdd(combinedTagValues, entry);
        }

        /// <summary>
        /// Rewrites insertionRecord in place so it holds the query-definition tags plus defaults
        /// for any other keys, and returns the definition used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AudioDatabaseQueryDefinition ReconcileInsertionRecordWithQueryDefinitions(ref AudioTagCollection insertionRecord, object recordDescriptionProvider)
        {
            // Pooled scratch collection; it is released before returning, so nothing may keep a
            // reference to it.
            var tempTags = PooledAudioTagCollection.Reserve();

            // Guarantees the master key has a definition, so the fallback lookup below cannot
            // throw; TryAdd leaves an existing one untouched.
            this.QueryDefinitions.TryAdd(MasterKey, new AudioDatabaseQueryDefinition(AudioTagCollection.Empty));

            // Look up the query definition for the keys of the insertion record, falling back to the master key
            if (this.TryFindQueryDefinition(insertionRecord.CombineKeys(), out var queryDefinition) == false)
            {
                // Master definition has no keys, so only the default-filling loop below
                // contributes tags in this case.
                queryDefinition = this.QueryDefinitions[this.MasterKey];
            }

            // Write the query definition into the tempTags collection, this will overwrite values in the temp tags collection with any values which are required by the query
            this.FilterTagsToQueryDefinition(queryDefinition, insertionRecord, tempTags);

            // Now find the default values from the insertion record and write them into any keys which did not have an explicit value defined by the query
            foreach (var tag in insertionRecord)
            {
                // A tag already written with both key and value valid takes priority over the
                // record's default.
                if (tempTags.TryGetTagForKey(tag.Key, out var queryTag) && queryTag.IsValid)
                {
                    // This tag key was defined by the query, we don't want to reconcile it with the insertion record
                    continue;
                }

                // queryTag is reused from the failed lookup, so both fields are set explicitly
                // before adding.
                queryTag.Key = tag.Key;
                queryTag.Value = this.KeyValues.GetDefaultValue(tag.Key);

                tempTags.Add(queryTag);
            }

            // Copy back rather than swap references, because the caller owns and later releases
            // the collection passed in.
            insertionRecord.Clear();
            foreach (var tag in tempTags)
            {
                insertionRecord.Add(tag);
            }

            tempTags.Release();
            return queryDefinition;
        }

        /// <summary>
        /// On success, overwrites the values of the first queryDepth tags with the values that
        /// actually matched, so callers learn which fallback was used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FindEntryAndWriteBack(AudioTagCollection queryTags, out Entry foundEntry)
        {
            this.ExpandRollbackTagsToFitRecord(queryTags);
            if (this.FindEntry(queryTags, out foundEntry, out var queryDepth) == false)
            {
                return false;
            }

            // Query is indexed in parallel with queryTags here, so both must share tag order and
            // Query must hold at least queryDepth tags.
            for (var i = 0; i < queryTags.Count; ++i)
            {
                if (i >= queryDepth)
                {
                    break;
                }

                var tag = queryTags[i];
                tag.Value = this.Query[i].Value;

                queryTags[i] = tag;
            }

            return true;
        }

        /// <summary>
        /// If no query definition matches the tags' keys, filteredTags stays empty and the search
        /// runs on an empty query.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CreateFilteredQueryThenFindEntries(AudioTagCollection queryTags, out Entry foundEntry)
        {
            var filteredTags = PooledAudioTagCollection.Reserve();
            this.TryFilterTagsToQueryDefinition(queryTags, filteredTags);

            var result = this.FindEntryAndWriteBack(filteredTags, out foundEntry);

            filteredTags.Release();
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryFindQueryDefinition(WwiseShortID keyValue, out AudioDatabaseQueryDefinition queryDefinition)
        {
            return this.QueryDefinitions.TryGetValue(keyValue, out queryDefinition);
        }

        /// <summary>
        /// Asserts if the key has no default and then yields a tag whose value is
        /// WwiseShortID.None.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AudioTag GetDefaultTag(WwiseShortID key)
        {
            AudioTag tag;
            tag.Key = key;
            tag.Value = this.KeyValues.GetDefaultValue(key);
            return tag;
        }

        /// <summary>
        /// Tries the query as given first, then walks every rollback combination until one matches
        /// or all are exhausted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool FindEntry(AudioTagCollection queryTags, out Entry foundEntry, out int queryDepth)
        {
            if (this.QueryWithRollbackTags(queryTags, this.mRollbackTagEnumerators, out foundEntry, out queryDepth))
            {
                return true;
            }

            // Each advance writes the next combination into Query, which is why Query rather than
            // queryTags is searched inside the loop.
            while (this.AdvanceRollbackTags(this.mRollbackTagEnumerators))
            {
                if (this.QueryWithRollbackTags(this.Query, this.mRollbackTagEnumerators, out foundEntry, out queryDepth))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sizes the rollback state to these tags before searching; the found depth is dropped
        /// here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FindEntry(AudioTagCollection tags, out Entry foundEntry)
        {
            this.ExpandRollbackTagsToFitRecord(tags);

            if (this.FindEntry(tags, out foundEntry, out var foundQueryDepth) == false)
            {
                return false;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryFindEntry(WwiseShortID key, out Entry foundEntry)
        {
            return this.mEntries.TryGetValue(key, out foundEntry);
        }

        /// <summary>
        /// Advances the enumerators like an odometer: the first enumerator that can move steps
        /// once, and every lower one is reset to its first item.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AdvanceRollbackTags(Collection<Collection<AudioTag>.Enumerator> rollbackTags)
        {
            // Returns false only when no enumerator can advance, which ends the search in
            // FindEntry.
            for (int i = 0; i < rollbackTags.Count; ++i)
            {
                var tagEnumerator = rollbackTags[i];
                if (tagEnumerator.MoveNext())
                {
                    // Written back before use because the enumerator is a copied struct.
                    rollbackTags[i] = tagEnumerator;
                    this.Query[i] = tagEnumerator.Current;

                    for (int j = 0; j < i; ++j)
                    {
                        var resetEnumerator = rollbackTags[j];
                        resetEnumerator.Reset();
                        // MoveNext after Reset is needed so Current points at the first item
                        // rather than before it.
                        resetEnumerator.MoveNext();
                        rollbackTags[j] = resetEnumerator;

                        this.Query[j] = resetEnumerator.Current;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// On failure, foundEntry is default and queryDepth is 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool QueryWithRollbackTags(AudioTagCollection query, Collection<Collection<AudioTag>.Enumerator> rollbackTags, out Entry foundEntry, out int queryDepth)
        {
            var querySize = query.Count;
            for (queryDepth = querySize; queryDepth > 0; --queryDepth)
            {
                var queryKey = query.CombineValues(queryDepth);
                if (this.mEntries.TryGetValue(queryKey, out foundEntry))
                {
                    return true;
                }
            }

            foundEntry = default;
            queryDepth = 0;
            return false;
        }

        /// <summary>
        /// Returns false and leaves outputTags untouched when no definition exists for the XOR of
        /// the input keys.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryFilterTagsToQueryDefinition(AudioTagCollection inputTags, AudioTagCollection outputTags)
        {
            if (this.TryFindQueryDefinition(inputTags.CombineKeys(), out var queryDefinition))
            {
                this.FilterTagsToQueryDefinition(queryDefinition, inputTags, outputTags);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Produces one tag per definition key, in definition order; throws if the input lacks any
        /// of those keys.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FilterTagsToQueryDefinition(AudioDatabaseQueryDefinition queryDefinition, AudioTagCollection inputTags, AudioTagCollection outputTags)
        {
            var queryKeys = queryDefinition.Keys;
            for (var i = 0; i < queryKeys.Count; ++i)
            {
                var queryTag = queryKeys[i];
                if (inputTags.TryGetTagForKey(queryTag.Key, out var inputTag) == false)
                {
                    throw new InvalidOperationException("The queryDefinition and types parameters must describe the same target key.", new KeyNotFoundException($"Could not find entry in inputTags or types for key '{queryTag.Key}'"));
                }

                AudioTag outputTag;
                outputTag.Key = queryTag.Key;
                // Keeps the input value only when the key has a default and the value is
                // registered for that key; otherwise the default is used.
                outputTag.Value = this.KeyValues.TryGetDefaultValue(queryTag.Key, out var defaultValue) && this.KeyValues.ContainsValue(queryTag.Key, inputTag.Value) ? inputTag.Value : defaultValue;

                outputTags.Add(outputTag);
            }
        }

        /// <summary>
        /// Fills rollbackValues with the distinct rollback values registered for the tag's key, one
        /// tag each; an unknown key yields an empty collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FindTagRollbackValues(AudioTag tag, Collection<AudioTag> rollbackValues)
        {
            this.KeyValues.TryGetKeyValueSet(tag.Key, out var valueToKeyMap);
            this.mKeyIndexScratchpad.Clear();

            if (valueToKeyMap != null)
            {
                foreach (var pair in valueToKeyMap)
                {
                    // TryAdd deduplicates: values sharing a rollback value contribute one entry.
                    this.mKeyIndexScratchpad.TryAdd(pair.Value.RollbackValue, 0);
                }
            }

            // Sized by the distinct rollback values, so no slot keeps a tag from an earlier key.
            var potentialRollbackValueCount = this.mKeyIndexScratchpad.Count;

            // Pad or trim to the exact size so the indexed writes below stay in range.
            while (rollbackValues.Count < potentialRollbackValueCount)
            {
                AudioTag placeholderTag;
                placeholderTag.Key = tag.Key;
                placeholderTag.Value = WwiseShortID.None;
                rollbackValues.Add(placeholderTag);
            }

            while (rollbackValues.Count > potentialRollbackValueCount)
            {
                rollbackValues.TryRemoveAt(rollbackValues.Count - 1);
            }

            var i = 0;
            foreach (var pair in this.mKeyIndexScratchpad)
            {
                var rollbackValue = pair.Key;

                rollbackValues[i] = new AudioTag(tag.Key, rollbackValue);
                ++i;
            }
        }
    }
}
