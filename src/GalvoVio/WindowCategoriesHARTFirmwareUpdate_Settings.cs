/*
 * Holds port, address, file path, interface and serial line settings, with defaults set in the
 * constructor, and reads and writes them through Serializer in Load and Save.
 */
using CommonNamespace;
using System.IO.Ports;

namespace GalvoVio
{
    public class WindowCategoriesHARTFirmwareUpdate_Settings
    {

        public WindowCategoriesHARTFirmwareUpdate_Settings()
        {
            CommPortName = "COM1";
            HartAddr = 0;
            FilePath = "";
            Interface = tInterface.hart_interface;
            NetAddr = 1;
            BaudRate = 9600;
            Parity = Parity.None;
            StopBits = StopBits.One;
        }

        public static WindowCategoriesHARTFirmwareUpdate_Settings Load(string filename)
        {
            // The object from Serializer.Load is cast to this type, so a non-null object of
            // another type throws InvalidCastException here.
            return (WindowCategoriesHARTFirmwareUpdate_Settings)Serializer.Load(typeof(WindowCategoriesHARTFirmwareUpdate_Settings), filename);
        }

        public bool Save(string filename)
        {
            // Passes Serializer.Save's bool result straight back to the caller.
            return Serializer.Save(this, filename);
        }

        public string CommPortName;
        public int HartAddr;
        public string FilePath;
        public tInterface Interface;
        /// <summary>
        /// NetAddr is a byte, so it only holds 0 to 255, unlike the int HartAddr.
        /// </summary>
        public byte NetAddr;
        public enum tInterface
        {
            hart_interface,
            hart_interface_owen,
            serial_interface,
            /// <summary>
            /// Enum values run from 0 upward, so size_interface is 3, one past serial_interface.
            /// </summary>
            size_interface
        }
        public int BaudRate;
        public Parity Parity;
        public StopBits StopBits;
    }
}
