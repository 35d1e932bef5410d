/*
 * Holds the loaded language names and, for each language, a table from sentence key to sentence
 * text, all as static state shared across the program. LoadLanguages fills the tables from a
 * storage node, and Clear empties them.
 */
using SharpDepend.Storage;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ValraVo.Languages
{
	public static class Language
	{
		private static List<string> sLanguages;
		private static ReadOnlyCollection<string> sLanguagesReadOnly;
		
		public static ReadOnlyCollection<string> Languages
		{
			get
			{
				return sLanguagesReadOnly;
			}
		}
		
		public static Dictionary<string, Dictionary<string, string>> BindedLanguageSentences
		{
			get;
			private set;
		}
		
		public static string CurrentLanguage
		{
			get;
			set;
		}
		static Language()
		{
			sLanguages = new List<string>();
			// A read-only view over the list, so Languages reflects later loads and clears without
			// being rebuilt.
			sLanguagesReadOnly = new ReadOnlyCollection<string>(sLanguages);
			BindedLanguageSentences = new Dictionary<string, Dictionary<string, string>>();
		}
		
		public static void LoadLanguages(CustomNode languagesNode)
		{
			if(languagesNode.Name == "Language")
			{
				foreach(CustomNode languageNode in languagesNode.Nodes)
				{
					string languageKey = languageNode.Name;
					
					// Only the first language loaded while none is set becomes current, and Clear
					// does not reset it.
					if(CurrentLanguage == null)
					{
						CurrentLanguage = languageKey;
					}
					
					// Add throws if a language key is loaded twice without a Clear in between.
					BindedLanguageSentences.Add(languageKey, new Dictionary<string, string>());
					sLanguages.Add(languageKey);
					
					foreach(CustomNode pair in languageNode.Nodes)
					{
						BindedLanguageSentences[languageKey].Add(pair.Name, pair.GetPropertyValue("Sentence"));
					}
				}
			}
		}
		
		/// <summary>
		/// Only fills in placeholders: ("{0} of {1}", "2", "5") gives "2 of 5".
		/// </summary>
		public static string Translate(string sentence, params string[] args)
		{
			return string.Format(sentence, args);
		}
		
		public static void Clear()
		{
			sLanguages.Clear();
			BindedLanguageSentences.Clear();
		}
	}
}
