using System.Windows;

namespace GalvoVio
{
    /// <summary>
    /// Interaction logic for WindowBusyIndicator.xaml
    /// </summary>
    public partial class WindowBusyIndicator : Window
    {
        /// <summary>
        /// Borderless fixed-size window, kept off the taskbar and centred on its Owner.
        /// </summary>
        public WindowBusyIndicator()
        {
            InitializeComponent();
        }
    }
}
