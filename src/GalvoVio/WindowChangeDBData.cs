/*
 * Builds a list of device serial numbers and a set of chosen attribute values, then writes the
 * checked attributes into the latest database record of each listed serial. Serials typed into
 * editSerial are picked up by a 1.5 s DispatcherTimer that restarts on every text change, so a
 * number is parsed only after typing pauses, and it is added to listBoxSerials and _serials if it
 * is new. On load, each combo box is filled from its StrEnumDescriptor and preselected from
 * _settings, which is read from or first written to a settings file. On OK, GetValues checks the
 * form and copies it into _settings, the settings are saved, and UpdateDataInDataBase walks the
 * serials: FindDeviceRecord reads the record, FillFields merges the chosen values into a
 * DBFlowmeterFields (bit fields of the channel type and service word included), and
 * WriteFieldsToDataBase stores it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

using CommonNamespace;
using GalvoVio.DB;

namespace GalvoVio
{
    public partial class WindowChangeDBData : Window
    {
        /// <summary>
        /// Callback that fills a DBTunesSimple passed in by this window; UpdateDataInDataBase calls
        /// it with a fresh instance and then sets m_useDb itself, so any value the callback gives
        /// that flag is overridden.
        /// </summary>
        public delegate void FillDBTunesDelegate (DBTunesSimple tunes);

        /// <summary>
        /// Root folder taken from App.StartupPath in the constructor; every settings path below is
        /// built from it.
        /// </summary>
        string _workFolder = "";
        /// <summary>
        /// One-shot debounce timer for serial entry: TextChanged restarts it and its Tick stops it
        /// before handling the text.
        /// </summary>
        DispatcherTimer _timer = null;
        /// <summary>
        /// Last chosen value and check state for every attribute. The OnUpdate methods read it to
        /// preselect the controls, GetValues replaces its contents only after the whole form passes
        /// its checks, and FillFields reads it for each serial.
        /// </summary>
        WindowChangeDBData_Data _settings = null;
        /// <summary>
        /// Serials to write, kept in the same order as listBoxSerials items and free of duplicates
        /// by OnEditSerial; UpdateDataInDataBase processes them in this order.
        /// </summary>
        List<UInt32> _serials = null;
        MainWindow _mainWindow = null;
        /// <summary>
        /// True only while OnEditSerial clears the text box, so the TextChanged that the clearing
        /// raises does not restart the timer.
        /// </summary>
        bool _editSerial = false;
        /// <summary>
        /// Set at the end of Window_Loaded; until then text changes never start the timer.
        /// </summary>
        bool _loaded = false;

        /// <summary>
        /// Set from the constructor argument; when null, UpdateDataInDataBase returns false without
        /// touching the database.
        /// </summary>
        FillDBTunesDelegate callFillDBTunes = null;

        /// <summary>
        /// Each descriptor supplies the IntValue and StrLongValue pairs shown in one combo box, and
        /// FillFields maps a chosen IntValue back to its long text through it.
        /// </summary>
        StrEnumDescriptor _descrJoining = null;
        StrEnumDescriptor _descrMaterial = null;
        StrEnumDescriptor _descrChannelMaterial = null;
        StrEnumDescriptor _descrTClass = null;
        StrEnumDescriptor _descrPMax = null;
        StrEnumDescriptor _descrProtection = null;
        StrEnumDescriptor _descrElectrodes = null;
        StrEnumDescriptor _descrInterface = null;
        StrEnumDescriptor _descrHardware = null;
        StrEnumDescriptor _descrMagnetSys = null;
        StrEnumDescriptor _descrModifications = null;
        StrEnumDescriptor _descrPurpose = null;
        StrEnumDescriptor _descrRepair = null;
        StrEnumDescriptor _descrCalibrated = null;
        StrEnumDescriptor _descrVerified = null;
        StrEnumDescriptor _descrPacked = null;

        StrEnumDescriptor _descrStateRegister = null;
        StrEnumDescriptor _descrPackage = null;

        StrEnumDescriptor _descrManufacturer = null;

        /// <summary>
        /// Stores the caller's window, callback and descriptors, loads the saved settings and
        /// prepares the timer. Combo boxes are not filled here; that waits for Window_Loaded, when
        /// the descriptors are read.
        /// </summary>
        public WindowChangeDBData(MainWindow mainWindow, FillDBTunesDelegate fillDBTunes,
            StrEnumDescriptor descrJoining, StrEnumDescriptor descrMaterial, StrEnumDescriptor descrChannelMaterial, StrEnumDescriptor descrTClass,
            StrEnumDescriptor descrPMax, StrEnumDescriptor descrProtection, StrEnumDescriptor descrElectrodes, StrEnumDescriptor descrHardware,
            StrEnumDescriptor descrMagnetSys, StrEnumDescriptor descrModifications, StrEnumDescriptor descrPurpose, StrEnumDescriptor descrRepair,
            StrEnumDescriptor descrCalibrated, StrEnumDescriptor descrVerified, StrEnumDescriptor descrPacked,
            StrEnumDescriptor descrInterface, StrEnumDescriptor descrManufacturer,
            StrEnumDescriptor descrStateRegister, StrEnumDescriptor descrPackage)
        {
            // Creates the named controls that the handlers and OnUpdate methods use, so it has to
            // run before any of them.
            InitializeComponent();

            _workFolder = App.StartupPath;
            this.callFillDBTunes = fillDBTunes;
            _mainWindow = mainWindow;

            // Starts empty; serials are only added by OnEditSerial.
            _serials = new List<uint>();

            // When Load returns null, defaults are created and saved at once, so the settings file
            // exists on the next opening of the window.
            if ((_settings = WindowChangeDBData_Data.Load(PATH_GroupWriteSettings)) == null)
            {
                _settings = new WindowChangeDBData_Data();
                _settings.Save(PATH_GroupWriteSettings);
            }

            // The timer is only configured here; editSerial_TextChanged is what starts it.
            _timer = new DispatcherTimer();
            _timer.Tick += new EventHandler(_timer_Tick);
            // 1500 ms, the pause after the last keystroke before the typed text is taken as a
            // serial.
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 1500);

            _descrJoining = descrJoining;
            _descrMaterial = descrMaterial;
            _descrChannelMaterial = descrChannelMaterial;
            _descrTClass = descrTClass;
            _descrPMax = descrPMax;
            _descrProtection = descrProtection;
            _descrElectrodes = descrElectrodes;
            _descrHardware = descrHardware;
            _descrMagnetSys = descrMagnetSys;
            _descrModifications = descrModifications;
            _descrPurpose = descrPurpose;
            _descrRepair = descrRepair;
            _descrCalibrated = descrCalibrated;
            _descrVerified = descrVerified;
            _descrPacked = descrPacked;
            _descrInterface = descrInterface;
            _descrManufacturer = descrManufacturer;
            _descrStateRegister = descrStateRegister;
            _descrPackage = descrPackage;
        }

        /// <summary>
        /// Settings folder under the work folder, so a start folder D gives D\Settings.
        /// </summary>
        public string FOLDER_Settings
        {
            get
            {
                return _workFolder + @"\Settings";
            }
        }

        /// <summary>
        /// Subfolder under FOLDER_Settings, giving D\Settings\Exe for a start folder D.
        /// </summary>
        public string FOLDER_Settings_Exe
        {
            get
            {
                return FOLDER_Settings + @"\Exe";
            }
        }

        /// <summary>
        /// Full path of the file that WindowChangeDBData_Data loads and saves:
        /// D\Settings\Exe\setdbettings.txt for a start folder D.
        /// </summary>
        public string PATH_GroupWriteSettings
        {
            get
            {
                return FOLDER_Settings_Exe + @"\setdbettings.txt";
            }
        }

        /// <summary>
        /// Runs the write in a fixed order: an empty serial list only shows a message; GetValues
        /// must succeed before anything is saved; the settings file is saved before the database
        /// write, so the choices persist even when the write then fails; the completion message
        /// appears only when UpdateDataInDataBase returns true.
        /// </summary>
        void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            if (_serials.Count > 0)
            {
                if (GetValues())
                {
                    // Saved only after GetValues has copied a validated form into _settings.
                    _settings.Save(PATH_GroupWriteSettings);

                    if (UpdateDataInDataBase())
                    {
                        System.Windows.MessageBox.Show(StringProvider.GetString("OperationCompleted"), StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    }
                }
            }
            else
            {
                MessageBox.Show(StringProvider.GetString("GroupWrite_ListIsEmpty"), StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Stop followed by Start resets the countdown, so the timer fires 1.5 s after the last
        /// change instead of 1.5 s after the first.
        /// </summary>
        private void editSerial_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_editSerial)
            {
                // Changes made before Window_Loaded has finished are ignored.
                if (_loaded)
                {
                    _timer.Stop();
                    _timer.Start();
                }
            }
        }

        /// <summary>
        /// Stops the timer first so each pause in typing is handled once; any exception from
        /// OnEditSerial is discarded so the dispatcher keeps running.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            try
            {
                _timer.Stop();

                OnEditSerial();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Takes the typed text as one serial number. The box is cleared before parsing, so text
        /// that fails uint.Parse (letters, a minus sign, empty digits, or a value above 4294967295)
        /// is dropped without any message, and a serial already in the list is not added twice.
        /// Example: typing 1234 adds 1234; typing 12a4 clears the box and adds nothing.
        /// </summary>
        private void OnEditSerial()
        {
            try
            {
                string serial;
                uint ser;

                if (!(serial = editSerial.Text).Equals(""))
                {
                    // Raising _editSerial around the clear keeps the TextChanged raised by the
                    // clear from restarting the timer.
                    _editSerial = true;
                    editSerial.Text = "";
                    _editSerial = false;

                    try
                    {
                        ser = uint.Parse(serial);
                        // IndexOf returns -1 only when the value is absent, which keeps _serials
                        // and the list box free of duplicates.
                        if (_serials.IndexOf(ser) == -1)
                        {
                            // The list box and _serials are always updated together so their
                            // contents and order stay matched.
                            listBoxSerials.Items.Add(ser);
                            _serials.Add(ser);
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Removes the selected serials after a Yes/No confirmation. The loop always takes
        /// SelectedItems[0] and removes it from Items, which also drops it from the selection, so
        /// the loop ends once nothing is selected. Only UInt32 items are looked up and removed from
        /// _serials; any item is removed from the list box. Exceptions go to the main window's
        /// exception message box.
        /// </summary>
        private void buttonDeleteRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listBoxSerials.SelectedItems.Count > 0)
                {
                    if (System.Windows.MessageBox.Show(StringProvider.GetString("GroupWrite_DeleteSelectedRecords") + "?", StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.Yes)
                    {
                        while (listBoxSerials.SelectedItems.Count > 0)
                        {
                            if (listBoxSerials.SelectedItems[0].GetType() == typeof(UInt32))
                            {
                                int index = -1;
                                UInt32 serial;

                                serial = (UInt32)listBoxSerials.SelectedItems[0];
                                if ((index = _serials.IndexOf(serial)) != -1)
                                {
                                    _serials.RemoveAt(index);
                                }
                            }

                            // Removing from Items is what shrinks SelectedItems; without this line
                            // the while loop would never end.
                            listBoxSerials.Items.Remove(listBoxSerials.SelectedItems[0]);
                        }
                    }
                }
            }
            catch (Exception exception) { _mainWindow.ShowExceptionMessageBox(exception.Message); }
        }

        /// <summary>
        /// After a Yes answer, clears both the list box and _serials so they stay matched; No
        /// leaves both unchanged.
        /// </summary>
        private void buttonDeleteAllRecords_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (System.Windows.MessageBox.Show(StringProvider.GetString("GroupWrite_DeleteAllRecords") + "?", StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.Yes)
                {
                    listBoxSerials.Items.Clear();
                    _serials.Clear();
                }
            }
            catch (Exception exception) { _mainWindow.ShowExceptionMessageBox(exception.Message); }
        }

        /// <summary>
        /// Overload used by Window_Loaded: rebuilds every combo box from its descriptor before
        /// selecting.
        /// </summary>
        private void OnUpdateComboBoxesContent()
        {
            OnUpdateComboBoxesContent(true);
        }

        /// <summary>
        /// Runs one updater per attribute, 18 in all, each touching only its own combo box and
        /// check box. With fillCombo false the items stay as they are and only the selection and
        /// check state are restored from _settings.
        /// </summary>
        private void OnUpdateComboBoxesContent(bool fillCombo)
        {
            OnUpdateComboJoining(fillCombo);
            OnUpdateComboPurpose(fillCombo);
            OnUpdateTClass(fillCombo);
            OnUpdateComboPMax(fillCombo);
            OnUpdateComboProtection(fillCombo);
            OnUpdateComboElectrodes(fillCombo);
            OnUpdateComboModification(fillCombo);
            OnUpdateComboMagnetSys(fillCombo);
            OnUpdateComboHardName(fillCombo);
            OnUpdateComboRepaired(fillCombo);
            OnUpdateComboCalibrated(fillCombo);
            OnUpdateComboVerified(fillCombo);
            OnUpdateComboPacked(fillCombo);
            OnUpdateComboInterface(fillCombo);
            OnUpdateComboManufacturer(fillCombo);
            OnUpdateTextLength(fillCombo);
            OnUpdateStateRegister(fillCombo);
            OnUpdatePackage(fillCombo);
        }

        /// <summary>
        /// Pattern shared by all combo updaters. With fillCombo true the items are rebuilt from the
        /// descriptor, each holding the long text and the IntValue as Tag. The item whose Tag
        /// equals the saved value is then selected; if none matches and the combo is still at -1,
        /// the first item is taken. Example: tags 0, 1, 3 and saved Joining 3 select index 2; saved
        /// Joining 7 selects index 0.
        /// </summary>
        private void OnUpdateComboJoining(bool fillCombo)
        {
            int i;
            WindowGroupWrite.WindowGroupWrite_ComboBoxValue item = null;

            ComboBox combo = comboJoining;
            CheckBox checkbox = checkJoining;

            if (fillCombo)
            {
                // Clearing the items also resets SelectedIndex to -1, which lets the fallback
                // below pick the first item when no tag matches.
                combo.Items.Clear();

                for (i = 0; i < _descrJoining.Data.Count; i++)
                {
                    combo.Items.Add(item = new WindowGroupWrite.WindowGroupWrite_ComboBoxValue(_descrJoining.Data[i].StrLongValue, _descrJoining.Data[i].IntValue));
                }
            }

            for (i = 0; i < combo.Items.Count; i++)
            {
                // Every item was added as a WindowGroupWrite_ComboBoxValue with an int Tag, which
                // the cast on the next line relies on.
                item = combo.Items[i] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue;
                if ((int)item.Tag == _settings.Joining)
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
            // With fillCombo false and no match, an existing selection is kept; only an empty
            // selection falls back to index 0. An empty descriptor leaves the combo at -1, which
            // GetValues rejects while the box is checked.
            if ((combo.SelectedIndex == -1) && (combo.Items.Count > 0))
            {
                combo.SelectedIndex = 0;
            }

            // The check state is restored whatever happened to the selection.
            checkbox.IsChecked = _settings.bJoining;
        }

        /// <summary>
        /// Same steps as OnUpdateComboJoining, using _descrPurpose and the saved Purpose and
        /// bPurpose values.
        /// </summary>
        private void OnUpdateComboPurpose(bool fillCombo)
        {
            int i;
            WindowGroupWrite.WindowGroupWrite_ComboBoxValue item = null;

            ComboBox combo = comboPurpose;
            CheckBox checkbox = checkPurpose;

            if (fillCombo)
            {
                combo.Items.Clear();

                for (i = 0; i < _descrPurpose.Data.Count; i++)
                {
                    combo.Items.Add(item = new WindowGroupWrite.WindowGroupWrite_ComboBoxValue(_descrPurpose.Data[i].StrLongValue, _descrPurpose.Data[i].IntValue));
                }
            }

            for (i = 0; i < combo.Items.Count; i++)
            {
                item = combo.Items[i] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue;
                if ((int)item.Tag == _settings.Purpose)
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
            if ((combo.SelectedIndex == -1) && (combo.Items.Count > 0))
            {
                combo.SelectedIndex = 0;
            }

            checkbox.IsChecked = _settings.bPurpose;
        }

        /// <summary>
        /// Same steps as OnUpdateComboJoining for the temperature class combo, driven by
        /// _descrTClass and the saved TempClass and bTempClass.
        /// </summary>
        private void OnUpdateTClass(bool fillCombo)
        {
            int i;
            WindowGroupWrite.WindowGroupWrite_ComboBoxValue item = null;

            ComboBox combo = comboTempClass;
            CheckBox checkbox = checkTempClass;

            if (fillCombo)
            {
                combo.Items.Clear();

                for (i = 0; i < _descrTClass.Data.Count; i++)
                {
                    combo.Items.Add(item = new WindowGroupWrite.WindowGroupWrite_ComboBoxValue(_descrTClass.Data[i].StrLongValue, _descrTClass.Data[i].IntValue));
                }
            }

            for (i = 0; i < combo.Items.Count; i++)
            {
                item = combo.Items[i] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue;
                if ((int)item.Tag == _settings.TempClass)
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
            if ((combo.SelectedIndex == -1) && (combo.Items.Count > 0))
            {
                combo.SelectedIndex = 0;
            }

            checkbox.IsChecked = _settings.bTempClass;
        }

        /// <summary>
        /// Same steps as OnUpdateComboJoining for the state register combo, driven by
        /// _descrStateRegister and the saved StateRegister and bStateRegister.
        /// </summary>
        private void OnUpdateStateRegister(bool fillCombo)
        {
            int i;
            WindowGroupWrite.WindowGroupWrite_ComboBoxValue item = null;

            ComboBox combo = comboStateRegister;
            CheckBox checkbox = checkStateRegister;

            if (fillCombo)
            {
                combo.Items.Clear();

                for (i = 0; i < _descrStateRegister.Data.Count; i++)
                {
                    combo.Items.Add(item = new WindowGroupWrite.WindowGroupWrite_ComboBoxValue(_descrStateRegister.Data[i].StrLongValue, _descrStateRegister.Data[i].IntValue));
                }
            }

            for (i = 0; i < combo.Items.Count; i++)
            {
                item = combo.Items[i] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue;
                if ((int)item.Tag == _settings.StateRegister)
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
            if ((combo.SelectedIndex == -1) && (combo.Items.Count > 0))
            {
                combo.SelectedIndex = 0;
            }

            checkbox.IsChecked = _settings.bStateRegister;
        }

        /// <summary>
        /// Same steps as OnUpdateComboJoining for the package combo, driven by _descrPackage and
        /// the saved Package and bPackage.
        /// </summary>
        private void OnUpdatePackage(bool fillCombo)
        {
            int i;
            WindowGroupWrite.WindowGroupWrite_ComboBoxValue item = null;

            ComboBox combo = comboPackage;
            CheckBox checkbox = checkPackage;

            if (fillCombo)
            {
                combo.Items.Clear();

                for (i = 0; i < _descrPackage.Data.Count; i++)
                {
                    combo.Items.Add(item = new WindowGroupWrite.WindowGroupWrite_ComboBoxValue(_descrPackage.Data[i].StrLongValue, _descrPackage.Data[i].IntValue));
                }
            }

            for (i = 0; i < combo.Items.Count; i++)
            {
                item = combo.Items[i] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue;
                if ((int)item.Tag == _settings.Package)
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
            if ((combo.SelectedIndex == -1) && (combo.Items.Count > 0))
            {
                combo.SelectedIndex = 0;
            }

            checkbox.IsChecked = _settings.bPackage;
        }

        /// <summary>
        /// Same steps as OnUpdateComboJoining for the PMax combo, driven by _descrPMax and the
        /// saved PMax and bPMax.
        /// </summary>
        private void OnUpdateComboPMax(bool fillCombo)
        {
            int i;
            WindowGroupWrite.WindowGroupWrite_ComboBoxValue item = null;

            ComboBox combo = comboPMax;
            CheckBox checkbox = checkPMax;

            if (fillCombo)
            {
                combo.Items.Clear();

                for (i = 0; i < _descrPMax.Data.Count; i++)
                {
                    combo.Items.Add(item = new WindowGroupWrite.WindowGroupWrite_ComboBoxValue(_descrPMax.Data[i].StrLongValue, _descrPMax.Data[i].IntValue));
                }
            }

            for (i = 0; i < combo.Items.Count; i++)
            {
                item = combo.Items[i] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue;
                if ((int)item.Tag == _settings.PMax)
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
            if ((combo.SelectedIndex == -1) && (combo.Items.Count > 0))
            {
                combo.SelectedIndex = 0;
            }

            checkbox.IsChecked = _settings.bPMax;
        }

        /// <summary>
        /// Same steps as OnUpdateComboJoining for the protection combo, driven by _descrProtection
        /// and the saved Protection and bProtection.
        /// </summary>
        private void OnUpdateComboProtection(bool fillCombo)
        {
            int i;
            WindowGroupWrite.WindowGroupWrite_ComboBoxValue item = null;

            ComboBox combo = comboProtection;
            CheckBox checkbox = checkProtection;

            if (fillCombo)
            {
                combo.Items.Clear();

                for (i = 0; i < _descrProtection.Data.Count; i++)
                {
                    combo.Items.Add(item = new WindowGroupWrite.WindowGroupWrite_ComboBoxValue(_descrProtection.Data[i].StrLongValue, _descrProtection.Data[i].IntValue));
                }
            }

            for (i = 0; i < combo.Items.Count; i++)
            {
                item = combo.Items[i] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue;
                if ((int)item.Tag == _settings.Protection)
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
            if ((combo.SelectedIndex == -1) && (combo.Items.Count > 0))
            {
                combo.SelectedIndex = 0;
            }

            checkbox.IsChecked = _settings.bProtection;
        }

        /// <summary>
        /// Same steps as OnUpdateComboJoining for the electrodes combo, driven by _descrElectrodes
        /// and the saved Electrodes and bElectrodes.
        /// </summary>
        private void OnUpdateComboElectrodes(bool fillCombo)
        {
            int i;
            WindowGroupWrite.WindowGroupWrite_ComboBoxValue item = null;

            ComboBox combo = comboElectrodes;
            CheckBox checkbox = checkElectrodes;

            if (fillCombo)
            {
                combo.Items.Clear();

                for (i = 0; i < _descrElectrodes.Data.Count; i++)
                {
                    combo.Items.Add(item = new WindowGroupWrite.WindowGroupWrite_ComboBoxValue(_descrElectrodes.Data[i].StrLongValue, _descrElectrodes.Data[i].IntValue));
                }
            }

            for (i = 0; i < combo.Items.Count; i++)
            {
                item = combo.Items[i] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue;
                if ((int)item.Tag == _settings.Electrodes)
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
            if ((combo.SelectedIndex == -1) && (combo.Items.Count > 0))
            {
                combo.SelectedIndex = 0;
            }

            checkbox.IsChecked = _settings.bElectrodes;
        }

        /// <summary>
        /// Same steps as OnUpdateComboJoining for the manufacturer combo, driven by
        /// _descrManufacturer and the saved Manufacturer and bManufacturer.
        /// </summary>
        private void OnUpdateComboManufacturer(bool fillCombo)
        {
            int i;
            WindowGroupWrite.WindowGroupWrite_ComboBoxValue item = null;

            ComboBox combo = comboManufacturer;
            CheckBox checkbox = checkManufacturer;

            if (fillCombo)
            {
                combo.Items.Clear();

                for (i = 0; i < _descrManufacturer.Data.Count; i++)
                {
                    combo.Items.Add(item = new WindowGroupWrite.WindowGroupWrite_ComboBoxValue(_descrManufacturer.Data[i].StrLongValue, _descrManufacturer.Data[i].IntValue));
                }
            }

            for (i = 0; i < combo.Items.Count; i++)
            {
                item = combo.Items[i] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue;
                if ((int)item.Tag == _settings.Manufacturer)
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
            if ((combo.SelectedIndex == -1) && (combo.Items.Count > 0))
            {
                combo.SelectedIndex = 0;
            }

            checkbox.IsChecked = _settings.bManufacturer;
        }

        /// <summary>
        /// Same steps as OnUpdateComboJoining for the interface combo, driven by _descrInterface
        /// and the saved Interface and bInterface.
        /// </summary>
        private void OnUpdateComboInterface(bool fillCombo)
        {
            int i;
            WindowGroupWrite.WindowGroupWrite_ComboBoxValue item = null;

            ComboBox combo = comboInterface;
            CheckBox checkbox = checkInterface;

            if (fillCombo)
            {
                combo.Items.Clear();

                for (i = 0; i < _descrInterface.Data.Count; i++)
                {
                    combo.Items.Add(item = new WindowGroupWrite.WindowGroupWrite_ComboBoxValue(_descrInterface.Data[i].StrLongValue, _descrInterface.Data[i].IntValue));
                }
            }

            for (i = 0; i < combo.Items.Count; i++)
            {
                item = combo.Items[i] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue;
                if ((int)item.Tag == _settings.Interface)
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
            if ((combo.SelectedIndex == -1) && (combo.Items.Count > 0))
            {
                combo.SelectedIndex = 0;
            }

            checkbox.IsChecked = _settings.bInterface;
        }

        /// <summary>
        /// Same steps as OnUpdateComboJoining for the modification combo, driven by
        /// _descrModifications and the saved Modification and bModification.
        /// </summary>
        private void OnUpdateComboModification(bool fillCombo)
        {
            int i;
            WindowGroupWrite.WindowGroupWrite_ComboBoxValue item = null;

            ComboBox combo = comboModification;
            CheckBox checkbox = checkModification;

            if (fillCombo)
            {
                combo.Items.Clear();

                for (i = 0; i < _descrModifications.Data.Count; i++)
                {
                    combo.Items.Add(item = new WindowGroupWrite.WindowGroupWrite_ComboBoxValue(_descrModifications.Data[i].StrLongValue, _descrModifications.Data[i].IntValue));
                }
            }

            for (i = 0; i < combo.Items.Count; i++)
            {
                item = combo.Items[i] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue;
                if ((int)item.Tag == _settings.Modification)
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
            if ((combo.SelectedIndex == -1) && (combo.Items.Count > 0))
            {
                combo.SelectedIndex = 0;
            }

            checkbox.IsChecked = _settings.bModification;
        }

        /// <summary>
        /// Same steps as OnUpdateComboJoining for the magnet system combo, driven by
        /// _descrMagnetSys and the saved MagnetSystem and bMagnetSystem.
        /// </summary>
        private void OnUpdateComboMagnetSys(bool fillCombo)
        {
            int i;
            WindowGroupWrite.WindowGroupWrite_ComboBoxValue item = null;

            ComboBox combo = comboMagnetSystem;
            CheckBox checkbox = checkMagnetSystem;

            if (fillCombo)
            {
                combo.Items.Clear();

                for (i = 0; i < _descrMagnetSys.Data.Count; i++)
                {
                    combo.Items.Add(item = new WindowGroupWrite.WindowGroupWrite_ComboBoxValue(_descrMagnetSys.Data[i].StrLongValue, _descrMagnetSys.Data[i].IntValue));
                }
            }

            for (i = 0; i < combo.Items.Count; i++)
            {
                item = combo.Items[i] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue;
                if ((int)item.Tag == _settings.MagnetSystem)
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
            if ((combo.SelectedIndex == -1) && (combo.Items.Count > 0))
            {
                combo.SelectedIndex = 0;
            }

            checkbox.IsChecked = _settings.bMagnetSystem;
        }

        /// <summary>
        /// Same steps as OnUpdateComboJoining for the hardware name combo, driven by _descrHardware
        /// and the saved HardName and bHardName.
        /// </summary>
        private void OnUpdateComboHardName(bool fillCombo)
        {
            int i;
            WindowGroupWrite.WindowGroupWrite_ComboBoxValue item = null;

            ComboBox combo = comboHardName;
            CheckBox checkbox = checkHardName;

            if (fillCombo)
            {
                combo.Items.Clear();

                for (i = 0; i < _descrHardware.Data.Count; i++)
                {
                    combo.Items.Add(item = new WindowGroupWrite.WindowGroupWrite_ComboBoxValue(_descrHardware.Data[i].StrLongValue, _descrHardware.Data[i].IntValue));
                }
            }

            for (i = 0; i < combo.Items.Count; i++)
            {
                item = combo.Items[i] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue;
                if ((int)item.Tag == _settings.HardName)
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
            if ((combo.SelectedIndex == -1) && (combo.Items.Count > 0))
            {
                combo.SelectedIndex = 0;
            }

            checkbox.IsChecked = _settings.bHardName;
        }

        /// <summary>
        /// Same steps as OnUpdateComboJoining for the repaired combo, driven by _descrRepair and
        /// the saved Repaired and bRepaired.
        /// </summary>
        private void OnUpdateComboRepaired(bool fillCombo)
        {
            int i;
            WindowGroupWrite.WindowGroupWrite_ComboBoxValue item = null;

            ComboBox combo = comboRepaired;
            CheckBox checkbox = checkRepaired;

            if (fillCombo)
            {
                combo.Items.Clear();

                for (i = 0; i < _descrRepair.Data.Count; i++)
                {
                    combo.Items.Add(item = new WindowGroupWrite.WindowGroupWrite_ComboBoxValue(_descrRepair.Data[i].StrLongValue, _descrRepair.Data[i].IntValue));
                }
            }

            for (i = 0; i < combo.Items.Count; i++)
            {
                item = combo.Items[i] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue;
                if ((int)item.Tag == _settings.Repaired)
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
            if ((combo.SelectedIndex == -1) && (combo.Items.Count > 0))
            {
                combo.SelectedIndex = 0;
            }

            checkbox.IsChecked = _settings.bRepaired;
        }

        /// <summary>
        /// Same steps as OnUpdateComboJoining for the calibrated combo, driven by _descrCalibrated
        /// and the saved Calibrated and bCalibrated.
        /// </summary>
        private void OnUpdateComboCalibrated(bool fillCombo)
        {
            int i;
            WindowGroupWrite.WindowGroupWrite_ComboBoxValue item = null;

            ComboBox combo = comboCalibrated;
            CheckBox checkbox = checkCalibrated;

            if (fillCombo)
            {
                combo.Items.Clear();

                for (i = 0; i < _descrCalibrated.Data.Count; i++)
                {
                    combo.Items.Add(item = new WindowGroupWrite.WindowGroupWrite_ComboBoxValue(_descrCalibrated.Data[i].StrLongValue, _descrCalibrated.Data[i].IntValue));
                }
            }

            for (i = 0; i < combo.Items.Count; i++)
            {
                item = combo.Items[i] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue;
                if ((int)item.Tag == _settings.Calibrated)
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
            if ((combo.SelectedIndex == -1) && (combo.Items.Count > 0))
            {
                combo.SelectedIndex = 0;
            }

            checkbox.IsChecked = _settings.bCalibrated;
        }

        /// <summary>
        /// Same steps as OnUpdateComboJoining for the verified combo, driven by _descrVerified and
        /// the saved Verified and bVerified.
        /// </summary>
        private void OnUpdateComboVerified(bool fillCombo)
        {
            int i;
            WindowGroupWrite.WindowGroupWrite_ComboBoxValue item = null;

            ComboBox combo = comboVerified;
            CheckBox checkbox = checkVerified;

            if (fillCombo)
            {
                combo.Items.Clear();

                for (i = 0; i < _descrVerified.Data.Count; i++)
                {
                    combo.Items.Add(item = new WindowGroupWrite.WindowGroupWrite_ComboBoxValue(_descrVerified.Data[i].StrLongValue, _descrVerified.Data[i].IntValue));
                }
            }

            for (i = 0; i < combo.Items.Count; i++)
            {
                item = combo.Items[i] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue;
                if ((int)item.Tag == _settings.Verified)
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
            if ((combo.SelectedIndex == -1) && (combo.Items.Count > 0))
            {
                combo.SelectedIndex = 0;
            }

            checkbox.IsChecked = _settings.bVerified;
        }

        /// <summary>
        /// Same steps as OnUpdateComboJoining for the packed combo, driven by _descrPacked and the
        /// saved Packed and bPacked.
        /// </summary>
        private void OnUpdateComboPacked(bool fillCombo)
        {
            int i;
            WindowGroupWrite.WindowGroupWrite_ComboBoxValue item = null;

            ComboBox combo = comboPacked;
            CheckBox checkbox = checkPacked;

            if (fillCombo)
            {
                combo.Items.Clear();

                for (i = 0; i < _descrPacked.Data.Count; i++)
                {
                    combo.Items.Add(item = new WindowGroupWrite.WindowGroupWrite_ComboBoxValue(_descrPacked.Data[i].StrLongValue, _descrPacked.Data[i].IntValue));
                }
            }

            for (i = 0; i < combo.Items.Count; i++)
            {
                item = combo.Items[i] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue;
                if ((int)item.Tag == _settings.Packed)
                {
                    combo.SelectedIndex = i;
                    break;
                }
            }
            if ((combo.SelectedIndex == -1) && (combo.Items.Count > 0))
            {
                combo.SelectedIndex = 0;
            }

            checkbox.IsChecked = _settings.bPacked;
        }

        /// <summary>
        /// Unlike the combo updaters, ignores fillCombo and the saved Length: the text box always
        /// starts at "0" and only the check state comes from _settings.
        /// </summary>
        private void OnUpdateTextLength(bool fillCombo)
        {
            CheckBox checkbox = checkLength;

            textLength.Text = "0";

            checkbox.IsChecked = _settings.bLength;
        }

        /// <summary>
        /// Fills the controls, then lets the window grow to fit them. The grid width is read before
        /// and after filling; UpdateLayout forces a layout pass so ActualWidth reflects the new
        /// content, and any growth is added to the window width. Example: 300 before and 360 after
        /// widens the window by 60; a narrower grid never shrinks it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            double width1 = influencesArticulGrid.ActualWidth;

            OnUpdateComboBoxesContent();

            UpdateLayout();

            double width2 = influencesArticulGrid.ActualWidth;
            if (width2 > width1) Width += width2 - width1;

            // Set last, so serial entry is handled only after all controls are filled and sized.
            _loaded = true;
        }

        /// <summary>
        /// Unchecks every attribute check box through OnSelectAll.
        /// </summary>
        private void buttonDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            OnSelectAll(false);
        }

        /// <summary>
        /// Checks every attribute check box through OnSelectAll.
        /// </summary>
        private void buttonSelectAll_Click(object sender, RoutedEventArgs e)
        {
            OnSelectAll(true);
        }

        /// <summary>
        /// Sets all 18 attribute check boxes, one for each updater called from
        /// OnUpdateComboBoxesContent, to the given state; the combo selections are not changed.
        /// </summary>
        private void OnSelectAll(bool select)
        {
            int i;
            CheckBox[] checkboxes = new CheckBox[]{ checkJoining, checkElectrodes, checkTempClass, checkPMax, checkProtection, checkPurpose,
                checkModification, checkCalibrated, checkVerified, checkPacked, checkMagnetSystem, checkHardName, checkRepaired, checkInterface,
            checkManufacturer, checkLength, checkStateRegister, checkPackage};

            for (i = 0; i < checkboxes.Length; i++)
            {
                checkboxes[i].IsChecked = select;
            }
        }

        /// <summary>
        /// Strips every colon from a label so it reads cleanly inside the quoted parameter name of
        /// a message. Example: "Purpose:" becomes "Purpose".
        /// </summary>
        private string RemoveColon(string str)
        {
            return str = str.Replace(":", "");
        }

        /// <summary>
        /// Reads the form into a new WindowChangeDBData_Data. For each attribute the check state is
        /// stored; a checked box with no selection shows a message naming that parameter and
        /// returns false; otherwise any selection is stored, even when the box is unchecked, and an
        /// unchecked box without a selection keeps the default value. _settings is changed only
        /// after every attribute passes.
        /// </summary>
        private bool GetValues()
        {
            ComboBox combo;
            WindowChangeDBData_Data settings = new WindowChangeDBData_Data();

            combo = comboJoining;
            // The check state is assigned inside the condition, so it is recorded before the
            // selection is tested.
            if ((settings.bJoining = (bool)(checkJoining.IsChecked)) && (combo.SelectedIndex == -1))
            {
                MessageBox.Show(StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + RemoveColon(StringProvider.GetString("GroupWrite_Joining")) + "\"!", StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (combo.SelectedIndex != -1)
            {
                // The stored value is the item's Tag, the descriptor IntValue, not its position;
                // tags 0, 1, 3 with index 2 selected store 3.
                settings.Joining = (int)((combo.Items[combo.SelectedIndex] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue).Tag);
            }

            combo = comboPurpose;
            if ((settings.bPurpose = (bool)(checkPurpose.IsChecked)) && (combo.SelectedIndex == -1))
            {
                MessageBox.Show(StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + RemoveColon(StringProvider.GetString("GroupWrite_Purpose")) + "\"!", StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (combo.SelectedIndex != -1)
            {
                settings.Purpose = (int)((combo.Items[combo.SelectedIndex] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue).Tag);
            }

            combo = comboTempClass;
            if ((settings.bTempClass = (bool)(checkTempClass.IsChecked)) && (combo.SelectedIndex == -1))
            {
                MessageBox.Show(StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + RemoveColon(StringProvider.GetString("GroupWrite_TempClass")) + "\"!", StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (combo.SelectedIndex != -1)
            {
                settings.TempClass = (int)((combo.Items[combo.SelectedIndex] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue).Tag);
            }

            combo = comboStateRegister;
            if ((settings.bStateRegister = (bool)(checkStateRegister.IsChecked)) && (combo.SelectedIndex == -1))
            {
                MessageBox.Show(StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + RemoveColon(StringProvider.GetString("GroupWrite_StateRegister")) + "\"!", StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (combo.SelectedIndex != -1)
            {
                settings.StateRegister = (int)((combo.Items[combo.SelectedIndex] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue).Tag);
            }

            combo = comboPackage;
            if ((settings.bPackage = (bool)(checkPackage.IsChecked)) && (combo.SelectedIndex == -1))
            {
                MessageBox.Show(StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + RemoveColon(StringProvider.GetString("GroupWrite_Package")) + "\"!", StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (combo.SelectedIndex != -1)
            {
                settings.Package = (int)((combo.Items[combo.SelectedIndex] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue).Tag);
            }

            combo = comboPMax;
            if ((settings.bPMax = (bool)(checkPMax.IsChecked)) && (combo.SelectedIndex == -1))
            {
                MessageBox.Show(StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + RemoveColon(StringProvider.GetString("GroupWrite_PMax")) + "\"!", StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (combo.SelectedIndex != -1)
            {
                settings.PMax = (int)((combo.Items[combo.SelectedIndex] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue).Tag);
            }

            combo = comboProtection;
            if ((settings.bProtection = (bool)(checkProtection.IsChecked)) && (combo.SelectedIndex == -1))
            {
                MessageBox.Show(StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + RemoveColon(StringProvider.GetString("GroupWrite_Protection")) + "\"!", StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (combo.SelectedIndex != -1)
            {
                settings.Protection = (int)((combo.Items[combo.SelectedIndex] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue).Tag);
            }

            combo = comboElectrodes;
            if ((settings.bElectrodes = (bool)(checkElectrodes.IsChecked)) && (combo.SelectedIndex == -1))
            {
                MessageBox.Show(StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + RemoveColon(StringProvider.GetString("GroupWrite_Electrodes")) + "\"!", StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (combo.SelectedIndex != -1)
            {
                settings.Electrodes = (int)((combo.Items[combo.SelectedIndex] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue).Tag);
            }

            combo = comboManufacturer;
            if ((settings.bManufacturer = (bool)(checkManufacturer.IsChecked)) && (combo.SelectedIndex == -1))
            {
                MessageBox.Show(StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + RemoveColon(StringProvider.GetString("GroupWrite_Manufacturer")) + "\"!", StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (combo.SelectedIndex != -1)
            {
                settings.Manufacturer = (int)((combo.Items[combo.SelectedIndex] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue).Tag);
            }

            combo = comboInterface;
            if ((settings.bInterface = (bool)(checkInterface.IsChecked)) && (combo.SelectedIndex == -1))
            {
                MessageBox.Show(StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + RemoveColon(StringProvider.GetString("GroupWrite_Interface")) + "\"!", StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (combo.SelectedIndex != -1)
            {
                settings.Interface = (int)((combo.Items[combo.SelectedIndex] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue).Tag);
            }

            combo = comboModification;
            if ((settings.bModification = (bool)(checkModification.IsChecked)) && (combo.SelectedIndex == -1))
            {
                MessageBox.Show(StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + RemoveColon(StringProvider.GetString("GroupWrite_Modification")) + "\"!", StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (combo.SelectedIndex != -1)
            {
                settings.Modification = (int)((combo.Items[combo.SelectedIndex] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue).Tag);
            }

            combo = comboMagnetSystem;
            if ((settings.bMagnetSystem = (bool)(checkMagnetSystem.IsChecked)) && (combo.SelectedIndex == -1))
            {
                MessageBox.Show(StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + RemoveColon(StringProvider.GetString("GroupWrite_MagnetSystem")) + "\"!", StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (combo.SelectedIndex != -1)
            {
                settings.MagnetSystem = (int)((combo.Items[combo.SelectedIndex] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue).Tag);
            }

            combo = comboHardName;
            if ((settings.bHardName = (bool)(checkHardName.IsChecked)) && (combo.SelectedIndex == -1))
            {
                MessageBox.Show(StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + RemoveColon(StringProvider.GetString("GroupWrite_HardName")) + "\"!", StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (combo.SelectedIndex != -1)
            {
                settings.HardName = (int)((combo.Items[combo.SelectedIndex] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue).Tag);
            }

            combo = comboRepaired;
            if ((settings.bRepaired = (bool)(checkRepaired.IsChecked)) && (combo.SelectedIndex == -1))
            {
                MessageBox.Show(StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + RemoveColon(StringProvider.GetString("GroupWrite_Repaired")) + "\"!", StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (combo.SelectedIndex != -1)
            {
                settings.Repaired = (int)((combo.Items[combo.SelectedIndex] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue).Tag);
            }

            combo = comboCalibrated;
            if ((settings.bCalibrated = (bool)(checkCalibrated.IsChecked)) && (combo.SelectedIndex == -1))
            {
                MessageBox.Show(StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + RemoveColon(StringProvider.GetString("GroupWrite_Calibrated")) + "\"!", StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (combo.SelectedIndex != -1)
            {
                settings.Calibrated = (int)((combo.Items[combo.SelectedIndex] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue).Tag);
            }

            combo = comboVerified;
            if ((settings.bVerified = (bool)(checkVerified.IsChecked)) && (combo.SelectedIndex == -1))
            {
                MessageBox.Show(StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + RemoveColon(StringProvider.GetString("GroupWrite_Verified")) + "\"!", StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (combo.SelectedIndex != -1)
            {
                settings.Verified = (int)((combo.Items[combo.SelectedIndex] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue).Tag);
            }

            combo = comboPacked;
            if ((settings.bPacked = (bool)(checkPacked.IsChecked)) && (combo.SelectedIndex == -1))
            {
                MessageBox.Show(StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + RemoveColon(StringProvider.GetString("GroupWrite_Packed")) + "\"!", StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (combo.SelectedIndex != -1)
            {
                settings.Packed = (int)((combo.Items[combo.SelectedIndex] as WindowGroupWrite.WindowGroupWrite_ComboBoxValue).Tag);
            }

            // Length has no selection to check; its check state is stored as is.
            settings.bLength = (bool)(checkLength.IsChecked);
            try
            {
                // Text that is empty, not a number or outside the int range makes int.Parse throw,
                // and the catch stores 0. Example: "12a" gives 0, "42" gives 42.
                settings.Length = int.Parse(textLength.Text);
            }
            catch (Exception)
            {
                settings.Length = 0;
            }

            // Reached only when every checked attribute has a selection, so a failed check leaves
            // _settings and the saved file unchanged.
            _settings.CopyFrom(settings);

            return true;
        }

        /// <summary>
        /// Writes the current _settings into the latest record of each listed serial, in list
        /// order. Returns false when there is no connection delegate or connection, on an exception, on a failed
        /// write, or when the user stops after a missing record.
        /// </summary>
        private bool UpdateDataInDataBase()
        {
            int i;
            bool bRet = true;
            string sErrorText = "";
            DBTunesSimple tunes;
            DBFlowmeterEx db1;
            DBFlowmeterFields fields;

            // Without the callback there is no way to fill the connection data, so nothing is
            // written.
            if (callFillDBTunes == null)
            {
                return false;
            }

            tunes = new DBTunesSimple();
            // The callback fills the connection data; m_useDb is then forced to true whatever the
            // callback set.
            callFillDBTunes(tunes);
            tunes.m_useDb = true;

            db1 = new DBFlowmeterEx(_mainWindow);

            // One fields object is reused for every serial; FillFields resets it with SetDefaults
            // each time so values from the previous serial do not carry over.
            fields = new DBFlowmeterFields();

            try
            {
                // Assigned inside the try so the finally block always clears it, on success or on
                // an exception.
                db1.Tunes = tunes;

                if (db1.Connection != null)
                {
                    // Called once, before the loop, on the connection just checked for null.
                    db1.GetColumnsOfTable(db1.aDevicesColumns, db1._brilatodatabase, db1._adevices);

                    // Serials are processed in list order; a failed write stops the loop, and
                    // serials written before it keep their new values.
                    for (i = 0; i < _serials.Count; i++)
                    {
                        uint serial = _serials[i];
                        // A new record object for each serial, so FindDeviceRecord never sees data
                        // left from the previous device.
                        DBFlowmeterRecBin rec = new DBFlowmeterRecBin();

                        if (FindDeviceRecord(serial, rec, db1))
                        {
                            // FillFields returns true in every case, so every found record
                            // proceeds to the write.
                            if (FillFields(fields, rec))
                            {
                                if (!WriteFieldsToDataBase(serial, fields, db1))
                                {
                                    bRet = false;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // D6 pads the serial to six digits: 42 shows as #000042, while 1234567
                            // keeps all seven digits.
                            sErrorText = StringProvider.GetString("DataBase_DeviceRecordNotFound") + " (#" + serial.ToString("D6") + "). " + StringProvider.GetString("Common_ContinueOperation");
                            // No stops the run with a false result; Yes moves on to the next
                            // serial.
                            if (MessageBox.Show(sErrorText, StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                            {
                                bRet = false;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // A null connection counts as a failure and nothing is written.
                    bRet = false;
                }
            }
            catch (Exception exception)
            {
                // Any exception ends the loop; its message is shown and the result is false.
                MessageBox.Show(exception.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
                bRet = false;
            }
            finally
            {
                db1.Tunes = null;
            }

            return bRet;
        }

        /// <summary>
        /// Reads the latest record of the serial into record. mysql_ok returns true; mysql_notfound
        /// returns false silently; any other code shows the returned message and also returns
        /// false, so UpdateDataInDataBase then asks whether to continue exactly as for a missing
        /// record.
        /// </summary>
        private bool FindDeviceRecord(UInt32 serial, DBFlowmeterRecBin record, DBFlowmeterEx db)
        {
            bool found = false;
            string sMessage = "";

            switch (db.DevicesRecord_GetLast(serial, record, ref sMessage))
            {
                case DBFlowmeter.tCode.mysql_ok:
                    found = true;
                    break;
                case DBFlowmeter.tCode.mysql_notfound:
                    break;
                default:
                    MessageBox.Show(sMessage, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
            }

            return found;
        }

        /// <summary>
        /// Writes the filled fields for the serial. Only mysql_ok returns true; every other code,
        /// listed or not, shows the message returned by DevicesRecord_WriteFields and returns
        /// false, which stops UpdateDataInDataBase.
        /// </summary>
        private bool WriteFieldsToDataBase(UInt32 serial, DBFlowmeterFields fields, DBFlowmeterEx db)
        {
            bool bRet = false;
            string sMessage = "";
            DBTunesSimple tunes = new DBTunesSimple();

            switch (db.DevicesRecord_WriteFields(serial, fields, true, ref sMessage))
            {
                case DBFlowmeter.tCode.mysql_ok:
                    bRet = true;
                    break;
                case DBFlowmeter.tCode.mysql_fail:
                case DBFlowmeter.tCode.mysql_notfound:
                default:
                    MessageBox.Show(sMessage, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
            }

            return bRet;
        }

        /// <summary>
        /// Builds the write request for one record from _settings. Each checked attribute sets its
        /// flag and value; descriptor-based attributes also get their long text through
        /// GetLongValueByIntValue. The channel type and service word start from the record's own
        /// values, so bits not covered by a checked attribute keep what the device already has.
        /// </summary>
        private bool FillFields(DBFlowmeterFields fields, DBFlowmeterRecBin rec)
        {
            UInt32 ch = 0, serv = 0;
            bool fCh = false, fSrv = false;

            // Clears flags left from the previous serial, since the same fields object is reused.
            fields.SetDefaults();

            //Channel type
            ch = (UInt32)rec.m_type;
            // Service word from the record; only bit 0 can change below.
            serv = rec.m_service;
            if (_settings.bJoining)
            {
                // Clears bits 1 to 5 (mask 0xFFFFFFC1 is ~0x3E) and keeps every other bit of
                // the stored type. Example: ch 0x17 with Joining 1 gives 0x17 & ~0x3E = 0x01, then
                // | 0x4 = 0x05.
                ch = ch & 0xFFFFFFC1;
                // A Joining value outside 0 to 6 matches no case, so bits 1 to 5 stay cleared and
                // nothing is added. The patterns 0x0A, 0x2A, 0x22 and 0x32 also set bits 3 to 5,
                // which the mask above has cleared first.
                switch (_settings.Joining)
                {
                    case 0: break;
                    case 1: ch = ch | 0x00000004; break;
                    case 2: ch = ch | 0x0000000A; break;
                    case 3: ch = ch | 0x00000002; break;
                    case 4: ch = ch | 0x0000002A; break;
                    case 5: ch = ch | 0x00000022; break;
                    case 6: ch = ch | 0x00000032; break;
                }

                // Marks that the channel type has changed so it is written at the end.
                fCh = true;

                fields.m_bJoining_e = true;
                // Besides the bit pattern, the long text of the chosen joining is stored as a
                // separate field.
                fields.m_Joining_e = _descrJoining.GetLongValueByIntValue(_settings.Joining);
            }
            if (_settings.bPurpose)
            {
                // The mask 0xFFFFFC3F clears bits 6 to 9, then Purpose is shifted into them.
                // Example: Purpose 5 adds 5 << 6 = 0x140. The value is not masked, so it must fit
                // in 4 bits to stay in this field.
                ch = ch & 0xFFFFFC3F;
                ch = ch | (((uint)(_settings.Purpose)) << 6);

                fCh = true;

                fields.m_bPurpose_e = true;
                fields.m_Purpose_e = _descrPurpose.GetLongValueByIntValue(_settings.Purpose);
            }
            // The joining, purpose, magnet system and modification fields occupy bits 1 to 5, 6 to
            // 9, 10 to 15 and 24 to 31, which do not overlap, so the order of these four blocks
            // does not change the result; bit 0 and bits 16 to 23 always keep the record's value.
            if (_settings.bMagnetSystem)
            {
                // The mask 0xFFFF03FF clears bits 10 to 15, then MagnetSystem is shifted into
                // them. Example: MagnetSystem 3 adds 3 << 10 = 0xC00.
                ch = ch & 0xFFFF03FF;
                ch = ch | (((uint)(_settings.MagnetSystem)) << 10);

                fCh = true;

                fields.m_bMagnsys_e = true;
                fields.m_Magnsys_e = _descrMagnetSys.GetLongValueByIntValue(_settings.MagnetSystem);
            }
            if (_settings.bModification)
            {
                // The mask 0x00FFFFFF clears the top byte, then Modification is shifted into it.
                // Example: Modification 2 adds 0x02000000; bits shifted past bit 31 are lost.
                ch = ch & 0x00FFFFFF;
                ch = ch | (((uint)(_settings.Modification)) << 24);

                fCh = true;

                fields.m_bModification_e = true;
                fields.m_Modification_e = _descrModifications.GetLongValueByIntValue(_settings.Modification);
            }
            // The channel type is flagged for writing only when at least one of the four blocks
            // above ran; otherwise the record's type is not sent.
            if (fCh)
            {
                fields.m_bChannelType = true;
                fields.m_ChannelType = ch;
            }

            //Electrode material
            if (_settings.bElectrodes)
            {
                // Electrodes is written both as its number and as its long text.
                fields.m_bElectrode = true;
                fields.m_Electrode = (uint)_settings.Electrodes;
                fields.m_bElectrode_e = true;
                fields.m_Electrode_e = _descrElectrodes.GetLongValueByIntValue(_settings.Electrodes);
            }

            //Interface
            if (_settings.bInterface)
            {
                // Interface is written only as long text; no numeric field is set.
                fields.m_bInterface_e = true;
                fields.m_Interface_e = _descrInterface.GetLongValueByIntValue(_settings.Interface);
            }

            //Temperature class
            if (_settings.bTempClass)
            {
                // Temperature class is written both as its number and as its long text.
                fields.m_bTempClass = true;
                fields.m_TempClass = (uint)_settings.TempClass;
                fields.m_bTempclass_e = true;
                fields.m_Tempclass_e = _descrTClass.GetLongValueByIntValue(_settings.TempClass);
            }

            //PMax
            if (_settings.bPMax)
            {
                // PMax is written both as its number and as its long text.
                fields.m_bPMax = true;
                fields.m_PMax = (uint)_settings.PMax;
                fields.m_bPmax_e = true;
                fields.m_Pmax_e = _descrPMax.GetLongValueByIntValue(_settings.PMax);
            }

            //Protection
            if (_settings.bProtection)
            {
                // Protection is written both as its number and as its long text.
                fields.m_bProtection = true;
                fields.m_Protection = (uint)_settings.Protection;
                fields.m_bProtection_e = true;
                fields.m_Protection_e = _descrProtection.GetLongValueByIntValue(_settings.Protection);
            }

            //Calibrated
            if (_settings.bCalibrated)
            {
                fields.m_bCalibr = true;
                // The chosen IntValue is written as is, with no long text.
                fields.m_Calibr = _settings.Calibrated;
            }

            //Verified
            if (_settings.bVerified)
            {
                // The chosen IntValue is written as is, with no long text.
                fields.m_bVerified = true;
                fields.m_Verified = _settings.Verified;
            }

            //Packed
            if (_settings.bPacked)
            {
                fields.m_bPacked = true;
                // Any nonzero Packed value becomes true and 0 becomes false.
                fields.m_Packed = (_settings.Packed == 0) ? (false) : (true);
            }

            //Hardware name
            if (_settings.bHardName)
            {
                // Only the long text of the chosen hardware name is written.
                fields.m_bHardName = true;
                fields.m_HardName = _descrHardware.GetLongValueByIntValue(_settings.HardName);
            }

            //Service
            if (_settings.bRepaired)
            {
                // Clears bit 0 and ORs in Repaired. Example: a service word of 0x06 with Repaired
                // 1 becomes 0x07, with Repaired 0 stays 0x06. The value is not masked, so a
                // Repaired above 1 would also set higher bits.
                serv = serv & 0xFFFFFFFE;
                serv = serv | ((uint)(_settings.Repaired));

                fSrv = true;
            }
            // The service word is sent only when the repaired attribute is checked; otherwise the
            // stored word stays untouched.
            if (fSrv)
            {
                 fields.m_bService = true;
                 fields.m_Service = serv;
            }

            //Manufacturer
            if (_settings.bManufacturer)
            {
                // Only the long text of the chosen manufacturer is written.
                fields.m_bManufacturer_e = true;
                fields.m_Manufacturer_e = _descrManufacturer.GetLongValueByIntValue(_settings.Manufacturer);
            }

            //Length
            if (_settings.bLength)
            {
                // The value is whatever GetValues parsed, 0 when the text was not a valid number.
                fields.m_bLength = true;
                fields.m_Length = _settings.Length;
            }

            //StateRegister
            if (_settings.bStateRegister)
            {
                // Only the long text of the chosen state register value is written.
                fields.m_bStateRegister_e = true;
                fields.m_StateRegister_e = _descrStateRegister.GetLongValueByIntValue(_settings.StateRegister);
            }

            //Package
            if (_settings.bPackage)
            {
                // Only the long text of the chosen package is written.
                fields.m_bPackage_e = true;
                fields.m_Package_e = _descrPackage.GetLongValueByIntValue(_settings.Package);
            }

            // No branch reports failure, so the caller always goes on to the write.
            return true;
        }

        /// <summary>
        /// Puts the length text back to "0"; the check state of checkLength is left as it is.
        /// </summary>
        private void buttonResetLength_Click(object sender, RoutedEventArgs e)
        {
            textLength.Text = "0";
        }
    }
}
