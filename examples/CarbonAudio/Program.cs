/*
 * Reads tag keys and values from a CSV, fills a footstep database keyed by Surface and Weather,
 * and runs an exact, a rollback and a filtered query on it. It then lists a tag data store built
 * from the same CSV, names a Wwise project event and round-trips its ID wrapper through JSON, and
 * reads the lengths of external sources, printing every ID through the one WwiseNameService.
 */
using System;
using System.IO;
using System.Linq;
using Carbon.Audio;
using Carbon.Core.Services;

// The caller's part: read the tag keys and values, set up the footstep database and query it.
string data = Path.Combine(AppContext.BaseDirectory, "Data");
var names = new WwiseNameService();
// The reader is bound to the name service before Read, so the names it reads are there for the
// GetName calls below.
var keyValuesReader = new AudioDatabaseKeyValuesCSVReader();
((IUse<WwiseNameService>)keyValuesReader).Bind(names);
var keyValues = new AudioDatabaseKeyValues();
keyValuesReader.Read(Path.Combine(data, "AudioKeyValues.csv"), keyValues);

WwiseShortID surface = "Surface".WwiseHash(), weather = "Weather".WwiseHash();
// Defaults are set per key; the tests expect GetDefaultValue of a key that has none to print an
// assert and give None.
keyValues.SetDefaultValue(surface, "Default".WwiseHash());
keyValues.SetDefaultValue(weather, "Clear".WwiseHash());
// If Surface has no value set, default (None) is named instead of a rollback; FindKeyForValue
// gives None for a value that is under no key.
Console.WriteLine($"Mud rolls back to {names.GetName(keyValues.TryGetKeyValueSet(surface, out var surfaces) ? surfaces["Mud".WwiseHash()].RollbackValue : default)}; Rain is a value of {names.GetName(keyValues.FindKeyForValue("Rain".WwiseHash()))}");

var footsteps = new FootstepReader();
var database = new AudioDatabase<string>(new AudioDatabaseConfiguration(keyValues, footsteps.MasterKey));
var definitionKeys = new AudioTagCollection();
definitionKeys.Add(surface, WwiseShortID.None);
definitionKeys.Add(weather, WwiseShortID.None);
var definition = new AudioDatabaseQueryDefinition(definitionKeys);
// Surface and Weather, the definition's keys, are what entries are filed and queried by; the
// definition goes in under its combined keys before Read, the order the tests use too.
database.QueryDefinitions.Add(definition.CombinedKeys, definition);
footsteps.Read(Path.Combine(data, "Footsteps.csv"), database);
// Distinct is needed because each entry is stored twice, under its full combination and under its
// first tag alone, as the tests expect.
Console.WriteLine($"Entries: {string.Join(", ", database.Values.Distinct())}");

AudioTagCollection Tags(string surfaceName, string weatherName)
{
	var tags = new AudioTagCollection();
	tags.Add(surface, surfaceName.WwiseHash());
	tags.Add(weather, weatherName.WwiseHash());
	return tags;
}
string Show(AudioTagCollection tags) => string.Join(", ", tags.Select(tag => $"{names.GetName(tag.Key)}={names.GetName(tag.Value)}"));

var exact = Tags("Grass", "Rain");
database.FindEntry(exact, out string found);
Console.WriteLine($"Exact query    {Show(exact)} -> {found}");

var rollback = Tags("Mud", "Rain");
// The query is printed before the call because FindEntryAndWriteBack rewrites it with the tags it
// matched; with the tests' data, Mud/Rain becomes Soft/Rain.
Console.Write($"Rollback query {Show(rollback)} -> ");
database.FindEntryAndWriteBack(rollback, out found);
Console.WriteLine($"{found} (written back: {Show(rollback)})");

var filtered = Tags("Stone", "Lava");
Console.Write($"Filtered query {Show(filtered)} -> ");
database.CreateFilteredQueryThenFindEntries(filtered, out found);
Console.WriteLine(found);

var store = new AudioTagDataStore(Path.Combine(data, "AudioKeyValues.csv"));
Console.WriteLine($"Tag store keys: {string.Join(", ", store.TagKeys)}");
foreach (var (key, values) in store.TagInfosByKey)
{
	Console.WriteLine($"  {names.GetName(key)}: {string.Join(", ", values)}");
}

// The Wwise project: its data is loaded on SetUp, with the name service bound.
var project = new WwiseProjectDataService(Path.Combine(data, "WwiseProjectData.json"));
((IUse<WwiseNameService>)project).Bind(names);
((ISetUp)project).SetUp();
Console.WriteLine($"Events: {string.Join(", ", project.Events.Select(projectEvent => $"{projectEvent.Name} ({projectEvent.Duration})"))}");
var footstepGuid = project.Events.First().WwiseObjectIDWrapper;
project.TryGetFullyQualifiedName(footstepGuid, out string qualifiedName);
Console.WriteLine($"Play_Footstep: short ID {project.GetWwiseShortID(footstepGuid)}, named {names.GetName(project.GetWwiseShortID(footstepGuid))}, at {qualifiedName}");
Console.WriteLine($"Surface=Grass is a valid switch: {project.IsSwitchWwiseValid(new AudioTag(surface, "Grass".WwiseHash()))}; Surface=Mud: {project.IsSwitchWwiseValid(new AudioTag(surface, "Mud".WwiseHash()))}");
WwiseObjectIDWrapper.RegisterForSerialization();
string json = LitJson.JsonMapper.ToJson(new[] { footstepGuid });
WwiseObjectIDWrapper.RegisterForImportOnly(project);
// The JSON is read back after the import-only registration with the project and before TearDown,
// while the project's data is still loaded.
var resolved = LitJson.JsonMapper.ToObject<WwiseObjectIDWrapper[]>(json)[0];
Console.WriteLine($"Wrapper as JSON: {json}; read back resolved: {resolved.IsResolved}, short ID {resolved.ShortID}");
((ISetUp)project).TearDown();

var externalSources = new ExternalAudioSourcesMetadataService(Path.Combine(data, "ExternalSources.json"));
externalSources.TryGetLengthForLocID(1002, out int farewellMs);
externalSources.TryGetLengthForFilename("ambience_wind.wem", out int windMs);
Console.WriteLine($"Length of loc ID 1002: {farewellMs} ms; of ambience_wind.wem: {windMs} ms");

/// <summary>
/// One footstep event per line, with the surface and weather it is played for.
/// </summary>
class FootstepRecord
{
	public string Event;
	public string Surface;
	public string Weather;
}

class FootstepReader : AudioDatabaseCSVReader<FootstepRecord, string>
{
	public override WwiseShortID MasterKey => "Footsteps".WwiseHash();

	/// <summary>
	/// Each record adds Surface and then Weather to the insertion tags, the key order the queries
	/// use, and returns its event name as the stored entry.
	/// </summary>
	public override string ReadRecord(FootstepRecord record, ReaderContext readerContext, ref AudioTagCollection insertionRecord)
	{
		insertionRecord.Add("Surface".WwiseHash(), record.Surface.WwiseHash());
		insertionRecord.Add("Weather".WwiseHash(), record.Weather.WwiseHash());
		return record.Event;
	}
}
