using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Utils;

namespace LOLRecord2
{
	/// <summary>
	/// Tooltips for spells, items, players and champions. Spell and item descriptions come from
	/// the replay site, kept in the data folder's cache.
	/// </summary>
	public static class LOLTooltip
	{
		/// <summary>
		/// Per type ("item", "spell"): ID to name and description.
		/// </summary>
		private static readonly Dictionary<string, Dictionary<int, string[]>> descriptions = new Dictionary<string, Dictionary<int, string[]>>();

		/// <summary>
		/// Fetches the descriptions of this type from the site when they are not cached yet, and
		/// loads them. A failure is only logged.
		/// </summary>
		public static void GetDescriptionFile(string type)
		{
			string path = Path.Combine(LOLUtils.GetAssetCacheDir(), type + "_descriptions.txt");
			if (!File.Exists(path) && !WinUtils.DownloadFile(LOLUtils.BaseURL + "/api/descriptions/" + type, path, null))
				return;
			try
			{
				// One description a line: ID, name and text, separated by tabs.
				var loaded = new Dictionary<int, string[]>();
				foreach (string line in File.ReadAllLines(path))
				{
					string[] fields = line.Split(new char[] { '\t' }, 3);
					int id;
					if (fields.Length == 3 && int.TryParse(fields[0], out id))
						loaded[id] = new string[] { fields[1], fields[2] };
				}
				lock (descriptions)
					descriptions[type] = loaded;
			}
			catch (Exception e)
			{
				Logger.ExceptionReport("Unable to read " + path, e);
			}
		}

		/// <summary>
		/// The name, a line break and the description; null when it is not known (yet).
		/// </summary>
		internal static string GetDescriptionText(string type, int id)
		{
			Dictionary<int, string[]> loaded;
			string[] description;
			lock (descriptions)
			{
				if (!descriptions.TryGetValue(type, out loaded) || !loaded.TryGetValue(id, out description))
					return null;
			}
			return description[0] + "\n" + description[1];
		}

		/// <summary>
		/// Summoner, champion and, where the replay has scores, K/D/A and elo.
		/// </summary>
		internal static string GetPlayerText(ReplayPlayer player)
		{
			var text = new StringBuilder();
			text.Append(player.summoner).Append('\n').Append(player.ChampionDisplayName);
			if (!player.LimitedData)
				text.Append('\n').Append(player.kills).Append('/').Append(player.deaths).Append('/').Append(player.assists);
			if (player.elo > 0)
			{
				text.Append('\n').Append(player.elo).Append(" elo");
				if (player.eloChange != 0)
					text.Append(player.eloChange > 0 ? " (+" : " (").Append(player.eloChange).Append(')');
			}
			return text.ToString();
		}

		public static object GenerateSummonerSpellTooltip(int spellID)
		{
			return CreateTooltip(GetDescriptionText("spell", spellID), null);
		}

		public static object GenerateItemTooltip(int itemID, string iconPath)
		{
			return CreateTooltip(GetDescriptionText("item", itemID), iconPath);
		}

		/// <summary>
		/// Null for no player, as for the champion tooltip.
		/// </summary>
		public static object GeneratePlayerTooltip(ReplayPlayer player)
		{
			if (player == null)
				return null;
			return CreateTooltip(GetPlayerText(player), player.IconPath);
		}

		public static object GenerateChampionTooltip(ReplayPlayer player)
		{
			if (player == null)
				return null;
			return CreateTooltip(player.ChampionDisplayName, player.IconPath);
		}

		/// <summary>
		/// The icon beside the text, whose first line is bold; null without text, so the caller
		/// tries again on the next hover.
		/// </summary>
		private static object CreateTooltip(string text, string iconPath)
		{
			if (text == null)
				return null;
			var panel = new StackPanel();
			panel.Orientation = Orientation.Horizontal;
			if (!String.IsNullOrEmpty(iconPath))
			{
				var icon = new Image();
				icon.Width = 32;
				icon.Height = 32;
				icon.VerticalAlignment = VerticalAlignment.Top;
				icon.Margin = new Thickness(0, 0, 6, 0);
				icon.Source = new BitmapImage(new Uri(iconPath));
				panel.Children.Add(icon);
			}
			string[] lines = text.Split(new char[] { '\n' }, 2);
			var block = new TextBlock();
			block.MaxWidth = 300;
			block.TextWrapping = TextWrapping.Wrap;
			block.Inlines.Add(new System.Windows.Documents.Bold(new System.Windows.Documents.Run(lines[0])));
			if (lines.Length > 1)
				block.Inlines.Add(new System.Windows.Documents.Run("\n" + lines[1]));
			panel.Children.Add(block);
			return panel;
		}
	}
}
