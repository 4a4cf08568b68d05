/*
 * Loads audio database entries from a CSV file. Each line is filled into a TRecordCSV through its
 * public fields, and a derived reader turns that record into an entry plus a tag record. The
 * database then rewrites the record against its query definitions, and the entry is added under
 * the record's tag combinations. A static description provider, shared per record type, tracks the
 * current file, line and record so messages can point to the source row. ReaderContext hands the
 * database, a per-file record map and that provider to derived readers, and lets them look up
 * entries already added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.IO.CSV;
using Carbon.Core.Rtti;

namespace Carbon.Audio
{
    public abstract class AudioDatabaseCSVReader<TRecordCSV, TEntry> : IAudioDatabaseReader<TEntry> where TRecordCSV : new()
    {
        private const int kInitialKeyCapacity = 16;

        /// <summary>
        /// These are the public instance fields declared on TRecordCSV, in the order reflection
        /// returns them. They decide both how a CSV line fills a record and how a record is
        /// printed.
        /// </summary>
        private static FieldInfo[] kEntryFields;
        /// <summary>
        /// There is one provider per closed generic type, shared by every reader of that record
        /// type. Read resets its file and line for each file, so two reads of the same TRecordCSV
        /// must not run at once.
        /// </summary>
        private static RecordDescriptionProvider sEntryDescriptionProvider;

        public abstract WwiseShortID MasterKey { get; }

        /// <summary>
        /// Derived readers build the entry for one record and fill insertionRecord with its tags.
        /// The collection comes by ref, so it can be replaced, but Read only ever releases the
        /// pooled instance it passed in.
        /// </summary>
        public abstract TEntry ReadRecord(TRecordCSV record, ReaderContext readerContext, ref AudioTagCollection insertionRecord);

        /// <summary>
        /// Called once after every line of the file has been added; the base version does nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void PostRead(ReaderContext reader)
        {
        }

        /// <summary>
        /// Writes each CSV field as "name value " so the provider's description lists the whole
        /// row.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ConvertRecordToString(TRecordCSV entry)
        {
            using var sb = PooledStringBuilder.Reserve();
            sb.Capacity = 256;

            const string kSpace = " ";

            foreach (var info in kEntryFields)
            {
                sb.Append(info.Name);
                sb.Append(kSpace);
                sb.Append(info.GetValue(entry));
                sb.Append(kSpace);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Each line runs in a fixed order: fill the record, call ReadRecord, reconcile with the
        /// query definitions, then TryAddEntry. Reconciling must come before the add because it
        /// rewrites the record into the definition's keys and default values. TryAddEntry's result
        /// is not checked, so a tag combination already present keeps the entry added first under
        /// it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(string filename, AudioDatabase<TEntry> database)
        {
            // A null or empty path fails an assertion and returns at once. No context is created
            // and PostRead is not called.
            if (string.IsNullOrEmpty(filename))
            {
                Assert.Fail("Audio Database CSV Reader tried to read a file but was provided an invalid path");
                return;
            }

            using var file = File.OpenRead(filename);
            using var reader = new CarbonCSVReader(file);

            // Each file gets a new, empty record map, so lookups through this context only see
            // what derived readers add during this read.
            var readerContext = new ReaderContext(database, new Dictionary<WwiseShortID, WwiseShortID>(kInitialKeyCapacity),sEntryDescriptionProvider);
            sEntryDescriptionProvider.FileName = filename;
            // LineNumber counts the lines loaded so far, starting at zero; the description prints
            // it plus one.
            sEntryDescriptionProvider.LineNumber = 0;

            while (reader.LoadNextLine((int) CarbonCSVReader.Params.SkipEmptyFields))
            {
                var fieldView = reader.CurrentLine;
                var entry = new TRecordCSV();

                // The returned instance is kept, which matters when TRecordCSV is a struct passed
                // by value.
                entry = fieldView.FillInstanceFromFieldArray(entry, kEntryFields);
                sEntryDescriptionProvider.Entry = entry;

                // The reserved collection is held apart from localRecord because ReadRecord may
                // swap localRecord through the ref.
                var pooledRecord = PooledAudioTagCollection.Reserve();
                AudioTagCollection localRecord = pooledRecord;
                var localEntry = this.ReadRecord(entry, readerContext, ref localRecord);
                // Rewrites localRecord in place: first the matched query definition's tags, then
                // default values for the record's remaining keys.
                database.ReconcileInsertionRecordWithQueryDefinitions(ref localRecord, sEntryDescriptionProvider);
                database.TryAddEntry(localRecord, localEntry);

                // TryAddEntry stores only combined IDs and copies tags into the database's own
                // Query collection, so the pooled record can go back to the pool here.
                pooledRecord.Release();
                ++sEntryDescriptionProvider.LineNumber;
            }

            // Runs after the loop ends, so it sees every entry from this file.
            this.PostRead(readerContext);
        }

        /// <summary>
        /// Parses case-insensitively. Null or unknown text returns defaultValue, while numeric text
        /// also parses, even to undefined members.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TEnum ParseEnum<TEnum>(string value, TEnum defaultValue, ReaderContext readerContext) where TEnum : struct, IConvertible, IFormattable, IComparable
        {
            if (Enum.TryParse<TEnum>(value, true, out var result))
            {
                return result;
            }

            return defaultValue;
        }

        /// <summary>
        /// Runs once per closed generic type, before the first Read or ConvertRecordToString.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static AudioDatabaseCSVReader()
        {
            var entryType = typeof(TRecordCSV);
            // DeclaredOnly means fields inherited from a base class of the record type are neither
            // filled nor printed.
            var entryFields = entryType.GetFields(BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.Instance);

            kEntryFields = entryFields;
            sEntryDescriptionProvider = new RecordDescriptionProvider();
        }

        /// <summary>
        /// Its fields are overwritten as Read advances, so a held reference describes whatever line
        /// is current when ToString runs.
        /// </summary>
        public class RecordDescriptionProvider
        {
            public string FileName;
            public int LineNumber;
            public TRecordCSV Entry;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ToString()
            {
                // For example, FileName "a.csv" with LineNumber 0 gives "a.csv:1: ..." followed by
                // a newline and the field list.
                return $"{this.FileName}:{this.LineNumber + 1}: 'INTERUPTOR.{this.Entry}'\n{ConvertRecordToString(this.Entry)}";
            }
        }

        /// <summary>
        /// Passed by value into ReadRecord for each line. Its fields are readonly references, so
        /// every copy shares the same database, map and provider.
        /// </summary>
        public struct ReaderContext
        {
            public readonly AudioDatabase<TEntry> Database;
            public readonly Dictionary<WwiseShortID, WwiseShortID> InsertionRecordMap;
            public readonly RecordDescriptionProvider RecordDescriptionProvider;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ReaderContext(AudioDatabase<TEntry> database, Dictionary<WwiseShortID, WwiseShortID> insertionRecordMap, RecordDescriptionProvider descriptionProvider)
            {
                this.Database = database;
                this.InsertionRecordMap = insertionRecordMap;
                this.RecordDescriptionProvider = descriptionProvider;
            }

            /// <summary>
            /// If the record's full value combination is a key in the map, the mapped key is looked
            /// up directly. Otherwise the record is rebuilt in the master query definition's key
            /// order, skipping keys it lacks and replacing unknown values with defaults. The
            /// combination of those values is then looked up. The master definition exists only
            /// after ReconcileInsertionRecordWithQueryDefinitions has run once.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool TryFindEntryForInsertionRecord(AudioTagCollection insertionRecord, out TEntry foundEntry)
            {
                // Reserved before the branch and released after it, so one release covers both
                // paths.
                var insertionRecordKeyValues = PooledAudioTagCollection.Reserve();
                bool found;

                // XOR of every value, so the order of tags does not change the hash.
                var insertionRecordHash = insertionRecord.CombineValues();
                if (this.InsertionRecordMap.TryGetValue(insertionRecordHash, out var unmappedInsertionRecordHashKey))
                {
                    found = this.Database.TryFindEntry(unmappedInsertionRecordHashKey, out foundEntry);
                }
                else
                {
                    // This entry would have been topped off with default values, so fetch query definition for the master tag to search for any other parts of the entry we need to top off...
                    var queryDefinition = this.Database.QueryDefinitions[this.Database.MasterKey];
                    var keyCount = queryDefinition.Keys.Count;

                    for (var queryIndex = 0; queryIndex < keyCount; ++queryIndex)
                    {
                        var defaultTagKey = queryDefinition.Keys[queryIndex].Key;
                        if (insertionRecord.TryGetTagForKey(defaultTagKey, out var inputTag) == false)
                        {
                            continue;
                        }

                        // Values not listed for the key are replaced by its default, the same
                        // substitution reconciliation made before the entry was added.
                        if (this.Database.KeyValues.ContainsValue(defaultTagKey, inputTag.Value) == false)
                        {
                            insertionRecordKeyValues.Add(this.Database.GetDefaultTag(defaultTagKey));
                        }
                        else
                        {
                            insertionRecordKeyValues.Add(inputTag);
                        }
                    }

                    // XOR ignores order, so values A and B give the same key whichever tag came
                    // first.
                    found = this.Database.TryFindEntry(insertionRecordKeyValues.CombineValues(), out foundEntry);
                }

                insertionRecordKeyValues.Release();
                return found;
            }
        }
    }
}
