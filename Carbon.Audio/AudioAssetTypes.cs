namespace Carbon.Audio
{
	/// <summary>
	/// Audio Asset Type
	/// </summary>
	public enum AudioAssetTypes
	{
		// Order MUST match PlatformInspectorAssetType
		Event,
		AuxBus,
		SoundBank,
		StateBus,
		Bank,
		Switches,
		Rtpcs,
		States,
		Unknown
	};
}
