using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using Utils;

namespace LOLRecord2
{
	/// <summary>
	/// Filters the replay list by the search box's text and marks the players the search matched.
	/// </summary>
	public class ReplayFilter
	{
		public List<ReplayPlayer> selectedPlayers = new List<ReplayPlayer>();
		private ReplaySearchCondition condition;

		/// <summary>
		/// Each text change re-filters the files' default view, which the replay list shows.
		/// </summary>
		public static void Init(WPFUtils.ObservableCollection<ReplayFileData> files, TextBox searchBox)
		{
			ReplayFilter filter = new ReplayFilter();
			ICollectionView view = CollectionViewSource.GetDefaultView(files);
			view.Filter = filter.Accepts;
			searchBox.TextChanged += delegate(object sender, TextChangedEventArgs args)
			{
				filter.SetText(searchBox.Text);
				view.Refresh();
			};
		}

		/// <summary>
		/// Unmarks the players the last search selected and takes the condition for the new text.
		/// </summary>
		internal void SetText(string text)
		{
			foreach (ReplayPlayer player in selectedPlayers)
				player.IsSelected = false;
			selectedPlayers.Clear();
			condition = CreateCondition(text);
		}

		/// <summary>
		/// With no condition (an empty box) every replay passes.
		/// </summary>
		internal bool Accepts(object item)
		{
			return condition == null || condition.Check((ReplayFileData)item);
		}

		/// <summary>
		/// "summoner as champion" (as MainWindow.ApplyFilter writes it), else a summoner spell's name
		/// with the rest of the words, else the general search; null for blank text.
		/// </summary>
		internal ReplaySearchCondition CreateCondition(string text)
		{
			text = text.Trim();
			if (text == "")
				return null;

			// Champion names never hold " as ", so the last one splits a summoner name that does.
			int asIndex = text.LastIndexOf(" as ", StringComparison.InvariantCultureIgnoreCase);
			if (asIndex > 0)
				return new PlayerAsChampSearchCondition(this, text.Substring(0, asIndex).Trim(), text.Substring(asIndex + 4).Trim());

			List<string> words = new List<string>(text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
			foreach (string word in words)
			{
				foreach (string spell in Enum.GetNames(typeof(Assets.SummonerSpells)))
				{
					if (spell.Equals(word, StringComparison.InvariantCultureIgnoreCase))
					{
						words.Remove(word);
						return new SpellSearchCondition(this, (Assets.SummonerSpells)Enum.Parse(typeof(Assets.SummonerSpells), spell), string.Join(" ", words));
					}
				}
			}

			return new GeneralSearchCondition(this, text);
		}
	}
}
