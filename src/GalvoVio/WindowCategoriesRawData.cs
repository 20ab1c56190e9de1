/*
 * Shows raw ADC samples and five filtered variants of them on a two-group oscilloscope control,
 * and lets the user edit the filter parameters and view settings. The constructor loads filter and
 * view settings from text files under the startup folder, writing defaults when loading returns
 * null. It then copies the filter values into the DataExchanger singleton, fills the controls and
 * configures the graph. Samples arrive through OnRowDataTick from any thread and are marshalled to
 * the dispatcher. Each sample is stored in _dataArray and added to the oscilloscope, and the axis
 * ranges are recomputed at most once every five seconds. _graphSettings, _oscil, _secondPen and
 * the range arrays must all exist before SetGraphProperties runs.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

using CommonNamespace;
using OscillNamespace_MultyLine;
using OscillNamespace;

namespace GalvoVio {
	/// <summary>
	/// Логика взаимодействия для WindowCategoriesRawData.xaml
	/// </summary>
	public partial class WindowCategoriesRawData : Window {

		/// <summary>
		/// Set by OnConnectionsStatusChangedHandler, which resets it to false on each call and sets
		/// it to true only when the current status is paired.
		/// </summary>
		private bool _paired = false;

		/// <summary>
		/// Brushes used by UpdateConnectionsStatus to colour the status label; _brushDefault is
		/// what the label gets when no status case applies.
		/// </summary>
		private System.Windows.Media.Brush _brushNoConnection = Brushes.DarkGray;
		private System.Windows.Media.Brush _brushConnected = Brushes.DarkBlue;
		private System.Windows.Media.Brush _brushPaired = Brushes.SeaGreen;
		private System.Windows.Media.Brush _brushDefault = Brushes.Black;

		/// <summary>
		/// Root of every settings path below; the constructor sets it to App.StartupPath, so the
		/// files go to &lt;startup&gt;\Settings\Exe.
		/// </summary>
		private string _workFolder = "";

		private MainWindow _mainWnd = null;

		/// <summary>
		/// Each value is the index of a curve, both in a PointsData and in the left-group curve
		/// properties, so SetGraphProperties, AddDataToGraph and RecalcGraphScale must all use this
		/// same order. Size is the number of curves.
		/// </summary>
		private enum tGraph {
			ADCdelta = 0,
			AverageFiltered = 1,
			PulseFiltered = 2,
			ExpFiltered = 3,
			SmartFiltered = 4,
			Special = 5,

			Size = 6
		};

		/// <summary>
		/// Each delegate lets a method re-invoke itself on the thread that owns the window or the
		/// oscilloscope.
		/// </summary>
		private delegate void ClearGraphDelegate(bool refresh);
		private delegate void OnReadAdcQueueStartStopDelegate(bool start);
		private delegate void OnRowDataTickSafeDelegate(int dADC, int dADCanalysed, int AverageFiltered, int PulseFiltered, int ExpFiltered, int SmartFiltered, int Special, bool Second, bool simulation);
		private delegate void OscillAddDataDelegate(PointsData[] values, bool immediate);
		private delegate void RefreshGraphDelegate();

		/// <summary>
		/// Taken from GraphContainer.Child in the constructor; later methods use it without null
		/// checks, so the container must hold an Oscill_MultyLine.
		/// </summary>
		private OscillNamespace_MultyLine.Oscill_MultyLine _oscil = null;
		/// <summary>
		/// Two reusable point buffers: index 0 for the left curve group and index 1 for the right.
		/// Both are refilled for every sample and passed together to AddPoint.
		/// </summary>
		private PointsData[] _tempdata = null;
		/// <summary>
		/// Dashed white pen given to the oscilloscope as LabelPen1; samples whose Label1 is set
		/// take this label.
		/// </summary>
		private System.Drawing.Pen _secondPen = null;

		private WindowCategoriesRawData_FilterSettings _filterSettings = null;
		private GridLength _splitterHeight1 = new GridLength(1);

		private WindowCategoriesRawData_ViewSettings _viewSettings = null;
		private RawDataGraphDraw _graphSettings = null;

		/// <summary>
		/// Current axis range per group, with index 0 for left and 1 for right. SetGraphProperties
		/// overwrites it for Fixed scale and RecalcGraphScale overwrites it whenever a new, non-NaN
		/// range differs.
		/// </summary>
		private float[] _minvalue = null;
		private float[] _maxvalue = null;

		/// <summary>
		/// Copy of the view setting PointsOnGraph; SetGraphProperties hands it to the oscilloscope
		/// as MaxPoints.
		/// </summary>
		private int _pointsOnGraph = 0;

		/// <summary>
		/// One sample object that is overwritten on every tick before it is added to _dataArray and
		/// drawn.
		/// </summary>
		private RawDataSample _lastData = null;
		private RawData_DataPointArray _dataArray = null;

		private GalvoVio.Source.InterParameters _interParameters;

		/// <summary>
		/// Rescale period of 5 s. The stamp starts one period in the past, so the first sample
		/// triggers a rescale at once.
		/// </summary>
		private static TimeSpan _periodRecalcTime = new TimeSpan(0, 0, 0, 5, 0);
		private DateTime _lastRecalcTime = DateTime.Now - _periodRecalcTime;

		/// <summary>
		/// Refresh period of 10 s for simulated data. The stamp starts one period back, so the
		/// first check can pass once the period is exceeded.
		/// </summary>
		private static TimeSpan _periodRefreshGraph = new TimeSpan(0, 0, 0, 10, 0);
		private DateTime _lastRefreshGraph = DateTime.Now - _periodRefreshGraph;

		public WindowCategoriesRawData(MainWindow mainWnd) {
			DataExchanger ex = DataExchanger.Get();

			_mainWnd = mainWnd;

			_workFolder = App.StartupPath;

			InitializeComponent();

			// Removes the content from the window's logical tree; CategoriesContent still returns
			// GridContent.
			this.RemoveLogicalChild(this.Content);

			// Load returning null counts as missing settings: defaults are created and saved at
			// once, so the next start finds a file.
			if ((_filterSettings = ReStoreFilterSettings()) == null) {
				_filterSettings = new WindowCategoriesRawData_FilterSettings();
				StoreFilterSettings(_filterSettings);
			}

			if ((_viewSettings = ReStoreViewSettings()) == null) {
				_viewSettings = new WindowCategoriesRawData_ViewSettings();
				StoreViewSettings(_viewSettings);
			}

			// The exchanger has to hold the loaded values before SetFilterSettings runs, because
			// that method fills the text boxes from the exchanger and not from _filterSettings.
			ex.RawData_AverageFilter_TimeConstant = _filterSettings.RawData_AverageFilter_TimeConstant;

			ex.RawData_PulseFilter_RateLimitProc = _filterSettings.RawData_PulseFilter_RateLimitProc;
			ex.RawData_PulseFilter_RateLimitMin = _filterSettings.RawData_PulseFilter_RateLimitMin;
			ex.RawData_PulseFilter_DeadPeriod = _filterSettings.RawData_PulseFilter_DeadPeriod;
			ex.RawData_PulseFilter_Prefilter = _filterSettings.RawData_PulseFilter_Prefilter;

			ex.RawData_FilePath2Analyse = _filterSettings.FilePath2Analyse;

			ex.RawData_ExpFilter_Prefilter = _filterSettings.RawData_ExpFilter_Prefilter;
			ex.RawData_ExpFilter_TimeConstant = _filterSettings.RawData_ExpFilter_TimeConstant;
			ex.RawData_ExpFilter_Taps = _filterSettings.RawData_ExpFilter_Taps;

			// Keeps the splitter's initial height in _splitterHeight1.
			_splitterHeight1 = MainGrid_Splitter1.Height;

			// comboScale has to be filled before SetViewSettings searches it for the saved scale.
			InitControls();

			SetFilterSettings();

			SetViewSettings();

			// Created before ApplyViewSettings, which writes into its SubbandProperties[0] and
			// [1].
			_graphSettings = new RawDataGraphDraw();
			ApplyViewSettings();

			// Exact type match: a subclass of Oscill_MultyLine would leave _oscil null.
			if(GraphContainer.Child != null && GraphContainer.Child.GetType() == typeof(OscillNamespace_MultyLine.Oscill_MultyLine)) {
				_oscil = GraphContainer.Child as OscillNamespace_MultyLine.Oscill_MultyLine;
			}

			_secondPen = new System.Drawing.Pen(System.Drawing.Color.White);
			_secondPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
			// One unit drawn, three units blank.
			_secondPen.DashPattern = new float[] { 1, 3 };


			_dataArray = new RawData_DataPointArray();

			// Gives the sample store room for 1000 points.
			_dataArray.Alloc(1000);

			_lastData = new RawDataSample();

			_tempdata = new PointsData[2];
			for (int ix = 0; ix < _tempdata.Length; ix++) {
				_tempdata[ix] = new PointsData();
			}

			// Initial ranges of ±100000 for the left group and ±1000000 for the right, kept until
			// a Fixed scale or a rescale replaces them.
			_minvalue = new float[] { -100000.0f, -1000000.0f };
			_maxvalue = new float[] { 100000.0f, 1000000.0f };

			// Passing true pushes every curve and axis setting to the oscilloscope and also
			// redraws it.
			SetGraphProperties(true);
		}

		#region stuff

		/// <summary>
		/// Path chain: StartupPath + "\Settings", then + "\Exe", then the two settings file names.
		/// </summary>
		public string FOLDER_Settings {
			get {
				return _workFolder + "\\Settings";
			}
		}

		public string FOLDER_Settings_Exe {
			get {
				return FOLDER_Settings + "\\Exe";
			}
		}

		public string PATH_FilterSettings_Path {
			get {
				return FOLDER_Settings_Exe + "\\rawDataFilterParams.txt";
			}
		}

		public string PATH_ViewSettings_Path {
			get {
				return FOLDER_Settings_Exe + "\\rawDataViewParams.txt";
			}
		}

		/// <summary>
		/// Returns whatever Load returns; the constructor treats null as "no stored settings".
		/// </summary>
		public WindowCategoriesRawData_FilterSettings ReStoreFilterSettings() {

			WindowCategoriesRawData_FilterSettings settings = null;

			settings = WindowCategoriesRawData_FilterSettings.Load(PATH_FilterSettings_Path);

			return settings;
		}

		public void StoreFilterSettings(WindowCategoriesRawData_FilterSettings settings) {
			settings.Save(PATH_FilterSettings_Path);
		}


		public WindowCategoriesRawData_ViewSettings ReStoreViewSettings() {

			WindowCategoriesRawData_ViewSettings settings = null;

			settings = WindowCategoriesRawData_ViewSettings.Load(PATH_ViewSettings_Path);

			return settings;
		}

		public void StoreViewSettings(WindowCategoriesRawData_ViewSettings settings) {
			settings.Save(PATH_ViewSettings_Path);
		}

		#endregion stuff


		internal GalvoVio.Source.InterParameters InterParameters {
			get { return _interParameters; }
			set { _interParameters = value; }
		}

		#region Window and categories events

		public Grid CategoriesContent {
			get { return GridContent; }
		}

		private void Window_Closed(object sender, System.EventArgs e) {
		}

		#region  GridMain events


		private void GridContent_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
		}

		#endregion GridMain events

		#endregion Window and categories events

		/// <summary>
		/// Recomputes _paired and refreshes the label. With no _interParameters the label shows
		/// disconnected. Any exception is swallowed, so a failing status query leaves the label as
		/// it was.
		/// </summary>
		public void OnConnectionsStatusChangedHandler(Object sender, EventArgs e) {

			try {
				_paired = false;
				if(_interParameters != null) {
					CommonNamespace.ILoggerDescription.ConnectionStatus status = _interParameters.ConnectionStatus;

					if(status == CommonNamespace.ILoggerDescription.ConnectionStatus.paired) {
						_paired = true;
					}
				}

				UpdateConnectionsStatus(_interParameters != null ? _interParameters.ConnectionStatus : CommonNamespace.ILoggerDescription.ConnectionStatus.disconnected);

			}
			catch(Exception) {
			}
		}

		/// <summary>
		/// Builds the label text and brush from the status. Disconnected uses gray, a first
		/// connection uses dark blue, paired uses sea green, and no _interParameters gives plain
		/// "disconnected" in the default black.
		/// </summary>
		private void UpdateConnectionsStatus(CommonNamespace.ILoggerDescription.ConnectionStatus status) {

			try {

				string statusString = "";
				string devInfo = "";
				Brush newBrush = _brushDefault;

				if(_interParameters != null) {

					// Device text is type + DU + "-" + max flow + "-" + class, quoted into the
					// status string.
					devInfo =
						_interParameters.MainManager.BrilatoDevice.GetStrDeviceType() +
						_interParameters.MainManager.BrilatoDevice.GetStrDU() + "-" +
						Brilato.BrilatoDevice.GetStrMaxFlow(_interParameters.MainManager.BrilatoDevice.GetMaxFlowUni()) + "-" +
						_interParameters.MainManager.BrilatoDevice.GetStrClass();
					switch(status) {
						case CommonNamespace.ILoggerDescription.ConnectionStatus.disconnected:
							// A device that has been connected before is named in the message;
							// otherwise only the generic text is shown.
							if(_interParameters.MainManager.BrilatoDevice.WasConnected) {
								statusString = string.Format("{0} \"{1}\"",
									CommonNamespace.StringProvider.GetString("ConnectionStatus_DisconnectedFrom"), devInfo);
							}
							else {
								statusString = CommonNamespace.StringProvider.GetString("ConnectionStatus_Disconnected");
							}
							newBrush = _brushNoConnection;
							break;

						case CommonNamespace.ILoggerDescription.ConnectionStatus.connected:
							// A repeat connection to a known device keeps the no-connection brush;
							// only a first connection gets _brushConnected.
							if(_interParameters.MainManager.BrilatoDevice.WasConnected) {
								statusString = string.Format("{0} \"{1}\"",
									CommonNamespace.StringProvider.GetString("ConnectionStatus_ConnectedTo"), devInfo);
								newBrush = _brushNoConnection;
							}
							else {
								statusString = CommonNamespace.StringProvider.GetString("ConnectionStatus_Connected");
								newBrush = _brushConnected;
							}
							break;

						case CommonNamespace.ILoggerDescription.ConnectionStatus.paired:
							statusString = string.Format("{0} \"{1}\"",
								CommonNamespace.StringProvider.GetString("ConnectionStatus_PairedWith"), devInfo);
							newBrush = _brushPaired;
							break;
					}

				}
				else {
					statusString = CommonNamespace.StringProvider.GetString("ConnectionStatus_Disconnected");
				}

				Label_MainInfo.Content = statusString;
				Label_MainInfo.Foreground = newBrush;

			}
			catch(Exception) {
			}
		}

		public void OnUpdateBrilatoParametersHandler(Object sender, EventArgs e) {
		}

		public void OnWritingChangedHandler(Object sender, EventArgs e) {
		}

		public void OnAppSettingsChangedHandler(Object sender, EventArgs e) {
		}


		/// <summary>
		/// Reads and saves the filter fields first, then sets the exchanger flags that skip
		/// connecting and reading current and debug params, and turns on ReadT3ADCQueue.
		/// </summary>
		private void buttonApply_Click(object sender, RoutedEventArgs e) {
			GetFilterSettings();

			DataExchanger.Get().DontMakeConnection = true;
			DataExchanger.Get().DontReadCurrentParams = true;
			DataExchanger.Get().DontReadDebugParams = true;
			DataExchanger.Get().ReadT3ADCQueue = true;
		}

		/// <summary>
		/// Copies the exchanger's filter values into the text boxes, with floats in "F2" (two
		/// decimals) and the uint fields through ToString; errors are shown in a message box.
		/// </summary>
		private void SetFilterSettings() {
			try {
				DataExchanger ex = DataExchanger.Get();

				textAverage_TimeConst.Text = FloatFormatter.Set(ex.RawData_AverageFilter_TimeConstant, "F2");

				textPulse_RateLimitProc.Text = FloatFormatter.Set(ex.RawData_PulseFilter_RateLimitProc, "F2");
				textPulse_RateLimitMin.Text = ex.RawData_PulseFilter_RateLimitMin.ToString();
				textPulse_DeadPeriod.Text = FloatFormatter.Set(ex.RawData_PulseFilter_DeadPeriod, "F2");
				textPulse_Prefilter.Text = FloatFormatter.Set(ex.RawData_PulseFilter_Prefilter, "F2");


				textExt_TimeConstant.Text = FloatFormatter.Set(ex.RawData_ExpFilter_TimeConstant, "F2");
				textExt_Taps.Text = ex.RawData_ExpFilter_Taps.ToString();
				textExp_Prefilter.Text = FloatFormatter.Set(ex.RawData_ExpFilter_Prefilter, "F2");

				textAnalyseFilePath.Text = ex.RawData_FilePath2Analyse;
			}
			catch(Exception exc) {
				MessageBox.Show(exc.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Reverse of SetFilterSettings: text boxes go to the exchanger, then into _filterSettings,
		/// and then to disk. A parse failure, such as an empty or negative value for a uint field,
		/// jumps to the catch. Values parsed before it are already in the exchanger, but nothing is
		/// saved.
		/// </summary>
		private void GetFilterSettings() {
			try {
				DataExchanger ex = DataExchanger.Get();

				ex.RawData_AverageFilter_TimeConstant = FloatFormatter.Get(textAverage_TimeConst.Text);

				ex.RawData_PulseFilter_RateLimitProc = FloatFormatter.Get(textPulse_RateLimitProc.Text);
				ex.RawData_PulseFilter_RateLimitMin = uint.Parse(textPulse_RateLimitMin.Text);
				ex.RawData_PulseFilter_DeadPeriod = FloatFormatter.Get(textPulse_DeadPeriod.Text);
				ex.RawData_PulseFilter_Prefilter = FloatFormatter.Get(textPulse_Prefilter.Text);


				ex.RawData_ExpFilter_TimeConstant = FloatFormatter.Get(textExt_TimeConstant.Text);
				ex.RawData_ExpFilter_Taps = uint.Parse(textExt_Taps.Text);
				ex.RawData_ExpFilter_Prefilter = FloatFormatter.Get(textExp_Prefilter.Text);

				ex.RawData_FilePath2Analyse = textAnalyseFilePath.Text;

				// The stored settings are taken from the exchanger, so the file matches exactly
				// what the exchanger now holds.
				_filterSettings.RawData_AverageFilter_TimeConstant = ex.RawData_AverageFilter_TimeConstant;

				_filterSettings.RawData_PulseFilter_RateLimitProc = ex.RawData_PulseFilter_RateLimitProc;
				_filterSettings.RawData_PulseFilter_RateLimitMin = ex.RawData_PulseFilter_RateLimitMin;
				_filterSettings.RawData_PulseFilter_DeadPeriod = ex.RawData_PulseFilter_DeadPeriod;
				_filterSettings.RawData_PulseFilter_Prefilter = ex.RawData_PulseFilter_Prefilter;

				_filterSettings.RawData_ExpFilter_TimeConstant = ex.RawData_ExpFilter_TimeConstant;
				_filterSettings.RawData_ExpFilter_Taps = ex.RawData_ExpFilter_Taps;
				_filterSettings.RawData_ExpFilter_Prefilter = ex.RawData_ExpFilter_Prefilter;

				_filterSettings.FilePath2Analyse = ex.RawData_FilePath2Analyse;

				StoreFilterSettings(_filterSettings);
			}
			catch(Exception exc) {
				MessageBox.Show(exc.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Selects the combo item whose Data equals the saved Scale, falling back to the first item
		/// when none matches; then fills the range fields and check boxes.
		/// </summary>
		private void SetViewSettings() {

			try {

				int i, ind = -1;
				for(i = 0; i < comboScale.Items.Count; i++) {
					if(comboScale.Items[i].GetType() == typeof(WindowCategoriesExtraRawData_ComboScale)) {
						WindowCategoriesExtraRawData_ComboScale cbItem = (WindowCategoriesExtraRawData_ComboScale)(comboScale.Items[i]);
						if(cbItem.Data == _viewSettings.Scale) {
							ind = i;
							break;
						}
					}
				}
				if(ind == -1) ind = 0;

				comboScale.SelectedIndex = ind;


				// "F0" shows these values without decimals.
				textMaxValue.Text = FloatFormatter.Set(_viewSettings.MaxValue, "F0");
				textMinValue.Text = FloatFormatter.Set(_viewSettings.MinValue, "F0");
				textDeviation.Text = FloatFormatter.Set(_viewSettings.Deviation, "F0");
				textPointsOnGraph.Text = _viewSettings.PointsOnGraph.ToString();

				checkShowADC.IsChecked = _viewSettings.ShowADC;
				checkShowAverage.IsChecked = _viewSettings.ShowAverage;
				checkShowPulseFiltered.IsChecked = _viewSettings.ShowPulseFiltered;
				checkShowDampFiltered.IsChecked = _viewSettings.ShowDampFiltered;
				checkShowSmartFiltered.IsChecked = _viewSettings.ShowSmartFiltered;
				checkShowSpecial.IsChecked = _viewSettings.ShowSpecial;
			}
			catch(Exception exc) {
				MessageBox.Show(exc.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Reads the view controls into _viewSettings and saves them. With no scale selected it
		/// shows a message and returns before touching any other field.
		/// </summary>
		private void GetViewSettings() {

			try {

				if(comboScale.SelectedIndex == -1) {
					MessageBox.Show("Не выбран масштаб", CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return;
				}
				_viewSettings.Scale = ((WindowCategoriesExtraRawData_ComboScale)comboScale.Items[comboScale.SelectedIndex]).Data;

				_viewSettings.MaxValue = FloatFormatter.Get(textMaxValue.Text);
				_viewSettings.MinValue = FloatFormatter.Get(textMinValue.Text);
				_viewSettings.Deviation = FloatFormatter.Get(textDeviation.Text);
				// A non-numeric entry throws here; fields assigned above stay changed in memory,
				// but the save below is skipped.
				_viewSettings.PointsOnGraph = Convert.ToInt32(textPointsOnGraph.Text); ;

				_viewSettings.ShowADC = checkShowADC.IsChecked.Value;
				_viewSettings.ShowAverage = checkShowAverage.IsChecked.Value;
				_viewSettings.ShowPulseFiltered = checkShowPulseFiltered.IsChecked.Value;
				_viewSettings.ShowDampFiltered = checkShowDampFiltered.IsChecked.Value;
				_viewSettings.ShowSmartFiltered = checkShowSmartFiltered.IsChecked.Value;
				_viewSettings.ShowSpecial = checkShowSpecial.IsChecked.Value;

				StoreViewSettings(_viewSettings);
			}
			catch(Exception exc) {
				MessageBox.Show(exc.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// The left group follows the view settings. The right group is always Auto with a ±1000000
		/// range and a deviation of 2.
		/// </summary>
		private void ApplyViewSettings() {
			try {

				_pointsOnGraph = _viewSettings.PointsOnGraph;

				_graphSettings.SubbandProperties[0].Scale = _viewSettings.Scale;
				_graphSettings.SubbandProperties[0].MaxValue = _viewSettings.MaxValue;
				_graphSettings.SubbandProperties[0].MinValue = _viewSettings.MinValue;
				_graphSettings.SubbandProperties[0].Deviation = _viewSettings.Deviation;

				_graphSettings.SubbandProperties[1].Scale = GraphSettings_Subband.tScale.Auto;
				_graphSettings.SubbandProperties[1].MaxValue = 1000000.0f;
				_graphSettings.SubbandProperties[1].MinValue = -1000000.0f;
				_graphSettings.SubbandProperties[1].Deviation = 2.0f;

			}
			catch(Exception exc) {
				MessageBox.Show(exc.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Builds curve properties for both groups. A left curve is enabled only when its Show flag
		/// is set, while every right curve is disabled. Enabled and legend curves are counted to
		/// decide axis and footer visibility. For example, showing only dADC and Average gives
		/// cntActLeft=2 and cntActRight=0, so only the left axis is visible.
		/// </summary>
		private void SetGraphProperties(bool refresh) {

			int ind, ind2, cntAct, cntLeg, cntActLeft = 0, cntLegLeft = 0, cntActRight = 0, cntLegRight = 0;
			string sCur = "";
			GraphSettings_Subband subProp;
			RawDataGraphDraw gSettings = _graphSettings;

			GraphPropertiesLayout lay = gSettings.GraphSettings.Layout;
			CurvePropertiesLayout[] prop = null;

			GraphCurveDataProperties data = new GraphCurveDataProperties();
			CurveDataProperties[] pData = null;

			// Current values are printed with four decimals.
			_oscil.CurrentFormat = "F4";
			_oscil.LabelPen1 = _secondPen;

			for(ind2 = 0; ind2 < 2; ind2++) {
				sCur = "";

				subProp = ind2 == 0 ? gSettings.SubbandProperties[0] : gSettings.SubbandProperties[1];

				prop = ind2 == 0 ? lay.PropL : lay.PropR;
				pData = ind2 == 0 ? data.PropL : data.PropR;

				cntAct = 0; cntLeg = 0;
				// Indices past tGraph.Special fall into the default case and are disabled.
				for(ind = 0; ind < pData.Length; ind++) {

					if(ind2 == 0) {
						switch((tGraph)ind) {
							case tGraph.ADCdelta: sCur = _viewSettings.ShowADC ? "dADC" : ""; break;
							case tGraph.AverageFiltered: sCur = _viewSettings.ShowAverage ? "Average" : ""; break;
							case tGraph.PulseFiltered: sCur = _viewSettings.ShowPulseFiltered ? "Pulse" : ""; break;
							case tGraph.ExpFiltered: sCur = _viewSettings.ShowDampFiltered ? "Damp" : ""; break;
							case tGraph.SmartFiltered: sCur = _viewSettings.ShowSmartFiltered ? "Smart" : ""; break;
							case tGraph.Special: sCur = _viewSettings.ShowSpecial ? ".Special" : ""; break;
							default: sCur = ""; break;
						}
					}
					else {
						sCur = "";
					}


					// A non-empty name means the curve is shown: it is enabled and takes colour,
					// width and the other flags from the layout.
					if(sCur.Equals("") == false) {
						cntAct++;
						if(prop[ind].Legend) {
							cntLeg++;
						}

						pData[ind].Name = sCur;
						pData[ind].Enable = true;
						pData[ind].Color = prop[ind].CurveColor;
						pData[ind].Width = prop[ind].Width;
						pData[ind].Current = prop[ind].Current;
						pData[ind].Legend = prop[ind].Legend;
						pData[ind].Opacity = prop[ind].Opacity;
						pData[ind].YOffset = 0.0f;
					}
					else {
						// Disabled curves also lose their legend and current-value display, so
						// they count toward neither the footer nor the legend.
						pData[ind].Enable = false;
						pData[ind].Legend = false;
						pData[ind].Current = false;
					}
				}

				if(ind2 == 0) {
					cntActLeft = cntAct; cntLegLeft = cntLeg;
				}
				else {
					cntActRight = cntAct; cntLegRight = cntLeg;
				}

				// Only Fixed scale sets the range here; Auto and Average keep the last range until
				// RecalcGraphScale computes a new one.
				if(subProp.Scale == GraphSettings_Subband.tScale.Fixed) {
					_minvalue[ind2] = subProp.MinValue;
					_maxvalue[ind2] = subProp.MaxValue;
				}
			}

			data.m_leftvisible = (cntActLeft > 0) ? true : false;
			data.m_rightvisible = (cntActRight > 0) ? true : false;

			data.m_headervisible = false;
			// The footer is shown when any curve in either group has a legend.
			data.m_footervisible = ((cntLegLeft + cntLegRight) > 0) ? true : false;
			data.m_headertext = "";

			_oscil.MaxPoints = _pointsOnGraph;
			_oscil.LeftVisible = data.m_leftvisible;
			_oscil.RightVisible = data.m_rightvisible;
			_oscil.FooterVisible = data.m_footervisible;
			_oscil.HeaderVisible = data.m_headervisible;
			_oscil.HeaderText = data.m_headertext;
			_oscil.HeaderTextColor = System.Drawing.Color.White;
			_oscil.HeaderTextFont = new System.Drawing.Font("Verdana, Arial, Times New Roman", 10.0f);
			_oscil.MinMaxColor = lay.MinMaxColor;
			_oscil.MinMaxFont = lay.MinMaxFont;
			_oscil.BgColor = lay.BgColor;
			_oscil.GridColor = lay.GridColor;

			_oscil.CurrentWidth = lay.CurrentWidth;
			_oscil.CurrentOpaque = lay.CurrentOpaque;

			// For each group, the range is set first and then every curve's properties, in index
			// order.
			for(ind2 = 0; ind2 < 2; ind2++) {
				_oscil.SetGroupMinMaxValue(ind2, _minvalue[ind2], _maxvalue[ind2]);

				pData = ind2 == 0 ? data.PropL : data.PropR;

				for(ind = 0; ind < pData.Length; ind++) {
					_oscil.SetCurveProperties(ind2, ind, pData[ind]);
				}
			}

			if(refresh)
				RefreshGraph();
		}

		/// <summary>
		/// When called off the oscilloscope's thread, it invokes itself there synchronously. A null
		/// values array is ignored.
		/// </summary>
		private void OscillAddData(PointsData[] values, bool immediate) {

			if(_oscil.InvokeRequired) {
				_oscil.Invoke(
					new OscillAddDataDelegate(OscillAddData),
					new object[] { values, immediate }
				);
			}
			else {
				if(values != null) {
					_oscil.AddPoint(values, immediate);
				}
			}
		}

		/// <summary>
		/// Redraws on the oscilloscope's thread and stamps _lastRefreshGraph, which
		/// OnRowDataTickHandler uses to throttle simulated refreshes.
		/// </summary>
		void RefreshGraph() {
			if(_oscil.InvokeRequired) {
				_oscil.Invoke(
					new RefreshGraphDelegate(RefreshGraph)
				);
			}
			else {

				_oscil.Refresh();
				_lastRefreshGraph = DateTime.Now;
			}
		}

		/// <summary>
		/// Clears only the oscilloscope's points and leaves _dataArray untouched, unlike the
		/// parameterless ClearGraph.
		/// </summary>
		void ClearGraph(bool refresh) {
			if(_oscil.InvokeRequired) {
				_oscil.Invoke(
					new ClearGraphDelegate(ClearGraph),
					new object[] { refresh }
				);
			}
			else {
				_oscil.Clear();
				if(refresh) {
					RefreshGraph();
				}
			}
		}

		/// <summary>
		/// Copies one sample into both group buffers, so each group receives the same six values.
		/// It rescales when the period has passed and then draws.
		/// </summary>
		private void AddDataToGraph(RawDataSample lastData, bool immediate) {

			PointsData data = null;
			DateTime tNow = DateTime.Now;
			AppSettings_Graph_Draw aGraph = _mainWnd.AppSettings.Graph.GraphSettings;

			try {
				for(int ind = 0; ind < 2; ind++) {
					data = ind == 0 ? _tempdata[0] : _tempdata[1];

					GraphSettings_Subband subProp = ind == 0 ? aGraph.SubbandProperties[0] : aGraph.SubbandProperties[1];

					data.NotValid = lastData.NotValid;
					data.Label1 = lastData.Label1;
					data.Label2 = lastData.Label2;
					data.GetData((int)tGraph.ADCdelta).Val = lastData.ADCdelta;
					data.GetData((int)tGraph.AverageFiltered).Val = lastData.AverageFiltered;
					data.GetData((int)tGraph.PulseFiltered).Val = lastData.PulseFiltered;
					data.GetData((int)tGraph.ExpFiltered).Val = lastData.ExpFiltered;
					data.GetData((int)tGraph.SmartFiltered).Val = lastData.SmartFiltered;
					data.GetData((int)tGraph.Special).Val = lastData.Special;
				}

				// Example: samples at 0 s (the stamp starts 5 s back, so it rescales), 3 s (no
				// rescale) and 5.2 s (rescale, stamp moves to 5.2 s).
				if((tNow - _lastRecalcTime) >= _periodRecalcTime) {
					_lastRecalcTime = tNow;
					RecalcGraphScale();
				}

				OscillAddData(_tempdata, immediate);
			}
			catch(Exception exc) {
				MessageBox.Show(exc.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Replays the newest stored samples, oldest first. For example, 1500 stored with a maximum
		/// of 1000 adds indices 500..1499.
		/// </summary>
		private void AddAllDataToGraph() {

			if(_mainWnd != null) {

				int j, cmin, cmax, ind;

				RawData_DataPointArray array = _dataArray;
				RawDataSample item = null;

				cmax = array.GetCount();
				cmin = Math.Min(cmax, array.GetMaxPoints());

				// Rescales once up front and stamps the time, so the per-sample calls below do not
				// rescale again within the period.
				RecalcGraphScale();
				_lastRecalcTime = DateTime.Now;

				for(j = 0; j < cmin; j++) {
					ind = cmax - cmin + j;

					item = array.GetAt(ind);

					AddDataToGraph(item, true);
				}
			}
		}

		/// <summary>
		/// For each group, scans the newest samples of every enabled curve, newest first, and
		/// derives an axis range from the group's scale mode. The range goes through ControlMinMax
		/// and is pushed to the oscilloscope only when it changed and is not NaN.
		/// </summary>
		private void RecalcGraphScale() {

			int ix, ind, jj, ILenght;
			int cnt = 0;
			int cntTotal = 0;
			int cntDataActive = 0;
			double avg = 0.0f;
			float value = 0.0f;

			float minLeft = 0.0f, maxLeft = 0.0f, minLeftTotal = 0.0f, maxLeftTotal = 0.0f;
			float minRight = 0.0f, maxRight = 0.0f, minRightTotal = 0.0f, maxRightTotal = 0.0f;

			float fDelta = 0.0f;
			float min = 0.0f;
			float max = 0.0f;

			RawDataSample item;
			CurvePropertiesLayout[] prop = null;
			GraphSettings_Subband subProp;

			RawData_DataPointArray array = null;

			RawDataGraphDraw gSettings = _graphSettings;

			try {
				if(_mainWnd != null) {

					for(jj = 0; jj < 2; jj++) {

						avg = 0.0f;
						minLeft = maxLeft = minLeftTotal = maxLeftTotal = 0.0f;
						minRight = maxRight = minRightTotal = maxRightTotal = 0.0f;
						min = max = 0.0f;
						cnt = 0; cntDataActive = 0;

						subProp = jj == 0 ? gSettings.SubbandProperties[0] : gSettings.SubbandProperties[1];
						prop = jj == 0 ? gSettings.GraphSettings.Layout.PropL : gSettings.GraphSettings.Layout.PropR;

						array = _dataArray;

						ILenght = array.GetCount();
						// Limited by the main window's PointsOnGraph setting, not by this window's
						// view setting.
						cntTotal = Math.Min(ILenght, _mainWnd.AppSettings.Graph.PointsOnGraph);

						for(ind = 0; ind < prop.Length; ind++) {

							if(_oscil.GetCurveProperties(jj, ind).Enable) {

								for(ix = 0; ix < cntTotal; ix++) {

									if((item = array.GetAt(ILenght - 1 - ix)) != null) {

										switch((tGraph)ind) {
											case tGraph.ADCdelta: value = item.ADCdelta; break;
											case tGraph.AverageFiltered: value = item.AverageFiltered; break;
											case tGraph.PulseFiltered: value = item.PulseFiltered; break;
											case tGraph.ExpFiltered: value = item.ExpFiltered; break;
											case tGraph.SmartFiltered: value = item.SmartFiltered; break;
											case tGraph.Special: value = item.Special; break;
											default: value = Single.NaN; break;
										}

										if(!Single.IsNaN(value)) {
											switch(subProp.Scale) {
												case GraphSettings_Subband.tScale.Auto:
													// The first value of the first enabled curve seeds
													// min and max, so the initial zeros cannot widen the
													// range.
													if(ix == 0 && cntDataActive == 0) {
														minLeft = value; maxLeft = value;
														minRight = minLeftTotal; maxRight = maxLeftTotal;
													}
													if(value < minLeft) minLeft = value;
													if(value > maxLeft) maxLeft = value;

													if(minRightTotal < minRight) minRight = minRightTotal;
													if(maxRightTotal > maxRight) maxRight = maxRightTotal;
													break;

												case GraphSettings_Subband.tScale.Average:
													avg += value;
													break;
											}
											cnt++;
										}
									}
								}
								// Counts the enabled curves already scanned, so the seeding above
								// happens only once per group.
								cntDataActive++;
							}
						}

						switch(subProp.Scale) {
							case GraphSettings_Subband.tScale.Auto:
								// Auto pads 5% of the span on each side: values from 90 to 110
								// give a span of 20 and a range of 89..111.
								fDelta = maxLeft - minLeft;
								min = minLeft - fDelta * 0.05f;
								max = maxLeft + fDelta * 0.05f;
								break;

							case GraphSettings_Subband.tScale.Fixed:
								min = subProp.MinValue;
								max = subProp.MaxValue;
								break;

							case GraphSettings_Subband.tScale.Average:
								// Average: mean ± |mean|·Deviation/100, so a mean of 200 with
								// Deviation 10 gives 180..220. With no values, cnt is 0, the
								// result is NaN and the range is left unchanged below.
								avg /= cnt;
								min = (float)(avg - Math.Abs(avg) / 100 * subProp.Deviation);
								max = (float)(avg + Math.Abs(avg) / 100 * subProp.Deviation);
								break;
						}

						ControlMinMax(ref min, ref max);

						if(_minvalue[jj] != min || _maxvalue[jj] != max) {
							if(!Single.IsNaN(min) && !Single.IsNaN(max)) {
								_minvalue[jj] = min;
								_maxvalue[jj] = max;
								_oscil.SetGroupMinMaxValue(jj, min, max);

							}
						}
					}
				}
			}
			catch(Exception exc) {
				MessageBox.Show(exc.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Widens a zero-width range so the axis still has a height. A range of 0..0 becomes
		/// ±0.001; 50..50 becomes 49.5..50.5; -50..-50 becomes -50.5..-49.5.
		/// </summary>
		private void ControlMinMax(ref float min, ref float max) {
			if(min == 0 && max == 0) {
				float delta = 0.001f;
				min = min - delta;
				max = max + delta;
			}
			else if(min == max) {
				float delta = Math.Abs(min * 0.01f);
				min = min - delta;
				max = max + delta;
			}
		}

		/// <summary>
		/// Entry point for samples from any thread. On the UI thread the sample is handled
		/// directly. Otherwise it is re-invoked synchronously on the dispatcher, but only once the
		/// window is initialized; before that the sample is dropped.
		/// </summary>
		internal void OnRowDataTick(
			int dADC,
			int dADCanalysed,
			int AverageFiltered,
			int PulseFiltered,
			int ExpFiltered,
			int SmartFiltered,
			int Special, Boolean Second, bool simulation) {

			try {
				if(this.Dispatcher.CheckAccess()) {
					OnRowDataTickHandler(
						dADC,
						dADCanalysed,
						AverageFiltered,
						PulseFiltered,
						ExpFiltered,
						SmartFiltered,
						Special,
						Second,
						simulation
					);
				}
				else {
					if(this.IsInitialized) {
						this.Dispatcher.Invoke(
							new OnRowDataTickSafeDelegate(OnRowDataTick),
							new object[] {
								dADC,
								dADCanalysed,
								AverageFiltered,
								PulseFiltered,
								ExpFiltered,
								SmartFiltered,
								Special,
								Second,
								simulation
							}
						);
					}
				}
			}
			catch(Exception exc) {
				MessageBox.Show(exc.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// On start, clears the stored data and the graph; a stop does nothing. Calls from other
		/// threads are marshalled the same way as in OnRowDataTick.
		/// </summary>
		internal void OnReadAdcQueueStartStop(bool start) {

			try {

				if(this.Dispatcher.CheckAccess()) {
					if(start) {
						ClearGraph();
					}
				}
				else {
					if(this.IsInitialized) {
						this.Dispatcher.Invoke(
							new OnReadAdcQueueStartStopDelegate(OnReadAdcQueueStartStop),
							new object[] { start }
						);
					}
				}
			}
			catch(Exception exc) {
				MessageBox.Show(exc.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		// очищаем все данные и очищаем график
		void ClearGraph() {
			// Stored samples are cleared together with the graph, so a later replay or rescale
			// cannot bring old points back.
			_dataArray.Clear();
			_oscil.Clear();
			RefreshGraph();
		}


		/// <summary>
		/// Writes the values into the shared sample (NotValid and Label2 are left as they were),
		/// stores it and draws it. Live data redraws on every sample, while simulated data redraws
		/// only after more than 10 s since the last refresh.
		/// </summary>
		private void OnRowDataTickHandler(
			int dADC,
			int dADCanalysed,
			int AverageFiltered,
			int PulseFiltered,
			int ExpFiltered,
			int SmartFiltered,
			int Special, bool Second, bool simulation) {

			_lastData.ADCdelta = dADC;
			_lastData.AverageFiltered = AverageFiltered;
			_lastData.PulseFiltered = PulseFiltered;
			_lastData.ExpFiltered = ExpFiltered;
			_lastData.SmartFiltered = SmartFiltered;
			_lastData.Special = Special;
			_lastData.Label1 = Second;

			_dataArray.Add(_lastData);

			AddDataToGraph(_lastData, true);
			if((DateTime.Now - _lastRefreshGraph) > _periodRefreshGraph || simulation == false) {
				RefreshGraph();
			}
		}

		// инициализируем контролы
		private void InitControls() {
			int ix;

			comboScale.Items.Clear();

			for(ix = 0; ix < 3; ix++) {
				WindowCategoriesExtraRawData_ComboScale item = new WindowCategoriesExtraRawData_ComboScale((GraphSettings_Subband.tScale)ix);
				comboScale.Items.Add(item);
			}
		}



		/// <summary>
		/// Order matters: read and save the controls, copy them into _graphSettings, push the curve
		/// properties, then rescale and redraw. If reading fails, the previous values are applied.
		/// </summary>
		private void buttonApplyGraphSettings_Click(object sender, RoutedEventArgs e) {
			GetViewSettings();
			ApplyViewSettings();
			SetGraphProperties(true);

			RecalcGraphScale();
			RefreshGraph();
		}

		private void buttonClearGraph_Click(object sender, RoutedEventArgs e) {
			ClearGraph();
		}

		/// <summary>
		/// Saves the current filter fields and checks that the analysis file path is set and
		/// exists. It then clears everything, runs the main window's test algorithm and rescales
		/// and redraws the result.
		/// </summary>
		private void buttonTestCalc_Click(object sender, RoutedEventArgs e) {
			GetFilterSettings();

			if(_filterSettings.FilePath2Analyse.Equals("")) {
				MessageBox.Show("Выберите файл для расчета!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}

			if(File.Exists(_filterSettings.FilePath2Analyse) == false) {
				MessageBox.Show("Файл для расчета не существует!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}

			ClearGraph();

			_mainWnd.RawAnalyser_TestAlgo();

			RecalcGraphScale();
			RefreshGraph();
		}

		private void buttonBrowse_Click(object sender, RoutedEventArgs e) {

			try {

				int ind;
				string fileName, ext;

				var ext_dot = "xls";
				var openFileDlg = new Microsoft.Win32.OpenFileDialog();

				openFileDlg.Filter = string.Format("{0}(*.{1})|*.{2}",
						"Files to analyse",
						ext_dot,
						ext_dot);

				try {
					// GetDirectoryName can throw on an empty or malformed path; that case and an
					// empty result both fall back to the startup folder.
					openFileDlg.InitialDirectory = Path.GetDirectoryName(_filterSettings.FilePath2Analyse);
				}
				catch(Exception) {
					openFileDlg.InitialDirectory = "";
				}

				if(openFileDlg.InitialDirectory == "") {
					openFileDlg.InitialDirectory = App.StartupPath;
				}

				if(openFileDlg.ShowDialog().Value) {
					fileName = openFileDlg.FileName;
					ext = "." + ext_dot;

					// Appends ".xls" unless the first ".xls" ends the name: "report.xls" is kept,
					// while "report" becomes "report.xls".
					ind = fileName.IndexOf(ext);
					if(ind != (fileName.Length - ext.Length)) {
						fileName += ext;
					}

					textAnalyseFilePath.Text = fileName;

					// Pushes the new path into the exchanger and saves the filter settings file at
					// once.
					GetFilterSettings();
				}
			}
			catch(Exception exc) {
				MessageBox.Show(exc.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}
	}
}
