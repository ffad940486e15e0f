using System;
using Utils;

namespace LOLRecord2
{
	public static class LOLTooltip
	{
		public static void GetDescriptionFile(string type) { throw new NotImplementedException(); }
		public static object GenerateSummonerSpellTooltip(int spellID) { throw new NotImplementedException(); }
		public static object GenerateItemTooltip(int itemID, string iconPath) { throw new NotImplementedException(); }
		public static object GeneratePlayerTooltip(ReplayPlayer player) { throw new NotImplementedException(); }
		public static object GenerateChampionTooltip(ReplayPlayer player) { throw new NotImplementedException(); }
	}
}
