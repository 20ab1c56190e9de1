/*
 * Holds one UInt16 Mode setting. CommonNamespace.Serializer reads it from a file and writes it
 * back, and CopyFrom overwrites an existing instance in place.
 */
using System;
using System.Windows;

using System.Xml.Serialization;

namespace GalvoVio
{
    public class WindowCategoriesSetupRS485ErrCurrent_Settings
    {
        public UInt16 Mode;

        public WindowCategoriesSetupRS485ErrCurrent_Settings()
        {
            Mode = 0;
        }

        public static WindowCategoriesSetupRS485ErrCurrent_Settings Load(string filename)
        {
            return (WindowCategoriesSetupRS485ErrCurrent_Settings)CommonNamespace.Serializer.Load(typeof(WindowCategoriesSetupRS485ErrCurrent_Settings), filename);
        }

        public bool Save(string filename)
        {
            return CommonNamespace.Serializer.Save(this, filename);
        }

        /// <summary>
        /// A null src throws NullReferenceException. Copying into this object keeps every existing
        /// reference to it pointing at the new value.
        /// </summary>
        public void CopyFrom(WindowCategoriesSetupRS485ErrCurrent_Settings src)
        {
            Mode = src.Mode;
        }
    }
}
