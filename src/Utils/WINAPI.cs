using System;
using System.Runtime.InteropServices;

namespace Utils
{
	/// <summary>
	/// The user32 calls and structures the window code uses.
	/// </summary>
	public static class WINAPI
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;

			/// <summary>
			/// Moves the left edge only; Right stays where it is.
			/// </summary>
			public int X
			{
				get { return Left; }
				set { Left = value; }
			}

			/// <summary>
			/// Moves the top edge only; Bottom stays where it is.
			/// </summary>
			public int Y
			{
				get { return Top; }
				set { Top = value; }
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public int x;
			public int y;

			public POINT(int x, int y)
			{
				this.x = x;
				this.y = y;
			}
		}

		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

		[DllImport("user32.dll")]
		public static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

		[DllImport("user32.dll")]
		public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);
	}
}
