#region dependencies /////////////////////////////////////////////////////////

	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.Linq;
	using System.Security;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	using MySql.Data.MySqlClient;

	using Carbon.Localization.Core;

#endregion

namespace Carbon.Localization.Sql
{
	/// <summary>
	/// A single connection to localization.
	/// </summary>
	public class LionConnection : ILocalizationModifier
	{
		/// <summary>
		/// The password is formatted into the string in plain text. Values holding ';' or '=' would
		/// break the key/value format.
		/// </summary>
		private const string kConnectionStringFormat = "server={0};port={1};database={2};uid={3};pwd={4};";
		private const string kDefaultPort = "3306";

		//-------.------------.-----------.-----------.-----------.-----------.--------//

		#region events

			public event Action< ConnectionState > ConnectionStateChanged;
			public event Action< string > DiagnosticMessageSent;

			public event Action< string > DefaultLanguageChanged;
			public event Action< string > HistoryLogged;
			public event Action< string, string[] > SupportedLanguagesChanged;
			public event Action AllowModificationsChanged;
		#endregion

		//-------.------------.-----------.-----------.-----------.-----------.--------//

		#region properties

			public bool  AllowModifications  {  [MethodImpl( MethodImplOptions.NoInlining )]  get;  }
			/// <summary>
			/// The default language is the one UpdateEntry(id, entry), TryFindEntry(id, ...) and
			/// TryGetMetadata use. It is also the fallback column in GetLanguageTable.
			/// </summary>
			public string  DefaultLanguage  {  [MethodImpl( MethodImplOptions.NoInlining )]  get {  return  mDefaultLanguage;  }  [MethodImpl( MethodImplOptions.NoInlining )]  set {  mDefaultLanguage  =  value;  DefaultLanguageChanged?.Invoke( value );  }  }
			/// <summary>
			/// Each read runs a query against information_schema, and it throws when no tables are
			/// found.
			/// </summary>
			public string[] SupportedLanguages  {  [MethodImpl( MethodImplOptions.NoInlining )]  get {  return  this.GetSupportedLanguages();  }  }

			/// <summary>
			/// For use by the static helper classes only.
			/// </summary>
			internal MySqlConnection  SqlConnection  {  [MethodImpl( MethodImplOptions.NoInlining )]  get {  return  mConnection;  }  }

			public ConnectionState  State  {  [MethodImpl( MethodImplOptions.NoInlining )]  get {  return  mConnection.State;  }  }

		#endregion

		//-------.------------.-----------.-----------.-----------.-----------.--------//

		#region fields

			string  mDefaultLanguage;
			string  mLastUser;

			MySqlConnection  mConnection;

			ConnectionState  mLastConnectionState;

			string  mServer;
			string  mPort;
			string  mDatabase;
			string  mUser;
			SecureString mPassword;
		#endregion

		//-------.------------.-----------.-----------.-----------.-----------.--------//

		#region constructor

			[MethodImpl( MethodImplOptions.NoInlining )]
			public LionConnection( string server, string port, string database, string user, SecureString password )
			{
				mServer    =  server;
				mPort      =  port;
				mDatabase  =  database;
				mUser      =  user;
				mPassword  =  password;
			}

		#endregion
		
		//-------.------------.-----------.-----------.-----------.-----------.--------//

		#region base messages

			/// <summary>
			/// Opens the database connection.
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public void  Initialize()
			{
				Connect();
			}


			/// <summary>
			/// Closes the database connection.
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public void Shutdown()
			{
				Disconnect();

			}


		#endregion
		
		//-------.------------.-----------.-----------.-----------.-----------.--------//

		#region PRIVATE initialization

			[MethodImpl( MethodImplOptions.NoInlining )]
			private void  Connect()
			{
				// Reconnecting disposes of the old connection first, so handlers are never
				// attached twice to one live connection.
				if ( mConnection != null )
					Disconnect();

				// The SecureString is copied into unmanaged memory only long enough to make a
				// managed string, and that buffer is zeroed in the finally block. The managed copy
				// still ends up in the connection string.
				string  password  =  string.Empty;
				if ( mPassword != null )
				{
					var  pointer  =  Marshal.SecureStringToGlobalAllocUnicode( mPassword );
					try      {  password  =  Marshal.PtrToStringUni( pointer );  }
					finally  {  Marshal.ZeroFreeGlobalAllocUnicode( pointer );  }
				}

				mConnection  =  new MySqlConnection( string.Format( kConnectionStringFormat, mServer, mPort ?? kDefaultPort, mDatabase, mUser, password ) );

				Debug.Assert( mConnection != null );


				// Handlers are attached before Open so the transition to Open is reported as well.
				mConnection.StateChange += OnBroadcastConnectionStatus;
				mConnection.InfoMessage += OnMySqlInfoMessage;

				mConnection.Open();
			}

			[MethodImpl( MethodImplOptions.NoInlining )]
			public void Disconnect()
			{
				// Throws if no connection exists, so it should be called only after Connect.
				mConnection.Close();
				mConnection  =  null;

			}

		#endregion
		
		//-------.------------.-----------.-----------.-----------.-----------.--------//

		#region PRIVATE report message

			[MethodImpl( MethodImplOptions.NoInlining )]
			private void  Report( string s )
			{
				DiagnosticMessageSent?.Invoke( s );
			}
		#endregion
		
		//-------.------------.-----------.-----------.-----------.-----------.--------//

		#region PRIVATE events

			[MethodImpl( MethodImplOptions.NoInlining )]
			private void  OnBroadcastConnectionStatus( object  sender,  StateChangeEventArgs  e )
			{  Report( $"Changing state From: {e.OriginalState} To: { e.CurrentState } ");  ConnectionStateChanged?.Invoke( e.CurrentState );  }

			[MethodImpl( MethodImplOptions.NoInlining )]
			private void OnMySqlInfoMessage( object sender, MySqlInfoMessageEventArgs args )
			{
				// Only the first error in the batch is looked at.
				if ( args.errors[ 0 ].Level == "Information" )
					Report( args.errors[ 0 ].Message );
			}

			[MethodImpl( MethodImplOptions.NoInlining )]
			private void LogHistory( string s )
			{
				HistoryLogged?.Invoke( s );

			}
		#endregion
		
		//-------.------------.-----------.-----------.-----------.-----------.--------//

		#region PUBLIC localization

			/// <summary>
			/// Inserts an entry in the master database. ( Maintenance-only operation. )
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public ulong  InsertEntry( string entry )
			{
				// A master insert that fails returns 0, so 0 means "no id".
				if ( TryInsertMasterEntry( entry, out ulong id ) )  return id;

				return  0;
			}

			/// <summary>
			/// Inserts an entry in the specific-language database. ( Maintenance-only operation. )
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public ulong  InsertEntry( string language, string entry )
			{
				var  query = Queries.GetInsertQuery( mConnection, entry, language );

				// When the result cannot be read, id stays 0 and nothing is logged.
				if ( query.TryGetQueryResult<ulong>( out ulong id ) )
					LogHistory( $"Inserted entry ID. {id} [{language}] " );

				return  id;
			}


			/// <summary>
			/// Updates an entry in the master database. ( Maintenance-only operation. )
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public void  UpdateEntry( ulong id, string entry )
			{
				UpdateEntry( mDefaultLanguage, id, entry );
			}

			/// <summary>
			/// Updates an entry in the specific-language database. ( Maintenance-only operation. )
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public void  UpdateEntry( string language, ulong id, string entry )
			{
				var  query = Queries.GetUpdateQuery( mConnection, id, entry, language );

				query.ExecuteNonQuery();

				LogHistory( $"Updated entry ID. {id} [{language}] " );
			}


			/// <summary>
			/// Removes an entry from the master database. ( Maintenance-only operation. )
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public void  RemoveEntry( ulong id )
			{
				var  query = Queries.GetRemoveQuery( mConnection, id );

				query.ExecuteNonQuery();

				LogHistory( $"Removed entry ID. {id} " );
			}

			/// <summary>
			/// Removes an entry from the specific-language database. ( Maintenance-only operation. )
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public void RemoveEntry( string language, ulong id )
			{
				var  query = Queries.GetRemoveQuery( mConnection, id, language );

				query.ExecuteNonQuery();

				LogHistory( $"Removed entry ID. {id} " );
			}


			/// <summary>
			/// Tries to find an entry in the master language
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public bool  TryFindEntry( ulong id, out string entry )
			{
				return TryFindEntry( mDefaultLanguage, id, out entry );
			}

			/// <summary>
			/// Tries to find an entry in a specific language
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public bool TryFindEntry( string language, ulong id, out string entry )
			{
				var  query = Queries.DirectLookupEntryQuery( mConnection, id, language );

				return  query.TryGetQueryResult<string>( out entry );
			}


			/// <summary>
			/// Imports localization updates into a language table.
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public void Import( string language, string sourceFile, System.Collections.Generic.Dictionary<ulong, string> updates )
			{
				// The sourceFile argument is not used. With no updates there is nothing to import.
				if ( updates.Count == 0 )  return;

				var  query = Queries.GetImportQuery( mConnection, language, updates );

				query.ExecuteNonQuery();

				LogHistory( $"Imported entries" );
			}


			/// <summary>
			/// Exports the localization entries of a language.
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public void Export( string language, string destinationFile, out System.Collections.Generic.Dictionary<ulong, string> entries )
			{
				var  query = Queries.GetExportQuery( mConnection, language );

				// The result of the read is ignored, and destinationFile is not used.
				query.TryGetIDResult( "id", "translatedLanguage", out entries );
			}

			/// <summary>
			/// Exports the localization metadata.
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public void ExportMetadata( out System.Collections.Generic.Dictionary<ulong, LocalizationMetadata> metadata )
			{
				var  query = Queries.GetExportMetadataQuery( mConnection );

				query.TryGetQueryResult( out metadata );
			}

			/// <summary>
			/// Add a language to the database.
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public void AddLanguage( string languageCode )
			{
				var query = Queries.GetAddLanguageQuery( mConnection, languageCode );

				query.ExecuteNonQuery();

				SupportedLanguagesChanged?.Invoke( languageCode, SupportedLanguages );
			}


			/// <summary>
			/// Tries to find the metadata for a specific id in the current language/table.
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public bool  TryGetMetadata( ulong id, out LocalizationMetadata metadata )
			{
				LocalizationMetadata? result = null;

				// This is checked only in debug builds. In release builds a missing table makes
				// the query throw.
				Debug.Assert( SupportedLanguages.Contains( mDefaultLanguage ) );

				var  query = Queries.GetMetadataQuery( mConnection, id, mDefaultLanguage );

				if ( query.TryGetQueryResult( out LocalizationMetadata languageMetadata ) )
				{
					result = languageMetadata;
				}

				metadata = default( LocalizationMetadata );
				if ( !result.HasValue )  return  false;

				metadata = result.Value;
				return  true;
			}


			/// <summary>
			/// add an id (text, language, speaker) element to the database.
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public void RecordMetadata( LocalizationMetadata metadata )
			{
				Queries.GetUpdateMetadataQuery( mConnection, metadata ).ExecuteNonQuery();
			}

			/// <summary>
			/// Gets the actual localization table, with its id, text, language and speaker.
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public DataTable  GetLanguageTable( string language )
			{
				Debug.Assert( SupportedLanguages != null );

				// Asking for an unknown language creates its table as a side effect, and the table
				// starts empty.
				if ( !SupportedLanguages.Contains( language ) )
				{
					AddLanguage( language );
				}

				DataTable  table;
				// An empty table also counts as failure, because Fill returns 0 rows. The caller
				// then gets null rather than an empty table.
				if ( !Queries.GetTableQuery( mConnection, language, mDefaultLanguage ).TryGetDataTable( out table ) )
				{
					Report( $"Failed to get entries! ");
					return  null;
				}
				return table;
			}

			/// <summary>
			/// Tries to find an id of a provided text, searching through language/text pairs
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public bool TryInsertMasterEntry( string content, out ulong id )
			{
				return this.TryInsertMasterLocEntry( content, out id );
			}

			/// <summary>
			/// Tries to find an entry using an id
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public bool TrySelectMasterEntry( ulong id, out LynxMasterLocEntry entry )
			{
				return this.TrySelectMasterLocEntry( id, out entry );
			}

			/// <summary>
			/// update an already existing entry
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public void UpdateMasterEntry( LynxMasterLocEntry entry )
			{
				MasterLocEntryHelper.UpdateMasterEntry( SqlConnection, entry ).ExecuteNonQuery();
			}

			/// <summary>
			/// Searches for existing entry's id using its content
			/// </summary>
			[MethodImpl( MethodImplOptions.NoInlining )]
			public bool SearchMasterEntries( string searchContent, out ulong id )
			{
				return MasterLocEntryHelper.SearchForExisting( SqlConnection, searchContent, out id );
			}

		#endregion
	}
}
