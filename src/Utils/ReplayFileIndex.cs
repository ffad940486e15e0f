using System;
using System.Collections.Generic;

namespace Utils
{
	public class ReplayFileIndex
	{
		public List<string> ReplaysNames { get; set; } = new List<string>();
		public static ReplayFileIndex Open() { throw new NotImplementedException(); }
		public void Save() { throw new NotImplementedException(); }
	}
}
