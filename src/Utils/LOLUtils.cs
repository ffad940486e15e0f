using System;
using System.Diagnostics;
using System.IO;

namespace Utils
{
	/// <summary>
	/// The program's options (current user's registry), folders, replay names, client versions
	/// and the replay site's address.
	/// </summary>
	public static class LOLUtils
	{
		/// <summary>
		/// The registry key that holds the options and the window state.
		/// </summary>
		public const string RegistryKey = "SOFTWARE\\LOLReplay";
		private const string DefaultBaseURL = "http://www.replays.example";
		private const string SiteDomain = "replays.example";

		public static int PathPrompts = 0;

		private static string replaySubDirectory = "";

		#region Options
		/// <summary>
		/// The stored value in its stored type (an int stays an int), or defaultValue when absent.
		/// </summary>
		public static object GetOption(string name, object defaultValue)
		{
			return WinUtils.ReadRegValue(RegistryKey, name, defaultValue);
		}

		/// <summary>
		/// Ints are stored as numbers, everything else as text; null removes the option.
		/// </summary>
		public static void SetOption(string name, object value)
		{
			if (value == null)
				DeleteOption(name);
			else if (value is int)
				WinUtils.WriteRegValue(RegistryKey, name, value);
			else
				WinUtils.WriteRegValue(RegistryKey, name, value.ToString());
		}

		public static void DeleteOption(string name)
		{
			WinUtils.DeleteRegKey(RegistryKey, name);
		}

		public static bool IsDev
		{
			get { return Convert.ToBoolean(GetOption("isDev", false)); }
		}
		#endregion

		#region Site
		/// <summary>
		/// The replay site's root, without a trailing slash; option baseURL points it elsewhere.
		/// </summary>
		public static string BaseURL
		{
			get { return GetOption("baseURL", DefaultBaseURL).ToString().TrimEnd('/'); }
		}

		/// <summary>
		/// True for the site's own hosts, which stay in the embedded browser.
		/// </summary>
		public static bool IsValraTixURL(string host)
		{
			host = host.ToLowerInvariant();
			if (host == SiteDomain || host.EndsWith("." + SiteDomain))
				return true;
			Uri baseUri;
			return Uri.TryCreate(BaseURL, UriKind.Absolute, out baseUri) && baseUri.Host.ToLowerInvariant() == host;
		}
		#endregion

		#region Folders
		/// <summary>
		/// Logs and caches; option dataDirectory, by default in the user's application data.
		/// </summary>
		public static string ReplayDataDirectory
		{
			get
			{
				string fallback = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LOLReplay");
				return GetOption("dataDirectory", fallback).ToString();
			}
			set { SetOption("dataDirectory", value); }
		}

		public static string GetAssetCacheDir()
		{
			string dir = Path.Combine(ReplayDataDirectory, "cache");
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// The folder below the root replay folder that is shown; "" is the root itself.
		/// </summary>
		public static string ReplaySubDirectory
		{
			get { return replaySubDirectory; }
			set { replaySubDirectory = value ?? ""; }
		}

		/// <summary>
		/// Option replayDirectory, by default LOLReplay in the user's documents; created when
		/// missing.
		/// </summary>
		public static string GetRootReplayDir()
		{
			string fallback = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "LOLReplay");
			string dir = GetOption("replayDirectory", fallback).ToString();
			try
			{
				Directory.CreateDirectory(dir);
			}
			catch (Exception e)
			{
				Logger.Log("Unable to create replay directory " + dir + ": " + e.Message);
			}
			return dir;
		}

		public static string GetReplayDir()
		{
			return Path.Combine(GetRootReplayDir(), ReplaySubDirectory);
		}

		/// <summary>
		/// Stores a new root replay folder; true when it differs from the one before.
		/// </summary>
		public static bool SetReplayDir(string path)
		{
			if (string.IsNullOrEmpty(path))
				return false;
			string old = Path.GetFullPath(GetRootReplayDir()).TrimEnd(Path.DirectorySeparatorChar);
			string dir = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
			if (string.Equals(old, dir, StringComparison.OrdinalIgnoreCase))
				return false;
			SetOption("replayDirectory", dir);
			return true;
		}

		/// <summary>
		/// Full paths of the replays (*.lrf) in the folder shown.
		/// </summary>
		public static string[] GetReplayFilenames()
		{
			return Directory.GetFiles(GetReplayDir(), "*.lrf");
		}
		#endregion

		#region Game folder and playback
		public static string GetExeDir() { throw new NotImplementedException(); }
		public static string GetExeDir(bool prompt, bool forcePrompt) { throw new NotImplementedException(); }
		public static void SetEXEPath(string path) { throw new NotImplementedException(); }
		public static Process PlayReplay(string path) { throw new NotImplementedException(); }
		public static void RemoveLogFiles() { throw new NotImplementedException(); }
		#endregion

		#region Replay names
		public static string SetReplayName(ReplayFile replay) { throw new NotImplementedException(); }
		public static string ConvertToValidFilename(string name) { throw new NotImplementedException(); }
		public static string ConvertToValidFilename(string dir, string name) { throw new NotImplementedException(); }
		#endregion

		#region Client versions
		public static string GuessVersion(DateTime date) { throw new NotImplementedException(); }
		public static string GetVersionFromHash(string hash, bool guess) { throw new NotImplementedException(); }
		public static string GetHashFromVersion(string version) { throw new NotImplementedException(); }
		public static int VersionToInt(string version) { throw new NotImplementedException(); }
		#endregion
	}
}
