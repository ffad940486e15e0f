using System;
using System.Windows.Controls;

namespace LOLRecord2.WPF
{
	public class FancyContextMenu : UserControl
	{
		public ItemsControl Items { get { throw new NotImplementedException(); } }
		public Panel Footer { get { throw new NotImplementedException(); } }
	}
}
