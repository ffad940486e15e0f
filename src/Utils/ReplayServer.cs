using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;

namespace Utils
{
	/// <summary>
	/// The login and the uploads to the replay site at LOLUtils.BaseURL. The site answers a login
	/// with a session token that the uploads carry.
	/// </summary>
	public static class ReplayServer
	{
		public delegate void ReplayServerCallback(bool logged_in, bool uploaded, bool uploading, string message);
		public delegate void ReplayUploadCallback();
		public delegate void UploadProgressCallback(UploadProgressChangedEventArgs args);

		/// <summary>
		/// One replay to send: waiting for a login while client is null, running after.
		/// </summary>
		public class ReplayUpload
		{
			internal ReplayFile replay;
			internal ReplayUploadCallback done;
			internal UploadProgressCallback progress;
			internal WebClient client;
			internal bool cancelled;

			/// <summary>
			/// Stops the upload, or drops it while it waits for a login.
			/// </summary>
			public void Cancel()
			{
				WebClient running;
				lock (sync)
				{
					cancelled = true;
					running = client;
					if (running == null)
						uploads.Remove(this);
				}
				if (running != null)
					running.CancelAsync();
				else
					Finish(this, false, "Upload Cancelled");
			}
		}

		public static ReplayServerCallback callback;

		private static readonly object sync = new object();
		private static readonly List<ReplayUpload> uploads = new List<ReplayUpload>();
		private static string username;
		private static string session;

		/// <summary>
		/// Restores the username of the last login.
		/// </summary>
		public static void Init()
		{
			username = LOLUtils.GetOption("username", null) as string;
		}

		public static void UnhookCallback()
		{
			callback = null;
		}

		public static string GetUsername()
		{
			return username;
		}

		/// <summary>
		/// Asks the site on a background thread; the answer goes to callback, and a login starts
		/// the uploads that wait for it.
		/// </summary>
		public static void Login(string user, string password)
		{
			WinUtils.RunThread(delegate()
			{
				string token = null;
				string message;
				try
				{
					using (var client = new WebClient())
					{
						var form = new NameValueCollection();
						form["username"] = user;
						form["password"] = password;
						byte[] answer = client.UploadValues(LOLUtils.BaseURL + "/api/login", form);
						token = Json.ReadJSONDict(Encoding.UTF8.GetString(answer))["token"];
					}
					message = "Logged In";
				}
				catch (WebException e)
				{
					var response = e.Response as HttpWebResponse;
					if (response != null && response.StatusCode == HttpStatusCode.Forbidden)
						message = "Error Logging In";
					else
						message = "Unable to reach the replay site: " + e.Message;
				}
				catch (Exception e)
				{
					Logger.ExceptionReport("Login failed", e);
					message = "Unable to reach the replay site: " + e.Message;
				}

				List<ReplayUpload> waiting;
				lock (sync)
				{
					session = token;
					if (token != null)
						username = user;
					waiting = new List<ReplayUpload>(uploads);
				}
				if (token != null)
					LOLUtils.SetOption("username", user);
				Report(token != null, false, false, message);
				if (token != null)
				{
					foreach (ReplayUpload upload in waiting)
						Start(upload);
				}
			});
		}

		/// <summary>
		/// Forgets the session; the username stays for the next login.
		/// </summary>
		public static void Logout()
		{
			lock (sync)
				session = null;
			Report(false, false, false, "Logged Out");
		}

		public static bool IsLoggedIn()
		{
			return session != null;
		}

		/// <summary>
		/// Drops the uploads that wait for a login.
		/// </summary>
		public static void CancelUploads()
		{
			List<ReplayUpload> waiting = new List<ReplayUpload>();
			lock (sync)
			{
				foreach (ReplayUpload upload in uploads)
				{
					if (upload.client == null)
						waiting.Add(upload);
				}
			}
			foreach (ReplayUpload upload in waiting)
				upload.Cancel();
		}

		public static string GetReplayURL(int replayID)
		{
			return LOLUtils.BaseURL + "/replays/" + replayID;
		}

		/// <summary>
		/// Sends the replay file; on success its replayID is the site's and saved in the file.
		/// done is called when the upload ends in any way. While logged out the upload waits for a
		/// login, and callback says "Not Logged In".
		/// </summary>
		public static void Upload(ReplayFile replay, ReplayUploadCallback done, UploadProgressCallback progress)
		{
			var upload = new ReplayUpload { replay = replay, done = done, progress = progress };
			lock (sync)
				uploads.Add(upload);
			Start(upload);
		}

		/// <summary>
		/// The upload of this replay file (by path) that is running or waiting for a login; null when none.
		/// </summary>
		public static ReplayUpload GetUpload(ReplayFile replay)
		{
			lock (sync)
				return uploads.Find(u => u.replay.path == replay.path);
		}

		private static void Start(ReplayUpload upload)
		{
			WebClient client;
			string url;
			lock (sync)
			{
				if (upload.cancelled || upload.client != null || !uploads.Contains(upload))
					return;
				if (session == null)
				{
					client = null;
					url = null;
				}
				else
				{
					upload.client = client = new WebClient();
					url = LOLUtils.BaseURL + "/api/upload?session=" + Uri.EscapeDataString(session);
				}
			}
			if (client == null)
			{
				Report(false, false, false, "Not Logged In");
				return;
			}

			client.UploadProgressChanged += delegate(object sender, UploadProgressChangedEventArgs args)
			{
				if (upload.progress != null)
					upload.progress(args);
			};
			client.UploadFileCompleted += delegate(object sender, UploadFileCompletedEventArgs args)
			{
				OnUploadCompleted(upload, args);
			};
			Report(true, false, true, "Uploading " + upload.replay.name);
			try
			{
				client.UploadFileAsync(new Uri(url), upload.replay.path);
			}
			catch (Exception e)
			{
				Logger.ExceptionReport("Upload failed", e);
				lock (sync)
					uploads.Remove(upload);
				client.Dispose();
				Finish(upload, false, "Upload Failed: " + e.Message);
			}
		}

		private static void OnUploadCompleted(ReplayUpload upload, UploadFileCompletedEventArgs args)
		{
			bool waitForLogin = false;
			lock (sync)
			{
				upload.client.Dispose();
				upload.client = null;
				var response = args.Error is WebException ? ((WebException)args.Error).Response as HttpWebResponse : null;
				// The site no longer knows the session: the upload waits for a new login.
				if (!args.Cancelled && !upload.cancelled && response != null && response.StatusCode == HttpStatusCode.Unauthorized)
				{
					session = null;
					waitForLogin = true;
				}
				else
					uploads.Remove(upload);
			}
			if (waitForLogin)
			{
				Report(false, false, false, "Not Logged In");
				return;
			}
			if (args.Cancelled || upload.cancelled)
			{
				Finish(upload, false, "Upload Cancelled");
				return;
			}
			if (args.Error != null)
			{
				Logger.ExceptionReport("Upload failed", args.Error);
				Finish(upload, false, "Upload Failed: " + args.Error.Message);
				return;
			}
			try
			{
				upload.replay.replayID = int.Parse(Json.ReadJSONDict(Encoding.UTF8.GetString(args.Result))["replayID"]);
				upload.replay.Save();
			}
			catch (Exception e)
			{
				Logger.ExceptionReport("Unable to store the replay ID", e);
				Finish(upload, false, "Upload Failed: " + e.Message);
				return;
			}
			Finish(upload, true, "Upload Complete");
		}

		private static void Finish(ReplayUpload upload, bool uploaded, string message)
		{
			Report(IsLoggedIn(), uploaded, false, message);
			if (upload.done != null)
				upload.done();
		}

		private static void Report(bool logged_in, bool uploaded, bool uploading, string message)
		{
			ReplayServerCallback report = callback;
			if (report != null)
				report(logged_in, uploaded, uploading, message);
		}
	}
}
