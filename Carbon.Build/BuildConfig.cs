using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

using Carbon.Core;

namespace Carbon.Build
{
    /// <summary>
    /// Static holder for the build settings; the static constructor checks the ini file before any
    /// field is read, so a bad ini fails on first access.
    /// </summary>
    public static class BuildConfig
    {
        #region Overridable Options

        #region Files and Paths

        /// <summary>
        /// Relative path, so it resolves against the process working directory, not the
        /// executable's folder.
        /// </summary>
        private const string kINIPath = @"..\bin\autobuild\BuildSettings.ini";
        private const string kINIBuildPathsSection = "BuildPaths";
        public static string BuildRelativePath;
        public static string CommonBuildDataRelativePath;
        public static string DebugBuildDataRelativePath;
        public static string ReleaseBuildDataRelativePath;
        public static string SolutionRelativePath;
        public static string UnityLogFileRelativePath;
        public static string DLLAssetRelativePath;
        public static string DLLPrebuildRelativePath;

        #endregion Files and Paths

        #region UnityDeploy Options

        private const string kINIUnityBuildSettings = "DeploySettings";

        // Path to the built game executable (within the DeployPath folder)
        public static string BuildExeName;
        // Path to the editor "project" that contains the source for the game
        public static string SourceProjectPath;
        // Where the final build should be deployed to
        public static string DeployPath;
        // Should the build folder be prefixed with the date?
        public static bool PrefixBuildFolderWithDate;
        // Where the final build should be built to before being deployed
        public static string BuildFolder;
        // Should the build name be prefixed with the date?
        public static bool PrefixBuildNameWithDate;
        // Should the build name be randomized?
        public static bool RandomizeBuildName;
        // The actual name of the build that should be built
        public static string BuildName;
        // Should the build name be prefixed? If so, what with?
        public static string BuildNamePrefix;
        // Any extra options to pass to the Unity build (see Unity's BuildOptions enum)
        public static string BuildOptions;
        // Name of the editor build script that performs the build
        public static string ExecuteMethod;
        // Folders to deploy to the build folder
        public static string[] DeployFoldersToBuild;
        // Generate and save a build info file?
        public static string BuildInfoFile;
        // Generate and save an asset report file?
        public static string AssetReportFile;
        // The build folder to use to extract asset bundles
        public static string AssetBundleFolder;
        // A string describing the scene list
        public static string SceneListFile;
        // Profile to build addressables with.
        public static string AddressablesProfile;
        // Whether to build addressables with the player.
        public static bool BuildAddressablesWithPlayer;
        // Where to place log files output by Unity
        public static string LogFile;
        // Whether to skip graphics jobs
        public static bool GraphicsJobs;
        // Whether to skip re-importing assets
        public static bool SkipReimport;

        #endregion UnityDeploy Options

        #endregion Overridable Options

        #region Static Constructor

        /// <summary>
        /// Verifies that the build settings .ini file and its sections exist.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static BuildConfig()
        {
            string sect;

            // Acquire ini reader
            INIConfig ini = INIConfig.Instance(kINIPath);

            // Every section listed here must exist in the ini; add a new section name here to have
            // it checked at startup.
            string[] expectedSections = new string[]
            {
                kINIBuildPathsSection,
                kINIUnityBuildSettings,
            };

            // Messages for all missing sections are gathered first so one exception reports every
            // gap at once.
            var exceptionMsg = string.Empty;

            // Check existence of sections
            for (int i = 0; i < expectedSections.Length; ++i)
            {
                sect = expectedSections[i];

                // A section with zero keys is treated as missing, so an empty but present section
                // fails the same way.
                KeyValuePairs ctx = ini[sect];

                // If it doesn't contain any keys, assume the
                //  section does not exist
                if (ctx.Keys.Count == 0)
                {
                    // Separates messages with a blank line, but only after the first message has
                    // been added.
                    if(!string.IsNullOrWhiteSpace(exceptionMsg))
                    {
                        exceptionMsg += $"\n\n";
                    }
                    
                    exceptionMsg += $"Section [{sect}] does not exist in {Path.GetFullPath(kINIPath)}. Make sure you don't delete valid sections, or ini formatting is broken.";
                }
            }

            if(!string.IsNullOrEmpty(exceptionMsg))
            {
                // An exception thrown from a static constructor surfaces as a
                // TypeInitializationException, and every later use of BuildConfig fails with it.
                throw new Exception(exceptionMsg);
            }

            // Each field takes the value of the key of its own name in its section.
            KeyValuePairs paths = ini[kINIBuildPathsSection];
            BuildRelativePath = paths.GetValueOrDefault(nameof(BuildRelativePath));
            CommonBuildDataRelativePath = paths.GetValueOrDefault(nameof(CommonBuildDataRelativePath));
            DebugBuildDataRelativePath = paths.GetValueOrDefault(nameof(DebugBuildDataRelativePath));
            ReleaseBuildDataRelativePath = paths.GetValueOrDefault(nameof(ReleaseBuildDataRelativePath));
            SolutionRelativePath = paths.GetValueOrDefault(nameof(SolutionRelativePath));
            UnityLogFileRelativePath = paths.GetValueOrDefault(nameof(UnityLogFileRelativePath));
            DLLAssetRelativePath = paths.GetValueOrDefault(nameof(DLLAssetRelativePath));
            DLLPrebuildRelativePath = paths.GetValueOrDefault(nameof(DLLPrebuildRelativePath));

            KeyValuePairs deploy = ini[kINIUnityBuildSettings];
            bool ReadBool(string key) => bool.TryParse(deploy.GetValueOrDefault(key), out bool value) && value;
            BuildExeName = deploy.GetValueOrDefault(nameof(BuildExeName));
            SourceProjectPath = deploy.GetValueOrDefault(nameof(SourceProjectPath));
            DeployPath = deploy.GetValueOrDefault(nameof(DeployPath));
            PrefixBuildFolderWithDate = ReadBool(nameof(PrefixBuildFolderWithDate));
            BuildFolder = deploy.GetValueOrDefault(nameof(BuildFolder));
            PrefixBuildNameWithDate = ReadBool(nameof(PrefixBuildNameWithDate));
            RandomizeBuildName = ReadBool(nameof(RandomizeBuildName));
            BuildName = deploy.GetValueOrDefault(nameof(BuildName));
            BuildNamePrefix = deploy.GetValueOrDefault(nameof(BuildNamePrefix));
            BuildOptions = deploy.GetValueOrDefault(nameof(BuildOptions));
            ExecuteMethod = deploy.GetValueOrDefault(nameof(ExecuteMethod));
            DeployFoldersToBuild = deploy.GetValueOrDefault(nameof(DeployFoldersToBuild), string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            BuildInfoFile = deploy.GetValueOrDefault(nameof(BuildInfoFile));
            AssetReportFile = deploy.GetValueOrDefault(nameof(AssetReportFile));
            AssetBundleFolder = deploy.GetValueOrDefault(nameof(AssetBundleFolder));
            SceneListFile = deploy.GetValueOrDefault(nameof(SceneListFile));
            AddressablesProfile = deploy.GetValueOrDefault(nameof(AddressablesProfile));
            BuildAddressablesWithPlayer = ReadBool(nameof(BuildAddressablesWithPlayer));
            LogFile = deploy.GetValueOrDefault(nameof(LogFile));
            GraphicsJobs = ReadBool(nameof(GraphicsJobs));
            SkipReimport = ReadBool(nameof(SkipReimport));
        }

        #endregion Static Constructor
    }
}
