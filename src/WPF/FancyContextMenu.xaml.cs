using System;
using System.Windows;
using System.Windows.Controls;

namespace LOLRecord2.WPF
{
	/// <summary>
	/// A menu placed over other controls: menu items above a footer. It collapses when the
	/// keyboard focus leaves it and everything it opened.
	/// </summary>
	public partial class FancyContextMenu : UserControl
	{
		public FancyContextMenu()
		{
			InitializeComponent();
		}

		public ItemsControl Items { get { return ItemList; } }
		public Panel Footer { get { return FooterPanel; } }

		private void OnKeyboardFocusWithinChanged(Object sender, DependencyPropertyChangedEventArgs args)
		{
			if (!(bool)args.NewValue)
				Visibility = Visibility.Collapsed;
		}
	}
}
