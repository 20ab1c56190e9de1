/*
 * Runs a dialog that collects a list of unique serial numbers, typed one at a time into a text
 * box. Typing restarts a 1.5-second DispatcherTimer; when it fires, or when OK is pressed,
 * OnEditSerial parses the text, clears the box and adds the number to both _serials and the list
 * box. The two delete buttons remove entries from both collections, so they stay in step. The
 * caller reads the result through Serials after the dialog closes with a true result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CommonNamespace;
using System.Windows.Threading;

namespace GalvoVio {
  public partial class WindowGetSerialsArray : Window {
    DispatcherTimer _timer;
    List<uint> _serials;
    /// <summary>
    /// Set while OnEditSerial clears the text box, so the TextChanged event that clearing raises
    /// does not restart the timer.
    /// </summary>
    bool _editSerial;
    /// <summary>
    /// Stays false until Window_Loaded, so text changes made during initialisation do not start the
    /// timer.
    /// </summary>
    bool _loaded;
    private MainWindow _mainWindow;

    public List<uint> Serials {
      get { return _serials; }
    }

    public WindowGetSerialsArray(MainWindow mainWindow, List<uint> serials) {
      _mainWindow = mainWindow;
      // Copies the incoming list, so additions and deletions here do not alter the caller's list;
      // a null argument starts an empty list.
      _serials = new List<uint>();
      if (serials != null) {
        for (int a = 0; a < serials.Count; a++) {
          _serials.Add(serials[a]);
        }
      }

      InitializeComponent();
      for (int a = 0; a < _serials.Count; a++) {
        listBoxSerials.Items.Add(_serials[a]);
      }

      _timer = new DispatcherTimer();
      _timer.Tick += new EventHandler(_timer_Tick);
      // Stopping and starting it on every keystroke means a serial is committed only after 1500 ms
      // without typing.
      _timer.Interval = new TimeSpan(0, 0, 0, 0, 1500);
    }

    private void buttonOk_Click(object sender, RoutedEventArgs e) {
      // Stops a pending tick and commits any text still in the box, so a number typed just before
      // pressing OK is not lost.
      _timer.Stop();
      OnEditSerial();
      if (_serials.Count > 0) {
        // Setting DialogResult closes the window; an empty list keeps it open and shows a message
        // instead.
        this.DialogResult = true;
      }
      else {
        MessageBox.Show(StringProvider.GetString("GroupWrite_ListIsEmpty"), StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
      }
    }

    private void editSerial_TextChanged(object sender, TextChangedEventArgs e) {
      if (!_editSerial && _loaded) {
        _timer.Stop();
        _timer.Start();
      }
    }

    void _timer_Tick(object sender, EventArgs e) {
      try {
        _timer.Stop();
        OnEditSerial();
      }
      catch (Exception) {
      }
    }

    private void OnEditSerial() {
      try {
        uint serial;
        string str = editSerial.Text;
        if (!str.Equals("")) {
          _editSerial = true;
          // The text is cleared before parsing, so non-numeric or out-of-range input is discarded
          // silently rather than left for correction.
          editSerial.Text = "";
          _editSerial = false;
          try {
            serial = UInt32.Parse(str);
            // Duplicates are ignored: typing 123 twice leaves a single 123 in the list.
            if (_serials.IndexOf(serial) == -1) {
              listBoxSerials.Items.Add(serial);
              _serials.Add(serial);
            }
          }
          catch (Exception) {
          }
        }
      } catch (Exception) {
      }
    }

    private void buttonDeleteRecord_Click(object sender, RoutedEventArgs e) {
      try {
        if (listBoxSerials.SelectedItems.Count > 0) {
          if (MessageBox.Show(StringProvider.GetString("GroupWrite_DeleteSelectedRecords") + "?", StringProvider.GetString("MessageBoxes_Confirmation"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes) {
            // Removing an item from Items also drops it from SelectedItems, so taking index 0 each
            // time walks through the whole selection.
            while (listBoxSerials.SelectedItems.Count > 0) {
              // Only uint items are matched against _serials; any other item type is still removed
              // from the list box.
              if (listBoxSerials.SelectedItems[0].GetType() == typeof(uint)) {
                int i;
                uint s = (uint)listBoxSerials.SelectedItems[0];
                if ((i = _serials.IndexOf(s)) != -1) {
                  _serials.RemoveAt(i);
                }
              }
              listBoxSerials.Items.Remove(listBoxSerials.SelectedItems[0]);
            }
          }
        }
      }
      catch (Exception ex) {
        _mainWindow.ShowExceptionMessageBox(ex.Message);
      }
    }

    private void buttonDeleteAllRecords_Click(object sender, RoutedEventArgs e) {
      try {
        if (MessageBox.Show(StringProvider.GetString("GroupWrite_DeleteAllRecords") + "?", StringProvider.GetString("MessageBoxes_Confirmation"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes) {
          listBoxSerials.Items.Clear();
          _serials.Clear();
        }
      }
      catch (Exception ex) {
        _mainWindow.ShowExceptionMessageBox(ex.Message);
      }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e) {
      editSerial.Focus();
      _loaded = true;
    }
  }
}
