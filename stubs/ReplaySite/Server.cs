// A stand-in for the replay site that the program talks to at its BaseURL: logins, uploads,
// a page per uploaded replay, the newest version, the item and spell descriptions and plain
// pages for the paths the program opens. It listens on http://127.0.0.1:<port>/ only.
//
// The data folder holds accounts.txt (user:password a line), version.txt ("<version> important"
// or "<version> normal"), item.txt and spell.txt (id<TAB>name<TAB>description a line); they are
// read on every request. Uploads are kept in memory under increasing IDs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace ReplaySite
{
	public class Server
	{
		private class StoredReplay
		{
			public string user;
			public string fileName;
			public byte[] data;
		}

		private readonly string dataDir;
		private readonly HttpListener listener = new HttpListener();
		private readonly object sync = new object();
		private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
		private readonly Dictionary<int, StoredReplay> replays = new Dictionary<int, StoredReplay>();
		private int lastReplayID = 0;
		private string baseURL;

		public Server(string dataDir)
		{
			this.dataDir = dataDir;
		}

		public static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("Usage: ReplaySite.exe <port> [data folder]");
				return 1;
			}
			string dir = args.Length > 1 ? args[1] : Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "sitedata");
			var server = new Server(dir);
			server.Start(port);
			Console.WriteLine("Replay site on http://127.0.0.1:" + port + "/ (data: " + dir + "); Enter stops it.");
			Console.ReadLine();
			server.Stop();
			return 0;
		}

		public void Start(int port)
		{
			baseURL = "http://127.0.0.1:" + port;
			listener.Prefixes.Add(baseURL + "/");
			listener.Start();
			var thread = new Thread(Listen);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		private void Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(state => Handle((HttpListenerContext)state), context);
			}
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath;
			try
			{
				if (path == "/api/login" && request.HttpMethod == "POST")
					Login(context);
				else if (path == "/api/upload" && request.HttpMethod == "POST")
					Upload(context);
				else if (path == "/api/version")
					Version(context);
				else if (path.StartsWith("/api/descriptions/"))
					Descriptions(path.Substring("/api/descriptions/".Length), context);
				else if (path.StartsWith("/replays/"))
					ReplayPage(path.Substring("/replays/".Length), context);
				else if (path == "/" || path == "/TOP10" || path == "/Help" || path == "/account/register/"
					|| path == "/download/" || path.StartsWith("/champions/") || path.StartsWith("/summoners/"))
					Send(context, 200, "text/html", Page(Uri.UnescapeDataString(path), "A page of the replay site stand-in."));
				else
					Send(context, 404, "text/html", Page("Not Found", "No page at " + path));
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				try
				{
					Send(context, 500, "text/plain", e.Message);
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Form fields username and password; a good pair gets {"token":...}, others 403.
		/// </summary>
		private void Login(HttpListenerContext context)
		{
			string body;
			using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				body = reader.ReadToEnd();
			Dictionary<string, string> form = ParseForm(body);
			string user, password, expected;
			form.TryGetValue("username", out user);
			form.TryGetValue("password", out password);
			if (user == null || password == null || !ReadAccounts().TryGetValue(user, out expected) || expected != password)
			{
				Send(context, 403, "application/json", "{\"error\":\"Invalid username or password\"}");
				return;
			}
			string token = Guid.NewGuid().ToString("N");
			lock (sync)
				sessions[token] = user;
			Send(context, 200, "application/json", "{\"token\":\"" + token + "\"}");
		}

		/// <summary>
		/// A multipart file post with ?session=token; answers {"replayID":"n"}, or 401 for an
		/// unknown session.
		/// </summary>
		private void Upload(HttpListenerContext context)
		{
			string user;
			string token = context.Request.QueryString["session"];
			lock (sync)
			{
				if (token == null || !sessions.TryGetValue(token, out user))
				{
					Send(context, 401, "application/json", "{\"error\":\"Not logged in\"}");
					return;
				}
			}
			byte[] body;
			using (var buffer = new MemoryStream())
			{
				context.Request.InputStream.CopyTo(buffer);
				body = buffer.ToArray();
			}
			var replay = new StoredReplay { user = user, fileName = "replay.lrf", data = body };
			ReadFilePart(context.Request.ContentType, replay);
			int id;
			lock (sync)
			{
				id = ++lastReplayID;
				replays[id] = replay;
			}
			Send(context, 200, "application/json", "{\"replayID\":\"" + id + "\"}");
		}

		/// <summary>
		/// Keeps only the file of a multipart body, and its name.
		/// </summary>
		private static void ReadFilePart(string contentType, StoredReplay replay)
		{
			int at = contentType == null ? -1 : contentType.IndexOf("boundary=");
			if (at < 0)
				return;
			string text = Encoding.GetEncoding(28591).GetString(replay.data);
			string boundary = "--" + contentType.Substring(at + "boundary=".Length).Trim('"');
			int start = text.IndexOf(boundary);
			int headersEnd = start < 0 ? -1 : text.IndexOf("\r\n\r\n", start);
			int end = text.LastIndexOf("\r\n" + boundary);
			if (headersEnd < 0 || end < headersEnd)
				return;
			string headers = text.Substring(start, headersEnd - start);
			int name = headers.IndexOf("filename=\"");
			if (name >= 0)
			{
				name += "filename=\"".Length;
				replay.fileName = headers.Substring(name, headers.IndexOf('"', name) - name);
			}
			var file = new byte[end - headersEnd - 4];
			Array.Copy(replay.data, headersEnd + 4, file, 0, file.Length);
			replay.data = file;
		}

		private void Version(HttpListenerContext context)
		{
			string[] parts = File.ReadAllText(Path.Combine(dataDir, "version.txt")).Trim().Split(' ');
			bool important = parts.Length > 1 && parts[1] == "important";
			Send(context, 200, "application/json", "{\"version\":\"" + parts[0] + "\",\"important\":\"" + important.ToString().ToLowerInvariant()
				+ "\",\"url\":\"" + baseURL + "/download/\"}");
		}

		private void Descriptions(string type, HttpListenerContext context)
		{
			if (type != "item" && type != "spell")
			{
				Send(context, 404, "text/plain", "Unknown description type");
				return;
			}
			Send(context, 200, "text/plain", File.ReadAllText(Path.Combine(dataDir, type + ".txt")));
		}

		private void ReplayPage(string idText, HttpListenerContext context)
		{
			int id;
			StoredReplay replay = null;
			lock (sync)
			{
				if (int.TryParse(idText, out id))
					replays.TryGetValue(id, out replay);
			}
			if (replay == null)
				Send(context, 404, "text/html", Page("Not Found", "No replay " + idText));
			else
				Send(context, 200, "text/html", Page("Replay " + id, replay.fileName + ", uploaded by " + replay.user + ", " + replay.data.Length + " bytes"));
		}

		private Dictionary<string, string> ReadAccounts()
		{
			var accounts = new Dictionary<string, string>();
			foreach (string line in File.ReadAllLines(Path.Combine(dataDir, "accounts.txt")))
			{
				int colon = line.IndexOf(':');
				if (colon > 0)
					accounts[line.Substring(0, colon)] = line.Substring(colon + 1);
			}
			return accounts;
		}

		private static Dictionary<string, string> ParseForm(string body)
		{
			var form = new Dictionary<string, string>();
			foreach (string pair in body.Split('&'))
			{
				int equals = pair.IndexOf('=');
				if (equals > 0)
					form[Decode(pair.Substring(0, equals))] = Decode(pair.Substring(equals + 1));
			}
			return form;
		}

		private static string Decode(string text)
		{
			return Uri.UnescapeDataString(text.Replace('+', ' '));
		}

		private static string Page(string title, string text)
		{
			return "<html><head><title>" + WebUtility.HtmlEncode(title) + "</title></head><body><h1>" + WebUtility.HtmlEncode(title)
				+ "</h1><p>" + WebUtility.HtmlEncode(text) + "</p></body></html>";
		}

		/// <summary>
		/// A HEAD request gets the status and headers only.
		/// </summary>
		private static void Send(HttpListenerContext context, int status, string contentType, string text)
		{
			HttpListenerResponse response = context.Response;
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			response.StatusCode = status;
			response.ContentType = contentType + "; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			if (context.Request.HttpMethod != "HEAD")
				response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}
	}
}
