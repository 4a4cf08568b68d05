/*
 * Builds a Unity project in batch mode and lays the result out in a build folder. A caller fills
 * the public fields and calls Init, which formats the name templates, checks the deploy folders
 * and fixes the log path; RunProcess depends on the target info and log path that Init stores.
 * RunProcess derives the full build name and build folder, copies the prebuild list and launches
 * target info element 0 (not the base type's Unity path) while tailing the log. It then copies the
 * matching deploy folder and writes the info and asset report files. RunProcess rewrites
 * BuildFolder before PrepareArgs and CopyFolderToBuildFolder read it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.ObjectMetrics;
using Carbon.Core.Collections;

namespace Carbon.Build
{
	/// <summary>
	/// A build process specifically for Unity projects. Deploys itself to a somewhat structured
	///  output folder.
	/// </summary>
	public class UnityDeployBuildProcess : UnityBuildProcess
	{
		#region Fields

		// Path to the built game executable (within the DeployPath folder)
		public string BuildExeName;
		// Path to the editor "project" that contains the source for the game
		public string SourceProjectPath;
		// Where the final build should be deployed to
		public string DeployPath;
		// Should the build folder be prefixed with the date?
		public bool PrefixBuildFolderWithDate;
		// Where the final build should be built to before being deployed
		public string BuildFolder;
		// Should the build name be prefixed with the date?
		public bool PrefixBuildNameWithDate;
		// Should the build name be randomized?
		public bool RandomizeBuildName;
		// The actual name of the build that should be built
		public string BuildName;
		// Should the build name be prefixed? If so, what with?
		public string BuildNamePrefix;
		// Any extra options to pass to the Unity build (see Unity's BuildOptions enum)
		public string BuildOptions;
		// Name of the editor build script that performs the build
		public string ExecuteMethod;
		// Folders to deploy to the build folder
		public string[] DeployFoldersToBuild;
		// Generate and save a build info file?
		public string BuildInfoFile;
		// Generate and save an asset report file?
		public string AssetReportFile;
		// The build folder to use to extract asset bundles
		public string AssetBundleFolder;
		// A string describing the scene list
		public string SceneListFile;
		// Where to place log files output by Unity
		public string LogFile;
		// Whether to skip graphics jobs
		public bool GraphicsJobs;
		// Whether to skip re-importing assets
		public bool SkipReimport;
		// Profile to build addressables with.
		public string AddressablesProfile;
		// Whether to build addressables with the player.
		public bool BuildAddressablesWithPlayer;
		/// <summary>
		/// Each entry is appended verbatim, space-separated, near the end of the arguments. An
		/// entry containing -development also forces the -buildoptions flag on.
		/// </summary>
		public List<string> AdditionalArgs = new List<string>();

		public static int sPsContentIDIndex;
		public static int sPsAppVersionIndex;
		public static int sPsMasterVersionIndex;

		#endregion Fields

		#region Structs

		/// <summary>
		/// Describes a pair of folders to copy data from, and eventually to
		/// </summary>
		private struct DeployInfo
		{
			public readonly string Source;
			public readonly string Destination;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public DeployInfo(string source, string dest)
			{
				Source = source;
				Destination = dest;
			}
		}

		#endregion Structs

		#region Initialization
		/// <summary>
		/// DoBuildDeploy copies these pairs after the build name and folder are set and before
		/// Unity is launched. An empty list does nothing.
		/// </summary>
		private List<DeployInfo> mPrebuildDeploy = new List<DeployInfo>();
		private List<DeployInfo> mPostbuildDeploy = new List<DeployInfo>();
		private string mFullBuildName;
		private string mPlatform;
		private string mSubTarget;
		/// <summary>
		/// The meaning of each element is set by its position. Element 0 is the executable that
		/// RunProcess launches, and element 1 plus lib gives OutputExePath. Element 2 is passed as
		/// -systemtype and prefixes OutputFileExtension, so at least three elements are needed.
		/// </summary>
		private string[] mTargetInfo;
		/// <summary>
		/// This is captured once, when the instance is created. The build name timestamp, the
		/// folder date and the seeded random words therefore all describe the same moment.
		/// </summary>
		public readonly DateTime BuildDateTime = DateTime.Now;

        public string BuildDate => BuildDateTime.ToString("d");
        /// <summary>
        /// hh is the 12-hour clock, paired with the AM/PM designator tt; both strings follow the
        /// current culture.
        /// </summary>
        public string BuildTime => BuildDateTime.ToString("hh:mm:ss tt");

        private string mProjectAssetPath;
		private string mLogFilePath;
		private string mOutputExePath;
		private string mOutputFolder;

        public string OutputFolder => mOutputFolder;
        public string OutputExeRoot { get; private set; }
        public string OutputStreamingAssetsFolder { get; private set; }
        public string OutputExePath => mOutputExePath;
        public string OutputDataFolder { get; private set; }
        public string OutputPostDeployDataFolder { get; private set; }
        public string ProjectAssetPath => mProjectAssetPath;
        public string FullBuildName => mFullBuildName;
        public string LogFilePath => mLogFilePath;
        /// <summary>
        /// For example, an element 2 of win64 gives win64.exe. Reading this before Init throws,
        /// because the array is still null.
        /// </summary>
        public string OutputFileExtension => mTargetInfo[2] + ".exe";
        #endregion Initialization

        /// <summary>
        /// Init uses the fields as composite format strings and overwrites them, so it is meant to
        /// run once per instance. BuildExeName gets gameConfig as {0} and BuildNamePrefix gets
        /// subtarget as {0}; a stray brace in either throws FormatException. mSubTarget is set
        /// before Validate because Validate matches against it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public void Init(string platform, string gameConfig, string burstSettings, string subtarget, string[] targetInfo)
		{
			this.mPlatform = platform;
			this.BuildExeName = string.Format(this.BuildExeName, gameConfig);
			this.BuildNamePrefix = string.Format(this.BuildNamePrefix, subtarget);

			this.mSubTarget = subtarget;
			this.mTargetInfo = targetInfo;

			Validate();

			this.mOutputExePath = this.mTargetInfo[1] + "lib";
			this.mProjectAssetPath = this.SourceProjectPath + "\\Assets";
			// This is plain text replacement, not formatting. A LogFile of logs/{0}_{1}.log with
			// subtarget PS5 and gameConfig Release becomes logs/ps5_Release.log. GetFullPath then
			// resolves it against the current directory as it is at this moment.
			this.LogFile = this.LogFile.Replace("{0}", this.mSubTarget.ToLower()).Replace("{1}", gameConfig);
			this.mLogFilePath = Path.GetFullPath(this.LogFile);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override int RunProcess()
		{
			DoPreBuild();

			string wwisePlatform = string.Empty;
			// The subtarget suffix means the full name is never empty and never plain dev, so
			// GenerateBuildFolder cannot take its dev branch from here.
			this.mFullBuildName = GenerateBuildName(this.BuildName, this.RandomizeBuildName, this.PrefixBuildNameWithDate, this.BuildNamePrefix, this.BuildDateTime) + "-" + this.mSubTarget;

			// Validate, PrepareArgs and PostBuildDeployToPackage use the same match, and all four
			// must agree. The subtarget is lowercased with .automation removed, then searched for
			// as a substring of each lowercased folder. PS5.Automation gives ps5, which matches
			// Deploy/PS5.
			string subTargetFolder = this.mSubTarget.ToLower().Replace(".automation", string.Empty);
			bool hasDeployFolder = false;
			foreach (string folder in this.DeployFoldersToBuild)
			{
				if (folder.ToLower().Contains(subTargetFolder))
				{
					hasDeployFolder = true;
					break;
				}
			}

			// Without a match, BuildFolder keeps its configured value, OutputFolder stays null and
			// PrepareArgs leaves out -buildpath.
			if (!hasDeployFolder)
			{
				$"No folder found within {this.BuildFolder} for subtarget {this.mSubTarget}. Build will be performed, but not deployed to.".Log();
			}
			else
			{
				string buildFolderDateString = GenerateBuildFolderDateString(this.BuildDateTime);
				// With date prefixing on, a BuildFolder of Builds with subtarget PS5 becomes
				// Builds/PS5/yyyy.MM.dd/<full build name>. With it off, it becomes Builds/PS5.
				this.BuildFolder = $"{this.BuildFolder}/{this.mSubTarget}";
				this.BuildFolder = GenerateBuildFolder(this.BuildFolder, this.PrefixBuildFolderWithDate, buildFolderDateString, mFullBuildName);
				this.mOutputFolder = Path.GetFullPath(this.BuildFolder);
			}

			InitPlatformStrings(out wwisePlatform);

			$"Creating version file for build".Log();

			DoBuildDeploy(mPrebuildDeploy);
			string arguments = PrepareArgs();

			// The steps below run whatever the exit code is: RunProcessWithOutput only stores it,
			// and it reaches the caller through the return value. -logFile gets the relative
			// LogFile, which Init resolved into the mLogFilePath that is tailed.
			RunProcessWithOutput(this.mTargetInfo[0], $"-quit -batchmode -projectpath \"{this.SourceProjectPath}\" -buildTarget {this.mSubTarget}.Client -systemtype {this.mTargetInfo[2]} -logFile \"{this.LogFile}\" -executeMethod {this.ExecuteMethod} -sourceProjectPath \"{this.SourceProjectPath}\" {arguments}");

			PostBuildDeployToPackage();
			DoPostBuild();

			this.GenerateBuildInfoFile(this.BuildInfoFile);
			this.GenerateAssetReportFile();

			return this.ExitCode;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DoBuildDeploy(List<DeployInfo> deployInfo)
		{
			if(deployInfo.Count == 0)
			{
				return;
			}
			
			// Both paths are resolved against the current directory. The destination is created if
			// needed, and the copy is recursive and overwrites existing files.
			foreach (DeployInfo info in deployInfo)
			{
				string source = Path.GetFullPath(info.Source);
				string dest = Path.GetFullPath(info.Destination);

				$"Deploying {info.Source} -> {info.Destination} : {dest}".Log();
				if (!Directory.Exists(dest))
				{
					Directory.CreateDirectory(dest);
				}

				DirectoryCopy(source, dest, true);
			}
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DoPreBuild()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DoPostBuild()
		{
			if (DeployPath == null)
			{
				return;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PostBuildDeployToPackage()
		{
			if (!ShouldDeployToPackage())
			{
				return;
			}

			// Array.Find takes the first matching folder, so when several match, only that one is
			// copied. When none match, nothing is copied and only the platform hooks below can
			// run.
			string subTargetFolder = this.mSubTarget.ToLower().Replace(".automation", string.Empty);
			string deployFolder = Array.Find(this.DeployFoldersToBuild, folder => folder.ToLower().Contains(subTargetFolder));
			if (deployFolder != null)
			{
				CopyFolderToBuildFolder(deployFolder);
			}

			// This is an exact comparison on the stripped subtarget, unlike the substring match
			// above, so PS4.Automation becomes ps4 and qualifies.
			if (subTargetFolder == "ps4")
			{
				PostBuildDeployToPackage_PS4();
			}
			else if (subTargetFolder == "ps5")
			{
				PostBuildDeployToPackage_PS5();
			}
		}

        /// <summary>
        /// Determines whether the built data should be deployed to the package.
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ShouldDeployToPackage()
        {
            // If we are building to our local disk, we should deploy to disk regardless of whether its up to date or not
            //  because we could be using a previous partial build, or revert to an older version and the data in our deploy folder
            //  needs to be refreshed.
            if(DeployPath == "unset")
            {
                return true;
            }

			return true;
        }

		#region Platform Specifics

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PostBuildDeployToPackage_PS4()
		{
			"Copying data to public PS4 deploy folder".Log();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PostBuildDeployToPackage_PS5()
		{
			"Copying data to public PS5 deploy folder".Log();
		}

		#endregion Platform Specifics

		/// <summary>
		/// Unlike CommandLineBuildProcess.RunProcess, this always tails mLogFilePath and does not
		/// set CreateNoWindow. A failure after Start is rethrown once the process has been killed
		/// and the log reader released.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RunProcessWithOutput(string fileName, string arguments)
		{
			using Process process = new Process
			{
				EnableRaisingEvents = true,
				StartInfo = new ProcessStartInfo
				{
					FileName = fileName,
					Arguments = arguments,
					UseShellExecute = false,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
				}
			};
			if(!File.Exists(process.StartInfo.FileName))
			{
				throw new FileNotFoundException($"Unable to locate executable to launch! Path:{process.StartInfo.FileName}");
			}

			DataReceivedEventHandler onOutput = delegate (object s, DataReceivedEventArgs e)
			{
				Log(e.Data);
			};
			process.OutputDataReceived += onOutput;
			process.ErrorDataReceived += onOutput;

			var logStreamSource = new CancellationTokenSource();
			// The file is opened, or created empty, before Unity starts, so the tail begins at the
			// start of the file. The sharing flags let Unity keep writing to it or delete it
			// meanwhile.
			var sr = new StreamReader(new FileStream(this.mLogFilePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));

			var tracker = new StreamLogDrainer(sr, this.mLogFilePath, logStreamSource.Token, onOutput);

			Log($"fileName: {fileName}");
			Log($"arguments: {arguments}");

			bool started = false;
			try
			{
				started = process.Start();
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
			}
			catch (Exception ex)
			{
				// A process that never started has no output read to cancel and nothing to kill.
				if (started)
				{
					process.CancelOutputRead();
					process.OutputDataReceived -= onOutput;
					process.Kill();
				}

				logStreamSource.Cancel();
				sr.Close();
				throw ex;
			}

			// Blocks until Unity exits; only then are the tail token cancelled and the reader
			// closed.
			process.WaitForExit();

			logStreamSource.Cancel();
			sr.Close();
			this.ExitCode = process.ExitCode;
		}

		/// <summary>
		/// Assembles the Unity flags. For subtarget PS5 with build-time loading and population off,
		/// it adds -defines PS5SCLOAD_INCLUDE_BUILDTIME and -defines SCPOPULATEPS5_DONT_BUILD, so
		/// several -defines flags can appear.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string PrepareArgs()
		{
			string extraBuildOptions = " -buildoptions \"" + BuildOptions + "\"";

			string simpleArgs
				= " -nobackup"
				+ " -buildname \"" + FullBuildName + "\"";

			string subTargetFolder = this.mSubTarget.ToLower().Replace(".automation", string.Empty);
			bool hasDeployFolder = false;
			foreach (string folder in this.DeployFoldersToBuild)
			{
				if (folder.ToLower().Contains(subTargetFolder))
				{
					hasDeployFolder = true;
					break;
				}
			}
			
			if (hasDeployFolder)
			{
				// Values are wrapped in double quotes so that paths and names containing spaces,
				// such as a build name holding an adjective-noun pair, stay one argument.
				simpleArgs += " -buildpath " + "\"" + BuildFolder + "\"";
			}

			simpleArgs += " -buildscenefile " + "\"" + SceneListFile + "\"";

			if (ScenarioConfig.scLoadOpt == "buildtime")
			{
				simpleArgs += " -defines " + this.mSubTarget.ToUpper() + "SCLOAD_INCLUDE_BUILDTIME";
			}

			if (!ScenarioConfig.scPopulate)
			{
				simpleArgs += " -defines SCPOPULATE" + this.mSubTarget.ToUpper() + "_DONT_BUILD";
			}

			// This is an exact, case-sensitive comparison on the raw subtarget, so PS5.Automation
			// or ps5 gets no DISPS5 define.
			if (this.mSubTarget == "PS4")
			{
				simpleArgs += " -defines DISPS4";
			}
			else if (this.mSubTarget == "PS5")
			{
				simpleArgs += " -defines DISPS5";
			}

			if (this.SkipReimport)
			{
				simpleArgs += " -skipimport=1";
			}
			else
			{
				simpleArgs += " -skipimport=0";
			}

			if (this.AdditionalArgs.Count > 0)
			{
				simpleArgs += " " + string.Join(" ", this.AdditionalArgs);
			}

			simpleArgs += " -reportfile " + "\"" + AssetReportFile + "\"";

			// -buildoptions is left out only when BuildOptions is exactly None and no -development
			// flag came in through AdditionalArgs. Any other value, including an empty one, adds
			// -buildoptions with that value.
			string args = "-publishing -cleanbackup 50 -backuprequiresclean " + ((BuildOptions == "None" && !simpleArgs.Contains("-development")) ? simpleArgs : (simpleArgs + extraBuildOptions));

			return args;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GenerateBuildName(string BuildName, bool RandomBuildName, bool BuildNameDate, string BuildNamePrefix, DateTime BuildDateTime)
		{
			string remoteName = String.Empty;

			if ((!string.IsNullOrEmpty(BuildName)) && (!BuildName.Equals("dev", StringComparison.OrdinalIgnoreCase)))
			{
				if (BuildNameDate)
				{
					remoteName += BuildDateTime.ToString("yyyy.MM.dd@HH.mm.ss");
				}

				if (RandomBuildName)
				{
					remoteName += "-";
					remoteName += RandomWord.PickAdjectiveNoun(BuildDateTime);
					remoteName += "-" + SourceControl.Instance.GetLatestRevision().ToString();
				}
				else
				{
					remoteName += "-" + SourceControl.Instance.GetLatestRevision().ToString();
					remoteName += ("-" + BuildName);
				}
			}
			else
			{
				// Default to this..
				remoteName = BuildDateTime.ToString("yyyy.MM.dd@HH.mm.ss");
				// An empty BuildName, or dev in any case, always gets the date, the adjective-noun
				// pair and the revision, and both flags are ignored. The pair contains a space, as
				// in Mighty Goat.
				remoteName += "-";
				remoteName += RandomWord.PickAdjectiveNoun(BuildDateTime);
				remoteName += "-" + SourceControl.Instance.GetLatestRevision().ToString();
			}

			remoteName = BuildNamePrefix + remoteName;
			return remoteName;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GenerateBuildFolderDateString(DateTime BuildDateTime)
		{
			return BuildDateTime.ToString("yyyy.MM.dd");
		}

		/// <summary>
		/// With date prefixing off, the folder is returned unchanged. With it on, the date folder
		/// is appended, then the full build name, or dev.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GenerateBuildFolder(string BuildFolder, bool PrefixBuildFolderWithDate, string BuildFolderDateString, string FullBuildName)
		{
			if (PrefixBuildFolderWithDate)
			{
				BuildFolder += "/" + BuildFolderDateString;
				BuildFolder = ((string.IsNullOrEmpty(FullBuildName) || FullBuildName.Equals("dev", StringComparison.OrdinalIgnoreCase)) ? (BuildFolder + "/dev") : (BuildFolder + "/" + FullBuildName));
			}

			$"Building to: {BuildFolder} : {System.IO.Path.GetFullPath(BuildFolder)}".Log();

			return BuildFolder;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void GenerateBuildInfoFile(string filename)
		{
			if (string.IsNullOrEmpty(filename))
			{
				return;
			}

			if (File.Exists(filename))
			{
				File.Delete(filename);
			}

			// FileMode.CreateNew throws if the file exists, which is why any earlier file is
			// deleted first. The new file holds a single Revision line.
			using (FileStream fileStream = new FileStream(filename, FileMode.CreateNew, FileAccess.Write, FileShare.None))
			{
				using (StreamWriter streamWriter = new StreamWriter(fileStream))
				{
					streamWriter.WriteLine("Revision: " + SourceControl.Instance.GetLatestRevision().ToString());
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void GenerateAssetReportFile()
		{
			GenerateAssetReportFile(Path.GetFullPath(this.LogFile), AssetReportFile);
		}
		
		/// <summary>
		/// Reads asset paths out of the Unity log and turns each into an ObjectInfo, skipping those
		/// that report zero content and object size. The rest are filed into summary totals by
		/// extension, and the summary then writes itself to reportPath, replacing any file there.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void GenerateAssetReportFile(string logPath, string reportPath)
		{
			if (string.IsNullOrEmpty(reportPath))
			{
				return;
			}

			"Generating Asset Report File, this will take quite a while if you have a lot of assets in your build...".Log();
			var builtAssetInfo = new Collection<ObjectInfo>();

			var summary = new AssetReportSummary();

			var builtAssetLogEntries = FindBuiltAssetLogEntries(logPath);

			foreach (string logEntry in builtAssetLogEntries)
			{
				ObjectInfo assetInfo = GetBuiltAssetInfo(logEntry);
				if(assetInfo.ContentSize == 0 && assetInfo.ObjectSize == 0)
				{
					// Skip adding assets with no content size, e.g. managed code
					continue;
				}
				else
				{
					summary.Total_AllAssets.Add(assetInfo);
				}

				// Path.GetExtension keeps the leading dot, e.g. ".png", which the cases below leave
				// out; they compare against the name when the extension is empty.
				string ext = assetInfo.Extension.TrimStart('.');

				if (string.IsNullOrEmpty(ext))
				{
					ext = assetInfo.Name;
				}
				// The cases are lowercase and compared exactly, while entries keep their logged
				// casing, so Hero.PNG counts only in Total_AllAssets. Extensions with no case
				// here, such as mat, likewise count only there.
				switch (ext)
				{
					case "sbp":
					case "shader":
						summary.Total_Shaders.Add(assetInfo);
						break;

					case "png":
					case "texture2d":
					case "tga":
						summary.Total_Textures.Add(assetInfo);
						break;

					case "prefab":
						summary.Total_Prefabs.Add(assetInfo);
						break;

					case "jpg":
						summary.Total_JPEGs.Add(assetInfo);
						break;

					case "ogg":
						summary.Total_Sounds.Add(assetInfo);
						break;

					case "json":
						summary.Total_Sce.Add(assetInfo);
						break;
				}
			}

			builtAssetInfo.Sort(new ObjectInfoComparer());

			using (var file = new StreamWriter(reportPath))
			{
				StringBuilder buf = new StringBuilder();
				summary.WriteToFile(file, ref buf);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void GenerateUnusedAssetReportFile(Collection<ObjectInfo> assetInfo, string assetFolder, string reportPath)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetAssetName(string assetPath)
		{
			// Splits on both directory separators and on colons and keeps the last piece.
			// C:/Art/a.png gives a.png, and a trailing separator gives an empty string.
			string[] pathFragments = assetPath.Split(new char[]
			{
				  Path.DirectorySeparatorChar,
				  Path.AltDirectorySeparatorChar,
				  ':'
			});
			return pathFragments[pathFragments.Length - 1];
		}
		
		/// <summary>
		/// Finds all asset entries in the build log and returns them as a list without duplicates.
		/// 
		/// It opens the log file, loads its contents into a string and splits it into lines.
		/// Each line is raw split, and each token is checked against the known asset file extensions.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private List<string> FindBuiltAssetLogEntries(string logPath)
		{
			List<string> results = new List<string>();

			// Open file
			if (!File.Exists(logPath))
			{
				return results;
			}

			string[] allLogLines;
			using (FileStream logFile = new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				// Attach reader, and read all text in log file
				using (StreamReader logReader = new StreamReader(logFile))
				{
					// Splitting on Environment.NewLine means a log with a different line ending
					// comes back as fewer, longer lines, which are then still split on spaces.
					string logContents = logReader.ReadToEnd();

					// Split into lines

					allLogLines = logContents.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
				}
			}

			foreach (string line in allLogLines)
			{
				// Raw split line
				string[] lineTokens = line.Split(' ');

				foreach (string token in lineTokens)
				{
					// Longform all assume all lowercase
					string localToken = token.ToLower().Trim();

					// Matching uses the lowercased, trimmed token, but the stored entry is the
					// original token trimmed, so its case is kept. A token must end in the
					// extension itself, so a quoted path such as 'Assets/a.png' or one followed by
					// a comma is not matched.
					if (
						localToken.EndsWith(".exr")
						|| localToken.EndsWith(".json")
						|| localToken.EndsWith(".lighting")
						|| localToken.EndsWith(".ogg")
						|| localToken.EndsWith(".shader")
						|| localToken.EndsWith(".anim")
						|| localToken.EndsWith(".prefab")
						|| localToken.EndsWith(".shadervariants")
						|| localToken.EndsWith(".controller")
						|| localToken.EndsWith(".sentencization")
						|| localToken.EndsWith(".sbp")
						|| localToken.EndsWith(".mat")
						|| localToken.EndsWith(".cginc")
						|| localToken.EndsWith(".tga")
						|| localToken.EndsWith(".bytes")
						|| localToken.EndsWith(".json")
						|| localToken.EndsWith(".anim")
						|| localToken.EndsWith(".ttf")
						|| localToken.EndsWith(".tff")
						|| localToken.EndsWith(".otf")
						|| localToken.EndsWith(".cubemap")
						|| localToken.EndsWith(".rendertexture")
						|| localToken.EndsWith(".jpg")
						|| localToken.EndsWith(".png")
						|| localToken.EndsWith(".assets")
						|| localToken.EndsWith(".hlsl")
						|| localToken.EndsWith(".wav")
						|| localToken.EndsWith(".fbx")
						|| localToken.EndsWith(".raw")
						|| localToken.EndsWith(".psd")
						|| localToken.EndsWith(".exr")
						|| localToken.EndsWith(".aif")
						|| localToken.EndsWith(".hdr")
						)
					{
						// Empty token we are skipping anyway
						if (token == string.Empty)
						{
							continue;
						}

						// Early exit check
						if (results.Contains(token.Trim()))
						{
							// Duplicates are dropped by a case-sensitive List.Contains scan. Each
							// check walks every entry found so far, and A.png and a.png are both
							// kept.
							continue;
						}

						// Now add
						results.Add(token.Trim());
					}
				}
			}

			return results;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private ObjectInfo GetBuiltAssetInfo(string logEntry)
		{
			// Extension keeps its dot and Name drops it, so Assets/Art/Hero.png gives .png and
			// Hero. No sizes are set here.
			ObjectInfo info = new ObjectInfo
			{
				Path = logEntry,
				Extension = Path.GetExtension(logEntry),
				Name = Path.GetFileNameWithoutExtension(logEntry),
				IsKeeper = false
			};
			return info;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CopyFolderToBuildFolder(string folder)
		{
			// Both paths are relative to the current directory, so Deploy/PS5 is copied to
			// <BuildFolder>/Deploy/PS5 beneath it.
			string sourceDirName = "./" + folder;
			string destDirName = "./" + BuildFolder + "/" + folder;
			DirectoryCopy(sourceDirName, destDirName, true);
		}

		/// <summary>
		/// Copies the files of one level, overwriting existing ones, then recurses into each
		/// subdirectory with the same flag. Each destination is created as needed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(sourceDirName);
			DirectoryInfo[] dirs = directoryInfo.GetDirectories();
			if (!directoryInfo.Exists)
			{
				throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
			}

			if (!Directory.Exists(destDirName))
			{
				Directory.CreateDirectory(destDirName);
			}

			FileInfo[] files = directoryInfo.GetFiles();
			foreach (FileInfo fileInfo in files)
			{
				string path = Path.Combine(destDirName, fileInfo.Name);
				fileInfo.CopyTo(path, true);
			}

			if (copySubDirs)
			{
				foreach (DirectoryInfo subDirectoryInfo in dirs)
				{
					string subDestDirName = Path.Combine(destDirName, subDirectoryInfo.Name);
					DirectoryCopy(subDirectoryInfo.FullName, subDestDirName, copySubDirs);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitPlatformStrings(out string wwisePlatform)
		{
			wwisePlatform = "Windows";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Validate()
		{
			// Problems are only reported through Error before the method returns, so Init and the
			// build carry on. An empty list returns before the subtarget is matched.
			if(this.DeployFoldersToBuild.Length == 0)
			{
				"No deployment folders found.".Error();
				return;
			}
			string error = "Platform not supported for deployment! Platform={0}, Supported Platforms={1}";
			error = string.Format(error, this.mSubTarget, string.Join(" ", this.DeployFoldersToBuild));

			string subTargetFolder = this.mSubTarget.ToLower().Replace(".automation", string.Empty);
			bool hasDeployFolder = false;
			foreach (string folder in this.DeployFoldersToBuild)
			{
				if (folder.ToLower().Contains(subTargetFolder))
				{
					hasDeployFolder = true;
					break;
				}
			}
			
			if (!hasDeployFolder)
			{
				error.Error();
				return;
			}
			
			$"Deploy folder validation succeeded! {this.DeployFoldersToBuild[0]}".Log();
		}

		private class ObjectInfoComparer : IComparer<ObjectInfo>
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public int Compare(ObjectInfo x, ObjectInfo y)
			{
				// The arguments are swapped so the largest ContentSize sorts first: sizes 10 and
				// 30 order as 30, 10.
				return y.ContentSize.CompareTo(x.ContentSize);
			}
		}
	}
}
