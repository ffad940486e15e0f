/*
 * Keeps the static ReplayList in step with the .lrf files in the replay directory and with a saved
 * ReplayFileIndex of known paths. Init replaces any watcher on a different directory, clears the
 * list and starts OpenReplayIndex on another thread. That thread loads indexed files that still
 * exist, drops missing ones, and then lets AddExistingFiles add directory files that the index
 * lacks. After that, watcher events add, rename or remove entries. Rename, delete and lookup paths
 * touch the list through its Dispatcher. Stop disposes the watcher and clears all three static
 * fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using Utils;

namespace LOLRecord2
{
	internal class ReplayFileWatcher
	{
		private static ReplayList replayList;
		private static ReplayFileIndex replayIndex;
		private static FileSystemWatcher watcher;

		public static ReplayList ReplayList
		{
			get { return replayList; }
		}

		/// <summary>
		/// Linear scan that needs both matchID and encryptionKey to match, and returns null when no
		/// entry has both.
		/// </summary>
		public static ReplayFile GetReplay(long matchID, string encryptionKey)
		{
			foreach (ReplayFileData data in replayList.ReplayFiles)
			{
				if (data.Replay.matchID == matchID && data.Replay.encryptionKey == encryptionKey)
					return data.Replay;
			}
			return null;
		}

		public static void Init(ReplayList _replayList)
		{
			// Without a main window, Init does nothing and no watcher is created.
			if (MainWindow.Instance == null)
				return;

			string replayDir = LOLUtils.GetReplayDir();
			if (watcher != null)
			{
				// If the watcher already covers this directory, Init returns here, so the passed
				// list is ignored and nothing is reloaded.
				if (watcher.Path == replayDir)
					return;
				watcher.EnableRaisingEvents = false;
				watcher.Dispose();
			}

			replayList = _replayList;
			replayList.SetView((int)LOLUtils.GetOption("compactView", 0));

			watcher = new FileSystemWatcher();
			try
			{
				// If this assignment fails, Init returns before any handler is wired, so no file
				// changes are tracked until Init runs again.
				watcher.Path = LOLUtils.GetReplayDir();
			}
			catch
			{
				WindowManager.ShowInvalidReplayDirMessage();
				return;
			}

			if (!Directory.Exists(watcher.Path))
				Logger.Log("Invalid replay path: " + watcher.Path);

			watcher.Filter = "*.lrf";
			// The list is emptied before the background load starts, and Init returns before the
			// load fills it.
			replayList.ReplayFiles.Clear();
			WinUtils.RunThread(new ThreadStart(OpenReplayIndex));

			watcher.Renamed += OnRename;
			// Changed is routed to the create handler. For an already indexed file, AddReplay then
			// only calls UpdateReplay instead of adding it twice.
			watcher.Changed += OnCreated;
			watcher.Created += OnCreated;
			watcher.Deleted += OnDeleted;
			watcher.EnableRaisingEvents = true;
		}

		public static void Stop()
		{
			if (watcher != null)
			{
				watcher.EnableRaisingEvents = false;
				watcher.Dispose();
			}
			replayList = null;
			replayIndex = null;
			watcher = null;
		}

		/// <summary>
		/// Scans the directory after the index load. Each name missing from the index is indexed,
		/// loaded and listed, and an indexed name whose file is gone is dropped. The index is saved
		/// once at the end, and a failed save is logged and shown to the user.
		/// </summary>
		private static void AddExistingFiles()
		{
			string[] files = LOLUtils.GetReplayFilenames();
			for (int i = 0; i < files.Length; i++)
			{
				try
				{
					if (!replayIndex.ReplaysNames.Contains(files[i]))
					{
						replayIndex.ReplaysNames.Add(files[i]);
						ReplayFileData data = new ReplayFileData(files[i]);
						try
						{
							// Count is 1 only when the index was empty before this scan and the
							// first new file is converted, so the backup question is asked at most
							// once per scan.
							if (data.WasConverted && replayIndex.ReplaysNames.Count == 1)
							{
								long estSize = 0;
								foreach (string file in files)
								{
									FileInfo info = new FileInfo(file);
									estSize += info.Length;
								}

								if (MainWindow.Instance != null)
								{
									// BeginInvoke runs the dialog on the UI thread without
									// blocking this loop, so later files keep converting while the
									// question is open.
									MainWindow.Instance.Dispatcher.BeginInvoke(new Action(delegate()
									{
										string question = Localization.GetLocString("FirstConvertQuestion", "LOLReplay will now convert all {0} existing replay files to new lrf format\n\nWould you like backups to be saved to {1}\\backup?\n\nThis will take ~{2} MB of space");
										// Integer division gives whole megabytes, e.g. files
										// totalling 2,500,000 bytes show as 2 MB.
										question = string.Format(question, files.Length, LOLUtils.GetReplayDir(), estSize / 1000000L);
										bool? result = LRDialog.Show(MainWindow.Instance, question, Localization.GetLocString("Converting old replays..."), MessageBoxButton.YesNo);
										// Only an explicit No is false; a null result, such as a
										// closed dialog, keeps the backups.
										if (result == false)
										{
											ReplayConverter.SaveBackups = false;
											foreach (string backup in ReplayConverter.Backups)
											{
												if (File.Exists(backup))
													File.Delete(backup);
											}
										}
									}));
								}
							}
						}
						catch (Exception ex)
						{
							Logger.Log(ex.ToString());
						}
						// The file is listed even when the prompt step threw, because the inner
						// try guards only the prompt.
						replayList.AddReplay(data);
					}
					else if (!File.Exists(files[i]))
					{
						replayIndex.ReplaysNames.Remove(files[i]);
					}
				}
				catch (Exception ex)
				{
					Logger.Log(ex.ToString());
				}
			}

			try
			{
				replayIndex.Save();
			}
			catch (Exception ex)
			{
				Logger.Log("Error saving replay index:\n" + ex.ToString());
				WindowManager.ShowInvalidReplayDirMessage();
			}
		}

		/// <summary>
		/// Indexed files that still exist are loaded into a local list and added to the view in one
		/// AddReplays call. Missing paths are gathered and removed after the loop, because removing
		/// inside it would shift the positions that the for loop walks.
		/// </summary>
		private static void OpenReplayIndex()
		{
			replayList.ShowSpinner(true);
			replayIndex = ReplayFileIndex.Open();
			try
			{
				if (replayIndex.ReplaysNames.Count > 0)
				{
					List<ReplayFileData> loaded = new List<ReplayFileData>();
					List<string> missing = new List<string>();
					for (int i = 0; i < replayIndex.ReplaysNames.Count; i++)
					{
						try
						{
							if (File.Exists(replayIndex.ReplaysNames[i]))
							{
								ReplayFileData data = new ReplayFileData(replayIndex.ReplaysNames[i]);
								replayList.AddReplay(data, loaded);
							}
							else
							{
								missing.Add(replayIndex.ReplaysNames[i]);
							}
						}
						catch (Exception ex)
						{
							Logger.Log(ex.ToString());
						}
					}

					if (missing.Count > 0)
					{
						foreach (string name in missing)
							replayIndex.ReplaysNames.Remove(name);
						// A failed save is only logged here; AddExistingFiles saves again and
						// reports it.
						try
						{
							replayIndex.Save();
						}
						catch (Exception ex)
						{
							Logger.Log("Error saving replay index:\n" + ex.ToString());
						}
					}
					replayList.AddReplays(loaded);
				}
				// The spinner covers only the index load; the directory scan that follows adds its
				// files one by one.
				replayList.ShowSpinner(false);
				AddExistingFiles();
			}
			catch (Exception ex)
			{
				Logger.Log("Error opening replay index\n" + ex.ToString());
			}
		}

		/// <summary>
		/// Makes up to five attempts while AddReplay reports a failed load, for example a file
		/// still being written. Each failure sleeps 500 ms, so five failures block this watcher
		/// thread for about 2.5 seconds.
		/// </summary>
		private static void OnCreated(object source, FileSystemEventArgs e)
		{
			Logger.Log("New replay file: " + e.FullPath);
			for (int i = 0; i < 5 && !AddReplay(e.FullPath, true); i++)
			{
				Logger.Log("...");
				Thread.Sleep(500);
			}
		}

		private static void OnRename(object source, RenamedEventArgs e)
		{
			// Renaming a replay to a non-.lrf name is handled as a deletion of the old path.
			if (e.OldFullPath.EndsWith(".lrf") && !e.FullPath.EndsWith(".lrf"))
			{
				DeleteReplay(e.OldFullPath);
				return;
			}

			// Renaming a file to .lrf is handled as a creation, with the same retry limit as
			// OnCreated.
			if (!e.OldFullPath.EndsWith(".lrf") && e.FullPath.EndsWith(".lrf"))
			{
				Logger.Log("New replay file (rename): " + e.FullPath);
				for (int i = 0; i < 5 && !AddReplay(e.FullPath, true); i++)
					Thread.Sleep(500);
				return;
			}

			// Other renames update the index and the matching list entry on the UI thread, and
			// Invoke blocks until that work is done.
			replayList.Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate()
			{
				replayIndex.ReplaysNames.Add(e.FullPath);
				replayIndex.ReplaysNames.Remove(e.OldFullPath);

				bool found = false;
				foreach (ReplayFileData data in replayList.ReplayFiles)
				{
					if (data.Replay.path == e.OldFullPath)
					{
						data.Replay.path = e.FullPath;
						string newName = Path.GetFileNameWithoutExtension(e.Name);
						// If the new file name is just the valid-filename form of the stored name,
						// the stored name is kept, so characters a file name cannot hold are not
						// lost. Otherwise the name follows the file.
						if (newName != LOLUtils.ConvertToValidFilename(data.Replay.name))
							data.Replay.name = Path.GetFileNameWithoutExtension(e.Name);
						// The new path and name are written back to the replay before the row is
						// refreshed.
						data.Replay.Save();
						data.Refresh();
						found = true;
						break;
					}
				}

				if (!found)
				{
					// A replay that this program moved is listed under its new path already and is
					// only refreshed; any other is loaded and added.
					if (!replayList.ReplayFiles.Any(d => d.Replay.path == e.FullPath))
						replayIndex.ReplaysNames.Remove(e.FullPath);
					// The new path was indexed above, so without the Remove, AddReplay would only
					// call UpdateReplay instead of loading the file.
					AddReplay(e.FullPath, true);
				}
			});
		}

		/// <summary>
		/// Returns null when no list exists or a replay subdirectory is set. Otherwise it blocks
		/// until the UI thread finds the first entry with this match and region.
		/// </summary>
		public static ReplayFileData GetReplayFile(string region, long matchID)
		{
			ReplayFileData replayFile = null;
			if (replayList != null && string.IsNullOrEmpty(LOLUtils.ReplaySubDirectory))
			{
				replayList.Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate()
				{
					foreach (ReplayFileData data in replayList.ReplayFiles)
					{
						if (data.Replay.matchID == matchID && data.Replay.region == region)
						{
							replayFile = data;
							break;
						}
					}
				});
			}
			return replayFile;
		}

		/// <summary>
		/// Looks the path up like the match lookup does, but when nothing is found it falls back to
		/// a new ReplayFileData loaded from the path instead of null.
		/// </summary>
		public static ReplayFileData GetReplayFile(string path)
		{
			ReplayFileData replayFile = null;
			if (replayList != null && string.IsNullOrEmpty(LOLUtils.ReplaySubDirectory))
			{
				replayList.Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate()
				{
					foreach (ReplayFileData data in replayList.ReplayFiles)
					{
						if (data.Replay.path == path)
						{
							replayFile = data;
							break;
						}
					}
				});
			}

			if (replayFile == null)
				return new ReplayFileData(path);
			return replayFile;
		}

		private static void OnDeleted(object source, FileSystemEventArgs e)
		{
			Logger.Log("Deleted replay file: " + e.FullPath);
			DeleteReplay(e.FullPath);
		}

		private static bool AddReplay(string path)
		{
			return AddReplay(path, false);
		}

		/// <summary>
		/// Returns false only when a path not yet indexed loads with an error, either as a
		/// rejection when checkError is set or after adding it anyway when it is not. An indexed
		/// path is refreshed, and an exception is logged; both return true, which ends the caller's
		/// retries.
		/// </summary>
		private static bool AddReplay(string path, bool checkError)
		{
			try
			{
				if (!replayIndex.ReplaysNames.Contains(path))
				{
					ReplayFileData data = new ReplayFileData(path);
					if (data == null || (data.Error && checkError))
						return false;

					replayIndex.ReplaysNames.Add(path);
					// The index is saved for each file added here, unlike the directory scan,
					// which saves once.
					replayIndex.Save();
					replayList.AddReplay(data);
					return !data.Error;
				}
				replayList.UpdateReplay(path);
			}
			catch (Exception ex)
			{
				Logger.Log(ex.ToString());
			}
			return true;
		}

		/// <summary>
		/// The index entry is removed only if the path is in the list, but the index is saved even
		/// when nothing matched.
		/// </summary>
		private static void DeleteReplay(string path)
		{
			try
			{
				replayList.Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate()
				{
					foreach (ReplayFileData data in replayList.ReplayFiles)
					{
						if (data.Replay.path == path)
						{
							replayList.RemoveReplay(data);
							replayIndex.ReplaysNames.Remove(path);
							break;
						}
					}
				});
				replayIndex.Save();
			}
			catch (Exception ex)
			{
				Logger.Log("Error removing replay from Replay List\n" + ex.ToString());
			}
		}
	}
}
