/*
 * Tests LionConnection against a live server reached through MySql.Data. Host, port, user and
 * password come from CARBON_SQL_* environment variables, with local defaults when they are unset.
 * The constructor drops the localization database and replays localization.sql from the test
 * output folder over a separate raw connection. It then initializes the shared connection with
 * English as the default language, and Dispose shuts it down. Each test covers one area:
 * connection states, languages, master entries, per-language entries, import and export, metadata,
 * and the merged language table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using Carbon.Localization.Core;
using Carbon.Localization.Sql;
using MySql.Data.MySqlClient;
using Xunit;

namespace Carbon.Tests
{
	/// <summary>
	/// Runs against the MariaDB server that Carbon.Localization.Sql/db/start-mariadb.sh starts;
	/// the schema is loaded anew before each test.
	/// </summary>
	public class LocalizationSqlTests : IDisposable
	{
		private static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
		private static readonly string sServer = Setting("CARBON_SQL_SERVER", "localhost");
		private static readonly string sPort = Setting("CARBON_SQL_PORT", "3306");
		private static readonly string sUser = Setting("CARBON_SQL_USER", "carbon");
		private static readonly string sPassword = Setting("CARBON_SQL_PASSWORD", "carbon");

		/// <summary>
		/// The connection targets the localization database, and the password is wrapped into a
		/// SecureString through NetworkCredential.
		/// </summary>
		private readonly LionConnection mConnection = new LionConnection(sServer, sPort, "localization", sUser, new NetworkCredential("", sPassword).SecurePassword);

		public LocalizationSqlTests()
		{
			// One batch drops the database and then runs the whole schema script. The raw
			// connection names no database because the script recreates it.
			Execute("DROP DATABASE IF EXISTS localization;" + File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "localization.sql")));
			mConnection.Initialize();
			mConnection.DefaultLanguage = "en";
		}

		public void Dispose()
		{
			mConnection.Shutdown();
		}

		private static void Execute(string sql)
		{
			using var connection = new MySqlConnection($"server={sServer};port={sPort};uid={sUser};pwd={sPassword};");
			connection.Open();
			new MySqlCommand(sql, connection).ExecuteNonQuery();
		}

		[Fact]
		public void ConnectingReportsEachState()
		{
			var states = new List<ConnectionState>();
			var messages = new List<string>();
			mConnection.ConnectionStateChanged += states.Add;
			mConnection.DiagnosticMessageSent += messages.Add;

			mConnection.Initialize();
			mConnection.Shutdown();
			mConnection.Initialize();

			// Three calls give six changes: the first Initialize reports Closed, Connecting and
			// Open, Shutdown adds Closed, and the second Initialize reports Connecting and then
			// Open.
			Assert.Equal(new[] { ConnectionState.Closed, ConnectionState.Connecting, ConnectionState.Open, ConnectionState.Closed, ConnectionState.Connecting, ConnectionState.Open }, states);
			// List.Contains compares whole strings, so the trailing space in the diagnostic text
			// has to match.
			Assert.Contains("Changing state From: Closed To: Connecting ", messages);
		}

		[Fact]
		public void LanguagesAreAddedAndSupported()
		{
			string changedTo = null;
			string[] supported = null;
			mConnection.DefaultLanguageChanged += language => changedTo = language;
			mConnection.SupportedLanguagesChanged += (added, all) => supported = all;

			mConnection.DefaultLanguage = "fr";
			mConnection.AddLanguage("de");

			// Setting the default to fr raises DefaultLanguageChanged, while the supported list
			// stays en plus the added de. Sorting removes any dependence on row order.
			Assert.Equal("fr", changedTo);
			Assert.Equal(new[] { "de", "en" }, supported.OrderBy(language => language));
			Assert.Equal(new[] { "de", "en" }, mConnection.SupportedLanguages.OrderBy(language => language));
		}

		[Fact]
		public void MasterEntriesReuseTextAndUpdate()
		{
			ulong id = mConnection.InsertEntry("Hello");
			Assert.NotEqual(0ul, id);
			// Inserting text that a master entry already holds returns that entry's id rather than
			// a new one.
			Assert.Equal(id, mConnection.InsertEntry("Hello"));
			Assert.True(mConnection.SearchMasterEntries("Hello", out ulong found));
			Assert.Equal(id, found);
			Assert.False(mConnection.SearchMasterEntries("Nobody wrote this", out _));

			Assert.True(mConnection.TrySelectMasterEntry(id, out LynxMasterLocEntry entry));
			// A new master entry comes back with category 0, and an id 100 past it has no row.
			Assert.Equal((id, "Hello", 0), (entry.ID, entry.Content, entry.Category));
			Assert.False(mConnection.TrySelectMasterEntry(id + 100, out _));

			entry.Content = "Hello there";
			mConnection.UpdateMasterEntry(entry);
			// The one-argument TryFindEntry reads master text, so it sees the updated content.
			Assert.True(mConnection.TryFindEntry(id, out string text));
			Assert.Equal("Hello there", text);
		}

		[Fact]
		public void EntriesPerLanguageAreFoundUpdatedAndRemoved()
		{
			mConnection.AddLanguage("fr");
			ulong id = mConnection.InsertEntry("fr", "Bonjour");

			Assert.True(mConnection.TryFindEntry("fr", id, out string text));
			Assert.Equal("Bonjour", text);
			mConnection.UpdateEntry("fr", id, "Salut");
			// A lookup by content returns 0 when no entry in that language holds the text, so the
			// old text no longer matches.
			Assert.Equal(id, mConnection.GetLocalizationIdByContent("fr", "Salut"));
			Assert.Equal(0ul, mConnection.GetLocalizationIdByContent("fr", "Bonjour"));
			Assert.False(mConnection.TryFindEntry("fr", id + 1, out _));

			ulong master = mConnection.InsertEntry("Goodbye");
			mConnection.RemoveEntry("fr", id);
			// Removing the French entry leaves the master entry in place. RemoveEntry with an id
			// alone then deletes the master row.
			Assert.Equal((false, true), (mConnection.TryFindEntry("fr", id, out _), mConnection.TryFindEntry(master, out _)));
			mConnection.RemoveEntry(master);
			Assert.False(mConnection.TryFindEntry(master, out _));
		}

		[Fact]
		public void ImportedEntriesAreExported()
		{
			mConnection.AddLanguage("fr");
			mConnection.Import("fr", "fr.csv", new Dictionary<ulong, string> { [1] = "Un", [2] = "Deux" });
			// A second import merges by id: 1 stays 'Un', 2 is overwritten with 'Deux!' and 3 is
			// added.
			mConnection.Import("fr", new Dictionary<ulong, string> { [2] = "Deux!", [3] = "Trois" });

			mConnection.Export("fr", "fr.csv", out Dictionary<ulong, string> entries);
			Assert.Equal(new Dictionary<ulong, string> { [1] = "Un", [2] = "Deux!", [3] = "Trois" }, entries);
			mConnection.AddLanguage("de");
			mConnection.Export("de", out entries);
			// A language with a table but no imports exports an empty dictionary.
			Assert.Empty(entries);
		}

		[Fact]
		public void MetadataIsRecordedAndRead()
		{
			ulong hello = mConnection.InsertEntry("Hello");
			ulong bye = mConnection.InsertEntry("Goodbye");
			mConnection.RecordMetadata(new LocalizationMetadata { ID = hello, Speaker = "Guard", Notes = "Shouted" });

			Assert.True(mConnection.TryGetMetadata(hello, out LocalizationMetadata metadata));
			Assert.Equal((hello, "Guard", "Shouted"), (metadata.ID, metadata.Speaker, metadata.Notes));
			// Goodbye has no recorded metadata, yet TryFillMetadata still succeeds with its id and
			// a null speaker. Both lookups fail for an id that has no entry.
			Assert.True(mConnection.TryFillMetadata(bye, out metadata));
			Assert.Equal((bye, (string)null), (metadata.ID, metadata.Speaker));
			mConnection.AddLanguage("de");
			mConnection.Import("de", new Dictionary<ulong, string> { [hello] = "Hallo" });
			// Importing a German translation keeps the metadata recorded for that id.
			Assert.True(mConnection.TryFillMetadata(hello, out metadata) && metadata.Speaker == "Guard");
			Assert.False(mConnection.TryGetMetadata(bye + 1, out _));
			Assert.False(mConnection.TryFillMetadata(bye + 1, out _));

			mConnection.ExportMetadata(out Dictionary<ulong, LocalizationMetadata> all);
			QueryHelper.ExportMetadata(mConnection, out Dictionary<ulong, LocalizationMetadata> viaHelper);
			// Both master entries are listed in insertion order, including bye, which has no
			// recorded metadata. QueryHelper returns the same data.
			Assert.Equal(new[] { hello, bye }, all.Keys);
			Assert.Equal("Guard", viaHelper[hello].Speaker);
		}

		[Fact]
		public void LanguageTableFallsBackToDefaultText()
		{
			ulong hello = mConnection.InsertEntry("Hello");
			ulong bye = mConnection.InsertEntry("Goodbye");
			Assert.Null(mConnection.GetLanguageTable("fr"));
			Assert.Contains("fr", mConnection.SupportedLanguages);

			// Language tables hold no NULL text; one that allows it shows the default text instead.
			Execute("ALTER TABLE localization.fr MODIFY Content VARCHAR(256) NULL");
			// bye gets NULL content, which the altered column now permits.
			mConnection.Import("fr", "fr.csv", new Dictionary<ulong, string> { [hello] = "Bonjour", [bye] = null });

			DataTable table = mConnection.GetLanguageTable("fr");
			// defaultLanguage holds the English master text for each row, and Content falls back
			// to it where the French text is NULL, so both columns read Goodbye for bye.
			Assert.Equal(new[] { "Hello", "Goodbye" }, table.Rows.Cast<DataRow>().Select(row => (string)row["defaultLanguage"]));
			Assert.Equal(new[] { "Bonjour", "Goodbye" }, table.Rows.Cast<DataRow>().Select(row => (string)row["Content"]));
			// For the default language itself, the table lists both master entries.
			Assert.Equal(2, QueryHelper.GetLanguageTable(mConnection, "en").Rows.Count);
		}
	}
}
