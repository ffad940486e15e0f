/*
 * Runs ReplayServer's login, upload, cancel, update check and description download against a local
 * site server fed from text files in a temp folder. ReplaySiteFixture is created once for the test
 * class and shared by all its tests; each test instance logs out, installs a callback that records
 * status messages, and undoes both in Dispose. WaitFor blocks until a given message has been
 * reported, since login and upload report their results later through that callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LOLRecord2;
using Utils;
using Xunit;

namespace LOLRecorder.Tests
{
	/// <summary>
	/// The site stand-in on a free loopback port, with option baseURL pointing at it and the
	/// program's data folder in a temp folder; both options are restored afterwards.
	/// </summary>
	public class ReplaySiteFixture : IDisposable
	{
		public readonly string SiteDir = Path.Combine(Path.GetTempPath(), "ReplaySiteTest_" + Guid.NewGuid().ToString("N"));
		private readonly ReplaySite.Server site;
		private readonly Dictionary<string, object> oldOptions = new Dictionary<string, object>();

		public ReplaySiteFixture()
		{
			Directory.CreateDirectory(SiteDir);
			// Each account line is user:password; the login tests rely on this one.
			File.WriteAllText(Path.Combine(SiteDir, "accounts.txt"), "alice:secret\n");
			File.WriteAllText(Path.Combine(SiteDir, "version.txt"), "2012.11.30 normal\n");
			// Tab-separated ID, name and description; the second line has no tabs.
			File.WriteAllText(Path.Combine(SiteDir, "item.txt"), "3001\tTest Blade\tCuts well.\nbroken line\n");
			File.WriteAllText(Path.Combine(SiteDir, "spell.txt"), "4\tHop\tJumps.\n");

			// Port 0 lets the system pick a free port; the probe is stopped once the number is
			// known, and the site then binds that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			site = new ReplaySite.Server(SiteDir);
			site.Start(port);

			// username is saved too because a successful login stores it as an option.
			foreach (string name in new[] { "baseURL", "dataDirectory", "username" })
				oldOptions[name] = LOLUtils.GetOption(name, null);
			LOLUtils.SetOption("baseURL", "http://127.0.0.1:" + port);
			LOLUtils.SetOption("dataDirectory", Path.Combine(SiteDir, "program"));
		}

		public void Dispose()
		{
			ReplayServer.callback = null;
			ReplayServer.Logout();
			foreach (KeyValuePair<string, object> option in oldOptions)
				LOLUtils.SetOption(option.Key, option.Value);
			site.Stop();
			Directory.Delete(SiteDir, true);
		}
	}

	public class ReplayServerTests : IClassFixture<ReplaySiteFixture>, IDisposable
	{
		private readonly ReplaySiteFixture fixture;
		private readonly List<string> messages = new List<string>();
		private bool reportedUploaded;

		public ReplayServerTests(ReplaySiteFixture fixture)
		{
			this.fixture = fixture;
			ReplayServer.Logout();
			ReplayServer.callback = delegate(bool logged_in, bool uploaded, bool uploading, string message)
			{
				// The lock guards the list against WaitFor, and PulseAll wakes a waiting WaitFor
				// to check again.
				lock (messages)
				{
					messages.Add(message);
					reportedUploaded |= uploaded;
					Monitor.PulseAll(messages);
				}
			};
		}

		public void Dispose()
		{
			ReplayServer.UnhookCallback();
			ReplayServer.CancelUploads();
			ReplayServer.Logout();
		}

		private void WaitFor(string message)
		{
			lock (messages)
			{
				DateTime end = DateTime.UtcNow.AddSeconds(20);
				while (!messages.Contains(message) && DateTime.UtcNow < end)
					Monitor.Wait(messages, TimeSpan.FromMilliseconds(200));
				Assert.Contains(message, messages);
			}
		}

		private ReplayFile NewReplay(int size)
		{
			string path = Path.Combine(fixture.SiteDir, Guid.NewGuid().ToString("N") + ".lrf");
			// -1 marks a replay without a site ID; the cancel tests expect it to stay -1.
			var replay = new ReplayFile { path = path, name = "test", replayID = -1 };
			replay.Write(new byte[size], 0);
			return replay;
		}

		[Fact]
		public void LoginChecksThePasswordAndKeepsTheUsername()
		{
			ReplayServer.Login("alice", "wrong");
			WaitFor("Error Logging In");
			Assert.False(ReplayServer.IsLoggedIn());

			ReplayServer.Login("alice", "secret");
			WaitFor("Logged In");
			Assert.True(ReplayServer.IsLoggedIn());
			Assert.Equal("alice", ReplayServer.GetUsername());
			Assert.Equal("alice", LOLUtils.GetOption("username", null));
		}

		[Fact]
		public void UploadStoresTheSiteIDWhosePageThenExists()
		{
			ReplayServer.Login("alice", "secret");
			WaitFor("Logged In");
			ReplayFile replay = NewReplay(100000);
			var done = new ManualResetEvent(false);
			int progressCalls = 0;
			// Progress is counted with Interlocked because the callback may run on another thread
			// than the test.
			ReplayServer.Upload(replay, () => done.Set(), args => Interlocked.Increment(ref progressCalls));

			Assert.True(done.WaitOne(20000));
			Assert.True(progressCalls > 0);
			Assert.True(replay.replayID > 0);
			Assert.True(WinUtils.CheckUrlExists(ReplayServer.GetReplayURL(replay.replayID)));
			// The next ID must have no page, so the check tells a stored upload apart from a site
			// that answers every ID.
			Assert.False(WinUtils.CheckUrlExists(ReplayServer.GetReplayURL(replay.replayID + 1)));
			Assert.Null(ReplayServer.GetUpload(replay));
			// Reported as uploaded only once the ID is saved in the file (ReplayFile.Save).
			Assert.True(reportedUploaded);
		}

		[Fact]
		public void UploadWhileLoggedOutWaitsUntilCancelled()
		{
			ReplayFile replay = NewReplay(1000);
			var done = new ManualResetEvent(false);
			ReplayServer.Upload(replay, () => done.Set(), null);
			WaitFor("Not Logged In");
			Assert.NotNull(ReplayServer.GetUpload(replay));
			// While logged out, the upload is queued and reported as Not Logged In without
			// completing.
			Assert.False(done.WaitOne(0));

			ReplayServer.CancelUploads();
			// CancelUploads signals completion before it returns, so a zero timeout is enough.
			Assert.True(done.WaitOne(0));
			Assert.Null(ReplayServer.GetUpload(replay));
			Assert.Equal(-1, replay.replayID);
		}

		[Fact]
		public void LoginStartsTheWaitingUpload()
		{
			ReplayFile replay = NewReplay(1000);
			var done = new ManualResetEvent(false);
			ReplayServer.Upload(replay, () => done.Set(), null);
			WaitFor("Not Logged In");

			ReplayServer.Login("alice", "secret");
			Assert.True(done.WaitOne(20000));
			Assert.True(replay.replayID > 0);
		}

		[Fact]
		public void CancelThroughTheReplayReadAgainStopsARunningUpload()
		{
			ReplayServer.Login("alice", "secret");
			WaitFor("Logged In");
			// 64 × 1024 × 1024 = 67,108,864 bytes of zeros; cancellation happens from the first
			// progress callback that finds the upload.
			ReplayFile replay = NewReplay(64 * 1024 * 1024);
			// The list row holds a copy read again from the file, as after the save of a re-upload.
			ReplayFile rowReplay = ReplayFile.Open(replay.path, true);
			var done = new ManualResetEvent(false);
			ReplayServer.Upload(replay, () => done.Set(), args =>
			{
				// GetUpload is expected to find the running upload from this separately read
				// object, not only from the one passed to Upload.
				ReplayServer.ReplayUpload upload = ReplayServer.GetUpload(rowReplay);
				if (upload != null)
					upload.Cancel();
			});

			Assert.True(done.WaitOne(20000));
			WaitFor("Upload Cancelled");
			Assert.Equal(-1, replay.replayID);
			Assert.Null(ReplayServer.GetUpload(rowReplay));
		}

		[Fact]
		public void NewerVersionIsShownWhenImportantOrAllUpdatesAreWanted()
		{
			string version, url;
			string versionFile = Path.Combine(fixture.SiteDir, "version.txt");
			object oldNotifyAll = LOLUtils.GetOption("notifyAllUpdates", null);
			try
			{
				LOLUtils.SetOption("notifyAllUpdates", false);
				File.WriteAllText(versionFile, "2013.1.15 normal");
				// A newer normal release is reported only with notifyAllUpdates on; an important
				// one is reported either way, but not when it carries the fixture's original
				// version.
				Assert.False(WindowManager.GetNewVersion(out version, out url));
				LOLUtils.SetOption("notifyAllUpdates", true);
				Assert.True(WindowManager.GetNewVersion(out version, out url));
				Assert.Equal("2013.1.15", version);
				Assert.True(WinUtils.CheckUrlExists(url));

				LOLUtils.SetOption("notifyAllUpdates", false);
				File.WriteAllText(versionFile, "2013.1.15 important");
				Assert.True(WindowManager.GetNewVersion(out version, out url));
				File.WriteAllText(versionFile, "2012.11.30 important");
				Assert.False(WindowManager.GetNewVersion(out version, out url));
			}
			finally
			{
				// Restores the fixture's version line, since the fixture is shared with the other
				// tests.
				File.WriteAllText(versionFile, "2012.11.30 normal");
				LOLUtils.SetOption("notifyAllUpdates", oldNotifyAll);
			}
		}

		[Fact]
		public void DescriptionsAreFetchedIntoTheCacheAndGiveTooltipText()
		{
			LOLTooltip.GetDescriptionFile("item");
			Assert.True(File.Exists(Path.Combine(LOLUtils.GetAssetCacheDir(), "item_descriptions.txt")));
			// The tooltip text is the name and the description joined by a line break; ID 4 is
			// only in the spell file, so the item lookup finds nothing.
			Assert.Equal("Test Blade\nCuts well.", LOLTooltip.GetDescriptionText("item", 3001));
			Assert.Null(LOLTooltip.GetDescriptionText("item", 4));
		}
	}
}
