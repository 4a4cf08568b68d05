namespace Carbon.Localization.Core
{
	/// <summary>
	/// Who speaks a localized text, and the notes kept for it.
	/// </summary>
	public struct LocalizationMetadata
	{
		public ulong ID;
		public string Speaker;
		public string Notes;
	}
}
