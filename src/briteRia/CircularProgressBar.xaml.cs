namespace _briteRia
{
    /// <summary>
    /// Busy indicator: a dashed ring that turns once a second while it is shown.
    /// </summary>
    public partial class CircularProgressBar
    {
        public CircularProgressBar()
        {
            InitializeComponent();
        }
    }
}
