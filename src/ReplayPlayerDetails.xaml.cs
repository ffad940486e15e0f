/*
 * Builds tooltips and a context menu for a replay player's view only when they are first needed.
 * Each handler fills its sender's ToolTip or ContextMenu only while it is still null, so the
 * LOLTooltip or ReplayFileData builder runs once per element. Spell, player and champion data come
 * from this control's DataContext as a ReplayPlayer. Item tooltips read each element's own
 * DataContext as a ReplayItem.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Utils;

namespace LOLRecord2
{
    /// <summary>
    /// Interaction logic for ReplayPlayerDetails.xaml
    /// </summary>
    public partial class ReplayPlayerDetails : UserControl
    {
        
        public ReplayPlayerDetails()
        {
            InitializeComponent();
        }

        private void GenerateSpellTooltip(object sender, System.EventArgs args)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null && element.ToolTip == null)
            {
                ReplayPlayer player = DataContext as ReplayPlayer;
                // Spell1 and Spell2 are matched to the sender by reference, and any other sender
                // gets no tooltip.
                if (sender == Spell1)
                    element.ToolTip = LOLTooltip.GenerateSummonerSpellTooltip(player.spell1);
                if (sender == Spell2)
                    element.ToolTip = LOLTooltip.GenerateSummonerSpellTooltip(player.spell2);
            }
        }

        private void GenerateItemTooltip(object sender, System.EventArgs args)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null && element.ToolTip == null)
            {
                ReplayPlayer.ReplayItem item = element.DataContext as ReplayPlayer.ReplayItem;
                // An ID of zero or less leaves ToolTip null, so the check above passes again on
                // the next event.
                if(item.ID > 0)
                    element.ToolTip = LOLTooltip.GenerateItemTooltip(item.ID, item.Path);
            }
        }

        private void GeneratePlayerTooltip(object sender, System.EventArgs args)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null && element.ToolTip == null)
            {
                ReplayPlayer player = DataContext as ReplayPlayer;
                element.ToolTip = LOLTooltip.GeneratePlayerTooltip(player);
            }
        }

        public void GenerateChampionTooltip(object sender, MouseEventArgs args)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null && element.ToolTip == null)
            {
                ReplayPlayer player = DataContext as ReplayPlayer;
                element.ToolTip = LOLTooltip.GenerateChampionTooltip(player);
            }
        }

        /// <summary>
        /// Unlike the tooltip handlers, this takes the player from the sender's own DataContext,
        /// and it casts the sender directly instead of testing it.
        /// </summary>
        private void ShowContextMenu(object sender, System.EventArgs args)
        {
            if (((FrameworkElement)sender).ContextMenu == null)
            {
                ReplayPlayer player = ((FrameworkElement)sender).DataContext as ReplayPlayer;
                ((FrameworkElement)sender).ContextMenu = ReplayFileData.CreatePlayerContextMenu(player);
            }
        }
    }
}
