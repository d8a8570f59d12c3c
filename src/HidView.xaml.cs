using System.Windows.Controls;

namespace Prism.Modules.Hid
{
    /// <summary>
    /// The HID panel: the link's state and the button that connects or disconnects it.
    /// </summary>
    public partial class HidView : UserControl
    {
        public HidView(MainViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}
