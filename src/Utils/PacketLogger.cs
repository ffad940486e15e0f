using System;
using System.IO;

namespace Utils
{
	/// <summary>
	/// The poll files the recorder keeps in &lt;data directory&gt;\poll while it still polls for a
	/// game's results: each holds the full path of the replay file those results go into.
	/// </summary>
	public static class PacketLogger
	{
		/// <summary>
		/// Before a rename: poll files that name the replay's file get the path it is about to move
		/// to, the new name in the same folder.
		/// </summary>
		public static void UpdatePollFiles(ReplayFile replay)
		{
			string dir = Path.Combine(LOLUtils.ReplayDataDirectory, "poll");
			if (replay.path == null || !Directory.Exists(dir))
				return;
			foreach (string file in Directory.GetFiles(dir))
			{
				if (File.ReadAllText(file).Trim() == replay.path)
					File.WriteAllText(file, LOLUtils.ConvertToValidFilename(Path.GetDirectoryName(replay.path), replay.name));
			}
		}
	}
}
