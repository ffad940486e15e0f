/*
 * Wraps one replay file as a bindable view model and supplies the list item that displays it. On
 * construction it opens the file and, if that yields nothing, converts it, marking Error when both
 * attempts fail. Changes reported by the wrapped ReplayFile are forwarded as change notices for
 * the derived team, sorting and map properties, so bindings refresh without rebinding. Most
 * getters read Replay directly, so they assume a replay was loaded. Static helpers build item
 * icons and a per-player context menu whose handlers read the player from the clicked element's
 * DataContext. Repair asks the user for a client version and saves it back into the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.ComponentModel;
using Utils;
using System.IO;

namespace LOLRecord2
{
    public class ReplayFileData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public List<ReplayPlayer> SelectedPlayers = new List<ReplayPlayer>();

        /// <summary>
        /// Tries a plain open first; an IOException ends construction at once with Error set and no
        /// conversion attempt.
        /// </summary>
        public ReplayFileData(String filename)
        {
            try
            {
                Replay = ReplayFile.Open(filename, false);
            }
            catch (IOException ex)
            {
                Error = true;
                Logger.Log("IO Error opening replay: " + filename + "\n" + ex.StackTrace);
                return;
            }
            catch (Exception e)
            {
                // Other failures are only logged: Error stays false and Replay stays null, so
                // control falls through to the conversion attempt below.
                Logger.Log("Error opening replay: " + filename + "\n" + e.ToString());
            }

            // A null Replay here means the file could not be read as is, so it is handed to
            // ReplayConverter and WasConverted records that.
            if (Replay == null)
            {
                WasConverted = true;
                // MainWindow.Instance is checked on both sides so conversion still runs when no
                // main window exists; the spinner is cleared after conversion whether or not it
                // succeeded.
                if (MainWindow.Instance != null)
                {
                    MainWindow.Instance.ShowSpinner(true);
                    MainWindow.Instance.SetStatus(Localization.GetLocString("Converting replay..."));
                }
                Replay = ReplayConverter.ConvertReplay(filename, true);
                if (MainWindow.Instance != null)
                {
                    MainWindow.Instance.SetStatus("");
                    MainWindow.Instance.ShowSpinner(false);
                }
            }

            // Error is set only when both the open and the conversion produced nothing.
            if (Replay == null)
                Error = true;
        }

        /// <summary>
        /// Handler attached by the Replay setter; maps raw ReplayFile property names onto this
        /// wrapper's derived property names so bound views re-query them.
        /// </summary>
        public void OnReplayPropertyChanged(object o, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "players")
            {
                UpdateProperty("Team1Players");
                UpdateProperty("Team2Players");
                UpdateProperty("SortedTeam1Players");
                UpdateProperty("SortedTeam2Players");
            }

            if (e.PropertyName == "map")
                UpdateProperty("MapImage");
        }

        /// <summary>
        /// Raises change notices for every derived property at once, for callers that changed
        /// several things or swapped Replay.
        /// </summary>
        public void UpdateProperties()
        {
            UpdateProperty("MapImage");
            UpdateProperty("Team1Players");
            UpdateProperty("Team2Players");
            UpdateProperty("SortedTeam1Players");
            UpdateProperty("SortedTeam2Players");
            UpdateProperty("Replay");
            UpdateProperty("LengthString");
            UpdateProperty("GameTypeString");
        }

        public void UpdateProperty(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private ReplayFile replay;
        public ReplayFile Replay
        {
            get { return replay; }
            // Unhooks the old replay before hooking the new one, so a replaced ReplayFile no
            // longer pushes change notices into this wrapper and no handler is attached twice.
            set
            {
                if (replay != null)
                    replay.PropertyChanged -= OnReplayPropertyChanged;
                replay = value;
                if (replay != null)
                    replay.PropertyChanged += OnReplayPropertyChanged;
            }
        }

        public bool WasConverted { get; set; }

        public bool Uploading { get; set; }

        public bool Error { get; set; }

        /// <summary>
        /// Team 1 is every player whose team is not 2, so players with any other team value land
        /// here; a new list is built on each read.
        /// </summary>
        public List<ReplayPlayer> Team1Players
        {
            get
            {
                List<ReplayPlayer> players = new List<ReplayPlayer>();

                if (Replay != null)
                {
                    for (int i = 0; i < Replay.players.Count; i++)
                    {
                        if (Replay.players[i].team != 2)
                            players.Add(Replay.players[i]);
                    }
                }

                return players;
            }
        }

        public List<ReplayPlayer> Team2Players
        {
            get
            {
                List<ReplayPlayer> players = new List<ReplayPlayer>();

                if (Replay != null)
                {
                    for (int i = 0; i < Replay.players.Count; i++)
                    {
                        if (Replay.players[i].team == 2)
                            players.Add(Replay.players[i]);
                    }
                }

                return players;
            }
        }

        /// <summary>
        /// Orders by score descending: for x = 300 and y = 500 it returns 200, so x sorts after y.
        /// </summary>
        static int ComparePlayers(ReplayPlayer x, ReplayPlayer y)
        {
            return y.totalPlayerScore - x.totalPlayerScore;
        }

        /// <summary>
        /// Sorting applies only to Dominion replays; otherwise players keep their order in
        /// Replay.players. The sort is safe because Team2Players returns a fresh list.
        /// </summary>
        public List<ReplayPlayer> SortedTeam2Players
        {
            get
            {
                List<ReplayPlayer> players = Team2Players;
                if (IsDominion)
                    players.Sort(new Comparison<ReplayPlayer>(ComparePlayers));
                return players;
            }
        }

        public List<ReplayPlayer> SortedTeam1Players
        {
            get
            {
                List<ReplayPlayer> players = Team1Players;
                if (IsDominion)
                    players.Sort(new Comparison<ReplayPlayer>(ComparePlayers));
                return players;
            }
        }

        /// <summary>
        /// Judged from the first player only; an empty player list or a null Replay counts as
        /// having no scores.
        /// </summary>
        public bool HasScores
        {
            get
            {
                if (Replay != null && Replay.players.Count > 0)
                    return !Replay.players[0].LimitedData;
                return false;
            }
        }

        /// <summary>
        /// A replay tagged with the All game mode falls back to the map number: map 8 with scores
        /// counts as Dominion, and IsClassic below takes the other maps.
        /// </summary>
        public bool IsDominion
        {
            get
            {
                if (Replay != null)
                {
                    return (Replay.gameMode == ReplayFile.GameMode.Dominion) ||
                        (Replay.gameMode == ReplayFile.GameMode.All && HasScores && Replay.map == 8);
                }
                return false;
            }
        }

        public bool IsClassic
        {
            get
            {
                if (Replay != null)
                {
                    return (Replay.gameMode == ReplayFile.GameMode.Classic) ||
                        (Replay.gameMode == ReplayFile.GameMode.All && HasScores && Replay.map != 8);
                }
                return false;
            }
        }

        DateTime itemCreationTime = DateTime.Now;

        /// <summary>
        /// Fades in from 0 at creation, rising 0.5 per second, so it is 0.4 after 0.8 s and reaches
        /// 1 at 2 s.
        /// </summary>
        public double Alpha
        {
            get
            {
                return Math.Min(1.0, (DateTime.Now - itemCreationTime).TotalSeconds * .5);
            }
        }

        /// <summary>
        /// Appends the region in upper case when one is present, for example a version followed by
        /// " NA" for region "na".
        /// </summary>
        public String VersionString
        {
            get
            {
                if (Replay.region == null)
                    return Replay.clientVersion;
                return Replay.clientVersion + " " + Replay.region.ToUpper();
            }
        }

        public String LengthString
        {
            get { return Localization.GetLocString("Length:") + " " + Replay.Length.ToString(); }
        }

        public String ShortCreationTimeString
        {
            get { return Replay.Timestamp.ToLocalTime().ToShortDateString(); }
        }

        public String CreationTimeString
        {
            get { return Replay.Timestamp.ToLocalTime().ToString(); }
        }

        /// <summary>
        /// The queue name with an average rating suffix appended when EloString yields one.
        /// </summary>
        public String GameTypeString
        {
            get
            {
                var queueString = Replay.QueueString;
                if (EloString != "")
                    return queueString + EloString;

                return queueString;
            }
        }

        /// <summary>
        /// Sums only positive ratings but divides by the full player count, with integer division:
        /// ratings 1500, 1300, 0, 0 give 2800 / 4 = 700 and the text " ~700elo". No positive rating
        /// gives "".
        /// </summary>
        public String EloString
        {
            get
            {
                if (Replay.players.Count > 0)
                {
                    int eloSum = 0;
                    foreach(ReplayPlayer player in Replay.players)
                    {
                        if(player.elo > 0)
                            eloSum += player.elo;
                    }
                    if (eloSum > 0)
                        return " ~" + (eloSum / Replay.players.Count) + "elo";
                }
                return "";
            }
        }

        /// <summary>
        /// Unknown map numbers give an empty string rather than null.
        /// </summary>
        public String MapString
        {
            get
            {
                switch (Replay.map)
                {
                    case 1:
                    case 2:
                        return "Summoners Rift (5v5)";
                    case 3:
                        return "Proving Grounds";
                    case 4:
                    case 10:
                        return "Twisted Treeline (3v3)";
                    case 8:
                        return "Crystal Scar, Dominion (5v5)";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Matches by account ID first and only then by summoner name, so an account match wins
        /// even if a different player carries the recorded summoner name; null when neither
        /// matches.
        /// </summary>
        public ReplayPlayer MainPlayer
        {
            get {
                foreach (ReplayPlayer player in Replay.players) 
                    if (player.accountID == Replay.accountID) 
                        return player;
                foreach (ReplayPlayer player in Replay.players) 
                    if (player.summoner == Replay.summonerName) 
                        return player;
                return null;
            }
        }

        public bool HasMainPlayer
        {
            get { return (MainPlayer != null); }
        }

        /// <summary>
        /// Several map numbers share one embedded image (1, 2 and 6; 3 and 7; 4 and 10); unknown
        /// maps give null.
        /// </summary>
        public System.Drawing.Image MapImage
        {
            get
            {
                switch (Replay.map)
                {
                    case 1:
                    case 2:
                    case 6:
                        return LOLRecord2.Properties.Resources.map1s;
                    case 3:
                    case 7:
                        return LOLRecord2.Properties.Resources.map3s;
                    case 4:
                    case 10:
                        return LOLRecord2.Properties.Resources.map4s;
                    case 8:
                        return LOLRecord2.Properties.Resources.map8s;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Maps 2 and 6 reuse map 1's file. A cached file in the asset cache directory is returned
        /// at once; otherwise it is downloaded to that path, and null is returned if the download
        /// reports failure or throws.
        /// </summary>
        public String LargeMapImage
        {
            get
            {
                int map = Replay.map;
                if (map == 2)
                    map = 1;
                if (map == 6)
                    map = 1;

                String path = System.IO.Path.Combine(LOLUtils.GetAssetCacheDir(), "maps/" + map + ".png");
                if (System.IO.File.Exists(path))
                    return path;
                try
                {
                    if (WinUtils.DownloadFile("http://assets.replays.example/files/assets/maps/map_" + map + ".jpg", path, null))
                        return path;
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.ToString());
                }
                return null;
            }
        }

        public Process PlayReplay()
        {
            return LOLUtils.PlayReplay(Replay.path);
        }

        public void Refresh()
        {
            if (Replay != null)
                Replay.UpdateProperty("name");
        }

        /// <summary>
        /// Builds one 24-pixel-wide Image per item ID, decoding each bitmap at that width so
        /// full-size item art is not held in memory.
        /// </summary>
        public static List<Image> GetPlayerItems(ReplayPlayer player)
        {
            List<Image> items = new List<Image>();

            foreach (int item in player.ItemIds)
            {
                Image image = new Image();
                image.Width = 24;
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(Assets.GetItemAssetPath(item));
                bitmap.DecodePixelWidth = 24;  // aggressively save memory
                bitmap.EndInit();
                image.Source = bitmap;
                items.Add(image);
            }
            return items;
        }

        /// <summary>
        /// The player argument only supplies labels and the icon; the click handlers take the
        /// player from the clicked element's DataContext, so the menu must be attached to an
        /// element bound to that same ReplayPlayer.
        /// </summary>
        public static ContextMenu CreatePlayerContextMenu(ReplayPlayer player)
        {
            ContextMenu ctx = new ContextMenu();
            MenuItem filterChampItem = new MenuItem();
            MenuItem filterSummonerItem = new MenuItem();
            MenuItem filterSummonerAsChampItem = new MenuItem();

            filterChampItem.Header = String.Format(Localization.GetLocString("Find all replays with {0}"), player.ChampionDisplayName);
            Image icon = new Image();
            icon.Width = 20;
            icon.Height = 20;

            icon.Source = new BitmapImage(new Uri(player.IconPath));
            filterChampItem.Icon = icon;
            filterChampItem.Click += new RoutedEventHandler(OnFilterChamp);

            filterSummonerItem.Header = String.Format(Localization.GetLocString("Find all replays with {0}"), player.summoner);
            filterSummonerItem.Click += new RoutedEventHandler(OnFilterSummoner);

            filterSummonerAsChampItem.Header = String.Format(Localization.GetLocString("Find all replays with {0} as {1}"), player.summoner, player.ChampionDisplayName);
            filterSummonerAsChampItem.Click += new RoutedEventHandler(OnFilterSummonerAsChamp);

            ctx.Items.Add(filterChampItem);
            ctx.Items.Add(filterSummonerItem);
            ctx.Items.Add(filterSummonerAsChampItem);
            ctx.Items.Add(new Separator());

            MenuItem browseChampItem = new MenuItem();
            MenuItem browseSummonerItem = new MenuItem();

            browseChampItem.Header = String.Format(Localization.GetLocString("Browse online for replays with {0}"), player.ChampionDisplayName);
            browseChampItem.Click += new RoutedEventHandler(OnBrowseChamp);

            browseSummonerItem.Header = String.Format(Localization.GetLocString("Browse online for replays with {0}"), player.summoner);
            browseSummonerItem.Click += new RoutedEventHandler(OnBrowseSummoner);

            ctx.Items.Add(browseChampItem);
            ctx.Items.Add(browseSummonerItem);

            return ctx;
        }

        /// <summary>
        /// Filters the main list by champion name; does nothing when no main window exists. The
        /// handlers below follow the same pattern with other filter text or browse URLs.
        /// </summary>
        static void OnFilterChamp(object sender, EventArgs args)
        {
            var c = sender as FrameworkElement;
            ReplayPlayer player = c.DataContext as ReplayPlayer;
            if (MainWindow.Instance != null)
                MainWindow.Instance.ApplyFilter(player.ChampionDisplayName);
        }

        static void OnFilterSummoner(object sender, EventArgs args)
        {
            var c = sender as FrameworkElement;
            ReplayPlayer player = c.DataContext as ReplayPlayer;
            if (MainWindow.Instance != null)
                MainWindow.Instance.ApplyFilter(player.summoner);
        }

        static void OnFilterSummonerAsChamp(object sender, EventArgs args)
        {
            var c = sender as FrameworkElement;
            ReplayPlayer player = c.DataContext as ReplayPlayer;
            if (MainWindow.Instance != null)
                MainWindow.Instance.ApplyFilter(player.summoner + " as " + player.ChampionDisplayName);
        }

        static void OnBrowseChamp(object sender, EventArgs args)
        {
            var c = sender as FrameworkElement;
            ReplayPlayer player = c.DataContext as ReplayPlayer;
            if (MainWindow.Instance != null)
                MainWindow.Instance.BrowseTo(LOLUtils.BaseURL + "/champions/" + player.champion);
        }

        static void OnBrowseSummoner(object sender, EventArgs args)
        {
            var c = sender as FrameworkElement;
            ReplayPlayer player = c.DataContext as ReplayPlayer;
            if (MainWindow.Instance != null)
                MainWindow.Instance.BrowseTo(LOLUtils.BaseURL + "/summoners/" + player.summoner);
        }

        /// <summary>
        /// Shows two suggestions, one guessed from the replay date and one from the client hash,
        /// prefills the dialog with the hash-based one, then saves the entered version together
        /// with the hash derived from it. Any exception is logged and leaves the file as it was
        /// unless Save already ran.
        /// </summary>
        public void Repair()
        {
            try
            {
                String version = Replay.clientVersion;

                //start by looking for version
                String dateVersion = LOLUtils.GuessVersion(Replay.Timestamp);
                String hashVersion = LOLUtils.GetVersionFromHash(Replay.clientHash, true);

                //ask for input
                String message = String.Format(Localization.GetLocString("RepairDialogMsg1", "Enter the version this replay is from (Currently: {0}) \n\nBased on date LOL Replay suggests: {1}"), version, dateVersion);
                // The hash suggestion is only shown when the replay carries a hash, though it is
                // still used as the prefilled answer.
                if (!String.IsNullOrEmpty(Replay.clientHash))
                {
                    String hashMsg = Localization.GetLocString("RepairDialogMsg2", "Based on client hash, LOLReplay suggests: {0}");
                    message += "\n" + String.Format(hashMsg, hashVersion);
                }

                InputDialog dlg = new InputDialog(MainWindow.Instance, message, Localization.GetLocString("Enter new replay version"));
                dlg.ResponseText = hashVersion;

                if (dlg.ShowDialog() == true)
                {
                    //validate
                    String versionInput = dlg.ResponseText;
                    String newHash = LOLUtils.GetHashFromVersion(versionInput);
                    if (newHash == null || (!String.IsNullOrEmpty(Replay.clientHash) && Replay.clientHash != "0.0.0.0" && newHash != Replay.clientHash))
                    {
                        message = String.Format(Localization.GetLocString("RepairDialogConfirmation", "Are you sure this replay is from {0}?\nSelecting an incorrect version may prevent this replay from working."), versionInput);
                        if (LRDialog.Show(MainWindow.Instance, message, Localization.GetLocString("Are you sure?"), MessageBoxButton.YesNo) != true)
                            return;
                    }

                    //huge hack to transform 115 patch spectator replays into older-style replays.
                    if (Replay.spectatorMode && LOLUtils.VersionToInt(Replay.replayVersion) < 460544)
                    {
                        try
                        {
                            // Spectator replays below the version threshold are trimmed to 10
                            // players and split by position: with 11 players one is dropped,
                            // indices 0 to 4 become team 1 and 5 to 9 team 2. Failures here are
                            // logged and the version change still proceeds.
                            if (Replay.players.Count > 10)
                                Replay.players.RemoveRange(10, Replay.players.Count - 10);
                            for (int i = 0; i < Replay.players.Count / 2; i++)
                                Replay.players[i].team = 1;
                            for (int i = Replay.players.Count / 2; i < Replay.players.Count; i++)
                                Replay.players[i].team = 2;
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex.ToString());
                        }
                    }

                    // The hash is overwritten with newHash even when it is null, and both are
                    // saved before the result dialog is shown.
                    Replay.clientVersion = versionInput;
                    Replay.clientHash = newHash;
                    Replay.Save();

                    if (version != versionInput)
                    {
                        //indicate that the version has been changed
                        String changedMsg = String.Format(Localization.GetLocString("Replay version has been changed from {0} to {1}"), version, versionInput);
                        LRDialog.Show(MainWindow.Instance, changedMsg, Localization.GetLocString("Version changed"));
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("Error repairing replay:\n" + e.ToString());
            }
        }
    }
}
