using System;
using System.Collections.Generic;

namespace Carbon.Core.Pooling
{
	/// <summary>
	/// An object that goes back to its pool when it is released.
	/// </summary>
	public interface IReleasable
	{
		void Release();
	}

	/// <summary>
	/// A pool of reusable objects: Reserve takes one, making more when it is empty, and Release gives
	/// it back.
	/// </summary>
	public class StackPool<T>
	{
		private readonly Stack<T> mItems;
		private readonly Func<T> mFactory;
		private readonly int mGrowthAmount;

		public StackPool(Func<T> factory, int initialSize, int growthAmount)
		{
			mFactory = factory;
			mGrowthAmount = Math.Max(1, growthAmount);
			mItems = new Stack<T>(initialSize);
			Grow(initialSize);
		}

		public T Reserve()
		{
			if (mItems.Count == 0)
			{
				Grow(mGrowthAmount);
			}

			return mItems.Pop();
		}

		public void Release(T item)
		{
			mItems.Push(item);
		}

		private void Grow(int count)
		{
			for (int i = 0; i < count; ++i)
			{
				mItems.Push(mFactory());
			}
		}
	}
}
