namespace Carbon.Audio
{
	/// <summary>
	/// Implementations add to a shared key-value set rather than replacing it, so readers may run
	/// one after another.
	/// </summary>
	public interface IAudioDatabaseKeyValuesReader
	{
		/// <summary>
		/// Reads the specified asset and appends results to the shared AudioDatabaseKeyValues.
		/// </summary>
		/// <param name="filename">Filename.</param>
		/// <param name="keyValues">Key values.</param>
		void Read(string filename, AudioDatabaseKeyValues keyValues);
	}
}
