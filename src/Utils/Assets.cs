using System;
using System.IO;

namespace Utils
{
	/// <summary>
	/// Game art from the asset cache, and the game's summoner spells.
	/// </summary>
	public static class Assets
	{
		/// <summary>
		/// The summoner spells by the IDs that ReplayPlayer.spell1 and spell2 hold.
		/// </summary>
		public enum SummonerSpells
		{
			Cleanse = 1,
			Clairvoyance = 2,
			Exhaust = 3,
			Flash = 4,
			Fortify = 5,
			Ghost = 6,
			Heal = 7,
			Revive = 10,
			Smite = 11,
			Teleport = 12,
			Clarity = 13,
			Ignite = 14,
			Garrison = 17,
			Barrier = 21
		}

		/// <summary>
		/// The shipped blank image shown while the cache has no copy.
		/// </summary>
		private const string PlaceholderFile = "blank.png";

		public static string GetItemAssetPath(int id)
		{
			return GetAssetPath("items", id.ToString());
		}

		/// <summary>
		/// The absolute URI of &lt;asset cache&gt;\folder\name.png when it exists, else of the placeholder.
		/// </summary>
		internal static string GetAssetPath(string folder, string name)
		{
			string path = Path.Combine(LOLUtils.GetAssetCacheDir(), folder, name + ".png");
			if (!File.Exists(path))
				path = Path.Combine(LOLUtils.ProgramDataDirectory, PlaceholderFile);
			return new Uri(path).AbsoluteUri;
		}
	}
}
