using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Utils;

namespace LOLRecord2
{
	public class ReplayFilter
	{
		public List<ReplayPlayer> selectedPlayers = new List<ReplayPlayer>();
		public static void Init(WPFUtils.ObservableCollection<ReplayFileData> files, TextBox searchBox) { throw new NotImplementedException(); }
	}
}
