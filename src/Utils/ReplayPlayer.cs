using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Utils
{
	/// <summary>
	/// One player of a replay: who, which champion, score, spells and items.
	/// </summary>
	public class ReplayPlayer : INotifyPropertyChanged
	{
		public class ReplayItem
		{
			public int ID { get; set; }

			/// <summary>
			/// The item's image as an absolute URI.
			/// </summary>
			public string Path { get { return Assets.GetItemAssetPath(ID); } }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private bool isSelected;

		public ReplayPlayer(int team, int accountID, string summoner, string champion)
		{
			this.team = team;
			this.accountID = accountID;
			this.summoner = summoner;
			this.champion = champion;
		}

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

		/// <summary>
		/// The champion's name as shown: "MissFortune" reads "Miss Fortune".
		/// </summary>
		public string ChampionDisplayName
		{
			get
			{
				if (string.IsNullOrEmpty(champion))
					return "";
				var name = new StringBuilder();
				for (int i = 0; i < champion.Length; i++)
				{
					if (i > 0 && char.IsUpper(champion[i]) && char.IsLower(champion[i - 1]))
						name.Append(' ');
					name.Append(champion[i]);
				}
				return name.ToString();
			}
		}

		/// <summary>
		/// The champion's image as an absolute URI.
		/// </summary>
		public string IconPath { get { return Assets.GetAssetPath("champions", champion); } }

		/// <summary>
		/// The summoner spells' images as absolute URIs, for the details pane.
		/// </summary>
		public string Spell1IconPath { get { return Assets.GetAssetPath("spells", spell1.ToString()); } }
		public string Spell2IconPath { get { return Assets.GetAssetPath("spells", spell2.ToString()); } }

		/// <summary>
		/// Set while the search shows this player as a match.
		/// </summary>
		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				isSelected = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
			}
		}

		/// <summary>
		/// ItemIds as items to bind to.
		/// </summary>
		public ObservableCollection<ReplayItem> Items
		{
			get { return new ObservableCollection<ReplayItem>(ItemIds.Select(id => new ReplayItem { ID = id })); }
		}
	}
}
