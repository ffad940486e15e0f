using System;

namespace LOLRecord2
{
	public static class WindowManager
	{
		public static void VersionCheck() { throw new NotImplementedException(); }
		public static void ShowInvalidReplayDirMessage() { throw new NotImplementedException(); }
		public static void SetStatus(string message) { throw new NotImplementedException(); }
	}
}
