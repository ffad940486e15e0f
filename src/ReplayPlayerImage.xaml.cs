/*
 * User control that builds a player's context menu and tooltip only when the handlers first run
 * for an element. The result is stored on that element, so each is created at most once per
 * element and reused afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LOLRecord2
{
    public partial class ReplayPlayerImage : UserControl
    {
        public ReplayPlayerImage()
        {
            InitializeComponent();
        }

        public void ShowContextMenu(object sender, EventArgs args)
        {
            // The menu is built only while none is attached, so later calls keep the existing one.
            if (((FrameworkElement)sender).ContextMenu == null)
            {
                Utils.ReplayPlayer player = ((FrameworkElement)sender).DataContext as Utils.ReplayPlayer;
                ((FrameworkElement)sender).ContextMenu = ReplayFileData.CreatePlayerContextMenu(player);
            }
        }

        public void GeneratePlayerTooltip(object sender, EventArgs args)
        {
            FrameworkElement element = sender as FrameworkElement;
            // A sender that is not a FrameworkElement, or already has a tooltip, is left
            // unchanged.
            if (element != null && element.ToolTip == null)
            {
                Utils.ReplayPlayer player = element.DataContext as Utils.ReplayPlayer;
                element.ToolTip = LOLRecord2.LOLTooltip.GeneratePlayerTooltip(player);
            }
        }
    }
}
