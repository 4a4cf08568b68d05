using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Carbon.Core.Rtti;

namespace Carbon.Core.IO.CSV
{
	/// <summary>
	/// Reads a comma-separated file whose first line names the columns, one record line at a time.
	/// A quoted cell may hold commas, and "" stands for a quote inside it.
	/// </summary>
	public sealed class CarbonCSVReader : IDisposable
	{
		[Flags]
		public enum Params
		{
			None = 0,
			// An empty cell leaves its field unset
			SkipEmptyFields = 1,
		}

		private readonly StreamReader mReader;
		private bool mHeaderRead;

		public CarbonCSVReader(Stream stream)
		{
			mReader = new StreamReader(stream);
		}

		public FieldView CurrentLine { get; private set; }

		/// <summary>
		/// Moves to the next non-blank record line; false at the end of the file.
		/// </summary>
		public bool LoadNextLine(int parameters)
		{
			string line;
			while (true)
			{
				line = mReader.ReadLine();
				if (line == null)
				{
					return false;
				}

				if (string.IsNullOrWhiteSpace(line))
				{
					continue;
				}

				if (!mHeaderRead)
				{
					// The first line names the columns
					mHeaderRead = true;
					continue;
				}

				break;
			}

			CurrentLine = new FieldView(SplitLine(line), ((Params)parameters & Params.SkipEmptyFields) != 0);
			return true;
		}

		private static string[] SplitLine(string line)
		{
			var cells = new List<string>();
			var cell = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < line.Length; ++i)
			{
				char c = line[i];
				if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"')
				{
					cell.Append('"');
					++i;
				}
				else if (c == '"')
				{
					quoted = !quoted;
				}
				else if (c == ',' && !quoted)
				{
					cells.Add(cell.ToString());
					cell.Clear();
				}
				else
				{
					cell.Append(c);
				}
			}

			cells.Add(cell.ToString());
			return cells.ToArray();
		}

		public void Dispose()
		{
			mReader.Dispose();
		}

		/// <summary>
		/// The cells of one record line.
		/// </summary>
		public readonly struct FieldView
		{
			public readonly string[] Cells;
			public readonly bool SkipEmptyFields;

			public FieldView(string[] cells, bool skipEmptyFields)
			{
				Cells = cells;
				SkipEmptyFields = skipEmptyFields;
			}

			/// <summary>
			/// Fills the instance's public fields from the cells, in declaration order.
			/// </summary>
			public T FillInstanceFromFields<T>(T instance)
			{
				return this.FillInstanceFromFieldArray(instance, instance.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance));
			}
		}
	}
}
