/*
 * Saves any object as a UTF-8 XML file with XmlSerializer and loads it back. Failures in the
 * serialization step are reported as a false result or a null object rather than as exceptions.
 * Save serializes the object's runtime type, so Load must be given that same type to read the file
 * back.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace CommonNamespace
{
    class Serializer
    {
        /// <summary>
        /// Сериализация объекта в файл
        /// </summary>
        /// <param name="obj">сериализуемый объект</param>
        /// <param name="filename">имя файла для сохранения</param>
        /// <returns>результат операции сериализации</returns>
        public static bool Save(object obj, string filename)
        {
            bool result = false;

            string dir = Path.GetDirectoryName(filename);

            try
            {
                // GetDirectoryName gives an empty string for a bare file name, which means the
                // current directory, so nothing needs creating.
                if (dir != string.Empty && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            catch (System.Exception)
            {
                return false;
            }

            // Opening the file is outside the try blocks, so an error there reaches the caller.
            // The file is truncated on open, so when serialization later fails and false is
            // returned, its old contents are already gone.
            using (StreamWriter sw = new StreamWriter(filename, false, Encoding.UTF8))
            {
                try
                {
                    XmlSerializer xs = new XmlSerializer(obj.GetType());
                    xs.Serialize(sw, obj);
                    result = true;
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    sw.Close();
                }
            }

            return result;
        }

        public static object Load(Type type, string filename)
        {
            object result = null;

            // A missing file gives null, as a deserialization error does, so callers must check
            // the result before casting it to the expected type.
            if (File.Exists(filename))
            {
                using (StreamReader sr = new StreamReader(filename, Encoding.UTF8))
                {
                    try
                    {
                        XmlSerializer xs = new XmlSerializer(type);
                        result = xs.Deserialize(sr);
                    }
                    catch (System.Exception)
                    {
                    }
                    finally
                    {
                        sr.Close();
                    }
                }
            }

            return result;
        }
    }
}
