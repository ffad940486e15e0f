/*
 * Window for audio settings, where checking or unchecking the recording checkbox turns the whole
 * settings grid on or off so its controls match the checkbox.
 */
using System.Windows;
using System.Windows.Controls;
using Utils;

namespace LOLRecord2
{
    public partial class AudioSettings : Window
    {
        public AudioSettings()
        {
            InitializeComponent();
        }

        private void RecordingEnabled_Checked(object sender, RoutedEventArgs e)
        {
            this.SettingsGrid.IsEnabled = true;
        }

        private void RecordingEnabled_Unchecked(object sender, RoutedEventArgs e)
        {
            // Disabling the grid disables every control inside it together.
            this.SettingsGrid.IsEnabled = false;
        }
    }
}
