/*
 * A WPF user control that shows one replay's details, using the ReplayFileData taken from its
 * DataContext. When loading completes, it localizes the buttons and stat icons and starts the
 * screenshot album. If the replay has data, it also highlights the winning team and places a
 * viewer icon beside the recording player's row. Click handlers advance the album, open the
 * current screenshot in a larger window, or play the replay.
 */
using LOLRecord2.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Utils;

namespace LOLRecord2
{
    /// <summary>
    /// Interaction logic for ReplayDetails.xaml
    /// </summary>
    public partial class ReplayDetails : UserControl
    {
        /// <summary>
        /// Returns null if the DataContext is unset or is not a ReplayFileData; the handlers below
        /// use it without checking.
        /// </summary>
        public ReplayFileData replayData { get { return this.DataContext as ReplayFileData; } }

        public ReplayDetails()
        {
            InitializeComponent();
        }

        void EnlargeScreenshot(object sender, EventArgs args)
        {
            // Opens the window at the album's current index, so the enlarged view starts on the
            // screenshot being shown.
            ScreenshotWindow window = new ScreenshotWindow(replayData, Album.CurrentIndex);
            window.Show();
        }

        void ScreenshotMouseDown(object sender, MouseButtonEventArgs args)
        {
            // Any mouse button press on the screenshot moves the album to its next image.
            Album.ShowNext();
        }

        void PlayReplay(object sender, EventArgs args)
        {
            ReplayManager.PlayReplay(replayData);
        }

        void ShowStats(object sender, EventArgs args)
        {
        }

        void OnLoadComplete(object sender, EventArgs args)
        {
            ReplayFileData data = replayData;
            WPF.Localization.LocalizeControl(PlayButton);
            WPF.Localization.LocalizeControl(goldIcon);
            WPF.Localization.LocalizeControl(minionsIcon);
            WPF.Localization.LocalizeControl(towersIcon);
            WPF.Localization.LocalizeControl(capturesIcon);
            WPF.Localization.LocalizeControl(neutralizeIcon);
            WPF.Localization.LocalizeControl(domScoreIcon);
            WPF.Localization.LocalizeControl(kdaIcon);

            if (data.Replay == null || data.Replay.screenshots == null)
            {
                //Pause for a couple of seconds and re-check for screenshots
                Album.Init(replayData, 0, 2000);
            }
            else
            {
                // The last argument is the delay before re-checking for screenshots: 0 when they
                // are already present, 2000 when they are not.
                Album.Init(replayData, 0, 0);
            }

            // The enlarge button is made visible only when at least one screenshot exists;
            // otherwise it keeps the visibility set in XAML.
            if (data.Replay != null && data.Replay.screenshots != null && data.Replay.screenshots.Count > 0)
            {
                EnlargeScreenshotBtn.Visibility = System.Windows.Visibility.Visible;
            }

            //highlight
            if (data.Replay != null)
            {
                // A negative winningTeam skips all winner highlighting.
                if (data.Replay.winningTeam >= 0)
                {
                    // Opaque dark red glow. Both team elements must carry an
                    // OuterGlowBitmapEffect, or the casts below throw.
                    Color glowColor = Color.FromArgb(255, 165, 21, 5);
                    WinnerHeader.Visibility = System.Windows.Visibility.Visible;
                    // Only 1 selects Team1 as the winner; any other non-negative value makes Team2
                    // the winner.
                    if (data.Replay.winningTeam == 1)
                    {
                        ((System.Windows.Media.Effects.OuterGlowBitmapEffect)Team1.BitmapEffect).GlowColor = glowColor;
                        ((System.Windows.Media.Effects.OuterGlowBitmapEffect)Team1.BitmapEffect).Opacity = 0.6;
                        // Alpha 0x1 of 255 gives the losing team a nearly invisible light fill.
                        Team2.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x1, 0xFF, 0xFF, 0xE0));
                        // Only a Team1 win moves the header 330 up; a Team2 win keeps the margin
                        // set in XAML.
                        WinnerHeader.Margin = new System.Windows.Thickness(0, 0, 0, 330);
                    }
                    else
                    {
                        ((System.Windows.Media.Effects.OuterGlowBitmapEffect)Team2.BitmapEffect).GlowColor = glowColor;
                        ((System.Windows.Media.Effects.OuterGlowBitmapEffect)Team2.BitmapEffect).Opacity = 0.6;
                        Team1.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x1, 0xFF, 0xFF, 0xE0));
                    }
                }

                //Eye of Sauron in the recorder's position to determine POV
                if (!data.Replay.spectatorMode &&
                    !string.IsNullOrEmpty(data.Replay.summonerName))
                {
                    List<ReplayPlayer> team1Sorted = data.SortedTeam1Players;
                    List<ReplayPlayer> team2Sorted = data.SortedTeam2Players;

                    double iconBottom = 0;
                    for (int i = 0; i < team1Sorted.Count; i++)
                    {
                        if (team1Sorted[i].summoner == data.Replay.summonerName)
                        {
                            // Rows are 25 high, and each missing player below six shifts the icon
                            // by half a row. With five players at i=0: 169 - 25 - 12.5 = 131.5.
                            iconBottom = 169 - ((i + 1) * 25) - (6 - team1Sorted.Count) * 25 * 0.5;
                            break;
                        }
                    }
                    // This loop runs even after a Team1 match, so a Team2 match with the same name
                    // overwrites iconBottom.
                    for (int i = 0; i < team2Sorted.Count; i++)
                    {
                        if (team2Sorted[i].summoner == data.Replay.summonerName)
                        {
                            // Same layout on a base of 336. With five players at i=0: 336 - 25 -
                            // 12.5 = 298.5.
                            iconBottom = 336 - ((i + 1) * 25) - (6 - team2Sorted.Count) * 25 * 0.5;
                            break;
                        }
                    }

                    // iconBottom stays 0 when the name matches no player, so the icon stays hidden.
                    if (iconBottom > 0)
                    {
                        ViewerIcon.Visibility = System.Windows.Visibility.Visible;
                        // The left offset of 565 is fixed; only the bottom margin changes to line
                        // the icon up with the player's row.
                        ViewerIcon.Margin = new System.Windows.Thickness(565, 0, 0, iconBottom);
                        // Uses the localized "PovString" format, falling back to the English text,
                        // with the summoner name filled into {0}.
                        ViewerIcon.ToolTip = string.Format(Utils.Localization.GetLocString("PovString", "From {0}'s POV"),
                                                           data.Replay.summonerName);
                    }
                }
            }
        }
    }
}
