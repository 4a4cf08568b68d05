/*
 * Builds, but never runs, the MySqlCommand objects for the per-language tables of the
 * `localization` schema; callers execute them through the SqlHelper extensions or ExecuteNonQuery,
 * so the connection passed in must be open by then. A language code becomes a table name, spliced
 * into the SQL text with each backtick doubled, while ids, content and metadata travel as
 * parameters. Every language table shares one layout (id, Content, Category, Speaker, Notes),
 * which GetAddLanguageQuery creates and the other queries read or write.
 */
namespace Carbon.Localization.Sql
{
	#region dependencies ///////////////////////////////////////////////////////

		using MySql.Data.MySqlClient;
		using System;
		using System.Linq;
		using System.Runtime.CompilerServices;

		using Carbon.Localization.Core;

	#endregion

	internal static class Queries
	{
		/// <summary>
		/// The INSERT yields no result set, so ExecuteScalar returns the LAST_INSERT_ID row, and
		/// callers read the new auto-increment id as a ulong through TryGetQueryResult.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static MySqlCommand GetInsertQuery( MySqlConnection connection,  string content, string language, int category = 0, string speaker = null, string notes = null )
		{
			//build the query

			var query =  @"
							INSERT INTO `localization`.`#lang#` (Content, Category, Speaker, Notes) VALUES (@content, @category, @speaker, @notes);
							SELECT LAST_INSERT_ID();
							".Replace( "#lang#", language?.Replace( "`", "``" ) );

			//create the query

			var queryCmd = new MySqlCommand( query, connection );
			queryCmd.Parameters.AddWithValue( "@content", content );
			queryCmd.Parameters.AddWithValue( "@category", category );
			// A null speaker or notes is sent as DBNull so the column stores SQL NULL.
			queryCmd.Parameters.AddWithValue( "@speaker", (object)speaker ?? DBNull.Value );
			queryCmd.Parameters.AddWithValue( "@notes", (object)notes ?? DBNull.Value );

			return queryCmd;
		}

		/// <summary>
		/// Rows come only from the requested language's table. For another language the default
		/// table is left-joined on id, so for "fr" with default "en", defaultLanguage is d.Content
		/// and Content falls back to d.Content where l.Content is NULL. For the default language
		/// itself there is no join and both columns are l.Content.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static MySqlCommand GetTableQuery( MySqlConnection connection,  string language, string defaultLanguage )
		{
			//build the query

			var  defaultContent  =  language == defaultLanguage ? "l.Content" : "d.Content";

			var query =  ( @"
							SELECT l.id as ID, #defaultContent# as defaultLanguage, l.Category, l.Speaker, l.Notes, COALESCE(l.Content,#defaultContent#)  as Content FROM `localization`.`#lang#` l" + (language == defaultLanguage? "": @" Left  join `localization`.`#default#` d on ( d.id  = l.id ) ") + @" order by Category, ID, Speaker " )
							.Replace( "#defaultContent#", defaultContent )
							.Replace( "#lang#", language?.Replace( "`", "``" ) )
							.Replace( "#default#", defaultLanguage?.Replace( "`", "``" ) );

			//create the query

			var queryCmd = new MySqlCommand( query, connection );

			return queryCmd;
		}


		[MethodImpl( MethodImplOptions.NoInlining )]
		public static MySqlCommand GetImportQuery( MySqlConnection connection, string language, System.Collections.Generic.Dictionary<ulong,string> updates )
		{
			// Builds a single multi-row upsert. For example, two updates give "VALUES
			// (@id0,@content0),(@id1,@content1)". Ids already present get their Content
			// overwritten, and the other columns are kept. An empty dictionary would leave "VALUES"
			// with nothing after it, so the callers import nothing then.
			var query =
			(
			 @"

				INSERT INTO `localization`.`#lang#` (id, Content) VALUES @values@ ON DUPLICATE KEY UPDATE Content = VALUES(Content);

			 "
			).Replace( "#lang#", language?.Replace( "`", "``" ) )
			 .Replace( "@values@", string.Join( ",", updates.Select( ( kvp, index ) => $"(@id{index},@content{index})" ) ) );

			//create the query

			var queryCmd = new MySqlCommand( query, connection );

			// Parameter names must match the placeholders built above; both walk the same
			// unmodified dictionary in the same order, so the index n here pairs with
			// (@idn,@contentn) in the text.
			var  parameterIndex  =  0;
			foreach ( var kvp in updates )
			{
				queryCmd.Parameters.AddWithValue( $"@id{parameterIndex}", kvp.Key );
				queryCmd.Parameters.AddWithValue( $"@content{parameterIndex}", kvp.Value );
				parameterIndex++;
			}

			return queryCmd;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		public static MySqlCommand GetExportQuery( MySqlConnection connection, string language )
		{
			// Content is selected twice under two aliases; Export reads only id and
			// translatedLanguage.
			var query =  @"
							SELECT id,Content as defaultLanguage,Content as translatedLanguage FROM `localization`.`#lang#`".Replace( "#lang#", language?.Replace( "`", "``" ) );

			//create the query

			var queryCmd = new MySqlCommand( query, connection );

			return queryCmd;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		public static MySqlCommand GetExportMetadataQuery( MySqlConnection connection )
		{
			// Always reads the master table, whatever language the connection defaults to; the
			// metadata reader picks the ID, Speaker and Notes columns out of the full row.
			var query =  @"
							SELECT * FROM `localization`.`#lang#`".Replace( "#lang#", MasterLocEntryHelper.kMasterLanguageTable );

			//create the query

			var queryCmd = new MySqlCommand( query, connection );

			return queryCmd;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		public static MySqlCommand DirectLookupEntryQuery( MySqlConnection connection, ulong id, string language )
		{
			// No matching row makes ExecuteScalar return null, which TryGetQueryResult reports as
			// false.
			var query =  @"
							SELECT Content FROM `localization`.`#lang#` WHERE id = @id".Replace( "#lang#", language?.Replace( "`", "``" ) );

			//create the query

			var queryCmd = new MySqlCommand( query, connection );
			queryCmd.Parameters.AddWithValue( "@id", id );

			return queryCmd;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		public static MySqlCommand LookupByString( MySqlConnection connection, string language, string text )
		{
			// LIMIT 1 yields a single id even when several rows hold the same text; with no ORDER
			// BY, which one is up to the server.
			var query =  @"
							SELECT id FROM `localization`.`#lang#` WHERE Content = @text LIMIT 1".Replace( "#lang#", language?.Replace( "`", "``" ) );

			//create the query

			var queryCmd = new MySqlCommand( query, connection );
			queryCmd.Parameters.AddWithValue( "@text", text );

			return queryCmd;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		public static MySqlCommand GetLanguageCacheQuery( MySqlConnection connection, string language )
		{
			// Returns every id and Content pair of one table, the shape the keyed readers in
			// SqlHelper expect.
			var query =  @"
							SELECT id, Content FROM `localization`.`#lang#`".Replace( "#lang#", language?.Replace( "`", "``" ) );

			//create the query

			var queryCmd = new MySqlCommand( query, connection );

			return queryCmd;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		public static MySqlCommand GetUpdateQuery( MySqlConnection connection, ulong id, string content, string language )
		{
			// Only Content changes; an id with no row updates nothing and raises no error.
			var query =  @"
							UPDATE `localization`.`#lang#` SET Content = @content WHERE id = @id".Replace( "#lang#", language?.Replace( "`", "``" ) );

			//create the query

			var queryCmd = new MySqlCommand( query, connection );
			queryCmd.Parameters.AddWithValue( "@content", content );
			queryCmd.Parameters.AddWithValue( "@id", id );

			return queryCmd;
		}

		/// <summary>
		/// Deletes from the given language's table, the master table when none is given.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static MySqlCommand GetRemoveQuery( MySqlConnection connection, ulong id, string language = MasterLocEntryHelper.kMasterLanguageTable )
		{
			// With the default language this deletes from the master table only, so rows with the
			// same id in other language tables stay.
			var query =  @"
							DELETE FROM `localization`.`#lang#` WHERE id = @id".Replace( "#lang#", language?.Replace( "`", "``" ) );

			//create the query

			var queryCmd = new MySqlCommand( query, connection );
			queryCmd.Parameters.AddWithValue( "@id", id );

			return queryCmd;
		}

		/// <summary>
		/// IF NOT EXISTS makes a repeated call for an existing language do nothing. The
		/// auto-increment id lets GetInsertQuery add rows without giving an id, while
		/// GetImportQuery supplies ids explicitly.
		/// </summary>
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static MySqlCommand GetAddLanguageQuery( MySqlConnection connection, string languageCode )
		{
			//build the query

			var query =  @"
							CREATE TABLE IF NOT EXISTS `localization`.`#lang#` (
							  `id` BIGINT UNSIGNED NOT NULL AUTO_INCREMENT,
							  `Content` VARCHAR(256) NOT NULL,
							  `Category` INT NULL DEFAULT 0,
							  `Speaker` LONGTEXT NULL,
							  `Notes` LONGTEXT NULL,
							  PRIMARY KEY (`id`),
							  UNIQUE INDEX `id_UNIQUE` (`id` ASC))
							ENGINE = InnoDB
							DEFAULT CHARACTER SET = utf8;
							".Replace( "#lang#", languageCode?.Replace( "`", "``" ) );

			//create the table

			var queryCmd = new MySqlCommand( query, connection );

			return queryCmd;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		public static MySqlCommand GetSupportedLanguages( MySqlConnection connection )
		{
			// Every table in the schema is returned, and callers treat each name as a language
			// code.
			var query =  @"
							SELECT table_name FROM information_schema.tables WHERE table_schema = 'localization'";

			//create the query

			var queryCmd = new MySqlCommand( query, connection );

			return queryCmd;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		public static MySqlCommand GetMetadataQuery( MySqlConnection connection, ulong id, string languageCode )
		{
			// The id column is aliased to ID because GetLocalizationMetadata and SetMasterLocEntry
			// read it by that name.
			var query =  @"
							SELECT id as ID, Content, Category, Speaker, Notes FROM `localization`.`#lang#` WHERE id = @id".Replace( "#lang#", languageCode?.Replace( "`", "``" ) );

			//create the query

			var queryCmd = new MySqlCommand( query, connection );
			queryCmd.Parameters.AddWithValue( "@id", id );

			return queryCmd;
		}

		[MethodImpl( MethodImplOptions.NoInlining )]
		public static MySqlCommand GetUpdateMetadataQuery( MySqlConnection connection, LocalizationMetadata metadata )
		{
			// Writes the master table whatever language the metadata was read from, and leaves
			// Content and Category untouched.
			var query =  @"
							UPDATE `localization`.`#lang#` SET Speaker = @speaker, Notes = @notes WHERE id = @id".Replace( "#lang#", MasterLocEntryHelper.kMasterLanguageTable );

			//create the query

			var queryCmd = new MySqlCommand( query, connection );
			queryCmd.Parameters.AddWithValue( "@speaker", (object)metadata.Speaker ?? DBNull.Value );
			queryCmd.Parameters.AddWithValue( "@notes", (object)metadata.Notes ?? DBNull.Value );
			queryCmd.Parameters.AddWithValue( "@id", metadata.ID );

			return queryCmd;
		}
	}
}
