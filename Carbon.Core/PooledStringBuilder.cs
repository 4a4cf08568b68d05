/*
 * Lends out reusable text builders so callers avoid new allocations: Reserve takes one from a
 * shared static pool, Append chains writes, and Dispose clears the text and pushes the wrapper
 * back for the next caller.
 */
using System;
using System.Text;
using Carbon.Core.Pooling;

namespace Carbon.Core
{
	/// <summary>
	/// A pooled StringBuilder; disposing it empties it and gives it back to the pool.
	/// </summary>
	public sealed class PooledStringBuilder : IDisposable
	{
		/// <summary>
		/// Starts with four builders; a Reserve on an empty pool makes four more, so the fifth
		/// reservation with none returned grows it to eight made in total.
		/// </summary>
		private static readonly StackPool<PooledStringBuilder> sPool = new StackPool<PooledStringBuilder>(() => new PooledStringBuilder(), 4, 4);

		private readonly StringBuilder mBuilder = new StringBuilder();

		public int Capacity { get => mBuilder.Capacity; set => mBuilder.Capacity = value; }

		public static PooledStringBuilder Reserve()
		{
			return sPool.Reserve();
		}

		public PooledStringBuilder Append(object value)
		{
			mBuilder.Append(value);
			return this;
		}

		public override string ToString()
		{
			return mBuilder.ToString();
		}

		public void Dispose()
		{
			// Clearing before the release means the next Reserve gets an empty builder.
			mBuilder.Clear();
			sPool.Release(this);
		}
	}
}
