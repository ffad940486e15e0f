/*
 * Static helpers over Win32 and .NET calls. The registry helpers all work under HKEY_CURRENT_USER,
 * and the window-state methods store and read their values through them, one named value per field
 * under a key the caller gives. A download lands in a .part file next to the target and replaces
 * the target only once the transfer has finished, so a failed transfer leaves any earlier file at
 * the target untouched. The privilege code opens this process's token and enables one privilege by
 * name. The remaining methods are independent one-call wrappers.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Drawing = System.Drawing;

namespace Utils
{
	/// <summary>
	/// Threads, the current user's registry, downloads, files and window placement.
	/// </summary>
	public static class WinUtils
	{
		[DllImport("user32.dll")]
		public static extern void mouse_event(int dwFlags, int dx, int dy, int cButtons, int dwExtraInfo);

		#region Privileges
		/// <summary>
		/// Pack = 1 lays the fields out back to back (4 + 8 + 4 = 16 bytes), matching the Win32
		/// TOKEN_PRIVILEGES with one LUID_AND_ATTRIBUTES entry, where the 8-byte LUID directly
		/// follows the count with no padding.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct TokenPrivileges
		{
			/// <summary>
			/// The number of entries that follow; the struct holds room for exactly one, so this
			/// must stay 1.
			/// </summary>
			public int Count;
			/// <summary>
			/// LookupPrivilegeValue writes the LUID straight into this field through its out
			/// parameter.
			/// </summary>
			public long Luid;
			public int Attributes;
		}

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool OpenProcessToken(IntPtr process, int access, out IntPtr token);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool LookupPrivilegeValue(string host, string name, out long luid);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivileges newState, int length, IntPtr previous, IntPtr returnLength);

		[DllImport("kernel32.dll")]
		private static extern IntPtr GetCurrentProcess();

		private const int TOKEN_ADJUST_PRIVILEGES = 0x20;
		private const int TOKEN_QUERY = 0x8;
		private const int SE_PRIVILEGE_ENABLED = 0x2;
		#endregion

		/// <summary>
		/// Turns on the debug privilege for this process, so other processes (the game) can be
		/// read. A failure is only logged.
		/// </summary>
		public static void EnablePrivileges()
		{
			try
			{
				IntPtr token;
				// A failed open returns quietly without logging; only exceptions reach the catch.
				if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token))
					return;
				var privileges = new TokenPrivileges { Count = 1, Attributes = SE_PRIVILEGE_ENABLED };
				// Passing 0 and IntPtr.Zero for the previous-state buffer asks for no copy of the
				// old privilege state.
				if (LookupPrivilegeValue(null, "SeDebugPrivilege", out privileges.Luid))
					AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero);
			}
			catch (Exception e)
			{
				Logger.Log("Unable to enable privileges: " + e.Message);
			}
		}

		/// <summary>
		/// Starts a background thread, which does not keep the program alive.
		/// </summary>
		public static Thread RunThread(ThreadStart start)
		{
			var thread = new Thread(start);
			// IsBackground must be set before Start, and a background thread is ended when the
			// last foreground thread exits.
			thread.IsBackground = true;
			thread.Start();
			return thread;
		}

		public static void DeleteDirectoryAndFiles(string path)
		{
			// Attributes are reset first because Directory.Delete throws
			// UnauthorizedAccessException on a read-only file.
			foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
				File.SetAttributes(file, FileAttributes.Normal);
			Directory.Delete(path, true);
		}

		#region Registry (current user)
		public static object ReadRegValue(string key, string name, object defaultValue)
		{
			// OpenSubKey opens the key read-only and gives null for a missing key, which the next
			// check turns into defaultValue.
			using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(key))
			{
				if (regKey == null)
					return defaultValue;
				// defaultValue is also returned when the key exists but has no value by that name.
				return regKey.GetValue(name, defaultValue);
			}
		}

		public static void WriteRegValue(string key, string name, string value)
		{
			// The cast selects the object overload; without it, this call would resolve to this
			// same method and recurse.
			WriteRegValue(key, name, (object)value);
		}

		public static void WriteRegValue(string key, string name, object value)
		{
			// CreateSubKey opens the key for writing and first creates it, along with any missing
			// parent keys.
			using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(key))
				regKey.SetValue(name, value);
		}

		/// <summary>
		/// Deletes one value of the key; a missing key or value is no error.
		/// </summary>
		public static void DeleteRegKey(string key, string valueName)
		{
			// true opens the key writable, which DeleteValue needs, and false as DeleteValue's
			// second argument suppresses the exception for a missing value.
			using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(key, true))
			{
				if (regKey != null)
					regKey.DeleteValue(valueName, false);
			}
		}
		#endregion

		#region Web
		/// <summary>
		/// Downloads to path (its folder is created); false when the download fails.
		/// </summary>
		public static bool DownloadFile(string url, string path, DownloadProgressChangedEventHandler progress)
		{
			// Example: a path of C:\r\a.lrf downloads into C:\r\a.lrf.part, and C:\r\a.lrf is
			// touched only after the transfer ends.
			string temp = path + ".part";
			try
			{
				// GetFullPath comes first so that a bare file name still yields a folder (the
				// current one) instead of an empty string, which CreateDirectory would reject.
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
				using (var client = new WebClient())
				{
					if (progress != null)
					{
						client.DownloadProgressChanged += progress;
						// The async download is used with a handler because only it raises
						// DownloadProgressChanged. Wait blocks until it ends, and a failure
						// arrives wrapped in an AggregateException, which the catch below also
						// handles.
						client.DownloadFileTaskAsync(url, temp).Wait();
					}
					else
						client.DownloadFile(url, temp);
				}
				// File.Move throws if the target exists, so an older copy is deleted first.
				if (File.Exists(path))
					File.Delete(path);
				File.Move(temp, path);
				return true;
			}
			catch (Exception e)
			{
				Logger.Log("Download failed: " + url + "\n" + e.Message);
				if (File.Exists(temp))
					File.Delete(temp);
				return false;
			}
		}

		public static bool CheckUrlExists(string url)
		{
			try
			{
				var request = (HttpWebRequest)WebRequest.Create(url);
				// HEAD fetches the status and headers without the body.
				request.Method = "HEAD";
				// Status codes of 400 and above mostly surface as a WebException, which the catch
				// turns into false. Other exceptions, such as those from an unparseable URL, reach
				// the caller.
				using (var response = (HttpWebResponse)request.GetResponse())
					return (int)response.StatusCode < 400;
			}
			catch (WebException)
			{
				return false;
			}
		}
		#endregion

		#region Conversion
		public static object ObjectFromString(string value, Type type)
		{
			// The invariant culture makes "1.5" mean one and a half whatever the user's locale is;
			// a string the converter can't parse throws.
			return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
		}

		public static T ParseObj<T>(string value)
		{
			return (T)ObjectFromString(value, typeof(T));
		}
		#endregion

		#region Window state
		public static void SaveWindowState(string state, Drawing.Point pos, Drawing.Size size, bool visible, string regKey)
		{
			// state and visible are stored as strings (visible as "True" or "False"), while the
			// coordinates go through the object overload and are stored as integer (DWORD) values.
			WriteRegValue(regKey, "window_state", state);
			WriteRegValue(regKey, "window_visible", visible.ToString());
			WriteRegValue(regKey, "window_x", pos.X);
			WriteRegValue(regKey, "window_y", pos.Y);
			WriteRegValue(regKey, "window_width", size.Width);
			WriteRegValue(regKey, "window_height", size.Height);
		}

		public static Drawing.Size LoadWindowSize(string regKey, Drawing.Size defaultSize)
		{
			// Convert.ToInt32 accepts both a stored DWORD and the int default, and each missing
			// value falls back separately.
			return new Drawing.Size(
				Convert.ToInt32(ReadRegValue(regKey, "window_width", defaultSize.Width)),
				Convert.ToInt32(ReadRegValue(regKey, "window_height", defaultSize.Height)));
		}

		/// <summary>
		/// The stored position comes back as it was saved, with each missing coordinate falling
		/// back separately to the default.
		/// </summary>
		public static Drawing.Point LoadWindowPos(string regKey, Drawing.Point defaultPos, Drawing.Size size)
		{
			return new Drawing.Point(
				Convert.ToInt32(ReadRegValue(regKey, "window_x", defaultPos.X)),
				Convert.ToInt32(ReadRegValue(regKey, "window_y", defaultPos.Y)));
		}
		#endregion
	}
}
