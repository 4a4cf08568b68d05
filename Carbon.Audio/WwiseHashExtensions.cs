namespace Carbon.Audio
{
    public static class WwiseHashExtensions
    {
        /// <summary>
        /// The Wwise short ID of a name.
        /// </summary>
        public static WwiseShortID WwiseHash(this string name)
        {
            return WwiseShortID.HashString(name);
        }
    }
}
