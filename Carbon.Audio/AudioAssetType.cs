/*
 * Attribute for one property or field, inherited by overrides, that reports an AudioAssetTypes
 * value through a read-only getter.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Audio
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class AudioAssetType : Attribute
    {
        private AudioAssetTypes mAssetType;

        public AudioAssetTypes AssetType { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mAssetType; }
    }
}
