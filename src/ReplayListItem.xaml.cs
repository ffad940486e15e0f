using System;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace LOLRecord2
{
    /// <summary>
    /// The detailed replay list row: map, name, date, length, game type, both teams, and the play
    /// and upload buttons.
    /// </summary>
    public partial class ReplayListItem : ReplayListItemBase
    {
        public ReplayListItem()
        {
            InitializeComponent();
            WPF.Localization.LocalizeControl(playButton);
            WPF.Localization.LocalizeControl(uploadButton);
            WPF.Localization.LocalizeControl(cancelButton);
            WPF.Localization.LocalizeControl(viewButton);
        }

        /// <summary>
        /// Upload until the replay is online, then View; progress and Cancel while uploading.
        /// </summary>
        protected override void UpdateButtons()
        {
            bool uploaded = ReplayData.Replay.IsUploaded();
            if (ReplayData.Uploading)
            {
                uploadButton.Visibility = Visibility.Collapsed;
                viewButton.Visibility = Visibility.Collapsed;
                uploadProgress.Visibility = Visibility.Visible;
                cancelButton.Visibility = Visibility.Visible;
            }
            else
            {
                uploadButton.Visibility = uploaded ? Visibility.Collapsed : Visibility.Visible;
                viewButton.Visibility = uploaded ? Visibility.Visible : Visibility.Collapsed;
                uploadProgress.Visibility = Visibility.Collapsed;
                cancelButton.Visibility = Visibility.Collapsed;
                uploadProgress.Value = 0;
            }
        }

        /// <summary>
        /// Called from the upload's thread; at most ten updates a second reach the UI thread.
        /// </summary>
        protected override void UpdateProgress(UploadProgressChangedEventArgs args)
        {
            if ((DateTime.Now - lastUploadTime).TotalMilliseconds < 100)
                return;
            lastUploadTime = DateTime.Now;
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => uploadProgress.Value = args.BytesSent * 100 / args.TotalBytesToSend));
        }
    }
}
