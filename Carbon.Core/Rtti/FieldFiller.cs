using System;
using System.Globalization;
using System.Reflection;
using Carbon.Core.IO.CSV;

namespace Carbon.Core.Rtti
{
	public static class FieldFiller
	{
		/// <summary>
		/// Sets each field from the cell of the same position, converted to the field's type.
		/// </summary>
		public static T FillInstanceFromFieldArray<T>(this CarbonCSVReader.FieldView view, T instance, FieldInfo[] fields)
		{
			object boxed = instance;
			for (int i = 0; i < fields.Length && i < view.Cells.Length; ++i)
			{
				string cell = view.Cells[i];
				if (view.SkipEmptyFields && cell.Length == 0)
				{
					continue;
				}

				Type type = fields[i].FieldType;
				fields[i].SetValue(boxed, type.IsEnum ? Enum.Parse(type, cell, true) : Convert.ChangeType(cell, type, CultureInfo.InvariantCulture));
			}

			return (T)boxed;
		}
	}
}
