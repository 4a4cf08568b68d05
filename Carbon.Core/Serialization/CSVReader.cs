using System;
using System.Collections.Generic;
using System.IO;
using Carbon.Core.IO.CSV;

namespace Carbon.Core.Serialization
{
	/// <summary>
	/// Reads the records of a comma-separated file into instances of T, one per line after the
	/// line that names the columns.
	/// </summary>
	public sealed class CSVReader<T> : IDisposable where T : new()
	{
		private readonly CarbonCSVReader mReader;

		public CSVReader(Stream stream)
		{
			mReader = new CarbonCSVReader(stream);
		}

		public T[] ReadRange()
		{
			var records = new List<T>();
			while (mReader.LoadNextLine((int)CarbonCSVReader.Params.None))
			{
				records.Add(mReader.CurrentLine.FillInstanceFromFields(new T()));
			}

			return records.ToArray();
		}

		public void Dispose()
		{
			mReader.Dispose();
		}
	}
}
