using System.IO;
using System.Linq;
using System.Text;
using Carbon.Core.Collections;

namespace Carbon.Core.ObjectMetrics
{
	/// <summary>
	/// The assets of a build, in total and by kind.
	/// </summary>
	public class AssetReportSummary
	{
		public Collection<ObjectInfo> Total_AllAssets = new Collection<ObjectInfo>();
		public Collection<ObjectInfo> Total_Shaders = new Collection<ObjectInfo>();
		public Collection<ObjectInfo> Total_Textures = new Collection<ObjectInfo>();
		public Collection<ObjectInfo> Total_Prefabs = new Collection<ObjectInfo>();
		public Collection<ObjectInfo> Total_JPEGs = new Collection<ObjectInfo>();
		public Collection<ObjectInfo> Total_Sounds = new Collection<ObjectInfo>();
		public Collection<ObjectInfo> Total_Sce = new Collection<ObjectInfo>();

		/// <summary>
		/// Writes one line per list: its name, its count and the total size of its assets.
		/// </summary>
		public void WriteToFile(StreamWriter file, ref StringBuilder buf)
		{
			foreach (var (name, list) in new[]
			{
				(nameof(Total_AllAssets), Total_AllAssets), (nameof(Total_Shaders), Total_Shaders),
				(nameof(Total_Textures), Total_Textures), (nameof(Total_Prefabs), Total_Prefabs),
				(nameof(Total_JPEGs), Total_JPEGs), (nameof(Total_Sounds), Total_Sounds), (nameof(Total_Sce), Total_Sce),
			})
			{
				buf.AppendLine($"{name}: {list.Count} assets, {list.Sum(info => info.ObjectSize + info.ContentSize)} bytes");
			}

			file.Write(buf.ToString());
		}
	}
}
