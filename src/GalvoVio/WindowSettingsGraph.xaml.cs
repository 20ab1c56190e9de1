/*
 * Runs a settings dialog for the graph: the constructor copies the passed AppSettings into a
 * private instance, loads custom parameters, and fills the left and right subband controls with
 * their own subband copies. Edits stay in those copies and in the text box until OK is pressed.
 * Then GetValues_Graph parses the points count, asks each subband control to read its fields, and
 * copies changed subbands back into the private AppSettings, which the caller reads through the
 * AppSettings property. The layout and per-subband buttons open modal editors on further copies
 * and write back only values that differ.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Documents.DocumentStructures;

using OscillNamespace;

using GalvoVio.Brilato;

using CommonNamespace;

using CommunicationParams = Communications.CommunicationParams;

namespace GalvoVio
{
    /// <summary>
    /// Interaction logic for WindowSettingsGraph.xaml
    /// </summary>
    public partial class WindowSettingsGraph : Window
    {
        #region Constants

        private const int MAX_COMM_PORTS_CNT = 64;

        #endregion

        #region Data members

        private AppSettings _appSettingsSaved;
        private List<BrilatoDevice_CustomParam> _customParams;

        /// <summary>
        /// Working instance that every read and write in this window goes to, separate from the
        /// object passed to the constructor; it is what the AppSettings property hands back.
        /// </summary>
        private AppSettings _appSettings;

        private Controls.FrequencymeterProperties[] _etalonFlowChannels;

        /// <summary>
        /// Set by InitControls only when the XAML group holds a GraphSubbandProperties; otherwise
        /// it stays null.
        /// </summary>
        private Controls.GraphSubbandProperties _leftGraphSubband;
        private Controls.GraphSubbandProperties _rightGraphSubband;

        #endregion

        #region Constructor

        /// <summary>
        /// The order of steps matters: _appSettings and _customParams must exist before
        /// InitControls hands them to the subband controls, and InitializeComponent must run first
        /// so the XAML groups and their content are built.
        /// </summary>
        public WindowSettingsGraph(AppSettings appSettings)
        {
            _appSettingsSaved = appSettings;

            _appSettings = new AppSettings();
            _appSettings.CopyFrom(appSettings);

            this._etalonFlowChannels = new Controls.FrequencymeterProperties[AppSettings_EtalonFlow.MAX_FREQUENCYMETERS_CNT];

            this._customParams = BrilatoDevice_CustomParamsProvider.Get().CustomParams;

            this.InitializeComponent();
            this.InitControls();
            this.SetValues();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Meaningful to the caller after the dialog returns true; it is the same instance the
        /// window edited, not a fresh copy.
        /// </summary>
        public AppSettings AppSettings
        {
            get
            {
                return _appSettings;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Отобразить фрейм с сообщением об исключении
        /// </summary>
        /// <param name="msg">Сообщение</param>
        private void ShowExceptionMessageBox(string msg)
        {
            System.Windows.MessageBox.Show(msg,
                StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Отобразить фрейм с информацией
        /// </summary>
        /// <param name="msg">Сообщение</param>
        private void ShowInformationMessageBox(string msg)
        {
            System.Windows.MessageBox.Show(msg,
                StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Отформатировать сообщение о том, что пользователь не подтвердил ввод параметра
        /// </summary>
        /// <param name="parameter">Параметр</param>
        private string FormatNotChosenMessage(string parameter)
        {
            // Puts the localized "not chosen" text first and the parameter name in quotes after
            // it, e.g. parameter Port gives text followed by (" Port ").
            return string.Format("{0} (\"{1}\")", StringProvider.GetString("AppSettings_ParameterNotChosen"), parameter);
        }

        /// <summary>
        /// Инициализировать элементы управления
        /// </summary>
        private void InitControls()
        {
            try
            {
                // The exact type test means a derived control class in the group is not picked up,
                // and the field stays null.
                if ((groupLeftGraphSubband.Content != null) &&
                    (groupLeftGraphSubband.Content.GetType() == typeof(Controls.GraphSubbandProperties)))
                {
                    // Each control gets its own copy of the subband, so changes typed into it do
                    // not reach _appSettings until GetValues_Graph copies them back.
                    GraphSettings_Subband subband = new GraphSettings_Subband();
                    subband.CopyFrom(_appSettings.Graph.GraphSettings.SubbandProperties[(int)SubbandNumber.LEFT]);

                    _leftGraphSubband = groupLeftGraphSubband.Content as Controls.GraphSubbandProperties;
                    _leftGraphSubband.Data = subband;
                    _leftGraphSubband.Custom = _customParams;
                    _leftGraphSubband.Init();
                }

                if ((groupRightGraphSubband.Content != null) &&
                    (groupRightGraphSubband.Content.GetType() == typeof(Controls.GraphSubbandProperties)))
                {
                    GraphSettings_Subband subband = new GraphSettings_Subband();
                    subband.CopyFrom(_appSettings.Graph.GraphSettings.SubbandProperties[(int)SubbandNumber.RIGHT]);

                    _rightGraphSubband = groupRightGraphSubband.Content as Controls.GraphSubbandProperties;
                    _rightGraphSubband.Data = subband;
                    _rightGraphSubband.Custom = _customParams;
                    _rightGraphSubband.Init();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown rather than rethrown, so the window still opens even if a
                // subband control could not be set up.
                ShowExceptionMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// Задать значения элементов управления
        /// </summary>
        private void SetValues()
        {
            // With no settings there is nothing to show, and the controls keep their XAML
            // defaults.
            if (_appSettings == null)
            {
                return;
            }
            this.SetValues_Graph();
        }

        /// <summary>
        /// Задать значения элементов управления (вкладка "График")
        /// </summary>
        private void SetValues_Graph()
        {
            try
            {
                textBoxGraphsPointsOnGraph.Text = _appSettings.Graph.PointsOnGraph.ToString();
            }
            catch (Exception ex)
            {
                ShowExceptionMessageBox(ex.Message);
            }
        }
        /// <summary>
        /// Получить значения из элементов управления
        /// </summary>
        private bool GetValues()
        {
            // A false result from here or from GetValues_Graph keeps the dialog open, because
            // buttonOk_Click sets DialogResult only on true.
            if (_appSettings == null)
            {
                return false;
            }
            if (!this.GetValues_Graph())
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Получить значения из элементов управления (вкладка "График")
        /// </summary>
        private bool GetValues_Graph()
        {
            try
            {
                // Int32.Parse throws on text such as "abc" (FormatException) or "99999999999"
                // (OverflowException). The catch below turns either into a message and a false
                // result. This value is written before the subbands are read, so a later failure
                // leaves it already stored in _appSettings.
                _appSettings.Graph.PointsOnGraph = Int32.Parse(textBoxGraphsPointsOnGraph.Text);

                // If the control is null because InitControls did not find it, this call throws,
                // and the catch reports it like a parse error.
                if (_leftGraphSubband.GetValues())
                {
                    // Copies back only when the control's data differs from the stored subband. A
                    // false result from the left control returns at once, so the right control is
                    // not read.
                    if (!_leftGraphSubband.Data.Equals(_appSettings.Graph.GraphSettings.SubbandProperties[(int)SubbandNumber.LEFT]))
                    {
                        _appSettings.Graph.GraphSettings.SubbandProperties[(int)SubbandNumber.LEFT].CopyFrom(_leftGraphSubband.Data);
                    }
                }
                else
                {
                    return false;
                }

                // Runs only after the left subband has been accepted and possibly copied, so a
                // failure here leaves the left changes already in _appSettings.
                if (_rightGraphSubband.GetValues())
                {
                    if (!_rightGraphSubband.Data.Equals(_appSettings.Graph.GraphSettings.SubbandProperties[(int)SubbandNumber.RIGHT]))
                    {
                        _appSettings.Graph.GraphSettings.SubbandProperties[(int)SubbandNumber.RIGHT].CopyFrom(_rightGraphSubband.Data);
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                ShowExceptionMessageBox(ex.Message);
                return false;
            }
            return true;
        }

        #endregion
        #region Event handlers

        /// <summary>
        /// Нажата кнопка "OK"
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            if (GetValues())
            {
                // Setting DialogResult closes a window opened with ShowDialog and makes that call
                // return true.
                DialogResult = true;
            }
        }

        private void buttonGraphDrawing_Click(object sender, RoutedEventArgs e)
        {
            ShowGraphDrawingProperties();
        }
        private void ShowGraphDrawingProperties()
        {
            try
            {
                // The editor works on a copy of the layout, so cancelling the properties window
                // leaves _appSettings unchanged.
                GraphPropertiesLayout properties = new GraphPropertiesLayout();
                properties.CopyFrom(this._appSettings.Graph.GraphSettings.GraphSettings.Layout);

                WindowProperties window = new WindowProperties(StringProvider.GetString("GraphDrawing"), properties);
                window.Owner = System.Windows.Application.Current.MainWindow;
                // Given to the properties window as its callback for resetting the copy to
                // defaults.
                window.OnSetDefaults = new WindowProperties.SetDefaultsDelegate(OnSetDefaultsGraphPropertiesLayout);
                // ShowDialog returns a nullable bool; only true leads to the write-back below.
                if (window.ShowDialog().Value)
                {
                    // Copies back only when the edited layout differs from the stored one.
                    if (!properties.Equals(this._appSettings.Graph.GraphSettings.GraphSettings.Layout))
                    {
                        this._appSettings.Graph.GraphSettings.GraphSettings.Layout.CopyFrom(properties);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        private void OnSetDefaultsGraphPropertiesLayout(object properties)
        {
            try
            {
                // The cast throws InvalidCastException if the object passed is not a
                // GraphPropertiesLayout; the catch shows the message and nothing is reset.
                GraphPropertiesLayout p = (GraphPropertiesLayout)properties;
                p.SetDefaults();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void buttonGraphLeftSubband_Click(object sender, RoutedEventArgs e)
        {
            ShowGraphProperties((int)SubbandNumber.LEFT);
        }
        private void buttonGraphRightSubband_Click(object sender, RoutedEventArgs e)
        {
            ShowGraphProperties((int)SubbandNumber.RIGHT);
        }
        /// <summary>
        /// index comes from SubbandNumber.LEFT or RIGHT and selects the same slot in
        /// SubbandProperties that the inline controls use.
        /// </summary>
        private void ShowGraphProperties(int index)
        {
            try
            {
                // As with the layout editor, the modal window edits a copy, and the stored subband
                // changes only on OK with a real difference.
                GraphSettings_Subband subband = new GraphSettings_Subband();
                subband.CopyFrom(_appSettings.Graph.GraphSettings.SubbandProperties[index]);

                WindowGraphProperties window = new WindowGraphProperties(subband, _customParams);
                window.Owner = System.Windows.Application.Current.MainWindow;
                if (window.ShowDialog().Value)
                {
                    if (!subband.Equals(_appSettings.Graph.GraphSettings.SubbandProperties[index]))
                    {
                        _appSettings.Graph.GraphSettings.SubbandProperties[index].CopyFrom(subband);

                        // The inline control of the same subband is refreshed so that OK does not
                        // write its older copy back.
                        Controls.GraphSubbandProperties inline = (index == (int)SubbandNumber.LEFT) ? _leftGraphSubband : _rightGraphSubband;
                        // The control's Data object is updated in place rather than replaced, and
                        // Init is called again so the shown fields match it.
                        if (inline != null)
                        {
                            inline.Data.CopyFrom(subband);
                            inline.Init();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        #endregion

        #region ComboBoxCommSetttings items
        /// <summary>
        /// Combo box item that wraps a connection type; ComboBox displays an item's ToString, which
        /// is why each wrapper overrides it.
        /// </summary>
        internal class ComboBoxCommSettings_Type
        {
            CommunicationParams.tType _comType;

            public CommunicationParams.tType ComType
            {
                get { return _comType; }
                set { _comType = value; }
            }

            public ComboBoxCommSettings_Type(CommunicationParams.tType comType)
            {
                _comType = comType;
            }

            public override String ToString()
            {
                string comType_msg = "unknown";
                // Directcom, ipnet and modemcom get localized names; any other value keeps the
                // literal "unknown".
                switch (_comType)
                {
                    case CommunicationParams.tType.directcom:
                        comType_msg = StringProvider.GetString("AppSettings_Connection_Type_Direct");
                        break;
                    case CommunicationParams.tType.ipnet:
                        comType_msg = StringProvider.GetString("AppSettings_Connection_Type_IpNet");
                        break;
                    case CommunicationParams.tType.modemcom:
                        comType_msg = StringProvider.GetString("AppSettings_Connection_Type_Modem");
                        break;
                }
                return comType_msg;
            }
        }

        /// <summary>
        /// Port item whose display text adds the optional extra description in parentheses.
        /// </summary>
        internal class ComboBoxCommSettings_CommPort
        {
            string _name;
            string _extra;

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }
            public string Extra
            {
                get { return _extra; }
                set { _extra = value; }
            }

            public ComboBoxCommSettings_CommPort(string name, string extra)
            {
                _name = name;
                _extra = extra;
            }

            public override String ToString()
            {
                String result = _name;
                // A null Extra shows the name alone; for example name COM3 with extra USB gives
                // "COM3 (USB)".
                if (_extra != null)
                {
                    result += " (" + _extra + ")";
                }
                return result;
            }
        }

        /// <summary>
        /// Baud rate item displayed as its plain number, e.g. 9600 shows as "9600".
        /// </summary>
        internal class ComboBoxCommSettings_BaudRate
        {
            int _baudRate;

            public int BaudRate
            {
                get { return _baudRate; }
                set { _baudRate = value; }
            }

            public ComboBoxCommSettings_BaudRate(int baudRate)
            {
                _baudRate = baudRate;
            }

            public override String ToString()
            {
                return String.Format("{0}", _baudRate);
            }
        }

        /// <summary>
        /// Protocol item whose display names are fixed strings, not looked up through
        /// StringProvider.
        /// </summary>
        internal class ComboBoxCommSettings_Protocol
        {
            CommunicationParams.tProtocol _proto;

            public CommunicationParams.tProtocol Proto
            {
                get { return _proto; }
                set { _proto = value; }
            }

            public ComboBoxCommSettings_Protocol(CommunicationParams.tProtocol proto)
            {
                _proto = proto;
            }
            public override String ToString()
            {
                string proto = "unknown";
                // Six protocol values get names; any other value keeps "unknown".
                switch (_proto)
                {
                    case CommunicationParams.tProtocol.modbusrtu:
                        proto = "Modbus RTU";
                        break;
                    case CommunicationParams.tProtocol.modbusascii:
                        proto = "Modbus ASCII";
                        break;
                    case CommunicationParams.tProtocol.modbustcp:
                        proto = "Modbus TCP";
                        break;
                    case CommunicationParams.tProtocol.modbusrtuddd:
                        proto = "Piterflow RS";
                        break;
                    case CommunicationParams.tProtocol.hart_peer_to_peer:
                        proto = "HART (p2p)";
                        break;
                    case CommunicationParams.tProtocol.hart_peer_to_peer_owen:
                        proto = "HART (Owen p2p)";
                        break;
                }
                return proto;
            }
        }
        #endregion
        #region ComboCalibration item

        /// <summary>
        /// Item for choosing one of the reference flowmeters by zero-based index.
        /// </summary>
        internal class ComboCalibration_EtalonFlowmeter
        {
            int _flowmeter;

            public int Flowmeter
            {
                get { return _flowmeter; }
                set { _flowmeter = value; }
            }

            public ComboCalibration_EtalonFlowmeter(int flowmeter)
            {
                _flowmeter = flowmeter;
            }

            public override String ToString()
            {
                string f = "";
                // Indexes 0 to 3 map to the four Etalon resource strings, and any other index,
                // negative or above 3, falls to the default resource. The initial empty string is
                // always replaced.
                switch (_flowmeter)
                {
                    case 0:
                        f = StringProvider.GetString("AppSettings_EtalonFlow_Etalon1");
                        break;
                    case 1:
                        f = StringProvider.GetString("AppSettings_EtalonFlow_Etalon2");
                        break;
                    case 2:
                        f = StringProvider.GetString("AppSettings_EtalonFlow_Etalon3");
                        break;
                    case 3:
                        f = StringProvider.GetString("AppSettings_EtalonFlow_Etalon4");
                        break;
                    default:
                        f = StringProvider.GetString("PiterflowDevice_AccessLevel_Unkn");
                        break;
                }
                return f;
            }
        }
        #endregion
    }
}
