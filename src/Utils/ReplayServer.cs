using System;
using System.Net;

namespace Utils
{
	public static class ReplayServer
	{
		public delegate void ReplayServerCallback(bool logged_in, bool uploaded, bool uploading, string message);
		public delegate void ReplayUploadCallback();
		public delegate void UploadProgressCallback(UploadProgressChangedEventArgs args);

		public class ReplayUpload
		{
			public void Cancel() { throw new NotImplementedException(); }
		}

		public static ReplayServerCallback callback;

		public static void Init() { throw new NotImplementedException(); }
		public static void UnhookCallback() { throw new NotImplementedException(); }
		public static string GetUsername() { throw new NotImplementedException(); }
		public static void Login(string username, string password) { throw new NotImplementedException(); }
		public static void Logout() { throw new NotImplementedException(); }
		public static bool IsLoggedIn() { throw new NotImplementedException(); }
		public static void CancelUploads() { throw new NotImplementedException(); }
		public static string GetReplayURL(int replayID) { throw new NotImplementedException(); }
		public static void Upload(ReplayFile replay, ReplayUploadCallback done, UploadProgressCallback progress) { throw new NotImplementedException(); }
		public static ReplayUpload GetUpload(ReplayFile replay) { throw new NotImplementedException(); }
	}
}
