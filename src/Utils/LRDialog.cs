using System;
using System.Windows;

namespace Utils
{
	public static class LRDialog
	{
		public static void Show(string message, string caption) { throw new NotImplementedException(); }
		public static bool? Show(Window owner, string message, string caption) { throw new NotImplementedException(); }
		public static bool? Show(Window owner, string message, string caption, MessageBoxButton buttons) { throw new NotImplementedException(); }
		public static bool? Show(Window owner, string message, string caption, MessageBoxButton buttons, MessageBoxImage image) { throw new NotImplementedException(); }
	}
}
