/*
 * A 32-bit ID whose equality and hash depend only on ObjectID. It is built from a raw number, from
 * a wrapper's short ID, or from a case-insensitive hash of a name. Combine folds two IDs into one
 * key, which the data service uses for event-tag pairs.
 */
namespace Carbon.Audio
{
	using Carbon.Core;
	using System;

	//! A 32-bit ID for Sound Engine objects.
	public struct WwiseShortID : IEquatable<WwiseShortID>
	{
		public uint ObjectID { get; set; }

		public static readonly WwiseShortID None = new WwiseShortID(WwiseObjectIDWrapper.None);
		/// <summary>
		/// Default struct with ObjectID 0; IsValid tests against it, so any ID equal to 0 counts as
		/// invalid.
		/// </summary>
		public static readonly WwiseShortID Invalid = new WwiseShortID();

		/// <summary>
		/// Lowercases the name (null counts as empty), then for each UTF-8 byte multiplies and XORs
		/// with uint wraparound, so "Play" and "play" get the same ID.
		/// </summary>
		WwiseShortID(string name)
		{
			uint hash = 2166136261;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes((name ?? string.Empty).ToLowerInvariant()))
			{
				hash *= 16777619;
				hash ^= b;
			}
			ObjectID = hash;
		}

		public static WwiseShortID HashString(string name)
		{
			return new WwiseShortID(name);
		} // end-of-method HashString

		public WwiseShortID(uint objectID)
		{
			ObjectID = objectID;
		}

		public WwiseShortID(int objectID) : this((uint)objectID)
		{
		}

		public WwiseShortID(WwiseObjectIDWrapper wrapper) : this(wrapper.ShortID.ObjectID)
		{
		}

		public bool IsValid
		{
			get
			{
				return this != Invalid;
			} 
		} // end-of-property IsValid

		public static bool operator ==(WwiseShortID a, WwiseShortID b)
		{
			return a.ObjectID == b.ObjectID;
		}

		public static bool operator !=(WwiseShortID a, WwiseShortID b)
		{
			return !(a == b);
		}

		public override bool Equals(object o)
		{
			if (!(o is WwiseShortID))
				return false;
			return Equals((WwiseShortID)o);
		} // end-of-method Equals

		public bool Equals(WwiseShortID o)
		{
			return ObjectID == o.ObjectID;
		} // end-of-method Equals

		public override int GetHashCode()
		{
			return (int)ObjectID;
		} // end-of-method GetHashCode

		public static implicit operator WwiseShortID(WwiseObjectIDWrapper wwiseObjectIDWrapper)
		{
			return wwiseObjectIDWrapper.ShortID.ObjectID;
		}

		public static implicit operator WwiseShortID(uint id)
		{
			return new WwiseShortID(id);
		}

		public static implicit operator uint(WwiseShortID id)
		{
			return id.ObjectID;
		}

		/// <summary>
		/// Reinterprets the bits in an unchecked context: 4294967295 becomes -1.
		/// </summary>
		public static explicit operator int(WwiseShortID id)
		{
			return (int)id.ObjectID;
		}

		/// <summary>
		/// Combines to seemingly uncombinable short ids
		/// </summary>
		/// <param name="a">First Short ID</param>
		/// <param name="b">Second Short ID</param>
		public static WwiseShortID Combine(WwiseShortID a, WwiseShortID b)
		{
			const uint kDiscriminator = 16777619;
			// XOR then multiply, so argument order is irrelevant: Combine(1,2) and Combine(2,1)
			// both give 3 * 16777619 = 50332857. Combine(a,a) is 0, which equals Invalid; the data
			// service re-checks the tag key after its lookup.
			uint theHash = a;
			theHash ^= b;
			theHash *= kDiscriminator;

			return new WwiseShortID(theHash);
		}

		public override string ToString()
		{
			return ObjectID.ToString();
		} // end-of-method ToString()

	} // end-of-struct WwiseShortID
}
