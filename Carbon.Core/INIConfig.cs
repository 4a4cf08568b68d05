using System;
using System.Collections.Generic;
using System.IO;

namespace Carbon.Core
{
	/// <summary>
	/// The keys and values of one section of an .ini file.
	/// </summary>
	public class KeyValuePairs : Dictionary<string, string>
	{
	}

	/// <summary>
	/// Reads a .ini file of [Section] headers and key=value lines; lines starting with ';' or '#'
	/// are comments. A missing file or section reads as an empty KeyValuePairs.
	/// </summary>
	public class INIConfig
	{
		private readonly Dictionary<string, KeyValuePairs> mSections = new Dictionary<string, KeyValuePairs>();

		public KeyValuePairs this[string section] => mSections.TryGetValue(section, out KeyValuePairs pairs) ? pairs : new KeyValuePairs();

		/// <summary>
		/// Backslashes in the path are directory separators.
		/// </summary>
		public static INIConfig Instance(string path)
		{
			var ini = new INIConfig();
			path = path.Replace('\\', Path.DirectorySeparatorChar);
			if (!File.Exists(path))
			{
				return ini;
			}

			KeyValuePairs section = null;
			foreach (string rawLine in File.ReadAllLines(path))
			{
				string line = rawLine.Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					string name = line.Substring(1, line.Length - 2).Trim();
					if (!ini.mSections.TryGetValue(name, out section))
					{
						ini.mSections[name] = section = new KeyValuePairs();
					}
					continue;
				}

				int equals = line.IndexOf('=');
				if (section != null && equals > 0 && !line.StartsWith(";") && !line.StartsWith("#"))
				{
					section[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
				}
			}

			return ini;
		}
	}
}
