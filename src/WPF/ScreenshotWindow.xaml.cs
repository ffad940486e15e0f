using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using LOLRecorder;

namespace LOLRecord2.WPF {
    /// <summary>
    /// ScreenshotWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ScreenshotWindow {
        /// <summary>
        /// Opens faded in and hands the album the replay's pictures with the chosen index as the
        /// first one shown; the album looks for them again after 100 ms.
        /// </summary>
        public ScreenshotWindow(ReplayFileData data, int currentIndex) {
            InitializeComponent();
            Duration d = new Duration(TimeSpan.FromMilliseconds(500));
            DoubleAnimation animation = new DoubleAnimation(1, d);
            // Animates from the current opacity to 1 over half a second, so the fade-in comes from
            // the opacity the window starts with.
            BeginAnimation(OpacityProperty, animation);
            Album.Init(data, currentIndex, 100);
        }

        private void OnMouseButtonDown(object sender, MouseEventArgs e) {
            // Only a held left button pages forward; any other button closes the window.
            if (e.LeftButton == MouseButtonState.Pressed) {
                Album.ShowNext();
            } else Close();
        }

        private void OnKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                Close();
            } else if (e.Key == Key.Right) {
                Album.ShowNext();
            } else if (e.Key == Key.Left) Album.ShowLast();
        }
    }
}
