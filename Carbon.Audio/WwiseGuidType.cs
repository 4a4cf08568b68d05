/*
 * Kinds a project object reports through WwiseProjectObject.GuidType; Unknown is -1 and Event is
 * 0.
 */
namespace Carbon.Audio
{
    public enum WwiseGuidType
    {

		Unknown = -1,
        Event,
        Soundbank,
        Switch,
        RTPC,
        State,
    } // end-of-enum
}
