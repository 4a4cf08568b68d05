/*
 * Picks a random word from one of two fixed lists and capitalizes it, joining a two-part
 * hyphenated word into one capitalized run. The Pick overloads differ only in their Random: a
 * fresh unseeded one or one built from a given seed. PickAdjectiveNoun seeds both of its picks
 * from one DateTime, so the same moment always gives the same pair, returned as two words
 * separated by a space. An entry that is listed twice is twice as likely to be chosen.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Build
{
	public static class RandomWord
	{
		public static string[] RandomAdjectives =
		{
			"miserable", "deafening", "inexpensive", "statuesque", "jagged", "mighty", "flashy", "disarming", "smart", "eager", "acoustic", "uppity", "lucky", "sassy", "witty", "battered", "melted", "glistening", "efficient", "tight", "superficial", "grotesque", "ugly", "dangerous", "empty", "brawny", "shivering", "steep", "roasted", "invincible", "plump", "crunchy", "rich", "razzle-dazzle", "fresh", "incredible", "odd", "memorable", "sad", "productive", "rabid", "rapid", "stale", "petite", "sensitive", "narrow", "enthusiastic", "hysterical", "childlike", "expensive", "flaky", "beautiful", "gifted", "tasteless", "hulking", "vengeful", "uptight", "modern", "woebegone", "boundless", "quiet", "quaint", "uninterested", "silent", "ratty", "tame", "phenomenal", "grotesque", "sinful", "awful", "noxious", "wry", "livid", "greasy", "shy", "spiteful", "bright", "vast", "quirky", "super", "wretched", "delicious", "giant", "warm", "fuzzy", "enthusiastic", "delightful", "zealous", "nonchalant", "sore", "enchanting", "open", "massive", "annoying", "toothsome", "majestic", "astonishing", "jolly", "weary", "barbarous", "ill", "aspiring", "scrawny", "lazy", "scattered", "vacuous", "profuse", "smiling", "afraid", "unbecoming",
		};
		public static string[] RandomNouns =
		{
			"makeup", "bead", "teaching", "middle", "squash", "singer", "eyebrow", "paper", "sheep", "obligation", "beauty", "chemistry", "motorcycle", "situation", "desk", "health", "clothes", "megalomaniac", "appointment", "foot", "entertainment", "future", "bartender", "abbey", "world", "physics", "eye", "viewer", "fact", "hospital", "iron", "version", "revelation", "stranger", "periodic-boop", "person", "promotion", "education", "relation", "software", "unit", "chess", "programmer", "gene", "driver", "priority", "length", "success", "mood", "entry", "ability", "goat", "math", "quantity", "game", "reaction", "context", "king", "ambition", "food", "quality", "resolution", "card", "sister", "reflection", "chocolate", "son", "unbecoming", "direction", "bird", "quantity", "ratio", "management", "combination", "steak", "understanding", "thought", "variation", "tongue", "treatment", "philosophy", "priority", "suggestion", "poem", "patience", "meeting", "gold", "chemistry", "cheek", "purpose", "girlfriend", "sample", "customer", "emotion", "tie", "statement", "robot", "relationship", "boy", "database", "role", "clothes", "thought", "possession", "industry",
		};

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string Pick(string[] list)
		{
			return Pick(list, new System.Random());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string Pick(string[] list, int seed)
		{
			return Pick(list, new System.Random(seed));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string PickAdjectiveNoun(DateTime dateTimeSeed)
		{
			// Ticks / 100 is cast to int, which in the default unchecked context keeps only the
			// low 32 bits. Each list gets its own Random built from that same seed, so both first
			// draws are identical and only the list length changes which index each lands on.
			return Pick(RandomAdjectives, (int)(dateTimeSeed.Ticks / 100)) + " " + Pick(RandomNouns, (int)(dateTimeSeed.Ticks / 100));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string Pick(string[] list, System.Random randomizer)
		{
			// Random.Next(n) returns 0 to n-1, so every entry can be drawn. An empty list gives n
			// of zero, and index 0 is then out of range.
			string word = list[randomizer.Next(list.Length)];
			string[] words = word.Split(new char[] { '-' });
			// Exactly one hyphen gives two parts, each capitalized and then joined: razzle-dazzle
			// becomes RazzleDazzle. A word with more hyphens goes to the else branch and keeps
			// them.
			if (words.Length == 2)
			{
				words[0] = words[0].First().ToString().ToUpper() + words[0].Remove(0, 1);
				words[1] = words[1].First().ToString().ToUpper() + words[1].Remove(0, 1);
				word = $"{words[0]}{words[1]}";
			}
			else
			{
				word = word.First().ToString().ToUpper() + word.Remove(0, 1);
			}

			return word;
		}
	}
}
