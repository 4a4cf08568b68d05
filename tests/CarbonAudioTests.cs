/*
 * Runs xUnit checks of the audio tag library against small CSV files written to a temporary folder
 * that each instance owns. The constructor swaps Console.Error for a StringWriter, because
 * Carbon.Core.Assert reports failures there instead of throwing. It also reads the shared
 * key-value CSV through a reader bound to the name service. xUnit builds a new instance per test,
 * so each test starts with fresh key values and an empty capture, and Dispose restores the writer.
 */
using System;
using System.IO;
using System.Linq;
using Carbon.Audio;
using Carbon.Core.Services;
using Xunit;

namespace Carbon.Tests
{
	public class CarbonAudioTests : IDisposable
	{
		/// <summary>
		/// A header line comes first, then six value rows with one blank line among them, and the
		/// quoted Notes cell holds a comma. Grass and Mud roll back to Soft, Soft rolls back to
		/// Default and Rain to Clear, while Default and Clear roll back to nothing.
		/// </summary>
		private const string kKeyValues = "TagName,TagValue,RollbackValue,Notes\nSurface,Grass,Soft,\nSurface,Mud,Soft,\"Wet, sticky\"\n\nSurface,Soft,Default,\nSurface,Default,,\nWeather,Rain,Clear,\nWeather,Clear,,\n";

		private readonly string mFolder = Directory.CreateTempSubdirectory("carbon-audio").FullName;
		private readonly TextWriter mOldError = Console.Error;
		private readonly StringWriter mErrors = new StringWriter();
		private readonly WwiseNameService mNames = new WwiseNameService();
		private readonly AudioDatabaseKeyValues mKeyValues = new AudioDatabaseKeyValues();

		private static readonly WwiseShortID sSurface = "Surface".WwiseHash();
		private static readonly WwiseShortID sWeather = "Weather".WwiseHash();

		public CarbonAudioTests()
		{
			Console.SetError(mErrors);
			var reader = new AudioDatabaseKeyValuesCSVReader();
			((IUse<WwiseNameService>)reader).Bind(mNames);
			reader.Read(WriteFile("keys.csv", kKeyValues), mKeyValues);
		}

		public void Dispose()
		{
			Console.SetError(mOldError);
			Directory.Delete(mFolder, true);
		}

		private string WriteFile(string name, string text)
		{
			string path = Path.Combine(mFolder, name);
			File.WriteAllText(path, text);
			return path;
		}

		private static AudioTagCollection Tags(string surface, string weather)
		{
			var tags = new AudioTagCollection();
			tags.Add(sSurface, surface.WwiseHash());
			tags.Add(sWeather, weather.WwiseHash());
			return tags;
		}

		private class Record
		{
			public string Event;
			public string Surface;
			public string Weather;
		}

		private class Reader : AudioDatabaseCSVReader<Record, string>
		{
			public override WwiseShortID MasterKey => "Footsteps".WwiseHash();

			public override string ReadRecord(Record record, ReaderContext readerContext, ref AudioTagCollection insertionRecord)
			{
				insertionRecord.Add(sSurface, record.Surface.WwiseHash());
				insertionRecord.Add(sWeather, record.Weather.WwiseHash());
				return record.Event;
			}
		}

		/// <summary>
		/// Sets both defaults, registers one definition over Surface and Weather, then reads three
		/// entries; the Default/Clear row matches the defaults just set.
		/// </summary>
		private AudioDatabase<string> ReadDatabase()
		{
			mKeyValues.SetDefaultValue(sSurface, "Default".WwiseHash());
			mKeyValues.SetDefaultValue(sWeather, "Clear".WwiseHash());
			var reader = new Reader();
			var database = new AudioDatabase<string>(new AudioDatabaseConfiguration(mKeyValues, reader.MasterKey));
			var definition = new AudioDatabaseQueryDefinition(Tags("None", "None"));
			database.QueryDefinitions.Add(definition.CombinedKeys, definition);
			reader.Read(WriteFile("entries.csv", "Event,Surface,Weather\nGrassRain,Grass,Rain\nSoft,Soft,Clear\nDefault,Default,Clear\n"), database);
			return database;
		}

		[Fact]
		public void KeyValuesAreReadFromCsv()
		{
			Assert.True(mKeyValues.ContainsValue(sSurface, "Mud".WwiseHash()));
			Assert.False(mKeyValues.ContainsValue(sWeather, "Mud".WwiseHash()));
			Assert.True(mKeyValues.TryGetKeyValueSet(sSurface, out var surfaces));
			Assert.Equal("Soft".WwiseHash(), surfaces["Mud".WwiseHash()].RollbackValue);
			Assert.Equal(WwiseShortID.None, surfaces["Default".WwiseHash()].RollbackValue);
			Assert.Equal(sWeather, mKeyValues.FindKeyForValue("Rain".WwiseHash()));
			Assert.Equal(WwiseShortID.None, mKeyValues.FindKeyForValue("Lava".WwiseHash()));

			mKeyValues.SetDefaultValue(sSurface, "Default".WwiseHash());
			Assert.Equal("Default".WwiseHash(), mKeyValues.GetDefaultValue(sSurface));
			// An empty capture means no Carbon assert fired during the read or the calls above.
			Assert.Equal("", mErrors.ToString());
		}

		[Fact]
		public void DatabaseFindsExactRollbackAndFilteredEntries()
		{
			AudioDatabase<string> database = ReadDatabase();

			// Each entry stands under its whole combination and under its first tag alone.
			Assert.Equal(new[] { "GrassRain", "GrassRain", "Soft", "Soft", "Default", "Default" }, database.Values.ToArray());
			Assert.True(database.FindEntry(Tags("Grass", "Rain"), out string found));
			Assert.Equal("GrassRain", found);

			// Every Wind value rolls back to Calm, so a search at Surface's position tries Calm alone.
			var wind = "Wind".WwiseHash();
			// Wind is added after the database was read, so no entry is filed under it and the
			// Gust query finds nothing.
			foreach (string value in new[] { "Gust", "Breeze", "Storm", "Calm" })
			{
				mKeyValues.Add(new AudioDatabaseKeyValue { Key = wind, Value = value.WwiseHash(), RollbackValue = "Calm".WwiseHash() });
			}
			var gust = new AudioTagCollection();
			gust.Add(wind, "Gust".WwiseHash());
			Assert.False(database.FindEntry(gust, out _));

			// Mud rolls back to Soft, and Soft alone is found before Rain rolls back.
			AudioTagCollection rollback = Tags("Mud", "Rain");
			Assert.True(database.FindEntryAndWriteBack(rollback, out found));
			Assert.Equal("Soft", found);
			// The write-back changes only the tag that rolled back: Surface goes from Mud to Soft
			// and Weather stays Rain. An exact match leaves the query as it was.
			Assert.Equal(Tags("Soft", "Rain").ToArray(), rollback.ToArray());
			AudioTagCollection exact = Tags("Grass", "Rain");
			Assert.True(database.FindEntryAndWriteBack(exact, out found));
			Assert.Equal(Tags("Grass", "Rain").ToArray(), exact.ToArray());

			Assert.True(database.CreateFilteredQueryThenFindEntries(Tags("Lava", "Clear"), out found));
			Assert.Equal("Default", found);
			var unknownKeys = Tags("Grass", "Rain");
			unknownKeys.Add("Wind".WwiseHash(), "Strong".WwiseHash());
			// A Wind key that the definition lacks makes the filtered query fail.
			Assert.False(database.CreateFilteredQueryThenFindEntries(unknownKeys, out _));
			Assert.True(database.TryAddEntry(Tags("Mud", "Clear"), "MudClear"));
		}

		[Fact]
		public void TagDataStoreListsKeysAndValuesEndingWithNone()
		{
			var store = new AudioTagDataStore(WriteFile("tags.csv", kKeyValues));

			// Tag infos are named Key_Value with the keys in file order, and none_none ends each
			// list; the seven Tags are one more than the six value rows.
			Assert.Equal(new[] { "Surface", "Weather", "none_none" }, store.TagKeys.Select(info => info.Name));
			Assert.Equal(new[] { "Weather_Rain", "Weather_Clear", "none_none" }, store.TagInfosByKey[sWeather].Select(info => info.Name));
			Assert.Equal(7, store.Tags.Count);
			Assert.Equal("Surface_Mud", store.TagInfoByTag[new AudioTag(sSurface, "Mud".WwiseHash())].Name);

			var missing = new AudioTagDataStore(Path.Combine(mFolder, "missing.csv"));
			// A missing file gives a single empty tag and no keys rather than an exception.
			Assert.Equal(new[] { AudioTagInfo.Empty }, missing.Tags);
			Assert.Empty(missing.TagInfosByKey);
		}

		[Fact]
		public void NameServiceNamesHashesAndShowsUnknownIdsAsHex()
		{
			Assert.Equal("Mud", mNames.GetName("Mud".WwiseHash()));
			// Hashing ignores case, so SURFACE finds the spelling read from the file. An unknown
			// ID prints as 0x and eight uppercase hex digits, so 42 becomes 0x0000002A.
			Assert.Equal("Surface", mNames.GetName("SURFACE".WwiseHash()));
			Assert.Equal("0x0000002A", mNames.GetName(new WwiseShortID(42u)));
			Assert.Equal(WwiseShortID.None, mNames.AddName(""));
		}

		[Fact]
		public void ValueUnderTwoKeysAssertsAndNewestKeyWins()
		{
			mKeyValues.Add(new AudioDatabaseKeyValue { Key = "Material".WwiseHash(), Value = "Mud".WwiseHash() });

			// Mud is already under Surface, so the second key prints an assert instead of
			// throwing. FindKeyForValue now gives Material, and Surface still holds Mud.
			Assert.Contains("duplicate values", mErrors.ToString());
			Assert.Equal("Material".WwiseHash(), mKeyValues.FindKeyForValue("Mud".WwiseHash()));
			Assert.True(mKeyValues.ContainsValue(sSurface, "Mud".WwiseHash()));
		}

		[Fact]
		public void EmptyPathAndMissingDefaultAssert()
		{
			var database = new AudioDatabase<string>(new AudioDatabaseConfiguration(mKeyValues, WwiseShortID.None));
			// An empty path prints an assert and adds nothing; a master key of None is enough here
			// because no record is read.
			new Reader().Read("", database);
			Assert.Contains("invalid path", mErrors.ToString());
			Assert.Empty(database.Values);

			// This instance never set a Weather default, so the lookup asserts and gives None.
			Assert.Equal(WwiseShortID.None, mKeyValues.GetDefaultValue(sWeather));
			Assert.Contains($"Failed to find key {sWeather}", mErrors.ToString());
		}

		[Fact]
		public void TagsAndShortIdsCombine()
		{
			var tags = new AudioTagCollection();
			tags.Add(new WwiseShortID(1u), new WwiseShortID(0x5u));
			tags.Add(new WwiseShortID(2u), new WwiseShortID(0x3u));
			tags.Add(new WwiseShortID(2u), new WwiseShortID(0x9u));
			Assert.Equal(2, tags.Count);
			// Key 2 was added twice, so its value 3 was replaced by 9; the expected results match
			// XOR, 5^9 = 0xC for the values and 1^2 = 3 for the keys.
			Assert.Equal(new WwiseShortID(0xCu), tags.CombineValues());
			Assert.Equal(new WwiseShortID(3u), tags.CombineKeys());
			// Combine goes beyond XOR: 5^3 = 6, and 6 times 16777619 gives 100665714.
			Assert.Equal(new WwiseShortID((0x5u ^ 0x3u) * 16777619u), WwiseShortID.Combine(new WwiseShortID(0x5u), new WwiseShortID(0x3u)));
			Assert.Equal(WwiseShortID.HashString("mud"), "MUD".WwiseHash());

			PooledAudioTagCollection pooled = PooledAudioTagCollection.Reserve();
			pooled.Add(sSurface, sWeather);
			pooled.Release();
			// A released collection goes back to the pool, and the next Reserve is expected to
			// come back empty.
			Assert.Equal(0, PooledAudioTagCollection.Reserve().Count);
		}
	}
}
