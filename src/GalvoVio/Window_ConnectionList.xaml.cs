/*
 * A WPF dialog for browsing, adding, editing and removing saved communication settings, which are
 * grouped into three tabs (direct, modem and IP network), and for choosing one of them. The
 * constructor copies the incoming list and selection. SetValues then wraps each
 * CommunicationSettings in a WindowConnectionList_Values row, binds one row list per tab to its
 * ListView, and preselects the matching tab and row. The Add, Remove, Remove All and Properties
 * handlers map the current tab to two collections: the settings array inside _connectionList and
 * the bound row list. Each handler changes both together and then refreshes the view. OK runs
 * GetValues, which stores the chosen row's settings in ChosenSettings before closing with
 * DialogResult true.
 */
#region Using directives

using System;
using System.Collections.Generic;

using System.Text;
using System.Windows;
using System.Windows.Controls;

using CommonNamespace;
using Communications;

#endregion

namespace GalvoVio {
  /// <summary>
  /// Interaction logic for WindowConnectionList.xaml
  /// </summary>
  public partial class WindowConnectionList : Window {
    #region Variables

    /// <summary>
    /// Passed to every properties window and used to show exception messages.
    /// </summary>
    MainWindow            _mainWnd;
    AppSettings_ConnectionList _connectionList;
    /// <summary>
    /// Result of the dialog, exposed through ChosenSettings and assigned only by GetValues; unlike
    /// _chosenCommunicationSettings it is never used for preselection.
    /// </summary>
    CommunicationSettings _chosenSettings;

    /// <summary>
    /// Copy of the selection passed to the constructor, used only by SetValues to pick the initial
    /// tab and row.
    /// </summary>
    CommunicationSettings _chosenCommunicationSettings;

    /// <summary>
    /// One row list per tab, bound as ItemsSource of the matching ListView; each must stay in step
    /// with the corresponding settings array in _connectionList.
    /// </summary>
    List<WindowConnectionList_Values> _strDirect = new List<WindowConnectionList_Values>();
    List<WindowConnectionList_Values> _strModem  = new List<WindowConnectionList_Values>();
    List<WindowConnectionList_Values> _strIpNet  = new List<WindowConnectionList_Values>();

    #endregion

    #region Properties

    /// <summary>
    /// Returns the dialog's working copy, so it reflects every add, remove and edit made while the
    /// dialog was open.
    /// </summary>
    public AppSettings_ConnectionList ConnectionList
    {
      get { return _connectionList; }
      set { _connectionList = value; }
    }

    public CommunicationSettings ChosenSettings
    {
      get { return _chosenSettings; }
      set { _chosenSettings = value; }
    }

    #endregion

    /// <summary>
    /// Works on copies made with CopyFrom rather than on the caller's objects; a null
    /// connectionList yields an empty working list.
    /// </summary>
    public WindowConnectionList( MainWindow mainWnd, AppSettings_ConnectionList connectionList, CommunicationSettings chosenCommunicationSettings ) {

      _mainWnd        = mainWnd;

      _connectionList = new AppSettings_ConnectionList();
      if( connectionList != null ) {
        _connectionList.CopyFrom( connectionList );
      }

      _chosenCommunicationSettings = new CommunicationSettings();
      _chosenCommunicationSettings.CopyFrom( chosenCommunicationSettings );

      // Must run before SetValues, which reads the named tabs and list views that
      // InitializeComponent creates.
      InitializeComponent();

      SetValues();
    }

    #region Methods

    private void SetValues() {

      // The three arrays are parallel and indexed by tab: 0 is direct, 1 is modem, 2 is IP
      // network.
      AppSettings_ConnectionArray[] settArray = new AppSettings_ConnectionArray[] { _connectionList.DirectArray, _connectionList.ModemArray, _connectionList.IpNetArray };
      List<WindowConnectionList_Values>[] connArray = new List<WindowConnectionList_Values>[] { _strDirect, _strModem, _strIpNet };
      ListView[] listView = new ListView[] { listView_Direct, listView_Modem, listView_IPNetwork };

      int size = Math.Min( settArray.Length, connArray.Length );
      for( int i = 0; i < size; i++ ) {
        for( int j = 0; j < settArray[i].Array.Count; j++ ) {
          // The zero-based index j becomes the one-based displayed Number, so the third entry
          // shows "3".
          WindowConnectionList_Values item = new WindowConnectionList_Values( j, settArray[i].Array[j] );
          connArray[i].Add( item );
          item.UpdateValues();
        }
        // Bound to a plain List, so later changes to the list only appear after Items.Refresh.
        listView[i].ItemsSource = connArray[i];
      }

      // Selects the tab for the incoming communication type; any other type leaves the tab as it
      // is and selects no row.
      ListView currSelectionList = null;
      switch( _chosenCommunicationSettings.CommunicationType ) {
        case CommunicationParams.tType.directcom:
          tabControl1.SelectedItem = tabItem_Direct;
          currSelectionList = listView_Direct;
          break;

        case CommunicationParams.tType.modemcom:
          tabControl1.SelectedItem = tabItem_Modem;
          currSelectionList = listView_Modem;
          break;

        case CommunicationParams.tType.ipnet:
          tabControl1.SelectedItem = tabItem_IpNetwork;
          currSelectionList = listView_IPNetwork;
          break;

        default:
          break;
      }

      if( currSelectionList != null ) {
        for( int i = 0; i < currSelectionList.Items.Count; i++ ) {
          WindowConnectionList_Values item = (WindowConnectionList_Values)currSelectionList.Items[i];
          // Matching relies on CommunicationSettings.Equals, and the break keeps only the first
          // matching row.
          if( item.Settings.Equals( _chosenCommunicationSettings ) ) {
            currSelectionList.SelectedItem = currSelectionList.Items[i];
            break;
          }
        }
      }
    }

    // OK button click
    private void buttonOk_Click( object sender, RoutedEventArgs e ) {
      // When nothing is selected GetValues returns false, and the dialog stays open.
      if( GetValues() ) {
        DialogResult = true;
      }
    }
    
    /// <summary>
    /// Maps the selected tab to a communication type; tType.size serves as the sentinel for "no
    /// known tab" and is checked by GetValues.
    /// </summary>
    private CommunicationParams.tType GetCommunicationType() {

      CommunicationParams.tType commType = CommunicationParams.tType.size;

      if( tabControl1.SelectedItem == tabItem_Direct ) {
        commType = CommunicationParams.tType.directcom;
      }
      else if( tabControl1.SelectedItem == tabItem_Modem ) {
        commType = CommunicationParams.tType.modemcom;
      }
      else if( tabControl1.SelectedItem == tabItem_IpNetwork ) {
        commType = CommunicationParams.tType.ipnet;
      }

      return commType;
    }

    /// <summary>
    /// Removes one entry from the current tab after a confirmation prompt.
    /// </summary>
    private void buttonRemove_Click( object sender, RoutedEventArgs e ) {

      ListView currSelectionList = null;
      WindowConnectionList_Values currSelection;
      AppSettings_ConnectionArray appSettArray = null;
      List<WindowConnectionList_Values> connections;

      CommunicationParams.tType commType = GetCommunicationType();
      switch( commType ) {
        case CommunicationParams.tType.directcom:
          appSettArray = _connectionList.DirectArray;
          currSelectionList = listView_Direct;
          break;

        case CommunicationParams.tType.modemcom:
          appSettArray = _connectionList.ModemArray;
          currSelectionList = listView_Modem;
          break;

        case CommunicationParams.tType.ipnet:
          appSettArray = _connectionList.IpNetArray;
          currSelectionList = listView_IPNetwork;
          break;

        default:
          break;
      }

      // Each guard returns silently, for example when the tab type is unknown or the bound source
      // is not the expected row list.
      if( appSettArray == null ) {
        return;
      }

      if( currSelectionList == null ) {
        return;
      }

      if( currSelectionList.ItemsSource == null ) {
        return;
      }

      if( currSelectionList.ItemsSource.GetType() != typeof( List<WindowConnectionList_Values> ) ) {
        return;
      }

      connections = currSelectionList.ItemsSource as List<WindowConnectionList_Values>;
      // A tab with exactly one row treats that row as the target even when nothing is selected; an
      // empty tab has no SelectedItem and so shows the "choose a record" message.
      if( connections.Count == 1 ) {
        currSelection = connections[0];
      }
      else if( currSelectionList.SelectedItem != null ) {
        currSelection = currSelectionList.SelectedItem as WindowConnectionList_Values;
      }
      else {
        MessageBox.Show( StringProvider.GetString( "ConnectionListCtrlProp_ChooseRecord" ), StringProvider.GetString( "MessageBoxes_Information" ), MessageBoxButton.OK, MessageBoxImage.Information );
        return;
      }

      if( currSelection != null ) {
        if( MessageBox.Show( string.Format("{0} \"{1}\"?", StringProvider.GetString( "ConnectionListCtrl_RemoveRecord" ), currSelection.Name ), StringProvider.GetString( "MessageBoxes_Confirmation" ), MessageBoxButton.YesNo, MessageBoxImage.Question ) == MessageBoxResult.Yes )
        {
          // The entry is removed from both the persisted settings array and the displayed row
          // list; List.Remove drops the first element that Equals the given object.
          appSettArray.Array.Remove( currSelection.Settings );
          connections.Remove( currSelection );
          // Needed because List<T> raises no change notifications for the ListView.
          currSelectionList.Items.Refresh();
        }
      }
    }

    /// <summary>
    /// After a single confirmation, empties both the settings array and the row list of the current
    /// tab.
    /// </summary>
    private void buttonRemoveAll_Click( object sender, RoutedEventArgs e ) {

      ListView currSelectionList = null;
      AppSettings_ConnectionArray appSettArray = null;
      List<WindowConnectionList_Values> connections;

      CommunicationParams.tType commType = GetCommunicationType();
      switch( commType ) {
        case CommunicationParams.tType.directcom:
          appSettArray = _connectionList.DirectArray;
          currSelectionList = listView_Direct;
          break;

        case CommunicationParams.tType.modemcom:
          appSettArray = _connectionList.ModemArray;
          currSelectionList = listView_Modem;
          break;

        case CommunicationParams.tType.ipnet:
          appSettArray = _connectionList.IpNetArray;
          currSelectionList = listView_IPNetwork;
          break;

        default:
          break;
      }

      if( appSettArray == null ) {
        return;
      }

      if( currSelectionList == null ) {
        return;
      }

      if( currSelectionList.ItemsSource.GetType() != typeof( List<WindowConnectionList_Values> ) ) {
        return;
      }

      // The prompt is shown even when the tab is already empty.
      if( MessageBox.Show( string.Format("{0}?", StringProvider.GetString( "ConnectionListCtrl_RemoveAll" ) ), StringProvider.GetString( "MessageBoxes_Confirmation" ), MessageBoxButton.YesNo, MessageBoxImage.Question ) == MessageBoxResult.Yes )
      {
        appSettArray.Array.Clear();

        connections = currSelectionList.ItemsSource as List<WindowConnectionList_Values>;
        connections.Clear();

        currSelectionList.Items.Refresh();
      }
    }

    /// <summary>
    /// Edits the chosen entry in place through the properties window; row selection follows the
    /// same rules as Remove.
    /// </summary>
    private void buttonProperties_Click( object sender, RoutedEventArgs e ) {
      ListView currSelectionList = null;
      WindowConnectionList_Values currSelection = null;
      AppSettings_ConnectionArray appSettArray = null;
      List<WindowConnectionList_Values> connections;

      CommunicationParams.tType commType = GetCommunicationType();
      switch( commType ) {
        case CommunicationParams.tType.directcom:
          appSettArray = _connectionList.DirectArray;
          currSelectionList = listView_Direct;
          break;

        case CommunicationParams.tType.modemcom:
          appSettArray = _connectionList.ModemArray;
          currSelectionList = listView_Modem;
          break;

        case CommunicationParams.tType.ipnet:
          appSettArray = _connectionList.IpNetArray;
          currSelectionList = listView_IPNetwork;
          break;

        default:
          break;
      }

      if( appSettArray == null ) {
        return;
      }

      if( currSelectionList == null ) {
        return;
      }

      if( currSelectionList.ItemsSource == null ) {
        return;
      }

      if( currSelectionList.ItemsSource.GetType() != typeof( List<WindowConnectionList_Values> ) ) {
        return;
      }

      connections = currSelectionList.ItemsSource as List<WindowConnectionList_Values>;
      if( connections.Count == 1 ) {
        currSelection = connections[0];
      }
      else if( currSelectionList.SelectedItem != null ) {
        currSelection = currSelectionList.SelectedItem as WindowConnectionList_Values;
      }
      else {
        MessageBox.Show( StringProvider.GetString( "ConnectionListCtrlProp_ChooseRecord" ), StringProvider.GetString( "MessageBoxes_Information" ), MessageBoxButton.OK, MessageBoxImage.Information );
        return;
      }

      if( currSelection != null ) {
        // ShowProperties copies the edited values into the same settings object held in the array,
        // so only the row's display strings need rebuilding.
        if( ShowProperties( currSelection.Settings ) ) {
          currSelection.UpdateValues();
          currSelectionList.Items.Refresh();
        }
      }
    }

    /// <summary>
    /// Opens the properties window as a child of this dialog and returns true only when the user
    /// accepts it, after copying the window's Settings into the given object; any exception is
    /// reported and yields false.
    /// </summary>
    private bool ShowProperties( CommunicationSettings settings ) {
      bool result = false;
      try {
        WindowConnectionListProp window = new WindowConnectionListProp( _mainWnd, settings );
        window.Owner = this;

        // ShowDialog returns a nullable bool, and Value reads its result.
        if( window.ShowDialog().Value ) {
          settings.CopyFrom( window.Settings );
          result = true;
        }
      }
      catch( Exception ex ) {
        ShowExceptionMessageBox( ex.Message );
      }

      return result;
    }

    /// <summary>
    /// Reports a message through the main window and ignores any exception that reporting throws.
    /// </summary>
    private void ShowExceptionMessageBox( string msg ) {
      try {
        _mainWnd.ShowExceptionMessageBox( msg );
      }
      catch( Exception ) {
      }
    }

    /// <summary>
    /// Creates a new settings object with the current tab's type, lets the user fill it in, and
    /// appends it if accepted.
    /// </summary>
    private void buttonAdd_Click( object sender, RoutedEventArgs e ) {

      ListView currSelectionList = null;
      CommunicationSettings settings = null;

      AppSettings_ConnectionArray appSettArray = null;
      List<WindowConnectionList_Values> connections;

      CommunicationParams.tType tType = GetCommunicationType();
      switch( tType ) {
        case CommunicationParams.tType.directcom:
          appSettArray = _connectionList.DirectArray;
          currSelectionList = listView_Direct;
          break;

        case CommunicationParams.tType.modemcom:
          appSettArray = _connectionList.ModemArray;
          currSelectionList = listView_Modem;
          break;

        case CommunicationParams.tType.ipnet:
          appSettArray = _connectionList.IpNetArray;
          currSelectionList = listView_IPNetwork;
          break;

        default:
          break;
      }

      if( appSettArray == null ) {
        return;
      }

      if( currSelectionList == null ) {
        return;
      }

      settings = new CommunicationSettings();

      settings.CommunicationType = tType;
      if( ShowProperties( settings ) ) {
        connections = currSelectionList.ItemsSource as List<WindowConnectionList_Values>;
        // The row is built before the settings are added, so Count is still the old size; with two
        // existing entries the new row gets index 2 and shows "3".
        connections.Add( new WindowConnectionList_Values( appSettArray.Array.Count, settings ) );
        appSettArray.Array.Add( settings );
        currSelectionList.Items.Refresh();
      }
    }

    /// <summary>
    /// Resolves the row to return, taking the only row or the selected one, and stores a reference
    /// to its settings from the working list in ChosenSettings; returns false after a message when
    /// no row can be chosen.
    /// </summary>
    private bool GetValues() {

      ListView currSelectionList = null;
      WindowConnectionList_Values currSelection = null;

      CommunicationParams.tType commType = GetCommunicationType();
      // When no known tab is selected, currSelectionList stays null and the method returns false
      // below.
      if( commType != CommunicationParams.tType.size ) {
        switch( commType ) {
          case CommunicationParams.tType.directcom:
            currSelectionList = listView_Direct;
            break;

          case CommunicationParams.tType.modemcom:
            currSelectionList = listView_Modem;
            break;

          case CommunicationParams.tType.ipnet:
            currSelectionList = listView_IPNetwork;
            break;

          default:
            return false;
        }
      }

      if( currSelectionList == null ) {
        return false;
      }

      List<WindowConnectionList_Values> connections = currSelectionList.ItemsSource as List<WindowConnectionList_Values>;
      if( connections.Count == 1 ) {
        currSelection = connections[0];
      }
      else {
        currSelection = (WindowConnectionList_Values)currSelectionList.SelectedItem;
      }

      if( currSelection == null ) {
        MessageBox.Show( StringProvider.GetString( "ConnectionListCtrlProp_ChooseRecord" ), StringProvider.GetString( "MessageBoxes_Information" ), MessageBoxButton.OK, MessageBoxImage.Information );
        return false;
      }

      ChosenSettings = currSelection.Settings;

      return true;

    }

    #endregion

  } // public partial class WindowConnectionList : Window

  /// <summary>
  /// Row model for a ListView entry: display strings built from one CommunicationSettings, together
  /// with fixed color, font and visibility values.
  /// </summary>
  class WindowConnectionList_Values {
    #region Variables

    /// <summary>
    /// Placeholder texts that are replaced straight away, because every constructor calls
    /// UpdateValues.
    /// </summary>
    string _number   = "Number ###";
    string _name     = "Name ###";
    string _connection = "Connection ###";
    string _address   = "Address ###";
    string _netaddr = "Net addr ###";
    string _comment  = "Comment ###";

    System.Windows.Media.Brush _color;
    System.Windows.Media.FontFamily _fontFamily;
    Double _fontSize;
    System.Windows.FontStyle _fontStyle;
    System.Windows.FontWeight _fontWeight;
    System.Windows.Visibility _visibility;

    CommunicationSettings _settings;

    #endregion

    #region Properties

    public string Number
    {
      get { return _number; }
      set { _number     = value; }
    }

    public string Name
    {
      get { return _name; }
      set { _name       = value; }
    }

    public string Connection
    {
      get { return _connection; }
      set { _connection = value; }
    }

    public string Address
    {
      get { return _address; }
      set { _address    = value; }
    }

    public string NetAddress
    {
      get { return _netaddr; }
      set { _netaddr = value; }
    }

    public string Comment
    {
      get { return _comment; }
      set { _comment = value; }
    }

    public System.Windows.Media.Brush Color
    {
      get { return _color; }
      set { _color = value; }
    }

    public System.Windows.Media.FontFamily FontFamily {
      get { return _fontFamily; }
      set { _fontFamily = value; }
    }

    public Double FontSize {
      get { return _fontSize; }
      set { _fontSize = value; }
    }

    public System.Windows.FontStyle FontStyle {
      get { return _fontStyle; }
      set { _fontStyle = value; }
    }

    public System.Windows.FontWeight FontWeight {
      get { return _fontWeight; }
      set { _fontWeight = value; }
    }

    public System.Windows.Visibility Visibility {
      get { return _visibility; }
      set { _visibility = value; }
    }

    public CommunicationSettings Settings
    {
      get { return _settings; }
      set { _settings = value; }
    }

    #endregion

    /// <summary>
    /// With the number -1 and null settings, UpdateValues blanks every text, Number included.
    /// </summary>
    public WindowConnectionList_Values()
        : this( -1, null ) {
    }

    public WindowConnectionList_Values( int ownnumber, CommunicationSettings settings ) {

      // The number is stored as text before UpdateValues, which keeps it unless settings is null.
      _number    = (ownnumber + 1).ToString();
      _settings = settings;

      InitView();

      UpdateValues();
    }
    
    /// <summary>
    /// Sets the same black, normal-weight, 11-size style for every row; the font family string
    /// lists fallback families in order.
    /// </summary>
    void InitView() {
      _color      = System.Windows.Media.Brushes.Black;
      _fontFamily = new System.Windows.Media.FontFamily( "Verdana, Arial, Times New Roman" );
      _fontSize   = 11;
      _fontStyle  = System.Windows.FontStyles.Normal;
      _fontWeight = System.Windows.FontWeights.Normal;
      _visibility = System.Windows.Visibility.Visible;
    }

    /// <summary>
    /// Rebuilds the display texts from the current settings; ListView callers must still call
    /// Items.Refresh to show the changes.
    /// </summary>
    internal void UpdateValues() {
      if( _settings == null ) {
        _number     = "";
        _name       = "";
        _connection = "";
        _address    = "";
        _netaddr = "";
        _comment   = "";
      }
      else {
        _name    = _settings.Name;

        switch( _settings.CommunicationType ) {
          case CommunicationParams.tType.directcom:
            // Direct links show "port : baud", for example COM1 and 9600 give "COM1 : 9600"; modem
            // links add the phone number in brackets.
            _connection = string.Format( "{0} : {1}", _settings.CommPort, _settings.BaudRate );
            break;

          case CommunicationParams.tType.modemcom:
            _connection = string.Format( "{0} : {1} [{2}]", _settings.CommPort, _settings.BaudRate, _settings.PhoneNumber );
            break;

          case CommunicationParams.tType.ipnet:
            // IP links show "address : port" instead.
            _connection = string.Format( "{0} : {1}", _settings.IpAddress, _settings.IpPort );
            break;

          default:
            // Any other communication type shows a localized text looked up by key.
            _connection = StringProvider.GetString( "fUnexpectedState" );
            break;
        }


        _address    = _settings.Address;
        // NetAddr is not a string here, so it is converted with ToString.
        _netaddr = _settings.NetAddr.ToString();
        _comment    = _settings.Comment;
      }
    }

  } // class WindowConnectionList_Values
}
