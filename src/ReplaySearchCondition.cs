/*
 * Search filters for replays: Check says whether a replay matches and, as a side effect, adds each
 * matching player to the shared filter's selectedPlayers and sets IsSelected. All text comparisons
 * are case-insensitive and use the invariant culture.
 */
using System;

using Utils;

namespace LOLRecord2
{
	internal abstract class ReplaySearchCondition
	{
		public abstract bool Check(ReplayFileData replayData);
	}

	/// <summary>
	/// Needs an exact summoner name and, if champion text is given, a champion display name
	/// starting with it. Empty or null champion text accepts any champion, and the first matching
	/// player ends the search.
	/// </summary>
	internal class PlayerAsChampSearchCondition : ReplaySearchCondition
	{
		protected ReplayFilter filter;
		private string summonerFilter;
		private string championFilter;

		public PlayerAsChampSearchCondition(ReplayFilter filter, string summonerFilter, string championFilter)
		{
			this.filter = filter;
			this.summonerFilter = summonerFilter;
			this.championFilter = championFilter;
		}

		public override bool Check(ReplayFileData replayData)
		{
			foreach (ReplayPlayer player in replayData.Replay.players)
			{
				if (player.summoner.Equals(summonerFilter, StringComparison.InvariantCultureIgnoreCase))
				{
					if (string.IsNullOrEmpty(championFilter) || player.ChampionDisplayName.StartsWith(championFilter, StringComparison.InvariantCultureIgnoreCase))
					{
						filter.selectedPlayers.Add(player);
						player.IsSelected = true;
						return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Matches a player who has the spell in either slot and whose champion or summoner starts with
	/// otherData. Empty otherData matches any holder of the spell.
	/// </summary>
	internal class SpellSearchCondition : ReplaySearchCondition
	{
		protected ReplayFilter filter;
		private Assets.SummonerSpells spellID;
		private string otherData;

		public SpellSearchCondition(ReplayFilter filter, Assets.SummonerSpells spellID, string otherData)
		{
			this.filter = filter;
			this.spellID = spellID;
			this.otherData = otherData;
		}

		public override bool Check(ReplayFileData replayData)
		{
			foreach (ReplayPlayer player in replayData.Replay.players)
			{
				if (player.spell1 == (int)spellID || player.spell2 == (int)spellID)
				{
					if (player.ChampionDisplayName.StartsWith(otherData, StringComparison.InvariantCultureIgnoreCase) ||
						player.summoner.StartsWith(otherData, StringComparison.InvariantCultureIgnoreCase))
					{
						filter.selectedPlayers.Add(player);
						player.IsSelected = true;
						return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Unlike the other conditions, this one marks every matching player, not just the first. The
	/// replay name and map string are checked only when no player matched. An empty filterText is
	/// found at index 0 everywhere, so every replay matches and all its players are selected.
	/// </summary>
	internal class GeneralSearchCondition : ReplaySearchCondition
	{
		protected ReplayFilter filter;
		private string filterText = "";

		public GeneralSearchCondition(ReplayFilter filter, string filterText)
		{
			this.filter = filter;
			this.filterText = filterText;
		}

		public override bool Check(ReplayFileData replayData)
		{
			bool found = false;
			foreach (ReplayPlayer player in replayData.Replay.players)
			{
				if (player.ChampionDisplayName.IndexOf(filterText, 0, StringComparison.InvariantCultureIgnoreCase) > -1 ||
					player.summoner.IndexOf(filterText, 0, StringComparison.InvariantCultureIgnoreCase) > -1)
				{
					filter.selectedPlayers.Add(player);
					player.IsSelected = true;
					found = true;
				}
			}

			if (!found && replayData.Replay.name.IndexOf(filterText, 0, StringComparison.InvariantCultureIgnoreCase) > -1)
				found = true;
			if (!found && replayData.MapString.IndexOf(filterText, 0, StringComparison.InvariantCultureIgnoreCase) > -1)
				found = true;
			return found;
		}
	}
}
