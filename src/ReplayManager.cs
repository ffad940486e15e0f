using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using Utils;

namespace LOLRecord2
{
	public static class ReplayManager
	{
		/// <summary>
		/// Starts the game with the replay while the main window shows a status and its spinner.
		/// Nothing happens for null; an unreadable replay or a failed start gets a message.
		/// </summary>
		public static void PlayReplay(ReplayFileData data)
		{
			if (data == null)
				return;
			if (data.Error)
			{
				LRDialog.Show(Localization.GetLocString("PlayReplay_ErrorMsg", "This replay could not be read, so it cannot be played."), Localization.GetLocString("Error"));
				return;
			}

			MainWindow window = MainWindow.Instance;
			window.ShowSpinner(true);
			window.SetStatus(Localization.GetLocString("PlayReplay_Status", "Starting replay..."));
			// Background priority lets the status and spinner draw before the start blocks the UI
			// thread.
			window.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
			{
				Process process = null;
				try
				{
					process = data.PlayReplay();
				}
				catch (Exception e)
				{
					Logger.Log("Error playing replay:\n" + e.ToString());
				}
				window.SetStatus("");
				window.ShowSpinner(false);
				if (process == null)
					LRDialog.Show(Localization.GetLocString("PlayReplay_FailMsg", "Unable to start the replay."), Localization.GetLocString("Error"));
			}));
		}
	}
}
