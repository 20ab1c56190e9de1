/*
 * Edits the settings of one connection list entry in a modal dialog. The constructor works on a
 * copy of the caller's settings, fills the choice lists, then selects the items that match the
 * copy. On OK the controls are read back into the copy, and the dialog closes only when every
 * shown value is accepted. The copy is what the caller gets through Settings, so a cancelled
 * dialog leaves the caller's object untouched.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

using CommonNamespace;
using Communications;

#endregion

namespace GalvoVio {
  /// <summary>
  /// Properties of one entry of the connection list. The dialog edits a private copy; the caller
  /// reads it back through Settings when ShowDialog returns true. The connection type is fixed by
  /// the list the entry belongs to, so it is shown but not edited, and it decides which group of
  /// fields (serial port, modem, IP network) is shown and read.
  /// </summary>
  public partial class WindowConnectionListProp : Window {
    #region Variables

    /// <summary>
    /// Gives COM1 to COM64 in the port list.
    /// </summary>
    private const int MAX_COMM_PORTS_CNT = 64;
    /// <summary>
    /// Fills the HART address list with 0 to 15; a stored address outside that range leaves the
    /// combo unselected.
    /// </summary>
    private const int MAX_HART_ADDR_CNT = 16;

    /// <summary>
    /// A stored baud rate not in this table leaves the combo empty, so OK asks for one on a serial
    /// or modem link.
    /// </summary>
    private static readonly int[] _baudRates = new int[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };

    /// <summary>
    /// The protocol combo offers these values in this order. A stored protocol not listed here
    /// leaves no selection, and OK then reports that the protocol is not chosen, whatever the
    /// connection type.
    /// </summary>
    private static readonly CommunicationParams.tProtocol[] _protocols = new CommunicationParams.tProtocol[] {
      CommunicationParams.tProtocol.modbusrtu,
      CommunicationParams.tProtocol.modbusascii,
      CommunicationParams.tProtocol.modbustcp,
      CommunicationParams.tProtocol.modbusrtuddd,
      CommunicationParams.tProtocol.hart_peer_to_peer,
      CommunicationParams.tProtocol.hart_peer_to_peer_owen
    };

    MainWindow            _mainWnd;
    /// <summary>
    /// Written field by field in GetValues, so after a failed OK it may already hold some of the
    /// edits; only a true DialogResult means every value was read.
    /// </summary>
    CommunicationSettings _settings;

    #endregion

    #region Properties

    public CommunicationSettings Settings
    {
      get { return _settings; }
    }

    #endregion

    public WindowConnectionListProp( MainWindow mainWnd, CommunicationSettings settings ) {

      _mainWnd = mainWnd;

      // Working on a copy keeps Cancel from changing the caller's object.
      _settings = new CommunicationSettings();
      _settings.CopyFrom( settings );

      InitializeComponent();

      // SetValues picks items out of the lists built here, so the order of these two calls
      // matters.
      InitControls();
      SetValues();
    }

    #region Methods

    private void ShowExceptionMessageBox( string msg ) {
      MessageBox.Show( msg, StringProvider.GetString( "MessageBoxes_Exception" ), MessageBoxButton.OK, MessageBoxImage.Exclamation );
    }

    private void ShowInformationMessageBox( string msg ) {
      MessageBox.Show( msg, StringProvider.GetString( "MessageBoxes_Information" ), MessageBoxButton.OK, MessageBoxImage.Information );
    }

    private string FormatNotChosenMessage( string parameter ) {
      return string.Format( "{0} (\"{1}\")", StringProvider.GetString( "AppSettings_ParameterNotChosen" ), parameter );
    }

    private void InitControls() {
      // Stays null when GetPortNames throws; all 64 ports are still listed, just without the
      // marker.
      string[] ports = null;
      try {
        ports = SerialPort.GetPortNames();
      }
      // although there were no ports OR no permissions to read them
      catch( Exception ) {
      }

      try {
        comboBoxType.Items.Clear();
        // The type combo only shows the entry's type; GetValues never reads it back, so the type
        // stays as copied.
        comboBoxType.Items.Add( new WindowSettings.ComboBoxCommSettings_Type( CommunicationParams.tType.directcom ) );
        comboBoxType.Items.Add( new WindowSettings.ComboBoxCommSettings_Type( CommunicationParams.tType.modemcom ) );
        comboBoxType.Items.Add( new WindowSettings.ComboBoxCommSettings_Type( CommunicationParams.tType.ipnet ) );

        comboBoxProtocol.Items.Clear();
        for( int i = 0; i < _protocols.Length; i++ ) {
          comboBoxProtocol.Items.Add( new WindowSettings.ComboBoxCommSettings_Protocol( _protocols[i] ) );
        }

        comboBoxHartAddr.Items.Clear();
        for( int i = 0; i < MAX_HART_ADDR_CNT; i++ ) {
          comboBoxHartAddr.Items.Add( new WindowSettings.ComboBox_Int( i ) );
        }

        // Ports reported by the system get a "*" marker, e.g. "COM3 (*)".
        comboBoxCommPort.Items.Clear();
        for( int i = 0; i < MAX_COMM_PORTS_CNT; i++ ) {
          string port = string.Format( "COM{0}", i + 1 );
          // Array.IndexOf needs an exact, case-sensitive match: with ports = { "COM3" } only COM3
          // gets the marker. A stored port above COM64 is not in the list and stays unselected.
          bool exists = ( ports != null ) && ( Array.IndexOf( ports, port ) >= 0 );
          comboBoxCommPort.Items.Add( new WindowSettings.ComboBoxCommSettings_CommPort( port, ( exists ? "*" : null ) ) );
        }

        comboBoxBaudRate.Items.Clear();
        for( int i = 0; i < _baudRates.Length; i++ ) {
          comboBoxBaudRate.Items.Add( new WindowSettings.ComboBoxCommSettings_BaudRate( _baudRates[i] ) );
        }

        comboBoxParity.Items.Clear();
        // Values are kept as the int of the Parity enum; Mark and Space are not offered, so a
        // stored Mark or Space leaves no selection.
        comboBoxParity.Items.Add( new WindowConnectionListProp_Combo( (int)Parity.None, StringProvider.GetString( "Setup485_AdapterParityCtrl_No" ) ) );
        comboBoxParity.Items.Add( new WindowConnectionListProp_Combo( (int)Parity.Even, StringProvider.GetString( "Setup485_AdapterParityCtrl_Even" ) ) );
        comboBoxParity.Items.Add( new WindowConnectionListProp_Combo( (int)Parity.Odd, StringProvider.GetString( "Setup485_AdapterParityCtrl_Odd" ) ) );

        comboBoxStopBits.Items.Clear();
        // Only One and Two are offered; a stored None or OnePointFive leaves the combo empty.
        comboBoxStopBits.Items.Add( new WindowConnectionListProp_Combo( (int)StopBits.One, StringProvider.GetString( "Setup485_AdapterStopBits_One" ) ) );
        comboBoxStopBits.Items.Add( new WindowConnectionListProp_Combo( (int)StopBits.Two, StringProvider.GetString( "Setup485_AdapterStopBits_Two" ) ) );
      }
      catch( Exception ex ) {
        ShowExceptionMessageBox( ex.Message );
      }
    }

    private void SetValues() {
      try {
        textBoxName.Text    = _settings.Name;
        textBoxAddress.Text = _settings.Address;
        textBoxNetAddr.Text = _settings.NetAddr.ToString();
        textBoxComment.Text = _settings.Comment;

        // Every list holds each value at most once, so each of these loops selects at most one
        // item. A value missing from its list leaves that combo empty until the user picks one.
        foreach( WindowSettings.ComboBoxCommSettings_Type item in comboBoxType.Items ) {
          if( item.ComType == _settings.CommunicationType ) {
            comboBoxType.SelectedItem = item;
          }
        }
        foreach( WindowSettings.ComboBoxCommSettings_Protocol item in comboBoxProtocol.Items ) {
          if( item.Proto == _settings.Protocol ) {
            comboBoxProtocol.SelectedItem = item;
          }
        }
        foreach( WindowSettings.ComboBox_Int item in comboBoxHartAddr.Items ) {
          if( item.Val == _settings.HartAddr ) {
            comboBoxHartAddr.SelectedItem = item;
          }
        }
        foreach( WindowSettings.ComboBoxCommSettings_CommPort item in comboBoxCommPort.Items ) {
          if( item.Name == _settings.CommPort ) {
            comboBoxCommPort.SelectedItem = item;
          }
        }
        foreach( WindowSettings.ComboBoxCommSettings_BaudRate item in comboBoxBaudRate.Items ) {
          if( item.BaudRate == _settings.BaudRate ) {
            comboBoxBaudRate.SelectedItem = item;
          }
        }
        foreach( WindowConnectionListProp_Combo item in comboBoxParity.Items ) {
          if( item.Val == (int)_settings.Parity ) {
            comboBoxParity.SelectedItem = item;
          }
        }
        foreach( WindowConnectionListProp_Combo item in comboBoxStopBits.Items ) {
          if( item.Val == (int)_settings.StopBits ) {
            comboBoxStopBits.SelectedItem = item;
          }
        }

        textBoxPhone.Text     = _settings.PhoneNumber;
        textBoxIpAddress.Text = _settings.IpAddress;
        textBoxIpPort.Text    = _settings.IpPort.ToString();

        textBoxRepeatTout.Text = _settings.RepeatTout.ToString();
        textBoxRepeatCnt.Text  = _settings.RepeatCnt.ToString();

        // A serial link shows the port group, a modem the port group and the phone number, an IP
        // network the address and port.
        gridSerial.Visibility = ( _settings.CommunicationType == CommunicationParams.tType.directcom || _settings.CommunicationType == CommunicationParams.tType.modemcom ) ? Visibility.Visible : Visibility.Collapsed;
        gridModem.Visibility  = ( _settings.CommunicationType == CommunicationParams.tType.modemcom ) ? Visibility.Visible : Visibility.Collapsed;
        gridIpNet.Visibility  = ( _settings.CommunicationType == CommunicationParams.tType.ipnet ) ? Visibility.Visible : Visibility.Collapsed;
      }
      catch( Exception ex ) {
        ShowExceptionMessageBox( ex.Message );
      }
    }

    /// <summary>
    /// Reads the controls into the private copy. Only the fields of the shown groups are read.
    /// The first missing choice or unparsable number stops with a message and returns false.
    /// </summary>
    private bool GetValues() {
      try {
        _settings.Name    = textBoxName.Text;
        _settings.Address = textBoxAddress.Text;
        // int.Parse uses the current culture and throws on empty or non-numeric text. The catch
        // below turns that into a message, with Name and Address already written to the copy.
        _settings.NetAddr = int.Parse( textBoxNetAddr.Text );
        _settings.Comment = textBoxComment.Text;

        // Protocol and HART address are required for every connection type.
        if( comboBoxProtocol.SelectedItem == null ) {
          ShowInformationMessageBox( FormatNotChosenMessage( StringProvider.GetString( "ConnectionListCtrlProp_Protocol" ) ) );
          return false;
        }
        _settings.Protocol = ( (WindowSettings.ComboBoxCommSettings_Protocol)comboBoxProtocol.SelectedItem ).Proto;

        if( comboBoxHartAddr.SelectedItem == null ) {
          ShowInformationMessageBox( FormatNotChosenMessage( StringProvider.GetString( "AppSettings_Connection_HartAddress" ) ) );
          return false;
        }
        _settings.HartAddr = ( (WindowSettings.ComboBox_Int)comboBoxHartAddr.SelectedItem ).Val;

        // Port settings are read only for serial and modem links; for an IP network the copy keeps
        // the values it was given.
        if( _settings.CommunicationType == CommunicationParams.tType.directcom || _settings.CommunicationType == CommunicationParams.tType.modemcom ) {
          if( comboBoxCommPort.SelectedItem == null ) {
            ShowInformationMessageBox( FormatNotChosenMessage( StringProvider.GetString( "ConnectionListCtrlProp_CommPort" ) ) );
            return false;
          }
          _settings.CommPort = ( (WindowSettings.ComboBoxCommSettings_CommPort)comboBoxCommPort.SelectedItem ).Name;

          if( comboBoxBaudRate.SelectedItem == null ) {
            ShowInformationMessageBox( FormatNotChosenMessage( StringProvider.GetString( "ConnectionListCtrlProp_BaudRate" ) ) );
            return false;
          }
          _settings.BaudRate = ( (WindowSettings.ComboBoxCommSettings_BaudRate)comboBoxBaudRate.SelectedItem ).BaudRate;

          if( comboBoxParity.SelectedItem == null ) {
            ShowInformationMessageBox( FormatNotChosenMessage( StringProvider.GetString( "Setup485_AdapterParityCtrl" ) ) );
            return false;
          }
          _settings.Parity = (Parity)( (WindowConnectionListProp_Combo)comboBoxParity.SelectedItem ).Val;

          if( comboBoxStopBits.SelectedItem == null ) {
            ShowInformationMessageBox( FormatNotChosenMessage( StringProvider.GetString( "Setup485_AdapterStopBits" ) ) );
            return false;
          }
          _settings.StopBits = (StopBits)( (WindowConnectionListProp_Combo)comboBoxStopBits.SelectedItem ).Val;
        }

        if( _settings.CommunicationType == CommunicationParams.tType.modemcom ) {
          // Only an empty string is rejected; a phone number of spaces passes.
          if( textBoxPhone.Text.Equals( "" ) ) {
            ShowInformationMessageBox( FormatNotChosenMessage( StringProvider.GetString( "ConnectionListCtrlProp_Phone" ) ) );
            return false;
          }
          _settings.PhoneNumber = textBoxPhone.Text;
        }

        if( _settings.CommunicationType == CommunicationParams.tType.ipnet ) {
          if( textBoxIpAddress.Text.Equals( "" ) ) {
            ShowInformationMessageBox( FormatNotChosenMessage( StringProvider.GetString( "ConnectionListCtrlProp_IPAddr" ) ) );
            return false;
          }
          _settings.IpAddress = textBoxIpAddress.Text;
          // The port is not range-checked, so any value that parses as an int is accepted.
          _settings.IpPort    = int.Parse( textBoxIpPort.Text );
        }

        // Timeout and repeat count are read for every type and last, so their parse errors appear
        // only after all choice checks pass.
        _settings.RepeatTout = int.Parse( textBoxRepeatTout.Text );
        _settings.RepeatCnt  = int.Parse( textBoxRepeatCnt.Text );
      }
      catch( Exception ex ) {
        // Returning false here keeps the dialog open, as for a missing choice.
        ShowExceptionMessageBox( ex.Message );
        return false;
      }

      return true;
    }

    // OK button click
    private void buttonOk_Click( object sender, RoutedEventArgs e ) {
      // The dialog stays open until every shown value is accepted.
      if( GetValues() ) {
        // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
        DialogResult = true;
      }
    }

    #endregion

    /// <summary>
    /// Combo box item pairing a value with the text shown for it.
    /// </summary>
    private class WindowConnectionListProp_Combo {
      /// <summary>
      /// _val is cast back to Parity or StopBits by GetValues; _strVal is the localized text the
      /// combo shows through ToString.
      /// </summary>
      int    _val;
      string _strVal;

      public int Val
      {
        get { return _val; }
      }

      public WindowConnectionListProp_Combo( int val, string strVal ) {
        _val    = val;
        _strVal = strVal;
      }

      public override string ToString() {
        return _strVal;
      }
    }

  } // public partial class WindowConnectionListProp : Window
}
