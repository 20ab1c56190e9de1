/*
 * Holds the RS485 link settings (port name, network address, baud rate, parity, stop bits) and
 * SWVer. CommonNamespace.Serializer reads them from a file and writes them back, and CopyFrom
 * overwrites each field in place.
 */
using System;
using System.Windows;

using System.Xml.Serialization;

namespace GalvoVio
{
    public class WindowCategoriesSetupRS485_Settings
    {
        public string CommPortName;
        public UInt16 NetAddr;
        public UInt16 BaudRate;
        public UInt16 Parity;
        public UInt16 StopBits;

        public UInt16 SWVer;

        /// <summary>
        /// These defaults apply only when an instance is built directly rather than loaded.
        /// </summary>
        public WindowCategoriesSetupRS485_Settings()
        {
            CommPortName = "COM1";
            NetAddr = 1;
            BaudRate = 3;
            Parity = 0;
            StopBits = 0;
            SWVer = 0;
        }

        public static WindowCategoriesSetupRS485_Settings Load(string filename)
        {
            // The cast gives null if the serializer returns null, and throws InvalidCastException
            // if it returns another type.
            return (WindowCategoriesSetupRS485_Settings)CommonNamespace.Serializer.Load(typeof(WindowCategoriesSetupRS485_Settings), filename);
        }

        public bool Save(string filename)
        {
            return CommonNamespace.Serializer.Save(this, filename);
        }

        public void CopyFrom(WindowCategoriesSetupRS485_Settings src)
        {
            CommPortName = src.CommPortName;
            NetAddr = src.NetAddr;
            BaudRate = src.BaudRate;
            Parity = src.Parity;
            StopBits = src.StopBits;
            SWVer = src.SWVer;
        }
    }
}
