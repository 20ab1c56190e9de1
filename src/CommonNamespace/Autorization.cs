/*
 * Sends a byte buffer to a USB HID key and reads the key's reply back into the same buffer. The
 * key is picked by a manufacturer and product string pair chosen from the key type.
 * CryptAutorizationData maps the tType to those strings and holds a lock for the whole exchange.
 * CryptAutorizationDataUsb then runs the device sequence on the shared HIDDevice: Init, serial
 * lookup, Open, WriteData, ReadData, Close, UnInit.
 */
using System;
using System.Text;
using USBHid;
using static USBHid.TrackSerialNumbers;

namespace CommonNamespace
{   
    class Autorization
    {
        /// <summary>
        /// Size_AutorizationUsb has no case of its own in CryptAutorizationData, so it is searched
        /// for as an access key.
        /// </summary>
        public enum tType
        {
            Access_AutorizationUsb = 0,
            Server_AutorizationUsb = 1,
            TechAccess_AutorizationUsb = 2,
            Size_AutorizationUsb           
        }

        /// <summary>
        /// One HIDDevice instance is reused by every call; sync keeps two callers from driving it
        /// at the same time.
        /// </summary>
        private HIDDevice hid;
        private object sync;

        public Autorization()
        {
            hid =new HIDDevice();
            sync = new object();
        }

        //Криптование массива данных
        internal bool CryptAutorizationData(byte[] buf, byte keylength, tType type, ref string strerror)
        {
            bool b = false;

            string manufacturer = "";
            string product = "";
            lock (sync)
            {
                switch (type)
                {
                    case tType.Access_AutorizationUsb:
                        manufacturer = "RAP";
                        product = "Access key";
                        break;
                    case tType.Server_AutorizationUsb:
                        manufacturer = "RAP";
                        product = "Server key";
                        break;
                    case tType.TechAccess_AutorizationUsb:
                        manufacturer = "RAP";
                        product = "Tech access key";
                        break;
                    // Also reached by Size_AutorizationUsb and by any integer cast to tType.
                    default:
                        manufacturer = "RAP";
                        product = "Access key";
                        break;                        
                }
                try
                {
                    if (CryptAutorizationDataUsb(buf, keylength, manufacturer, product, ref strerror))
                        b = true;
                }
                catch (Exception e)
                {
                    strerror = e.Message;
                }
            }
            return b;
        }

        //Криптование массива данных USB
        private bool CryptAutorizationDataUsb(byte[] buf, int keylength, string manufacturer, string product, ref string strerror)
        {
            int nCountByte = 0;
            bool bRepeat = false;
            // Starts as an error status so that an early return or a caught exception makes the
            // method return false.
            HidStatus result1 = HidStatus.HID_DEVICE_UNKNOWN_ERROR;

            try
            {
                hid.Init();
                // The lookup uses the fixed ids 0x2047 and 0x301 plus the strings; a count of zero
                // or less means no matching key is attached.
                if (hid.GetSerNums(0x2047, 0x301, manufacturer, product) <= 0)
                {
                    // A caller that passes null for strerror gets no message, only the return
                    // value.
                    if (strerror != null)
                        strerror = StringProvider.GetString("UsbAccessKey_NotFound");
                    return false;
                }

                // When several matching keys are attached, only the first serial number in the
                // list is opened.
                if (hid.Open(0x2047, 0x301, hid.SerialNumListAr.SerialNumList[0]) != HidStatus.HID_DEVICE_SUCCESS)
                {
                    if (strerror != null)
                        strerror = StringProvider.GetString("UsbAccessKey_FailToOpenUSBConnection");
                    return false;
                }
                
                // Sends the first keylength bytes of buf; the reply is read into the same buf
                // below.
                if (hid.WriteData(buf, keylength, ref bRepeat) != HidStatus.HID_DEVICE_SUCCESS)
                {
                    if (strerror != null)
                        strerror = StringProvider.GetString("UsbAccessKey_FailToWrite");
                    return false;
                }
                
                // The read is given a timeout argument of 1000; each status gets its own localized
                // message.
                switch (result1 = hid.ReadData(buf, keylength, ref nCountByte, 1000u, ref bRepeat))
                {
                    case HidStatus.HID_DEVICE_SUCCESS:
                        if (strerror != null)
                            strerror = StringProvider.GetString("UsbAccessKey_FoundSuccessfully");
                        break;
                    case HidStatus.HID_DEVICE_USER_INTERRUPT:
                        if (strerror != null)
                            strerror = StringProvider.GetString("UsbAccessKey_ReadInterrupted");
                        break;
                    case HidStatus.HID_DEVICE_TRANSFER_TIMEOUT:
                        if (strerror != null)
                            strerror = StringProvider.GetString("UsbAccessKey_ReadTimeout");
                        break;
                    default:
                        if (strerror != null)
                            strerror = StringProvider.GetString("UsbAccessKey_ReadError");
                        break;
                }
                
                // Runs after any read outcome, success or not.
                hid.Close();
                hid.UnInit();
            }
            catch (Exception e)
            {
                if (strerror != null)
                    strerror = e.Message;
            }

            // Only a successful read counts; a failed write or open has already returned false.
            return result1 == HidStatus.HID_DEVICE_SUCCESS ? true : false;
        }

    }
}
