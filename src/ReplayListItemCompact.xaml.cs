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
        }
    }
}
