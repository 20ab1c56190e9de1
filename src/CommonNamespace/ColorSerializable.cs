/*
 * Wraps a System.Drawing.Color so XmlSerializer can store it. The value is written as the decimal
 * text of its 32-bit ARGB number. It is read back through GetColor, which turns the number into a
 * named color when one of Color's static named properties has the same ARGB. Restoring the name
 * matters because Color equality also compares name state, so a plain Color.FromArgb result would
 * not equal the named color that was saved, and Equals here relies on that equality.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Reflection;

namespace CommonNamespace
{
    //////////////////////////////////////////////////////////////////
    /// <summary>
    ///  2019.04.23
    /// Что-то не возможно у цвета сделать атрибут [XmlIgnore]
    /// 'Color' cannot be serialized because it does not have a default public constructor.
    /// </summary>
    //////////////////////////////////////////////////////////////////
    public class ColorSerializable : IXmlSerializable
    {
        private Color color;

        public Color Color 
        {
            get
            {
                return color;
            }
            
            set
            {
                color = value;
            }
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; it starts at black, which is also
        /// what ReadXml falls back to.
        /// </summary>
        public ColorSerializable() : this(Color.Black) {}

        public ColorSerializable(Color color)
        {
            this.color = color;
        }

        XmlSchema IXmlSerializable.GetSchema() { return null; }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // Example: Color.Red has ARGB 0xFFFF0000, so the element text is -65536, and reading
            // it back through GetColor yields the named Color.Red again.
            writer.WriteString(color.ToArgb().ToString());
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            reader.ReadStartElement();
            try
            {
                // Any parse failure, such as empty, non-numeric or out-of-range text, is caught
                // and gives black, and the end element is still consumed afterwards.
                color = ColorSerializable.GetColor(Int32.Parse(reader.ReadString()));
            }
            catch
            {
                color = Color.Black;
            }
            reader.ReadEndElement();
        }

        // В статическом классе Color нет метода для определения названия цвета по его argb
        // поэтому пришлось написать собственный метод
        public static Color GetColor(int icolor)
        {
            // Without a named match the unnamed FromArgb result is returned, so its Name is the
            // hex form and it is not equal to a named color of the same ARGB.
            Color col = Color.FromArgb(icolor);
            PropertyInfo[] propertyInfos = typeof(Color).GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public);
            foreach (PropertyInfo info in propertyInfos)
            {
                Color res = Color.FromName(info.Name);
                // System colors are skipped, and the first matching property wins. GetProperties
                // guarantees no order, so colors that share an ARGB, such as Aqua and Cyan, may
                // come back under either name.
                if (!res.IsSystemColor && res.ToArgb() == icolor)
                {
                    col = Color.FromName(res.Name);
                    break;
                }
            }

            return col;
        }

        public bool Equals(ColorSerializable cmp)
        {
            int results = 0;
            // Color's != compares name state as well as ARGB; a null cmp throws
            // NullReferenceException.
            if (color != cmp.color) results++;

            return (results==0);
        }
    }
}
