/*
 * Shows a live oscilloscope plot of raw ADC readings from a Brilato device and lets the user
 * choose how the vertical range is scaled. Readings arrive on any thread through
 * OnExtraRowDataTick and are marshalled to the UI thread. There they are stored in a history array
 * and pushed as one point into the Oscill_MultyLine control, whose redraw is throttled and whose
 * range is recomputed from the stored history every few seconds. View settings are loaded from a
 * text file at construction, edited in the side controls, and saved and applied by the Apply
 * button; SetGraphProperties then pushes them to the control. Connection-status events update a
 * status label and stop logging on disconnect.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using WinForms = System.Windows.Forms;
using CommonNamespace;
using OscillNamespace_MultyLine;
using OscillNamespace;
using GalvoVio.Source;
using GalvoVio.Brilato;

namespace GalvoVio
{
    /// <summary>
    /// Interaction logic for WindowCategoriesExtraRawData.xaml
    /// </summary>
    public partial class WindowCategoriesExtraRawData : Window
    {

        #region Properties

        /// <summary>
        /// Starts true, so samples are plotted from the first tick; OnStartStopLogging toggles it,
        /// and it only gates plotting, since every tick is still stored in _dataArray.
        /// </summary>
        bool _logging = true;
        /// <summary>
        /// Recomputed by OnConnectionsStatusChangedHandler on every status change: true only while
        /// the status is paired.
        /// </summary>
        bool _paired = false;

        /// <summary>
        /// Brushes picked by UpdateConnectionsStatus for the status label text; _brushDefault
        /// remains when no InterParameters is attached.
        /// </summary>
        Brush _brushNoConnection = Brushes.DarkGray;
        Brush _brushConnected = Brushes.DarkBlue;
        Brush _brushPaired = Brushes.SeaGreen;
        Brush _brushDefault = Brushes.Black;

        private MainWindow _mainWnd;

        /// <summary>
        /// Taken from GraphContainer in the constructor and null if the container holds any other
        /// child; the graph methods below use it without a null check, so the XAML has to host this
        /// control.
        /// </summary>
        private Oscill_MultyLine _oscil;
        /// <summary>
        /// Two reusable point buffers, one per axis group (0 left, 1 right); AddDataToGraph
        /// overwrites them for every sample instead of allocating new ones.
        /// </summary>
        private PointsData[] _tempdata;
        /// <summary>
        /// Dotted white pen (1 unit on, 3 off) handed to the control as LabelPen1 in
        /// SetGraphProperties.
        /// </summary>
        private System.Drawing.Pen _secondPen;

        private WindowCategoriesExtraRawData_ViewSettings _viewSettings;
        private AppSettings_Graph_Draw _graphSettings;

        /// <summary>
        /// Current vertical range per axis group, index 0 left and 1 right. Fixed settings in
        /// SetGraphProperties and results of RecalcGraphScale overwrite it, and RecalcGraphScale
        /// compares against it so the control is only updated when the range actually changes.
        /// </summary>
        private float[] _minvalue;
        private float[] _maxvalue;

        private string _workFolder = "";

        // Graph
        private int _pointsOnGraph;
        /// <summary>
        /// One sample object reused for every tick: OnExtraRowDataTickHandler writes the new ADC
        /// value into it, then adds it to the history and plots it.
        /// </summary>
        private ExtraRawDataSample _lastData;

        /// <summary>
        /// While samples arrive, the range is recalculated at most every 5 seconds and the graph
        /// repainted at most every 10 milliseconds.
        /// </summary>
        private static TimeSpan _periodRecalcTime = new TimeSpan(0, 0, 0, 5, 0);
        private static TimeSpan _periodRefreshGraph = new TimeSpan(0, 0, 0, 0, 10);

        /// <summary>
        /// Both timestamps start one period in the past, so the very first sample already triggers
        /// a rescale and a repaint.
        /// </summary>
        private DateTime _lastRecalcTime = DateTime.Now - _periodRecalcTime;
        private DateTime _lastRefreshGraph = DateTime.Now - _periodRefreshGraph;

        /// <summary>
        /// History of received samples, given room for 1000 points in the constructor;
        /// RecalcGraphScale and AddAllDataToGraph read it by absolute position, with the newest at
        /// GetCount() - 1.
        /// </summary>
        private ExtraRawData_DataPointArray _dataArray;

        /// <summary>
        /// Source of the connection status and device description; when null the window shows
        /// itself as disconnected.
        /// </summary>
        private InterParameters _interParameters;

        // Splitter
        GridLength         _splitterHeight1 = new GridLength(1);
        /// <summary>
        /// Paths are built under the startup folder, so the view settings live in
        /// &lt;startup&gt;\Settings\Exe\ExtraRawDataViewParams.txt.
        /// </summary>
        public string FOLDER_Settings { get { return _workFolder + "\\Settings"; } }
        public string FOLDER_Settings_Exe { get { return FOLDER_Settings + "\\Exe"; } }
        public string PATH_ViewSettings_Path { get { return FOLDER_Settings_Exe + "\\ExtraRawDataViewParams.txt"; } }

        /// <summary>
        /// Returns whatever Load gives; the constructor treats null as no stored settings and
        /// writes defaults.
        /// </summary>
        public WindowCategoriesExtraRawData_ViewSettings ReStoreViewSettings()
        {
            WindowCategoriesExtraRawData_ViewSettings ret = null;

            ret = WindowCategoriesExtraRawData_ViewSettings.Load(PATH_ViewSettings_Path);

            return ret;
        }

        public void StoreViewSettings(WindowCategoriesExtraRawData_ViewSettings settings)
        {
            settings.Save(PATH_ViewSettings_Path);
        }
        #endregion




        #region Init

        /// <summary>
        /// The order of steps matters: the combo items must exist before SetViewSettings selects
        /// one, _graphSettings must exist before ApplyViewSettings writes into it, and _oscil, the
        /// pen, the buffers and the range arrays must all be set before SetGraphProperties uses
        /// them.
        /// </summary>
        public WindowCategoriesExtraRawData(MainWindow mainWnd)
        {
            _mainWnd = mainWnd;

            _workFolder = App.StartupPath;
            InitializeComponent();
            // Detaches the XAML content from this window's logical tree; CategoriesContent hands
            // out GridContent for use elsewhere, and a WPF element can have only one logical
            // parent.
            this.RemoveLogicalChild(Content);

            // When no settings come back, defaults are created and written at once so the file
            // exists on the next start.
            if ((_viewSettings = ReStoreViewSettings()) == null)
            {
                _viewSettings = new WindowCategoriesExtraRawData_ViewSettings();
                StoreViewSettings(_viewSettings);
            }

            _splitterHeight1 = MainGrid_Splitter1.Height;
            InitControls();
            SetViewSettings();

            _graphSettings = new AppSettings_Graph_Draw();
            ApplyViewSettings();
            
            if (GraphContainer.Child != null &&
                GraphContainer.Child.GetType() == typeof(Oscill_MultyLine))
            {
                _oscil = GraphContainer.Child as Oscill_MultyLine;
            }
            
            // Dash pattern values are in pen-width units: one drawn, three skipped.
            _secondPen = new System.Drawing.Pen(System.Drawing.Color.White);
            _secondPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            _secondPen.DashPattern = new float[] {1, 3};

            // Room for 1000 samples; AddAllDataToGraph limits replay to this capacity through
            // GetMaxPoints.
            _dataArray = new ExtraRawData_DataPointArray();
            _dataArray.Alloc(1000);

            _lastData = new ExtraRawDataSample();

            // Two buffers to match the two axis groups that SetGraphProperties configures; both
            // are passed to the control together on every point.
            _tempdata = new PointsData[2];

            for (int j = 0; j < _tempdata.Length; j++)
            {
                _tempdata[j] = new PointsData();
            }

            // Initial wide ranges, ±100000 for the left group and ±1000000 for the right, kept
            // until a Fixed setting or a rescale replaces them.
            _minvalue = new float[2] { -100000, -1000000 };
            _maxvalue = new float[2] { 100000, 1000000 };

            SetGraphProperties(true);
        }
        #endregion





        #region AddRemoveControlOrContent
        /// <summary>
        /// Set from outside after construction; every use below checks it for null first.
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

        /// <summary>
        /// Returns the grid that the constructor detached from the window's logical tree.
        /// </summary>
        public Grid CategoriesContent
        {
            get
            {
                return GridContent;
            }
        }
        #endregion





        #region Event handlers of Left mains

        private void Window_Closed(object sender, EventArgs e)
        {
        }
        #endregion





        #region Event handlers of Right panels

        private void GridContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion





        #region ExtraRowDataTick
        /// <summary>
        /// Entry point for each raw ADC reading and callable from any thread. Off the UI thread it
        /// re-enters itself through Dispatcher.Invoke, which blocks the caller until the sample has
        /// been handled; before the window is initialized such readings are dropped. Exceptions are
        /// shown in a message box rather than passed to the caller.
        /// </summary>
        internal void OnExtraRowDataTick(BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue a)
        {
            try
            {
                if (Dispatcher.CheckAccess())
                {
                    OnExtraRowDataTickHandler(a);
                }
                else
                {
                    if (IsInitialized)
                    {
                        Dispatcher.Invoke(new OnExtraRowDataTickSafeDelegate(OnExtraRowDataTick), new object[] { a });
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        /// <summary>
        /// Signature used to re-enter OnExtraRowDataTick through the Dispatcher.
        /// </summary>
        private delegate void OnExtraRowDataTickSafeDelegate(BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue a);

        /// <summary>
        /// Marshals to the UI thread the same way as OnExtraRowDataTick; a start signal clears
        /// history and plot so the new run begins empty, while a stop signal changes nothing here.
        /// </summary>
        internal void OnReadAdcQueueStartStop(bool start)
        {
            try
            {
                if (Dispatcher.CheckAccess())
                {
                    if (start == true)
                    {
                        ClearGraph();
                    }
                }
                else
                {
                    if (IsInitialized)
                    {
                        Dispatcher.Invoke(new OnReadAdcQueueStartStopDelegate(OnReadAdcQueueStartStop), new object[] { start });
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        private delegate void OnReadAdcQueueStartStopDelegate(bool start);

        /// <summary>
        /// Clears both the stored history and the plotted points, then repaints; the overload
        /// taking a bool clears only the control.
        /// </summary>
        private void ClearGraph()
        {
            _dataArray.Clear();
            _oscil.Clear();
            RefreshGraph();
        }


        /// <summary>
        /// Runs on the UI thread. Every reading is stored, but it is plotted only while _logging is
        /// true.
        /// </summary>
        private void OnExtraRowDataTickHandler(BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue a)
        {
            _lastData.ADC = a.AdcValue;
            _dataArray.Add(_lastData);

            if (_logging == true)
            {
                AddDataToGraph(_lastData, true);

                // The comparison is strict, so with readings every 2 ms the first repaint comes at
                // 12 ms after the last one, about every sixth reading.
                if ((DateTime.Now - _lastRefreshGraph) > _periodRefreshGraph)
                {
                    RefreshGraph();
                }
            }
        }        
        #endregion





        #region ConnectionStatus, UpdateBrilatoParameters

        /// <summary>
        /// Stops logging when the status is disconnected, then refreshes the label; a null
        /// InterParameters is treated as disconnected. Exceptions are swallowed so a status event
        /// cannot fail in the caller.
        /// </summary>
        public void OnConnectionsStatusChangedHandler(object sender, EventArgs e)
        {
            try
            {
                // Автоматом закрываем LogFile, если было отключение от прибора
                _paired = false;

                if (_interParameters != null)
                {
                    switch (_interParameters.ConnectionStatus)
                    {
                        case ILoggerDescription.ConnectionStatus.paired:
                            _paired = true;
                            break;
                        case ILoggerDescription.ConnectionStatus.disconnected:
                            OnStartStopLogging(false);
                            break;
                    }
                }
                // The label is refreshed for every status, including ones not handled in the
                // switch above.
                UpdateConnectionsStatus(_interParameters != null ?
                                        _interParameters.ConnectionStatus :
                                        ILoggerDescription.ConnectionStatus.disconnected);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the status text and colour. WasConnected chooses between a message that names the
        /// device and a generic one. A paired status always names the device and uses the green
        /// brush. A status outside the three cases leaves an empty message in the default brush,
        /// and exceptions are swallowed.
        /// </summary>
        private void UpdateConnectionsStatus(ILoggerDescription.ConnectionStatus status)
        {
            try
            {
                string message = "";
                string device = "";
                Brush brushMessage = _brushDefault;

                if (_interParameters != null)
                {
                    // Device name is type and DU run together, then max flow and class, separated
                    // by hyphens.
                    device = String.Format("{0}{1}-{2}-{3}",
                        _interParameters.MainManager.BrilatoDevice.GetStrDeviceType(),
                        _interParameters.MainManager.BrilatoDevice.GetStrDU(),
                        BrilatoDevice.GetStrMaxFlow(_interParameters.MainManager.BrilatoDevice.GetMaxFlowUni()),
                        _interParameters.MainManager.BrilatoDevice.GetStrClass());

                    switch (status)
                    {

                        case ILoggerDescription.ConnectionStatus.disconnected:
                            // A device that was connected before gets a message naming it;
                            // otherwise the generic localized text is shown.
                            if (_interParameters.MainManager.BrilatoDevice.WasConnected)
                            {
                                message = String.Format("{0} \"{1}\"", CommonNamespace.StringProvider.GetString("ConnectionStatus_DisconnectedFrom"), device);
                            }
                            else
                            {
                                message = CommonNamespace.StringProvider.GetString("ConnectionStatus_Disconnected");
                            }
                            brushMessage = _brushNoConnection;
                            break;

                        case ILoggerDescription.ConnectionStatus.connected:
                            if (_interParameters.MainManager.BrilatoDevice.WasConnected)
                            {
                                message = String.Format("{0} \"{1}\"", CommonNamespace.StringProvider.GetString("ConnectionStatus_ConnectedTo"), device);
                                brushMessage = _brushNoConnection;
                            }
                            else
                            {
                                message = CommonNamespace.StringProvider.GetString("ConnectionStatus_Connected");
                                brushMessage = _brushConnected;
                            }
                            break;

                        case ILoggerDescription.ConnectionStatus.paired:
                            message = String.Format("{0} \"{1}\"", CommonNamespace.StringProvider.GetString("ConnectionStatus_PairedWith"), device);
                            brushMessage = _brushPaired;
                            break;
                    }
                }
                else
                {
                    message = CommonNamespace.StringProvider.GetString("ConnectionStatus_Disconnected");
                }

                Label_MainInfo.Content = message;
                Label_MainInfo.Foreground = brushMessage;
            }
            catch (Exception)
            {
            }
        }

        public void OnUpdateBrilatoParametersHandler(object sender, EventArgs e)
        {
        }

        public void OnWritingChangedHandler(object sender, EventArgs e)
        {
        }

        public void OnAppSettingsChangedHandler(object sender, EventArgs e)
        {
        }
        #endregion




        #region SubWindow

        // Set

        private void OnStartStopLogging(bool logging)
        {
            // Starting the log puts the shared DataExchanger into ADC-queue mode: it stops making
            // connections and reading current and debug parameters, and reads the T3 ADC queue
            // instead. Stopping only clears _logging and relabels the button, so those
            // DataExchanger flags keep their values.
            _logging = logging;

            if (logging == true)
            {
                // The button text names the action the next click will perform.
                buttonStartLog.Content = "Стоп лог";

                DataExchanger.Get().DontMakeConnection = true;
                DataExchanger.Get().DontReadCurrentParams = true;
                DataExchanger.Get().DontReadDebugParams = true;
                DataExchanger.Get().ReadT3ADCQueue = true;
            }
            else
            {
                buttonStartLog.Content = "Старт лог";
            }
        }

        /// <summary>
        /// Each click flips the current state.
        /// </summary>
        private void buttonStartLog_Click(object sender, RoutedEventArgs e)
        {
            OnStartStopLogging(!_logging);
        }

        /// <summary>
        /// Pushes the stored settings into the controls. Numbers are shown with no decimals (F0).
        /// </summary>
        private void SetViewSettings()
        {
            try
            {
                int n = -1;

                for (int a = 0; a < comboScale.Items.Count; a++)
                {
                    if (comboScale.Items[a].GetType() == typeof(WindowCategoriesExtraRawData_ComboScale))
                    {
                        WindowCategoriesExtraRawData_ComboScale item = (WindowCategoriesExtraRawData_ComboScale)comboScale.Items[a];

                        if (item.Data == _viewSettings.Scale)
                        {
                            n = a;
                            break;
                        }
                    }
                }
                // No combo item matches the saved scale, so the first item is selected.
                if (n == -1)
                {
                    n = 0;
                }
                comboScale.SelectedIndex = n;

                textMaxValue.Text = FloatFormatter.Set(_viewSettings.MaxValue, "F0");
                textMinValue.Text = FloatFormatter.Set(_viewSettings.MinValue, "F0");
                textDeviation.Text = FloatFormatter.Set(_viewSettings.Deviation, "F0");
                textPointsOnGraph.Text = _viewSettings.PointsOnGraph.ToString();
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // Get
        private void GetViewSettings()
        {
            // Reads the controls back into _viewSettings and saves them; with no scale selected
            // nothing is read or saved. Fields are assigned one by one, so a parse failure in,
            // say, the minimum leaves the new maximum in _viewSettings but unsaved. The error is
            // shown and the caller carries on with those values.
            try
            {
                if (comboScale.SelectedIndex == -1)
                {
                    System.Windows.MessageBox.Show("Не выбран масштаб", CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                _viewSettings.Scale = ((WindowCategoriesExtraRawData_ComboScale)comboScale.Items[comboScale.SelectedIndex]).Data;

                _viewSettings.MaxValue = FloatFormatter.Get(textMaxValue.Text);
                _viewSettings.MinValue = FloatFormatter.Get(textMinValue.Text);
                _viewSettings.Deviation = FloatFormatter.Get(textDeviation.Text);
                _viewSettings.PointsOnGraph = int.Parse(textPointsOnGraph.Text);

                StoreViewSettings(_viewSettings);

            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // Apply
        private void ApplyViewSettings()
        {
            // Copies the user's view settings into the left group only.
            try
            {
                _pointsOnGraph = _viewSettings.PointsOnGraph;
                _graphSettings.SubbandProperties[0].Scale = _viewSettings.Scale;
                _graphSettings.SubbandProperties[0].MaxValue = _viewSettings.MaxValue;
                _graphSettings.SubbandProperties[0].MinValue = _viewSettings.MinValue;
                _graphSettings.SubbandProperties[0].Deviation = _viewSettings.Deviation;

                // The right group always gets automatic scaling with ±1000000 limits and a
                // deviation of 2, whatever the user chose.
                _graphSettings.SubbandProperties[1].Scale = GraphSettings_Subband.tScale.Auto;
                _graphSettings.SubbandProperties[1].MaxValue = 1000000;
                _graphSettings.SubbandProperties[1].MinValue = -1000000;
                _graphSettings.SubbandProperties[1].Deviation = 2;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        #endregion

        /// <summary>
        /// Pushes curve and layout settings into the control. Only curve 0 of the left group is
        /// enabled, under the name ADC; every other curve in both groups is disabled with legend
        /// and current-value display off. For a Fixed scale the stored limits replace the group's
        /// range; other scales keep the current range until RecalcGraphScale runs.
        /// </summary>
        private void SetGraphProperties(bool refresh)
        {
            int i;
            int z;
            int nLeftGraphs = 0;
            int nRightGraphs = 0;
            int nLeftLegends = 0;
            int nRightLegends = 0;
            int nOpenedCount = 0;
            int nClosedCount = 0;

            string check = "";

            AppSettings_Graph_Draw graphSettings = _graphSettings;

            GraphSettings_Subband subbandSettings;

            GraphPropertiesLayout graphLayout = graphSettings.GraphSettings.Layout;
            CurvePropertiesLayout[] graphLayout_SubbandProps = null;

            GraphCurveDataProperties properties = new GraphCurveDataProperties();
            CurveDataProperties[] properties_SubbandProps = null;

            // The current value is displayed with four decimals.
            _oscil.CurrentFormat = "F4";
            _oscil.LabelPen1 = _secondPen;
            for (i = 0; i < 2; i++)
            {
                check = "";
                subbandSettings = i == 0 ? graphSettings.SubbandProperties[0] : graphSettings.SubbandProperties[1];
                graphLayout_SubbandProps = i == 0 ? graphLayout.PropL : graphLayout.PropR;
                properties_SubbandProps = i == 0 ? properties.PropL : properties.PropR;

                // nLeftGraphs and nLeftLegends are per-group counters reset on each pass; below
                // they are copied to the left totals (nOpenedCount, nClosedCount) or the right
                // totals.
                nLeftGraphs = 0;
                nLeftLegends = 0;
                for (z = 0; z < properties_SubbandProps.Length; z++)
                {
                    if (i == 0)
                    {
                        switch (z)
                        {
                            case 0:
                                check = "ADC";
                                break;

                            default:
                                check = "";
                                break;
                        }
                    }
                    else
                    {
                        check = "";
                    }

                    // An enabled curve takes its colour, width, current-value flag, legend and
                    // opacity from the layout, with no vertical offset.
                    if (!check.Equals(""))
                    {
                        nLeftGraphs++;
                        if (graphLayout_SubbandProps[z].Legend == true)
                        {
                            nLeftLegends++;
                        }

                        properties_SubbandProps[z].Name = check;
                        properties_SubbandProps[z].Enable = true;
                        properties_SubbandProps[z].Color = graphLayout_SubbandProps[z].CurveColor;
                        properties_SubbandProps[z].Width = graphLayout_SubbandProps[z].Width;
                        properties_SubbandProps[z].Current = graphLayout_SubbandProps[z].Current;
                        properties_SubbandProps[z].Legend = graphLayout_SubbandProps[z].Legend;
                        properties_SubbandProps[z].Opacity = graphLayout_SubbandProps[z].Opacity;
                        properties_SubbandProps[z].YOffset = 0;
                    }
                    else
                    {
                        properties_SubbandProps[z].Enable = false;
                        properties_SubbandProps[z].Legend = false;
                        properties_SubbandProps[z].Current = false;
                    }
                }

                // After the loop, nOpenedCount and nClosedCount hold the left group's curve and
                // legend counts, and the right totals hold the right group's.
                if (i == 0)
                {
                    nOpenedCount = nLeftGraphs;
                    nClosedCount = nLeftLegends;
                }
                else
                {
                    nRightGraphs = nLeftGraphs;
                    nRightLegends = nLeftLegends;
                }

                switch (subbandSettings.Scale)
                {
                    case GraphSettings_Subband.tScale.Fixed:
                        _minvalue[i] = subbandSettings.MinValue;
                        _maxvalue[i] = subbandSettings.MaxValue;
                        break;
                }
            }

            // The left axis shows only when a left curve is enabled, the right axis likewise, and
            // the footer when at least one enabled curve has a legend; with the single ADC curve
            // the right axis stays hidden.
            properties.m_leftvisible = nOpenedCount > 0;
            properties.m_rightvisible = nRightGraphs > 0;
            properties.m_headervisible = false;
            properties.m_footervisible = (nClosedCount + nRightLegends) > 0;
            properties.m_headertext = "";

            // The visible window width comes from the view settings through ApplyViewSettings.
            _oscil.MaxPoints = _pointsOnGraph;

            _oscil.LeftVisible = properties.m_leftvisible;
            _oscil.RightVisible = properties.m_rightvisible;
            _oscil.FooterVisible = properties.m_footervisible;

            _oscil.HeaderVisible = properties.m_headervisible;
            _oscil.HeaderText = properties.m_headertext;
            _oscil.HeaderTextColor = System.Drawing.Color.White;
            _oscil.HeaderTextFont = new System.Drawing.Font("Verdana, Arial, Times New Roman", 10);

            _oscil.MinMaxColor = graphLayout.MinMaxColor;
            _oscil.MinMaxFont = graphLayout.MinMaxFont;

            _oscil.BgColor = graphLayout.BgColor;
            _oscil.GridColor = graphLayout.GridColor;

            _oscil.CurrentWidth = graphLayout.CurrentWidth;
            _oscil.CurrentOpaque = graphLayout.CurrentOpaque;

            // Must follow the loop above, which fills _minvalue, _maxvalue and the curve arrays
            // that are pushed here for both groups.
            for (z = 0; z < 2; z++)
            {
                _oscil.SetGroupMinMaxValue(z, _minvalue[z], _maxvalue[z]);
                properties_SubbandProps = z == 0 ? properties.PropL : properties.PropR;
                for (i = 0; i < properties_SubbandProps.Length; i++)
                {
                    _oscil.SetCurveProperties(z, i, properties_SubbandProps[i]);
                }
            }

            if (refresh == true)
            {
                RefreshGraph();
            }
        }

        private delegate void OscillAddDataDelegate(PointsData[] values, bool immediate);
        /// <summary>
        /// The control is a Windows Forms control, so a call from another thread is forwarded with
        /// a blocking Invoke and this call returns; a null point array is ignored.
        /// </summary>
        private void OscillAddData(PointsData[] values, bool immediate)
        {
            if (_oscil.InvokeRequired)
            {
                _oscil.Invoke(new OscillAddDataDelegate(OscillAddData), new object[] { values, immediate });
                return;
            }

            if (values != null)
            {
                _oscil.AddPoint(values, immediate);
            }
        }


        private delegate void RefreshGraphDelegate();
        /// <summary>
        /// Repaints on the control's thread and records the time used by the 10 ms throttle in
        /// OnExtraRowDataTickHandler.
        /// </summary>
        private void RefreshGraph()
        {
            if (_oscil.InvokeRequired)
            {
                _oscil.Invoke(new RefreshGraphDelegate(RefreshGraph));
                return;
            }

            _oscil.Refresh();
            _lastRefreshGraph = DateTime.Now;
        }


        private delegate void ClearGraphDelegate(bool refresh);
        /// <summary>
        /// Clears only the plotted points; the stored history stays, unlike the parameterless
        /// ClearGraph.
        /// </summary>
        private void ClearGraph(bool refresh)
        {
            if (_oscil.InvokeRequired)
            {
                _oscil.Invoke(new ClearGraphDelegate(ClearGraph), new object[] { refresh });
                return;
            }

            _oscil.Clear();

            if (refresh == true)
            {
                RefreshGraph();
            }
        }

        /// <summary>
        /// Copies one sample into both group buffers and adds them as one point. The range is
        /// recomputed every five seconds before the point is added, so the new range applies from
        /// this point on.
        /// </summary>
        private void AddDataToGraph(ExtraRawDataSample lastData, bool immediate)
        {
            int i;
            PointsData tempdata = null;
            DateTime now = DateTime.Now;
            AppSettings_Graph_Draw graphSettings = _mainWnd.AppSettings.Graph.GraphSettings;

            try
            {
                for (i = 0; i < 2; i++)
                {
                    tempdata = i == 0 ? _tempdata[0] : _tempdata[1];

                    GraphSettings_Subband subbandSettings = i == 0 ? graphSettings.SubbandProperties[0] : graphSettings.SubbandProperties[1];

                    // Each buffer gets the sample's validity, both labels and the ADC value as
                    // data item 0; group 1 receives the same value, but SetGraphProperties
                    // disables all its curves.
                    tempdata.NotValid = lastData.NotValid;
                    tempdata.Label1 = lastData.Label1;
                    tempdata.Label2 = lastData.Label2;
                    tempdata.GetData(0).Val = lastData.ADC;
                }

                // With _lastRecalcTime initialised five seconds in the past, the first sample
                // already satisfies the comparison and triggers a rescale.
                if (now - _lastRecalcTime >= _periodRecalcTime)
                {
                    _lastRecalcTime = now;

                    RecalcGraphScale();
                }
                OscillAddData(_tempdata, immediate);
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        // Fill engine data, every time when graph open
        private void AddAllDataToGraph()
        {
            // Replays history oldest first, limited to the array's capacity. The range is computed
            // once up front and the timer reset, so the per-sample calls do not rescale again
            // during the replay.
            if (_mainWnd != null)
            {
                int i;
                int nTotal;
                int nCopy;
                int pos;

                ExtraRawData_DataPointArray arr = _dataArray;

                nTotal = arr.GetCount();
                nCopy = Math.Min(nTotal, arr.GetMaxPoints());

                RecalcGraphScale();

                _lastRecalcTime = DateTime.Now;

                for (i = 0; i < nCopy; i++)
                {
                    // With 1500 stored samples and room for 1000, nCopy is 1000 and positions 500
                    // through 1499 are added.
                    pos = nTotal - nCopy + i;
                    AddDataToGraph(arr.GetAt(pos), true);
                }
            }
        }

        /// <summary>
        /// Computes a new vertical range for each group from the newest samples, walked newest
        /// first. Only enabled curves contribute, and only curve 0 yields a value (the ADC); other
        /// curves give NaN and are skipped. The control's range changes only when the result
        /// differs from the current one and is not NaN.
        /// </summary>
        private void RecalcGraphScale()
        {
            int i, j;

            int count = 0;
            int active = 0;
            double avg = 0;

            float val = 0;
            float cur = 0;
            float min1 = 0, max1 = 0, min2 = 0, max2 = 0;
            float penMin = 0, penMax = 0;
            ExtraRawDataSample sample = null;

            CurvePropertiesLayout[] subbandLayout;

            GraphSettings_Subband subbandSettings = null;
            ExtraRawData_DataPointArray arr = null;
            AppSettings_Graph_Draw graphSettings = _graphSettings;

            try
            {
                if (_mainWnd != null)
                {
                    for (j = 0; j < 2; j++)
                    {
                        avg = 0;

                        min1 = 0;
                        max1 = 0;
                        min2 = 0;
                        max2 = 0;

                        val = 0;
                        cur = 0;

                        penMin = 0;
                        penMax = 0;

                        count = 0;
                        active = 0;

                        subbandSettings = j == 0 ? graphSettings.SubbandProperties[0] : graphSettings.SubbandProperties[1];
                        subbandLayout = j == 0 ? graphSettings.GraphSettings.Layout.PropL : graphSettings.GraphSettings.Layout.PropR;

                        arr = _dataArray;

                        int total = arr.GetCount();
                        // The number of samples examined is the smaller of the stored count and
                        // the main window's graph PointsOnGraph setting, not this window's own
                        // view setting.
                        int pointsOnGraph = Math.Min(total, _mainWnd.AppSettings.Graph.PointsOnGraph);

                        for (i = 0; i < subbandLayout.Length; i++)
                        {
                            if (_oscil.GetCurveProperties(j, i).Enable == true)
                            {
                                for (int x = 0; x < pointsOnGraph; x++)
                                {
                                    sample = arr.GetAt(total - 1 - x);

                                    if (sample != null)
                                    {
                                        if (i == 0)
                                        {
                                            val = sample.ADC;
                                        }
                                        else
                                        {
                                            val = float.NaN;
                                        }
                                        if (!float.IsNaN(val))
                                        {
                                            switch (subbandSettings.Scale)
                                            {
                                                case GraphSettings_Subband.tScale.Auto:
                                                    // The first sample of the first enabled curve seeds
                                                    // min and max, so the range is not pulled towards
                                                    // the initial zeros.
                                                    if (x == 0 && active == 0)
                                                    {
                                                        min1 = val;
                                                        max1 = val;
                                                        min2 = cur;
                                                        max2 = cur;
                                                    }

                                                    if (val < min1)
                                                    {
                                                        min1 = val;
                                                    }
                                                    if (val > max1)
                                                    {
                                                        max1 = val;
                                                    }
                                                    if (cur < min2)
                                                    {
                                                        min2 = cur;
                                                    }
                                                    if (cur > max2)
                                                    {
                                                        max2 = cur;
                                                    }

                                                    break;

                                                case GraphSettings_Subband.tScale.Average:
                                                    avg += val;
                                                    break;
                                            }
                                            // Counts only non-NaN values, which the Average branch
                                            // divides by.
                                            count++;
                                        }
                                    }
                                }
                                active++;
                            }
                        }

                        switch (subbandSettings.Scale)
                        {
                            // Auto adds 5% of the span on each side: min 100 and max 200 give 95
                            // to 205.
                            case GraphSettings_Subband.tScale.Auto:
                                float span = max1 - min1;
                                penMin = min1 - span * 0.05f;
                                penMax = max1 + span * 0.05f;
                                break;

                            case GraphSettings_Subband.tScale.Fixed:
                                penMin = subbandSettings.MinValue;
                                penMax = subbandSettings.MaxValue;
                                break;

                            // Average centres the range on the mean and widens it by Deviation
                            // percent of its magnitude. Mean 1000 with Deviation 2 gives 980 to
                            // 1020, and mean -1000 gives -1020 to -980. With no valid samples
                            // count is 0, the double division yields NaN, and the check below
                            // leaves the range unchanged.
                            case GraphSettings_Subband.tScale.Average:
                                avg /= count;
                                penMin = (float)(avg - Math.Abs(avg) / 100.0 * subbandSettings.Deviation);
                                penMax = (float)(avg + Math.Abs(avg) / 100.0 * subbandSettings.Deviation);
                                break;
                        }
                        // Keeps the range from collapsing to a single value when every sample is
                        // equal.
                        ControlMinMax(ref penMin, ref penMax);

                        // Both the change test and the NaN test must pass before the stored range
                        // and the control are updated.
                        if (_minvalue[j] != penMin || _maxvalue[j] != penMax)
                        {
                            if (!float.IsNaN(penMin) && !float.IsNaN(penMax))
                            {
                                _minvalue[j] = penMin;
                                _maxvalue[j] = penMax;
                                _oscil.SetGroupMinMaxValue(j, penMin, penMax);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Widens an empty range: 0..0 becomes -0.001..0.001, and a nonzero equal pair widens by 1%
        /// of its magnitude, so 50..50 becomes 49.5..50.5. Ranges with min different from max are
        /// returned unchanged.
        /// </summary>
        private void ControlMinMax(ref float min, ref float max)
        {
            if (min == 0 && max == 0)
            {
                float delta = 0.001f;
                min -= delta;
                max += delta;
            }
            else if (min == max)
            {
                float delta = Math.Abs(min * 0.01f);
                min -= delta;
                max += delta;
            }
        }

        // Init controls
        private void InitControls()
        {
            // Adds one item per scale value cast from 0, 1 and 2, so the item order follows the
            // enum's numeric values; SetViewSettings relies on these items already being present.
            comboScale.Items.Clear();
            for (int i = 0; i < 3; i++)
            {
                WindowCategoriesExtraRawData_ComboScale item = new WindowCategoriesExtraRawData_ComboScale((GraphSettings_Subband.tScale)i);
                comboScale.Items.Add(item);
            }
        }

        /// <summary>
        /// Reads and saves the controls, copies them into the graph settings, pushes them to the
        /// control, recomputes the range from the history, then repaints.
        /// </summary>
        private void buttonApplyGraphSettings_Click(object sender, RoutedEventArgs e)
        {
            GetViewSettings();
            ApplyViewSettings();
            SetGraphProperties(true);
            RecalcGraphScale();
            RefreshGraph();
        }

        /// <summary>
        /// Clears the stored history as well as the plot.
        /// </summary>
        private void buttonClearGraph_Click(object sender, RoutedEventArgs e)
        {
            ClearGraph();
        }
    }

    /// <summary>
    /// Combo box entry wrapping one scale value. ToString supplies the localized text the combo box
    /// displays, and GetViewSettings and SetViewSettings read the value back through Data.
    /// </summary>
    class WindowCategoriesExtraRawData_ComboScale
    {
        GraphSettings_Subband.tScale _data;

        public GraphSettings_Subband.tScale Data
        {
            get { return _data; }
        }

        internal WindowCategoriesExtraRawData_ComboScale(GraphSettings_Subband.tScale data)
        {
            _data = data;
        }

        /// <summary>
        /// Any value outside the three known scales is shown as "error".
        /// </summary>
        public override string ToString()
        {
            switch (_data)
            {
                case GraphSettings_Subband.tScale.Auto:
                    return CommonNamespace.StringProvider.GetString("GraphProperties_CurveScaleMinMax");

                case GraphSettings_Subband.tScale.Fixed:
                    return CommonNamespace.StringProvider.GetString("GraphProperties_CurveScaleFixed");

                case GraphSettings_Subband.tScale.Average:
                    return CommonNamespace.StringProvider.GetString("GraphProperties_CurveScaleAverage");

                default:
                    return "error";
            }
        }
    }    
}
