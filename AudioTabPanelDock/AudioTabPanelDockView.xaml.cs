/*
 * Code-behind for the dock view; the constructor only loads its XAML.
 */
namespace AudioTabPanelDock
{
    public partial class AudioTabPanelDockView
    {
        public AudioTabPanelDockView()
        {
            InitializeComponent();
        }
    }
}
