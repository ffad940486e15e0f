using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Utils
{
	/// <summary>
	/// The replay paths already known in a replay folder, one a line in the folder's index file.
	/// </summary>
	public class ReplayFileIndex
	{
		private const string FileName = "replayindex.txt";

		private string file;

		public List<string> ReplaysNames { get; set; } = new List<string>();

		/// <summary>
		/// The index of the replay folder in use; empty when it has none yet or it can't be read.
		/// </summary>
		public static ReplayFileIndex Open()
		{
			var index = new ReplayFileIndex();
			try
			{
				index.file = Path.Combine(LOLUtils.GetReplayDir(), FileName);
				if (File.Exists(index.file))
					index.ReplaysNames.AddRange(File.ReadAllLines(index.file).Where(line => line != ""));
			}
			catch (Exception e)
			{
				Logger.Log("Unable to read replay index " + index.file + ": " + e.Message);
			}
			return index;
		}

		/// <summary>
		/// Writes the paths back to the folder the index was opened for.
		/// </summary>
		public void Save()
		{
			File.WriteAllLines(file, ReplaysNames.ToArray());
		}
	}
}
