/*
 * Edits application settings in a dialog. The constructor clones the caller's AppSettings into a
 * private working copy, fills combo boxes and the reference-flowmeter channel array, then pushes
 * the copy's values into the controls. On OK, GetValues reads the controls back into the same
 * copy, section by section. The dialog closes with DialogResult true only if every section
 * succeeds. The caller's object is never written here; the edited copy is exposed through the
 * AppSettings property. Graph layout and subband buttons open nested property dialogs on copies
 * and merge changes back only when those dialogs are accepted and the values differ.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO.Ports; // SerialPort.GetPortNames
using System.Xml.Serialization; // XmlSerializer
using System.Xml; // XmlReader
using CommonNamespace;
using GalvoVio.Brilato;

namespace GalvoVio
{
	public partial class WindowSettings : Window
	{
		// *** ComboBox data wrappers
		internal class ComboBoxCommSettings_Type
		{
			private Communications.CommunicationParams.tType _comType;
			public Communications.CommunicationParams.tType ComType { get { return _comType; } set { _comType = value; } }
			public ComboBoxCommSettings_Type(Communications.CommunicationParams.tType comType)
			{
				_comType = comType;
			}
			/// <summary>
			/// Maps the connection type to a localized label; a value outside the three handled
			/// cases shows the fixed text "unknown".
			/// </summary>
			public override string ToString()
			{
				string s = "unknown";
				switch (_comType)
				{
					case Communications.CommunicationParams.tType.directcom: s = StringProvider.GetString("AppSettings_Connection_Type_Direct"); break;
					case Communications.CommunicationParams.tType.ipnet: s = StringProvider.GetString("AppSettings_Connection_Type_IpNet"); break;
					case Communications.CommunicationParams.tType.modemcom: s = StringProvider.GetString("AppSettings_Connection_Type_Modem"); break;
				}
				return s;
			}
		}

		/// <summary>
		/// Combo item for a serial port name. ToString appends the extra marker in parentheses when
		/// it is not null, so ("COM3", "*") displays as "COM3 (*)" and ("COM1", null) displays as
		/// "COM1".
		/// </summary>
		internal class ComboBoxCommSettings_CommPort
		{
			private string _name;
			public string Name { get { return _name; } set { _name = value; } }
			private string _extra;
			public string Extra { get { return _extra; } set { _extra = value; } }
			public ComboBoxCommSettings_CommPort(string name, string extra)
			{
				_name = name;
				_extra = extra;
			}
			public override string ToString()
			{
				string s = _name;
				if (_extra != null)
					s += " (" + _extra + ")";
				return s;
			}
		}

		/// <summary>
		/// Combo item holding an integer, displayed as its plain decimal text.
		/// </summary>
		internal class ComboBox_Int
		{
			private int _val;
			public int Val { get { return _val; } set { _val = value; } }
			public ComboBox_Int(int val)
			{
				_val = val;
			}
			public override string ToString()
			{
				return String.Format("{0}", _val);
			}
		}

		/// <summary>
		/// Combo item holding a baud rate, displayed as its plain decimal text, so 9600 shows as
		/// "9600".
		/// </summary>
		internal class ComboBoxCommSettings_BaudRate
		{
			private int _baudRate;
			public int BaudRate { get { return _baudRate; } set { _baudRate = value; } }
			public ComboBoxCommSettings_BaudRate(int baudRate)
			{
				_baudRate = baudRate;
			}
			public override string ToString()
			{
				return String.Format("{0}", _baudRate);
			}
		}

		internal class ComboBoxCommSettings_Protocol
		{
			private Communications.CommunicationParams.tProtocol _proto;
			public Communications.CommunicationParams.tProtocol Proto { get { return _proto; } set { _proto = value; } }
			public ComboBoxCommSettings_Protocol(Communications.CommunicationParams.tProtocol proto)
			{
				_proto = proto;
			}
			/// <summary>
			/// Protocol labels are fixed strings rather than localized ones; an unlisted protocol
			/// shows "unknown".
			/// </summary>
			public override string ToString()
			{
				string s = "unknown";
				switch (_proto)
				{
					case Communications.CommunicationParams.tProtocol.modbusrtu: s = "Modbus RTU"; break;
					case Communications.CommunicationParams.tProtocol.modbusascii: s = "Modbus ASCII"; break;
					case Communications.CommunicationParams.tProtocol.modbustcp: s = "Modbus TCP"; break;
					case Communications.CommunicationParams.tProtocol.modbusrtuddd: s = "Brilato RS"; break;
					case Communications.CommunicationParams.tProtocol.hart_peer_to_peer: s = "HART (p2p)"; break;
					case Communications.CommunicationParams.tProtocol.hart_peer_to_peer_owen: s = "HART (Owen p2p)"; break;
				}
				return s;
			}
		}

		/// <summary>
		/// Combo item for choosing one of the reference flowmeters by index. InitControls adds
		/// indices 0 to 3, and Flowmeter is the value stored in Calibration.EtalonFrequencymeter.
		/// </summary>
		internal class ComboCalibration_EtalonFlowmeter
		{
			private int _flowmeter;
			public int Flowmeter { get { return _flowmeter; } set { _flowmeter = value; } }
			public ComboCalibration_EtalonFlowmeter(int flowmeter)
			{
				_flowmeter = flowmeter;
			}
			public override string ToString()
			{
				string s = "";
				switch (_flowmeter)
				{
					case 0: s = StringProvider.GetString("AppSettings_EtalonFlow_Etalon1"); break;
					case 1: s = StringProvider.GetString("AppSettings_EtalonFlow_Etalon2"); break;
					case 2: s = StringProvider.GetString("AppSettings_EtalonFlow_Etalon3"); break;
					case 3: s = StringProvider.GetString("AppSettings_EtalonFlow_Etalon4"); break;
					// Any index beyond 3, or a negative one, falls back to the access-level
					// "unknown" string.
					default: s = StringProvider.GetString("BrilatoDevice_AccessLevel_Unkn"); break;
				}
				return s;
			}
		}

		/// <summary>
		/// Returns the working copy, not the object passed to the constructor, so it carries the
		/// edits made in this dialog.
		/// </summary>
		public AppSettings AppSettings { get { return _appSettings; } }
		/// <summary>
		/// Reference to the caller's settings; here it serves only as the source for the initial
		/// copy.
		/// </summary>
		private AppSettings _appSettingsSaved;
		private List<BrilatoDevice_CustomParam> _customParams;
		private AppSettings _appSettings;
		/// <summary>
		/// Editors for the reference flowmeter channels, indexed in the same order as
		/// EtalonFlow.Channels and filled from the tabs of tabEtalonFlow by InitControls.
		/// </summary>
		private Controls.FrequencymeterProperties[] _etalonFlowChannels;

		/// <summary>
		/// Upper bound for the generated port list, giving names COM1 through COM64.
		/// </summary>
		private const int MAX_COMM_PORTS_CNT = 64;

		/// <summary>
		/// Order matters. The copy must exist and the channel array must be allocated before
		/// InitControls runs. InitControls must run before SetValues, because SetValues searches
		/// the calibration combo items and writes through the channel editors that InitControls
		/// collects.
		/// </summary>
		public WindowSettings(AppSettings appSettings)
		{
			// save link to AppSettings
			_appSettingsSaved = appSettings;
			// generate local AppSettings
			_appSettings = new AppSettings();
			// fill local AppSettings with values
			_appSettings.CopyFrom(_appSettingsSaved);
			// init _etalonFlowChannels
			_etalonFlowChannels = new Controls.FrequencymeterProperties[AppSettings_EtalonFlow.MAX_FREQUENCYMETERS_CNT];
			// init controls
			InitializeComponent();
			// add data to controls
			InitControls();
			// set values
			SetValues();

			// The calibration, reference-flow and manufacture tabs are hidden after SetValues has
			// already filled their controls, and GetValues still reads the calibration and
			// reference-flow controls back on OK.
			tabItem_Calibration.Visibility = Visibility.Collapsed;
			tabItem_EtalonFlow.Visibility = Visibility.Collapsed;
			tabItem_Manufacture.Visibility = Visibility.Collapsed;

			// The custom device parameters are handed to the subband properties dialog in
			// ShowGraphProperties.
			_customParams = BrilatoDevice_CustomParamsProvider.Get().CustomParams;
		}

		private void ShowExceptionMessageBox(string msg)
		{
			MessageBox.Show(msg, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}

		private void ShowInformationMessageBox(string msg)
		{
			MessageBox.Show(msg, StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);
		}

		/// <summary>
		/// Builds text like &lt;localized not-chosen text&gt; ("Max error") for the information box
		/// shown when a field is left blank.
		/// </summary>
		private string FormatNotChosenMessage(string parameter)
		{
			return
				String.Format(
					"{0} (\"{1}\")",
					StringProvider.GetString("AppSettings_ParameterNotChosen"),
					parameter
				);
		}

		/// <summary>
		/// Collects the channel editors and fills the calibration combo. Each block has its own
		/// try, so a failure in one still lets the next one run.
		/// </summary>
		private void InitControls()
		{
			// try to populate comport listing
			try
			{
				SerialPort.GetPortNames();
			}
			// although there were no ports OR no permissions to read them
			catch (Exception)
			{
			}

			// пошарить :)
			try
			{
				int i;
				int count = 0;
				// Walks the tabs in order and takes only those whose content is exactly a
				// FrequencymeterProperties, so the n-th such tab becomes channel n. Tabs with
				// other content are skipped without using up a slot.
				for (i=0; i<tabEtalonFlow.Items.Count; i++)
				{
					if ((tabEtalonFlow.Items[i] != null)
					 && (tabEtalonFlow.Items[i].GetType() == typeof(TabItem)))
					{
						TabItem tabItem = (tabEtalonFlow.Items[i] as TabItem);
						if ((tabItem.Content != null)
						 && (tabItem.Content.GetType() == typeof(Controls.FrequencymeterProperties)))
						{
							_etalonFlowChannels[count++] = (tabItem.Content as Controls.FrequencymeterProperties);
						}
					}
				}
			}
			// a damn exception happened? =(
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}

			try
			{
				comboCalibrationEtalonFreq.Items.Clear();
				// Adds four fixed entries, indices 0 to 3, matching the labelled cases in
				// ComboCalibration_EtalonFlowmeter.
				for (int i = 0; i < 4; i ++)
					comboCalibrationEtalonFreq.Items.Add(new ComboCalibration_EtalonFlowmeter(i));
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}
		}

		/// <summary>
		/// Copies the working settings into the controls. Every field sits in its own try, so one
		/// bad value shows a message and the remaining fields are still filled.
		/// </summary>
		private void SetValues()
		{
			if (_appSettings == null)
				return;

			SetValues_Communication();
			SetValues_EtalonFlow();
			SetValues_Calibration();
		}

		private void SetValues_Communication()
		{
			try
			{
				textBoxReadoutPeriod.Text = _appSettings.Common.ReadoutTout.ToString();
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}
			try
			{
				textBoxGraphsHistoryDepth.Text = _appSettings.Common.HistoryDepth.ToString();
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}
		}

		private void SetValues_EtalonFlow()
		{
			try
			{
				checkEtalonReadOut.IsChecked = _appSettings.EtalonFlow.ReadoutFlowmeter;
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}
			// Each channel field is set separately, so an error on one field is reported and
			// filling moves on to the next field and channel.
			for (int i = 0; i < _etalonFlowChannels.Length; i++)
			{
				try
				{
					_etalonFlowChannels[i].IpAddress = _appSettings.EtalonFlow.Channels[i].Ipaddress;
				}
				catch (Exception ex)
				{
					ShowExceptionMessageBox(ex.Message);
				}

				try
				{
					_etalonFlowChannels[i].KWeight = _appSettings.EtalonFlow.Channels[i].Kweight;
				}
				catch (Exception ex)
				{
					ShowExceptionMessageBox(ex.Message);
				}

				try
				{
					_etalonFlowChannels[i].Channel = _appSettings.EtalonFlow.Channels[i].Chanel;
				}
				catch (Exception ex)
				{
					ShowExceptionMessageBox(ex.Message);
				}
			}
			try
			{
				// NaN means no value and is shown as an empty box. GetValues treats an empty box
				// as not chosen and leaves the stored value as it was.
				if (!double.IsNaN(_appSettings.EtalonFlow.MaxCalculationError))
					textCalculationMaxError.Text = FloatFormatter.Set(_appSettings.EtalonFlow.MaxCalculationError);
				else
					textCalculationMaxError.Text = "";
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}
			try
			{
				textCalculationMaxPoints.Text = _appSettings.EtalonFlow.MaxSamplesCnt.ToString();
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}
		}

		private void SetValues_Calibration()
		{
			// ищем в списке Etalon Flow Meterов нужный Flowmeter
			try
			{
				// Selects the combo entry whose Flowmeter equals the stored index. If none
				// matches, for example with a stored value of 5, nothing is selected and GetValues
				// later refuses to close the dialog.
				int i;
				for (i=0; i<comboCalibrationEtalonFreq.Items.Count; i++ )
				{
					if ((comboCalibrationEtalonFreq.Items[i] != null)
					&& (comboCalibrationEtalonFreq.Items[i].GetType() == typeof(ComboCalibration_EtalonFlowmeter))
					&& (((ComboCalibration_EtalonFlowmeter)comboCalibrationEtalonFreq.Items[i]).Flowmeter == _appSettings.Calibration.EtalonFrequencymeter))
					{
						comboCalibrationEtalonFreq.SelectedItem = comboCalibrationEtalonFreq.Items[i];
						break;
					}
				}
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}
			try
			{
				textCalibrationAveragePoints.Text = _appSettings.Calibration.AverageSamplesCnt.ToString();
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}
			try
			{
				if (!double.IsNaN(_appSettings.Calibration.EtalonConstLowerPoint))
					textUseConstantLowPoint.Text = FloatFormatter.Set(_appSettings.Calibration.EtalonConstLowerPoint);
				else
					textUseConstantLowPoint.Text = "";
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}
			try
			{
				if (!double.IsNaN(_appSettings.Calibration.EtalonConstUpperPoint))
					textUseConstantHighPoint.Text = FloatFormatter.Set(_appSettings.Calibration.EtalonConstUpperPoint);
				else
					textUseConstantHighPoint.Text = "";
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}
			try
			{
				checkAsk4EtalonEveryTime.IsChecked = _appSettings.Calibration.Ask4EtalonEveryTime;
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}
			try
			{
				// The two radio buttons are kept mutually exclusive by setting the second to the
				// opposite of the first.
				radioCalicration_UseConst.IsChecked = _appSettings.Calibration.UseEtalonConst;
				radioCalicration_Frequencymeter.IsChecked = !radioCalicration_UseConst.IsChecked ;
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}
			try
			{
				textThresholdZero.Text = _appSettings.Calibration.ThresholdZero.ToString();
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}
			try
			{
				textThresholdBottom.Text = _appSettings.Calibration.ThresholdBottom.ToString();
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}
			try
			{
				textThresholdTop.Text = _appSettings.Calibration.ThresholdTop.ToString();
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}
		}

		/// <summary>
		/// Selects the port entry whose Name equals the stored T3 port. It needs the list already
		/// filled by InitManufacturerControls, and an unmatched name leaves no selection.
		/// </summary>
		private void SetValues_Manufacturer()
		{
			try
			{
				for (int i=0; i<comboBoxT3CommPort.Items.Count; i++ )
				{
					if ((comboBoxT3CommPort.Items[i] != null)
					&& (comboBoxT3CommPort.Items[i].GetType() == typeof(ComboBoxCommSettings_CommPort))
					&& (((ComboBoxCommSettings_CommPort)comboBoxT3CommPort.Items[i]).Name == _appSettings.Manufacturer.T3CommPort))
					{
						comboBoxT3CommPort.SelectedItem = comboBoxT3CommPort.Items[i];
						break;
					}
				}
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}
		}

		/// <summary>
		/// Reads the controls into the working copy in a fixed order and stops at the first failing
		/// section. Each section writes as it goes, so fields from earlier sections, and earlier
		/// fields of the failing one, stay updated in the copy even when false is returned.
		/// </summary>
		private bool GetValues()
		{
			if (_appSettings == null)
				return false;
			if (!GetValues_Communication())
				return false;
			if (!GetValues_EtalonFlow())
				return false;
			if (!GetValues_Calibration())
				return false;
			return true;
		}

		private bool GetValues_Communication()
		{
			try
			{
				// Both values must parse as integers, and a parse failure is reported and returns
				// false. HistoryDepth is written before ReadoutTout is parsed, so a bad period
				// still leaves the new depth in place.
				_appSettings.Common.HistoryDepth = int.Parse(textBoxGraphsHistoryDepth.Text);
				_appSettings.Common.ReadoutTout = int.Parse(textBoxReadoutPeriod.Text);
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
				return false;
			}
			return true;
		}

		private bool GetValues_EtalonFlow()
		{
			try
			{
				// Casting the nullable IsChecked throws when it is null, and the catch turns that
				// into a failed read.
				_appSettings.EtalonFlow.ReadoutFlowmeter = (bool)checkEtalonReadOut.IsChecked;
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
				return false;
			}
			for (int i = 0; i < _etalonFlowChannels.Length; i++)
			{
				try
				{
					_appSettings.EtalonFlow.Channels[i].Ipaddress = _etalonFlowChannels[i].IpAddress;
				}
				catch (Exception ex)
				{
					ShowExceptionMessageBox(ex.Message);
					return false;
				}

				try
				{
					_appSettings.EtalonFlow.Channels[i].Kweight = _etalonFlowChannels[i].KWeight;
				}
				catch (Exception ex)
				{
					ShowExceptionMessageBox(ex.Message);
					return false;
				}

				try
				{
					_appSettings.EtalonFlow.Channels[i].Chanel = _etalonFlowChannels[i].Channel;
				}
				catch (Exception ex)
				{
					ShowExceptionMessageBox(ex.Message);
					return false;
				}
			}
			try
			{
				// An empty box only shows an information message and keeps the previous value, and
				// the method still succeeds. Text that FloatFormatter cannot read fails the whole
				// read.
				if (!textCalculationMaxError.Text.Equals(""))
					_appSettings.EtalonFlow.MaxCalculationError = FloatFormatter.Get(textCalculationMaxError.Text);
				else
					ShowInformationMessageBox(FormatNotChosenMessage(StringProvider.GetString("AppSettings_EtalonFlow_CalculationMaxError")));
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
				return false;
			}
			try
			{
				// Follows the same rule that a blank box keeps the previous value, but the text is
				// parsed as an integer.
				if (!textCalculationMaxPoints.Text.Equals(""))
					_appSettings.EtalonFlow.MaxSamplesCnt = int.Parse(textCalculationMaxPoints.Text);
				else
					ShowInformationMessageBox(FormatNotChosenMessage(StringProvider.GetString("AppSettings_EtalonFlow_CalculationMaxPoints")));
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
				return false;
			}
			return true;
		}

		private bool GetValues_Calibration()
		{
			try
			{
				if (!textCalibrationAveragePoints.Text.Equals(""))
					_appSettings.Calibration.AverageSamplesCnt = int.Parse(textCalibrationAveragePoints.Text);
				else
					ShowInformationMessageBox(FormatNotChosenMessage(StringProvider.GetString("AppSettings_Calibration_AverageSamplesCount")));
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
				return false;
			}
			// A missing flowmeter selection is treated as an error, unlike the blank text fields.
			// It stops the read and keeps the dialog open.
			if (comboCalibrationEtalonFreq.SelectedItem != null)
				_appSettings.Calibration.EtalonFrequencymeter = ((ComboCalibration_EtalonFlowmeter)comboCalibrationEtalonFreq.SelectedItem).Flowmeter;
			else
			{
				ShowInformationMessageBox(FormatNotChosenMessage(StringProvider.GetString("AppSettings_Calibration_EtalonFlow")));
				return false;
			}		
			try
			{
				if (!textUseConstantLowPoint.Text.Equals(""))
					_appSettings.Calibration.EtalonConstLowerPoint = FloatFormatter.Get(textUseConstantLowPoint.Text);
				else
					ShowInformationMessageBox(FormatNotChosenMessage(StringProvider.GetString("AppSettings_EtalonFlow_UseConstantLowPoint")));
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
				return false;
			}
			try
			{
				if (!textUseConstantHighPoint.Text.Equals(""))
					_appSettings.Calibration.	EtalonConstUpperPoint = FloatFormatter.Get(textUseConstantHighPoint.Text);
				else
					ShowInformationMessageBox(FormatNotChosenMessage(StringProvider.GetString("AppSettings_EtalonFlow_UseConstantHighPoint")));
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
				return false;
			}
			try
			{
				_appSettings.Calibration.Ask4EtalonEveryTime = (bool)checkAsk4EtalonEveryTime.IsChecked;
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
				return false;
			}
			try
			{
				// Only the first radio button is read; the second is implied by it.
				_appSettings.Calibration.UseEtalonConst = (bool)radioCalicration_UseConst.IsChecked;
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
				return false;
			}
			try
			{
				// Thresholds parse as integers; a blank box keeps the previous value and does not
				// fail the read.
				if (!textThresholdZero.Text.Equals(""))
					_appSettings.Calibration.ThresholdZero = int.Parse(textThresholdZero.Text);
				else
					ShowInformationMessageBox(FormatNotChosenMessage(StringProvider.GetString("AppSettings_Calibration_ThresholdZero")));
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
				return false;
			}
			try
			{
				if (!textThresholdBottom.Text.Equals(""))
					_appSettings.Calibration.ThresholdBottom = int.Parse(textThresholdBottom.Text);
				else
					ShowInformationMessageBox(FormatNotChosenMessage(StringProvider.GetString("AppSettings_Calibration_ThresholdBottom")));
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
				return false;
			}
			try
			{
				if (!textThresholdTop.Text.Equals(""))
					_appSettings.Calibration.ThresholdTop = int.Parse(textThresholdTop.Text);
				else
					ShowInformationMessageBox(FormatNotChosenMessage(StringProvider.GetString("AppSettings_Calibration_ThresholdTop")));
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Stores the selected port's Name without the "*" marker, which only affects display. With
		/// no selection the old value is kept and the method still returns true.
		/// </summary>
		private bool GetValues_Manufacturer()
		{
			try
			{
				if (comboBoxT3CommPort.SelectedItem != null)
					_appSettings.Manufacturer.T3CommPort = ((ComboBoxCommSettings_CommPort)comboBoxT3CommPort.SelectedItem).Name;
				else
					ShowInformationMessageBox(FormatNotChosenMessage(StringProvider.GetString("AppSettings_Manufacturer_T3CommPort")));
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// DialogResult is set only when every section reads successfully. Otherwise the window
		/// stays open with the error already shown.
		/// </summary>
		private void buttonOk_Click(object sender, RoutedEventArgs e)
		{
			if (GetValues())
				DialogResult = true;
		}

		private void buttonGraphDrawing_Click(object sender, RoutedEventArgs e)
		{
			ShowGraphDrawingProperties();
		}

		/// <summary>
		/// Edits a copy of the layout in a WindowProperties dialog. The stored layout is
		/// overwritten only when the dialog returns true and the copy differs, so cancelling leaves
		/// it untouched. The dialog's reset action is wired to OnSetDefaultsGraphPropertiesLayout.
		/// </summary>
		private void ShowGraphDrawingProperties()
		{
			try
			{
				OscillNamespace.GraphPropertiesLayout layout = new OscillNamespace.GraphPropertiesLayout();
				layout.CopyFrom(_appSettings.Graph.GraphSettings.GraphSettings.Layout);
				if ((new WindowProperties(StringProvider.GetString("GraphDrawing"), layout)
				{ Owner = App.Current.MainWindow, OnSetDefaults = new WindowProperties.SetDefaultsDelegate(OnSetDefaultsGraphPropertiesLayout) }).ShowDialog().Value
					&& !layout.Equals(_appSettings.Graph.GraphSettings.GraphSettings.Layout))
				{
					_appSettings.Graph.GraphSettings.GraphSettings.Layout.CopyFrom(layout);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Called by WindowProperties with the object it is editing. The argument must be a
		/// GraphPropertiesLayout, or the cast fails and is reported.
		/// </summary>
		private void OnSetDefaultsGraphPropertiesLayout(object properties)
		{
			try
			{
				((OscillNamespace.GraphPropertiesLayout)properties).SetDefaults();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		private void buttonGraphLeftSubband_Click(object sender, RoutedEventArgs e)
		{
			ShowGraphProperties(0);
		}

		private void buttonGraphRightSubband_Click(object sender, RoutedEventArgs e)
		{
			ShowGraphProperties(1);
		}

		/// <summary>
		/// Index 0 is the left subband and 1 the right, matching the two buttons. It follows the
		/// same copy, compare and merge pattern as the layout dialog.
		/// </summary>
		private void ShowGraphProperties(int index)
		{
			try
			{
				GraphSettings_Subband subband = new GraphSettings_Subband();
				// An index with no entry in SubbandProperties throws here and is reported like any
				// other error.
				subband.CopyFrom(_appSettings.Graph.GraphSettings.SubbandProperties[index]);
				if ((new WindowGraphProperties(subband, _customParams)
				{ Owner = App.Current.MainWindow }).ShowDialog().Value
					&& !subband.Equals(_appSettings.Graph.GraphSettings.SubbandProperties[index]))
				{
					_appSettings.Graph.GraphSettings.SubbandProperties[index].CopyFrom(subband);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Lists COM1 to COM64 whether or not each port exists, marking the ones GetPortNames
		/// reports with "*". For example, if only COM3 is present, the list shows "COM1", "COM2",
		/// "COM3 (*)" and so on. If GetPortNames throws, ports stays null and every entry is
		/// unmarked.
		/// </summary>
		private void InitManufacturerControls()
		{
			// try to populate comport listing
			string[] ports = null;
			try
			{
				ports = SerialPort.GetPortNames();
			}
			// although there were no ports OR no permissions to read them
			catch (Exception)
			{
			}
			try
			{
				int i;
				int j;
				string port = "";
				bool exists = false;
				comboBoxT3CommPort.Items.Clear();
				for (i = 0; i < MAX_COMM_PORTS_CNT; i++)
				{
					port = String.Format("COM{0}", i + 1);
					exists = false;
					if (ports != null)
					{
						for (j = 0; j < ports.Length; j++)
						{
							// Uses an exact, case-sensitive match against the generated name.
							if (ports[j].Equals(port))
							{
								exists = true;
								break;
							}
						}
					}
					comboBoxT3CommPort.Items.Add(new ComboBoxCommSettings_CommPort(port, (exists ? "*" : null)));
				}
			}
			catch (Exception ex)
			{
				ShowExceptionMessageBox(ex.Message);
			}
		}
	}
}
