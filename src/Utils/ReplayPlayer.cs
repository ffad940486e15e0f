using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Utils
{
	public class ReplayPlayer : INotifyPropertyChanged
	{
		public class ReplayItem
		{
			public int ID { get; set; }
			public string Path { get { throw new NotImplementedException(); } }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public ReplayPlayer(int team, int accountID, string summoner, string champion) { throw new NotImplementedException(); }

		public int elo { get; set; }
		public int eloChange { get; set; }
		public int kills { get; set; }
		public int deaths { get; set; }
		public int assists { get; set; }
		public bool won { get; set; }
		public int team { get; set; }
		public int totalPlayerScore { get; set; }
		public bool LimitedData { get; set; }
		public long accountID { get; set; }
		public string summoner { get; set; }
		public string champion { get; set; }
		public int spell1 { get; set; }
		public int spell2 { get; set; }
		public List<int> ItemIds { get; set; } = new List<int>();
		public string ChampionDisplayName { get { throw new NotImplementedException(); } }
		public string IconPath { get { throw new NotImplementedException(); } }
		public bool IsSelected { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public ObservableCollection<ReplayItem> Items { get { throw new NotImplementedException(); } }
	}
}
