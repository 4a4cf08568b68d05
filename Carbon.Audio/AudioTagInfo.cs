/*
 * Pairs an AudioTag with a readable name and bases equality on both, so instances can serve as
 * HashSet and Dictionary keys in AudioTagDataStore.
 */
using System;

namespace Carbon.Audio
{
	public class AudioTagInfo : IEquatable<AudioTagInfo>
	{
		/// <summary>
		/// Named "none_none" and tagged with AudioTag.None, not with hashes of "none".
		/// </summary>
		public static readonly AudioTagInfo Empty = new AudioTagInfo("none", "none", AudioTag.None);

		private AudioTagInfo(string key, string value, AudioTag tag)
		{
			Name = key + "_" + value;
			Tag = tag;
		}

		public AudioTagInfo(string key)
		{
			Name = key;
			// A key-only info uses the key hash for both halves of its tag.
			Tag = new AudioTag(WwiseShortID.HashString(key), WwiseShortID.HashString(key));
		}

		public AudioTagInfo(string key, string value)
		{
			Name = key + "_" + value;
			Tag = new AudioTag(WwiseShortID.HashString(key), WwiseShortID.HashString(value));
		}

		public AudioTagInfo(AudioTag audioTag)
		{
			// The name here is built from the numeric IDs. Such an info therefore does not equal
			// one built from strings that hash to the same tag.
			Name = (audioTag.Key.ObjectID.ToString() + "_" + audioTag.Value.ObjectID.ToString());
			Tag = audioTag;
		}

		public override string ToString()
		{
			return Name;
		}

		public string Name { get; private set; }
		public AudioTag Tag { get; private set; }

		public static bool operator==(AudioTagInfo a, AudioTagInfo b)
		{
			if (ReferenceEquals(a, null))
				return ReferenceEquals(b, null);

			return a.Equals(b);
		}

		public static bool operator!=(AudioTagInfo a, AudioTagInfo b)
		{
			return !(a == b);
		}

		public override bool Equals(object o)
		{
			return o is AudioTagInfo && Equals((AudioTagInfo)o);
		}

		public bool Equals(AudioTagInfo o)
		{
			if (ReferenceEquals(o, null))
				return false;

			return this.Tag == o.Tag && String.Equals(this.Name, o.Name);
		}

		/// <summary>
		/// Uses only the tag, which equal instances always share, so it stays consistent with
		/// Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return (int)(WwiseShortID.Combine(Tag.Key, Tag.Value).ObjectID);
		}
	}
}
