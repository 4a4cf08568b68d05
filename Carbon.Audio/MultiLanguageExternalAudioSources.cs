/*
 * Serializable metadata for external audio source files across languages. It holds a list of
 * language names and per-file entries, each with a filename, a localisation ID and lengths in
 * milliseconds.
 */
using System.Collections.Generic;

namespace Carbon.Audio
{
	[System.Serializable]
	public class MultiLanguageExternalAudioSourcesMetadata
	{
		public List<string> Languages { get; set; }
		public List<MultiLanguageExternalAudioSourceFileMetadata> Files { get; set; }

		public MultiLanguageExternalAudioSourcesMetadata()
		{
			Files = new List<MultiLanguageExternalAudioSourceFileMetadata>();
			Languages = new List<string>();
		}
	}

	[System.Serializable]
	public class MultiLanguageExternalAudioSourceFileMetadata
	{
		public string Filename { get; set; }
		public int LocID { get; set; }
		/// <summary>
		/// Neither constructor sets this, so it stays null until assigned.
		/// </summary>
		public List<int> LengthMsForLanguage { get; set; }

		public const int kNoLocID = 0;
		public const int kNoLength = 0;

		public MultiLanguageExternalAudioSourceFileMetadata()
		{
		}

		/// <summary>
		/// False when LocID is kNoLocID (0), which is the value the parameterless constructor
		/// leaves.
		/// </summary>
		public bool HasLocID
		{
			get { return LocID != kNoLocID; }
		}

		public MultiLanguageExternalAudioSourceFileMetadata(string filename, int locID)
		{
			Filename = filename;
			LocID = locID;
		}
	}
}
