namespace Carbon.Core.Collections
{
	/// <summary>
	/// A collection that holds one item per key: adding an item whose key is already there replaces
	/// that item in place.
	/// </summary>
	public abstract class KeyedCollection<TKey, TItem> : Collection<TItem>
	{
		protected abstract TKey GetKeyForItem(TItem item);

		public override void Add(TItem item)
		{
			int index = IndexOfKey(GetKeyForItem(item));
			if (index >= 0)
			{
				this[index] = item;
			}
			else
			{
				base.Add(item);
			}
		}

		public bool TryGetValue(TKey key, out TItem item)
		{
			int index = IndexOfKey(key);
			item = index >= 0 ? this[index] : default;
			return index >= 0;
		}

		private int IndexOfKey(TKey key)
		{
			for (int i = 0; i < Count; ++i)
			{
				if (System.Collections.Generic.EqualityComparer<TKey>.Default.Equals(GetKeyForItem(this[i]), key))
				{
					return i;
				}
			}

			return -1;
		}
	}
}
