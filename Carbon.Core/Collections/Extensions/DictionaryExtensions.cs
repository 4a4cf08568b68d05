using System.Collections;
using System.Collections.Generic;

namespace Carbon.Core.Collections.Extensions
{
	public static class DictionaryExtensions
	{
		/// <summary>
		/// The values of a dictionary, to iterate without allocating.
		/// </summary>
		public struct ValueIterator<K, V> : IEnumerable<V>
		{
			private readonly Dictionary<K, V>.ValueCollection mValues;

			public ValueIterator(Dictionary<K, V>.ValueCollection values)
			{
				mValues = values;
			}

			public Dictionary<K, V>.ValueCollection.Enumerator GetEnumerator() => mValues.GetEnumerator();

			IEnumerator<V> IEnumerable<V>.GetEnumerator() => GetEnumerator();

			IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

			public static implicit operator ValueIterator<K, V>(Dictionary<K, V>.ValueCollection values) => new ValueIterator<K, V>(values);
		}

		/// <summary>
		/// The keys of a dictionary, to iterate without allocating.
		/// </summary>
		public struct KeyIterator<K, V> : IEnumerable<K>
		{
			private readonly Dictionary<K, V>.KeyCollection mKeys;

			public KeyIterator(Dictionary<K, V>.KeyCollection keys)
			{
				mKeys = keys;
			}

			public Dictionary<K, V>.KeyCollection.Enumerator GetEnumerator() => mKeys.GetEnumerator();

			IEnumerator<K> IEnumerable<K>.GetEnumerator() => GetEnumerator();

			IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

			public static implicit operator KeyIterator<K, V>(Dictionary<K, V>.KeyCollection keys) => new KeyIterator<K, V>(keys);
		}

		public static ValueIterator<K, V> GetValueIterator<K, V>(this Dictionary<K, V> dictionary)
		{
			return dictionary.Values;
		}

		/// <summary>
		/// Returns the value of the key, first adding a new one where there is none.
		/// </summary>
		public static V FindOrAddNew<K, V>(this Dictionary<K, V> dictionary, K key) where V : new()
		{
			if (!dictionary.TryGetValue(key, out V value))
			{
				dictionary.Add(key, value = new V());
			}

			return value;
		}
	}
}
