using System;
using System.Windows.Controls;

namespace LOLRecord2.WPF
{
	public class PictureAlbum : UserControl
	{
		public int CurrentIndex { get { throw new NotImplementedException(); } }
		public void Init(ReplayFileData data, int firstIndex, int delayMs) { throw new NotImplementedException(); }
		public void ShowNext() { throw new NotImplementedException(); }
		public void ShowLast() { throw new NotImplementedException(); }
	}
}
