/*
 * Shows live device samples as a two-subband oscilloscope graph and judges whether the newest
 * samples are good enough to calibrate the device at a zero, bottom or top point. The host window
 * drives it through OnMainTimer, which reads the host's latest sample, turns it into one value per
 * subband with GetData, and pushes those values to the Oscill control. It rescales the axes at
 * most every five seconds, refreshes the graph, then counts the run of newest samples that pass
 * the threshold for the current calibration type. Settings changes, data clears and connection
 * changes rebuild or clear the graph through RedrawGraph and ClearGraph. ExecuteCalibration
 * averages the same run of valid samples and hands the resulting parameter writes to the device.
 */
using System;
using System.Windows;
using System.IO;
using OscillNamespace;
using OscillNamespace_MultyLine;
using CommonNamespace;
using System.Collections.Generic;
using GalvoVio.Source;
using GalvoVio.Brilato;

namespace GalvoVio
{
    /// <summary>
    /// Логика взаимодействия для WindowCategoriesCommonCurrentGraph.xaml
    /// </summary>
    public partial class WindowCategoriesCommonCurrentGraph : Window
    {
        /// <summary>
        /// Minimum gap between two scale recalculations in AddDataToGraph; samples arriving inside
        /// the gap are drawn against the last computed scale.
        /// </summary>
        private static TimeSpan _periodRecalcTime = new TimeSpan(0, 0, 0, 5, 0);
        /// <summary>
        /// These four delegates let OscillAddData, RefreshGraph, ClearGraph and LogInformation
        /// re-invoke themselves on the thread that owns the control.
        /// </summary>
        private delegate void OscillAddDataDelegate(PointsData[] values, bool immediate);
        private delegate void RefreshGraphDelegate();
        private delegate void ClearGraphDelegate(bool refresh);
        private delegate void LogInformationDelegate(string str);
        /// <summary>
        /// Set in the constructor only when GraphContainer.Child is exactly of type Oscill; every
        /// graph method after that dereferences it.
        /// </summary>
        private Oscill _oscil;
        /// <summary>
        /// Two buffers reused for every sample, one per subband, overwritten in place by
        /// AddDataToGraph and passed as one array to the graph.
        /// </summary>
        private PointsData[] _tempdata; // 0 - Упрощ + Сж, 1 - расходы

        /// <summary>
        /// Last axis range applied per subband, compared in RecalcGraphScale so that
        /// SetGroupMinMaxValue is only called when the range actually moves.
        /// </summary>
        private float[] _minvalue;
        private float[] _maxvalue;
        private string _workFolder = "";

        private List<BrilatoDevice_CustomParam> _customParams;

        /// <summary>
        /// Starts one period in the past, so the very first AddDataToGraph call already triggers a
        /// scale recalculation.
        /// </summary>
        private DateTime _lastRecalcTime = DateTime.Now - _periodRecalcTime; 

        private MainWindow _mainWnd;
        /// <summary>
        /// Connection counter last seen from the main manager; a different value means a new
        /// connection, and the graph is cleared.
        /// </summary>
        private ulong _connectionCnt;
        /// <summary>
        /// Stays null until CreateLogFile succeeds; AddLineToLog writes nothing while it is null.
        /// </summary>
        private StreamWriter _logFile;

        private bool _showHeader = true;
        private bool _showLeft = true;
        private bool _showRight = true;
        private bool _showBotton = true;
        /// <summary>
        /// Length of the unbroken run of valid newest samples, found by AnalizeValidSamples and
        /// shown in the not-ready label text.
        /// </summary>
        private int _validSamplesCnt;
        private bool _readyToCalibr;
        /// <summary>
        /// True only while the connection status is paired; UpdateValidSamples shows calibration
        /// text only in that state.
        /// </summary>
        private bool _paired;
        private string _individualName = "";
        private InterParameters _interParameters;
        /// <summary>
        /// Cached label texts and colour that UpdateValidSamples compares against the labels, so a
        /// label is only reassigned when its value changed.
        /// </summary>
        private string _strValidSamples = "";
        private string _strProtectState = "";
        private System.Windows.Media.Brush _brushValidSamples = System.Windows.Media.Brushes.Green;

        /// <summary>
        ///         Конструктор
        /// </summary>
        /// <param name="mainWnd"></param>
        /// <param name="showHeader"></param>
        /// <param name="showLeft"></param>
        /// <param name="showRight"></param>
        /// <param name="showBotton"></param>
        public WindowCategoriesCommonCurrentGraph(MainWindow mainWnd,  
            string individualName,
            bool showHeader,
            bool showLeft,
            bool showRight,
            bool showBotton
            )
        {
            // Stored before anything else because PATH_LogFile builds the per-instance log name
            // from it.
            this._individualName = individualName;
 
            InitializeComponent();
            // Detaches the window content from the window's logical tree; WPF allows an element
            // only one logical parent, and MainControl hands MainCtrl out to callers.
            this.RemoveLogicalChild(this.Content);

            _mainWnd = mainWnd;
            _workFolder = App.StartupPath;

            _showHeader = showHeader;
            _showLeft = showLeft;
            _showRight = showRight;
            _showBotton = showBotton;

            if (!_showHeader)
            {
                // MinHeight is zeroed as well because a larger MinHeight would keep the row
                // visible even with Height at 0.
                this.GridPanels_Header_Panel.Height = 0;
                this.GridPanels_Header_Panel.MinHeight = 0;
            }

            if (!_showLeft)
            {
                this.GridPanels_Main_Panel_Left.Width = 0;
            }

            if (!_showRight)
            {
                this.GridPanels_Main_Panel_Right.Width = 0;
            }

            if (!_showBotton)
            {
                this.GridPanels_Footer_Panel.Height = 0;
                this.GridPanels_Footer_Panel.MinHeight = 0;
            }
            
            
            // Snapshot of the custom parameter list taken once; SetGraphProperties matches curve
            // names against it and the properties dialog receives it.
            this._customParams = BrilatoDevice_CustomParamsProvider.Get().CustomParams;

            // One buffer per subband, matching the two groups the graph draws.
            _tempdata = new PointsData[2];   
            for (int i = 0; i < _tempdata.Length; i++)
            {
                _tempdata[i] = new PointsData();
            }
            _minvalue = new float[2];
            _maxvalue = new float[2];

            // An exact type comparison, so a subclass of Oscill in the container would not be
            // picked up.
            if (this.GraphContainer.Child != null && this.GraphContainer.Child.GetType() == typeof(Oscill))
            {
                _oscil = this.GraphContainer.Child as Oscill;
            }

            // Applies the stored layout and scale without a repaint, since no data has been added
            // yet.
            SetGraphProperties(false);

            if (_mainWnd != null)
            {
                // Publishes the initial not-ready state, because _readyToCalibr is still false
                // here.
                _mainWnd.SetReadyToCalibr(this._readyToCalibr);
            }

        } // WindowGraph


        /// <summary>
        /// Gives GetData and ExecuteCalibration access to the device through MainManager; it has to
        /// be set before data reaches the graph or a calibration is started.
        /// </summary>
        internal InterParameters InterParameters
        {
            set
            {
                this._interParameters = value;
            }
            get
            {
                return this._interParameters;
            }
        }


        public System.Windows.UIElement MainControl
        {
            get
            {
                return this.MainCtrl;
            }
        }


        /// <summary>
        /// Log folder under the startup path, for example a startup path of C:\App gives
        /// C:\App\Log.
        /// </summary>
        public string FOLDER_Log
        {
            get
            {
                return _workFolder + "\\Log";
            }
        }


        public string PATH_LogFile
        {
            get
            {
                // An individual name of A gives <log folder>\logGraphUpdateA.txt, so each window
                // instance writes its own file.
                return String.Format("{0}\\logGraphUpdate{1}.txt", FOLDER_Log, this._individualName);
            }
        }


        /// <summary>
        /// Creates the folder only if it is missing; a failure is shown as a warning box and is not
        /// rethrown.
        /// </summary>
        private void CreateFolder(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            } // try
        } // CreateFolder

        private void CreateLogFile(string path)
        {
            try
            {
                // FileMode.Create truncates any earlier log, and FileShare.Read lets other
                // programs read the file while it is open.
                _logFile = new StreamWriter(new FileStream(path, 
                    FileMode.Create, 
                    FileAccess.Write,
                    FileShare.Read),
                    System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            } // try
        } // CreateLogFile

        private void AddLineToLog(string str)
        {
            try
            {
                if (_logFile != null)
                {
                    _logFile.Write(str);
                    // Flushing after every write keeps the file on disk current even if the
                    // program stops without closing the writer.
                    _logFile.Flush();
                } // if
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            } // try
        } // AddLineToLog

        /// <summary>
        /// On the UI thread it stamps the line with date, time and three-digit milliseconds, for
        /// example 7 ms as 007, and appends it; from any other thread it calls itself synchronously
        /// through the Dispatcher, and drops the line if the window is not initialized yet.
        /// </summary>
        internal void LogInformation(string str)
        {
            try
            {
                if (this.Dispatcher.CheckAccess() == true)
                {
                    DateTime dtTo = DateTime.Now;

                    // Guarantees that every entry ends with CRLF, so entries never run together in
                    // the file.
                    if (!str.EndsWith("\r\n"))
                    {
                        str += "\r\n";
                    } // if

                    str = String.Format("{0} {1}.{2}: {3}",
                        DateFormatter.Date_DDMMYYYY(dtTo),
                        DateFormatter.Date_HHMMSS(dtTo),
                        dtTo.Millisecond.ToString("D3"),
                        str);

                    AddLineToLog(str);
                }
                else
                {
                    if (this.IsInitialized == true)
                    {
                        this.Dispatcher.Invoke(new LogInformationDelegate(LogInformation), str);
                    } // if
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        } // LogInformation

        /// <summary>
        /// A null argument is ignored; otherwise the graph is cleared only when the connection
        /// counter changes, while the paired flag is refreshed on every call.
        /// </summary>
        internal void OnConnectionsStatusChangedHandler(InterParameters interParameters)
        {
            try
            {
                if (interParameters != null)
                {
                    if (this._connectionCnt != interParameters.MainManager.ConnectionCnt)
                    {
                        this._connectionCnt = interParameters.MainManager.ConnectionCnt;
                        ClearGraph(true);
                    } // if 

                    this._paired = (interParameters.ConnectionStatus == ILoggerDescription.ConnectionStatus.paired);
                } // if
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        } // OnConnectionsStatusChangedHandler

        internal void UpdateAllParameters()
        {
        } // UpdateAllParameters

        internal void OnAppSettingsChangedHandler(InterParameters interParameters)
        {
            // Any change to the application settings rebuilds the whole graph from the stored
            // history.
            RedrawGraph();
        } // OnAppSettingsChangedHandler

        private void buttonGraphProp_Click(object sender, RoutedEventArgs e)
        {
            // The toolbar button only ever edits the settings of subband 0.
            ShowGraphProperties(0);
        } // buttonGraphProp_Click


        /// <summary>
        /// The dialog edits a copy, so Cancel leaves the stored settings untouched; on OK the copy
        /// is written back, persisted and redrawn only when it differs from what is stored.
        /// </summary>
        private void ShowGraphProperties(int index)
        {
            try
            {
                GraphSettings_Subband graphProp = new GraphSettings_Subband();

                graphProp.CopyFrom(this._mainWnd.AppSettings.Graph.GraphSettings.SubbandProperties[index]);

                WindowGraphProperties wnd = new WindowGraphProperties(graphProp, this._customParams);
                // The dialog is owned by the application's main window, not by this window.
                wnd.Owner = System.Windows.Application.Current.MainWindow;

                if (wnd.ShowDialog() == true)
                {
                    if (!graphProp.Equals(this._mainWnd.AppSettings.Graph.GraphSettings.SubbandProperties[index]))
                    {
                        this._mainWnd.AppSettings.Graph.GraphSettings.SubbandProperties[index].CopyFrom(graphProp);
                        this._mainWnd.StoreAppSettings(this._mainWnd.AppSettings);
                        RedrawGraph();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        } // ShowGraphProperties

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        } // Window_Loaded

        /// <summary>
        /// Each tick adds the host's latest sample, repaints, then re-evaluates calibration
        /// readiness and the status labels, in that order.
        /// </summary>
        internal void OnMainTimer(InterParameters interParameters)
        {
            if (_mainWnd != null)
            {
                // LastData is read under its Sync lock, the same lock UpdateValidSamples and
                // ExecuteCalibration take when they read samples.
                lock (_mainWnd.LastData.Sync)
                {
                    AddDataToGraph(_mainWnd.LastData, false);
                }
                RefreshGraph();

                AnalizeValidSamples();
                UpdateValidSamples();
            } // if
        } // OnMainTimer

        internal void ClearDataNotifier(InterParameters interParameters)
        {
            if (_mainWnd != null)
            {
                // Rebuilds the graph from whatever the host's DataArray holds after the clear.
                RedrawGraph();
            } // if
        } // ClearDataNotifier

        /// <summary>
        /// Returns NaN for a sample marked not valid and for a custom name with no match, so the
        /// graph and the scale code can skip such points.
        /// </summary>
        private float GetData(BrilatoDevice_HistoryParams_DataPoint d, BrilatoDevice_HistoryParams_Regular descr)
        {
            float result = float.NaN;

            BrilatoDevice dev = this._interParameters.MainManager.BrilatoDevice;

            if (!d.NotValid)
            {
                // Built-in sources index KnownParams directly by their enum value. Anything from
                // Size upward is looked up by name among the sample's custom parameters, and no
                // match leaves NaN.
                if (descr.Type < BrilatoDevice_HistoryParams_Regular.tDataSource.Size) 
                {
                    AppSettings appSettings = this._mainWnd.AppSettings;
                    // The measured value is read first and may be replaced below for the etalon
                    // sources.
                    result = d.KnownParams[(int)descr.Type].Value;

                    switch (descr.Type)
                    {
                        case BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon1:
                        case BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon2:
                        case BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon3:
                        case BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon4:

                            // With constant etalons the reading is ignored and the configured
                            // constant for the current calibration type is drawn, for example Top
                            // draws EtalonConstUpperPoint; a calibration type outside the three
                            // cases keeps the measured value.
                            if (appSettings.Calibration.UseEtalonConst)
                            {
                                switch (appSettings.Calibration.CalibrationType)
                                {
                                    case AppSettings_Calibration.tCalibrationType.Zero:
                                        result = 0;
                                        break;
                                    case AppSettings_Calibration.tCalibrationType.Bottom:
                                        result = appSettings.Calibration.EtalonConstLowerPoint;
                                        break;
                                    case AppSettings_Calibration.tCalibrationType.Top:
                                        result = appSettings.Calibration.EtalonConstUpperPoint;
                                        break;
                                }
                            } // if
                            break;
                    } // switch
                }
                else 
                {
                    // The first custom parameter whose name matches wins; later entries with the
                    // same name are never read.
                    for (int i = 0; (i < d.CustomParams.Count); i++)
                    {
                        if (descr.Name.Equals(d.CustomParams[i].Name))
                        {
                            result = d.CustomParams[i].Value;
                            break;
                        } // if
                    } // for
                }
            } // if
            return result;
        } // GetData

        /// <summary>
        /// For each subband it scans up to PointsOnGraph of the newest history samples, computes an
        /// axis range by the subband's scale mode, widens degenerate ranges and sends the range to
        /// the graph only if it changed.
        /// </summary>
        private void RecalcGraphScale()
        {
            try
            {
                if (_mainWnd != null)
                {
                    for (int subband = 0; subband < 2; subband++)
                    {
                        double average = 0;
                        float tempVal = 0;

                        float minK = 0;
                        float maxK = 0;

                        float minKout = 0;
                        float maxKout = 0;

                        float min = 0;
                        float max = 0;
                        float diff = 0;
                        int validCnt = 0;
                        int valueStep = 0;

                        BrilatoDevice_HistoryParams_DataPoint point = null;
                        CurvePropertiesLayout[] curvesArray = null;
                        BrilatoDevice_HistoryParams_DataPointArray array = null;
                        GraphSettings_Subband graphValueProp = subband == 0 ? 
                            this._mainWnd.AppSettings.Graph.GraphSettings.SubbandProperties[0]: 
                            this._mainWnd.AppSettings.Graph.GraphSettings.SubbandProperties[1];

                        AppSettings_Graph_Draw appSettingsGraph = this._mainWnd.AppSettings.Graph.GraphSettings;

                        // Расчет размаха для всех кривых группы
                        curvesArray = subband == 0 ? appSettingsGraph.GraphSettings.Layout.PropL : appSettingsGraph.GraphSettings.Layout.PropR;

                        array = this._mainWnd.DataArray;

                        int cnt = array.GetCount();
                        // The scan is limited both by the history length and by the number of
                        // points the graph shows, so the scale fits the visible window.
                        int pointsToTake = Math.Min(cnt, _mainWnd.AppSettings.Graph.PointsOnGraph);

                        // The point scan is repeated once for each layout curve entry; valueStep
                        // counts the passes, and because min, max and the running average only
                        // gather the same values again, the result does not depend on the number
                        // of passes.
                        for (int i = 0; i < curvesArray.Length; i++)
                        {
                            for (int j = 0; j < pointsToTake; j++)
                            {
                                if ((point = array.GetAt(cnt - 1 - j)) != null)
                                {
                                    tempVal = GetData(point, graphValueProp.DataSource);
                                    if (!float.IsNaN(tempVal))
                                    {
                                        switch (graphValueProp.Scale)
                                        {
                                            case GraphSettings_Subband.tScale.Auto:
                                                // min and max start at 0 and, when the newest point
                                                // (j == 0) on the first curve pass is valid, are
                                                // seeded from it.
                                                if (j == 0 && valueStep == 0)
                                                {
                                                    min = tempVal;
                                                    max = tempVal;
                                                    minKout = minK;
                                                    maxKout = maxK;
                                                } // if
                                                if (tempVal < min) min = tempVal;
                                                if (tempVal > max) max = tempVal;
                                                if (minK < minKout) minKout = minK;
                                                if (maxK > maxKout) maxKout = maxK;
                                                break;
                                            case GraphSettings_Subband.tScale.Fixed:
                                                break;
                                            case GraphSettings_Subband.tScale.Average:
                                                average += tempVal;
                                                break;
                                        }
                                        // Counts every valid value, across all passes, so the
                                        // Average mode divides the matching sum by the matching
                                        // count.
                                        validCnt++;
                                    } // if

                                } // if
                            } // for
                            valueStep++;
                        } // for

                        switch (graphValueProp.Scale)
                        {
                            case GraphSettings_Subband.tScale.Auto:
                                diff = max - min;
                                // Auto mode adds a 5 % margin on each side, for example min 10 and
                                // max 20 give diff 10 and a range of 9.5 to 20.5.
                                minKout = min - (diff * 0.05f);
                                maxKout = max + (diff * 0.05f);
                                break;
                            case GraphSettings_Subband.tScale.Fixed:
                                minKout = graphValueProp.MinValue;
                                maxKout = graphValueProp.MaxValue;
                                break;
                            case GraphSettings_Subband.tScale.Average:
                                // With no valid points this is 0 divided by 0 in double
                                // arithmetic, which gives NaN.
                                average /= validCnt;

                                // Average mode centres a band of plus or minus Deviation percent
                                // of the mean's magnitude, for example a mean of 50 with Deviation
                                // 10 gives 45 to 55.
                                minKout = (float)(average - Math.Abs(average) / 100 * graphValueProp.Deviation);
                                maxKout = (float)(average + Math.Abs(average) / 100 * graphValueProp.Deviation);
                                break;
                        } // switch

                        // Runs after every mode, so even a fixed range with equal bounds is
                        // widened before it reaches the graph.
                        ControlMinMax(ref minKout, ref maxKout);

                        if (_minvalue[subband] != minKout || _maxvalue[subband] != maxKout)
                        {
                            _minvalue[subband] = minKout;
                            _maxvalue[subband] = maxKout;

                            _oscil.SetGroupMinMaxValue(subband, minKout, maxKout);
                        }
                    }
                } // if
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            } // try
        } // RecalcGraphScale

        /// <summary>
        /// Widens a zero-height range: both at 0 becomes -0.001 to 0.001, and equal non-zero bounds
        /// move apart by 1 %, for example 200 and 200 become 198 and 202; any other range is left
        /// as it is.
        /// </summary>
        private void ControlMinMax(ref float min, ref float max)
        {
            if ((min == 0) && (max == 0))
            {
                float diff = 0.001f;

                min = min - diff;
                max = max + diff;
            }
            else
            {
                if (min == max)
                {
                    float diff = Math.Abs(min*0.01f);
                    min = min - diff;
                    max = max + diff;
                } // if
            } // if
        } // ControlMinMax

        /// <summary>
        /// Rebuilds the curve, axis and legend setup for both subbands from the current settings
        /// and pushes all of it into the graph; it repaints only when refresh is true.
        /// </summary>
        private void SetGraphProperties(bool refresh)
        {
            int subband;
            int i;
            int validCurveCnt_K = 0;
            int validCurveCnt_Kout = 0;
            int validCurveCnt2_Kout = 0;
            int legendCurveCnt_K = 0;
            int legendCurveCnt_Kout = 0;
            int legendCurveCnt2_Kout = 0;
            string curveName = "";

            AppSettings_Graph_Draw appSettingsGraph = this._mainWnd.AppSettings.Graph.GraphSettings;
            GraphSettings_Subband graphValueProp;

            GraphPropertiesLayout curvesLayoutProperties = appSettingsGraph.GraphSettings.Layout;
            CurvePropertiesLayout[] curvePropertiesLayoutArray = null;
            GraphCurveDataProperties graphPropertiesCurveData = new GraphCurveDataProperties();
            CurveDataProperties[] propertiesCurveData = null;
            
            // Current values on the graph are shown with four decimal places.
            _oscil.CurrentFormat = "F4";

            for (subband = 0; subband < 2; subband++)
            {
                // The name is reset for each subband; a subband that ends up without a name gets
                // no enabled curve.
                curveName = "";

                graphValueProp = subband == 0 ? appSettingsGraph.SubbandProperties[0] : appSettingsGraph.SubbandProperties[1];

                curvePropertiesLayoutArray = subband == 0 ? curvesLayoutProperties.PropL : curvesLayoutProperties.PropR;

                propertiesCurveData = subband == 0 ? graphPropertiesCurveData.PropL : graphPropertiesCurveData.PropR;

                validCurveCnt_K = 0;
                legendCurveCnt_K = 0;
                
                // A type equal to Size means a custom parameter. It gets a curve name only if that
                // name exists in the current custom parameter list; otherwise the subband stays
                // unnamed and disabled.
                if ((int)graphValueProp.DataSource.Type <= (int)BrilatoDevice_HistoryParams_Regular.tDataSource.Size)
                {
                    if ((int)graphValueProp.DataSource.Type < (int)BrilatoDevice_HistoryParams_Regular.tDataSource.Size)
                    {
                        // None and any built-in source not listed here leave the name empty.
                        switch (graphValueProp.DataSource.Type)
                        {
                            case BrilatoDevice_HistoryParams_Regular.tDataSource.None:
                                curveName = "";
                                break;
                            case BrilatoDevice_HistoryParams_Regular.tDataSource.Discharge:
                                curveName = StringProvider.GetString("GraphPropertiesDlg_DataSource_Discharge");
                                break;
                            case BrilatoDevice_HistoryParams_Regular.tDataSource.ADC:
                                curveName = StringProvider.GetString("GraphPropertiesDlg_DataSource_ADC");
                                break;
                            case BrilatoDevice_HistoryParams_Regular.tDataSource.InductorCurrent:
                                curveName = StringProvider.GetString("GraphPropertiesDlg_DataSource_InductorCurrent");
                                break;
                            case BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon1:
                                curveName = StringProvider.GetString("GraphPropertiesDlg_DataSource_Etalon1");
                                break;
                            case BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon2:
                                curveName = StringProvider.GetString("GraphPropertiesDlg_DataSource_Etalon2");
                                break;
                            case BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon3:
                                curveName = StringProvider.GetString("GraphPropertiesDlg_DataSource_Etalon3");
                                break;
                            case BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon4:
                                curveName = StringProvider.GetString("GraphPropertiesDlg_DataSource_Etalon4");
                                break;
                        } // switch
                    }
                    else
                    {
                        // An empty custom name is never looked up, so it always leaves the subband
                        // disabled.
                        if (!graphValueProp.DataSource.Name.Equals(""))
                        {
                            for (int j = 0; (j < _customParams.Count); j++)
                            {
                                if (graphValueProp.DataSource.Name.Equals(_customParams[j].Name))
                                {
                                    curveName = graphValueProp.DataSource.Name;
                                    break;
                                } // if
                            } // for
                        } // if
                    } // if
                } // if

                for (i = 0; i < propertiesCurveData.Length; i++)
                {
                    // Only curve 0 of a subband carries data, because AddDataToGraph fills only
                    // data slot 0 of each buffer; every other curve is disabled and kept out of
                    // the legend.
                    if ((!curveName.Equals("")) && (i == 0))
                    {
                        validCurveCnt_K++;

                        if (curvePropertiesLayoutArray[i].Legend)
                        {
                            legendCurveCnt_K++;
                        } // if

                        propertiesCurveData[i].Name = curveName;
                        propertiesCurveData[i].Enable = true;
                        propertiesCurveData[i].Color = curvePropertiesLayoutArray[i].CurveColor;
                        propertiesCurveData[i].Width = curvePropertiesLayoutArray[i].Width;
                        propertiesCurveData[i].Current = curvePropertiesLayoutArray[i].Current;
                        propertiesCurveData[i].Legend = curvePropertiesLayoutArray[i].Legend;
                        propertiesCurveData[i].Opacity = curvePropertiesLayoutArray[i].Opacity;
                        propertiesCurveData[i].YOffset = 0;
                    }
                    else
                    {
                        propertiesCurveData[i].Enable = false;
                        propertiesCurveData[i].Legend = false;
                        propertiesCurveData[i].Current = false;
                    }
                } // for


                // Subband 0 feeds the left axis counts and subband 1 the right axis counts used
                // below.
                if (subband == 0)
                {
                    validCurveCnt_Kout = validCurveCnt_K;
                    legendCurveCnt_Kout = legendCurveCnt_K;
                }
                else
                {
                    validCurveCnt2_Kout = validCurveCnt_K;
                    legendCurveCnt2_Kout = legendCurveCnt_K;
                } // if

                // A fixed scale is applied right away; other modes keep the previous range until
                // RecalcGraphScale computes a new one.
                if (graphValueProp.Scale == GraphSettings_Subband.tScale.Fixed)
                {
                    this._minvalue[subband] = graphValueProp.MinValue;
                    this._maxvalue[subband] = graphValueProp.MaxValue;
                } 

            } // for

            // An axis is shown only if its subband has an enabled curve, and the footer only if at
            // least one enabled curve has a legend.
            graphPropertiesCurveData.m_leftvisible = (validCurveCnt_Kout > 0);
                        
            graphPropertiesCurveData.m_rightvisible = (validCurveCnt2_Kout > 0);
            graphPropertiesCurveData.m_headervisible = false;
            
            graphPropertiesCurveData.m_footervisible = ((legendCurveCnt_Kout +
                legendCurveCnt2_Kout) > 0);

            graphPropertiesCurveData.m_headertext = "";
            
            // The graph keeps as many points as the settings show, the same limit RecalcGraphScale
            // uses for its scan.
            _oscil.MaxPoints = this._mainWnd.AppSettings.Graph.PointsOnGraph;
            _oscil.LeftVisible = graphPropertiesCurveData.m_leftvisible;
            _oscil.RightVisible = graphPropertiesCurveData.m_rightvisible;
            _oscil.FooterVisible = graphPropertiesCurveData.m_footervisible;
            _oscil.HeaderVisible = graphPropertiesCurveData.m_headervisible;
            _oscil.HeaderText = graphPropertiesCurveData.m_headertext;
            _oscil.HeaderTextColor = System.Drawing.Color.White;
            _oscil.HeaderTextFont = new System.Drawing.Font("Verdana, Arial, Times New Roman", 10);
            _oscil.MinMaxColor = curvesLayoutProperties.MinMaxColor;
            _oscil.MinMaxFont = curvesLayoutProperties.MinMaxFont;
            _oscil.BgColor = curvesLayoutProperties.BgColor;
            _oscil.GridColor = curvesLayoutProperties.GridColor;
            _oscil.CurrentWidth = curvesLayoutProperties.CurrentWidth;
            _oscil.CurrentOpaque = curvesLayoutProperties.CurrentOpaque;

            // Ranges and curve properties are applied per subband after the global properties have
            // been set.
            for (subband = 0; subband < 2; subband++)
            {
                _oscil.SetGroupMinMaxValue(subband, _minvalue[subband], _maxvalue[subband]);

                propertiesCurveData = (subband == 0) ? graphPropertiesCurveData.PropL : graphPropertiesCurveData.PropR;

                for (i = 0; i < propertiesCurveData.Length; i++)
                {
                    _oscil.SetCurveProperties(subband, i, propertiesCurveData[i]);
                }
            }

            if (refresh)
            {
                RefreshGraph();
            }
        } // SetGraphProperties

        /// <summary>
        /// If called off the control's thread, it re-invokes itself on that thread and returns; a
        /// null array is ignored.
        /// </summary>
        private void OscillAddData(PointsData[] values, bool immediate)
        {
            if (_oscil.InvokeRequired)
            {
                _oscil.Invoke(new OscillAddDataDelegate(OscillAddData), values, immediate);
                return;
            }

            if (values != null)
            {
                // The same _tempdata array is passed on every call and overwritten by the next
                // sample.
                _oscil.AddPoint(values, immediate);
            }
        } // OscillAddData

        private void RefreshGraph()
        {
            if (_oscil.InvokeRequired)
            {
                _oscil.Invoke(new RefreshGraphDelegate(RefreshGraph));
                return;
            }

            _oscil.Refresh();
        } // RefreshGraph

        private void ClearGraph(bool refresh)
        {
            if (_oscil.InvokeRequired)
            {
                _oscil.Invoke(new ClearGraphDelegate(ClearGraph), refresh);
                return;
            }

            // Empties the graph; the repaint is left to the caller when refresh is false, as
            // RedrawGraph does.
            _oscil.Clear();
            if (refresh)
            {
                RefreshGraph();
            }
        } // ClearGraph

        /// <summary>
        /// Fills both subband buffers from one sample, then, if the recalculation period has
        /// passed, rescales before the values are pushed, so a new point is drawn against an
        /// up-to-date range.
        /// </summary>
        private void AddDataToGraph(BrilatoDevice_HistoryParams_DataPoint lastData, bool immediate)
        {
            int i;
            PointsData lastValue = null;
            GraphSettings_Subband graphValueProp;
            DateTime dtStart = DateTime.Now;

            AppSettings_Graph_Draw appSettingsGraph = this._mainWnd.AppSettings.Graph.GraphSettings;

            try
            {

                // Расчет точек
                for (i = 0; i < 2; i++)
                {
                    lastValue = i == 0 ? _tempdata[0] : _tempdata[1];
                    graphValueProp = i == 0 ? appSettingsGraph.SubbandProperties[0] : appSettingsGraph.SubbandProperties[1];

                    // Validity and both labels are copied into both buffers, so the two subbands
                    // always describe the same sample.
                    lastValue.NotValid = lastData.NotValid;
                    lastValue.Label1 = lastData.Label1;
                    lastValue.Label2 = lastData.Label2;

                    // Only data slot 0 is written, matching the single enabled curve per subband
                    // set up by SetGraphProperties.
                    lastValue.GetData(0).Val = GetData(lastData, graphValueProp.DataSource);
                } // for

                // пересчет масштаба графика
                if ((dtStart - this._lastRecalcTime) >= _periodRecalcTime)
                {
                    _lastRecalcTime = dtStart;      // фиксируем начало выполнения оценка и добавление данных + пересчет
                    RecalcGraphScale();             // провести оценку (или назначить фиксированные значения) шкалы графика
                } // if

                OscillAddData(_tempdata, immediate);    // подать данные на график с заданной или пересчитанной оценкой
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        } // AddDataToGraph


        /// <summary>
        /// Replays the newest part of the history into the graph in chronological order, for
        /// example 1000 stored samples and a limit of 300 give indices 700 to 999.
        /// </summary>
        private void AddAllDataToGraph()
        {
            if (_mainWnd != null)
            {
                int i, iTotal, pointsToTake, cnt;
                BrilatoDevice_HistoryParams_DataPointArray array = _mainWnd.DataArray;
                iTotal = array.GetCount();
                pointsToTake = Math.Min(iTotal, array.GetMaxPoints());

                // The scale is computed once before the replay and the timer is reset, so the
                // per-sample AddDataToGraph calls in the loop do not recalculate it again.
                RecalcGraphScale();
                _lastRecalcTime = DateTime.Now;

                for (i = 0; i < pointsToTake; i++)
                {
                    cnt = iTotal - pointsToTake + i;

                    // Points are added with immediate set to true during the replay.
                    AddDataToGraph(array.GetAt(cnt), true);
                } // for
            } // if
        } // AddAllDataToGraph

        /// <summary>
        /// The new type is stored and persisted only when it differs; readiness and labels are
        /// re-evaluated either way, because the validity thresholds depend on the type.
        /// </summary>
        internal void OnCalibrationTypeChanged(AppSettings_Calibration.tCalibrationType t)
        {
            if (t != this._mainWnd.AppSettings.Calibration.CalibrationType)
            {
                this._mainWnd.AppSettings.Calibration.CalibrationType = t;
                _mainWnd.StoreAppSettings(this._mainWnd.AppSettings);
            }

            AnalizeValidSamples();
            UpdateValidSamples();
        } // OnCalibrationTypeChanged

        private void radioType_Checked(object sender, RoutedEventArgs e)
        {
        } // radioType_Checked

        private void toolbarReset_Click(object sender, RoutedEventArgs e)
        {
            if (_mainWnd != null)
            {
                // Clearing is delegated to the host window; the graph itself is rebuilt when
                // ClearDataNotifier is called.
                _mainWnd.ClearData();
            }
        } // toolbarReset_Click

        /// <summary>
        ///      Перестроить графики заново
        /// </summary>
        private void RedrawGraph()
        {
            // Clearing, reconfiguring and replaying all happen without a repaint, so the graph is
            // painted once, after every point is in.
            ClearGraph(false);
            SetGraphProperties(false);
            AddAllDataToGraph();
            RefreshGraph();
        } // RedrawGraph


        /// <summary>
        /// Counts the unbroken run of valid samples from the newest backwards, stopping at the
        /// first invalid one or once AverageSamplesCnt is reached; for example a limit of 10 with
        /// four valid newest samples followed by an invalid one gives 4 and not ready.
        /// </summary>
        private void AnalizeValidSamples()
        {
            int i;
            int idx;

            int validCnt = 0;
            BrilatoDevice_HistoryParams_DataPoint sample;

            BrilatoDevice_HistoryParams_DataPointArray dataArray = this._mainWnd.DataArray;
            AppSettings appSettings = this._mainWnd.AppSettings;

            int totalCnt = dataArray.GetCount();
            int lengthOfSearch = Math.Min(totalCnt, this._mainWnd.AppSettings.Calibration.AverageSamplesCnt);

            for (i = 0; i < lengthOfSearch; i++)
            {
                idx = totalCnt - 1 - i;

                sample = dataArray.GetAt(idx);

                if (AnalizeSampleValidity(sample))
                {
                    validCnt++;

                    if (validCnt >= appSettings.Calibration.AverageSamplesCnt)
                    {
                        break;
                    } // if
                }
                else
                {
                    break;
                } // if

            } // for

            this._validSamplesCnt = validCnt;
            // With AverageSamplesCnt at 0 the loop does not run, and 0 >= 0 marks the window as
            // ready.
            this._readyToCalibr = (validCnt >= appSettings.Calibration.AverageSamplesCnt);

        } // AnalizeValidSamples


        /// <summary>
        /// Validity depends only on the ADC reading's magnitude; a calibration type outside the
        /// three cases makes every sample invalid.
        /// </summary>
        private bool AnalizeSampleValidity(BrilatoDevice_HistoryParams_DataPoint sample)
        {
            float cur;
            bool result = false;
            AppSettings appSettings = this._mainWnd.AppSettings;

            // Validity is judged only on the magnitude of the ADC reading. A NaN reading is
            // never valid.
            cur = sample.KnownParams[(int)BrilatoDevice_HistoryParams_Regular.tDataSource.ADC].Value;

            if (!float.IsNaN(cur))
            {
                cur = Math.Abs(cur);

                switch (appSettings.Calibration.CalibrationType)
                {
                    case AppSettings_Calibration.tCalibrationType.Zero:
                        if (cur < appSettings.Calibration.ThresholdZero)
                        {
                            result = true;
                        } // if
                        break;
                    case AppSettings_Calibration.tCalibrationType.Bottom:
                        if (cur < appSettings.Calibration.ThresholdBottom)
                        {
                            result = true;
                        } // if
                        break;
                    // Top is the only case that needs a reading above its threshold, for example
                    // with ThresholdTop 1000 an ADC of -1500 has magnitude 1500 and is valid.
                    case AppSettings_Calibration.tCalibrationType.Top:
                        if (cur > appSettings.Calibration.ThresholdTop)
                        {
                            result = true;
                        } // if
                        break;
                } // switch
            } // if

            return result;
        } // AnalizeSampleValidity


        /// <summary>
        /// Builds the calibration status texts only while paired: ADC code and etalon flow of the
        /// latest sample, then either all-valid in green or the valid count in red, plus an access
        /// warning; unpaired clears them. The last step always publishes readiness to the host.
        /// </summary>
        private void UpdateValidSamples()
        {
            UInt16 accessLevel = 0;

            float etalonFlow, adcValue;

            string strEtalonFlow = "";

            if (this._paired)
            {
                AppSettings appSettings = this._mainWnd.AppSettings;
                BrilatoDevice_HistoryParams_DataPoint sample;

                // The latest sample is read under its lock so ADC and etalon come from the same
                // sample.
                lock (_mainWnd.LastData.Sync)
                {
                    sample = _mainWnd.LastData;

                    etalonFlow = GetEtalonFlow(sample);
                    adcValue = sample.KnownParams[(int)BrilatoDevice_HistoryParams_Regular.tDataSource.ADC].Value;
                }

                BrilatoDevice dev;

                // Without InterParameters the access level stays 0, so the insufficient-access
                // text is shown.
                if (this._interParameters != null)
                {
                    dev = this._interParameters.MainManager.BrilatoDevice;
                    accessLevel = dev.GetAccessLevel();
                }

                // The ADC value is truncated to a whole number, for example 123.9 shows as 123,
                // the flow is shown with two decimals, and NaN shows as ---.
                strEtalonFlow = String.Format(StringProvider.GetString("CalibrationProcess_AdcCodeWithEtalonFlow"),
                    (float.IsNaN(adcValue)) ? "---" : (((long)adcValue).ToString()),
                    (float.IsNaN(etalonFlow)) ? "---" : FloatFormatter.Set(etalonFlow, "F2"));

                if (this._readyToCalibr)
                {
                    this._strValidSamples = 
                        strEtalonFlow + ", " +
                        StringProvider.GetString("CalibrationProcess_AllSamplesValid");
                    this._brushValidSamples = System.Windows.Media.Brushes.Green;
                }
                else
                {
                    this._strValidSamples =
                        strEtalonFlow + ", " +
                        String.Format(StringProvider.GetString("CalibrationProcess_ValidSamplesOutOf"),
                            this._validSamplesCnt,
                            appSettings.Calibration.AverageSamplesCnt);
                    this._brushValidSamples = System.Windows.Media.Brushes.Red;
                } // if

                // The same access threshold that ExecuteCalibration requires before it writes
                // anything.
                if (accessLevel < 4)
                {
                    this._strProtectState = StringProvider.GetString("CalibrationProcess_InsufficientAccess");
                }
                else
                {
                    this._strProtectState = "";
                } // if
            }
            else
            {
                this._strValidSamples = "";
                this._brushValidSamples = System.Windows.Media.Brushes.Green;
                this._strProtectState = "";
            } // if

            try
            {
                if (!((string)this.labelCalibrationState.Content).Equals(this._strValidSamples))
                {
                    this.labelCalibrationState.Content = this._strValidSamples;
                } // if
                if (this.labelCalibrationState.Foreground != this._brushValidSamples)
                {
                    this.labelCalibrationState.Foreground = this._brushValidSamples;
                } // if

                if (!((string)this.labelProtectState.Content).Equals(this._strProtectState))
                {
                    this.labelProtectState.Content = this._strProtectState;
                } // if
            }
            catch (Exception)
            {
            }

            if (this._mainWnd != null)
            {
                this._mainWnd.SetReadyToCalibr(this._readyToCalibr);
            } // if
        } // UpdateValidSamples

        /// <summary>
        /// With constant etalons the constant for the calibration type is returned (Zero gives 0);
        /// otherwise the reading of the etalon chosen by EtalonFrequencymeter 0 to 3 is returned,
        /// and any other index gives NaN.
        /// </summary>
        private float GetEtalonFlow(BrilatoDevice_HistoryParams_DataPoint sample)
        {
            float result = float.NaN;
            AppSettings appSettings = this._mainWnd.AppSettings;

            if (appSettings.Calibration.UseEtalonConst)
            {
                switch (appSettings.Calibration.CalibrationType)
                {
                    case AppSettings_Calibration.tCalibrationType.Zero:
                        result = 0;
                        break;
                    case AppSettings_Calibration.tCalibrationType.Bottom:
                        result = appSettings.Calibration.EtalonConstLowerPoint;
                        break;
                    case AppSettings_Calibration.tCalibrationType.Top:
                        result = appSettings.Calibration.EtalonConstUpperPoint;
                        break;
                } // switch
            }
            else
            {

                switch (appSettings.Calibration.EtalonFrequencymeter)
                {
                    case 0:
                        result = sample.KnownParams[(int)BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon1].Value;
                        break;
                    case 1:
                        result = sample.KnownParams[(int)BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon2].Value;
                        break;
                    case 2:
                        result = sample.KnownParams[(int)BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon3].Value;
                        break;
                    case 3:
                        result = sample.KnownParams[(int)BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon4].Value;
                        break;
                } // switch
            } // if
            return result;
        } // GetEtalonFlow

        private void toolbarExecute_Click(object sender, RoutedEventArgs e)
        {
            ExecuteCalibration();
        } // toolbarExecute_Click

        /// <summary>
        /// Checks access level and readiness, averages ADC and etalon values over the newest valid
        /// samples, optionally asks the user for the etalon constant, then queues the parameter
        /// writes for the current calibration type on the device.
        /// </summary>
        internal void ExecuteCalibration()
        {
            int i, idx, cnt;
            int validCnt = 0;

            float adcValue, etalonFlow;
            double adcSummator = 0;
            double etalonSummator = 0;

            AppSettings appSettings;
            BrilatoDevice_HistoryParams_DataPoint sample;
            BrilatoDevice_HistoryParams_DataPointArray dataArray = this._mainWnd.DataArray;
            BrilatoDevice dev = this._interParameters.MainManager.BrilatoDevice;
            UInt16 accessLevel = dev.GetAccessLevel();
            appSettings = this._mainWnd.AppSettings;

            BrilatoDevice.BrilatoDevice_WriteDataParams writeData;
            BrilatoDevice_ParamsDescr.Param paramDescr = null;

            cnt = dataArray.GetCount();

            if (accessLevel < 4)
            {
                System.Windows.MessageBox.Show(StringProvider.GetString("CalibrationProcess_InsufficientAccess"),
                    StringProvider.GetString("MessageBoxes_Information"),
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            } // if

            if (!this._readyToCalibr)
            {
                System.Windows.MessageBox.Show(
                    StringProvider.GetString("CalibrationProcess_InsufficientNumberOfValidSamples"),
                    StringProvider.GetString("MessageBoxes_Information"),
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            } // if

            // Walks the whole history from the newest sample backwards and stops at the first
            // sample that fails the threshold, the same rule AnalizeValidSamples uses.
            for (i = 0; i < cnt; i++)
            {
                idx = cnt - 1 - i;

                sample = dataArray.GetAt(idx);

                if (AnalizeSampleValidity(sample))
                {
                    // Takes the same LastData.Sync lock as the timer path while reading the ADC
                    // value.
                    lock (_mainWnd.LastData.Sync)
                    {
                        adcValue = sample.KnownParams[(int)BrilatoDevice_HistoryParams_Regular.tDataSource.ADC].Value;
                    }

                    if (!float.IsNaN(adcValue))
                    {
                        if (appSettings.Calibration.CalibrationType == AppSettings_Calibration.tCalibrationType.Zero)
                        {
                            // A zero calibration always pairs the readings with a flow of 0,
                            // whatever the etalon settings say.
                            etalonFlow = 0;
                        }
                        else
                        {
                            etalonFlow = GetEtalonFlow(sample);
                        } // if

                        // A sample with a NaN etalon flow is skipped without ending the walk, so
                        // the average may reach further back than the run AnalizeValidSamples
                        // counted.
                        if (!float.IsNaN(etalonFlow))
                        {
                            adcSummator += adcValue;
                            etalonSummator += etalonFlow;

                            validCnt++;
                            if (validCnt >= appSettings.Calibration.AverageSamplesCnt)
                            {
                                break;
                            } // if
                        } // if
                    } // if
                }
                else
                {
                    break;
                } // if
            } // for

            // The zero check also keeps the division below from dividing by zero when no sample
            // was usable.
            if ((validCnt == 0) || (validCnt < appSettings.Calibration.AverageSamplesCnt))
            {
                System.Windows.MessageBox.Show(
                    StringProvider.GetString("CalibrationProcess_InsufficientNumberOfValidSamples"),
                    StringProvider.GetString("MessageBoxes_Information"),
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            } // if

            // Plain means, for example three ADC readings of 100, 102 and 104 average to 102.
            adcValue = (float)(adcSummator / validCnt);
            etalonFlow = (float)(etalonSummator / validCnt);

            // Only Bottom and Top calibrations with constant etalons and the ask-every-time option
            // prompt the user; the entered value replaces the averaged flow.
            if (appSettings.Calibration.UseEtalonConst && appSettings.Calibration.Ask4EtalonEveryTime)
            {
                if (appSettings.Calibration.CalibrationType == AppSettings_Calibration.tCalibrationType.Bottom ||
                    appSettings.Calibration.CalibrationType == AppSettings_Calibration.tCalibrationType.Top)
                {
                    object result = null;
                    float defValue;
                    string title = StringProvider.GetString("EnterValue");
                    string description = "";

                    if (appSettings.Calibration.CalibrationType == AppSettings_Calibration.tCalibrationType.Bottom)
                    {
                        defValue = appSettings.Calibration.EtalonConstLowerPoint;
                        description = StringProvider.GetString("AppSettings_EtalonFlow_Ask4ConstEveryTime_Low");
                    }
                    else
                    {
                        defValue = appSettings.Calibration.EtalonConstUpperPoint;
                        description = StringProvider.GetString("AppSettings_EtalonFlow_Ask4ConstEveryTime_High");
                    }

                    // A null result means the user cancelled, and the calibration ends without
                    // writing anything.
                    if ((result = this._mainWnd.RequestUserInput(title, description, defValue)) != null)
                    {
                        etalonFlow = (float)result;

                        // The entered value is also written into the settings as the lower or
                        // upper etalon constant, so it becomes the next default.
                        if (appSettings.Calibration.CalibrationType == AppSettings_Calibration.tCalibrationType.Bottom)
                        {
                            appSettings.Calibration.EtalonConstLowerPoint = etalonFlow;
                        }
                        else
                        {
                            appSettings.Calibration.EtalonConstUpperPoint = etalonFlow;
                            _mainWnd.StoreAppSettings(appSettings);
                        }
                    }
                    else
                    {
                        return;
                    }
                } // if
            } // if

            writeData = new BrilatoDevice.BrilatoDevice_WriteDataParams();

            switch (appSettings.Calibration.CalibrationType)
            {
                case AppSettings_Calibration.tCalibrationType.Zero:
                    // The zero point is written as the device's current zero plus the averaged ADC
                    // reading, for example a current zero of 5 and an average of -3 give 2.
                    adcValue += dev.GetZero();

                    paramDescr = dev.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.Zero);
                    writeData.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(paramDescr, adcValue));


                    break;
                case AppSettings_Calibration.tCalibrationType.Bottom:
                    // Bottom writes the averaged ADC as U1 and the flow as Q1; Top below writes
                    // the same pair as U2 and Q2.
                    paramDescr = dev.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.U1);
                    writeData.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(paramDescr, adcValue));

                    paramDescr = dev.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.Q1);
                    writeData.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(paramDescr, etalonFlow));

                    break;
                case AppSettings_Calibration.tCalibrationType.Top:
                    paramDescr = dev.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.U2);
                    writeData.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(paramDescr, adcValue));

                    paramDescr = dev.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.Q2);
                    writeData.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(paramDescr, etalonFlow));

                    break;
            } // switch

            // Nothing is handed to the device when no case matched and the batch stayed empty.
            if (writeData.Params4Write.Count > 0)
            {
                // Assigning the batch to Params4Write is how the queued values are passed to the
                // device object.
                dev.Params4Write = writeData;
            }

        } // ExecuteCalibration
    } // WindowCategoriesCommonCurrentGraph
}
