/*
 * Minimize, maximize/restore and close buttons for a borderless window. Init must run before any
 * button is used, because it supplies the window every handler acts on and keeps the maximize
 * glyph in step with that window's state.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LOLRecord2
{
	/// <summary>
	/// Minimize, maximize/restore and close buttons for a borderless window.
	/// </summary>
	public partial class WindowControls : UserControl
	{
		private Window window;

		public WindowControls()
		{
			InitializeComponent();
		}

		public void Init(Window window)
		{
			this.window = window;
			// The subscription keeps the glyph right whenever the state changes by any means, not
			// only through this control's button.
			window.StateChanged += delegate(Object sender, EventArgs args){ UpdateMaximizeButton(); };
			UpdateMaximizeButton();
		}

		private void UpdateMaximizeButton()
		{
			// A maximized window shows the restore glyph.
			MaximizeButton.Content = window.WindowState == WindowState.Maximized ? "❐" : "□";
		}

		private void Minimize(Object sender, RoutedEventArgs args)
		{
			window.WindowState = WindowState.Minimized;
		}

		private void ToggleMaximize(Object sender, RoutedEventArgs args)
		{
			window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
		}

		private void CloseWindow(Object sender, RoutedEventArgs args)
		{
			window.Close();
		}
	}
}
