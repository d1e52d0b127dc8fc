// Replacement for I2 Localization: English terms read from Resources/Localization/terms.json
// (a flat JSON object term -> text). Other languages can be selected but fall back to the English
// texts. A term not in the file translates to the term itself; a null or empty term gives null.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		static Dictionary<string, string> terms;

		public static string CurrentLanguage { get; set; } = "English";

		public static string GetTermTranslation(string term)
		{
			if (string.IsNullOrEmpty(term))
				return null;
			return Terms.TryGetValue(term, out var text) ? text : term;
		}

		static Dictionary<string, string> Terms => terms ??= Load();

		static Dictionary<string, string> Load()
		{
			var path = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization", "terms.json");
			if (!File.Exists(path))
				return new Dictionary<string, string>();
			return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
		}
	}

	public static class ScriptLocalization
	{
		public static string Get(string term) => LocalizationManager.GetTermTranslation(term);
	}

	/// <summary>Component holding the assets (e.g. fonts) a translation may name.</summary>
	public class Localize : MonoBehaviour
	{
		public UnityEngine.Object[] TranslatedObjects;

		public T FindTranslatedObject<T>(string name) where T : UnityEngine.Object
		{
			if (string.IsNullOrEmpty(name) || TranslatedObjects == null)
				return null;
			foreach (var obj in TranslatedObjects)
				if (obj != null && obj.name == name && obj is T found)
					return found;
			return null;
		}
	}
}
