using System;
using System.Windows;

namespace LOLRecord2
{
	public class ReplayListItem : ReplayListItemBase
	{
		public UIElement playButton;
	}

	public class ReplayListItemCompact : ReplayListItemBase
	{
	}
}
