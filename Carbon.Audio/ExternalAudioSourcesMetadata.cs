/*
 * Serializable holder for a list of metadata entries, one per external audio source file.
 */
namespace Carbon.Audio
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class ExternalAudioSourcesMetadata
    {
        public List<ExternalAudioSourceFileMetadata> Files { get; set; }
    }
}
