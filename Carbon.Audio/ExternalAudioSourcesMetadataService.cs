/*
 * Loads external source metadata from JSON once, at construction, and answers length lookups by
 * loc ID or by filename. Two dictionaries point at the same file records, so both lookups return
 * the same stored length. Nothing is reloaded after construction.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Assets.Json;
using Carbon.Core.Collections.Extensions;
using Carbon.Core.Services;

namespace Carbon.Audio
{
    public class ExternalAudioSourcesMetadataService
    {
        private Dictionary<int, ExternalAudioSourceFileMetadata> mExternalSourceFileMetadataByLocID;
        private Dictionary<string, ExternalAudioSourceFileMetadata> mExternalSourceFileMetadataByFilename;
        private ExternalAudioSourcesMetadata mMetadata;

        /// <summary>
        /// Reads an ExternalAudioSourcesMetadata JSON file; files with a loc ID are found by it, and
        /// every file by its name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExternalAudioSourcesMetadataService(string metadataFilename)
        {
            this.mMetadata = ObjectSerializerPersister.PersistFromString<ExternalAudioSourcesMetadata>(IOUtils.ReadAllText(metadataFilename));
            this.mExternalSourceFileMetadataByLocID = new Dictionary<int, ExternalAudioSourceFileMetadata>();
            this.mExternalSourceFileMetadataByFilename = new Dictionary<string, ExternalAudioSourceFileMetadata>();
            foreach (var metadata in this.mMetadata.Files)
            {
                if (metadata.HasLocID)
                {
                    // Indexer assignment means a later file with the same loc ID replaces an
                    // earlier one. Files without a loc ID can only be found by filename.
                    this.mExternalSourceFileMetadataByLocID[metadata.LocID] = metadata;
                }

                // Duplicate filenames also resolve to the last file listed.
                this.mExternalSourceFileMetadataByFilename[metadata.Filename] = metadata;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetLengthForLocID(int locID, out int ms)
        {
            if (this.mExternalSourceFileMetadataByLocID.TryGetValue(locID, out var metadata))
            {
                ms = metadata.LengthMs;
                return true;
            }

            // A miss returns kInvalidLength (-1), not kNoLength (0). A found file whose length is
            // 0 is still told apart by the true return value.
            ms = ExternalAudioSourceFileMetadata.kInvalidLength;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetLengthForFilename(string filename, out int ms)
        {
            // Uses the default string comparer, so the filename must match exactly, including
            // case.
            if (this.mExternalSourceFileMetadataByFilename.TryGetValue(filename, out var metadata))
            {
                ms = metadata.LengthMs;
                return true;
            }

            ms = ExternalAudioSourceFileMetadata.kInvalidLength;
            return false;
        }
    }
}
