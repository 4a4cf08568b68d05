/*
 * Resolves the Unity executable path once, in the static constructor, and passes it with empty
 * arguments to CommandLineBuildProcess. A non-blank SolutionConfig.UnityPathOverride is used as
 * is; otherwise UNITY_CMD_HOME must be set.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Carbon.Build
{
	public partial class UnityBuildProcess : CommandLineBuildProcess
	{
		private static readonly string mUnityPath;

		/// <summary>
		/// Runs the Unity executable resolved by the static constructor.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public UnityBuildProcess() : base(mUnityPath, string.Empty)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static UnityBuildProcess()
		{
			if (!string.IsNullOrWhiteSpace(SolutionConfig.UnityPathOverride))
			{
				mUnityPath = SolutionConfig.UnityPathOverride;
			}
			else
			{
				string unityPath = Environment.GetEnvironmentVariable("UNITY_CMD_HOME");

				// The variable is joined directly to Unity.exe, so it must end with a path
				// separator.
				if(!File.Exists($"{unityPath}Unity.exe"))
				{
					throw new Exception($"Unable to locate Unity using environment variable 'UNITY_CMD_HOME'! It needs to be set in your Windows environment. Here are the attempted find contents={unityPath}");
				}

				mUnityPath = $"{unityPath}Unity.exe";
			}
		}
	}
}
