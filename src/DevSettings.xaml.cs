using System;
using System.Windows;
using Utils;

namespace LOLRecord2
{
	/// <summary>
	/// Developer settings: the site address and the audio settings window.
	/// </summary>
	public partial class DevSettings : Window
	{
		public DevSettings()
		{
			InitializeComponent();
			BaseURLText.Text = LOLUtils.GetOption("baseURL", "").ToString();
		}

		private void Save(Object sender, RoutedEventArgs args)
		{
			// Empty text removes the option, so LOLUtils.BaseURL falls back to its default.
			string url = BaseURLText.Text.Trim();
			if (url == "")
				LOLUtils.DeleteOption("baseURL");
			else
				LOLUtils.SetOption("baseURL", url);
			Close();
		}

		private void OpenAudioSettings(Object sender, RoutedEventArgs args)
		{
			new AudioSettings().Show();
		}

		private void CloseWindow(Object sender, RoutedEventArgs args)
		{
			Close();
		}
	}
}
