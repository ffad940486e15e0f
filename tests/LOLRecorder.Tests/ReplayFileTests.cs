/*
 * Tests reading, saving, moving and converting replay files, plus the replay index, screenshot
 * lookup, asset paths and poll file updates. xUnit builds a new instance for each test, so the
 * field initializers capture the previous folder options and backup settings, the constructor
 * points both folder options at a fresh temp tree, and Dispose puts the saved values back and
 * deletes the tree. WriteOldReplay writes files in the older layout, and EndsWithGameData confirms
 * that rewriting a header left the game data behind it unchanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Utils;
using Xunit;

namespace LOLRecorder.Tests
{
	/// <summary>
	/// Replay files, their conversion, the replay index, screenshots, poll files and asset paths.
	/// Each test gets its own replay and data folders through the options.
	/// </summary>
	public class ReplayFileTests : IDisposable
	{
		/// <summary>
		/// 300 bytes from 0..299 cast to byte, so the values run 0..255 and then wrap to 0..43.
		/// </summary>
		private static readonly byte[] GameData = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();

		private readonly string root = Path.Combine(Path.GetTempPath(), "lrf_tests_" + Guid.NewGuid().ToString("N"));
		private readonly string replayDir;
		private readonly string dataDir;
		/// <summary>
		/// Field initializers run before the constructor body, so these read the options before the
		/// constructor overwrites them.
		/// </summary>
		private readonly object oldReplayDir = LOLUtils.GetOption("replayDirectory", null);
		private readonly object oldDataDir = LOLUtils.GetOption("dataDirectory", null);
		private readonly bool oldSaveBackups = ReplayConverter.SaveBackups;
		/// <summary>
		/// Copied into a list because conversions with backups on add to ReplayConverter.Backups;
		/// Dispose rebuilds the bag from this copy.
		/// </summary>
		private readonly List<string> oldBackups = new List<string>(ReplayConverter.Backups);

		public ReplayFileTests()
		{
			replayDir = Path.Combine(root, "replays");
			dataDir = Path.Combine(root, "data");
			Directory.CreateDirectory(replayDir);
			LOLUtils.SetOption("replayDirectory", replayDir);
			LOLUtils.SetOption("dataDirectory", dataDir);
		}

		public void Dispose()
		{
			LOLUtils.SetOption("replayDirectory", oldReplayDir);
			LOLUtils.SetOption("dataDirectory", oldDataDir);
			ReplayConverter.SaveBackups = oldSaveBackups;
			ReplayConverter.Backups = new ConcurrentBag<string>(oldBackups);
			Directory.Delete(root, true);
		}

		/// <summary>
		/// A file in the older layout: header length, JSON header, game data.
		/// </summary>
		private string WriteOldReplay(string fileName, string json)
		{
			string path = Path.Combine(replayDir, fileName);
			byte[] header = Encoding.UTF8.GetBytes(json);
			// Layout: the header length as 4 bytes from BitConverter in platform byte order, the
			// UTF-8 JSON, then GameData; for "{}" that is 4 + 2 + 300 = 306 bytes.
			File.WriteAllBytes(path, BitConverter.GetBytes(header.Length).Concat(header).Concat(GameData).ToArray());
			return path;
		}

		private static bool EndsWithGameData(string path)
		{
			byte[] file = File.ReadAllBytes(path);
			// Compares only the last 300 bytes, so the header before them may change size.
			return file.Skip(file.Length - GameData.Length).SequenceEqual(GameData);
		}

		[Fact]
		public void SaveAndMoveKeepDetailsAndGameData()
		{
			string path = WriteOldReplay("game.lrf", "{\"name\":\"game\"}");
			ReplayFile replay = ReplayConverter.ConvertReplay(path, false);
			replay.name = "Renamed game";
			replay.summonerName = "Me";
			replay.queueType = "RANKED_SOLO_5x5";
			replay.clientHash = null;
			replay.Timestamp = new DateTime(2012, 5, 1, 20, 30, 0, DateTimeKind.Utc);
			replay.Length = TimeSpan.FromSeconds(1925);
			// Larger than int.MaxValue (2147483647), so the round trip checks that the match ID
			// keeps its full long value.
			replay.matchID = 123456789012;
			replay.winningTeam = 2;
			replay.map = 8;
			replay.replayID = 77;
			replay.spectatorMode = true;
			replay.gameMode = ReplayFile.GameMode.Dominion;
			var player = new ReplayPlayer(2, 5, "Me", "MissFortune") { kills = 3, won = true, spell1 = 4, spell2 = 14 };
			player.ItemIds.AddRange(new[] { 1001, 3006 });
			replay.players.Add(player);
			replay.players.Add(new ReplayPlayer(1, 6, "Other", "Annie"));
			replay.Save();

			ReplayFile read = ReplayFile.Open(path, false);
			Assert.Equal("Renamed game", read.name);
			Assert.Equal("Me", read.summonerName);
			Assert.Equal("Ranked Solo 5x5", read.QueueString);
			Assert.Null(read.clientHash);
			Assert.Equal(replay.Timestamp, read.Timestamp);
			Assert.Equal(DateTimeKind.Utc, read.Timestamp.Kind);
			Assert.Equal(replay.Length, read.Length);
			Assert.Equal(123456789012, read.matchID);
			Assert.Equal(2, read.winningTeam);
			Assert.Equal(8, read.map);
			Assert.True(read.IsUploaded());
			Assert.True(read.spectatorMode);
			Assert.Equal(ReplayFile.GameMode.Dominion, read.gameMode);
			Assert.Equal(new[] { "Me", "Other" }, read.players.Select(p => p.summoner));
			ReplayPlayer first = read.players[0];
			// 5L is needed: the arrays are compared element by element as boxed values, and a
			// boxed int 5 does not equal a boxed long 5.
			Assert.Equal(new object[] { 2, 5L, "MissFortune", 3, true, 4, 14 },
				new object[] { first.team, first.accountID, first.champion, first.kills, first.won, first.spell1, first.spell2 });
			Assert.Equal(new[] { 1001, 3006 }, first.Items.Select(i => i.ID));
			Assert.True(EndsWithGameData(path));

			string newPath = Path.Combine(replayDir, "Renamed game.lrf");
			// Move is expected to update path, remove the old file and keep both the header and
			// the game data.
			read.Move(newPath);
			Assert.Equal(newPath, read.path);
			Assert.False(File.Exists(path));
			Assert.Equal("Renamed game", ReplayFile.Open(newPath, false).name);
			Assert.True(EndsWithGameData(newPath));
		}

		[Fact]
		public void OlderLayoutIsConvertedWithBackupWhileBackupsAreOn()
		{
			string path = WriteOldReplay("old.lrf", "{\"name\":\"Old game\",\"matchID\":\"42\",\"map\":\"3\",\"Length\":\"00:32:05\"}");
			byte[] original = File.ReadAllBytes(path);
			// The second Open argument selects between returning null and throwing
			// InvalidDataException for a file in the older layout.
			Assert.Null(ReplayFile.Open(path, false));
			Assert.Throws<InvalidDataException>(() => ReplayFile.Open(path, true));

			ReplayConverter.SaveBackups = true;
			ReplayFile converted = ReplayConverter.ConvertReplay(path, true);
			string backup = Path.Combine(replayDir, "backup", "old.lrf");
			Assert.Equal(original, File.ReadAllBytes(backup));
			Assert.Contains(backup, ReplayConverter.Backups);
			ReplayFile read = ReplayFile.Open(path, false);
			// The old header holds strings that are expected to become typed values, e.g.
			// "00:32:05" is 32 × 60 + 5 = 1925 seconds.
			Assert.Equal(new object[] { "Old game", 42L, 3, TimeSpan.FromSeconds(1925), path },
				new object[] { read.name, read.matchID, read.map, read.Length, converted.path });
			Assert.True(EndsWithGameData(path));

			ReplayConverter.SaveBackups = false;
			string other = WriteOldReplay("other.lrf", "{}");
			// With no name in the header, the file name without its extension is expected as the
			// name.
			Assert.Equal("other", ReplayConverter.ConvertReplay(other, true).name);
			Assert.False(File.Exists(Path.Combine(replayDir, "backup", "other.lrf")));
		}

		[Fact]
		public void ConvertGivesNullForAFileThatIsNoReplay()
		{
			string path = Path.Combine(replayDir, "notes.lrf");
			File.WriteAllText(path, "just some text, not a replay");
			Assert.Null(ReplayConverter.ConvertReplay(path, true));
			Assert.Equal("just some text, not a replay", File.ReadAllText(path));
		}

		[Fact]
		public void IndexKeepsItsPathsAcrossOpenAndSave()
		{
			ReplayFileIndex index = ReplayFileIndex.Open();
			Assert.Empty(index.ReplaysNames);
			index.ReplaysNames.Add(Path.Combine(replayDir, "a.lrf"));
			index.ReplaysNames.Add(Path.Combine(replayDir, "b c.lrf"));
			index.Save();
			// Sequence equality, so the order and the path containing a space must both survive
			// the save.
			Assert.Equal(index.ReplaysNames, ReplayFileIndex.Open().ReplaysNames);
		}

		[Fact]
		public void ScreenshotsAreTheMatchFolderImagesOnEachRead()
		{
			var replay = new ReplayFile { matchID = 42 };
			Assert.Null(replay.screenshots);
			string dir = Path.Combine(dataDir, "screenshots", "42");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "b.jpg"), "");
			File.WriteAllText(Path.Combine(dir, "notes.txt"), "");
			// Only image files count; the .txt file is left out.
			Assert.Equal(new[] { Path.Combine(dir, "b.jpg") }, replay.screenshots);
			File.WriteAllText(Path.Combine(dir, "a.png"), "");
			// The property reads the folder again on each access, so the image added later
			// appears, and the results come back sorted by name, putting a.png first.
			Assert.Equal(new[] { Path.Combine(dir, "a.png"), Path.Combine(dir, "b.jpg") }, replay.screenshots);
		}

		[Fact]
		public void AssetPathIsTheCacheCopyElseTheShippedPlaceholder()
		{
			// Without a cached copy the result is a file URI to the shipped placeholder; LocalPath
			// turns it back into a path to check that it exists.
			string placeholder = new Uri(Assets.GetItemAssetPath(1001)).LocalPath;
			Assert.True(File.Exists(placeholder));

			string cached = Path.Combine(LOLUtils.GetAssetCacheDir(), "items", "1001.png");
			Directory.CreateDirectory(Path.GetDirectoryName(cached));
			File.WriteAllText(cached, "");
			// Once a file exists in the cache's items folder, even an empty one, its URI is
			// returned instead.
			Assert.Equal(new Uri(cached).AbsoluteUri, Assets.GetItemAssetPath(1001));
		}

		[Fact]
		public void PollFilesOfTheRenamedReplayGetItsNewPath()
		{
			string path = Path.Combine(replayDir, "game.lrf");
			string pollDir = Path.Combine(dataDir, "poll");
			Directory.CreateDirectory(pollDir);
			File.WriteAllText(Path.Combine(pollDir, "1"), path);
			File.WriteAllText(Path.Combine(pollDir, "2"), Path.Combine(replayDir, "other.lrf"));

			// Only the poll file whose content equals the replay's path is rewritten, to the same
			// folder with the new name plus .lrf; the other keeps its path.
			PacketLogger.UpdatePollFiles(new ReplayFile { path = path, name = "New name" });
			Assert.Equal(Path.Combine(replayDir, "New name.lrf"), File.ReadAllText(Path.Combine(pollDir, "1")));
			Assert.Equal(Path.Combine(replayDir, "other.lrf"), File.ReadAllText(Path.Combine(pollDir, "2")));
		}
	}
}
