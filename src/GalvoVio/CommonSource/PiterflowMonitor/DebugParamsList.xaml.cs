/*
 * Turns a double-click on the custom parameter list into a call to the owner's callback with the
 * single selected row. Any exception on that path, including one thrown inside the callback, is
 * shown in a message box instead of leaving the event handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommonNamespace;

namespace GalvoVio.CommonSource.PiterflowMonitor
{
    /// <summary>
    /// One tab of WindowCategoriesDebugParams: the list of custom parameters. A double-click on a
    /// row hands it to the owner through callOnTryToChangeValue.
    /// </summary>
    public partial class DebugParamsList : UserControl
    {
        internal delegate void TryToChangeValueDelegate(WindowCategoriesDebugParams_Values item);

        /// <summary>
        /// Stays null until the owner assigns it, and until then double-clicks do nothing.
        /// </summary>
        internal TryToChangeValueDelegate callOnTryToChangeValue = null;

        public DebugParamsList()
        {
            InitializeComponent();
        }

        private void List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // With no row or several rows selected the double-click is ignored.
                if (List.SelectedItems.Count == 1)
                {
                    WindowCategoriesDebugParams_Values item = List.SelectedItem as WindowCategoriesDebugParams_Values;
                    // A row of another type fails the as cast and is skipped without a message.
                    if ((item != null) && (callOnTryToChangeValue != null))
                    {
                        callOnTryToChangeValue(item);
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message,
                  StringProvider.GetString("MessageBoxes_Exception"),
                  MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
    }
}
