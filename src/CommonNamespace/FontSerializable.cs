using System;
using System.Drawing;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace CommonNamespace
{
    //////////////////////////////////////////////////////////////////
    /// <summary>
    /// Font has no public parameterless constructor, so XmlSerializer cannot store it directly
    /// (see ColorSerializable). The font is written as three child elements: Family, Size (in
    /// points, invariant culture) and Style.
    /// </summary>
    //////////////////////////////////////////////////////////////////
    public class FontSerializable : IXmlSerializable
    {
        private Font font;

        public Font Font
        {
            get
            {
                return font;
            }

            set
            {
                font = value;
            }
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. The default font is also the
        /// value ReadXml falls back to.
        /// </summary>
        public FontSerializable()
        {
            this.font = GetDefaultFont();
        }

        public FontSerializable(FontFamily family, float size, FontStyle style)
        {
            this.font = new Font(family, size, style);
        }

        private static Font GetDefaultFont()
        {
            return new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular);
        }

        XmlSchema IXmlSerializable.GetSchema() { return null; }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Family", font.FontFamily.Name);
            writer.WriteElementString("Size", font.Size.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Style", font.Style.ToString());
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            reader.ReadStartElement();
            string family = reader.ReadElementString("Family");
            string size = reader.ReadElementString("Size");
            string style = reader.ReadElementString("Style");
            try
            {
                font = new Font(family, float.Parse(size, CultureInfo.InvariantCulture),
                    (FontStyle)Enum.Parse(typeof(FontStyle), style));
            }
            catch
            {
                // Unusable values yield the default font instead of failing the whole document.
                font = GetDefaultFont();
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Compares family name, size, style and unit. A null argument throws.
        /// </summary>
        public bool Equals(FontSerializable cmp)
        {
            int results = 0;
            if (!font.FontFamily.Name.Equals(cmp.font.FontFamily.Name)) results++;
            if (font.Size != cmp.font.Size) results++;
            if (font.Style != cmp.font.Style) results++;
            if (font.Unit != cmp.font.Unit) results++;

            return (results == 0);
        }
    }
}
