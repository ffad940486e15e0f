using System;
using System.IO;

namespace Utils
{
	/// <summary>
	/// Appends to a dated log file in the data folder; safe to call from any thread.
	/// </summary>
	public static class Logger
	{
		private static readonly object fileLock = new object();

		public static string LogFilePath
		{
			get { return Path.Combine(LOLUtils.ReplayDataDirectory, "logs", "log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt"); }
		}

		public static void Log(string message)
		{
			try
			{
				lock (fileLock)
				{
					string path = LogFilePath;
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					File.AppendAllText(path, DateTime.Now.ToString("HH:mm:ss.fff") + " " + message + Environment.NewLine);
				}
			}
			catch (Exception)
			{
				// A log that can't be written is dropped; logging never breaks the caller.
			}
		}

		public static void ExceptionReport(string message, Exception e)
		{
			Log(message + "\n" + e);
		}

		public static void ShowMessageBox(string message, string caption)
		{
			Log(caption + ": " + message);
			LRDialog.Show(message, caption);
		}
	}
}
