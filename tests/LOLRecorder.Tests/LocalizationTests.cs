/*
 * Checks localized text lookup, switching languages and the language list. Each test body runs
 * through InLanguage, which saves the current language and the stored language option, applies the
 * language under test and restores both in a finally block, so a failing assertion does not leave
 * the shared static settings changed for later tests.
 */
using System;
using Utils;
using Xunit;

namespace LOLRecorder.Tests
{
	public class LocalizationTests
	{
		/// <summary>
		/// Runs the test in the given language and restores the language and the stored option.
		/// </summary>
		private static void InLanguage(string language, Action test)
		{
			object stored = LOLUtils.GetOption("language", null);
			string previous = Localization.CurrentLanguage;
			try {
				Localization.SetLanguage(language);
				test();
			} finally {
				// The language is restored before the option because SetLanguage also writes the
				// language option, as the switching test asserts; setting the option last puts
				// back the value that was stored before, including null.
				Localization.SetLanguage(previous);
				LOLUtils.SetOption("language", stored);
			}
		}

		[Fact]
		public void EnglishGivesTheDefaultOrTheKey()
		{
			InLanguage("English", delegate {
				// The second argument is the English text, which English returns as is, while a
				// call without one returns the key itself.
				Assert.Equal("Max", Localization.GetLocString("ScreenshotSizeMax", "Max"));
				Assert.Equal("My Replays", Localization.GetLocString("My Replays"));
			});
		}

		[Fact]
		public void GermanTextsWithFallbacks()
		{
			InLanguage("German", delegate {
				Assert.Equal("Meine Replays", Localization.GetLocString("My Replays"));
				Assert.Equal("Angemeldet als ", Localization.GetLocString("Logged in as "));
				// Escapes become line breaks in texts and keys; placeholders stay.
				Assert.Equal("Nur Lade-\nbildschirm", Localization.GetLocString("ScreenshotFreq_Loading", "Loading Screen\nOnly"));
				Assert.Equal("~ alle 8 Min.", string.Format(Localization.GetLocString("ScreenshotFreq", "~ Every {0} min"), 8));
				Assert.StartsWith("Namensschema", Localization.GetLocString("Naming scheme to be used when saving replay files.\nClick for further information and a list\nof all available variables."));
				// A key German lacks gives the English default, else the key.
				Assert.Equal("Untranslated text", Localization.GetLocString("NoSuchKey", "Untranslated text"));
				Assert.Equal("No such key", Localization.GetLocString("No such key"));
			});
		}

		[Fact]
		public void SwitchingStoresTheLanguageAndSwitchesBack()
		{
			int changes = 0;
			Action counter = delegate { changes++; };
			Localization.LanguageChanged += counter;
			try {
				InLanguage("English", delegate {
					Localization.SetLanguage("German");
					Assert.Equal("German", Localization.CurrentLanguage);
					Assert.Equal("German", LOLUtils.GetOption("language", null));
					Assert.Equal("Abbrechen", Localization.GetLocString("Cancel"));

					Localization.SetLanguage("English");
					Assert.Equal("English", Localization.CurrentLanguage);
					Assert.Equal("English", LOLUtils.GetOption("language", null));
					Assert.Equal("Cancel", Localization.GetLocString("Cancel"));
				});
				// One event per SetLanguage call: the switch to English and the restore inside
				// InLanguage, plus the two calls here, so 4 is expected whatever language was
				// active before.
				Assert.Equal(4, changes);
			} finally {
				Localization.LanguageChanged -= counter;
			}
		}

		[Fact]
		public void LanguagesAreEnglishAndTheShippedFiles()
		{
			var languages = Localization.Languages;
			Assert.Equal("English", languages[0]);
			Assert.Contains("German", languages);
		}
	}
}
