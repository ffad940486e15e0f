using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace Utils
{
	/// <summary>
	/// Turns replays in the older .lrf layout into the current one.
	/// </summary>
	public static class ReplayConverter
	{
		/// <summary>
		/// Whether conversions keep a copy of the original in &lt;replay folder&gt;\backup.
		/// </summary>
		public static bool SaveBackups = true;

		/// <summary>
		/// The backup copies made so far; enumerating it walks a snapshot, so conversions may add
		/// meanwhile.
		/// </summary>
		public static ConcurrentBag<string> Backups = new ConcurrentBag<string>();

		/// <summary>
		/// Rewrites an older-layout replay in the current layout, first copying it to the backup
		/// folder when backup and SaveBackups are both set. A file that is no replay gives null.
		/// </summary>
		public static ReplayFile ConvertReplay(string path, bool backup)
		{
			try
			{
				byte[] file = File.ReadAllBytes(path);
				int dataStart;
				ReplayFile replay = ReadOldDetails(file, out dataStart);
				if (replay == null)
					return null;
				if (replay.name == null)
					replay.name = Path.GetFileNameWithoutExtension(path);
				replay.path = path;

				if (backup && SaveBackups)
				{
					string backupDir = Path.Combine(LOLUtils.GetReplayDir(), "backup");
					Directory.CreateDirectory(backupDir);
					string backupPath = Path.Combine(backupDir, Path.GetFileName(path));
					File.Copy(path, backupPath, true);
					Backups.Add(backupPath);
				}

				replay.Write(file, dataStart);
				return replay;
			}
			catch (Exception e)
			{
				Logger.Log("Error converting replay: " + path + "\n" + e.ToString());
				return null;
			}
		}

		/*
		 * The .lrf layouts. Numbers are little-endian.
		 *
		 * Current layout (ReplayFile.Open/Save):
		 *   4 bytes  "LRF2"
		 *   int32    length of the details that follow
		 *   details  as written by BinaryWriter; a string is a bool (false = null) and, when true,
		 *            the length-prefixed UTF-8 text:
		 *            strings name, summonerName, queueType, region, clientVersion, clientHash,
		 *            replayVersion, encryptionKey; int64 Timestamp (DateTime.ToBinary), Length
		 *            (ticks), accountID, matchID; int32 winningTeam, map, replayID; bool
		 *            spectatorMode; int32 gameMode; int32 player count, then for each player:
		 *            int32 team; int64 accountID; strings summoner, champion; int32 elo,
		 *            eloChange, kills, deaths, assists; bool won; int32 totalPlayerScore; bool
		 *            LimitedData; int32 spell1, spell2; int32 item count, then the int32 item IDs
		 *   the recorded game data, to the end of the file
		 *
		 * Older layout (read here):
		 *   int32    length N of the header
		 *   N bytes  a UTF-8 JSON object of strings (Json.ReadJSONDict) whose keys are ReplayFile
		 *            member names and whose values are invariant text, e.g. {"name":"Game 1",
		 *            "Timestamp":"2012-05-01 20:30:00","Length":"00:32:05","matchID":"1234",
		 *            "map":"1"}; unknown keys are skipped and it holds no player list
		 *   the recorded game data, to the end of the file
		 */
		private static ReplayFile ReadOldDetails(byte[] file, out int dataStart)
		{
			dataStart = 0;
			if (file.Length < 4)
				return null;
			int length = BitConverter.ToInt32(file, 0);
			if (length <= 0 || length > file.Length - 4)
				return null;

			Dictionary<string, string> details;
			try
			{
				details = Json.ReadJSONDict(Encoding.UTF8.GetString(file, 4, length));
			}
			catch (Exception)
			{
				return null;
			}

			var replay = new ReplayFile();
			foreach (KeyValuePair<string, string> pair in details)
			{
				var property = typeof(ReplayFile).GetProperty(pair.Key);
				if (property != null && property.CanWrite && TypeDescriptor.GetConverter(property.PropertyType).CanConvertFrom(typeof(string)))
					property.SetValue(replay, WinUtils.ObjectFromString(pair.Value, property.PropertyType));
			}
			dataStart = 4 + length;
			return replay;
		}
	}
}
