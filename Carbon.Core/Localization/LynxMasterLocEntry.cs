namespace Carbon.Localization.Core
{
	/// <summary>
	/// An entry of the master localization table.
	/// </summary>
	public class LynxMasterLocEntry
	{
		public readonly string Language;
		public ulong ID;
		public string Content;
		public int Category;
		public string Speaker;
		public string Notes;

		public LynxMasterLocEntry(string language, ulong id)
		{
			Language = language;
			ID = id;
		}
	}
}
