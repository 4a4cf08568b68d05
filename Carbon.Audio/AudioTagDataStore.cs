/*
 * Loads audio tags from a CSV file into several lookups that share the same AudioTagInfo objects:
 * a flat list of key/value tags, a list of distinct keys, value lists grouped by hashed key, and a
 * map from AudioTag to its info. The constructor and Refresh both run LoadFileData. It replaces
 * every collection, feeds each usable row to AddTagInfo, and then appends AudioTagInfo.Empty to
 * each list. A shared set stops key entries and value entries from being added twice.
 */
using Carbon.Core.Collections;
using Carbon.Core.Collections.Extensions;
using Carbon.Core.Serialization;
using System;
using System.Collections.Generic;
using System.IO;

namespace Carbon.Audio
{
	public class AudioTagDataStore
    {
        /// <summary>
        /// One CSV row. ReadCSVFile drops the row unless both TagName and TagValue are non-empty.
        /// </summary>
        private class CSVEntry
        {
            public string TagName;
            public string TagValue;
            public string RollbackValue;
            public string Notes;
        }

        public List<AudioTagInfo> Tags { get; private set; }
        public List<AudioTagInfo> TagKeys { get; private set; }
        public Dictionary<WwiseShortID, List<AudioTagInfo>> TagInfosByKey { get; private set; }
        public Dictionary<AudioTag, AudioTagInfo> TagInfoByTag { get; private set; }

        /// <summary>
        /// Holds every key info and key/value info added so far, so AddTagInfo puts each one into
        /// the lists only once. For example, a row "Weather"/"Rain" yields two separate entries,
        /// named "Weather" and "Weather_Rain".
        /// </summary>
        private HashSet<AudioTagInfo> mTagSet;

        public readonly List<AudioTagInfo> EmptyTagValues = new List<AudioTagInfo>();

        public AudioTagDataStore(string csvFilename)
		{
			LoadFileData(csvFilename);
		}

		private void LoadFileData(string csvFilename)
		{
			Tags = new List<AudioTagInfo>();
			TagKeys = new List<AudioTagInfo>();
			TagInfosByKey = new Dictionary<WwiseShortID, List<AudioTagInfo>>();
			TagInfoByTag = new Dictionary<AudioTag, AudioTagInfo>();
			mTagSet = new HashSet<AudioTagInfo>();

			ReadCSVFile(csvFilename);

			// Empty is added after the rows, so it comes last in Tags, TagKeys and every per-key
			// list.
			Tags.Add(AudioTagInfo.Empty);
			TagKeys.Add(AudioTagInfo.Empty);
			foreach (var tagValues in TagInfosByKey)
			{
				tagValues.Value.Add(AudioTagInfo.Empty);
			}
		}

        public void ReadCSVFile(string filename)
        {
            // Any failure while opening or parsing the file is swallowed, and rows added before
            // the failure stay in the lookups.
            try
            {
                using (FileStream csv = File.Open(filename, FileMode.Open, FileAccess.Read))
                {
                    using (CSVReader<CSVEntry> reader = new CSVReader<CSVEntry>(csv))
                    {
                        CSVEntry[] entries = reader.ReadRange();

						// Keeps the list made in LoadFileData, so a later read adds its new rows to
						// the rows that the other lookups hold too.
						Tags ??= new List<AudioTagInfo>(entries.Length);

                        foreach (CSVEntry entry in entries)
                        {
                            if (!String.IsNullOrEmpty(entry.TagName) && !String.IsNullOrEmpty(entry.TagValue))
                            {
                                AddTagInfo(entry.TagName, entry.TagValue);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Tags is null here only if it was null before the read. In that case callers
                // still get a non-null, empty list.
                if (Tags == null)
					Tags = new List<AudioTagInfo>(EmptyArray<AudioTagInfo>.Empty);
            }
        }

        /// <summary>
        /// Builds new collections instead of clearing the old ones, so references taken earlier to
        /// Tags or the other lookups keep their old contents.
        /// </summary>
        public void Refresh(string csvFilename)
        {
            LoadFileData(csvFilename);
        }


        private void AddTagInfo(string tagKey, string tagValue)
		{
			AudioTagInfo keyInfo = new AudioTagInfo(tagKey);
			if (!mTagSet.Contains(keyInfo))
			{
				mTagSet.Add(keyInfo);
				TagKeys.Add(keyInfo);
			}

			AudioTagInfo valueInfo = new AudioTagInfo(tagKey, tagValue);
			if (!mTagSet.Contains(valueInfo))
			{
				mTagSet.Add(valueInfo);
				Tags.Add(valueInfo);

				// Values are grouped by the hash of the key string, so keys with matching hashes
				// share one list.
				WwiseShortID tagKeyID = WwiseShortID.HashString(tagKey);
				List<AudioTagInfo> values = TagInfosByKey.FindOrAddNew(tagKeyID);
				values.Add(valueInfo);

				TagInfoByTag.Add(valueInfo.Tag, valueInfo);
			}
		}
	}
}
