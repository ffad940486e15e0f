/*
 * Places this overlay over a given window, fades it from full opacity to transparent over 400 ms,
 * and then closes it. IsOpen is true from the call to FadeOut until the fade completes.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace LOLRecord2.WPF
{
    public partial class OverlayWindow
    {
        public bool IsOpen;

        public OverlayWindow()
        {
            InitializeComponent();
        }
        
        public void FadeOut(Window element)
        {
            IsOpen = true;

            // Copies the target window's position and rendered size so the overlay lies exactly
            // over it.
            this.Left = element.Left;
            this.Top = element.Top;
            this.Width = element.ActualWidth;
            this.Height = element.ActualHeight;
            this.Show();

            Duration duration = new Duration(TimeSpan.FromMilliseconds(400d));
            DoubleAnimation fadeOut = new DoubleAnimation(1, 0, duration);
            fadeOut.Completed += CloseOverlay;
            BeginAnimation(OpacityProperty, fadeOut);
        }

        private void CloseOverlay(object sender, EventArgs args)
        {
            this.Close();
            IsOpen = false;
        }
    }
}
