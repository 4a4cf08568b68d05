#region dependencies ///////////////////////////////////////////////////////

	using System;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.CompilerServices;

	using MySql.Data.MySqlClient;
	using Carbon.Localization.Core;

#endregion

namespace Carbon.Localization.Sql
{
	internal static class SqlHelper
	{
		/// <summary>
		/// Attempt to get a string array from a single column reader. [ For Maintenance query-commands only. ]
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static bool  TryGetQueryArrayResult<T>( this MySqlCommand cmd, out T[] result )
		{
			// Any result set with no rows gives false and a null array. Each value is cast
			// directly, so the column's runtime type must be T.
			result		= default( T[] );
			var values	= new List<T>();
			using ( MySqlDataReader reader = cmd.ExecuteReader() )
			{
				while ( reader.Read() )
					values.Add( (T)reader.GetValue( 0 ) );
			}
			if ( values.Count == 0 )
				return  false;

			result = values.ToArray();
			return true;
		}

		/// <summary>
		/// Attempt to get an object of a specified type. [ For Maintenance query-commands only. ]
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static bool TryGetQueryResult<T>( this MySqlCommand cmd, out T result )
		{
			// NULL and no-row results give false. Any driver error or bad cast is rethrown as a
			// plain Exception carrying the original text.
			result  =  default( T );
			try
			{
				var res = cmd.ExecuteScalar();
				if ( res == null || DBNull.Value.Equals( res ) )
					return  false;

				result = (T)res;
				return true;
			}
			catch ( Exception e )
			{
				throw new Exception( $"Failed to get query result: {e}" );
			}
		}


		/// <summary>
		/// Attempt to get  a dictionary of unique items  from a keyed column reader.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static bool TryGetKeyedResult<K,V>( this MySqlCommand cmd, string keyColumn, string valueColumn, out Dictionary<K,V> result )
		{
			result = new Dictionary<K,V>();
			try
			{
				using ( MySqlDataReader reader = cmd.ExecuteReader() )
				{
					while ( reader.Read() )
					{
						var k = reader.GetFieldValue<K>( reader.GetOrdinal( keyColumn ) );
						// The first row wins for a duplicate key, and later rows with that key are
						// skipped.
						if ( k is DBNull || result.ContainsKey( k ) )
							continue;  //unique keys only.

						var v = reader.GetFieldValue<V>( reader.GetOrdinal( valueColumn ) );
						result[ k ] = v;
					}
				}
				return true;
			}
			catch ( Exception e )
			{
				throw  new Exception( $"Failed to get Keyed list with {typeof(K)} and {typeof(V)}! {e}" );
			}
		}


		/// <summary>
		/// Returns if a valid ID/Content pairs are found in a query, throws exception if unable to read the result; used for `ExportToCsv` function
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static bool TryGetIDResult<V>( this MySqlCommand cmd, string keyColumn, string valueColumn, out Dictionary<ulong,V> result )
		{
			result = new Dictionary<ulong, V>();
			try
			{
				using ( MySqlDataReader reader = cmd.ExecuteReader() )
				{
					while ( reader.Read() )
					{
						// The key column must be unsigned 64-bit. ulong.MaxValue is skipped as a
						// key.
						ulong k = reader.GetUInt64( keyColumn );
                        if ( k == ulong.MaxValue || result.ContainsKey( k ) )
							continue;  // unique ID only

						var  v = reader.GetFieldValue<V>( reader.GetOrdinal( valueColumn ) );
						result[ k ] = v;
					}
				}
				return  true;
			}
			catch ( Exception e )
			{
				throw new Exception( $"Failed to get ID Result with {typeof(V)}! {e}" );
			}
		}


		/// <summary>
		/// Fills out a datatable from a query command.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static bool TryGetDataTable( this MySqlCommand cmd, out DataTable dataTable )
		{
			var adapter	= new MySqlDataAdapter( cmd );
			dataTable	= new DataTable();
			// Zero rows counts as failure, even though the table's schema is filled.
			if ( adapter.Fill( dataTable ) == 0 )
				return  false;

			return  true;
		}

		/// <summary>
		/// Gets a nullable string from a query result
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static string GetNullableString( this MySqlDataReader reader, string column )
		{
			var ordinal = reader.GetOrdinal( column );
			return reader.IsDBNull( ordinal ) ? null : reader.GetString( ordinal );
		}


		/// <summary>
		/// Populates a localization metadata structure's properties
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static void GetLocalizationMetadata( ref LocalizationMetadata  metadata, MySqlDataReader reader )
		{
			metadata.ID          = reader.GetUInt64( "ID" );
			metadata.Speaker     = reader.GetNullableString( "Speaker" );
			metadata.Notes       = reader.GetNullableString( "Notes" );
		}

		/// <summary>
		/// Attempt to read the first row of a query into localization metadata.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static bool TryGetQueryResult( this MySqlCommand cmd, out LocalizationMetadata result )
		{
			var found = cmd.TryGetQueryResult( out Dictionary<ulong, LocalizationMetadata> rows );
			result = found ? rows.Values.First() : default( LocalizationMetadata );
			return found;
		}

		/// <summary>
		/// Attempt to read every row of a query into localization metadata, keyed by id.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static bool TryGetQueryResult( this MySqlCommand cmd, out Dictionary<ulong, LocalizationMetadata> result )
		{
			result = new Dictionary<ulong, LocalizationMetadata>();
			using ( MySqlDataReader reader = cmd.ExecuteReader() )
			{
				while ( reader.Read() )
				{
					var  metadata  =  new LocalizationMetadata();
					GetLocalizationMetadata( ref metadata, reader );
					result[ metadata.ID ] = metadata;
				}
			}
			return result.Count > 0;
		}
	}
}
