namespace Carbon.Build
{
	/// <summary>
	/// Solution-wide build settings.
	/// </summary>
	public static class SolutionConfig
	{
		// Path to the Unity executable; when blank, UNITY_CMD_HOME is used to find it
		public static string UnityPathOverride;
	}

	/// <summary>
	/// Settings of how scenarios are built into the game.
	/// </summary>
	public static class ScenarioConfig
	{
		// "buildtime" includes scenario loading at build time
		public static string scLoadOpt;
		// Whether scenarios are populated in the build
		public static bool scPopulate;
	}
}
