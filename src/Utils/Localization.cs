using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Utils
{
	/// <summary>
	/// The program's texts in the chosen language (option "language"). English is built in; other
	/// languages are the files in Data/Languages next to the program, named after the language.
	/// </summary>
	public class Localization
	{
		private const string English = "English";

		private static readonly object loadLock = new object();
		private static string currentLanguage;
		private static Dictionary<string, string> texts = new Dictionary<string, string>();

		/// <summary>
		/// Raised after SetLanguage, so texts already shown can be replaced.
		/// </summary>
		public static event Action LanguageChanged;

		public static string CurrentLanguage
		{
			get
			{
				Load();
				return currentLanguage;
			}
		}

		/// <summary>
		/// English first, then the shipped language files in name order.
		/// </summary>
		public static List<string> Languages
		{
			get
			{
				var languages = new List<string>();
				if (Directory.Exists(LanguageDirectory)) {
					foreach (string file in Directory.GetFiles(LanguageDirectory, "*.txt"))
						languages.Add(Path.GetFileNameWithoutExtension(file));
					languages.Sort(StringComparer.OrdinalIgnoreCase);
				}
				languages.Insert(0, English);
				return languages;
			}
		}

		/// <summary>
		/// Switches to the language, stores it as the option and raises LanguageChanged.
		/// </summary>
		public static void SetLanguage(string language)
		{
			lock (loadLock) {
				texts = ReadLanguage(language);
				currentLanguage = language;
			}
			LOLUtils.SetOption("language", language);
			Action handler = LanguageChanged;
			if (handler != null)
				handler();
		}

		public static string GetLocString(string key)
		{
			return GetLocString(key, null);
		}

		/// <summary>
		/// The key's text in the current language; otherwise the English text, or the key itself
		/// when none is given.
		/// </summary>
		public static string GetLocString(string key, string english)
		{
			return Lookup(key) ?? english ?? key;
		}

		/// <summary>
		/// The current language's own text for the key, null when it has none (always in English).
		/// </summary>
		protected static string Lookup(string key)
		{
			if (key == null)
				return null;
			Load();
			string text;
			return texts.TryGetValue(key, out text) ? text : null;
		}

		private static string LanguageDirectory
		{
			get { return Path.Combine(LOLUtils.ProgramDataDirectory, "Languages"); }
		}

		private static void Load()
		{
			if (currentLanguage != null)
				return;
			lock (loadLock) {
				if (currentLanguage != null)
					return;
				string language = LOLUtils.GetOption("language", English).ToString();
				texts = ReadLanguage(language);
				currentLanguage = language;
			}
		}

		/// <summary>
		/// Each line of a language file (UTF-8) is the English text or key, a tab, and the
		/// translation; lines without a tab are skipped, and \n in either part is a line break.
		/// English, or a language with no file, gives an empty table.
		/// </summary>
		private static Dictionary<string, string> ReadLanguage(string language)
		{
			var table = new Dictionary<string, string>();
			string path = Path.Combine(LanguageDirectory, language + ".txt");
			if (language == English || !File.Exists(path))
				return table;
			try {
				foreach (string line in File.ReadAllLines(path, Encoding.UTF8)) {
					int tab = line.IndexOf('\t');
					if (tab <= 0)
						continue;
					string key = line.Substring(0, tab).Replace("\\n", "\n");
					table[key] = line.Substring(tab + 1).Replace("\\n", "\n");
				}
			} catch (Exception e) {
				Logger.ExceptionReport("Error reading language file " + path, e);
			}
			return table;
		}
	}
}
