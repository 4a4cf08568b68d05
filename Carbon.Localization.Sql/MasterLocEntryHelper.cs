#region dependencies ///////////////////////////////////////////////////////

	using System.Runtime.CompilerServices;

	using Carbon.Localization.Core;
	using MySql.Data.MySqlClient;

#endregion

namespace Carbon.Localization.Sql
{
	/// <summary>
	/// A set of method to retrieve localization from SQL master table.
	/// </summary>
	public static class MasterLocEntryHelper
	{
		/// <summary>
		/// The language table that acts as the master table. Removal, metadata updates and
		/// deduplication all go to this table.
		/// </summary>
		public  const string  kMasterLanguageTable   =  "en";

		/// <summary>
		/// Searches for existing entries in the SQL master table, returning the ID if found.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static bool SearchForExisting( MySqlConnection connection, string content, out ulong existingId )
		{
			return Queries.LookupByString( connection, kMasterLanguageTable, content )
						  .TryGetQueryResult( out existingId );
		}

		/// <summary>
		/// Adds an entry to the SQL master table
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static MySqlCommand InsertMasterEntry( MySqlConnection connection, string content )
		{
			return Queries.GetInsertQuery( connection, content, kMasterLanguageTable );
		}

		/// <summary>
		/// Gets information from the SQL master table and populates a metadata structure
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static MySqlCommand SelectMasterEntry( MySqlConnection connection, ulong id )
		{
			return Queries.GetMetadataQuery( connection, id, kMasterLanguageTable );
		}

		/// <summary>
		/// Updates the information in the SQL master table using a localization metadata structure
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static MySqlCommand UpdateMasterEntry( MySqlConnection connection, LynxMasterLocEntry  entry )
		{
			return Queries.GetUpdateQuery( connection, entry.ID, entry.Content, kMasterLanguageTable );
		}

		/// <summary>
		/// Populate a LynxMasterLocEntry structure from database content.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static void SetMasterLocEntry( ref LynxMasterLocEntry entry, MySqlDataReader reader, string contentLanguage )
		{
			// Content, Category, Speaker and Notes are copied only when they are non-NULL, so the
			// constructor's defaults stay in place otherwise.
			var newMasterLoc = new LynxMasterLocEntry( contentLanguage, reader.GetUInt64( "ID" ) );

			if ( !reader.IsDBNull( reader.GetOrdinal( "Content" ) ) )
			{
				newMasterLoc.Content = reader.GetString("Content");
			}

			if ( !reader.IsDBNull( reader.GetOrdinal( "Category" ) ) )
			{
				newMasterLoc.Category = reader.GetInt32( "Category" );
			}

			if ( !reader.IsDBNull( reader.GetOrdinal( "Speaker" ) ) )
			{
				newMasterLoc.Speaker = reader.GetString( "Speaker" );
			}

			if ( !reader.IsDBNull( reader.GetOrdinal( "Notes" ) ) )
			{
				newMasterLoc.Notes = reader.GetString( "Notes" );
			}

			entry = newMasterLoc;
		}
	}
}
