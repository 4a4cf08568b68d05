using System.IO;

namespace Carbon.Core.ObjectMetrics
{
	/// <summary>
	/// An asset of a build, known by its path.
	/// </summary>
	public class ObjectInfo
	{
		public string Path;
		public string Name;
		public string Extension;
		public bool IsKeeper;
		public long ObjectSize;

		/// <summary>
		/// Size in bytes of the file at Path, 0 where there is none.
		/// </summary>
		public long ContentSize => File.Exists(Path) ? new FileInfo(Path).Length : 0;
	}
}
