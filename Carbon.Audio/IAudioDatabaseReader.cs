/*
 * Reads a named file into an AudioDatabase of Entry and exposes a MasterKey.
 */
namespace Carbon.Audio
{
    public interface IAudioDatabaseReader<Entry>
    {
        WwiseShortID MasterKey { get; }

        void Read(string filename, AudioDatabase<Entry> database);
    }
}
