/*
 * Sits between the main window and MainManager: it builds the manager, loads or creates the
 * authorization-key settings, and turns user actions into device write requests. Those actions are
 * resetting the access level, setting a new user password, restoring the battery and editing
 * diagnostics masks. Each write action clears the shared _writeDataParams buffer, fills it with
 * parameter/value pairs looked up in the device's parameter table, and assigns it to the device's
 * Params4Write. Key searches and key-based encryption go through the AutorizationClass instance
 * created in the constructor. The manager is started at construction only when asked; otherwise
 * Initialize must be called later.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Globalization;

using GalvoVio.Brilato;
using static GalvoVio.BrilatoDiagnosticsItem;

using CommonNamespace;

namespace GalvoVio.Source
{
    /// <summary>
    /// Owns one MainManager and one authorization object, both created in the constructor and kept
    /// for the object's lifetime.
    /// </summary>
    class Main
    {
        private MainWindow _mainWnd;
        private MainManager _mainManager;
        private AutorizationClass _auth;
        private AuthorizationKeySettings _authSettings;
        /// <summary>
        /// Single write buffer reused by every write action; each action clears it before adding
        /// entries, so entries from an earlier action are not carried into the next request.
        /// </summary>
        private BrilatoDevice.BrilatoDevice_WriteDataParams _writeDataParams;

        internal MainManager MainManager
        {
            get { return _mainManager; }
        }

        public Main(MainWindow mainWnd, AppSettings appSettings, bool initialize)
        {
            _mainWnd = mainWnd;
            _writeDataParams = new BrilatoDevice.BrilatoDevice_WriteDataParams();
            // The manager is created before any logging, since every OnInformation call below goes
            // through it.
            _mainManager = new MainManager(_mainWnd, appSettings);

            _mainManager.OnInformation(ILoggerDescription.ExceptionSource.CommonFunctions, String.Format("Trying to read server key params from {0}", _authSettingsPath));
            // A null result from Load means the settings could not be read; defaults are then
            // created and saved to the same path so a later start finds a file.
            if ((_authSettings = AuthorizationKeySettings.Load(_authSettingsPath)) == null)
            {
                _mainManager.OnInformation(ILoggerDescription.ExceptionSource.CommonFunctions, "Failure");
                _authSettings = new AuthorizationKeySettings();
                _authSettings.Save(_authSettingsPath);
            }
            else
            {
                _mainManager.OnInformation(ILoggerDescription.ExceptionSource.CommonFunctions, "Success");
            }
            // Logs the address, port and server-key flag actually in effect, whether they were
            // loaded or defaulted.
            _mainManager.OnInformation(ILoggerDescription.ExceptionSource.CommonFunctions, String.Format("{0}:{1} - {2}", _authSettings.IpAddress, _authSettings.IpPort, _authSettings.UseServerKey));

            if ((_auth = new AutorizationClass(_authSettings, _mainManager)) != null)
            {
                // Routes the authorization object's message boxes through the main window's
                // MyMessageBox.
                _auth.callMyMessageBox = new AutorizationClass.MyMessageBoxDelegate(_mainWnd.MyMessageBox);
            }
            // With initialize false the manager is built but not started; the caller must call
            // Initialize itself.
            if (initialize)
                Initialize();

        }

        /// <summary>
        /// Instance field initializers run before the constructor body, so this path is already set
        /// when the constructor logs and loads it, even though it is declared below the
        /// constructor.
        /// </summary>
        private String _authSettingsPath = App.StartupPath + "\\Settings\\Params\\AuthorizationServerKey.txt";

        internal void Initialize()
        {
            _mainManager.Initialize();
        }
        internal void UnInitialize()
        {
            _mainManager.UnInitialize();
        }
        internal bool OpenConnection
        {
            set { _mainManager.OpenConnection = value; }
            get { return _mainManager.OpenConnection; }
        }
        internal void OnLanguageChanged(CultureInfo language)
        {
            _mainManager.OnLanguageChanged(language);
        }

        /// <summary>
        /// Ищем электронный ключ любой или на доступ к технологическим параметрам
        /// </summary>
        /// <param name="findTech">Поиск электронного ключа для доступа к технологическим параметрам</param>
        internal bool FindElectronicKey(bool findTech)
        {
            // The error text from the search is discarded; callers only see true or false.
            string strerror = "";
            if (!findTech)
            {
                // Any key type other than None_KeyType counts as found.
                return _auth.FindAnyKey(ref strerror) != AutorizationClass.KeyType.None_KeyType;
            }
            else
            {
                return _auth.FindTechAccessKey(ref strerror);
            }
        }
        /// <summary>
        /// Пересчитывает параметры для обратной записи на устройство
        /// </summary>
        internal bool CryptOnElectronicKey(byte[] array, int length, UInt16 devtype, UInt32 serial, StringByReference strerror)
        {
            bool result;
            string errortext = "";
            // The technological flag is derived from the device type, and length is cast to byte,
            // which keeps only the low 8 bits: a length of 300 arrives as 44.
            result = _auth.CryptAutorizationData(BrilatoDevice_Version.IsTechnologicalFlowmeter(devtype), array, (byte)length,
                devtype, serial, ref errortext);
            // The error text is copied back to the caller whatever the result.
            strerror.Value = errortext;

            return result;
        }

        internal void ResetAccessLevel()
        {
            // Nothing is changed unless the user answers Yes.
            if (MessageBox.Show(StringProvider.GetString("ConfigmationResetAccessLevel"),
                                StringProvider.GetString("MessageBoxes_Confirmation"),
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                MainManager.BrilatoDevice.StrUserPassword = "";
                BrilatoDevice_ParamsDescr.Param prm = MainManager.BrilatoDevice.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.AccessLevel);
                _writeDataParams.Clear();
                // The access level is written as a 16-bit zero.
                _writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(prm, (UInt16)0));
                MainManager.BrilatoDevice.Params4Write = _writeDataParams;
            }
        }

        internal void NewUserPassword()
        {
            // ввод пароля с подтверждением
            int i;
            object newpasswordObj = null;
            byte[] b, bt;
            string[] pswd = new string[2];
            // Without a main window there is no way to prompt for the password, so the method does
            // nothing.
            if (_mainWnd != null)
            {
                // Two prompts: index 0 asks for the password, index 1 for its confirmation;
                // cancelling either one or getting back a non-string ends the method with nothing
                // written.
                for (i = 0; i < 2; i++)
                {
                    newpasswordObj = _mainWnd.RequestUserPassword((i == 0) ? StringProvider.GetString("UserPassword") : StringProvider.GetString("ConfirmUserPassword"),
                        StringProvider.GetString("NewPassword"), "");
                    if ((newpasswordObj != null) && (newpasswordObj.GetType() == typeof(String)))
                    {
                        pswd[i] = (String)newpasswordObj;
                    }
                    else
                    {
                        return;
                    }
                }
                // String.Equals here is an ordinal, case-sensitive comparison.
                if (pswd[0].Equals(pswd[1]))
                {
                    BrilatoDevice_ParamsDescr.Param prm = MainManager.BrilatoDevice.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.UserPassword);
                    // bt starts zero-filled at the parameter's length and the ASCII bytes are
                    // copied in and cut at that length: with a length of 8, "abc" gives 3 bytes
                    // followed by 5 zeros, and a 10-character password keeps only its first 8
                    // bytes. Encoding.ASCII turns characters outside ASCII into '?'.
                    bt = new byte[prm.Length];
                    // newpasswordObj still holds the confirmation entry, which equals the first
                    // entry at this point.
                    b = Encoding.ASCII.GetBytes((String)newpasswordObj);
                    if (b.Length > bt.Length)
                    {
                        Array.Copy(b, 0, bt, 0, bt.Length);
                    }
                    else
                    {
                        Array.Copy(b, 0, bt, 0, b.Length);
                    }
                    _writeDataParams.Clear();
                    _writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(prm, bt));
                    MainManager.BrilatoDevice.Params4Write = _writeDataParams;
                }
                else
                {
                    MessageBox.Show(StringProvider.GetString("UserPasswordDoesntMatch"),
                                    StringProvider.GetString("MessageBoxes_Information"),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Exclamation);
                }
            }
        }

        internal void RestoreInitialBattery()
        {
            if (MessageBox.Show(StringProvider.GetString("ConfigmationRestoreInitialBattery"),
                                StringProvider.GetString("MessageBoxes_Confirmation"),
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                MainManager.BrilatoDevice.StrUserPassword = "";
                BrilatoDevice_ParamsDescr.Param prm = MainManager.BrilatoDevice.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacitySetCmd);
                _writeDataParams.Clear();
                // Writes 16-bit value 1 to the battery-capacity command parameter; the password
                // string is cleared first, as in ResetAccessLevel.
                _writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(prm, (UInt16)1));
                MainManager.BrilatoDevice.Params4Write = _writeDataParams;
            }
        }

        internal void DiagnosticsSystemSetup(bool advanced)
        {
            BrilatoDevice device = this.MainManager.BrilatoDevice;
            // The generation decides whether the device uses per-output masks or the single flags
            // word.
            BrilatoDevice_Version.tGeneration ver = device.Data.Version.GetGeneration();
            // This relies on the enum order: generations above R7GENERATION_1 use the per-output masks,
            // and R7GENERATION_1 or lower use the single flags word.
            if (ver > BrilatoDevice_Version.tGeneration.R7GENERATION_1)
            {
                DiagnosticsSystemSetupActual();
            }
            else
            {
                DiagnosticsSystemSetupObsolette(advanced);
            }
        }
        internal void DiagnosticsSystemSetupActual()
        {
            bool bService = false;
            BrilatoDevice_ParamsDescr.Param prm;
            BrilatoDevice device = this.MainManager.BrilatoDevice;

            // Two snapshots of the same masks: "before" stays as read from the device, "after" is
            // handed to the dialog; comparing them once the dialog closes decides what gets
            // written.
            BrilatoDiagnosticsItem_Data namurdatabefore = new BrilatoDiagnosticsItem_Data();
            BrilatoDiagnosticsItem_Data namurdataafter = new BrilatoDiagnosticsItem_Data();
            namurdatabefore.NamurCfg_Off = namurdataafter.NamurCfg_Off = device.GetNamurmask_Off();
            namurdatabefore.NamurCfg_F = namurdataafter.NamurCfg_F = device.GetNamurmask_Failure();
            namurdatabefore.NamurCfg_F1 = namurdataafter.NamurCfg_F1 = device.GetNamurmask_F1();
            namurdatabefore.NamurCfg_F2 = namurdataafter.NamurCfg_F2 = device.GetNamurmask_F2();
            namurdatabefore.NamurCfg_M = namurdataafter.NamurCfg_M = device.GetNamurmask_M();
            namurdatabefore.NamurCfg_S = namurdataafter.NamurCfg_S = device.GetNamurmask_S();
            namurdatabefore.NamurCfg_C = namurdataafter.NamurCfg_C = device.GetNamurmask_C();

            // The service flag is passed to the dialog.
            bService = IsService();
            string pageTitle = StringProvider.GetString("DiagnosticsSetup");
            WindowPiterflowDiagnostics wnd = new WindowPiterflowDiagnostics(pageTitle, bService, namurdataafter, device.Data.Version);
            if (wnd != null)
            {
                try
                {
                    // A failure to set the owner is ignored so the dialog still opens without one.
                    wnd.Owner = _mainWnd;
                }
                catch (Exception) { }
                // The dialog result is not used; only the snapshot comparison below decides
                // whether anything is written.
                bool userOk = wnd.ShowDialog().Value;
            }
            _writeDataParams.Clear();

            // Only the Off, F1 and F2 masks are compared and written; the F, M, S and C masks are
            // read for the dialog but not sent back from this method.
            if (namurdatabefore.NamurCfg_Off != namurdataafter.NamurCfg_Off)
            {
                prm = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOff);
                _writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(prm, namurdataafter.NamurCfg_Off));
            }
            if (namurdatabefore.NamurCfg_F1 != namurdataafter.NamurCfg_F1)
            {
                prm = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF1);
                _writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(prm, namurdataafter.NamurCfg_F1));
            }
            if (namurdatabefore.NamurCfg_F2 != namurdataafter.NamurCfg_F2)
            {
                prm = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF2);
                _writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(prm, namurdataafter.NamurCfg_F2));
            }

            // When nothing differs, Params4Write is left untouched and no write is requested.
            if (_writeDataParams.Params4Write.Count > 0)
            {
                device.Params4Write = _writeDataParams;
            }
        }
        internal void DiagnosticsSystemSetupObsolette(bool advanced)
        {
            bool bService = false;
            BrilatoDevice_ParamsDescr.Param prm;
            BrilatoDevice device = this.MainManager.BrilatoDevice;

            BrilatoDiagnosticsObsoleteItem_Data namurdatabefore = new BrilatoDiagnosticsObsoleteItem_Data();
            BrilatoDiagnosticsObsoleteItem_Data namurdataafter = new BrilatoDiagnosticsObsoleteItem_Data();
            // Older generations keep all diagnostics settings in one flags word, snapshotted twice
            // like the masks in DiagnosticsSystemSetupActual.
            namurdatabefore.Flags = namurdataafter.Flags = device.GetTestFlags();
            bService = IsService();
            // Service mode is forced on from software version 924 for these two device types:
            // always for 5902, and for 5889 only when IsBrilatoPRO is true.
            if (!bService)
            {
                ushort deviceType = device.Data.Version.DeviceType;
                if (deviceType == 5889 || deviceType == 5902)
                {
                    if (device.Data.Version.SoftwareVersionInt >= BrilatoDevice_Version.VERSION_INT_3156)
                    {
                        if (device.Data.Version.DeviceType == 5902)
                        {
                            bService = true;
                        }
                        else if (device.Data.Version.DeviceType == 5889 && device.Data.IsBrilatoPRO())
                        {
                            bService = true;
                        }
                    }
                }
            }
            string pageTitle = StringProvider.GetString("DiagnosticsSetup");
            // advanced selects the advanced window; both windows receive the same title, service
            // flag and "after" snapshot.
            if (advanced)
            {
                WindowBrilatoDiagnosticsObsoleteAdvanced wnd = new WindowBrilatoDiagnosticsObsoleteAdvanced(pageTitle, bService, namurdataafter);
                if (wnd != null)
                {
                    try
                    {
                        wnd.Owner = _mainWnd;
                    }
                    catch (Exception)
                    {
                        // The same owner assignment is tried a second time and then given up, so
                        // the dialog opens either way.
                        try
                        {
                            wnd.Owner = _mainWnd;
                        }
                        catch (Exception) { }
                    }
                    bool userOk = wnd.ShowDialog().Value;
                }
            }
            else
            {
                WindowPiterflowDiagnosticsObsolete wnd = new WindowPiterflowDiagnosticsObsolete(pageTitle, bService, namurdataafter);
                if (wnd != null)
                {
                    try
                    {
                        wnd.Owner = _mainWnd;
                    }
                    catch (Exception)
                    {
                        try
                        {
                            wnd.Owner = _mainWnd;
                        }
                        catch (Exception) { }
                    }
                    bool userOk = wnd.ShowDialog().Value;
                }
            }
            _writeDataParams.Clear();
            // The word is written back only when it differs as a whole from the value read before
            // the dialog.
            if (namurdatabefore.Flags != namurdataafter.Flags)
            {
                prm = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticFlags);
                _writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(prm, namurdataafter.Flags));
            }

            if (_writeDataParams.Params4Write.Count > 0)
            {
                device.Params4Write = _writeDataParams;
            }
        }

        /// <summary>
        /// Returns false in every case, so in the obsolete path service mode can come only from the
        /// device-type and version check.
        /// </summary>
        internal bool IsService()
        {
            bool bService = false;
            return bService;
        }
    }
}
