using System;
using System.Runtime.InteropServices;

namespace Carbon.Core.Assets.Json
{
	/// <summary>
	/// Reads the 16 bytes of a Guid as four ints, for hashing.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public readonly struct GuidStructToIntHashChunkConverter
	{
		[FieldOffset(0)] private readonly Guid mGuid;
		[FieldOffset(0)] public readonly int Int0;
		[FieldOffset(4)] public readonly int Int1;
		[FieldOffset(8)] public readonly int Int2;
		[FieldOffset(12)] public readonly int Int3;

		public GuidStructToIntHashChunkConverter(Guid guid)
		{
			Int0 = Int1 = Int2 = Int3 = 0;
			mGuid = guid;
		}
	}
}
