using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace Utils
{
	/// <summary>
	/// A replay's details, read from and written to the header of its .lrf file. The file layouts
	/// are described beside ReplayConverter's reader.
	/// </summary>
	public class ReplayFile : INotifyPropertyChanged
	{
		public enum GameMode { All, Classic, Dominion }

		/// <summary>
		/// The first bytes of a file in the current layout.
		/// </summary>
		private static readonly byte[] Magic = Encoding.ASCII.GetBytes("LRF2");

		private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp" };

		public event PropertyChangedEventHandler PropertyChanged;

		public string name { get; set; }
		public string path { get; set; }
		public TimeSpan Length { get; set; }
		public string summonerName { get; set; }
		public string queueType { get; set; }
		public string region { get; set; }
		public List<ReplayPlayer> players { get; set; } = new List<ReplayPlayer>();

		/// <summary>
		/// The images the recorder left in &lt;data directory&gt;\screenshots\&lt;matchID&gt;, looked up on
		/// each read; null while there are none.
		/// </summary>
		public List<string> screenshots
		{
			get
			{
				if (matchID <= 0)
					return null;
				string dir = Path.Combine(LOLUtils.ReplayDataDirectory, "screenshots", matchID.ToString());
				if (!Directory.Exists(dir))
					return null;
				List<string> images = Directory.GetFiles(dir)
					.Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
					.OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();
				return images.Count > 0 ? images : null;
			}
		}

		/// <summary>
		/// The winning team (1 or 2); negative while unknown.
		/// </summary>
		public int winningTeam { get; set; } = -1;
		public bool spectatorMode { get; set; }
		public int map { get; set; }
		public string clientVersion { get; set; }
		public string clientHash { get; set; }
		public string replayVersion { get; set; }
		public DateTime Timestamp { get; set; }
		public long accountID { get; set; }
		public long matchID { get; set; }
		public string encryptionKey { get; set; }
		public int replayID { get; set; } = -1;
		public GameMode gameMode { get; set; }

		/// <summary>
		/// queueType as text: "RANKED_SOLO_5x5" reads "Ranked Solo 5x5".
		/// </summary>
		public string QueueString
		{
			get
			{
				if (string.IsNullOrEmpty(queueType))
					return "";
				string[] words = queueType.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < words.Length; i++)
				{
					if (words[i].All(char.IsLetter))
						words[i] = words[i].Substring(0, 1).ToUpperInvariant() + words[i].Substring(1).ToLowerInvariant();
				}
				return string.Join(" ", words);
			}
		}

		/// <summary>
		/// Reads the details of a file in the current layout. A file in another layout gives null,
		/// or InvalidDataException when throwIfInvalid is set; IOException (a missing, locked or
		/// cut-off file) is let through.
		/// </summary>
		public static ReplayFile Open(string path, bool throwIfInvalid)
		{
			using (var reader = new BinaryReader(File.OpenRead(path), Encoding.UTF8))
			{
				if (!reader.ReadBytes(Magic.Length).SequenceEqual(Magic))
				{
					if (throwIfInvalid)
						throw new InvalidDataException("Not a current replay file: " + path);
					return null;
				}
				reader.ReadInt32();
				var replay = new ReplayFile();
				replay.path = path;
				replay.ReadDetails(reader);
				return replay;
			}
		}

		public void UpdateProperty(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Rewrites the details at the head of the file; the game data after them stays as it is.
		/// </summary>
		public void Save()
		{
			byte[] file = File.ReadAllBytes(path);
			int dataStart = -1;
			if (file.Length >= Magic.Length + 4 && file.Take(Magic.Length).SequenceEqual(Magic))
				dataStart = Magic.Length + 4 + BitConverter.ToInt32(file, Magic.Length);
			if (dataStart < Magic.Length + 4 || dataStart > file.Length)
				throw new InvalidDataException("Not a current replay file: " + path);
			Write(file, dataStart);
		}

		/// <summary>
		/// Writes the file at path in the current layout: the details, then file's bytes from
		/// dataStart on as the game data.
		/// </summary>
		internal void Write(byte[] file, int dataStart)
		{
			var details = new MemoryStream();
			using (var writer = new BinaryWriter(details, Encoding.UTF8))
				WriteDetails(writer);
			byte[] header = details.ToArray();

			using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
			using (var writer = new BinaryWriter(stream))
			{
				writer.Write(Magic);
				writer.Write(header.Length);
				writer.Write(header);
				writer.Write(file, dataStart, file.Length - dataStart);
			}
		}

		/// <summary>
		/// Uploaded replays carry the site's ID, which is positive.
		/// </summary>
		public bool IsUploaded()
		{
			return replayID > 0;
		}

		public void Move(string newPath)
		{
			File.Move(path, newPath);
			path = newPath;
		}

		private void WriteDetails(BinaryWriter w)
		{
			WriteString(w, name);
			WriteString(w, summonerName);
			WriteString(w, queueType);
			WriteString(w, region);
			WriteString(w, clientVersion);
			WriteString(w, clientHash);
			WriteString(w, replayVersion);
			WriteString(w, encryptionKey);
			w.Write(Timestamp.ToBinary());
			w.Write(Length.Ticks);
			w.Write(accountID);
			w.Write(matchID);
			w.Write(winningTeam);
			w.Write(map);
			w.Write(replayID);
			w.Write(spectatorMode);
			w.Write((int)gameMode);
			w.Write(players.Count);
			foreach (ReplayPlayer p in players)
			{
				w.Write(p.team);
				w.Write(p.accountID);
				WriteString(w, p.summoner);
				WriteString(w, p.champion);
				w.Write(p.elo);
				w.Write(p.eloChange);
				w.Write(p.kills);
				w.Write(p.deaths);
				w.Write(p.assists);
				w.Write(p.won);
				w.Write(p.totalPlayerScore);
				w.Write(p.LimitedData);
				w.Write(p.spell1);
				w.Write(p.spell2);
				w.Write(p.ItemIds.Count);
				foreach (int id in p.ItemIds)
					w.Write(id);
			}
		}

		private void ReadDetails(BinaryReader r)
		{
			name = ReadString(r);
			summonerName = ReadString(r);
			queueType = ReadString(r);
			region = ReadString(r);
			clientVersion = ReadString(r);
			clientHash = ReadString(r);
			replayVersion = ReadString(r);
			encryptionKey = ReadString(r);
			Timestamp = DateTime.FromBinary(r.ReadInt64());
			Length = TimeSpan.FromTicks(r.ReadInt64());
			accountID = r.ReadInt64();
			matchID = r.ReadInt64();
			winningTeam = r.ReadInt32();
			map = r.ReadInt32();
			replayID = r.ReadInt32();
			spectatorMode = r.ReadBoolean();
			gameMode = (GameMode)r.ReadInt32();
			int count = r.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				int team = r.ReadInt32();
				long account = r.ReadInt64();
				var p = new ReplayPlayer(team, 0, ReadString(r), ReadString(r));
				p.accountID = account;
				p.elo = r.ReadInt32();
				p.eloChange = r.ReadInt32();
				p.kills = r.ReadInt32();
				p.deaths = r.ReadInt32();
				p.assists = r.ReadInt32();
				p.won = r.ReadBoolean();
				p.totalPlayerScore = r.ReadInt32();
				p.LimitedData = r.ReadBoolean();
				p.spell1 = r.ReadInt32();
				p.spell2 = r.ReadInt32();
				int items = r.ReadInt32();
				for (int j = 0; j < items; j++)
					p.ItemIds.Add(r.ReadInt32());
				players.Add(p);
			}
		}

		/// <summary>
		/// A flag for null, then the text.
		/// </summary>
		private static void WriteString(BinaryWriter w, string s)
		{
			w.Write(s != null);
			if (s != null)
				w.Write(s);
		}

		private static string ReadString(BinaryReader r)
		{
			return r.ReadBoolean() ? r.ReadString() : null;
		}
	}
}
