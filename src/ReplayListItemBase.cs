/*
 * Base list item for one replay, bound through its DataContext to a ReplayFileData. On load it
 * builds a context menu once, lets subclasses refresh their buttons and fades in newly added
 * replays. Menu and button handlers delegate to ReplayFileData, ReplayManager and ReplayServer for
 * playing, renaming, deleting, repairing and uploading. Upload state is kept in
 * ReplayData.Uploading: set when an upload starts and cleared from the completion callback on this
 * element's dispatcher. A second mouse press within 250 ms plays the replay.
 */
using System;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Utils;
using WPFUtils;

namespace LOLRecord2
{
    public class ReplayListItemBase : Grid
    {
        /// <summary>
        /// Static, so the double-click interval is measured from the last press on any item, not
        /// just this one.
        /// </summary>
        protected static DateTime lastClickTime = DateTime.MinValue;
        /// <summary>
        /// Reset to MinValue when an upload completes.
        /// </summary>
        protected DateTime lastUploadTime = DateTime.MinValue;

        public ReplayListItemBase()
        {
            // Hooked here: XAML on a root of this project's own type binds handlers by exact
            // signature, which OnMouseDown(object, EventArgs) does not have.
            Loaded += OnLoaded;
            MouseDown += OnMouseDown;
        }

        /// <summary>
        /// Builds the menu and the buttons; a replay added less than two seconds ago fades in the
        /// rest of the way.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            InitContextMenu();
            UpdateButtons();
            double alpha = ReplayData.Alpha;
            // The animation length finishes the fade on the same schedule as Alpha: alpha 0.4
            // gives a 1.2 second animation from 0.4 to 1.
            if (alpha < 1)
                BeginAnimation(OpacityProperty, new DoubleAnimation(alpha, 1, TimeSpan.FromSeconds((1 - alpha) * 2)));
        }

        /// <summary>
        /// Hook passed to ReplayServer as the progress callback; subclasses override it to show
        /// progress.
        /// </summary>
        protected virtual void UpdateProgress(UploadProgressChangedEventArgs args)
        {

        }

        /// <summary>
        /// Hook for subclasses to refresh their buttons; called on load, when an upload starts and
        /// when it completes.
        /// </summary>
        protected virtual void UpdateButtons()
        {
        }

        /// <summary>
        /// Null when the element is not bound to a ReplayFileData; InitContextMenu and most
        /// handlers assume it is set.
        /// </summary>
        public ReplayFileData ReplayData
        {
            get { return DataContext as ReplayFileData; }
        }

        protected void InitContextMenu()
        {
            // Built only once per item, so the uploaded-only entries and the Upload or Re-Upload
            // choice reflect upload state when the menu is first created.
            if (ContextMenu == null)
            {
                ContextMenu = new ContextMenu();

                MenuItem item = new MenuItem();
                item.Header = "Play";
                WPF.Localization.Localize(item);
                item.Click += new RoutedEventHandler(PlayReplay);
                ContextMenu.Items.Add(item);

                item = new MenuItem();
                item.Header = "Rename";
                WPF.Localization.Localize(item);
                item.Click += new RoutedEventHandler(RenameReplay);
                ContextMenu.Items.Add(item);

                item = new MenuItem();
                item.Header = "Delete";
                WPF.Localization.Localize(item);
                item.Click += new RoutedEventHandler(DeleteReplay);
                ContextMenu.Items.Add(item);

                if (ReplayData.Replay.IsUploaded())
                {
                    ContextMenu.Items.Add(new Separator());
                    item = new MenuItem();
                    item.Header = "Copy Link";
                    WPF.Localization.Localize(item);
                    item.Click += new RoutedEventHandler(CopyLink);
                    ContextMenu.Items.Add(item);

                    item = new MenuItem();
                    item.Header = "View in Browser";
                    WPF.Localization.Localize(item);
                    item.Click += new RoutedEventHandler(OpenInBrowser);
                    ContextMenu.Items.Add(item);
                }

                ContextMenu.Items.Add(new Separator());

                item = new MenuItem();
                item.Header = "Repair";
                WPF.Localization.Localize(item);
                item.Click += new RoutedEventHandler(RepairReplay);
                ContextMenu.Items.Add(item);

                item = new MenuItem();
                item.Header = "Upload";

                
                // Localize runs after the header is chosen so the localized text matches the
                // action wired to the click.
                if (ReplayData.Replay.IsUploaded())
                {
                    item.Header = "Re-Upload";
                    item.Click += new RoutedEventHandler(ReUploadReplay);
                }
                else
                    item.Click += new RoutedEventHandler(UploadReplay);
                WPF.Localization.Localize(item);
                ContextMenu.Items.Add(item);
            }
        }

        /// <summary>
        /// Reads the replay from the clicked control's DataContext and copies its server URL;
        /// failures go to an exception report rather than a dialog.
        /// </summary>
        protected void CopyLink(object sender, EventArgs args)
        {
            try
            {
                Control control = sender as Control;
                ReplayFileData data = control.DataContext as ReplayFileData;
                Clipboard.SetText(ReplayServer.GetReplayURL(data.Replay.replayID));
                WindowManager.SetStatus(Localization.GetLocString("CopyLinkMsg", "Copied link to clipboard"));
            }
            catch (System.Exception e)
            {
                Logger.ExceptionReport("Error copying replay shortcut", e);
            }

        }

        /// <summary>
        /// Deletes whatever the enclosing ReplayList has selected, not necessarily this item; does
        /// nothing outside a ReplayList.
        /// </summary>
        protected void DeleteReplay(object sender, EventArgs args)
        {
            ReplayList list = WPFUtils.WPFHelpers.FindAncestor<ReplayList>(this);
            if(list != null)
                list.DeleteSelection();
        }

        public virtual void PlayReplay(object sender, EventArgs args)
        {
            Control control = sender as Control;
            ReplayFileData data = control.DataContext as ReplayFileData;
            ReplayManager.PlayReplay(data);
        }

        public virtual void RepairReplay(object sender, EventArgs args)
        {
            ReplayData.Repair();
        }

        /// <summary>
        /// Runs the reset on this element's dispatcher, so it works whichever thread ReplayServer
        /// invokes the callback on.
        /// </summary>
        protected void OnUploadCompletion()
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
             {
                 lastUploadTime = DateTime.MinValue;
                 ReplayData.Uploading = false;
                 UpdateButtons();
             }));
        }

        /// <summary>
        /// Re-uploads only when the replay's URL no longer exists: the ID is reset to -1 and saved
        /// before a normal upload starts.
        /// </summary>
        public void ReUploadReplay(object sender, EventArgs args)
        {
            if (WinUtils.CheckUrlExists(ReplayServer.GetReplayURL(ReplayData.Replay.replayID)) == false)
            {
                ReplayData.Replay.replayID = -1;
                ReplayData.Replay.Save();
                UploadReplay(sender, args);
            }
            else
            {
                Logger.ShowMessageBox(Localization.GetLocString("AlreadyOnline_Msg", "This replay still exists online, so does not require re-uploading."), Localization.GetLocString("AlreadyOnline_Caption", "Replay already exists"));
            }
        }

        /// <summary>
        /// Marks the replay as uploading and refreshes buttons before starting, so the UI shows the
        /// upload state while ReplayServer works.
        /// </summary>
        public void UploadReplay(object sender, EventArgs args)
        {
            ReplayData.Uploading = true;
            UpdateButtons();
            ReplayServer.Upload(ReplayData.Replay, new ReplayServer.ReplayUploadCallback(OnUploadCompletion), new ReplayServer.UploadProgressCallback(UpdateProgress));
        }

        protected void RenameReplay(object sender, EventArgs args)
        {
            Control control = sender as Control;
            ReplayFileData data = control.DataContext as ReplayFileData;

            try
            {
                if (data != null)
                {
                    InputDialog inputDialog = new InputDialog(MainWindow.Instance, Localization.GetLocString("Enter new replay name:"), Localization.GetLocString("Rename"));

                    // The directory is taken before renaming so the file is moved within its
                    // current folder to a filename built from the new name.
                    string dir = System.IO.Path.GetDirectoryName(data.Replay.path);
                    inputDialog.ResponseText = data.Replay.name;

                    if (inputDialog.ShowDialog() == true)
                    {
                        // Order matters: the name is set, poll files are updated and the replay is
                        // saved before Move changes its path.
                        data.Replay.name = inputDialog.ResponseText;
                        PacketLogger.UpdatePollFiles(data.Replay);
                        data.Replay.Save();
                        data.Replay.Move(LOLUtils.ConvertToValidFilename(dir, inputDialog.ResponseText));

                    }
                }
            }
            catch (ArgumentException ex)
            {
                // ArgumentException is reported as an invalid filename; any other failure gets a
                // generic rename error.
                Logger.Log(ex.ToString());
                LRDialog.Show(String.Format(Localization.GetLocString("Unable to rename replay: {0}"), data.Replay.name) + "\n\n" + Localization.GetLocString("Invalid filename"), Localization.GetLocString("Invalid filename"));
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
                LRDialog.Show(String.Format(Localization.GetLocString("Unable to rename replay: {0}"), data.Replay.name), Localization.GetLocString("Error"));
            }
        }

        /// <summary>
        /// Does nothing when ReplayServer has no upload in progress for this replay.
        /// </summary>
        public void CancelUpload(object sender, EventArgs args)
        {
            ReplayServer.ReplayUpload upload = ReplayServer.GetUpload(ReplayData.Replay);
            if (upload != null)
                upload.Cancel();
        }

        /// <summary>
        /// Only replays with a positive server ID have a page; View opens it in the main window,
        /// OpenInBrowser in the system browser.
        /// </summary>
        public void View(object sender, EventArgs args)
        {
            if (ReplayData.Replay.replayID > 0)
                MainWindow.Instance.BrowseTo(ReplayServer.GetReplayURL(ReplayData.Replay.replayID));
        }

        public void OpenInBrowser(object sender, EventArgs args)
        {
            try
            {
                if (ReplayData.Replay.replayID > 0)
                    System.Diagnostics.Process.Start(ReplayServer.GetReplayURL(ReplayData.Replay.replayID));
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
            }
        }

        /// <summary>
        /// A press within 250 ms of the previous one plays the replay this item is bound to.
        /// </summary>
        protected virtual void OnMouseDown(object sender, EventArgs args)
        {
            TimeSpan deltaT = (DateTime.Now - lastClickTime);
            if (deltaT.TotalMilliseconds < 250)
                ReplayManager.PlayReplay(DataContext as ReplayFileData);
            lastClickTime = DateTime.Now;
        }
    }
}
