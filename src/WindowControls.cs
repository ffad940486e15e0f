using System;
using System.Windows;
using System.Windows.Controls;

namespace LOLRecord2
{
	public class WindowControls : UserControl
	{
		public void Init(Window window) { throw new NotImplementedException(); }
	}
}
