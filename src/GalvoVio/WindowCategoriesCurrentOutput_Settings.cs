using CommonNamespace;

namespace GalvoVio
{
    /// <summary>
    /// Settings of the current output window (Settings\Exe\currentout.txt): the HART modem port and
    /// slave address, and the flow range last entered for 4 mA and 20 mA.
    /// </summary>
    public class WindowCategoriesCurrentOutput_Settings
    {
        //COM-порт
        public string CommPortName;
        //Адрес HART
        public int HartAddr;
        //HART-модем ОВЕН
        public bool HartModemOwen;
        //Расход при 4 мА
        public float Qmin;
        //Расход при 20 мА
        public float Qmax;

        public WindowCategoriesCurrentOutput_Settings()
        {
            CommPortName = "COM1";
            HartAddr = 0;
            HartModemOwen = false;
            Qmin = 0;
            Qmax = 0;
        }

        /// <summary>
        /// Returns null if the file is missing or unreadable.
        /// </summary>
        public static WindowCategoriesCurrentOutput_Settings Load(string filename)
        {
            return Serializer.Load(typeof(WindowCategoriesCurrentOutput_Settings), filename)
                           as WindowCategoriesCurrentOutput_Settings;
        }

        public bool Save(string filename)
        {
            return Serializer.Save(this, filename);
        }
    }
}
