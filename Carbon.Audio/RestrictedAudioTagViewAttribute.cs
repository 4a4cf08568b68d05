/*
 * Attribute that carries a RestrictionType mode and a WwiseShortID tag key as read-only fields.
 */
using System;

namespace Carbon.Audio
{
	public sealed class RestrictedAudioTagViewAttribute : Attribute
	{
		public enum RestrictionType
		{
			TagKeysOnly,
			TagValuesForKeyOnly
		}

        public readonly RestrictionType Restriction;
		public readonly WwiseShortID TagKey;
	}
}
