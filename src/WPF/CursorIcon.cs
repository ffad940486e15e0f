using System;

namespace LOLRecord2.WPF
{
	public class CursorIcon
	{
		public CursorIcon(ReplayList list) { throw new NotImplementedException(); }
	}
}
