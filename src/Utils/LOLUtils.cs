using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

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
		/// <summary>
		/// The game client's program file in the game's folder; PlayReplay starts it.
		/// </summary>
		public const string GameClientExe = "GameClient.exe";
		private const string DefaultReplayNameFormat = "<summoner> - <champion>";

		/// <summary>
		/// How often GetExeDir has asked for the game's folder; it asks while this is below
		/// MaxPathPrompts.
		/// </summary>
		public static int PathPrompts = 0;
		private const int MaxPathPrompts = 1;

		// Characters a Windows file name can't hold.
		private static readonly char[] InvalidFileNameChars = "\\/:*?\"<>|".ToCharArray();
		private static readonly TimeSpan LogFileAge = TimeSpan.FromDays(7);
		private static List<string[]> versions;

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
		/// The Data folder that ships beside the program (versions, languages, placeholder art).
		/// </summary>
		public static string ProgramDataDirectory
		{
			get { return Path.Combine(Path.GetDirectoryName(typeof(LOLUtils).Assembly.Location), "Data"); }
		}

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
		/// <summary>
		/// The game's folder; asks for it when unknown and PathPrompts allows.
		/// </summary>
		public static string GetExeDir()
		{
			return GetExeDir(true, false);
		}

		/// <summary>
		/// The game's folder (option gameDirectory), "" when never set. When prompt is set and
		/// PathPrompts allows, the user is asked to browse for it if it does not hold the game
		/// client, or always with forcePrompt.
		/// </summary>
		public static string GetExeDir(bool prompt, bool forcePrompt)
		{
			string dir = GetOption("gameDirectory", "").ToString();
			bool known = dir != "" && File.Exists(Path.Combine(dir, GameClientExe));
			if (prompt && (forcePrompt || !known) && PathPrompts < MaxPathPrompts)
			{
				PathPrompts++;
				string chosen = BrowseForExeDir(dir);
				if (chosen != null)
				{
					SetEXEPath(chosen);
					dir = GetOption("gameDirectory", "").ToString();
				}
			}
			return dir;
		}

		/// <summary>
		/// The folder dialog runs on an STA thread; null when the user cancels.
		/// </summary>
		private static string BrowseForExeDir(string current)
		{
			string chosen = null;
			ThreadStart browse = delegate()
			{
				using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
				{
					dialog.ShowNewFolderButton = false;
					dialog.SelectedPath = current;
					dialog.Description = Localization.GetLocString("BrowseToLOLDir", "Please browse to your League of Legends Directory.");
					if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						chosen = dialog.SelectedPath;
				}
			};
			if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
				browse();
			else
			{
				var thread = new Thread(browse);
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
				thread.Join();
			}
			return chosen;
		}

		/// <summary>
		/// Stores the game's folder; an empty path forgets it.
		/// </summary>
		public static void SetEXEPath(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
				DeleteOption("gameDirectory");
			else
				SetOption("gameDirectory", path.Trim());
		}

		/// <summary>
		/// Starts the game client in the game's folder with the replay's path;
		/// FileNotFoundException when the folder does not hold it.
		/// </summary>
		public static Process PlayReplay(string path)
		{
			string dir = GetExeDir();
			string exe = Path.Combine(dir, GameClientExe);
			if (!File.Exists(exe))
				throw new FileNotFoundException("The game client was not found", exe);
			var info = new ProcessStartInfo(exe, "\"" + path + "\"");
			info.WorkingDirectory = dir;
			info.UseShellExecute = false;
			Logger.Log("Playing replay " + path);
			return Process.Start(info);
		}

		/// <summary>
		/// Deletes log files older than a week from the data folder's logs; failures are only
		/// logged.
		/// </summary>
		public static void RemoveLogFiles()
		{
			string dir = Path.GetDirectoryName(Logger.LogFilePath);
			if (!Directory.Exists(dir))
				return;
			foreach (string file in Directory.GetFiles(dir, "log_*.txt"))
			{
				try
				{
					if (DateTime.Now - File.GetLastWriteTime(file) > LogFileAge)
						File.Delete(file);
				}
				catch (Exception e)
				{
					Logger.Log("Unable to remove log file " + file + ": " + e.Message);
				}
			}
		}
		#endregion

		#region Replay names
		/// <summary>
		/// Names the replay from option replayNameFormat, whose variables (&lt;summoner&gt;,
		/// &lt;champion&gt;, &lt;kills&gt;, &lt;deaths&gt;, &lt;assists&gt;, &lt;elo&gt;,
		/// &lt;elochange&gt;, &lt;result&gt;, &lt;queue&gt;, &lt;region&gt;, &lt;length&gt;) describe the
		/// recording summoner. Returns the name, or "" (the name unchanged) when the scheme does
		/// not give a valid file name.
		/// </summary>
		public static string SetReplayName(ReplayFile replay)
		{
			string format = GetOption("replayNameFormat", DefaultReplayNameFormat).ToString();
			ReplayPlayer player = replay.players == null ? null
				: replay.players.Find(p => string.Equals(p.summoner, replay.summonerName, StringComparison.OrdinalIgnoreCase));

			var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			values["summoner"] = player != null ? player.summoner : replay.summonerName;
			values["champion"] = player != null ? player.ChampionDisplayName : "";
			values["kills"] = player != null ? player.kills.ToString() : "";
			values["deaths"] = player != null ? player.deaths.ToString() : "";
			values["assists"] = player != null ? player.assists.ToString() : "";
			values["elo"] = player != null ? player.elo.ToString() : "";
			values["elochange"] = player != null ? player.eloChange.ToString("+0;-0;0") : "";
			values["result"] = player != null ? (player.won ? "Win" : "Loss") : "";
			values["queue"] = replay.queueType;
			values["region"] = replay.region;
			values["length"] = string.Format("{0}m{1:00}s", (int)replay.Length.TotalMinutes, replay.Length.Seconds);

			// Unknown variables keep their brackets, which no file name may hold.
			string name = Regex.Replace(format, "<(\\w+)>", m =>
			{
				string value;
				return values.TryGetValue(m.Groups[1].Value, out value) ? ConvertToValidFilename(value ?? "") : m.Value;
			});
			if (name.IndexOfAny(InvalidFileNameChars) >= 0)
				return "";
			name = ConvertToValidFilename(name);
			if (name == "")
				return "";
			replay.name = name;
			return name;
		}

		/// <summary>
		/// The name without the characters a Windows file name can't hold, trimmed of spaces and
		/// trailing dots.
		/// </summary>
		public static string ConvertToValidFilename(string name)
		{
			var valid = new System.Text.StringBuilder();
			foreach (char c in name)
			{
				if (c >= ' ' && Array.IndexOf(InvalidFileNameChars, c) < 0)
					valid.Append(c);
			}
			return valid.ToString().Trim().TrimEnd('.').TrimEnd();
		}

		/// <summary>
		/// The replay file path for name in dir; ArgumentException when no valid character is
		/// left.
		/// </summary>
		public static string ConvertToValidFilename(string dir, string name)
		{
			string valid = ConvertToValidFilename(name ?? "");
			if (valid == "")
				throw new ArgumentException("Invalid filename: " + name);
			return Path.Combine(dir, valid + ".lrf");
		}
		#endregion

		#region Client versions
		/// <summary>
		/// The known client versions (version, hash, release date), oldest first, from
		/// Data/versions.txt beside the program.
		/// </summary>
		private static List<string[]> Versions
		{
			get
			{
				if (versions == null)
				{
					var list = new List<string[]>();
					string file = Path.Combine(ProgramDataDirectory, "versions.txt");
					try
					{
						foreach (string line in File.ReadAllLines(file))
						{
							string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
							if (parts.Length == 3 && !line.StartsWith("#"))
								list.Add(parts);
						}
					}
					catch (Exception e)
					{
						Logger.Log("Unable to read client versions: " + e.Message);
					}
					versions = list;
				}
				return versions;
			}
		}

		/// <summary>
		/// The last version released on or before date, else the oldest; null when none are known.
		/// </summary>
		public static string GuessVersion(DateTime date)
		{
			string guess = null;
			foreach (string[] version in Versions)
			{
				if (guess == null || DateTime.ParseExact(version[2], "yyyy-MM-dd", CultureInfo.InvariantCulture) <= date)
					guess = version[0];
			}
			return guess;
		}

		/// <summary>
		/// The version with this client hash. Otherwise, with guess, the last version whose hash
		/// is lower; else null.
		/// </summary>
		public static string GetVersionFromHash(string hash, bool guess)
		{
			if (string.IsNullOrEmpty(hash))
				return null;
			string found = null;
			foreach (string[] version in Versions)
			{
				if (version[1] == hash)
					return version[0];
				if (guess && VersionToInt(version[1]) < VersionToInt(hash))
					found = version[0];
			}
			return found;
		}

		/// <summary>
		/// The client hash of a known version, null for an unknown one.
		/// </summary>
		public static string GetHashFromVersion(string version)
		{
			if (version != null)
			{
				foreach (string[] known in Versions)
				{
					if (known[0] == version.Trim())
						return known[1];
				}
			}
			return null;
		}

		/// <summary>
		/// One byte per dotted part, so "0.7.7.0" is 0x00070700; a part that is not a number
		/// counts as 0, one above 255 as 255.
		/// </summary>
		public static int VersionToInt(string version)
		{
			int result = 0;
			if (string.IsNullOrEmpty(version))
				return result;
			foreach (string part in version.Split('.'))
			{
				int number;
				int.TryParse(part.Trim(), out number);
				result = (result << 8) | Math.Max(0, Math.Min(number, 255));
			}
			return result;
		}
		#endregion
	}
}
