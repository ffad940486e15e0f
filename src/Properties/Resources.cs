using System.Drawing;

namespace LOLRecord2.Properties
{
	/// <summary>
	/// Map thumbnails for the replay list, embedded from Properties/*.png (blank placeholders).
	/// </summary>
	internal static class Resources
	{
		internal static Image map1s { get { return Load("map1s"); } }
		internal static Image map3s { get { return Load("map3s"); } }
		internal static Image map4s { get { return Load("map4s"); } }
		internal static Image map8s { get { return Load("map8s"); } }

		private static Image Load(string name)
		{
			var stream = typeof(Resources).Assembly.GetManifestResourceStream("LOLRecord2.Properties." + name + ".png");
			return Image.FromStream(stream);
		}
	}
}
