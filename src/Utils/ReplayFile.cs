using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Utils
{
	public class ReplayFile : INotifyPropertyChanged
	{
		public enum GameMode { All, Classic, Dominion }

		public event PropertyChangedEventHandler PropertyChanged;

		public string name { get; set; }
		public string path { get; set; }
		public TimeSpan Length { get; set; }
		public string summonerName { get; set; }
		public string queueType { get; set; }
		public string region { get; set; }
		public List<ReplayPlayer> players { get; set; } = new List<ReplayPlayer>();
		public List<string> screenshots { get; set; }
		public int winningTeam { get; set; }
		public bool spectatorMode { get; set; }
		public int map { get; set; }
		public string clientVersion { get; set; }
		public string clientHash { get; set; }
		public string replayVersion { get; set; }
		public DateTime Timestamp { get; set; }
		public long accountID { get; set; }
		public long matchID { get; set; }
		public string encryptionKey { get; set; }
		public int replayID { get; set; }
		public GameMode gameMode { get; set; }
		public string QueueString { get { throw new NotImplementedException(); } }

		public static ReplayFile Open(string path, bool headerOnly) { throw new NotImplementedException(); }
		public void UpdateProperty(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		public void Save() { throw new NotImplementedException(); }
		/// <summary>
		/// Uploaded replays carry the site's ID, which is positive.
		/// </summary>
		public bool IsUploaded()
		{
			return replayID > 0;
		}

		public void Move(string newPath) { throw new NotImplementedException(); }
	}
}
