/*
 * Shows a settings object in a Windows Forms PropertyGrid hosted in this WPF window, where edits
 * go straight to the object. OK and Cancel only set DialogResult, which closes a window opened
 * with ShowDialog, and Defaults hands the object to OnSetDefaults and then refreshes the grid.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace GalvoVio
{
    /// <summary>
    /// Interaction logic for WindowProperties.xaml
    /// </summary>
    public partial class WindowProperties : Window
    {
        private object _object;
        public SetDefaultsDelegate OnSetDefaults = null;
        private System.Windows.Forms.PropertyGrid _propertyGridCtrl = null;
            
        public WindowProperties(string title, object obj)
        {
            InitializeComponent();
            
            _object = obj;
            Title = title;

            try
            {
                // The grid is bound only when the container's child is exactly a PropertyGrid;
                // otherwise it stays null and Defaults skips the refresh. Errors show a warning
                // box and the window still opens.
                if (PropertyGridContainer.Child != null && PropertyGridContainer.Child.GetType() == typeof(System.Windows.Forms.PropertyGrid))
                {
                    _propertyGridCtrl = (System.Windows.Forms.PropertyGrid)PropertyGridContainer.Child as System.Windows.Forms.PropertyGrid;
                    if(_propertyGridCtrl != null)
                        _propertyGridCtrl.SelectedObject = obj;
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        public delegate void SetDefaultsDelegate(object properties);

        private void buttonDefaults_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless a handler is set; the refresh makes the grid show the values
            // the handler changed.
            if(OnSetDefaults != null)
            {
                OnSetDefaults.Invoke(_object);
                if(_propertyGridCtrl != null)
                    _propertyGridCtrl.Refresh();
            }
        }
    }
}
