/*
 * Identifies a Wwise object by GUID and can carry a short ID that is not serialized. Equality and
 * hashing use only the GUID, so resolved and unresolved wrappers of one object compare equal. In
 * JSON a wrapper is written as its GUID string and read back through a static resolver. One of the
 * two Register methods chooses that resolver and installs the LitJson exporter and importer. One
 * of them must be called before any wrapper is imported.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Assets.Json;

namespace Carbon.Audio
{
    using LitJson;

    [Serializable]
    public struct WwiseObjectIDWrapper : IEquatable<WwiseObjectIDWrapper>
    {
        /// <summary>
        /// Empty GUID and a short ID of None, so it is neither valid nor resolved.
        /// </summary>
        public static readonly WwiseObjectIDWrapper None = new WwiseObjectIDWrapper(Guid.Empty);

        private Guid mGuid;

        /// <summary>
        /// Skipped by [Serializable] serialization, so a round trip loses the short ID until it is
        /// resolved again.
        /// </summary>
        [NonSerialized]
        private WwiseShortID mShortID;

        /// <summary>
        /// Shared by all wrappers; the last Register call decides which resolver is used.
        /// </summary>
        private static Func<string, WwiseObjectIDWrapper> sResolver;

        public Guid Guid { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mGuid; [MethodImpl(MethodImplOptions.NoInlining)] set => this.mGuid = value; }
        public WwiseShortID ShortID { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mShortID; [MethodImpl(MethodImplOptions.NoInlining)] private set => this.mShortID = value; }

        /// <summary>
        /// Imports resolve each GUID through the data service, which can supply the short ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterForImportOnly(WwiseProjectDataService dataService)
        {
            sResolver = dataService.ResolveWwiseGuid;
            RegisterWithJsonMapper();
        }

        /// <summary>
        /// Imports only parse the GUID and leave the short ID as None.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterForSerialization()
        {
            sResolver = ImportWwiseObjectIDWrapper;
            RegisterWithJsonMapper();
        }

        /// <summary>
        /// A wrapper is written to JSON as its GUID string and read back through the resolver.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterWithJsonMapper()
        {
            JsonMapper.RegisterExporter<WwiseObjectIDWrapper>(ExportWwiseObjectIDWrapper);
            JsonMapper.RegisterImporter<string, WwiseObjectIDWrapper>(ImportAndResolveWwiseObjectIDWrapper);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WwiseObjectIDWrapper(Guid guid)
        {
            this.mGuid = guid;
            this.mShortID = WwiseShortID.None;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WwiseObjectIDWrapper(Guid guid, WwiseShortID id)
        {
            this.mGuid = guid;
            this.mShortID = id;
        }

        /// <summary>
        /// IsValid needs both a non-empty GUID and a short ID, while IsResolved checks only the
        /// short ID.
        /// </summary>
        public bool IsValid { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mGuid != Guid.Empty && this.mShortID != WwiseShortID.None; }
        public bool IsResolved { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mShortID != WwiseShortID.None; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return this.mGuid.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // The multiply-add can overflow; unchecked lets it wrap instead of throwing in checked
            // builds.
            unchecked
            {
                // Starts from 19 * 31 = 589, then computes hash * 31 + chunk for each of the four
                // int chunks the converter reads from the GUID.
                int hash = (19 * 31) + new GuidStructToIntHashChunkConverter(this.mGuid).Int0;
                hash = (hash * 31) + new GuidStructToIntHashChunkConverter(this.mGuid).Int1;
                hash = (hash * 31) + new GuidStructToIntHashChunkConverter(this.mGuid).Int2;
                hash = (hash * 31) + new GuidStructToIntHashChunkConverter(this.mGuid).Int3;

                return hash;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExportWwiseObjectIDWrapper(WwiseObjectIDWrapper w, JsonWriter writer)
        {
            // Writes the GUID's default string form, which the importer parses back.
            writer.Write(w.ToString());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WwiseObjectIDWrapper ImportWwiseObjectIDWrapper(string s)
        {
            WwiseObjectIDWrapper wrapper;
            // Guid.Parse throws on null or text that is not a GUID. An all-zero GUID returns None.
            wrapper.mGuid = Guid.Parse(s);
            if (wrapper.mGuid == Guid.Empty)
            {
                return None;
            }
            wrapper.mShortID = WwiseShortID.None;
            return wrapper;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WwiseObjectIDWrapper ImportAndResolveWwiseObjectIDWrapper(string s)
        {
            // Throws if neither Register method has set sResolver yet.
            return sResolver(s);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static implicit operator WwiseObjectIDWrapper(Guid guid)
        {
            // Any Guid converts to an unresolved wrapper with a short ID of None.
            return new WwiseObjectIDWrapper(guid);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(WwiseObjectIDWrapper a, WwiseObjectIDWrapper b)
        {
            // Only the GUIDs are compared; short IDs are ignored, matching Equals and GetHashCode.
            return a.mGuid == b.mGuid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(WwiseObjectIDWrapper a, WwiseObjectIDWrapper b)
        {
            return a.mGuid != b.mGuid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object o)
        {
            return o is WwiseObjectIDWrapper id && this.Equals(id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(WwiseObjectIDWrapper o)
        {
            return this.mGuid == o.mGuid;
        }
    }
}
