/*
 * A WPF list box of replay files, kept newest-first by replay timestamp and handed to
 * ReplayFileWatcher at construction. Its add, update and remove methods move themselves onto the
 * list's dispatcher thread first, so they can be called from other threads. When the selection
 * changes, each item's margins and play button are animated, and the single selected replay is
 * passed to MainWindow for its details pane. The Delete key deletes the selected files after a
 * confirmation dialog, and Enter plays a single selected replay. Dragging passes the selected file
 * paths to MainWindow and turns off hit testing; while hit testing is off, selection changes are
 * undone in OnSelectionChanged.
 */
using LOLRecord2.WPF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using LOLRecorder;
using WPFUtils;
using LOLRecord2;
using Utils;
using System.Collections;
using System.Windows.Threading;
namespace LOLRecord2 {
    /// <summary>
    /// ReplayList
    /// </summary>
    public partial class ReplayList : System.Windows.Controls.ListBox {
        
        /// <summary>
        /// Backs ReplayFiles with a null default; the constructor puts an empty collection in place
        /// before InitializeComponent runs.
        /// </summary>
        public static DependencyProperty ReplayFilesProperty = DependencyProperty.Register("ReplayFiles", typeof(WPFUtils.ObservableCollection<ReplayFileData>), typeof(MainWindow), new UIPropertyMetadata(null));
        
        /// <summary>
        /// Set when Return goes down on this list. Enter plays a replay only if this flag is set,
        /// so a Return press that began elsewhere does nothing.
        /// </summary>
        private bool enterDown;
        private bool draggingItems;
        private ListBoxItem clickedOnItem;
        private System.Windows.Point mouseDownPosition = default(System.Windows.Point);
        private List<ListBoxItem> selectedItems = new List<ListBoxItem>();
        
        public ReplayList() {
            // The collection must exist before the watcher is started, because the watcher is
            // given this list.
            ReplayFiles = new WPFUtils.ObservableCollection<ReplayFileData>();
            InitializeComponent();
            ReplayFileWatcher.Init(this);
        }
        
        /// <summary>
        /// Stops the file watcher when this list is finalized.
        /// </summary>
        ~ReplayList() {
            ReplayFileWatcher.Stop();
        }
        
        public WPFUtils.ObservableCollection<ReplayFileData> ReplayFiles {
            get { return (WPFUtils.ObservableCollection<ReplayFileData>)GetValue(ReplayFilesProperty); }
            set { SetValue(ReplayFilesProperty, value); }
        }
        
        public bool DetailsEnabled {
            // True when the host window is wider than MainWindow.MaxReplayWidth. Parent must be a
            // Window; otherwise the cast throws.
            get { return ((Window)Parent).Width > MainWindow.MaxReplayWidth; }
        }
        
        public void UploadReplay(object sender, EventArgs args) {
        }
        
        public void AddReplay(ReplayFileData replayFile) {
            // Calls from other threads re-run synchronously on the dispatcher thread at Send
            // priority, so the caller waits until the item has been inserted.
            if (Thread.CurrentThread != Dispatcher.Thread) {
                Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() => AddReplay(replayFile)));
                return;
            }
            AddReplay(replayFile, ReplayFiles);
        }
        
        public void UpdateReplay(string path) {
            if (Thread.CurrentThread != Dispatcher.Thread) {
                Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() => UpdateReplay(path)));
                return;
            }
            // The loop does not stop at the first match, so every entry with this path is
            // reloaded. If Open returns null, the old data is kept; exceptions are logged and the
            // loop continues.
            foreach (ReplayFileData data in ReplayFiles) {
                if (data.Replay.path == path) {
                    Utils.Logger.Log("Updating Replay:\n" + path);
                    try {
                        Utils.ReplayFile replay = Utils.ReplayFile.Open(path, false);
                        if (replay != null) {
                            data.Replay = replay;
                            data.UpdateProperties();
                        }
                    } catch (Exception ex) {
                        Utils.Logger.Log("Error updating replay\n" + ex.ToString());
                    }
                }
            }
        }
        
        /// <summary>
        /// Inserts in descending timestamp order without checking the thread, so the caller must
        /// own the collection. Every item must be a ReplayFileData, or the cast below throws.
        /// </summary>
        public void AddReplay(ReplayFileData replayFile, IList collection) {
            if (replayFile == null) {
                Utils.Logger.Log("Attempted to add null ReplayFile");
                return;
            }
            if (replayFile.Replay == null) {
                Utils.Logger.Log("Attempted to add null Replay");
                return;
            }
            int index = collection.Count - 1;
            if (index < 0) {
                collection.Add(replayFile);
                return;
            }
            // Walks from the end and inserts just after the last item that is newer. For example,
            // 15 into [30,20,10]: 10 is not newer, 20 is, so 15 goes at index 2, giving
            // [30,20,15,10]. A tie, such as 20 into the same list, lands before the existing 20.
            for (; index >= 0; index--) {
                if (replayFile.Replay.Timestamp < ((ReplayFileData)collection[index]).Replay.Timestamp) {
                    collection.Insert(index + 1, replayFile);
                    return;
                }
            }
            // No item is newer, so the replay becomes the first item.
            collection.Insert(0, replayFile);
        }
        
        public void RemoveReplay(ReplayFileData replayFile) {
            if (Thread.CurrentThread != Dispatcher.Thread) {
                Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() => RemoveReplay(replayFile)));
                return;
            }
            ReplayFiles.Remove(replayFile);
        }
        
        public void AddReplays(List<ReplayFileData> replays) {
            // Always goes through the dispatcher at Normal priority and skips the ordered insert
            // of AddReplay, so the order depends on the list passed in and on AddRange.
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => ReplayFiles.AddRange(replays)));
        }
        
        public void ShowSpinner(bool show) {
            // Does nothing while MainWindow or its spinner is not yet available. Hidden keeps the
            // spinner's layout space, whereas Collapsed would give it up.
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => {
                if (MainWindow.Instance != null && MainWindow.Instance.ReplayLoadingSpinner != null) {
                    if (show) {
                        MainWindow.Instance.ReplayLoadingSpinner.Visibility = Visibility.Visible;
                        return;
                    }
                    MainWindow.Instance.ReplayLoadingSpinner.Visibility = Visibility.Hidden;
                }
            }));
        }
        
        protected override void OnSelectionChanged(SelectionChangedEventArgs e) {
            // Hit testing is off only after a drag has started. Any selection change made during
            // the drag is undone, using each container's selected flag to decide its state.
            if (!IsHitTestVisible) {
                if (e.AddedItems.Count > 0) {
                    ItemContainerGenerator generator = ItemContainerGenerator;
                    if (generator.Status == GeneratorStatus.ContainersGenerated) {
                        for (int i = 0; i < e.RemovedItems.Count; i++) {
                            MyListBoxItem removed = generator.ContainerFromItem(e.RemovedItems[i]) as MyListBoxItem;
                            if (removed.selected) removed.IsSelected = true;
                        }
                        for (int i = 0; i < e.AddedItems.Count; i++) {
                            MyListBoxItem added = generator.ContainerFromItem(e.AddedItems[i]) as MyListBoxItem;
                            if (!added.selected) added.IsSelected = false;
                        }
                    }
                }
                // Marking the change handled and skipping base keeps the change from being passed
                // on.
                e.Handled = true;
                return;
            }
            base.OnSelectionChanged(e);
            ItemContainerGenerator containerGenerator = ItemContainerGenerator;
            if (containerGenerator.Status != GeneratorStatus.ContainersGenerated) return;
            // Containers that have not been generated come back null and are skipped. Only
            // realized items whose first visual child is a Border are animated.
            for (int i = 0; i < Items.Count; i++) {
                ListBoxItem item = containerGenerator.ContainerFromIndex(i) as ListBoxItem;
                if (item != null && VisualTreeHelper.GetChildrenCount(item) != 0) {
                    Border rootBorder = VisualTreeHelper.GetChild(item, 0) as Border;
                    if (rootBorder != null) AnimateItem(item, rootBorder, SelectedItems.Count == 1);
                }
            }
            if (SelectedItems.Count == 1) {
                ReplayFileData data = SelectedItems[0] as ReplayFileData;
                MainWindow.Instance.DisplayReplayDetails(data);
                return;
            }
            // When zero or several items are selected, the details pane is cleared.
            MainWindow.Instance.DisplayReplayDetails(null);
        }
        
        private void AnimateItem(ListBoxItem item, Border rootBorder, bool expand) {
            Duration duration = new Duration(TimeSpan.FromMilliseconds(150d));
            Thickness borderMargin;
            Thickness childMargin;
            // Selected items get a full-width border (0,1,0,1) with a 3-pixel inset for the
            // content, while unselected items get a 3-pixel border margin and no inset. The
            // content therefore stays in place as the border widens.
            if (item.IsSelected) {
                borderMargin = new Thickness(0d, 1d, 0d, 1d);
                childMargin = new Thickness(3d, 0d, 3d, 0d);
                ReplayListItem listItem = WPFHelpers.FindChild<ReplayListItem>(rootBorder);
                if (listItem != null) {
                    // The fade starts from zero only if the button was hidden, so an item that is
                    // already selected does not flicker.
                    if (listItem.playButton.Visibility != Visibility.Visible) listItem.playButton.Opacity = 0d;
                    // This also stretches the margin animations below to 600 ms. Without a
                    // ReplayListItem they run in 150 ms.
                    duration = new Duration(TimeSpan.FromMilliseconds(600d));
                    DoubleAnimation fadeIn = new DoubleAnimation(1d, duration);
                    listItem.playButton.Visibility = Visibility.Visible;
                    listItem.playButton.BeginAnimation(UIElement.OpacityProperty, fadeIn);
                }
            } else {
                borderMargin = new Thickness(3d, 1d, 3d, 1d);
                childMargin = new Thickness(0d, 0d, 0d, 0d);
                ReplayListItem listItem = WPFHelpers.FindChild<ReplayListItem>(rootBorder);
                if (listItem != null && listItem.playButton.Visibility == Visibility.Visible) listItem.playButton.Visibility = Visibility.Collapsed;
            }
            // These animations have no From value, so each starts from the current margin and
            // holds its end value.
            ThicknessAnimation marginAnimation = new ThicknessAnimation(borderMargin, duration);
            rootBorder.BeginAnimation(FrameworkElement.MarginProperty, marginAnimation);
            marginAnimation = new ThicknessAnimation(childMargin, duration);
            rootBorder.Child.BeginAnimation(FrameworkElement.MarginProperty, marginAnimation);
        }
        
        public void DeleteSelection() {
            try {
                string multiMessage = Utils.Localization.GetLocString("DeleteMessage_Multi", "Are you sure you wish to delete all {0} items?");
                Utils.Localization.GetLocString("DeleteMessage_Directory", "Are you sure you want to delete {0} and all files it contains?");
                string singleMessage = Utils.Localization.GetLocString("DeleteMessage_Single", "Are you sure you wish to delete {0}?");
                // The multi-item text is the default, filled with the count, so zero selected
                // items still shows the dialog.
                string message = string.Format(multiMessage, SelectedItems.Count);
                string title = Utils.Localization.GetLocString("Delete Replays?");
                if (SelectedItems.Count == 1) {
                    string singlePath = ((ReplayFileData)SelectedItems[0]).Replay.path;
                    message = string.Format(singleMessage, System.IO.Path.GetFileNameWithoutExtension(singlePath));
                    title = Utils.Localization.GetLocString("Delete?");
                }
                bool? result = LRDialog.Show(MainWindow.Instance, message, title, MessageBoxButton.YesNo);
                if (result == true) {
                    Utils.LOLUtils.GetReplayDir();
                    // Only the files are deleted here; this method does not remove their entries
                    // from ReplayFiles. A failure on one file is logged and shown, and the loop
                    // goes on to the next file.
                    for (int i = 0; i < SelectedItems.Count; i++) {
                        ReplayFileData data = SelectedItems[i] as ReplayFileData;
                        string path = data.Replay.path;
                        try {
                            File.Delete(path);
                        } catch (Exception ex) {
                            Utils.Logger.Log(ex.ToString());
                            LRDialog.Show(MainWindow.Instance, string.Format(Utils.Localization.GetLocString("Unable to delete {0}"), path), Utils.Localization.GetLocString("Access denied"));
                        }
                    }
                }
            } catch (Exception ex) {
                Utils.Logger.Log(ex.ToString());
                LRDialog.Show(Utils.Localization.GetLocString("Error deleting replay"), Utils.Localization.GetLocString("Error"));
            }
        }
        
        private void replayList_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) enterDown = true;
        }
        
        private void replayList_KeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.Delete) {
                DeleteSelection();
                return;
            }
            // The flag is cleared on any Return release, even when the selection count is not one.
            if (e.Key == Key.Return && enterDown) {
                enterDown = false;
                if (SelectedItems.Count == 1) ReplayManager.PlayReplay((ReplayFileData)SelectedItems[0]);
            }
        }
        
        private void replayList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // The position is taken relative to the window root, the same frame ShouldStartDrag
            // uses.
            mouseDownPosition = e.GetPosition(null);
            draggingItems = false;
            clickedOnItem = null;
            // A drag is armed only for a plain click. Ctrl or Shift clicks only change the
            // selection.
            if (Keyboard.Modifiers == ModifierKeys.None) {
                selectedItems.Clear();
                // Walks up the visual tree from the element under the mouse. Clicking empty space
                // leaves this null, which blocks a drag.
                clickedOnItem = (ListBoxItem)WPFHelpers.GetParentDependencyObjectFromVisualTree((DependencyObject)e.MouseDevice.DirectlyOver, typeof(ListBoxItem));
                draggingItems = true;
            }
        }
        
        private void replayList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
        }
        
        private void replayList_PreviewMouseMove(object sender, MouseEventArgs e) {
            if (clickedOnItem != null && draggingItems && ShouldStartDrag(e) && SelectedItems.Count > 0) {
                List<string> files = new List<string>();
                for (int i = 0; i < SelectedItems.Count; i++) {
                    ReplayFileData data = SelectedItems[i] as ReplayFileData;
                    files.Add(data.Replay.path);
                }
                // While a splitter is being moved, draggingItems stays true, so a later move can
                // still start the drag.
                if (!MainWindow.AdjustingSplitter) {
                    MainWindow.Instance.SetDragFiles(files.ToArray());
                    draggingItems = false;
                    new LOLRecord2.WPF.CursorIcon(this);
                    // Switches OnSelectionChanged to its undo path for the rest of the drag.
                    IsHitTestVisible = false;
                }
            }
        }
        
        private bool ShouldStartDrag(MouseEventArgs e) {
            System.Windows.Point position = e.GetPosition(null);
            if (e.LeftButton == MouseButtonState.Pressed) {
                // True when the button is held and the mouse has moved past either system drag
                // threshold. For example, with thresholds of 4, a move of 3 right and 5 down
                // counts.
                if (!(Math.Abs(position.X - mouseDownPosition.X) > SystemParameters.MinimumHorizontalDragDistance)) return Math.Abs(position.Y - mouseDownPosition.Y) > SystemParameters.MinimumVerticalDragDistance;
                return true;
            }
            return false;
        }
        
        protected override DependencyObject GetContainerForItemOverride() {
            // Every item gets a MyListBoxItem container, which OnSelectionChanged casts to.
            return new MyListBoxItem();
        }
        
        private void replayList_MouseUp(object sender, MouseButtonEventArgs e) {
            // Any mouse release over the list hides the change-directory UI in MainWindow.
            MainWindow.Instance.HideChangeDirectory();
        }
        
        public void SetView(int viewType) {
            // The choice is saved before it is applied. A value of 1 picks the compact item, and
            // any other value picks the full one.
            Utils.LOLUtils.SetOption("compactView", viewType);
            FrameworkElementFactory factory;
            if (viewType == 1) factory = new FrameworkElementFactory(typeof(ReplayListItemCompact)); else factory = new FrameworkElementFactory(typeof(ReplayListItem));
            DataTemplate template = new DataTemplate();
            template.VisualTree = factory;
            // Replacing ItemTemplate rebuilds every item's visuals with the new type.
            ItemTemplate = template;
        }
    }
}
