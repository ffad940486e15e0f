using System;

namespace Utils
{
	public static class Assets
	{
		public enum SummonerSpells { }
		public static string GetItemAssetPath(int id) { throw new NotImplementedException(); }
	}
}
