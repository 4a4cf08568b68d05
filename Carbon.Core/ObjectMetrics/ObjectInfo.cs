using System.IO;

namespace Carbon.Core.ObjectMetrics
{
	/// <summary>
	/// An asset of a build, known by its path.
	/// </summary>
	public class ObjectInfo
	{
		private string mPath;

		/// <summary>
		/// Setting the path reads the size of the file there once, into ContentSize.
		/// </summary>
		public string Path
		{
			get => mPath;
			set
			{
				mPath = value;
				ContentSize = File.Exists(value) ? new FileInfo(value).Length : 0;
			}
		}

		public string Name;
		public string Extension;
		public bool IsKeeper;
		public long ObjectSize;

		/// <summary>
		/// Size in bytes of the file at Path, 0 where there is none.
		/// </summary>
		public long ContentSize { get; private set; }
	}
}
