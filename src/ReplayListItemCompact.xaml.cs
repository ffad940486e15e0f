using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace LOLRecord2
{
    /// <summary>
    /// The one-line replay list row: map, name, date, length and game type.
    /// </summary>
    public partial class ReplayListItemCompact : ReplayListItemBase
    {
        public ReplayListItemCompact()
        {
            InitializeComponent();
            // Hooked here: XAML on a root of this project's own type binds handlers by exact
            // signature, which the base's OnMouseDown(object, EventArgs) does not have.
            Loaded += OnLoaded;
            MouseDown += OnMouseDown;
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            InitContextMenu();
            // A replay added less than two seconds ago fades in the rest of the way.
            double alpha = ReplayData.Alpha;
            if (alpha < 1)
                BeginAnimation(OpacityProperty, new DoubleAnimation(alpha, 1, TimeSpan.FromSeconds((1 - alpha) * 2)));
        }
    }
}
