using System;
using System.Collections.Generic;

namespace Utils
{
	public class Localization
	{
		public static event Action LanguageChanged;
		public static string CurrentLanguage { get { throw new NotImplementedException(); } }
		public static List<string> Languages { get { throw new NotImplementedException(); } }
		public static void SetLanguage(string language) { throw new NotImplementedException(); }
		public static string GetLocString(string key) { throw new NotImplementedException(); }
		public static string GetLocString(string key, string english) { throw new NotImplementedException(); }
	}
}
