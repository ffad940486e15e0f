/*
 * A list box item that ignores mouse enter and changes when a click selects. An unselected item
 * gets the base press handling on button down. An item that was already selected gets that same
 * handling only on release.
 */
using System.Windows.Controls;
using LOLRecord2.WPF;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Input;

namespace LOLRecord2
{
    public class MyListBoxItem : ListBoxItem
    {
        //when using lazy load then we do not allow any mouse enter selections
        public bool AllowSelection = false;     
        public bool selected = false;

        /// <summary>
        /// Left empty so hovering never reaches the base handler.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            selected = false;
            if (!this.IsSelected)
            {
                selected = true;
                AllowSelection = true;
                base.OnMouseLeftButtonDown(e);
            }
        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // selected is true only when the press already ran the base handling, so each click
            // runs it once.
            if (!selected)
                base.OnMouseLeftButtonDown(e);

            AllowSelection = false;
            selected = false;
        }
    }
}
