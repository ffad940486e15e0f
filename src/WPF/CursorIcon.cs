using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace LOLRecord2.WPF
{
	/// <summary>
	/// A small window showing how many rows are dragged; it follows the pointer until the button is
	/// released, then ends the list's drag. Released over the replay folder label, it opens the
	/// folder menu so the next folder picked moves the files.
	/// </summary>
	public class CursorIcon : Window
	{
		[DllImport("user32.dll")]
		private static extern short GetAsyncKeyState(int key);

		private ReplayList list;
		private DispatcherTimer timer;

		public CursorIcon(ReplayList list)
		{
			this.list = list;
			WindowStyle = WindowStyle.None;
			AllowsTransparency = true;
			Background = Brushes.Transparent;
			Topmost = true;
			ShowInTaskbar = false;
			ShowActivated = false;
			SizeToContent = SizeToContent.WidthAndHeight;

			TextBlock count = new TextBlock();
			count.Text = list.SelectedItems.Count.ToString();
			count.Foreground = Brushes.White;
			count.Margin = new Thickness(6, 2, 6, 2);
			Border border = new Border();
			border.Background = new SolidColorBrush(Color.FromArgb(192, 0, 0, 0));
			border.CornerRadius = new CornerRadius(3);
			border.Child = count;
			Content = border;

			FollowCursor();
			Show();
			timer = new DispatcherTimer(TimeSpan.FromMilliseconds(15), DispatcherPriority.Input, OnTick, Dispatcher);
		}

		/// <summary>
		/// Sits just below and right of the pointer, so the pointer stays over what it points at.
		/// </summary>
		private void FollowCursor()
		{
			System.Drawing.Point pos = System.Windows.Forms.Cursor.Position;
			Point point = PresentationSource.FromVisual(list).CompositionTarget.TransformFromDevice.Transform(new Point(pos.X, pos.Y));
			Left = point.X + 12;
			Top = point.Y + 12;
		}

		private void OnTick(object sender, EventArgs args)
		{
			// The physical button that acts as the left one; read globally, since the release may
			// happen outside this program's windows.
			int button = SystemParameters.SwapButtons ? 2 : 1;
			if (GetAsyncKeyState(button) < 0)
			{
				FollowCursor();
				return;
			}

			timer.Stop();
			Close();
			list.IsHitTestVisible = true;

			MainWindow window = MainWindow.Instance;
			if (IsUnderCursor(window.ReplayDirMenu) || IsUnderCursor(window.ReplayDirImg))
				window.ShowChangeDirectory();
			else
				window.SetDragFiles(null);
		}

		private static bool IsUnderCursor(FrameworkElement element)
		{
			System.Drawing.Point pos = System.Windows.Forms.Cursor.Position;
			Point point = element.PointFromScreen(new Point(pos.X, pos.Y));
			return point.X >= 0 && point.Y >= 0 && point.X < element.ActualWidth && point.Y < element.ActualHeight;
		}
	}
}
