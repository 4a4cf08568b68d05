/*
 * Drives a localization database over a SQL connection whose settings come from environment
 * variables. It sets a default language, adds French, inserts, imports, exports, updates and
 * removes texts, and records metadata, printing each result and the connection's events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using Carbon.Localization.Core;
using Carbon.Localization.Sql;

// The caller's part: connect to the localization server started by
// Carbon.Localization.Sql/db/start-mariadb.sh and maintain the texts of a game.
string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
// Each setting falls back to a local default when its variable is unset; NetworkCredential turns
// the plain password into a SecureString.
var lion = new LionConnection(Setting("CARBON_SQL_SERVER", "localhost"), Setting("CARBON_SQL_PORT", "3306"), "localization",
	Setting("CARBON_SQL_USER", "carbon"), new NetworkCredential("", Setting("CARBON_SQL_PASSWORD", "carbon")).SecurePassword);
// The handlers are attached before Initialize so that events raised during it reach them.
lion.ConnectionStateChanged += state => Console.WriteLine($"  (connection {state})");
lion.HistoryLogged += message => Console.WriteLine($"  (history: {message})");
lion.DefaultLanguageChanged += language => Console.WriteLine($"Default language: {language}");
lion.SupportedLanguagesChanged += (added, all) => Console.WriteLine($"Added {added}; languages: {string.Join(", ", all)}");

lion.Initialize();
lion.DefaultLanguage = "en";
lion.AddLanguage("fr");

ulong welcome = lion.InsertEntry("Welcome, traveller!");
// The same text goes in twice, and printing both IDs shows whether the second insert reuses the
// first entry.
ulong again = lion.InsertEntry("Welcome, traveller!");
ulong gate = lion.InsertEntry("Open the gate");
Console.WriteLine($"Master entries: welcome={welcome} (again: {again}), gate={gate}");

ulong note = lion.InsertEntry("fr", "Note du traducteur");
lion.Import("fr", "fr.csv", new Dictionary<ulong, string> { [welcome] = "Bienvenue, voyageur !", [gate] = "Ouvrez la porte" });
lion.TryFindEntry("fr", welcome, out string bienvenue);
Console.WriteLine($"fr #{welcome}: {bienvenue}; inserted fr #{note}");

lion.RecordMetadata(new LocalizationMetadata { ID = welcome, Speaker = "Gatekeeper", Notes = "Friendly" });
lion.TryGetMetadata(welcome, out LocalizationMetadata metadata);
Console.WriteLine($"Metadata #{metadata.ID}: speaker {metadata.Speaker}, notes {metadata.Notes}");

Console.WriteLine("Language table fr (defaultLanguage | Content):");
// Columns are read by name, and DataRow throws if the fr table has no such column.
foreach (DataRow row in lion.GetLanguageTable("fr").Rows)
{
	Console.WriteLine($"  {row["ID"],3}  {row["defaultLanguage"],-22} | {row["Content"]}");
}

lion.Export("fr", "fr.csv", out Dictionary<ulong, string> export);
Console.WriteLine("Export fr:");
foreach (var (id, text) in export)
{
	Console.WriteLine($"  {id}: {text}");
}

// The entry is selected, its Content is changed and it is written back with UpdateMasterEntry;
// TryFindEntry without a language then reads the master text.
lion.TrySelectMasterEntry(gate, out LynxMasterLocEntry entry);
entry.Content = "Open the castle gate";
lion.UpdateMasterEntry(entry);
lion.TryFindEntry(gate, out string updated);
Console.WriteLine($"Master #{entry.ID} was selected and is now: {updated}");
Console.WriteLine($"Id of \"Ouvrez la porte\" in fr: {lion.GetLocalizationIdByContent("fr", "Ouvrez la porte")}");

lion.RemoveEntry(gate);
Console.WriteLine($"After removal, master #{gate} found: {lion.TryFindEntry(gate, out _)}");
lion.Shutdown();
