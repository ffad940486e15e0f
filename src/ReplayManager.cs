using System;

namespace LOLRecord2
{
	public static class ReplayManager
	{
		public static void PlayReplay(ReplayFileData data) { throw new NotImplementedException(); }
	}
}
