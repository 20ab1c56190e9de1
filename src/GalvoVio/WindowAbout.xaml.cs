/*
 * About dialog that shows the app name, version, build date and a software identifier, and closes
 * with true on OK or false on Escape.
 */
namespace GalvoVio {
    using System;
    using System.Text;
    using System.Reflection;
    using System.Windows;
    using CommonNamespace;

    public partial class WindowAbout : Window {
        internal WindowAbout() {
            InitializeComponent();
            LabelVersion.Content = String.Format("{0} ({1})",
                                                 App.GetAppVersion(),
                                                 DateFormatter.Date_DDMMYYYY(DateFormatter.GetBuildDateTime(Assembly.GetEntryAssembly())));
            LabelAppName.Content = App.GetAppName();
            // The app id is printed as eight uppercase hex digits, zero padded, so 0x1A2B becomes
            // "00001A2B".
            textSoftwareId.Content = String.Format("{0}={1}",
                StringProvider.GetString("StringSoftwareId"),App.GetAppId().ToString("X8"));
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
        }
        /// <summary>
        /// PreviewKeyDown tunnels from the window down, so Escape is caught before a focused child
        /// can handle it. Setting DialogResult closes a window shown with ShowDialog.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Escape) {
                DialogResult = false;
            }
        }
    }
}
