/*
 * Shares one zero-length array per element type instead of allocating new empty arrays.
 */
namespace Carbon.Core.Collections
{
	public static class EmptyArray<T>
	{
		public static readonly T[] Empty = new T[0];
	}
}
