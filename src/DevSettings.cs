using System;
using System.Windows;

namespace LOLRecord2
{
	public class DevSettings : Window
	{
	}
}
