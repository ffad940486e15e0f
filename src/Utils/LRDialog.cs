using System;
using System.Windows;

namespace Utils
{
	/// <summary>
	/// The program's message dialog: true for Yes or OK, false for No, null when closed without
	/// an answer.
	/// </summary>
	public static class LRDialog
	{
		public static void Show(string message, string caption)
		{
			Show(null, message, caption);
		}

		public static bool? Show(Window owner, string message, string caption)
		{
			return Show(owner, message, caption, MessageBoxButton.OK);
		}

		public static bool? Show(Window owner, string message, string caption, MessageBoxButton buttons)
		{
			return Show(owner, message, caption, buttons, MessageBoxImage.None);
		}

		/// <summary>
		/// A dialog with an owner runs on the owner's thread; without one it runs on the caller's.
		/// </summary>
		public static bool? Show(Window owner, string message, string caption, MessageBoxButton buttons, MessageBoxImage image)
		{
			if (owner != null && !owner.Dispatcher.CheckAccess())
				return (bool?)owner.Dispatcher.Invoke(new Func<bool?>(() => Show(owner, message, caption, buttons, image)));

			MessageBoxResult result = owner != null
				? MessageBox.Show(owner, message, caption, buttons, image)
				: MessageBox.Show(message, caption, buttons, image);
			switch (result)
			{
				case MessageBoxResult.OK:
				case MessageBoxResult.Yes:
					return true;
				case MessageBoxResult.No:
					return false;
				default:
					return null;
			}
		}
	}
}
