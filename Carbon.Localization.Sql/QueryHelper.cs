#region dependencies ///////////////////////////////////////////////////////

	using System;

	using System.Collections.Generic;
	using System.Linq;
	using MySql.Data.MySqlClient;
    using System.Data;
    using Carbon.Localization.Core;
	using System.Runtime.CompilerServices;

#endregion

namespace Carbon.Localization.Sql
{
	/// <summary>
	/// Extension methods over LionConnection that reach the MySqlConnection through the internal
	/// SqlConnection property.
	/// </summary>
	public static class  QueryHelper
	{
		/// <summary>
		/// Tries to find a localization in an SQL language table.  This only checks the given SQL table; so not master.
		/// This method assumes you know the exact (ID, language) to request.
		/// Most are throwaway single-function extension methods.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static bool TryFindEntry( this LionConnection connection, string language, ulong id, out string result )
		{
			return Queries.DirectLookupEntryQuery( connection.SqlConnection, id, language )
						  .TryGetQueryResult( out result );
		}


		/// <summary>
		/// Add a language to the database.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static void AddLanguage( this LionConnection connection, string languageCode )
		{
			Queries.GetAddLanguageQuery( connection.SqlConnection, languageCode )
				   .ExecuteNonQuery();
		}

		/// <summary>
		/// Get a list of supported SQL tables in this database.  Since each table is a language. this is used to find the available languages.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static string[] GetSupportedLanguages( this LionConnection connection )
		{
            // A schema with no tables is treated as an error and is not returned as an empty
            // array.
            if ( !Queries.GetSupportedLanguages( connection.SqlConnection ).TryGetQueryArrayResult<string>( out string[] result ) )
                throw new NotSupportedException( $"Failed to get supported languages! ");

			return  result;
		}

		/// <summary>
		/// add an id (text, language, speaker) element to the <paramref name="connection"/>'s default language database.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static ulong InsertEntry( this LionConnection connection, string language, string content )
		{
			// Returns 0 when the new id cannot be read.
			return Queries.GetInsertQuery( connection.SqlConnection, content, language )
						  .TryGetQueryResult<ulong>( out ulong id )? id : 0;
		}


		/// <summary>
		/// Modify an existing id (text, language, speaker) element int he <paramref name="connection"/>'s SQL database.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static void UpdateEntry( this LionConnection connection, string language, ulong id, string content )
		{
			Queries.GetUpdateQuery( connection.SqlConnection, id, content, language ).ExecuteNonQuery();
		}


		[MethodImpl( MethodImplOptions.NoInlining )]
		public static void RemoveEntry( this LionConnection connection, ulong id )
		{
			var  query = Queries.GetRemoveQuery( connection.SqlConnection, id );
			query.ExecuteNonQuery();
		}


		/// <summary>
		/// Gets the actual localization table, with its id, text in the language provided and speaker.
		/// [ Useful for maintenance. ]
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static DataTable  GetLanguageTable( this LionConnection connection, string language )
		{
			var query = Queries.GetTableQuery( connection.SqlConnection, language, connection.DefaultLanguage );

			// Unlike LionConnection.GetLanguageTable, this version throws on zero rows and does
			// not create a missing table.
			if ( !query.TryGetDataTable( out DataTable dataTable ) )
				throw new Exception( $"Failed to get entries! " );

			return  dataTable;
		}


		/// <summary>
		/// Tries to find an id of a provided text, searching through language/text pairs
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static ulong GetLocalizationIdByContent( this LionConnection connection, string language, string content )
		{
			// Returns 0 when nothing matches. This result cannot be told apart from an id of 0.
			var success = Queries.LookupByString( connection.SqlConnection, language, content )
								 .TryGetQueryResult<ulong>( out ulong id );

			return  success? id : 0;

		}

		/// <summary>
		/// Tries to fill localization metadata with information from all SQL tables given an id.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static bool TryFillMetadata( this LionConnection connection, ulong id, out LocalizationMetadata metadata )
		{
			// Every table is queried in the order information_schema returns them. Each field takes
			// the first non-null value that any table holds for the id.
			var  languages  = connection.SupportedLanguages;
			LocalizationMetadata? result  =  null;
			foreach ( var lang in languages )
			{
				var query = Queries.GetMetadataQuery( connection.SqlConnection, id, lang );
				var success = query.TryGetQueryResult( out LocalizationMetadata languageMetadata );

				if ( success )
				{
					result = new LocalizationMetadata { ID = id, Speaker = result?.Speaker ?? languageMetadata.Speaker, Notes = result?.Notes ?? languageMetadata.Notes };
				}
			}

			metadata = default( LocalizationMetadata );
			if ( result.HasValue )
			{
				metadata = result.Value;
				return true;
			}
			return  false;
		}


		/// <summary>
		/// Adds or updates a localization's speaker and notes fields given its language and id. [ Maintenance-only. ]
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static void RecordMetadata( this LionConnection connection, LocalizationMetadata metadata )
		{
			Queries.GetUpdateMetadataQuery( connection.SqlConnection, metadata ).ExecuteNonQuery();
		}


		// SqlConnection : Master Loc Extension methods ////////////////////////////////////////////
		#region SqlConnection static-- MasterLocEntry helper class

			/// <summary>
			/// Tries to find the id of an existing entry in the master table, returning a new id if not found.
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public static bool TryInsertMasterLocEntry( this LionConnection connection, string content, out ulong id )
			{
				var connectionSql = connection.SqlConnection;
				// Existing text is reused, so the same content always maps to one master id.
				if ( MasterLocEntryHelper.SearchForExisting( connectionSql, content, out id ) )
				{
					return true;
				}

				return MasterLocEntryHelper.InsertMasterEntry( connectionSql, content ).TryGetQueryResult<ulong>( out id );
			}


			/// <summary>
			/// Tries to find an id in the master table and populates the metadata structure given
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public static bool TrySelectMasterLocEntry( this LionConnection connection, ulong id, out LynxMasterLocEntry entry )
			{
				entry = default( LynxMasterLocEntry );
				using ( var reader = MasterLocEntryHelper.SelectMasterEntry( connection.SqlConnection, id ).ExecuteReader() )
				{
					if ( !reader.Read() )
						return false;

					MasterLocEntryHelper.SetMasterLocEntry( ref entry, reader, MasterLocEntryHelper.kMasterLanguageTable );
				}
				return true;
			}

			/// <summary>
			/// Given an id, will update the entry with the metadata in the master table. [ Maintenance-only. ]
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public static void RecordMasterLocEntry( this LionConnection connection, LynxMasterLocEntry entry )
			{
				MasterLocEntryHelper.UpdateMasterEntry( connection.SqlConnection, entry ).ExecuteNonQuery();
			}

		#endregion //SqlConnection static-- MasterLocEntry helper class

		/// <summary>
		/// Imports localization updates into a language table.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static void Import( this LionConnection connection, string language, Dictionary<ulong,string> updates )
		{
			if ( updates.Count == 0 )  return;

			Queries.GetImportQuery( connection.SqlConnection, language, updates ).ExecuteNonQuery();
		}

		/// <summary>
		/// Exports the entries of the given language, keyed by id.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static void Export( this LionConnection connection, string language, out Dictionary<ulong, string> entries )
		{
			var query = Queries.GetExportQuery( connection.SqlConnection, language );
			var  success = query.TryGetIDResult( "id", "translatedLanguage", out entries );
			// Both a failed read and an empty result come back as a new empty dictionary, never
			// null.
			if ( success && entries?.Count > 0 )
				return;

			entries = new Dictionary<ulong, string>();
		}

		/// <summary>
		/// Exports metadata from the SQL database.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static void ExportMetadata( this LionConnection connection, out Dictionary<ulong,LocalizationMetadata> metadata )
		{
			var  query = Queries.GetExportMetadataQuery( connection.SqlConnection );

			var success = query.TryGetQueryResult( out metadata );
			metadata  =  success && metadata?.Count > 0  ?  metadata  :  new Dictionary<ulong, LocalizationMetadata>();
		}
	}
}
