/*
 * Reads a whole text file into one string through File.ReadAllText.
 */
using System.IO;

namespace Carbon.Core
{
	public static class IOUtils
	{
		public static string ReadAllText(string path)
		{
			return File.ReadAllText(path);
		}
	}
}
