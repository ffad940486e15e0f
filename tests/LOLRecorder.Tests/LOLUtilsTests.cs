/*
 * xUnit tests for LOLUtils and Json. Tests that change options wrap their body in WithOptions,
 * which saves the named options and writes them back afterwards so that settings don't leak
 * between tests. File tests each work in a fresh temporary folder and delete it in finally. The
 * replay-playing test depends on the GameClient program built beside the test assembly and on its
 * GAMECLIENT_LOG variable.
 */
using System;
using System.IO;
using Utils;
using Xunit;

namespace LOLRecorder.Tests
{
	public class LOLUtilsTests
	{
		/// <summary>
		/// Runs body and then puts the options back as they were.
		/// </summary>
		private static void WithOptions(Action body, params string[] names)
		{
			// Each current value is read with a null default, so an option that was unset is saved
			// as null and later written back as null.
			var saved = new object[names.Length];
			for (int i = 0; i < names.Length; i++)
				saved[i] = LOLUtils.GetOption(names[i], null);
			try
			{
				body();
			}
			finally
			{
				// Restoring runs even when an assertion inside body throws.
				for (int i = 0; i < names.Length; i++)
					LOLUtils.SetOption(names[i], saved[i]);
			}
		}

		private static string NewTempDir()
		{
			// A GUID in the name keeps repeated or parallel runs from sharing a folder.
			string dir = Path.Combine(Path.GetTempPath(), "lolutils_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		private static ReplayFile PreviewReplay()
		{
			// name starts as "<invalid>" so that tests can see whether SetReplayName overwrote it.
			// 1925 seconds is 32 minutes 5 seconds, which gives the "32m05s" expected below.
			var replay = new ReplayFile { name = "<invalid>", summonerName = "Summoner", queueType = "RANKED_SOLO_5x5", region = "NA", Length = TimeSpan.FromSeconds(1925) };
			replay.players.Add(new ReplayPlayer(2, 2, "Other", "Annie") { kills = 9 });
			// This player's name matches summonerName, so its stats are the ones expected in the
			// name; the other player's different kills show it is not picked.
			replay.players.Add(new ReplayPlayer(1, 1, "Summoner", "MissFortune") { elo = 1200, eloChange = -50, kills = 5, deaths = 4, assists = 3, won = true });
			return replay;
		}

		[Fact]
		public void OptionsKeepTheirTypes()
		{
			WithOptions(() =>
			{
				LOLUtils.SetOption("testInt", 80);
				LOLUtils.SetOption("testBool", (bool?)true);
				LOLUtils.SetOption("testString", "text");
				Assert.Equal(80, (int)LOLUtils.GetOption("testInt", 0));
				// A stored int comes back even when the default is a string, so the stored value's
				// type wins over the default's.
				Assert.Equal(80.0, Convert.ToDouble(LOLUtils.GetOption("testInt", "3")));
				Assert.True(Convert.ToBoolean(LOLUtils.GetOption("testBool", false)));
				Assert.Equal("text", (string)LOLUtils.GetOption("testString", ""));

				LOLUtils.DeleteOption("testInt");
				Assert.Equal("3", LOLUtils.GetOption("testInt", "3"));
			}, "testInt", "testBool", "testString");
		}

		[Fact]
		public void SetReplayNameFillsTheRecordingPlayersDetails()
		{
			WithOptions(() =>
			{
				LOLUtils.SetOption("replayNameFormat", "<Summoner> <champion> <kills>-<deaths>-<assists> <elo> <elochange> <result> <queue> <region> <length>");
				ReplayFile replay = PreviewReplay();
				string name = LOLUtils.SetReplayName(replay);
				// The expected value shows "MissFortune" being spaced into "Miss Fortune".
				Assert.Equal("Summoner Miss Fortune 5-4-3 1200 -50 Win RANKED_SOLO_5x5 NA 32m05s", name);
				Assert.Equal(name, replay.name);
			}, "replayNameFormat");
		}

		[Fact]
		public void SetReplayNameRejectsSchemesThatAreNoFileName()
		{
			WithOptions(() =>
			{
				// Each scheme fails differently: "?" cannot appear in a file name, "<unknown>" is
				// no known tag, and blanks give an empty name.
				foreach (string scheme in new[] { "<summoner>?", "<summoner> <unknown>", "  " })
				{
					LOLUtils.SetOption("replayNameFormat", scheme);
					ReplayFile replay = PreviewReplay();
					Assert.Equal("", LOLUtils.SetReplayName(replay));
					Assert.Equal("<invalid>", replay.name);
				}
			}, "replayNameFormat");
		}

		[Fact]
		public void SetReplayNameWorksWithoutPlayers()
		{
			WithOptions(() =>
			{
				LOLUtils.DeleteOption("replayNameFormat");
				// With the option deleted, the default scheme applies, and a replay with no
				// players must still produce a name.
				Assert.Equal("Test -", LOLUtils.SetReplayName(new ReplayFile { summonerName = "Test" }));
			}, "replayNameFormat");
		}

		[Fact]
		public void ConvertToValidFilenameDropsIllegalCharacters()
		{
			// Removing the characters <>:"/\|?* leaves " ab c.. ", and trimming the spaces and
			// dots at both ends gives "ab c".
			Assert.Equal("ab c", LOLUtils.ConvertToValidFilename(" a<b>:\"/\\|?* c.. "));
			string dir = Path.GetTempPath();
			// The two-argument form cleans the name, appends .lrf and joins it to the folder.
			Assert.Equal(Path.Combine(dir, "a b.lrf"), LOLUtils.ConvertToValidFilename(dir, "a b?"));
			// A name that cleans down to nothing throws ArgumentException instead of producing a
			// bare ".lrf".
			Assert.Throws<ArgumentException>(() => LOLUtils.ConvertToValidFilename(dir, "?*. "));
		}

		[Fact]
		public void VersionsByDateAndHash()
		{
			Assert.Equal("1.0.0.140", LOLUtils.GuessVersion(new DateTime(2011, 1, 1)));
			Assert.Equal("1.0.0.144", LOLUtils.GuessVersion(new DateTime(2012, 7, 25)));
			Assert.Equal("1.0.0.150", LOLUtils.GuessVersion(new DateTime(2013, 1, 1)));

			Assert.Equal("1.0.0.146", LOLUtils.GetVersionFromHash("0.0.146.9", false));
			Assert.Null(LOLUtils.GetVersionFromHash("0.0.147.1", false));
			Assert.Equal("1.0.0.146", LOLUtils.GetVersionFromHash("0.0.147.1", true));
			Assert.Equal("0.0.148.4", LOLUtils.GetHashFromVersion("1.0.0.148"));
			Assert.Null(LOLUtils.GetHashFromVersion("9.9.9"));
		}

		[Fact]
		public void VersionToIntOrdersNumerically()
		{
			// 460544 = 7 × 65536 + 7 × 256, because each part takes one byte, most significant
			// first.
			Assert.Equal(460544, LOLUtils.VersionToInt("0.7.7.0"));
			Assert.True(LOLUtils.VersionToInt("1.0.0.10") > LOLUtils.VersionToInt("1.0.0.9"));
			// A 255 in the last part still ranks below a step of one in the part before it.
			Assert.True(LOLUtils.VersionToInt("0.7.6.255") < LOLUtils.VersionToInt("0.7.7.0"));
		}

		[Fact]
		public void ReplayDirWithSubfolder()
		{
			string root = NewTempDir();
			string old = LOLUtils.ReplaySubDirectory;
			WithOptions(() =>
			{
				try
				{
					Assert.True(LOLUtils.SetReplayDir(root));
					Assert.False(LOLUtils.SetReplayDir(root + Path.DirectorySeparatorChar));
					LOLUtils.ReplaySubDirectory = "sub";
					string dir = Path.Combine(root, "sub");
					Directory.CreateDirectory(dir);
					File.WriteAllText(Path.Combine(dir, "a.lrf"), "");
					File.WriteAllText(Path.Combine(dir, "b.txt"), "");
					Assert.Equal(dir, LOLUtils.GetReplayDir());
					// Only the .lrf files of the subfolder are listed; b.txt is left out.
					Assert.Equal(new[] { Path.Combine(dir, "a.lrf") }, LOLUtils.GetReplayFilenames());
				}
				finally
				{
					// ReplaySubDirectory is a property, not one of the options WithOptions saves,
					// so it is restored by hand.
					LOLUtils.ReplaySubDirectory = old;
					Directory.Delete(root, true);
				}
			}, "replayDirectory");
		}

		[Fact]
		public void PlayReplayStartsTheGameClientWithTheReplay()
		{
			string temp = NewTempDir();
			string log = Path.Combine(temp, "played.txt");
			string replay = Path.Combine(temp, "my replay.lrf");
			WithOptions(() =>
			{
				try
				{
					// The stand-in game client is built beside the tests.
					LOLUtils.SetEXEPath(Path.GetDirectoryName(typeof(LOLUtilsTests).Assembly.Location));
					Environment.SetEnvironmentVariable("GAMECLIENT_LOG", log);
					// The process is awaited for up to 30 seconds before the log it wrote is read.
					using (var process = LOLUtils.PlayReplay(replay))
						Assert.True(process.WaitForExit(30000));
					// The path contains a space yet arrives as a single argument line, so it must
					// be passed as one argument.
					Assert.Equal(new[] { replay }, File.ReadAllLines(log));

					LOLUtils.SetEXEPath(temp);
					// A folder without the client executable makes PlayReplay throw
					// FileNotFoundException.
					Assert.Throws<FileNotFoundException>(() => LOLUtils.PlayReplay(replay));
				}
				finally
				{
					// Clearing the variable keeps later runs of the client from writing into this
					// deleted folder.
					Environment.SetEnvironmentVariable("GAMECLIENT_LOG", null);
					Directory.Delete(temp, true);
				}
			}, "gameDirectory");
		}

		[Fact]
		public void RemoveLogFilesDeletesOnlyOldLogs()
		{
			string data = NewTempDir();
			WithOptions(() =>
			{
				try
				{
					LOLUtils.ReplayDataDirectory = data;
					string logs = Path.Combine(data, "logs");
					Directory.CreateDirectory(logs);
					string oldLog = Path.Combine(logs, "log_2000-01-01.txt");
					string newLog = Path.Combine(logs, "log_2000-01-02.txt");
					File.WriteAllText(oldLog, "");
					File.WriteAllText(newLog, "");
					// Both file names carry dates long past, so only the write time separates
					// them: eight days back makes one log old while the fresh one must survive.
					File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-8));
					LOLUtils.RemoveLogFiles();
					Assert.False(File.Exists(oldLog));
					Assert.True(File.Exists(newLog));
				}
				finally
				{
					Directory.Delete(data, true);
				}
			}, "dataDirectory");
		}

		[Fact]
		public void ReadJSONDictReadsAFlatObject()
		{
			// The escaped quotes inside the JSON string must come back unescaped in the value.
			var dict = Json.ReadJSONDict("{\"status\":\"ok\", \"text\":\"a \\\"b\\\"\"}");
			Assert.Equal(2, dict.Count);
			Assert.Equal("ok", dict["status"]);
			Assert.Equal("a \"b\"", dict["text"]);
		}
	}
}
