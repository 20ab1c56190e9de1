/*
 * Dialog that lists logger items, with a header checkbox that marks or unmarks every item at once
 * and an OK button that closes the dialog with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace GalvoVio
{
    /// <summary>
    /// Логика взаимодействия для WindowLoggerList.xaml
    /// </summary>
    public partial class WindowLoggerList : Window
    {
        ObservableCollection<BrilatoDevice_LoggerListVisualItem> _items;
        
        /// <summary>
        /// Элементы. Работает, если ItemsSource не привязан
        /// </summary>
        public ObservableCollection<BrilatoDevice_LoggerListVisualItem> Items
        {
            get { return _items; }
            // Also binds the list view to the same collection, so items added to or removed from
            // the collection show up in the list.
            set 
            { 
                _items = value;
                listView_Items.ItemsSource = value;
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public WindowLoggerList()
        {
            InitializeComponent();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, and that call then
            // returns true.
            DialogResult = true;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Select(true);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            Select(false);
        }

        /// <summary>
        /// Walks _items directly, so Items must be assigned before the checkbox is used;
        /// ForceUpdate is called on each item after its Chosen flag changes.
        /// </summary>
        private void Select(bool select)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].Chosen = select;
                _items[i].ForceUpdate();
            }
        }
    }
}
