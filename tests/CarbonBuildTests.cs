/*
 * Drives Carbon.Build end to end inside a temporary workspace. Each test gets a fresh directory
 * whose Game subfolder becomes the working directory, so relative paths such as Builds,
 * BuildInfo.txt and ../bin/autobuild land inside it. The constructor sends BuildProcess log
 * messages into mLog, which the assertions search for tool output and command lines, and points
 * SolutionConfig at a Unity.exe in the test output folder. BuildConfig cases write an ini and then
 * load a fresh copy of the assembly so its static setup runs again. Process cases launch /bin/sh
 * scripts, and deploy cases build a small Unity project made by CreateBuild.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Carbon.Build;
using Xunit;

// Carbon.Build resolves its paths against the working directory, which the tests change.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Carbon.Tests
{
	public class CarbonBuildTests : IDisposable
	{
		private readonly string mOldDirectory = Directory.GetCurrentDirectory();
		private readonly string mWorkspace = Directory.CreateTempSubdirectory("carbon-build").FullName;
		private readonly List<string> mLog = new List<string>();

		public CarbonBuildTests()
		{
			Directory.CreateDirectory(Path.Combine(mWorkspace, "Game"));
			Directory.SetCurrentDirectory(Path.Combine(mWorkspace, "Game"));
			// The log hook is static. Each message is appended under a lock so that calls arriving
			// from more than one thread do not interleave inside the list.
			BuildProcess.sOnLog = (type, message) => { lock (mLog) mLog.Add(message); };
			SolutionConfig.UnityPathOverride = Path.Combine(AppContext.BaseDirectory, "Unity.exe");
		}

		public void Dispose()
		{
			BuildProcess.sOnLog = null;
			// The working directory lies inside the workspace, so it is restored before the
			// workspace is deleted.
			Directory.SetCurrentDirectory(mOldDirectory);
			Directory.Delete(mWorkspace, true);
		}

		private static void WriteFile(string path, string text)
		{
			// The path goes through GetFullPath first, so a bare name such as NotExecutable still
			// yields a parent directory to create.
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			File.WriteAllText(path, text);
		}

		// BuildConfig initializes once per process, so each case loads its own copy of Carbon.Build.
		private static Type LoadBuildConfig(string ini)
		{
			// The path is relative to the Game working directory, so the file lands at
			// <workspace>/bin/autobuild/BuildSettings.ini.
			WriteFile("../bin/autobuild/BuildSettings.ini", ini);
			// A collectible context with no name loads a separate copy of the assembly whose
			// statics start unset, so its BuildConfig reads the ini just written.
			Assembly build = new AssemblyLoadContext(null, true).LoadFromAssemblyPath(typeof(BuildConfig).Assembly.Location);
			Type config = build.GetType("Carbon.Build.BuildConfig");
			// This forces the static constructor to run now, so a bad ini surfaces here as a
			// TypeInitializationException that wraps the parse error.
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(config.TypeHandle);
			return config;
		}

		[Fact]
		public void BuildConfigTakesEachKeyOfItsSection()
		{
			// The ini covers the parser's edge cases: spaces around '=' are trimmed, the ';' line
			// is skipped, 'no' reads as false and the trailing comma leaves no empty list item.
			Type config = LoadBuildConfig("[BuildPaths]\nBuildRelativePath = Builds\n; a comment\n[DeploySettings]\nBuildFolder=Out\nRandomizeBuildName=true\nSkipReimport=no\nDeployFoldersToBuild=Deploy/PS4, Deploy/PS5,\n");
			object Value(string name) => config.GetField(name).GetValue(null);

			Assert.Equal("Builds", Value("BuildRelativePath"));
			Assert.Equal("Out", Value("BuildFolder"));
			Assert.Equal(true, Value("RandomizeBuildName"));
			Assert.Equal(false, Value("SkipReimport"));
			Assert.Null(Value("BuildName"));
			Assert.Equal(new[] { "Deploy/PS4", "Deploy/PS5" }, Value("DeployFoldersToBuild"));
		}

		[Fact]
		public void BuildConfigNamesEveryMissingOrEmptySection()
		{
			// [BuildPaths] is present but has no keys, and [DeploySettings] is absent; a single
			// exception is expected to name both.
			var error = Assert.Throws<TypeInitializationException>(() => LoadBuildConfig("[BuildPaths]\n[Other]\nkey=value\n"));

			Assert.Contains("Section [BuildPaths] does not exist", error.InnerException.Message);
			Assert.Contains("Section [DeploySettings] does not exist", error.InnerException.Message);
		}

		[Fact]
		public void RandomWordCapitalizesAndRepeatsForOneTimestamp()
		{
			// A hyphenated word is split and each part capitalized, so 'razzle-dazzle' gives
			// RazzleDazzle.
			Assert.Equal("RazzleDazzle", RandomWord.Pick(new[] { "razzle-dazzle" }, 1));
			Assert.Equal("Jolly", RandomWord.Pick(new[] { "jolly" }));
			var time = new DateTime(2026, 12, 14, 10, 30, 0);
			// The same timestamp must give the same pair, made of two words separated by one
			// space.
			Assert.Equal(RandomWord.PickAdjectiveNoun(time), RandomWord.PickAdjectiveNoun(time));
			Assert.Equal(2, RandomWord.PickAdjectiveNoun(time).Split(' ').Length);
		}

		[Fact]
		public void CommandLineProcessReportsExitCodeOutputAndFollowedLog()
		{
			// The shell prints to stdout, appends to tool.log in the working directory and exits
			// with 3; because that file is followed, its lines also reach mLog.
			var process = new CommandLineBuildProcess("/bin/sh", "-c \"echo from-stdout; echo from-log >> tool.log; exit 3\"");
			process.SetMonitorLogFile("tool.log");

			Assert.Equal(3, process.RunProcess());
			Assert.Equal(3, process.ExitCode);
			Assert.Contains("from-stdout", mLog);
			Assert.Contains("from-log", mLog);

			// An error stream larger than the pipe buffer is read, so the tool does not block on it.
			var noisy = new CommandLineBuildProcess("/bin/sh", "-c \"yes from-stderr | head -n 20000 >&2\"");
			// yes emits 20000 lines of 12 bytes each, 240000 bytes in total on stderr. The
			// 30-second wait turns a hang into a failing assert rather than a stuck run.
			Assert.True(Task.Run(noisy.RunProcess).Wait(TimeSpan.FromSeconds(30)));
			Assert.Contains("from-stderr", mLog);
		}

		[Fact]
		public void MissingExecutableThrowsWithItsPath()
		{
			var error = Assert.Throws<FileNotFoundException>(() => new CommandLineBuildProcess("/no/such/tool", "").RunProcess());
			Assert.Contains("/no/such/tool", error.Message);

			// The deploy build checks its Unity path the same way before it starts anything.
			UnityDeployBuildProcess build = CreateBuild("PS5", "/no/such/Unity.exe");
			error = Assert.Throws<FileNotFoundException>(() => build.RunProcess());
			Assert.Contains("/no/such/Unity.exe", error.Message);

			// A file that exists but cannot be started fails with the start's own error.
			WriteFile("NotExecutable", "");
			Assert.Throws<Win32Exception>(() => new CommandLineBuildProcess(Path.GetFullPath("NotExecutable"), "").RunProcess());
			build = CreateBuild("PS5", Path.GetFullPath("NotExecutable"));
			Assert.Throws<Win32Exception>(() => build.RunProcess());
		}

		/// <summary>
		/// Lays out a Unity project with a 300-byte texture, a 200-byte sound, a script and an
		/// empty JSON file, plus a Deploy/PS5 folder. It then configures a deploy build for the
		/// given subtarget and Unity executable.
		/// </summary>
		private UnityDeployBuildProcess CreateBuild(string subtarget, string unityPath)
		{
			WriteFile("UnityProject/Assets/Textures/Logo.png", new string('p', 300));
			WriteFile("UnityProject/Assets/Audio/Theme.ogg", new string('o', 200));
			WriteFile("UnityProject/Assets/Scripts/Player.cs", "class Player {}");
			WriteFile("UnityProject/Assets/Data/Empty.json", "");
			WriteFile("Deploy/PS5/param.json", "{}");
			var build = new UnityDeployBuildProcess
			{
				BuildExeName = "Game_{0}.exe", SourceProjectPath = "UnityProject", BuildFolder = "Builds",
				PrefixBuildFolderWithDate = true, BuildName = "Nightly", BuildNamePrefix = "{0}_", BuildOptions = "None",
				ExecuteMethod = "Build.Perform", DeployFoldersToBuild = new[] { "Deploy/PS5" }, BuildInfoFile = "BuildInfo.txt",
				AssetReportFile = "AssetReport.txt", SceneListFile = "Scenes.txt", LogFile = "{0}_{1}.log", SkipReimport = true,
			};
			// The last array puts the Unity executable path first, followed by Game and x64.
			build.Init("Windows", "Release", "Default", subtarget, new[] { unityPath, "Game", "x64" });
			return build;
		}

		[Fact]
		public void UnityDeployBuildsDeploysAndReports()
		{
			// The revision comes from this environment variable and feeds both the build name and
			// BuildInfo.txt.
			Environment.SetEnvironmentVariable("SOURCE_CONTROL_REVISION", "1234");
			ScenarioConfig.scLoadOpt = "buildtime";
			UnityDeployBuildProcess build = CreateBuild("PS5", SolutionConfig.UnityPathOverride);

			Assert.Equal(0, build.RunProcess());

			// Traced: BuildNamePrefix '{0}_' with PS5 gives 'PS5_', then '-1234' comes from the
			// revision, '-Nightly' from BuildName and '-PS5' from the subtarget.
			Assert.Equal("PS5_-1234-Nightly-PS5", build.FullBuildName);
			// PrefixBuildFolderWithDate puts a yyyy.MM.dd folder taken from BuildDateTime between
			// Builds/PS5 and the build name.
			string folder = Path.GetFullPath($"Builds/PS5/{build.BuildDateTime:yyyy.MM.dd}/PS5_-1234-Nightly-PS5");
			Assert.Equal(folder, build.OutputFolder);
			Assert.True(Directory.Exists(folder));
			Assert.True(File.Exists(Path.Combine(folder, "Deploy/PS5/param.json")));
			Assert.Contains("Unity stand-in: building 'PS5_-1234-Nightly-PS5' from UnityProject", mLog);
			// LogFile '{0}_{1}.log' is expected as ps5_Release.log, the lowercase subtarget
			// followed by the configuration. scLoadOpt becomes the define, and SkipReimport
			// becomes -skipimport=1.
			Assert.Contains(mLog, line => line != null && line.Contains("-logFile \"ps5_Release.log\"") && line.Contains("-defines PS5SCLOAD_INCLUDE_BUILDTIME") && line.Contains("-skipimport=1"));
			Assert.Equal("Revision: 1234\n", File.ReadAllText("BuildInfo.txt"));
			string report = File.ReadAllText("AssetReport.txt");
			// Logo.png at 300 bytes plus Theme.ogg at 200 bytes gives 500 bytes over 2 assets; the
			// script and the empty JSON file are not counted.
			Assert.Contains("Total_AllAssets: 2 assets, 500 bytes", report);
			Assert.Contains("Total_Textures: 1 assets, 300 bytes", report);
			Assert.Contains("Total_Sounds: 1 assets, 200 bytes", report);
			Assert.Contains("Total_Sce: 0 assets, 0 bytes", report);
		}

		[Fact]
		public void UnityDeployWithoutDeployFolderBuildsInPlace()
		{
			// Passing null removes the variable, so the revision in the name is expected as 0.
			Environment.SetEnvironmentVariable("SOURCE_CONTROL_REVISION", null);
			UnityDeployBuildProcess build = CreateBuild("Switch", SolutionConfig.UnityPathOverride);
			build.BuildName = "dev";

			Assert.Equal(0, build.RunProcess());

			// Only Deploy/PS5 is listed, so for Switch no output folder is made, BuildFolder stays
			// as given and Unity gets no -buildpath.
			Assert.Null(build.OutputFolder);
			Assert.Equal("Builds", build.BuildFolder);
			Assert.Matches(@"^Switch_\d{4}\.\d\d\.\d\d@\d\d\.\d\d\.\d\d-\w+ \w+-0-Switch$", build.FullBuildName);
			Assert.DoesNotContain(mLog, line => line != null && line.Contains("-buildpath"));
			Assert.False(Directory.Exists("Builds"));
		}

		[Fact]
		public void UnityDeployReadsErrorStreamAndSkipsAnUnsetReport()
		{
			// This script floods stderr with 240000 bytes and exits with 0. It needs the execute
			// bit, or starting it fails the way NotExecutable does.
			WriteFile("NoisyUnity", "#!/bin/sh\nyes from-stderr | head -n 20000 >&2\n");
			File.SetUnixFileMode("NoisyUnity", UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
			UnityDeployBuildProcess build = CreateBuild("PS5", Path.GetFullPath("NoisyUnity"));
			// With no report file set, the asset report step is skipped, while BuildInfo.txt is
			// still written.
			build.AssetReportFile = null;

			Task<int> run = Task.Run(build.RunProcess);

			Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
			Assert.Equal(0, run.Result);
			Assert.Contains("from-stderr", mLog);
			Assert.True(File.Exists("BuildInfo.txt"));
		}
	}
}
