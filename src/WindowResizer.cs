using System;
using System.Windows.Interop;
using System.Windows;

using Drawing = System.Drawing;

using Utils;

namespace LOLRecord2
{
    /// <summary>
    /// Static helper for one borderless window at a time: it supplies resize hit-testing and
    /// dragging, and Init replaces any earlier window.
    /// </summary>
    public class WindowResizer
    {
		#region P/INVOKE
		private const int WM_SYSCOMMAND = 0x0112;
		private const int HTLEFT = 10;
		private const int HTRIGHT = 11;
		private const int HTTOP = 12;
		private const int HTTOPLEFT = 13;
		private const int HTTOPRIGHT = 14;
		private const int HTBOTTOM = 15;
		private const int HTBOTTOMLEFT = 16;
		private const int HTBOTTOMRIGHT = 17;
		private const int WM_NCHITTEST = 0x84;
		private const int HTCAPTION = 0x2;
		#endregion

		private static HwndSource hwndSource;
		private static Window activeWin;
		// One delegate instance, so that Destroy removes the very hook that was added.
		private static readonly HwndSourceHook hook = WndProc;

		public static void Init(Window window)
		{
			Destroy();
			activeWin = window;
			// The message hook needs an HwndSource, which exists only once SourceInitialized
			// fires, so hooking waits for that event.
			activeWin.SourceInitialized += InitializeWindowSource;
		}

		public static void Destroy()
		{
			if (activeWin != null)
				activeWin.SourceInitialized -= InitializeWindowSource;
			if (hwndSource != null)
				hwndSource.RemoveHook(hook);
			activeWin = null;
			hwndSource = null;
		}

		public static void Drag()
		{
			activeWin.DragMove();
		}

		public static void Drag(object sender, System.Windows.Input.MouseButtonEventArgs args)
		{
			// DragMove throws unless the left button is down, so other buttons are ignored here.
			if (args.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
				activeWin.DragMove();
		}

		private static void InitializeWindowSource(object sender, EventArgs e)
		{
			hwndSource = PresentationSource.FromVisual((System.Windows.Media.Visual)sender) as HwndSource;
			hwndSource.AddHook(hook);
		}

		private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			IntPtr result = IntPtr.Zero;

			if (msg == WM_NCHITTEST)
			{
				// A maximized window gets no resize edges, and the message is left to default
				// handling.
				if (activeWin.WindowState != WindowState.Maximized)
				{
					int borderWidth = 10;
					// lParam packs the screen cursor position, X in the low word and Y in the high
					// word, in the same space as GetWindowRect. Only the low 32 bits are taken, as a
					// 64-bit process may get them zero-extended.
					var mousePos = new Drawing.Point(unchecked((int)lParam.ToInt64()));
					WINAPI.RECT winRect;
					WINAPI.GetWindowRect(hwndSource.Handle, out winRect);
					winRect.X += borderWidth;
					winRect.Y += borderWidth;
					winRect.Right -= borderWidth;
					winRect.Bottom -= borderWidth;

					handled = true;
					// Corners are tested before edges, so a point inside both the left and top
					// strips resolves to HTTOPLEFT. Points in the interior fall through unhandled.
					if (mousePos.X < winRect.Left && mousePos.Y < winRect.Top) // top left corner
						result = new IntPtr(HTTOPLEFT);
					else if (mousePos.X > winRect.Right && mousePos.Y < winRect.Top) // top right corner
						result = new IntPtr(HTTOPRIGHT);
					else if (mousePos.X < winRect.Left && mousePos.Y > winRect.Bottom) // bottom left corner
						result = new IntPtr(HTBOTTOMLEFT);
					else if (mousePos.X > winRect.Right && mousePos.Y > winRect.Bottom) // bottom right corner
						result = new IntPtr(HTBOTTOMRIGHT);
					else if (mousePos.Y < winRect.Top) // top border
						result = new IntPtr(HTTOP);
					else if (mousePos.X < winRect.Left) // left border
						result = new IntPtr(HTLEFT);
					else if (mousePos.Y > winRect.Bottom) // bottom border
						result = new IntPtr(HTBOTTOM);
					else if (mousePos.X > winRect.Right) // right border
						result = new IntPtr(HTRIGHT);
					else handled = false;
				}
			}

			return result;
		}
	}
}
