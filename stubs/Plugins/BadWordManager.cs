// Replacement for the Crosstales bad-word filter: whole-word, case-insensitive check against the
// list shipped in Resources/BadWords/badwords.txt (one word per line).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Crosstales.BadWord
{
	public class BadWordManager
	{
		static HashSet<string> words;

		static HashSet<string> Words => words ??= Load();

		static HashSet<string> Load()
		{
			var path = Path.Combine(AppContext.BaseDirectory, "Resources", "BadWords", "badwords.txt");
			var lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
			return new HashSet<string>(lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")), StringComparer.OrdinalIgnoreCase);
		}

		public static bool Contains(string text)
		{
			if (string.IsNullOrEmpty(text))
				return false;
			return Regex.Split(text, @"[^\p{L}\p{N}]+").Any(Words.Contains);
		}
	}
}
