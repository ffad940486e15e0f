using System;
using System.Collections.Generic;

namespace Utils
{
	public static class ReplayConverter
	{
		public static bool SaveBackups = true;
		public static List<string> Backups = new List<string>();
		public static ReplayFile ConvertReplay(string path, bool backup) { throw new NotImplementedException(); }
	}
}
