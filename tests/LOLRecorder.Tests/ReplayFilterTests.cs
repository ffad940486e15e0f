/*
 * Tests how ReplayFilter turns search text into a condition and which replay rows it accepts, plus
 * the team lists of a row and the batch notifications of the list type. Rows come from the Replay
 * helper and players from Player; SetText sets the search before Accepts is called on each row,
 * and Accepts also marks the players that matched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using LOLRecord2;
using Utils;
using Xunit;

namespace LOLRecorder.Tests
{
	public class ReplayFilterTests
	{
		// ReplayFileData's constructor opens a file and names the main window, so the rows are made
		// without it and given their replay directly.
		private static ReplayFileData Replay(string name, int map, params ReplayPlayer[] players)
		{
			// GetUninitializedObject runs neither the constructor nor field initializers, so
			// Replay is the only member set and every other member keeps its default value.
			ReplayFileData data = (ReplayFileData)FormatterServices.GetUninitializedObject(typeof(ReplayFileData));
			data.Replay = new ReplayFile { name = name, map = map };
			data.Replay.players.AddRange(players);
			return data;
		}

		private static ReplayPlayer Player(string summoner, string champion, int spell1 = 0, int spell2 = 0)
		{
			return new ReplayPlayer(1, 1, summoner, champion) { spell1 = spell1, spell2 = spell2 };
		}

		[Fact]
		public void TextChoosesTheCondition()
		{
			ReplayFilter filter = new ReplayFilter();
			// Text containing " as " becomes a summoner-and-champion condition; the champion part
			// is expected to match across spaces, as Miss Fortune against MissFortune.
			Assert.IsType<PlayerAsChampSearchCondition>(filter.CreateCondition("Some Guy as Miss Fortune"));
			Assert.IsType<GeneralSearchCondition>(filter.CreateCondition("fortune"));
			// Whitespace-only text gives no condition.
			Assert.Null(filter.CreateCondition("  "));
			// Needs Assets.SummonerSpells filled with the spell names.
			Assert.IsType<SpellSearchCondition>(filter.CreateCondition("ashe FLASH"));
		}

		[Fact]
		public void SearchShowsMatchesAndMarksPlayersUntilTheNextText()
		{
			ReplayPlayer ashe = Player("Bob", "Ashe");
			ReplayFileData withAshe = Replay("first", 1, ashe, Player("Ann", "Annie"));
			ReplayFileData without = Replay("second", 1, Player("Cid", "Garen"));
			ReplayFilter filter = new ReplayFilter();

			// Matching ignores case and accepts part of a name: "ash" finds Ashe.
			filter.SetText("ash");
			Assert.True(filter.Accepts(withAshe));
			Assert.False(filter.Accepts(without));
			Assert.True(ashe.IsSelected);
			Assert.Equal(new[] { ashe }, filter.selectedPlayers);

			// Empty text accepts every row and clears the marks and the selected list left by the
			// previous search.
			filter.SetText("");
			Assert.True(filter.Accepts(without));
			Assert.False(ashe.IsSelected);
			Assert.Empty(filter.selectedPlayers);
		}

		[Fact]
		public void GeneralSearchFallsBackToReplayNameAndMap()
		{
			ReplayFilter filter = new ReplayFilter();
			filter.SetText("ranked");
			Assert.True(filter.Accepts(Replay("Ranked night", 1, Player("Bob", "Ashe"))));
			filter.SetText("crystal");
			// The test expects map 8 to match "crystal" and map 1 not to, so the map takes part in
			// the general search besides the replay name.
			Assert.True(filter.Accepts(Replay("x", 8, Player("Bob", "Ashe"))));
			Assert.False(filter.Accepts(Replay("x", 1, Player("Bob", "Ashe"))));
		}

		[Fact]
		public void SummonerAsChampionNeedsBothOnOnePlayer()
		{
			ReplayPlayer bob = Player("Some Guy", "MissFortune");
			ReplayFilter filter = new ReplayFilter();
			filter.SetText("some guy as Miss Fortune");
			Assert.True(filter.Accepts(Replay("a", 1, bob)));
			Assert.True(bob.IsSelected);
			// Rejected: the summoner and the champion are both present, but on different players.
			Assert.False(filter.Accepts(Replay("b", 1, Player("Some Guy", "Ashe"), Player("Other", "MissFortune"))));
		}

		[Fact]
		public void SortedTeamListsHoldTheirOwnTeam()
		{
			ReplayPlayer blue = new ReplayPlayer(1, 1, "Bob", "Ashe");
			ReplayPlayer purple = new ReplayPlayer(2, 2, "Ann", "Annie");
			ReplayFileData data = Replay("a", 1, blue, purple);
			Assert.Equal(new[] { blue }, data.SortedTeam1Players);
			Assert.Equal(new[] { purple }, data.SortedTeam2Players);
		}

		[Fact]
		public void BatchChangesOfTheListRaiseCount()
		{
			WPFUtils.ObservableCollection<ReplayFileData> files = new WPFUtils.ObservableCollection<ReplayFileData>();
			List<string> changed = new List<string>();
			((INotifyPropertyChanged)files).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
			// AddRange adds several items at once; the test expects it still to report Count as
			// changed.
			files.AddRange(new[] { Replay("a", 1) });
			Assert.Contains("Count", changed);
		}

		[Fact]
		public void SpellNameWithTheRestOfTheText()
		{
			// Needs Assets.SummonerSpells filled with the spell names.
			int flash = (int)Enum.Parse(typeof(Assets.SummonerSpells), "Flash", true);
			ReplayFilter filter = new ReplayFilter();
			filter.SetText("flash ashe");
			// The spell may sit in either slot, here the second.
			Assert.True(filter.Accepts(Replay("a", 1, Player("Bob", "Ashe", 0, flash))));
			// Flash belongs to the Annie player, not to Ashe, so the spell and the rest of the
			// text must match one player.
			Assert.False(filter.Accepts(Replay("b", 1, Player("Bob", "Ashe"), Player("Ann", "Annie", flash, 0))));
		}
	}
}
