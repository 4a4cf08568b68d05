/*
 * Looks up the AudioTag stored under a short ID key and reports whether one was found.
 */
namespace Carbon.Audio
{
    public interface IAudioTagContainer
    {
        bool TryGetTagForKey(WwiseShortID key, out AudioTag tag);
    }
}
