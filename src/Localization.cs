using System;

namespace LOLRecord2
{
	public class Localization : Utils.Localization
	{
		public static void LocalizeControl(object control) { throw new NotImplementedException(); }
		public static void LocalizeControl(object control, string key) { throw new NotImplementedException(); }
		public static object Localize(object control) { throw new NotImplementedException(); }
	}
}

namespace LOLRecord2.WPF
{
	public class Localization : LOLRecord2.Localization
	{
	}
}
