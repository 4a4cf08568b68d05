/*
 * Maps Wwise short ID hashes back to the names they came from, so IDs can be shown as text.
 * Readers add names while loading, and names can later be removed by project object.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections.Extensions;
using Carbon.Core.Diagnostics;

namespace Carbon.Audio
{
    public class WwiseNameService
    {
        private const int kDefaultInitialCapacity = 1024;

        private readonly Dictionary<WwiseShortID, string> mNames = new Dictionary<WwiseShortID, string>(kDefaultInitialCapacity);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetName(WwiseShortID id)
        {
            if (this.mNames.TryGetValue(id, out var name))
            {
                return name;
            }

            // An unknown ID prints as eight uppercase hex digits of its unsigned value.
            return Fmt._ ("0x{0:X8}", (uint)id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WwiseShortID AddName(string name)
        {
            // Null or empty names register nothing and map to None.
            if (string.IsNullOrEmpty(name))
            {
                return WwiseShortID.None;
            }

            var hash = name.WwiseHash();
            // Adding the same name again, or another name with the same hash, replaces the stored
            // text.
            this.mNames[hash] = name;
            return hash;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WwiseShortID AddName(string name, WwiseGuidType type, System.Guid guid)
        {
            // Type and GUID are not used; this is the same as AddName(name).
            return this.AddName(name);
        }

        /// <summary>
        /// Forgets the names of the given project objects.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveNames(IEnumerable<WwiseProjectObject> projectObjects)
        {
            foreach (var projectObject in projectObjects)
            {
                // Removes by the name's hash, so a missing name does nothing. A different name
                // with the same hash loses its entry too.
                this.mNames.Remove(projectObject.Name.WwiseHash());
            }
        }
    }
}
