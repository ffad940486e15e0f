using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;
using WPFUtils;

namespace LOLRecord2.WPF
{
	/// <summary>
	/// Shows a replay's screenshots one at a time.
	/// </summary>
	public partial class PictureAlbum : UserControl
	{
		private ReplayFileData data;
		private int index;

		public PictureAlbum()
		{
			InitializeComponent();
		}

		public int CurrentIndex { get { return index; } }

		/// <summary>
		/// Shows screenshot firstIndex; a delay above 0 looks for the screenshots again once it
		/// has passed, for ones still being written.
		/// </summary>
		public void Init(ReplayFileData data, int firstIndex, int delayMs)
		{
			this.data = data;
			index = firstIndex;
			ShowCurrent();
			if (delayMs > 0)
			{
				DispatcherTimer timer = new DispatcherTimer();
				timer.Interval = TimeSpan.FromMilliseconds(delayMs);
				timer.Tick += delegate(Object sender, EventArgs args)
				{
					timer.Stop();
					ShowCurrent();
				};
				timer.Start();
			}
		}

		public void ShowNext()
		{
			index++;
			ShowCurrent();
		}

		public void ShowLast()
		{
			index--;
			ShowCurrent();
		}

		private void ShowCurrent()
		{
			// screenshots is read from disk on each access and is null while there are none.
			List<string> screenshots = (data != null && data.Replay != null) ? data.Replay.screenshots : null;
			if (screenshots == null || screenshots.Count == 0)
			{
				index = 0;
				Picture.Source = null;
				return;
			}
			// Paging past either end wraps around.
			index = (index % screenshots.Count + screenshots.Count) % screenshots.Count;
			Picture.Source = ImageLoader.LoadBitmap(screenshots[index], 0);
		}
	}
}
