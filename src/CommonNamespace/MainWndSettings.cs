/*
 * Holds a main window's culture, size, position and state, with constructor defaults, and loads or
 * saves them to a file through Serializer.
 */
using System.Windows;

namespace CommonNamespace {

    public class MainWndSettings {
        public string Culture;
        public double Width, Height;
        public double X, Y;
        public WindowState WindowState;

        public MainWndSettings() {
            Culture = "";
            Width = 400;
            Height = 300;
            X = 0; Y = 0;
            WindowState = WindowState.Normal;
        }

        /// <summary>
        /// A null from Serializer passes the cast as null; an object of another type throws
        /// InvalidCastException.
        /// </summary>
        public static MainWndSettings Load(string filename) {
            return (MainWndSettings)Serializer.Load(typeof(MainWndSettings), filename);
        }
        public bool Save(string filename) {
            return Serializer.Save(this, filename);
        }
    }

}
