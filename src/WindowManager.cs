using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Threading;
using Utils;

namespace LOLRecord2
{
	/// <summary>
	/// Messages to the user from anywhere in the program: the status line, the version check and
	/// the invalid replay folder.
	/// </summary>
	public static class WindowManager
	{
		/// <summary>
		/// The running version.
		/// </summary>
		public const string CurrentVersion = "2012.11.30";

		/// <summary>
		/// Shows a newer version in the status line, with a link to it. Without option
		/// notifyAllUpdates only important updates are shown. A failure is only logged.
		/// </summary>
		public static void VersionCheck()
		{
			try
			{
				string version, url;
				if (GetNewVersion(out version, out url))
				{
					MainWindow window = MainWindow.Instance;
					if (window != null)
						window.SetStatus(String.Format(Localization.GetLocString("NewVersion_Msg", "Version {0} is available"), version), url);
				}
			}
			catch (Exception e)
			{
				Logger.ExceptionReport("Version check failed", e);
			}
		}

		/// <summary>
		/// Asks the site for the newest version; true when it is to be shown.
		/// </summary>
		internal static bool GetNewVersion(out string version, out string url)
		{
			Dictionary<string, string> answer;
			using (var client = new WebClient())
				answer = Json.ReadJSONDict(client.DownloadString(LOLUtils.BaseURL + "/api/version"));
			version = answer["version"];
			url = answer.ContainsKey("url") ? answer["url"] : LOLUtils.BaseURL;
			bool important = answer.ContainsKey("important") && Convert.ToBoolean(answer["important"]);
			if (!important && !Convert.ToBoolean(LOLUtils.GetOption("notifyAllUpdates", false)))
				return false;
			return new Version(version) > new Version(CurrentVersion);
		}

		/// <summary>
		/// Tells the user the replay folder can't be used; from any thread.
		/// </summary>
		public static void ShowInvalidReplayDirMessage()
		{
			string folder = LOLUtils.GetReplayDir();
			Logger.Log("Invalid replay directory: " + folder);
			MainWindow window = MainWindow.Instance;
			if (window == null)
				return;
			Action show = delegate()
			{
				LRDialog.Show(window,
					String.Format(Localization.GetLocString("InvalidReplayDir_Msg", "The replay folder can't be used:\n{0}\n\nPlease choose another one in the settings."), folder),
					Localization.GetLocString("Invalid Directory"));
			};
			if (window.Dispatcher.CheckAccess())
				show();
			else
				window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, show);
		}

		/// <summary>
		/// The main window's status line; nothing when there is no main window.
		/// </summary>
		public static void SetStatus(string message)
		{
			MainWindow window = MainWindow.Instance;
			if (window != null)
				window.SetStatus(message);
		}
	}
}
