/*
 * Reads a CSV of tag name, tag value and rollback value rows into an AudioDatabaseKeyValues set.
 * Each string is registered with the bound WwiseNameService, so the stored IDs can be turned back
 * into names. Bind must be called before Read, because Read calls the name service through
 * mNameService.
 */
using System.IO;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections.Extensions;
using Carbon.Core.IO.CSV;
using Carbon.Core.Services;

namespace Carbon.Audio
{
    public class AudioDatabaseKeyValuesCSVReader : IAudioDatabaseKeyValuesReader, IUse<WwiseNameService>
    {
        private WwiseNameService mNameService;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(string filename, AudioDatabaseKeyValues keyValues)
        {
            using var file = File.OpenRead(filename);
            using var reader = new CarbonCSVReader(file);

            while (reader.LoadNextLine((int) CarbonCSVReader.Params.SkipEmptyFields))
            {
                var entry = new CSVEntry();
                var fieldView = reader.CurrentLine;
                entry = fieldView.FillInstanceFromFields(entry);

                AudioDatabaseKeyValue keyValuesEntry = default;
                // AddName returns WwiseShortID.None for empty text, so a row with a blank rollback
                // column stores None as its rollback value.
                keyValuesEntry.Key = this.mNameService.AddName(entry.TagName);
                keyValuesEntry.Value = this.mNameService.AddName(entry.TagValue);
                keyValuesEntry.RollbackValue = this.mNameService.AddName(entry.RollbackValue);

                keyValues.Add(keyValuesEntry);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<WwiseNameService>.Bind(WwiseNameService service)
        {
            this.mNameService = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<WwiseNameService>.Unbind(WwiseNameService service)
        {
            // Unbinding a different service only raises a soft assertion; the field is cleared
            // either way.
            Assert.CheckSoft(this.mNameService == service, "Audio Database Key Value Reader is unbinding its name service unexpectedly!");
            this.mNameService = default;
        }

        private class CSVEntry
        {
            public string TagName;
            public string TagValue;
            public string RollbackValue;
            /// <summary>
            /// Filled from the CSV but never copied into the key value entry.
            /// </summary>
            public string Notes;
        }
    }
}
