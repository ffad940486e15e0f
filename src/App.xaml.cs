using System;
using System.Linq;
using System.Windows;

namespace LOLRecorder
{
	/// <summary>
	/// Starts the main window; "-minimize" (the start-at-sign-in entry) starts it minimized.
	/// </summary>
	public partial class App : Application
	{
		private void OnStartup(object sender, StartupEventArgs e)
		{
			var window = new LOLRecord2.MainWindow();
			MainWindow = window;
			bool minimize = e.Args.Contains("-minimize");
			window.Show(!minimize);
			// Showing restores the saved window state, so the minimize comes after it.
			if (minimize)
				window.WindowState = WindowState.Minimized;
		}
	}
}
