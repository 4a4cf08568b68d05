using System;
using LitJson;

namespace Carbon.Core
{
	/// <summary>
	/// Reads objects from JSON text, where a Guid is a string.
	/// </summary>
	public static class ObjectSerializerPersister
	{
		static ObjectSerializerPersister()
		{
			JsonMapper.RegisterImporter<string, Guid>(Guid.Parse);
		}

		public static T PersistFromString<T>(string serializedData)
		{
			return JsonMapper.ToObject<T>(serializedData);
		}
	}
}
