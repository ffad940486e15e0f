using System;

namespace Utils
{
	public static class PacketLogger
	{
		public static void UpdatePollFiles(ReplayFile replay) { throw new NotImplementedException(); }
	}
}
