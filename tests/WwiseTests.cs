/*
 * Loads a small Wwise project description, written as JSON into a temporary folder, through
 * WwiseProjectDataService and checks the lookups built from it. The service is bound to a
 * WwiseNameService before SetUp, so loading also registers names that GetName returns until
 * TearDown. Objects are looked up by the short-id hash of a name, by GUID through
 * WwiseObjectIDWrapper, and by event tag or switch group. Further tests cover the wrapper's
 * LitJson registration and the length lookups of ExternalAudioSourcesMetadataService from a
 * separate JSON file.
 */
using System;
using System.IO;
using System.Linq;
using Carbon.Audio;
using Carbon.Core.Services;
using LitJson;
using Xunit;

namespace Carbon.Tests
{
	public class WwiseTests : IDisposable
	{
		private const string kFootstep = "00000000-0000-0000-0000-000000000001";
		private const string kGrass = "00000000-0000-0000-0000-000000000004";
		/// <summary>
		/// Single quotes keep the JSON readable inside a C# string; Replace turns them into the
		/// double quotes that JSON requires.
		/// </summary>
		private static readonly string sProject = ("{'Events':[{'Name':'Play_Footstep','Guid':'" + kFootstep + "','Duration':1,'Tags':[{'Key':{'ObjectID':1834394558},'Value':{'ObjectID':4248645337}}]}," +
			"{'Name':'Play_Footstep_Run','Guid':'00000000-0000-0000-0000-000000000002','Tags':[{'Key':{'ObjectID':1834394558},'Value':{'ObjectID':1216965916}}]}]," +
			"'Switches':[{'Name':'Surface','Guid':'00000000-0000-0000-0000-000000000003','Values':[{'Name':'Grass','Guid':'" + kGrass + "'}]}]," +
			"'States':[{'Name':'GameState','Guid':'00000000-0000-0000-0000-000000000006','Values':[{'Name':'Menu','Guid':'00000000-0000-0000-0000-000000000007'}]}]," +
			"'Parameters':[{'Name':'Speed','Guid':'00000000-0000-0000-0000-000000000009'}]}").Replace('\'', '"');

		private readonly string mFolder = Directory.CreateTempSubdirectory("carbon-wwise").FullName;
		private readonly WwiseNameService mNames = new WwiseNameService();
		private readonly WwiseProjectDataService mProject;

		public WwiseTests()
		{
			File.WriteAllText(Path.Combine(mFolder, "project.json"), sProject);
			// Binding before SetUp lets the load register its names in mNames, which the GetName
			// checks below rely on.
			mProject = new WwiseProjectDataService(Path.Combine(mFolder, "project.json"));
			((IUse<WwiseNameService>)mProject).Bind(mNames);
			((ISetUp)mProject).SetUp();
		}

		public void Dispose()
		{
			Directory.Delete(mFolder, true);
		}

		[Fact]
		public void ProjectIsLoadedOnSetUpAndTornDown()
		{
			WwiseShortID footstep = "Play_Footstep".WwiseHash();
			Assert.True(mProject.TryGetEvent(footstep, out WwiseProjectEvent projectEvent));
			// A Duration of 1 in the JSON is expected to read back as Looping.
			Assert.Equal((Guid.Parse(kFootstep), WwiseProjectEvent.DurationType.Looping), (projectEvent.Guid, projectEvent.Duration));
			Assert.Equal(new AudioTag("Surface".WwiseHash(), "Grass".WwiseHash()), projectEvent.Tags.Single());
			// Play_Footstep's Surface tag comes back as stored. Play_Footstep_Run's tag is
			// expected to name Stone even though Surface lists only Grass. A group in which the
			// event has no tag gives false, which maps to AudioTag.None.
			Assert.Equal(new[] { projectEvent.Tags.Single(), new AudioTag("Surface".WwiseHash(), "Stone".WwiseHash()), AudioTag.None },
				new[] { (footstep, "Surface"), ("Play_Footstep_Run".WwiseHash(), "Surface"), (footstep, "GameState") }.Select(query => mProject.TryGetEventTag(query.Item1, query.Item2.WwiseHash(), out AudioTag tag) ? tag : AudioTag.None));
			// Two events, two groups with one value each and one parameter make 7 objects.
			Assert.Equal(7, mProject.ProjectObjects.Count());
			Assert.True(mProject.TryGetProjectObject(Guid.Parse("00000000-0000-0000-0000-000000000009"), out WwiseProjectObject speed));
			Assert.Equal(WwiseGuidType.RTPC, speed.GuidType());
			Assert.Equal(footstep, mProject.GetWwiseShortID(projectEvent.WwiseObjectIDWrapper));
			Assert.True(mProject.TryGetFullyQualifiedName(projectEvent.WwiseObjectIDWrapper, out string name));
			Assert.Equal("\\Events\\Play_Footstep", name);
			Assert.True(mProject.TryGetSwitchValuesInGroup("Surface".WwiseHash(), out var values));
			Assert.Equal(new[] { "Grass".WwiseHash() }, values.ToArray());
			Assert.Equal("Play_Footstep", mNames.GetName(footstep));

			// Reload keeps the registered names. TearDown removes them, and GetName then falls
			// back to '0x' plus the id as eight uppercase hex digits.
			mProject.Reload();
			Assert.Equal("Play_Footstep", mNames.GetName(footstep));
			((ISetUp)mProject).TearDown();
			Assert.Equal($"0x{(uint)footstep:X8}", mNames.GetName(footstep));
		}

		[Fact]
		public void UnknownGuidsAndEventsAreNotFound()
		{
			// A Guid converts implicitly to a wrapper, and this one appears in none of the
			// project's lists.
			WwiseObjectIDWrapper unknown = Guid.Parse("00000000-0000-0000-0000-0000000000ff");
			Assert.False(mProject.TryGetWwiseShortID(unknown, out _));
			// The non-Try form returns an invalid short id instead of throwing.
			Assert.False(mProject.GetWwiseShortID(unknown).IsValid);
			Assert.False(mProject.TryGetProjectObject(unknown, out _));
			Assert.False(mProject.TryGetFullyQualifiedName(unknown, out _));
			Assert.False(mProject.TryGetEvent("Play_Nothing".WwiseHash(), out _));
			Assert.False(mProject.ResolveWwiseGuid(unknown.ToString()).IsResolved);
		}

		[Fact]
		public void SwitchTagIsValidOnlyForAValueOfItsGroup()
		{
			Assert.True(mProject.IsSwitchWwiseValid(new AudioTag("Surface".WwiseHash(), "Grass".WwiseHash())));
			// Menu belongs to the GameState state group rather than to Surface, and GameState is
			// not a switch group, so both tags fail.
			Assert.False(mProject.IsSwitchWwiseValid(new AudioTag("Surface".WwiseHash(), "Menu".WwiseHash())));
			Assert.False(mProject.IsSwitchWwiseValid(new AudioTag("GameState".WwiseHash(), "Menu".WwiseHash())));
		}

		[Fact]
		public void WrapperGoesThroughJsonWithEitherResolver()
		{
			WwiseObjectIDWrapper grass = Guid.Parse(kGrass);

			// Registration applies to JsonMapper as a whole. The wrapper is written as its GUID
			// string, and reading it back leaves it unresolved.
			WwiseObjectIDWrapper.RegisterForSerialization();
			string json = JsonMapper.ToJson(new[] { grass });
			Assert.Equal($"[\"{kGrass}\"]", json);
			WwiseObjectIDWrapper plain = JsonMapper.ToObject<WwiseObjectIDWrapper[]>(json)[0];
			Assert.Equal((grass, false), (plain, plain.IsResolved));

			// This registration makes reading resolve each GUID through the project, so ShortID is
			// filled.
			WwiseObjectIDWrapper.RegisterForImportOnly(mProject);
			WwiseObjectIDWrapper resolved = JsonMapper.ToObject<WwiseObjectIDWrapper[]>(json)[0];
			Assert.Equal((grass, "Grass".WwiseHash()), (resolved, resolved.ShortID));
		}

		[Fact]
		public void ExternalSourceLengthsByLocIdAndFileName()
		{
			// wind.wem has LocID 0 and a length of 0. It is found by file name, but LocID 0 is not
			// found, and both misses set ms to -1.
			File.WriteAllText(Path.Combine(mFolder, "sources.json"), "{\"Files\":[{\"Filename\":\"hello.wem\",\"LocID\":7,\"LengthMs\":1200},{\"Filename\":\"wind.wem\",\"LocID\":0,\"LengthMs\":0}]}");
			var sources = new ExternalAudioSourcesMetadataService(Path.Combine(mFolder, "sources.json"));

			Assert.True(sources.TryGetLengthForLocID(7, out int ms));
			Assert.Equal(1200, ms);
			Assert.True(sources.TryGetLengthForFilename("wind.wem", out ms));
			Assert.Equal(0, ms);
			Assert.False(sources.TryGetLengthForLocID(0, out ms));
			Assert.Equal(-1, ms);
			Assert.False(sources.TryGetLengthForFilename("missing.wem", out ms));
			Assert.Equal(-1, ms);
		}
	}
}
