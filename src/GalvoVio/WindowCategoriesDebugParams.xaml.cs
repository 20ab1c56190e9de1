/*
 * Displays a device's debug parameters in tabs, lets the user edit writable ones, switches
 * data-exchange flags and uploads a raw ADC array taken from a file. The constructor loads the
 * persisted settings and the custom parameter descriptors. Setting InterParameters builds one tab
 * per distinct Tab value and then refreshes the values. Connection events set the paired flag,
 * which gates editing. A confirmed edit becomes a single-entry write request on the device.
 * Checkbox handlers write flags on the DataExchanger singleton, and those flags are read back
 * whenever the grid's visibility changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using CommonNamespace;
using MySql.Data.MySqlClient;
using Microsoft.Win32;
using GalvoVio.Source;
using GalvoVio.CommonSource.PiterflowMonitor;
using GalvoVio.Brilato;
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace GalvoVio
{
	/// <summary>
	/// Логика взаимодействия для WindowCategoriesDebugParams.xaml
	/// </summary>	
	public partial class WindowCategoriesDebugParams : Window
	{
		/// <summary>
		/// Foreground brushes for the status label, picked by UpdateConnectionsStatus according to
		/// the connection state.
		/// </summary>
		private Brush _brushNoConnection = Brushes.DarkGray;
		private Brush _brushConnected = Brushes.DarkBlue;
		private Brush _brushPaired = Brushes.SeaGreen;
		private Brush _brushDefault = Brushes.Black;

		MainWindow _mainWnd;

		String _workFolder = "";

		/// <summary>
		/// Parameter descriptors fetched once in the constructor; InitParams groups them into tabs
		/// each time InterParameters is assigned.
		/// </summary>
		List<BrilatoDevice_CustomParam> _customParams;

		public WindowCategoriesDebugParams(MainWindow mainWnd)
		{
			_mainWnd = mainWnd;
			_workFolder = App.StartupPath;

			InitializeComponent();
			// Detaches the window's content from its logical tree, because a WPF element can have
			// only one logical parent and the grid exposed by CategoriesContent may be placed
			// elsewhere.
			this.RemoveLogicalChild(Content);

			// A null result from loading creates default settings and saves them straight away, so
			// the settings file exists on the next start.
			if ((_settings = ReStoreSettings()) == null)
			{
				_settings = new WindowCategoriesDebugParams_Settings();
				StoreSettings(_settings);
			}
			textUploadFilePath.Text = _settings.UploadFilePath;

			_paramsArray = new List<Object>();
			_viewCtrlArray = new List<DebugParamsList>();

			_customParams = BrilatoDevice_CustomParamsProvider.Get().CustomParams;

			// Records the splitter row height before the service row is collapsed to zero height.
			_splitterHeight1 = MainGrid_Splitter1.Height;
			MainGrid_Service.Height = new GridLength(0);
		}

		/// <summary>
		/// Settings live under the startup folder, in Settings\Exe\debugParams.txt.
		/// </summary>
		public String FOLDER_Settings { get { return _workFolder + "\\Settings"; } }
		public String FOLDER_Settings_Exe { get { return FOLDER_Settings + "\\Exe"; } }
		public String PATH_Settings_Path { get { return FOLDER_Settings_Exe + "\\debugParams.txt"; } }

		public WindowCategoriesDebugParams_Settings ReStoreSettings()
		{
			WindowCategoriesDebugParams_Settings settings = null;
			settings = WindowCategoriesDebugParams_Settings.Load(PATH_Settings_Path);
			return settings;
		}

		public void StoreSettings(WindowCategoriesDebugParams_Settings settings)
		{
			settings.Save(PATH_Settings_Path);
		}

		WindowCategoriesDebugParams_Settings _settings;

		/// <summary>
		/// Holds one ObservableCollection per tab, index-aligned with _viewCtrlArray and with the
		/// tabControl items; UpdateParams and ChangeValueOther depend on this alignment.
		/// </summary>
		List<object> _paramsArray;
		List<DebugParamsList> _viewCtrlArray;
		private InterParameters _interParameters;

		internal InterParameters InterParameters
		{
			// InitParams must run before UpdateParams so the values are refreshed on the freshly
			// built items. Assigning null leaves the old tabs in place, because InitParams does
			// nothing on null.
			set
			{
				_interParameters = value;
				InitParams();
				UpdateParams();
			}
			get { return _interParameters; }
		}

		public Grid CategoriesContent { get { return GridContent; } }

		private void Window_Closed(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Re-reads the DataExchanger flags on every visibility change, so the checkboxes show
		/// values that may have been changed while the grid was hidden.
		/// </summary>
		private void GridContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				UpdateCheckBoxes();
			}
			catch (Exception err)
			{
				MessageBox.Show(err.Message,
				  StringProvider.GetString("MessageBoxes_Exception"),
				  MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		private void listViewParams_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}

		private void listViewParams_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (sender is ListView)
				{
					ListView _listView = sender as ListView;
					// Acts only on a single selection of a parameter row; TryToChangeValue then
					// checks pairing and access.
					if (_listView.SelectedItems.Count == 1)
					{
						Object _item = _listView.SelectedItem as Object;
						if ((_item != null&&_item is WindowCategoriesDebugParams_Values))
						{
							TryToChangeValue(_item as WindowCategoriesDebugParams_Values);
						}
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

		bool _paired = false;
		/// <summary>
		/// Recomputed on every status event, so a status other than paired, or a missing
		/// InterParameters, turns editing off.
		/// </summary>
		public void OnConnectionsStatusChangedHandler(object sender, EventArgs e)
		{
			try
			{
				_paired = false;
				if (_interParameters != null)
				{
					var status = _interParameters.ConnectionStatus;
					if (status == ILoggerDescription.ConnectionStatus.paired)
					{
						_paired = true;
					}
				}

				// A null InterParameters is reported as disconnected. Any exception here is
				// swallowed so the event source is not disturbed.
				UpdateConnectionsStatus(_interParameters != null ? _interParameters.ConnectionStatus : ILoggerDescription.ConnectionStatus.disconnected);
			}
			catch (Exception) { }
		}

		private void UpdateConnectionsStatus(ILoggerDescription.ConnectionStatus status)
		{
			try
			{
				String strStatus = "";
				String strDevice = "";
				Brush brush = _brushDefault;

				if (_interParameters != null)
				{
					// Builds the device label as type and DU, then a dash, max flow, a dash and
					// class.
					strDevice = String.Format("{0}{1}-{2}-{3}",
					_interParameters.MainManager.BrilatoDevice.GetStrDeviceType(),
					_interParameters.MainManager.BrilatoDevice.GetStrDU(),
					BrilatoDevice.GetStrMaxFlow(_interParameters.MainManager.BrilatoDevice.GetMaxFlowUni()),
					_interParameters.MainManager.BrilatoDevice.GetStrClass()
					);

					switch (status)
					{
						case ILoggerDescription.ConnectionStatus.disconnected:
							// WasConnected decides whether the text names the device it was
							// disconnected from or is the plain disconnected message.
							if (_interParameters.MainManager.BrilatoDevice.WasConnected)
								strStatus = String.Format("{0} \"{1}\"", StringProvider.GetString("ConnectionStatus_DisconnectedFrom"), strDevice);
							else strStatus = StringProvider.GetString("ConnectionStatus_Disconnected");
							brush = _brushNoConnection;
							break;
						case ILoggerDescription.ConnectionStatus.connected:
							if (_interParameters.MainManager.BrilatoDevice.WasConnected)
							{
								strStatus = String.Format("{0} \"{1}\"", StringProvider.GetString("ConnectionStatus_ConnectedTo"), strDevice);
								brush = _brushNoConnection;
							}
							else
							{
								strStatus = StringProvider.GetString("ConnectionStatus_Connected");
								brush = _brushConnected;
							}
							break;
						case ILoggerDescription.ConnectionStatus.paired:
							strStatus = String.Format("{0} \"{1}\"", StringProvider.GetString("ConnectionStatus_PairedWith"), strDevice);
							brush = _brushPaired;
							break;
					}
				}
				else strStatus = StringProvider.GetString("ConnectionStatus_Disconnected");

				Label_MainInfo.Content = strStatus;
				Label_MainInfo.Foreground = brush;
			}
			catch (Exception) { }
		}

		public void OnUpdateBrilatoParametersHandler(object sender, EventArgs e)
		{
			try
			{
				UpdateParams();
			}
			catch (Exception) { }
		}

		public void OnWritingChangedHandler(object sender, EventArgs e)
		{
		}

		public void OnAppSettingsChangedHandler(object sender, EventArgs e)
		{
		}

		private void InitParams()
		{
			// Does nothing until InterParameters is set, because each value item needs it.
			if (_interParameters != null)
			{
				_paramsArray.Clear();
				_viewCtrlArray.Clear();
				tabControl.Items.Clear();

				// Collects the distinct Tab values in first-seen order. For example, tabs 2,0,2,1
				// give [2,0,1], shown as "Tab #1", "Tab #2" and "Tab #3", so headers count
				// positions, not Tab values.
				List<int> tabsArray = new List<int>();
				for (int i = 0; i < _customParams.Count; i++)
				{
					int j=0;
					for (j = 0; j < tabsArray.Count; j++)
					{
						if (_customParams[i].Tab == tabsArray[j]) break;
					}
					if (j == tabsArray.Count) tabsArray.Add((int)_customParams[i].Tab);
				}
				// With no descriptors, one empty tab with value 0 is still created.
				if (tabsArray.Count == 0) tabsArray.Add(0);

				for (int i = 0; i < tabsArray.Count; i++)
				{
					ObservableCollection<WindowCategoriesDebugParams_Values> items = new ObservableCollection<WindowCategoriesDebugParams_Values>();

					for (int j = 0; j < _customParams.Count; j++)
					{
						if (_customParams[j].Tab == tabsArray[i])
						{
							// Each item gets OnUpdateSuspensedDelegate so it can suspend or resume
							// polling of its own address.
							WindowCategoriesDebugParams_Values command = new WindowCategoriesDebugParams_Values(_customParams[j], _interParameters, OnUpdateSuspensedDelegate);
							items.Add(command);
						}
					}
					
					_paramsArray.Add(items);
					DebugParamsList panel=new DebugParamsList();
					panel.Width = Double.NaN;
					panel.Height = Double.NaN;
					panel.List.ItemsSource = items;

					// Double-clicks inside the panel go through the same gate as the window's own
					// double-click handler.
					panel.callOnTryToChangeValue = TryToChangeValue;

					TabItem item = new TabItem();
					item.Header=String.Format("Tab #{0}", i+1);
					item.Content = panel;

					tabControl.Items.Add(item);

					_viewCtrlArray.Add(panel);
				}
			}
		}

		private void UpdateParams()
		{
			// Refreshes only while the two lists are index-aligned; otherwise nothing is
			// refreshed.
			if (_paramsArray.Count == _viewCtrlArray.Count)
			{
				for (int i = 0; i < _paramsArray.Count; i++)
				{
					// The exact-type check skips any entry that is not a tab collection.
					if (_paramsArray[i].GetType() == typeof(ObservableCollection<WindowCategoriesDebugParams_Values>))
					{
						ObservableCollection<WindowCategoriesDebugParams_Values> list = (ObservableCollection<WindowCategoriesDebugParams_Values>)_paramsArray[i];

						for (int j = 0; j < list.Count; j++)
						{
							list[j].UpdateValues();
						}
					}
				}
			}
		}
		
		private void TryToChangeValue(WindowCategoriesDebugParams_Values item)
		{
			// Edits are allowed only while paired and only for parameters not marked ReadOnly.
			if (!_paired) return;
			if (item.CustomDescript.Access == BrilatoDevice_CustomParam.tAccess.ReadOnly) return;
			ChangeValue(item);
		}

		private void OnReadADCQueue(bool read)
		{
			try
			{
				DataExchanger.Get().ReadT3ADCQueue = read;
			}
			catch (Exception err)
			{
				MessageBox.Show(err.Message,
				  StringProvider.GetString("MessageBoxes_Exception"),
				  MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}
		
		private void ChangeValue(WindowCategoriesDebugParams_Values param)
		{
			try
			{
				// Exceptions from the dialog and the write path are reported here in a message
				// box.
				String strTitle = StringProvider.GetString("EnterValue");
				String strParameter = param.Name;

				ChangeValueOther(strTitle, strParameter, param);

			}
			catch (Exception err)
			{
				MessageBox.Show(err.Message,
				  StringProvider.GetString("MessageBoxes_Exception"),
				  MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Reads the parameter's current value from the device data at its address, shows an input
		/// dialog seeded with it, and queues the result as a write.
		/// </summary>
		private void ChangeValueOther(String strTitle, String strParameter, WindowCategoriesDebugParams_Values param)
		{
			Type paramType = null;
			Object paramValue = null;

			BrilatoDevice pd = _interParameters.MainManager.BrilatoDevice;

			BrilatoDevice.BrilatoDevice_WriteDataParams writeParams = new BrilatoDevice.BrilatoDevice_WriteDataParams();

			// Descriptor types other than the six numeric types listed return without showing a
			// dialog.
			if (param.ParamDescr == null) return;
			switch (param.CustomDescript.Type)
			{
				default: return;
				case BrilatoDevice_CustomParam.fValueType.UShort:
					paramValue = pd.Data.GetUInt16(param.CustomDescript.Addr);
					break;
				case BrilatoDevice_CustomParam.fValueType.SShort:
					paramValue = pd.Data.GetSInt16(param.CustomDescript.Addr);
					break;
				case BrilatoDevice_CustomParam.fValueType.ULong:
					paramValue = pd.Data.GetUInt32(param.CustomDescript.Addr);
					break;
				case BrilatoDevice_CustomParam.fValueType.SLong:
					paramValue = pd.Data.GetSInt32(param.CustomDescript.Addr);
					break;
				case BrilatoDevice_CustomParam.fValueType.Float:
					paramValue = pd.Data.GetFloat(param.CustomDescript.Addr);
					break;
				case BrilatoDevice_CustomParam.fValueType.Double:
					paramValue = pd.Data.GetDouble(param.CustomDescript.Addr);
					break;
			}

			if (paramValue == null) return;

			paramType = paramValue.GetType();

			if (paramType == null) return;

			// These focus values are captured but not used further in this method.
			var focusedOld=FocusManager.GetFocusedElement(this);
			var keybFocusedOld = Keyboard.FocusedElement;

			WindowUserInputPrimitives dlg = new WindowUserInputPrimitives(strTitle, strParameter, paramValue);

			if (dlg != null)
			{
				try
				{
					// Prefers the window that hosts this element as the dialog owner and falls
					// back to the main window; a failure of both leaves the dialog without an
					// owner.
					dlg.Owner = Window.GetWindow(this);
				}
				catch (Exception)
				{
					try
					{
						dlg.Owner = _interParameters.MainWnd;
					}
					catch (Exception)
					{
					}
				}
				if (dlg.ShowDialog().Value == true)
				{
					paramValue = dlg.Value;
				}
				else paramValue = null;
			}
			else paramValue = null;

			// Gives focus back to the list of the current tab; the index works because
			// _viewCtrlArray matches the tab order.
			if (tabControl.SelectedIndex != -1)
			{
				(_viewCtrlArray[tabControl.SelectedIndex]).List.Focus();
			}
			
			if (paramValue != null && paramType !=null)
			{
				// The value is written only if the dialog returns the same runtime type that was
				// read. For example, a UShort parameter reads as UInt16, and any other type
				// returned by the dialog is dropped.
				if (paramValue.GetType() != paramType) return;
				writeParams.Clear();
				writeParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param.ParamDescr, paramValue));
				// Assigning a new request holding one entry is what hands the write to the device
				// object.
				pd.Params4Write = writeParams; 
			}
		}

		/// <summary>
		/// Adds matching update ranges to the device's suspend list, or removes them from it.
		/// Nothing happens when any link from InterParameters to BrilatoDevice is null.
		/// </summary>
		private void OnUpdateSuspensedDelegate(BrilatoDevice_CustomParam param, bool updateSuspended)
		{
			if (param != null)
			{
				if (_interParameters != null)
				{
					if (_interParameters.MainManager != null)
					{
						if (_interParameters.MainManager.BrilatoDevice != null)
						{
							if (updateSuspended == true)
							{
								// Only descriptors flagged for updating are suspended. Every
								// update range starting at the parameter's address is added, and
								// IndexOf keeps duplicates out.
								if (param.Update == true)
								{

									for (int i = 0; i < _interParameters.MainManager.BrilatoDevice.DebugParamsAddressesUpdate.Count; i++)
									{
										if (_interParameters.MainManager.BrilatoDevice.DebugParamsAddressesUpdate[i].StartAddr == param.Addr)
										{
											BrilatoDevice.ModbusAddrDiap diap = _interParameters.MainManager.BrilatoDevice.DebugParamsAddressesUpdate[i];
											if (_interParameters.MainManager.BrilatoDevice.DebugParamsAddressesUpdateSuspend.IndexOf(diap) == -1)
											{
												_interParameters.MainManager.BrilatoDevice.DebugParamsAddressesUpdateSuspend.Add(diap);
											}
										}
									}
								}
							}
							else
							{
								int size;
								// Each pass removes the first match and restarts; the loop stops
								// after a pass removes nothing. For example, a list [10,20,10]
								// with address 10 takes three passes and leaves [20].
								do
								{
									size = _interParameters.MainManager.BrilatoDevice.DebugParamsAddressesUpdateSuspend.Count;
									for (int i = 0; i < size; i++)
									{
										if (_interParameters.MainManager.BrilatoDevice.DebugParamsAddressesUpdateSuspend[i].StartAddr == param.Addr)
										{
											_interParameters.MainManager.BrilatoDevice.DebugParamsAddressesUpdateSuspend.RemoveAt(i);
											break;
										}
									}
								}
								while (size!=_interParameters.MainManager.BrilatoDevice.DebugParamsAddressesUpdateSuspend.Count);
							}
						}
					}
				}
			}
		}

		private void buttonBrowse_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				String ext = "xls";

				OpenFileDialog _openFileDialog = new OpenFileDialog();
				StringBuilder sbExtFilter = new StringBuilder();
				// Builds the filter "Files to upload(*.xls)|*.xls".
				sbExtFilter.AppendFormat("{0}(*.{1})|*.{2}","Files to upload", ext, ext);

				_openFileDialog.Filter = sbExtFilter.ToString();
				try
				{
					// The stored value is the last chosen file path, used as the starting
					// directory. An exception or an empty value makes the dialog start in the
					// startup folder.
					_openFileDialog.InitialDirectory = _settings.UploadFilePath;
				}
				catch (Exception)
				{
					_openFileDialog.InitialDirectory = "";
				}
				if (_openFileDialog.InitialDirectory == "") _openFileDialog.InitialDirectory = App.StartupPath;
				Nullable<bool> open;
				open = _openFileDialog.ShowDialog();
				if (open == true)
				{
					String filename = _openFileDialog.FileName;
					String fileExt = "." + ext;
					// Appends ".xls" unless the name already ends with it, ignoring case, and then
					// saves the path as the new setting.
					if (!filename.EndsWith(fileExt, StringComparison.OrdinalIgnoreCase)) filename = filename + fileExt;
					textUploadFilePath.Text = filename;

					_settings.UploadFilePath = filename;
					StoreSettings(_settings);
				}
			}
			catch (Exception err)
			{
				MessageBox.Show(err.Message,
				  StringProvider.GetString("MessageBoxes_Exception"),
				  MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// Both checkbox events route to the same flag setter with the new state.
		/// </summary>
		private void checkReadAdcQueue_Checked(object sender, RoutedEventArgs e)
		{
			CheckReadAdcQueue(true);
		}

		private void checkReadAdcQueue_Unchecked(object sender, RoutedEventArgs e)
		{
			CheckReadAdcQueue(false);
		}

		private void CheckReadAdcQueue(bool check)
		{
			OnReadADCQueue(check);
		}

		private void buttonUpload_Click(object sender, RoutedEventArgs e)
		{
			String title = "";
			String errDesc = "";

			BrilatoDevice_RawAdcArray array = new BrilatoDevice_RawAdcArray();

			title = textUploadFilePath.Text;
			try
			{
				// The path is taken from the text box, so a typed path works as well as a browsed
				// one.
				if (!File.Exists(title))
				{
					MessageBox.Show("File doesn't exist!",
							  StringProvider.GetString("MessageBoxes_Exception"),
							  MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				// errDesc receives the loader's failure text, which is shown in the warning.
				if (array.LoadFromFile(title, ref errDesc))
				{
					if (array.Array.Count > 0)
					{
						if (_interParameters != null)
						{
							if (_interParameters.MainManager != null)
							{
								if (_interParameters.MainManager.BrilatoDevice != null)
								{
									// The loaded array is handed to the device's pending raw-ADC
									// write. A missing manager or device skips this silently with
									// no message.
									_interParameters.MainManager.BrilatoDevice.RawAdcArray4Write.Load(array);
								}
							}
						}
					}
					else
					{
						MessageBox.Show("Raw ADC data array is empty!",
								  StringProvider.GetString("MessageBoxes_Exception"),
								  MessageBoxButton.OK, MessageBoxImage.Warning);
						return;
					}
				}
				else
				{
					MessageBox.Show(String.Format("Failed to load raw ADC data from the file: {0}!",errDesc),
										  StringProvider.GetString("MessageBoxes_Exception"),
										  MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
			}
			catch (Exception err)
			{
				MessageBox.Show(err.Message,
				  StringProvider.GetString("MessageBoxes_Exception"),
				  MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// The three flags below are set on the DataExchanger singleton, so they are shared with
		/// the rest of the application.
		/// </summary>
		private void OnDontMakeConnection(bool check)
		{
			DataExchanger.Get().DontMakeConnection = check;
		}

		private void checkDontMakeConnection_Checked(object sender, RoutedEventArgs e)
		{
			OnDontMakeConnection(true);
		}

		private void checkDontMakeConnection_Unchecked(object sender, RoutedEventArgs e)
		{
			OnDontMakeConnection(false);
		}

		private void OnDontReadCurrent(bool check)
		{
			DataExchanger.Get().DontReadCurrentParams = check;
		}

		private void checkDontReadCurrent_Checked(object sender, RoutedEventArgs e)
		{
			OnDontReadCurrent(true);
		}

		private void checkDontReadCurrent_Unchecked(object sender, RoutedEventArgs e)
		{
			OnDontReadCurrent(false);
		}

		private void OnDontReadDebugParams(bool check)
		{
			DataExchanger.Get().DontReadDebugParams = check;
		}

		private void checkDontReadDebugParams_Checked(object sender, RoutedEventArgs e)
		{
			OnDontReadDebugParams(true);
		}

		private void checkDontReadDebugParams_Unchecked(object sender, RoutedEventArgs e)
		{
			OnDontReadDebugParams(false);
		}

		private void UpdateCheckBoxes()
		{
			// Setting IsChecked raises Checked or Unchecked when the state changes, which writes
			// the same value back through the handlers.
			checkDontMakeConnection.IsChecked = DataExchanger.Get().DontMakeConnection;
			checkDontReadCurrent.IsChecked = DataExchanger.Get().DontReadCurrentParams;
			checkDontReadDebugParams.IsChecked = DataExchanger.Get().DontReadDebugParams;
			checkReadAdcQueue.IsChecked = DataExchanger.Get().ReadT3ADCQueue;
		}
		
		private GridLength _splitterHeight1 = new GridLength(1);
	}

	/// <summary>
	/// Persisted settings of the window; holds only the last upload file path.
	/// </summary>
	[Serializable]
	public class WindowCategoriesDebugParams_Settings
	{
		public String UploadFilePath;

		public WindowCategoriesDebugParams_Settings()
		{
			UploadFilePath="";
		}

		static public WindowCategoriesDebugParams_Settings Load(String filename)
		{
			// The constructor treats a null result as missing settings and falls back to defaults.
			return (WindowCategoriesDebugParams_Settings)Serializer.Load(typeof(WindowCategoriesDebugParams_Settings), filename);
		}
		/// <summary>
		/// Returns the serializer's success flag; StoreSettings ignores it.
		/// </summary>
		public bool Save(String filename)
		{
			return Serializer.Save(this, filename);
		}

		/// <summary>
		/// Copies the single field from another settings instance.
		/// </summary>
		public void CopyFrom(WindowCategoriesDebugParams_Settings src)
		{
			UploadFilePath = src.UploadFilePath;
		}
	}
}
