/*
 * Finds, opens and talks to USB HID devices through the Windows SetupDi, HID and file APIs.
 * GetSerNums walks the HID interface list by index and keeps the first path whose VID/PID,
 * manufacturer and product match, storing it with its serial number in the shared
 * TrackSerialNumbersAr. Open then reopens that path, rechecks the serial number and reads the
 * report sizes. Init must run before WriteData and ReadData, because it creates the events their
 * overlapped I/O waits on, and UnInit closes those events. Messages travel as chains of reports
 * with report ID 63 and up to 61 payload bytes each, and a shorter report ends the chain.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel; // Win32Exception

namespace USBHid
{
#region классы для работы с драйвером

#region класс для хранения информации о выбранном устройстве

    /// <summary>
    /// Describes one found device. Open accepts it only when deviceStatus is HID_DEVICE_SUCCESS,
    /// which in this code only GetSerNums sets, after the manufacturer and product match.
    /// </summary>
    class TrackSerialNumbers
    {
        // идентификаторы статуса процесса
        public enum HidStatus
        {
            HID_DEVICE_SUCCESS,
            HID_DEVICE_NOT_FOUND,
            HID_DEVICE_NOT_OPENED,
            HID_DEVICE_ALREADY_OPENED,
            HID_DEVICE_TRANSFER_TIMEOUT,
            HID_DEVICE_TRANSFER_FAILED,
            HID_DEVICE_HANDLE_ERROR,
            HID_DEVICE_BUFFER_OVERFLOW,
            HID_DEVICE_USER_INTERRUPT,

            /// <summary>
            /// Set to 255 so it stays apart from the sequential codes above. GetHidDevicePath
            /// returns it for every outcome other than a path match.
            /// </summary>
            HID_DEVICE_UNKNOWN_ERROR = 255
        };

        public String serialNum;        // Серийный номер устройства
        public String manufacturer;     // Имя изготовителя устройства
        public String product;          // Имя продукта
        public String devicePath;       // Путь к псевдо-файлу, соответствующему устройству
        public HidStatus deviceStatus;  // Статус

        //------------------------------

        public TrackSerialNumbers()
        {
            // Starts in the cleared state, so a fresh record reports HID_DEVICE_NOT_FOUND with
            // empty strings rather than nulls.
            Clear();
        }

        //------------------------------

        public void Clear()
        {
            serialNum = "";
            manufacturer = "";
            product = "";
            devicePath = "";
            deviceStatus = HidStatus.HID_DEVICE_NOT_FOUND;
        }
    };

#endregion

#region класс для хранения списка серийных номеров устройств с соответствующими им идентификаторами
    /// <summary>
    /// Fixed pool of MAX_PHYS_DEVICES preallocated records, with Cnt counting how many are filled
    /// from index 0. GetSerNums also uses the slot at Cnt as scratch for a candidate path until a
    /// match commits it.
    /// </summary>
    class TrackSerialNumbersAr
    {
        public const int MAX_PHYS_DEVICES = 6;          //TV7(top tester + 4 board) + RAP key = 6
        public const int HID_DEV_CONNECTABLE_MAX = 128; // Максимальное количество устройств с каждыми pid и vid
        /// <summary>
        /// Upper bound on the interface index passed to SetupDiEnumDeviceInterfaces; GetSerNums
        /// wraps its scan index back to 0 when it reaches this value.
        /// </summary>
        public const int HID_DEV_INTERFACE_CNT = 128;   // Максимальное количество интерфейсов (GUID) с соответствующими устройствами

        private TrackSerialNumbers[] _serialNumList = new TrackSerialNumbers[MAX_PHYS_DEVICES];
        private int _cnt;

        //------------------------------

        public TrackSerialNumbers[] SerialNumList
        {
            get { return _serialNumList; }
            set { _serialNumList = value; }
        }

        public int Cnt
        {
            get { return _cnt; }
            set { _cnt = value; }
        }

        //------------------------------

        public TrackSerialNumbersAr()
        {
            // Every slot gets a record up front, so any of the six entries can be indexed without
            // null checks; Clear only resets them.
            for (int i = 0; i < _serialNumList.Length; ++i)
            {
                _serialNumList[i] = new TrackSerialNumbers();
            }

            Clear();
        }

        //------------------------------

        public void Clear()
        {
            // Resets records in place instead of replacing them, so a reference to a record held
            // elsewhere keeps pointing at the same object.
            for (int i = 0; i < _serialNumList.Length; ++i)
            {
                _serialNumList[i].Clear();
            }

            _cnt = 0;
        }

    };
#endregion

    /// <summary>
    /// Holds the user32 interop that RegisterForDeviceNotification uses to have Windows send
    /// device-change messages for the HID interface class to a window.
    /// </summary>
    class DeviceDetector
    {
        // Класс используется для обнаружения отключения устройства без использования драйверов иных НИ.
        // Он определяет, отключился ли пристыкованный логгер только по наличию устройства, удовлетворяющего 
        // фильтру, установленному данным классом.

        //---------------------------------------------

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(IntPtr IntPtr, IntPtr NotificationFilter, int Flags);
        
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern uint UnregisterDeviceNotification(IntPtr hHandle);

        //---------------------------------------------


        //===== Для вызова устройства-получателя, соответствующего нужному ЛА
        public const int DBT_DEVTYP_DEVICEINTERFACE = 5;//0x00000005

        /// <summary>
        /// Filter passed to RegisterDeviceNotification. dbcc_size comes from Marshal.SizeOf, so the
        /// name char and the three chars after it only add to that size; the code never sets the
        /// name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public UInt32 dbcc_size;
            public UInt32 dbcc_devicetype;
            public UInt32 dbcc_reserved;
            public Guid dbcc_classguid;
            public char dbcc_name;
            public char res1;
            public char res2;
            public char res3;
        };

        /// <summary>
        /// With this flag, the first argument of RegisterDeviceNotification is taken as a window
        /// handle, and that window receives the device-change messages.
        /// </summary>
        public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
    };

#region класс для хранения наборов вспомогательных данных для работы с устройством
    /// <summary>
    /// State for the one open device, owned by HIDDevice: the handle, the overlapped structures
    /// whose events Init creates, the report lengths read by Open, and the receive buffer that
    /// ReadData fills one report at a time.
    /// </summary>
    class HIDDeviceData
    {
        public IntPtr hndHidDevice;			// Хэндл устройства
        public bool bDeviceOpen;			    // Флажок успешного открытия устройства (настроен ли драйвер)
        /// <summary>
        /// Both timeouts are passed as the milliseconds argument of WaitForSingleObject. ReadData
        /// waits uGetReportTimeout (100 after Init) per attempt, and WriteData waits
        /// uSetReportTimeout (1500) per report.
        /// </summary>
        public uint uGetReportTimeout;	        // Таймаут для InputReport в системных тиках
        public uint uSetReportTimeout;	        // Таймаут для OutputReport в системных тиках
        public FileApi.OVERLAPPED oRead = new FileApi.OVERLAPPED();
        public FileApi.OVERLAPPED oWrite = new FileApi.OVERLAPPED();
        /// <summary>
        /// Zero until Open reads the device's capabilities. WriteData and ReadData pass these as
        /// the byte count of every WriteFile and ReadFile, so each call asks for one whole report.
        /// </summary>
        public UInt16 wInReportBufferLength;// Вместимость входного отчета
        public UInt16 wOutReportBufferLength;//Вместимость выходного отчета

        /// <summary>
        /// 8192 bytes, far more than one report. ReadData reads each report into the start of it
        /// and copies the payload out from offset 3.
        /// </summary>
        public Byte[] inBuffer = new Byte[MAX_INBUFFER_SIZE];
        public UInt16 inBufferUsed;			// Количество байт, занимаемое данными во входном буфере
        public const int MAX_INBUFFER_SIZE = 8192;  
    
        // Внутренний буфер для входящей полезной нагрузки.
    };
#endregion

#region класс, работающий с конкретным устройством
    class HIDDevice
    {
        /// <summary>
        /// IDs a caller can pass to GetSerNums and Open. Formatted by GetHidDevicePath, they become
        /// "vid_2047&amp;pid_0301".
        /// </summary>
        public const UInt16 USB_VENDOR = 0x2047;
        public const UInt16 USB_PRODUCT = 0x0301;   
        /// <summary>
        /// Manufacturer and product strings a caller can pass to GetSerNums, which compares them
        /// exactly, case included, with the strings the device reports.
        /// </summary>
        public const string TV7_MANUFACTURER = "Texas Instruments";
        public const string TV7_PRODUCT = "MSP430-based HID Device";
        public const string RAP_KEY_MANUFACTURER = "RAP";
        public const string RAP_ACCESS_KEY_PRODUCT = "Access key";
        public const string RAP_SERVER_KEY_PRODUCT = "Server key";
        public const string RAP_TECH_ACCESS_KEY_PRODUCT = "Tech access key";
        public const string VALVOTIA_MANUFACTURER = "Valvotia";
        public const string TV7MTOP_PRODUCT = "TV7M Top tester";
        /// <summary>
        /// 63 serves twice: as the report ID in byte 0 of every report, and as HEADERLEN in
        /// WriteData and ReadData, where 63 - 2 = 61 is the largest payload per report.
        /// </summary>
        public const int CONST_REPORT_ID = 0x3f;


        /// <summary>
        /// Shared with callers through SerialNumListAr. GetSerNums clears and refills it on each
        /// call, and Open expects one of its records.
        /// </summary>
        private TrackSerialNumbersAr _serialNumListAr = new TrackSerialNumbersAr();
        public TrackSerialNumbersAr SerialNumListAr
        {
            get { return _serialNumListAr; }
        }
        /// <summary>
        /// Text of the last failure. GetStrLastError hands it out once and then empties it.
        /// </summary>
        private String _strLastError = "";
        /// <summary>
        /// Interface index where GetSerNums last found a match; the next scan starts there.
        /// </summary>
        private int _lastindex;
        HIDDeviceData _hidDevice = new HIDDeviceData();
        // Буферы для обмена по USB

        Byte[] reportw = new Byte[256];
        Byte[] reportr = new Byte[256];


        //---------------------------------------------

        public HIDDevice()
        {
        }

        //------------------------------------------------------------------

        internal String GetStrLastError()
        {
            // Reading the message consumes it: the field is emptied before returning. A second
            // call with no new failure in between yields the localized "OperationCompleted" text.
            String str;
            if (_strLastError != "")
            {
                str = _strLastError;
            }
            else
            {
                str = CommonNamespace.StringProvider.GetString("OperationCompleted");
            }
            _strLastError = "";
            return str;
        }
        //------------------------------------------------------------------
        // Получение списка с серийниками устройств с указанными характеристиками vid & pid
        internal int GetSerNums(UInt16 vid, UInt16 pid, String manufacturer, String product)
        {
            // Scans interface indices starting from _lastindex, for up to 129 steps as strCnt runs
            // from 0 to 128, and stops at the first full match. For example, with _lastindex 126
            // the order is 126, 127, 0, 1 and so on.
            int strCnt = 0;
            int tmpLastIndex = _lastindex;
            int err = 0;
            // Size of buffers
            int nBuffBytesLen = 256;
            String strSerNum = "";
            String strManufacturer = "";
            String strProduct = "";
            // One unmanaged 256-byte buffer is reused for all three strings of every candidate and
            // freed after the loop.
            IntPtr nStrBuff = Marshal.AllocHGlobal(nBuffBytesLen);
            // Cnt returns to 0 here, so results from an earlier call are dropped even if this scan
            // finds nothing.
            _serialNumListAr.Clear();
            
            for (strCnt = 0; strCnt <= TrackSerialNumbersAr.HID_DEV_INTERFACE_CNT; ++strCnt)
            {
                // Wraps the index: a scan that tries 127 moves on to 128, which becomes 0 here.
                if (tmpLastIndex >= TrackSerialNumbersAr.HID_DEV_INTERFACE_CNT)
                {
                    tmpLastIndex = 0;
                }

                // The path goes straight into the slot at Cnt. If this candidate does not match,
                // Cnt stays the same and the next candidate overwrites the slot.
                if (TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS == GetHidDevicePath(vid, pid, tmpLastIndex, ref _serialNumListAr.SerialNumList[_serialNumListAr.Cnt].devicePath))
                {
                    IntPtr deviceHandle = OpenDeviceByVidPid(_serialNumListAr.SerialNumList[_serialNumListAr.Cnt].devicePath, vid, pid, ref err);
                    // Continues both with a valid handle and when the open attempts ended in
                    // sharing violation (error 32).
                    if ((deviceHandle != ((IntPtr)(-1))) || (err == 32))
                    {
                        //  Get Serial Number
                        if (USBApi.HidD_GetSerialNumberString(deviceHandle, nStrBuff, nBuffBytesLen))
                        {
                            strSerNum = Marshal.PtrToStringAuto(nStrBuff);
                        }

                        //  Get Manufacturer
                        if (USBApi.HidD_GetManufacturerString(deviceHandle, nStrBuff, nBuffBytesLen))
                        {
                            strManufacturer = Marshal.PtrToStringAuto(nStrBuff);
                        }

                        //  Get Product
                        if (USBApi.HidD_GetProductString(deviceHandle, nStrBuff, nBuffBytesLen))
                        {
                            strProduct = Marshal.PtrToStringAuto(nStrBuff);
                        }

                        //  Close file
                        FileApi.CloseHandle(deviceHandle);

                        //  Just to be sure...
                        if ((strManufacturer == manufacturer) && (strProduct == product))
                        {
                            // Check to see if we found more drives than the array can hold
                            if (_serialNumListAr.Cnt >= TrackSerialNumbersAr.MAX_PHYS_DEVICES)
                            {
                                // Keeps the write inside the six-slot array.
                                break;
                            }

                            // Only a record written here is marked HID_DEVICE_SUCCESS, which is
                            // what Open later requires.
                            _serialNumListAr.SerialNumList[_serialNumListAr.Cnt].deviceStatus = TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;
                            _serialNumListAr.SerialNumList[_serialNumListAr.Cnt].serialNum = strSerNum;
                            _serialNumListAr.SerialNumList[_serialNumListAr.Cnt].manufacturer = strManufacturer;
                            _serialNumListAr.SerialNumList[_serialNumListAr.Cnt].product = strProduct;
                            ++_serialNumListAr.Cnt;

                            // Stores the matching index, so the next call starts its scan at this
                            // same device.
                            _lastindex = tmpLastIndex;
                            // Stops at the first match, so the returned count is 0 or 1.
                            break;

                        }
                    }
                }
                ++tmpLastIndex;
            }

            Marshal.FreeHGlobal(nStrBuff);
            // An empty result leaves a message for GetStrLastError; the count is returned either
            // way.
            if (_serialNumListAr.Cnt == 0)
            {
                _strLastError = "No usb device found";
            }
            return _serialNumListAr.Cnt;
        }
        //------------------------------------------------------------------

        internal unsafe TrackSerialNumbers.HidStatus GetHidDevicePath(UInt16 VID, UInt16 PID, int index, ref String devicePath)
        {

            // Stays HID_DEVICE_UNKNOWN_ERROR unless an interface exists at index and its path
            // carries the requested IDs. A missing interface, a failed detail call and an ID
            // mismatch therefore all look the same to the caller.
            TrackSerialNumbers.HidStatus res = TrackSerialNumbers.HidStatus.HID_DEVICE_UNKNOWN_ERROR;
            Guid hidGuid = new Guid();
            int hDevInfo = 0;
            Int32 requiredLen = 0;

            USBApi.HidD_GetHidGuid(ref hidGuid);


            // Only interfaces of devices present right now are listed.
            USBApi.ClassDevsFlags ClDFlags = USBApi.ClassDevsFlags.DIGCF_PRESENT | USBApi.ClassDevsFlags.DIGCF_DEVICEINTERFACE;
            hDevInfo = USBApi.SetupDiGetClassDevs(ref hidGuid, null, null, ClDFlags);


            if (hDevInfo != 0)
            {
                USBApi.SP_DEVICE_INTERFACE_DATA deviceInfoData = new USBApi.SP_DEVICE_INTERFACE_DATA();
                deviceInfoData.cbSize = Marshal.SizeOf(deviceInfoData);
                // Indexes at or above HID_DEV_INTERFACE_CNT are refused before enumeration, and
                // SetupDiEnumDeviceInterfaces returns zero once index passes the last HID
                // interface.
                if ((index < TrackSerialNumbersAr.HID_DEV_INTERFACE_CNT) && (USBApi.SetupDiEnumDeviceInterfaces(hDevInfo, 0, ref hidGuid, index, ref deviceInfoData) != 0))
                {
                    int InfoSuccess = 0;
                    USBApi.PSP_DEVICE_INTERFACE_DETAIL_DATA functionClassDeviceData = new USBApi.PSP_DEVICE_INTERFACE_DETAIL_DATA();
                    String StrParam;

                    // will get ERROR_INSUFFICIENT_BUFFER, normaly
                    USBApi.SetupDiGetDeviceInterfaceDetail(hDevInfo, ref deviceInfoData, null, 0, ref requiredLen, null);

                    // cbSize must be the size of the structure's fixed header as the native API
                    // sees it, not the managed struct size: 8 in a 64-bit process and 5 in a
                    // 32-bit one.
                    if (IntPtr.Size == 8) // for 64 bit operating systems
                        functionClassDeviceData.cbSize = 8;
                    else
                        functionClassDeviceData.cbSize = 5;


                    // get path name
                    InfoSuccess = USBApi.SetupDiGetDeviceInterfaceDetail(hDevInfo, ref deviceInfoData, ref functionClassDeviceData, requiredLen, ref requiredLen, null);
                    if (InfoSuccess != 0)
                    {
                        // Uppercase four-digit hex: VID 0x2047 and PID 0x0301 give
                        // "vid_2047&pid_0301". Contains compares case-sensitively.
                        StrParam = String.Format("vid_{0:X4}&pid_{1:X4}", VID, PID);
                        if (InfoSuccess != 0 && functionClassDeviceData.DevicePath.Contains(StrParam))
                        {
                            devicePath = functionClassDeviceData.DevicePath;
                            res = TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;
                        }
                    }
                    else
                    {

                        // The Win32 code, printed as eight hex digits, and its system message
                        // become the last-error text.
                        uint err = (uint)Marshal.GetLastWin32Error();

                        _strLastError = String.Format("SetupDiGetDeviceInterfaceDetail 0x{0}", err.ToString("X8")) + " "
                            + MessageFormatter.FormatStringMessage(err);

                    }
                }
            }
            return (res);
        }
        //------------------------------------------------------------------
        // Открытие выбранного драйвера
        internal IntPtr OpenDeviceByVidPid(String devicePath, UInt16 vid, UInt16 pid, ref int err)
        {
            // At most two CreateFile attempts: exclusive first, then shared. The second runs only
            // when the first fails with sharing violation (32).
            int openAttempt = 0;
            /* try to open a device several times because somewhere it can opened exclusively as R/W */
            IntPtr deviceHandle = ((IntPtr)(-1));
            for (openAttempt = 0; openAttempt < 2; ++openAttempt)
            {
                // Both calls ask for read and write access with creation disposition 3
                // (OPEN_EXISTING) and flag 0x40000000 (FILE_FLAG_OVERLAPPED). The overlapped flag
                // is what lets WriteData and ReadData wait on events.
                if (openAttempt == 0)
                {
                    // First attempt to open with exclusive lock
                    deviceHandle = FileApi.CreateFile(devicePath, (uint)FileApi.tagGenericAccessRights.GENERIC_READ | (uint)FileApi.tagGenericAccessRights.GENERIC_WRITE, 0, IntPtr.Zero, 3, 0x40000000, IntPtr.Zero);
                }
                else
                {
                    // Retry open with shared lock

                    deviceHandle = FileApi.CreateFile(devicePath, (uint)FileApi.tagGenericAccessRights.GENERIC_READ | (uint)FileApi.tagGenericAccessRights.GENERIC_WRITE, FileApi.FILE_SHARE_READ | FileApi.FILE_SHARE_WRITE, IntPtr.Zero, 3, 0x40000000, IntPtr.Zero);
                }
                // err keeps the last attempt's code, so after the loop it tells GetSerNums whether
                // the last failure was a sharing violation.
                err = Marshal.GetLastWin32Error();

                if (err != 32) // if not Sharing violation
                {
                    break;
                }
            }

            // A handle that opened is kept only if the device's attributes report the requested
            // VID and PID. Otherwise it is closed and -1 (INVALID_HANDLE_VALUE) is returned.
            if (deviceHandle != ((IntPtr)(-1)))
            {
                USBApi.PHIDD_ATTRIBUTES Attributes = new USBApi.PHIDD_ATTRIBUTES();     // Get me Attributes of HID device

                if (USBApi.HidD_GetAttributes(deviceHandle, ref Attributes))
                {
                    if ((Attributes.VendorID != vid) || (Attributes.ProductID != pid))
                    {
                        FileApi.CloseHandle(deviceHandle);
                        deviceHandle = ((IntPtr)(-1));
                    }
                }
                else
                {
                    err = Marshal.GetLastWin32Error();
                    // Formats the code right-aligned in eight places and turns the padding into
                    // zeros, so 31 gives "0000001F".
                    _strLastError = "HidD_GetAttributes 0x" + String.Format("{0,8:X}", err).Replace(" ", "0") + " " +
                        MessageFormatter.FormatStringMessage((uint)err);
                    FileApi.CloseHandle(deviceHandle);
                    deviceHandle = ((IntPtr)(-1));
                }
            }

            return (deviceHandle);
        }

        //------------------------------------------------------------------

        internal void Init()
        {
            // Resets the device state. Init must run before WriteData and ReadData, because the
            // events it creates are the ones their overlapped calls signal and wait on.
            _hidDevice.hndHidDevice = IntPtr.Zero;
            _hidDevice.bDeviceOpen = false;
            // Milliseconds per wait: 100 for each read attempt and 1500 for each report written.
            _hidDevice.uGetReportTimeout = 100;
            _hidDevice.uSetReportTimeout = 1500;

            // Event handle (set to "" - unless named handles are needed...)
            _hidDevice.oRead.EventHandle = FileApi.CreateEvent(IntPtr.Zero, false, false, null);
            // Both events are auto-reset (second argument false) and start unsignaled, so each
            // successful wait consumes the signal of one completed operation.
            _hidDevice.oWrite.EventHandle = FileApi.CreateEvent(IntPtr.Zero, false, false, null);

            _hidDevice.wInReportBufferLength = 0;       // Must be set in Open(...)
            _hidDevice.wOutReportBufferLength = 0;      // Must be set in Open(...)

            _hidDevice.inBufferUsed = 0;
        }

        //------------------------------------------------------------------

        internal void UnInit()
        {
            // Closes the events from Init; the device handle itself is released by Close, not
            // here.
            FileApi.ResetEvent(_hidDevice.oRead.EventHandle);
            FileApi.CloseHandle(_hidDevice.oRead.EventHandle);
            FileApi.ResetEvent(_hidDevice.oWrite.EventHandle);
            FileApi.CloseHandle(_hidDevice.oWrite.EventHandle);
        }

        //------------------------------------------------------------------
        // Открытие выбранного устройства
        internal TrackSerialNumbers.HidStatus Open(UInt16 vid, UInt16 pid, TrackSerialNumbers pTrackSerialNumbers)     
        {
            // Expects a record filled by GetSerNums. The stored path is reopened, and the device
            // must still report the same serial number, which catches a different device now
            // sitting at that path.
            IntPtr nOpenDevHandle = IntPtr.Zero;
            String HID_Serial_Number;
            int err = 0;
            int nBuffSize = 256;
            IntPtr nStrBuff = Marshal.AllocHGlobal(nBuffSize);
            IntPtr hPreparsedData;
            hPreparsedData = new IntPtr();
            USBApi.POSVERSIONINFOW OsVer = new USBApi.POSVERSIONINFOW();

            // Any device opened before is closed first, so this object holds at most one handle.
            Close();

            // Records that GetSerNums did not mark successful are refused before any system call.
            if (pTrackSerialNumbers.deviceStatus != TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS)
            {
                Marshal.FreeHGlobal(nStrBuff);
                _strLastError = "pTrackSerialNumbers.deviceStatus != TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS!";
                return TrackSerialNumbers.HidStatus.HID_DEVICE_NOT_OPENED;
            }

            //  Open device:
            nOpenDevHandle = OpenDeviceByVidPid(pTrackSerialNumbers.devicePath, vid, pid, ref err);

            // A failed open or VID/PID mismatch, a serial mismatch and missing preparsed data all
            // return HID_DEVICE_ALREADY_OPENED; only _strLastError tells them apart.
            if (nOpenDevHandle == ((IntPtr)(-1)))
            {
                Marshal.FreeHGlobal(nStrBuff);
                _strLastError = "hHidDeviceHandle == INVALID_HANDLE_VALUE";
                return TrackSerialNumbers.HidStatus.HID_DEVICE_ALREADY_OPENED;
            }

            //  Get Serial Number
            if (USBApi.HidD_GetSerialNumberString(nOpenDevHandle, nStrBuff, nBuffSize))
            {
                HID_Serial_Number = Marshal.PtrToStringAuto(nStrBuff);
            }
            else
            {
                HID_Serial_Number = "";
            }
            Marshal.FreeHGlobal(nStrBuff);
            // A serial number that could not be read counts as "" and so matches only a record
            // with an empty serial.
            if (pTrackSerialNumbers.serialNum != HID_Serial_Number)
            {
                FileApi.CloseHandle(nOpenDevHandle);
                _strLastError = "pTrackSerialNumbers.serialNum != HID_Serial_Number";
                return TrackSerialNumbers.HidStatus.HID_DEVICE_ALREADY_OPENED;
            }

            // From here the device counts as open, even if the capability query below fails; Close
            // then releases the handle.
            _hidDevice.bDeviceOpen = true;
            _hidDevice.hndHidDevice = nOpenDevHandle;

            if (USBApi.HidD_GetPreparsedData(nOpenDevHandle, ref hPreparsedData) == true)
            {
                // Get Windows to give us the Datasheet of the device
                USBApi.HIDP_CAPS hCaps = new USBApi.HIDP_CAPS();

                // Report lengths come from the device's capabilities and include the report ID
                // byte. A zero length keeps the previous value.
                if (USBApi.HidP_GetCaps(hPreparsedData, ref hCaps) != 0)
                {
                    if (hCaps.InputReportByteLength > 0)
                    {
                        _hidDevice.wInReportBufferLength = (UInt16)hCaps.InputReportByteLength;
                    }

                    // And the output info too..
                    if (hCaps.OutputReportByteLength > 0)
                    {
                        _hidDevice.wOutReportBufferLength = (UInt16)hCaps.OutputReportByteLength;
                    }
                }

                // Increase buffers
                OsVer.dwOSVersionInfoSize = (uint)Marshal.SizeOf(OsVer);
                USBApi.GetVersionEx(ref OsVer);

                // Sets the driver's input buffer count by OS version. Platform 2 (NT family) with
                // major version 5 or higher gets 512 when the minor version is 1 or more, and 200
                // when it is 0. For example, 6.1 gives 512 and 6.0 gives 200.
                if ((OsVer.dwPlatformId == 2) && (OsVer.dwMajorVersion >= 5))
                {
                    if (OsVer.dwMinorVersion >= 1)
                    {
                        USBApi.HidD_SetNumInputBuffers(_hidDevice.hndHidDevice, 512);

                    }
                    else if (OsVer.dwMinorVersion == 0)
                    {
                        USBApi.HidD_SetNumInputBuffers(_hidDevice.hndHidDevice, 200);
                    }
                }

                // clean up the preparsed data
                USBApi.HidD_FreePreparsedData(hPreparsedData);

                return TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;
            }
            else
            {
                // On this path the handle and bDeviceOpen stay set, so the caller still needs
                // Close.
                _strLastError = "return HID_DEVICE_ALREADY_OPENED";
                return TrackSerialNumbers.HidStatus.HID_DEVICE_ALREADY_OPENED;
            }
        }

        //------------------------------------------------------------------
        // Закрытие устройства
        internal TrackSerialNumbers.HidStatus Close()
        {
            // Returns HID_DEVICE_NOT_OPENED when nothing is open, and HID_DEVICE_HANDLE_ERROR when
            // the flag is set but the handle is 0 or -1; in that case the flag stays set.
            TrackSerialNumbers.HidStatus response = TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;

            if (_hidDevice.bDeviceOpen)
            {

                if (_hidDevice.hndHidDevice != IntPtr.Zero && _hidDevice.hndHidDevice != ((IntPtr)(-1)))
                {

                    // Close device
                    FileApi.CloseHandle(_hidDevice.hndHidDevice);
                    // The handle becomes -1 and the flag false, so later calls see a closed
                    // device.
                    _hidDevice.hndHidDevice = ((IntPtr)(-1));
                    _hidDevice.bDeviceOpen = false;
                }
                else
                {
                    response = TrackSerialNumbers.HidStatus.HID_DEVICE_HANDLE_ERROR;
                }

            }
            else
            {
                response = TrackSerialNumbers.HidStatus.HID_DEVICE_NOT_OPENED;
            }

            return response;
        }

        //------------------------------------------------------------------
        // Запись в устройство сообщения

        internal TrackSerialNumbers.HidStatus WriteData(Byte[] buffer,
            int bufferSize,
                    ref bool stop)
        {
            // Sends the first bufferSize bytes of buffer as a chain of reports. Each report holds
            // 63 in byte 0, the payload length + 1 in byte 1, the payload length in byte 2, and
            // the payload from byte 3, with zeros after it. Full reports carry 61 bytes, and the
            // first chunk under 61 bytes is the last one. For example, 130 bytes go out as 61, 61
            // and 8; 122 bytes as 61, 61 and an empty report; 0 bytes as one empty report.
            int i;
            TrackSerialNumbers.HidStatus response = TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;
            Byte cnt = 0;

            int pktlen = bufferSize;
            int pktlenext = 0;
            int HEADERLEN = CONST_REPORT_ID; // 63

            int err = 0;
            uint uiWaitEvent;
            int sizeOverlapped = Marshal.SizeOf(_hidDevice.oWrite);
            // The OVERLAPPED struct is copied into unmanaged memory so it stays at one address
            // while the write is pending. The copy carries oWrite's event handle, which is why
            // waiting on oWrite.EventHandle sees the completion.
            IntPtr hndOverlapped = Marshal.AllocHGlobal(sizeOverlapped);
            Marshal.StructureToPtr(_hidDevice.oWrite, hndOverlapped, false);

            // cnt becomes 1 when the final, shorter chunk is prepared, which ends the loop after
            // that report is sent; a non-success response also ends it.
            while (pktlen >= 0 && cnt == 0 && response == TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS)
            {
                // stop is checked once per report, so a request to stop takes effect between
                // reports and cancels outstanding I/O.
                if (stop)
                {
                    FileApi.CancelIo(_hidDevice.hndHidDevice);
                    response = TrackSerialNumbers.HidStatus.HID_DEVICE_USER_INTERRUPT;
                    break;
                }

                // get the number of bytes in the next chunk
                if (pktlen >= HEADERLEN - 2)
                {
                    // Следующий цикл
                    pktlenext = HEADERLEN - 2;
                }
                else
                {
                    // Последний цикл
                    pktlenext = pktlen;
                    // Последний цикл
                    ++cnt;
                }

                // store info for the report

                // NOTE REPORT ID!!!
                for (i = 0; i < reportw.Length; ++i) reportw[i] = 0;
                reportw[0] = (Byte)HEADERLEN;
                // Byte 1 is always one more than byte 2, and both count only payload bytes;
                // ReadData uses only byte 2 when receiving.
                reportw[1] = (Byte)(pktlenext + 1);
                reportw[2] = (Byte)pktlenext;
                // copy the actual bytes
                Array.Copy(buffer, bufferSize - pktlen, reportw, 3, pktlenext);
                // pktlen counts bytes not yet sent, so bufferSize - pktlen is the offset of the
                // next chunk.
                pktlen -= pktlenext;

                if (_hidDevice.bDeviceOpen)
                {
                    // write out the report
                    int nOverlappedBytesWr = 0;
                    // Always writes wOutReportBufferLength bytes from reportw, whatever the
                    // payload length; the zeroed tail pads short chunks.
                    if (FileApi.WriteFile(_hidDevice.hndHidDevice, reportw, _hidDevice.wOutReportBufferLength, ref nOverlappedBytesWr, hndOverlapped) == false)  // async IO
                    {
                        err = Marshal.GetLastWin32Error();
                        // 997 is ERROR_IO_PENDING: the write is queued and will signal oWrite's
                        // event when it completes.
                        if (err == 997) // IO Pending
                        {
                            // wait for connection or cancel
                            uiWaitEvent = FileApi.WaitForSingleObject(_hidDevice.oWrite.EventHandle, _hidDevice.uSetReportTimeout);
                            switch (uiWaitEvent)
                            {
                                case 0x00000000:	//WAIT_OBJECT_0
                                    // write completed!
                                    FileApi.GetOverlappedResult(_hidDevice.hndHidDevice, hndOverlapped, ref nOverlappedBytesWr, false);
                                    break;

                                case 0x00000102:	//WAIT_TIMEOUT
                                    // cancel the operation
                                    FileApi.CancelIo(_hidDevice.hndHidDevice);
                                    response = TrackSerialNumbers.HidStatus.HID_DEVICE_TRANSFER_TIMEOUT;
                                    break;

                                default:
                                    FileApi.CancelIo(_hidDevice.hndHidDevice);
                                    response = TrackSerialNumbers.HidStatus.HID_DEVICE_TRANSFER_FAILED;
                                    break;
                            }
                        }
                        else
                        {
                            // Any error other than pending is recorded with its code and system
                            // message and ends the transfer.
                            _strLastError = String.Format("WriteFile return false. GetLastError=={0}, message=={1}",
                                err.ToString("X8"), MessageFormatter.FormatStringMessage((uint)err));

                            FileApi.CancelIo(_hidDevice.hndHidDevice);
                            response = TrackSerialNumbers.HidStatus.HID_DEVICE_TRANSFER_FAILED;

                            break;  // break the loop because USB error
                        }
                    }
                    else
                    {
                        response = TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;
                    }
                    // 10 ms pause between full reports; none after the last one.
                    if (response == TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS && cnt == 0)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
                else
                {
                    // Writing to a closed device makes the loop exit on its next check with
                    // HID_DEVICE_NOT_OPENED.
                    response = TrackSerialNumbers.HidStatus.HID_DEVICE_NOT_OPENED;
                }
            } // While To the next write data run

            Marshal.FreeHGlobal(hndOverlapped);

            return response;
        }

        //------------------------------------------------------------------
        // Чтение сообщения из устройства  

        internal TrackSerialNumbers.HidStatus ReadData(Byte[] buffer, int bufferSize, ref int nBytesRead, uint msTout, ref bool stop)
        {
            // Collects one message into buffer from reports with ID 63. Each report adds
            // inBuffer[2] payload bytes copied from offset 3, and a report with fewer than 61
            // payload bytes ends the message. nBytesRead holds the running total, msTout bounds
            // the whole call, and each single wait lasts uGetReportTimeout.
            TrackSerialNumbers.HidStatus response = TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;
            int err = 0;
            int read = 0;
            byte HEADERLEN = CONST_REPORT_ID; // 63
            // Start time for the msTout deadline, which is checked after each wait.
            DateTime dtm = DateTime.Now;

            nBytesRead = 0;
            uint uiWaitEvent;
            int sizeOverlapped = Marshal.SizeOf(_hidDevice.oRead);
            IntPtr hndOverlapped = Marshal.AllocHGlobal(sizeOverlapped);
            Marshal.StructureToPtr(_hidDevice.oRead, hndOverlapped, false);

            // The loop ends only through a break or a non-success response: on the short final
            // report, stop, a closed device, the deadline, an error or an overflow.
            while (response == TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS)
            {
                read = 0;

                if (stop)
                {
                    FileApi.CancelIo(_hidDevice.hndHidDevice);
                    response = TrackSerialNumbers.HidStatus.HID_DEVICE_USER_INTERRUPT;
                    break;
                }

                if (!_hidDevice.bDeviceOpen)
                {
                    response = TrackSerialNumbers.HidStatus.HID_DEVICE_NOT_OPENED;
                    break;
                }
                
                // Async IO!
                if (FileApi.ReadFile(_hidDevice.hndHidDevice, _hidDevice.inBuffer, _hidDevice.wInReportBufferLength, ref read, hndOverlapped) == false)
                {
                    // ReadFile asks for one whole input report of wInReportBufferLength bytes into
                    // inBuffer. When it finishes at once, read already holds the byte count and
                    // the wait below is skipped.
                    err = Marshal.GetLastWin32Error();
                    if (err == 997) // IO Pending
                    {

                        // wait for connection or cancel
                        uiWaitEvent = FileApi.WaitForSingleObject(_hidDevice.oRead.EventHandle, _hidDevice.uGetReportTimeout);
                        
                        // Проверка таймаута
                        if ((DateTime.Now - dtm).TotalMilliseconds > msTout)
                        {
                            // The deadline is checked before the wait result. Once msTout
                            // milliseconds have passed since the call began, the method returns
                            // HID_DEVICE_TRANSFER_TIMEOUT even if this wait just completed.
                            FileApi.CancelIo(_hidDevice.hndHidDevice);
                            response = TrackSerialNumbers.HidStatus.HID_DEVICE_TRANSFER_TIMEOUT;
                            break;
                        }

                        switch (uiWaitEvent)
                        {
                            case 0x00000000:	//WAIT_OBJECT_0
                                // read completed!
                                FileApi.GetOverlappedResult(_hidDevice.hndHidDevice, hndOverlapped, ref read, false);
                                break;

                            case 0x00000102:	//WAIT_TIMEOUT
                                // cancel the operation

                                 FileApi.CancelIo(_hidDevice.hndHidDevice);
                                 // A wait with no report only cancels this read. read = 0 skips
                                 // the copy step, and the loop issues a new read.
                                 read = 0;

                                break;

                            default:
                                FileApi.CancelIo(_hidDevice.hndHidDevice);
                                response = TrackSerialNumbers.HidStatus.HID_DEVICE_TRANSFER_FAILED;
                                break;
                        } //switch
                    }
                    else
                    {
                        // Any ReadFile error other than 997 (ERROR_IO_PENDING) ends the read at
                        // once.
                        response = TrackSerialNumbers.HidStatus.HID_DEVICE_TRANSFER_FAILED;
                        break;
                    }
                }

                // Fewer than 2 bytes counts as no report.
                if (response == TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS && read >= 2)
                {
                    // Overflow is checked before copying. For example, with bufferSize 100 and 61
                    // bytes already read, another full report gives 122 > 100, so the call stops
                    // with HID_DEVICE_BUFFER_OVERFLOW and nBytesRead stays at 61.
                    if (nBytesRead + _hidDevice.inBuffer[2] > bufferSize)
                    {
                        response = TrackSerialNumbers.HidStatus.HID_DEVICE_BUFFER_OVERFLOW;
                        break;
                    }
                    else
                    {
                        // Reports with another ID are skipped without ending the loop.
                        if (_hidDevice.inBuffer[0] == CONST_REPORT_ID)
                        {
                            Array.Copy(_hidDevice.inBuffer, 3, buffer, nBytesRead, _hidDevice.inBuffer[2]);
                            nBytesRead += _hidDevice.inBuffer[2];
                            // A payload under 61 bytes, including an empty one, marks the last
                            // report, matching how WriteData ends its chains.
                            if (_hidDevice.inBuffer[2] < HEADERLEN - 2)
                            {
                                response = TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;
                                break;
                            }
                        }
                    }
                }
            } // both while

            Marshal.FreeHGlobal(hndOverlapped);
            return response;
        }

        //------------------------------------------------------------------
        // Определение, открыто ли устройство

        internal bool IsOpened()
        {
            return _hidDevice.bDeviceOpen;
        }
        

        /// <summary>
        /// Asks Windows to send device-change messages for any HID-class interface to handlerWnd.
        /// The handle returned through diNotifyHandle is what UnRegisterForDeviceNotification later
        /// takes.
        /// </summary>
        internal TrackSerialNumbers.HidStatus RegisterForDeviceNotification(IntPtr handlerWnd, ref IntPtr diNotifyHandle)
        {
            DeviceDetector.DEV_BROADCAST_DEVICEINTERFACE diSearchData = new DeviceDetector.DEV_BROADCAST_DEVICEINTERFACE();
            diSearchData.dbcc_size =(uint) Marshal.SizeOf(diSearchData);
            diSearchData.dbcc_devicetype = (uint)DeviceDetector.DBT_DEVTYP_DEVICEINTERFACE;
            USBApi.HidD_GetHidGuid(ref diSearchData.dbcc_classguid);

            // Allocate a block of memory the same size as the filter structure
            IntPtr diSearchDataPtr = Marshal.AllocHGlobal((int)diSearchData.dbcc_size);
            // Make copy of zero-inited struct to the allocated memory
            Marshal.StructureToPtr(diSearchData, diSearchDataPtr, true);

            diNotifyHandle = DeviceDetector.RegisterDeviceNotification(handlerWnd, diSearchDataPtr, DeviceDetector.DEVICE_NOTIFY_WINDOW_HANDLE);
            Marshal.FreeHGlobal(diSearchDataPtr);
            // A zero handle means the registration failed.
            if (diNotifyHandle == IntPtr.Zero)
            {
                return TrackSerialNumbers.HidStatus.HID_DEVICE_HANDLE_ERROR;
            }
            else
            {
                return TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;
            }
        }

        internal TrackSerialNumbers.HidStatus UnRegisterForDeviceNotification(IntPtr diNotifyHandle)
        {
            // UnregisterDeviceNotification returns nonzero on success, which maps here to
            // HID_DEVICE_SUCCESS.
            if (DeviceDetector.UnregisterDeviceNotification(diNotifyHandle) != 0)
            {
                return TrackSerialNumbers.HidStatus.HID_DEVICE_SUCCESS;
            }
            else
            {
                return TrackSerialNumbers.HidStatus.HID_DEVICE_HANDLE_ERROR;
            }
        }

#endregion

    }
#endregion
}
