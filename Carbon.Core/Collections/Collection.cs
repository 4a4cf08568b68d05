/*
 * Wraps a List<T> and gives foreach a struct Enumerator that reads through the indexer by
 * position, so enumerating the concrete type allocates nothing. Add and Clear are virtual so that
 * a subclass such as KeyedCollection can change how items go in.
 */
using System.Collections;
using System.Collections.Generic;

namespace Carbon.Core.Collections
{
	/// <summary>
	/// A growable list whose enumerator is a struct that can be stored, advanced and reset.
	/// </summary>
	public class Collection<T> : IEnumerable<T>
	{
		private readonly List<T> mItems = new List<T>();

		public int Count => mItems.Count;

		public T this[int index]
		{
			get => mItems[index];
			set => mItems[index] = value;
		}

		public virtual void Add(T item)
		{
			mItems.Add(item);
		}

		public bool Contains(T item)
		{
			return mItems.Contains(item);
		}

		public virtual void Clear()
		{
			mItems.Clear();
		}

		/// <summary>
		/// Any index outside 0..Count-1, negatives included, returns false instead of throwing.
		/// </summary>
		public bool TryRemoveAt(int index)
		{
			if (index < 0 || index >= mItems.Count)
			{
				return false;
			}

			mItems.RemoveAt(index);
			return true;
		}

		public void Sort(IComparer<T> comparer)
		{
			mItems.Sort(comparer);
		}

		public Enumerator GetEnumerator()
		{
			return new Enumerator(this);
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public struct Enumerator : IEnumerator<T>
		{
			private readonly Collection<T> mCollection;
			/// <summary>
			/// Starts at -1, before the first item, and Reset goes back there; items added or
			/// removed while enumerating are seen, since nothing is copied.
			/// </summary>
			private int mIndex;

			public Enumerator(Collection<T> collection)
			{
				mCollection = collection;
				mIndex = -1;
			}

			public T Current => mCollection[mIndex];

			object IEnumerator.Current => Current;

			public bool MoveNext()
			{
				return ++mIndex < mCollection.Count;
			}

			public void Reset()
			{
				mIndex = -1;
			}

			public void Dispose()
			{
			}
		}
	}
}
