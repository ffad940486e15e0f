// A stand-in for the game client: the program starts it from the game's folder with a replay
// path. It records what it was asked to play and exits.
using System;
using System.IO;

namespace GameClient
{
	public static class Program
	{
		/// <summary>
		/// Appends its arguments, one a line, to the log named by GAMECLIENT_LOG, or to
		/// played.txt beside this program.
		/// </summary>
		public static int Main(string[] args)
		{
			string log = Environment.GetEnvironmentVariable("GAMECLIENT_LOG");
			if (string.IsNullOrEmpty(log))
				log = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "played.txt");
			File.AppendAllLines(log, args);
			return args.Length > 0 ? 0 : 1;
		}
	}
}
