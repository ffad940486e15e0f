/*
 * Backs the settings dialog. The constructor builds a sample replay for naming previews, fills the
 * controls from stored options through LoadOptions, then fills the language list and hooks live
 * language switching. Naming scheme edits are written to the option store on every keystroke and
 * language picks are applied at once, so after a cancelled dialog CancelSettings must restore the
 * values captured at load time. ApplySettings writes every control back to the option store,
 * validates the naming scheme, updates the startup shortcut and registry entry, and returns the
 * result of setting the replay directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Utils;

namespace LOLRecord2
{
	public partial class OptionsWindow : Window
	{
		/// <summary>
		/// Replaced in the constructor by the current language; CancelSettings compares against it
		/// to decide whether to switch back.
		/// </summary>
		private string initialLanguage = "English";
		/// <summary>
		/// Scheme as stored when LoadOptions ran, before any live edits; CancelSettings writes it
		/// back because NamingScheme_TextChanged overwrites the stored option as the user types.
		/// </summary>
		private string initialNamingScheme;
		/// <summary>
		/// Used as the fallback when no format is stored, and as the reset value when
		/// CheckNamingScheme rejects the entered format.
		/// </summary>
		private static string DEFAULT_REPLAY_FILE_NAME = "<summoner> - <champion>";
		/// <summary>
		/// Sample replay with fixed values; SetReplayName fills its name from the current format so
		/// the dialog can show an example file name.
		/// </summary>
		private ReplayFile previewLRF;

		/// <summary>
		/// Read by LoadOptions to decide whether the dev settings button is shown.
		/// </summary>
		public bool ShowDevSettings
		{
			get {
				return LOLUtils.IsDev;
			}
		}

		/// <summary>
		/// Order matters: the preview replay exists before LoadOptions sets NamingScheme.Text,
		/// which can raise NamingScheme_TextChanged, and LoadOptions runs after InitializeComponent
		/// because it writes to the named controls created there.
		/// </summary>
		public OptionsWindow(Window owner)
		{
			// An owner that is not yet loaded is not used; the window is centred on the screen
			// instead.
			if (owner != null && owner.IsLoaded)
				Owner = owner;
			else
				this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

			InitPreviewLRF();
			LOLUtils.PathPrompts = 0;

			InitializeComponent();

			LoadOptions();

			// Localization waits until the window handle exists; the tooltip's English text is
			// assigned first and then passed through the same localization call.
			SourceInitialized += delegate {
				WPF.Localization.Localize(this);
				NamingSchemeTooltip.Text = "Naming scheme to be used when saving replay files.\nClick for further information and a list\nof all available variables.";
				WPF.Localization.Localize(NamingSchemeTooltip);
			};

			// Languages
			this.initialLanguage = Localization.CurrentLanguage;
			foreach (string lang in Localization.Languages)
				LanguagesComboBox.Items.Add(lang);
			// The handler is attached only after the initial text is set, so preselecting the
			// current language does not trigger a SetLanguage call.
			LanguagesComboBox.Text = this.initialLanguage;
			LanguagesComboBox.SelectionChanged += new SelectionChangedEventHandler(ChangeLanguage);
		}

		// Set up a static ReplayFile for Naming Scheme Previews
		private void InitPreviewLRF()
		{
			// Built once per window; the guard keeps a second call from replacing the sample.
			if (previewLRF == null) {
				previewLRF = new ReplayFile();
				previewLRF.name = "<invalid>";
				previewLRF.path = ".";
				// 1925 seconds gives a length of 32 minutes 5 seconds for previews that show game
				// length.
				previewLRF.Length = TimeSpan.FromSeconds(1925);
				previewLRF.summonerName = "Summoner";
				previewLRF.queueType = "RANKED_SOLO_5x5";
				previewLRF.region = "NA";
				ReplayPlayer player = new ReplayPlayer(1, 1, previewLRF.summonerName, "Champion");
				player.elo = 1200;
				player.eloChange = 50;
				player.kills = 5;
				player.deaths = 4;
				player.assists = 3;
				player.won = true;
				previewLRF.players.Add(player);
			}
		}

		private void ChangeLanguage(object sender, EventArgs e)
		{
			// The language switches immediately rather than on OK; CancelSettings undoes it.
			Localization.SetLanguage(LanguagesComboBox.SelectedItem.ToString());
		}

		/// <summary>
		/// Close the window and return its result
		/// </summary>
		public void CloseOK(object sender, EventArgs e)
		{
			// The DialogResult value is what ShowDialog returns to the caller.
			DialogResult = true;
			Close();
		}

		/// <summary>
		/// Close the window and return its result
		/// </summary>
		public void CloseCancel(object sender, EventArgs e)
		{
			DialogResult = false;
			Close();
		}

		/// <summary>
		/// The caller is expected to call this after a cancelled dialog, because language and
		/// naming scheme changes are applied live.
		/// </summary>
		public void CancelSettings()
		{
			// Written back whether or not the scheme was edited, since typing has already changed
			// the stored option.
			LOLUtils.SetOption("replayNameFormat", this.initialNamingScheme);
			// Reset language if changed
			if (this.initialLanguage != Localization.CurrentLanguage) {
				Localization.SetLanguage(this.initialLanguage);
			}
		}

		#region Common Controls
		private void OnDrag(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Enable dragging the titlebar
			if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
				DragMove();
		}
		#endregion Common Controls

		#region Options Screen Functionality
		/// <summary>
		/// Fills every control from the option store, using the second GetOption argument as the
		/// default when nothing is stored.
		/// </summary>
		private void LoadOptions()
		{
			// file names
			this.LOLPath.Text = LOLUtils.GetExeDir();
			this.ReplayDir.Text = LOLUtils.GetRootReplayDir();
			this.DataDir.Text = LOLUtils.ReplayDataDirectory;
			// ToString is needed because GetOption returns an object; with nothing stored this
			// yields DEFAULT_REPLAY_FILE_NAME.
			this.initialNamingScheme = LOLUtils.GetOption("replayNameFormat", DEFAULT_REPLAY_FILE_NAME).ToString();
			this.NamingScheme.Text = this.initialNamingScheme;
			if (ShowDevSettings)
				this.devSettingsButton.Visibility = Visibility.Visible;

			// Set Values
			try {
				// CheckBoxes
				this.UploadStatsChk.IsChecked = Convert.ToBoolean(LOLUtils.GetOption("uploadStats", false));
				// All checkbox and slider reads share one try block, so a value that fails to
				// convert stops the remaining assignments in that block, leaving those controls at
				// their XAML defaults, and is only logged.
				this.FrapsFixChk.IsChecked = Convert.ToBoolean(LOLUtils.GetOption("frapsFix", false));
				this.ShowHPChk.IsChecked = Convert.ToBoolean(LOLUtils.GetOption("showHP", false));
				this.PreventCursorClippingChk.IsChecked = Convert.ToBoolean(LOLUtils.GetOption("preventCursorClipping", true));
				this.HideOnMinimizeChk.IsChecked = Convert.ToBoolean(LOLUtils.GetOption("hideOnMinimize", false));
				this.HideInSysTrayChk.IsChecked = Convert.ToBoolean(LOLUtils.GetOption("hideInSysTray", true));
				this.NotifyAllUpdatesChk.IsChecked = Convert.ToBoolean(LOLUtils.GetOption("notifyAllUpdates", false));
				this.SpectatorRecordingChk.IsChecked = Convert.ToBoolean(LOLUtils.GetOption("spectatorRecording", true));
				this.RecordSpecModeChk.IsChecked = Convert.ToBoolean(LOLUtils.GetOption("recordSpecMode", true));

				// Sliders
				this.CompressionSlider.Value = Convert.ToDouble(LOLUtils.GetOption("screenshotCompression", "80"));
				this.ScreenshotSizeSlider.Value = Convert.ToDouble(LOLUtils.GetOption("screenshotSize", "4"));
				this.ScreenshotFrequencySlider.Value = Convert.ToDouble(LOLUtils.GetOption("screenshotFrequency", "3"));

				this.RecordBothChk.IsChecked = Convert.ToBoolean(LOLUtils.GetOption("recordBoth", false));
				// RecordBoth and its label are usable only while spectator recording is checked,
				// the same rule SpectatorRecordingChk_Checked applies later.
				this.RecordBothChk.IsEnabled = this.RecordBothLabel.IsEnabled = (this.SpectatorRecordingChk.IsChecked == true);
			} catch (Exception ex) {
				Logger.Log("Error loading options:\n" + ex.ToString());
			}

			// Labels are formatted once the window has loaded, after the slider values above are
			// in place.
			this.Loaded += (delegate { UpdateSliders(); });

			// Startup Shortcut/Registry Key
			string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			string shortcutPath = Path.Combine(commonAppData, @"Microsoft\Windows\Start Menu\Programs\Startup\LOLRecorder.lnk");
			// The checkbox is ticked if either the all-users startup shortcut exists or the Run
			// registry value is non-empty; nothing here unticks it.
			if (File.Exists(shortcutPath))
				StartWithWindowsChk.IsChecked = true;
			try {
				// A failed registry read is ignored, leaving the checkbox as the shortcut check
				// set it.
				string regVal = (string)WinUtils.ReadRegValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "LOLReplay Recorder",null);
				if (!string.IsNullOrEmpty(regVal))
					StartWithWindowsChk.IsChecked = true;
			} catch { }
		}

		/// <summary>
		/// Pops up a dialog to select the directory for an option (ends in Browse).
		/// </summary>
		private void OnBrowse(object sender, EventArgs e)
		{
			// The sender identifies which Browse button was pressed and so which text box supplies
			// the start folder and receives the choice.
			System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
			// New folders can be created for the data and replay directories but not when picking
			// the game directory.
			dialog.ShowNewFolderButton = false;
			if (sender == LOLPathBrowse)
				dialog.SelectedPath = LOLPath.Text;
			else if (sender == DataDirBrowse) {
				dialog.SelectedPath = DataDir.Text;
				dialog.ShowNewFolderButton = true;
			} else if (sender == ReplayDirBrowse) {
				dialog.SelectedPath = ReplayDir.Text;
				dialog.ShowNewFolderButton = true;
			}

			if (sender == LOLPathBrowse)
				dialog.Description = Localization.GetLocString("BrowseToLOLDir", "Please browse to your League of Legends Directory.");
			else if (sender == DataDirBrowse)
				dialog.Description = Localization.GetLocString("BrowseToDataDir", "Please select the directory you would like data\nsuch as cached files and log files to be saved to.");
			else if (sender == ReplayDirBrowse)
				dialog.Description = Localization.GetLocString("BrowseToReplayDir", "Please select the directory you would like replay files to be saved to.");

			// On cancel the text box keeps its previous path.
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				if (sender == LOLPathBrowse)
					LOLPath.Text = dialog.SelectedPath;
				else if (sender == DataDirBrowse)
					DataDir.Text = dialog.SelectedPath;
				else if (sender == ReplayDirBrowse)
					ReplayDir.Text = dialog.SelectedPath;
			}
		}

		/// <summary>
		/// Apply settings from the options screen.
		/// </summary>
		public bool ApplySettings()
		{
			// Writes each control to the option store; sliders are stored truncated to int, so 3.0
			// is saved as 3.
			LOLUtils.SetEXEPath(this.LOLPath.Text);
			LOLUtils.SetOption("replayNameFormat", NamingScheme.Text);
			// An empty data directory box leaves the current data directory unchanged.
			if (this.DataDir.Text != "")
				LOLUtils.ReplayDataDirectory = this.DataDir.Text;

			LOLUtils.SetOption("uploadStats", this.UploadStatsChk.IsChecked);
			LOLUtils.SetOption("showHP", ShowHPChk.IsChecked);
			LOLUtils.SetOption("preventCursorClipping", this.PreventCursorClippingChk.IsChecked);
			LOLUtils.SetOption("hideOnMinimize", this.HideOnMinimizeChk.IsChecked);
			LOLUtils.SetOption("hideInSysTray", this.HideInSysTrayChk.IsChecked);
			LOLUtils.SetOption("screenshotCompression", (int)this.CompressionSlider.Value);
			LOLUtils.SetOption("screenshotSize", (int)this.ScreenshotSizeSlider.Value);
			LOLUtils.SetOption("notifyAllUpdates", this.NotifyAllUpdatesChk.IsChecked);
			LOLUtils.SetOption("recordSpecMode", this.RecordSpecModeChk.IsChecked);
			LOLUtils.SetOption("spectatorRecording", this.SpectatorRecordingChk.IsChecked);

			LOLUtils.SetOption("screenshotFrequency", (int)this.ScreenshotFrequencySlider.Value);
			LOLUtils.SetOption("recordBoth", this.RecordBothChk.IsChecked);

			// Writes the scheme again and validates it; an invalid scheme is replaced by the
			// default in both the text box and the option store.
			CheckNamingScheme();
			// Unchecked removes the option rather than storing false, so LoadOptions later falls
			// back to its default of false.
			if (FrapsFixChk.IsChecked == true)
				LOLUtils.SetOption("frapsFix", true);
			else
				LOLUtils.DeleteOption("frapsFix");

			// startup shortcut/registry key
			string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			string shortcutPath = Path.Combine(commonAppData, @"Microsoft\Windows\Start Menu\Programs\Startup\LOLRecorder.lnk");
			try {
				// Remove shortcut
				if (File.Exists(shortcutPath)) {
					// The shortcut is only removed when the box is unticked; a failure here is
					// shown to the user.
					if (StartWithWindowsChk.IsChecked == false)
						File.Delete(shortcutPath);
				}
			} catch {
				LRDialog.Show("Error removing startup shortcut:\n" + shortcutPath, Localization.GetLocString("Error"));
			}
			try {
				// add reg key when there is no startup shortcut
				if (!File.Exists(shortcutPath) && StartWithWindowsChk.IsChecked == true) {
					// The executable path is quoted so a path with spaces stays one argument,
					// followed by -minimize.
					string regVal = "\"" + System.Windows.Forms.Application.ExecutablePath + "\" -minimize";
					Utils.WinUtils.WriteRegValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "LOLReplay Recorder", regVal);
				}

				// When unticked, both the Run value and any remaining shortcut are removed; a
				// second shortcut deletion failure is only logged.
				if (StartWithWindowsChk.IsChecked == false) {
					// remove reg key
					Utils.WinUtils.DeleteRegKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "LOLReplay Recorder");

					// remove startup shortcut
					try {
						if (File.Exists(shortcutPath))
							File.Delete(shortcutPath);
					} catch (Exception ex) {
						Logger.Log("Error deleting startup shortcut: " + ex.ToString());
					}
				}
			} catch (Exception ex) {
				LRDialog.Show(Localization.GetLocString("Error adding LOLReplay to windows startup:") + "\n\n" + ex.ToString(), Localization.GetLocString("Error"));
			}

			// Applied last, so its result is the method's return value regardless of the steps
			// above.
			return LOLUtils.SetReplayDir(this.ReplayDir.Text);
		}

		/// <summary>
		/// Shows the Naming Scheme window on button click
		/// </summary>
		private void ShowNamingScheme(object sender, EventArgs e)
		{
			// Process.Start hands the address to the shell, which opens it in the default browser.
			Process.Start("http://www.recorder-home.example/replay_naming_options/");
		}

		/// <summary>
		/// Hides the Naming Scheme window when another window is selected
		/// </summary>
		private void HideNamingScheme(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Checks if naming scheme is valid, and notifies user if it's not.
		/// </summary>
		/// <returns>true if the Naming Scheme is valid</returns>
		private bool CheckNamingScheme()
		{
			// SetReplayName reads the stored format, so the option is written before the test; an
			// empty name for a replay with only a summoner name counts as invalid.
			LOLUtils.SetOption("replayNameFormat", NamingScheme.Text);
			if (LOLUtils.SetReplayName(new ReplayFile { summonerName = "Test" }) != "")
				return true;
			// Invalid Naming Scheme, notify user then reset to default
			LRDialog.Show(
				MainWindow.Instance,
				Localization.GetLocString("InvalidNamingSchemeMsg",
				"Invalid naming scheme.  \r\nEnsure the name does not contain any illegal characters."),
				Localization.GetLocString("Invalid filename"),
				MessageBoxButton.OK,
				MessageBoxImage.Hand);
			// Resetting the text also resets the stored option, so ApplySettings continues with
			// the default scheme.
			NamingScheme.Text = DEFAULT_REPLAY_FILE_NAME;
			LOLUtils.SetOption("replayNameFormat", NamingScheme.Text);
			return false;
		}
		#endregion

		#region Screenshot Options
		/// <summary>
		/// Initially calls the update functions to format slider labels.
		/// </summary>
		private void UpdateSliders()
		{
			// Only the size and frequency sliders have value labels that are formatted here.
			UpdateScreenshotSizeSlider();
			UpdateScreenshotFrequencySlider();
		}

		/// <summary>
		/// Updates the Screenshot Frequency slider if it's loaded.
		/// </summary>
		private void UpdateScreenshotFrequencySlider()
		{
			// ValueChanged can fire while InitializeComponent is still assigning named elements,
			// so the slider or its label may still be null.
			if (ScreenshotFrequencySlider != null && ScreenshotFrequencyValue != null) {
				// Labels are reset to white first; a frequency of 0 greys out size and quality
				// because they have no effect without screenshots.
				ScreenshotSizeLabel.Foreground = Brushes.White;
				ScreenshotQualityLabel.Foreground = Brushes.White;
				string minutesStr = Localization.GetLocString("ScreenshotFreq", "~ Every {0} min");
				// Values are compared as exact doubles: 2, 3 and 4 map to 8, 6 and 4 minutes, and
				// any other value keeps the previous label.
				if (ScreenshotFrequencySlider.Value == 0) {
					ScreenshotFrequencyValue.Content = Localization.GetLocString("ScreenshotFreq_None", "None");
					ScreenshotSizeLabel.Foreground = Brushes.Gray;
					ScreenshotQualityLabel.Foreground = Brushes.Gray;
				} else if (ScreenshotFrequencySlider.Value == 1) {
					ScreenshotFrequencyValue.Content = Localization.GetLocString("ScreenshotFreq_Loading", "Loading Screen\nOnly");
				} else if (ScreenshotFrequencySlider.Value == 2) {
					ScreenshotFrequencyValue.Content = string.Format(minutesStr, 8);
				} else if (ScreenshotFrequencySlider.Value == 3) {
					ScreenshotFrequencyValue.Content = string.Format(minutesStr, 6);
				} else if (ScreenshotFrequencySlider.Value == 4) {
					ScreenshotFrequencyValue.Content = string.Format(minutesStr, 4);
				}
			}
		}
		/// <summary>
		/// Updates the Screenshot Size slider if it's loaded.
		/// </summary>
		private void UpdateScreenshotSizeSlider()
		{
			if (ScreenshotSizeSlider != null && ScreenshotSizeValue != null) {
				// Steps 1 to 5 show a width only, e.g. 4 shows "1280x"; 6 shows the localized
				// "Max", and other values keep the previous label.
				if (ScreenshotSizeSlider.Value == 1)
					ScreenshotSizeValue.Content = "640x";
				else if (ScreenshotSizeSlider.Value == 2)
					ScreenshotSizeValue.Content = "800x";
				else if (ScreenshotSizeSlider.Value == 3)
					ScreenshotSizeValue.Content = "1024x";
				else if (ScreenshotSizeSlider.Value == 4)
					ScreenshotSizeValue.Content = "1280x";
				else if (ScreenshotSizeSlider.Value == 5)
					ScreenshotSizeValue.Content = "1440x";
				else if (ScreenshotSizeSlider.Value == 6)
					ScreenshotSizeValue.Content = Localization.GetLocString("ScreenshotSizeMax", "Max");
			}
		}
		private void ScreenshotSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			UpdateScreenshotSizeSlider();
		}
		#endregion

		private void TranslationDesc_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Process.Start("http://www.recorder-home.example/localization/");
		}

		/// <summary>
		/// Updates the naming scheme preview when the text changes
		/// </summary>
		private void NamingScheme_TextChanged(object sender, TextChangedEventArgs e)
		{
			// SetReplayName reads the format from the stored option, so the option is written
			// before the preview is built. It therefore changes on every keystroke, not only on
			// OK; CancelSettings restores it.
			LOLUtils.SetOption("replayNameFormat", NamingScheme.Text);
			// Rebuilds previewLRF.name from the format just stored.
			LOLUtils.SetReplayName(previewLRF);
			this.namingSchemePreview.Content = previewLRF.name;
		}

		private void ScreenshotFrequencySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			UpdateScreenshotFrequencySlider();
		}

		private void SpectatorRecordingChk_Checked(object sender, RoutedEventArgs e)
		{
			// Keeps RecordBoth and its label enabled only while spectator recording is checked,
			// matching LoadOptions.
			this.RecordBothChk.IsEnabled = (this.SpectatorRecordingChk.IsChecked == true);
			this.RecordBothLabel.IsEnabled = (this.SpectatorRecordingChk.IsChecked == true);
		}

		private void devSettingsButton_Click(object sender, RoutedEventArgs e)
		{
			// Shown modeless, so each click opens another instance.
			DevSettings settings = new DevSettings();
			settings.Show();
		}
	}
}
