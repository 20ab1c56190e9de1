/*
 * Lets the user choose an output type for each of two device outputs, F1 and F2, and hands the
 * choice to the device as a parameter write. Both combo boxes are filled from the device's shared
 * output-type list, then set to the values the device currently reports. Language changes and a
 * switch to the paired connection state repeat this refresh. A button click takes the selected
 * entry and assigns a one-entry write set to the device. Until InterParameters is set, every
 * device-related step does nothing, so the combos start with no selection.
 */
using CommonNamespace;
using GalvoVio.Brilato;
using static GalvoVio.Brilato.BrilatoDevice;
using GalvoVio.Source;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace GalvoVio
{
    /// <summary>
    /// Логика взаимодействия для WindowLiteVersion.xaml
    /// </summary>
    public partial class WindowLiteVersion : Window
    {
        [DllImport("MSVCRT.DLL", SetLastError = true)]
        static extern UInt32 time(UInt32 dest);

        /// <summary>
        /// _busy is read and written only through Busy, under the _busysync lock.
        /// </summary>
        bool _quit = false;
        bool _busy = false;
        /// <summary>
        /// Starts non-signalled and is exposed through BusyEvent.
        /// </summary>
        AutoResetEvent _busyevent = new AutoResetEvent(false);
        MainWindow _mainWnd;

        private bool _userStop = false;

        /// <summary>
        /// Stays null after construction until a caller assigns it. SetControls, WriteValue and the
        /// handlers each check it for null first.
        /// </summary>
        internal InterParameters InterParameters
        {
            get
            {
                return _interParameters;
            }
            set
            {
                _interParameters = value;
            }
        }
        private InterParameters _interParameters;

        /// <summary>
        /// Both accessors lock _busysync, so one thread never sees a half-finished update from
        /// another.
        /// </summary>
        public bool Busy
        {
            get
            {
                bool result;
                lock (_busysync)
                {
                    result = _busy;
                }
                return result;
            }
            set
            {
                lock (_busysync)
                {
                    _busy = value;
                }
            }
        }
        public AutoResetEvent BusyEvent
        {
            get
            {
                return _busyevent;
            }
            set
            {
                _busyevent = value;
            }
        }

        /// <summary>
        /// One instance is reused for every write. WriteValue clears it, refills it and then
        /// assigns it to the device.
        /// </summary>
        BrilatoDevice_WriteDataParams _writeDataParams = new BrilatoDevice_WriteDataParams();

        /// <summary>
        /// Exposes the inner grid, which was detached from this window's logical tree in the
        /// constructor.
        /// </summary>
        public Grid CategoriesContent
        {
            get
            {
                return GridContent;
            }
        }

        object _busysync = new object();
        string _workFolder = "";

        public WindowLiteVersion(MainWindow mainWnd)
        {
            _mainWnd = mainWnd;
            // The settings paths derive from this folder. If it is D, PATH_Settings_Path yields
            // D\Settings\Exe\LiteVersionSettings.txt.
            _workFolder = App.StartupPath;

            InitializeComponent();
            // Removes the window's Content as a logical child, so the grid is no longer held as
            // this window's logical child.
            RemoveLogicalChild(Content);

            // InitControls must run before SetControls, because refilling clears Items and with
            // them any selection.
            App.LanguageChanged += OnLanguageChanged;
            InitControls();

            SetControls();
        }

        ~WindowLiteVersion()
        {
        }

        private void GridContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }


        public string FOLDER_Settings
        {
            get
            {
                return _workFolder + "\\Settings";
            }
        }
        public string FOLDER_Settings_Exe
        {
            get
            {
                return FOLDER_Settings + "\\Exe";
            }
        }
        public string PATH_Settings_Path
        {
            get
            {
                return FOLDER_Settings_Exe + "\\LiteVersionSettings.txt";
            }
        }


        private void OnLanguageChanged(object sender, System.EventArgs e)
        {
            InitControls();

            SetControls();
        }

        /// <summary>
        /// Builds the localized text followed by the parameter in quotes and parentheses. For a
        /// parameter F1 the result is &lt;text&gt; ("F1").
        /// </summary>
        private string FormatNotChosenMessage(string parameter)
        {
            return string.Format("{0} (\"{1}\")", StringProvider.GetString("AppSettings_ParameterNotChosen"), parameter);
        }

        private void InitControls()
        {
            FillComboOutputTypes(comboOutput1Type);
            FillComboOutputTypes(comboOutput2Type);
        }

        private void SetControls()
        {
            try
            {
                // Queries the device for its current F1 and F2 types. Any exception here is
                // swallowed and the selections stay as they were.
                if (_interParameters != null)
                {
                    SetComboOutputTypes(comboOutput1Type, _interParameters.MainManager.BrilatoDevice.GetF1OutputType());
                    SetComboOutputTypes(comboOutput2Type, _interParameters.MainManager.BrilatoDevice.GetF2OutputType());
                }
            }
            catch (Exception e)
            {
            }
        }

        private void FillComboOutputTypes(ComboBox combo)
        {
            // Clearing first keeps repeated calls, such as after a language change, from adding
            // duplicate items.
            combo.Items.Clear();
            int i;
            BrilatoDevice_Lists lists = BrilatoDevice_Lists.Get();
            for (i = 0; i < lists.OutputType.GetLength(); i++)
            {
                // Each item pairs the raw value, narrowed to UInt16, with its display text from
                // the same list index.
                combo.Items.Add(new ComboOutputTypes((UInt16)lists.OutputType.GetValueInternal(i), lists.OutputType.GetValueDisplay(i)));
            }
        }

        private void SetComboOutputTypes(ComboBox combo, UInt16 type)
        {
            int i;
            // The index stays -1, so nothing is selected, when the device's type is not in the
            // list. The loop does not stop at a match, so with duplicates the last match wins.
            int sel = -1;
            try
            {
                for (i = 0; i < combo.Items.Count; i++)
                {
                    ComboOutputTypes item = (ComboOutputTypes)combo.Items[i];
                    if (item.Type == type)
                    {
                        sel = i;
                    }
                }
                combo.SelectedIndex = sel;
            }
             catch (Exception e)
             {
                 // Failures are reported to the user through the main window as a warning box.
                 _mainWnd.MyMessageBox(e.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        public void OnConnectionsStatusChangedHandler(object sender, EventArgs e)
        {
            try
            {
                if (_interParameters != null)
                {
                    ILoggerDescription.ConnectionStatus status = _interParameters.ConnectionStatus;
                    // Only the paired state enables the grid, and every other status disables it.
                    // On pairing, SetControls re-reads the device so the combos match its values.
                    if (status == ILoggerDescription.ConnectionStatus.paired)
                    {
                        GridContent.IsEnabled = true;

                        SetControls();
                    }
                    else
                    {
                        GridContent.IsEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void OnUpdateBrilatoParametersHandler(object sender, EventArgs e)
        {
            try
            {
                if (_interParameters != null)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void OnWritingChangedHandler(object sender, EventArgs e)
        {
            try
            {
                if (_interParameters != null)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void OnAppSettingsChangedHandler(object sender, EventArgs e)
        {
            try
            {
                if (_interParameters != null)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void Button_Click_OutputType1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a selection nothing is written and no message is shown.
                if (comboOutput1Type.SelectedItem != null)
                {
                    ComboOutputTypes ot = (ComboOutputTypes)comboOutput1Type.SelectedItem;
                    // The first combo always writes the F1Type parameter and the second the F2Type
                    // parameter.
                    WriteValue(ot.Type, BrilatoDevice_ParamsDescr.Param.tPublicType.F1Type);
                }
            }
            catch (Exception ex)
            {
                _mainWnd.MyMessageBox(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Button_Click_OutputType2(object sender, RoutedEventArgs e)
        {
            try
            {
                if (comboOutput2Type.SelectedItem != null)
                {
                    ComboOutputTypes ot = (ComboOutputTypes)comboOutput2Type.SelectedItem;
                    WriteValue(ot.Type, BrilatoDevice_ParamsDescr.Param.tPublicType.F2Type);
                }
            }
            catch (Exception ex)
            {
                _mainWnd.MyMessageBox(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Looks up the descriptor for param, puts a single (descriptor, value) pair into the
        /// shared write set, and assigns that set to the device's Params4Write. For example,
        /// choosing type 3 in the first combo queues one entry for F1Type with value 3.
        /// </summary>
        private void WriteValue(object val, BrilatoDevice_ParamsDescr.Param.tPublicType param)
        {
            if (_interParameters != null)
            {
                BrilatoDevice_ParamsDescr.Param par = null;
                par = _interParameters.MainManager.BrilatoDevice.Data.GetParam(param);

                // Clearing first ensures the set holds only this one parameter and nothing left
                // over from an earlier click.
                _writeDataParams.Clear();
                _writeDataParams.Params4Write.Add(new BrilatoDevice_WriteData(par, val));
                _interParameters.MainManager.BrilatoDevice.Params4Write = _writeDataParams;
            }
        }

        /// <summary>
        /// Holds the raw output-type value together with its display text. ToString returns Name,
        /// which a ComboBox shows for a plain object when no template or member path is set.
        /// </summary>
        internal class ComboOutputTypes
        {
            public ComboOutputTypes(UInt16 type, string name)
            {
                this.Type = type;
                this.Name = name;
            }
            /// <summary>
            /// This value is compared against the device's reading in SetComboOutputTypes and is
            /// sent by the button handlers.
            /// </summary>
            public UInt16 Type;
            public string Name;
            public override string ToString()
            {
                return Name;
            }
        }
    }
}
