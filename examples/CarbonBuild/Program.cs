using System;
using System.IO;
using System.Reflection;
using Carbon.Build;

// The caller's part of a Unity build: log to the console, take the settings of BuildSettings.ini,
// point the build at the Unity executable (here the stand-in from stubs/) and run it.
BuildProcess.sOnLog = (type, message) => Console.WriteLine($"[{type}] {message}");

string unityPath = Path.Combine(AppContext.BaseDirectory, "Unity.exe");
SolutionConfig.UnityPathOverride = unityPath;

var build = new UnityDeployBuildProcess();
foreach (FieldInfo setting in typeof(BuildConfig).GetFields(BindingFlags.Public | BindingFlags.Static))
{
	typeof(UnityDeployBuildProcess).GetField(setting.Name)?.SetValue(build, setting.GetValue(null));
}

build.Init("Windows", "Release", "Default", "PS5", new[] { unityPath, "Game", "x64" });
int exitCode = build.RunProcess();

Console.WriteLine();
Console.WriteLine($"Exit code:   {exitCode}");
Console.WriteLine($"Build name:  {build.FullBuildName}");
Console.WriteLine($"Build folder: {build.OutputFolder}");
foreach (string entry in Directory.GetFileSystemEntries(build.OutputFolder, "*", SearchOption.AllDirectories))
{
	Console.WriteLine($"  {Path.GetRelativePath(build.OutputFolder, entry)}");
}
Console.WriteLine($"Build info file ({build.BuildInfoFile}):");
Console.Write(File.ReadAllText(build.BuildInfoFile));
Console.WriteLine($"Asset report ({build.AssetReportFile}):");
Console.Write(File.ReadAllText(build.AssetReportFile));
return exitCode;
