/*
 * Holds display settings for graph curves and converts enum values to readable text for property
 * editors. GraphCurveDataProperties fills six left curve slots and one right slot with visibility
 * flags, colours, widths and localised names. GraphPropertiesConverter turns enum members into
 * their Description text and back again. GraphSettings wraps a GraphPropertiesLayout and passes it
 * the delegate that supplies curve names.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Design;
using OscillNamespace_MultyLine;

namespace OscillNamespace
{
    /// <summary>
    /// описывает графическое представление кривой.
    /// </summary>
	public class GraphCurveDataProperties
	{ 
		/// <summary>
		/// Visibility of the left and right curve groups, the header and the footer; SetDefaults
		/// turns all four on.
		/// </summary>
		public bool m_leftvisible;
		public bool m_rightvisible;
        public bool m_headervisible;
        public bool m_footervisible;
        /// <summary>
        /// Header caption, which SetDefaults resets to a localised default text.
        /// </summary>
        public string m_headertext;

        /// <summary>
        /// Six curves on the left (the raw-data windows draw six there) and one on the right.
        /// SetDefaults writes into existing elements, so every slot must already hold an object
        /// before it runs.
        /// </summary>
        public CurveDataProperties[] PropL = new CurveDataProperties[6];
        public CurveDataProperties[] PropR = new CurveDataProperties[1];

		/// <summary>
		/// Конструктор
		/// </summary>
		public GraphCurveDataProperties()
		{
            // arr 0 walks PropL and arr 1 walks PropR; SetDefaults uses the same two-pass walk.
            for (int arr = 0; arr < 2; arr++)
            {
                CurveDataProperties[] curves = (arr == 0 ? PropL : PropR);
                for (int axe = 0; axe < curves.Length; axe++)
                {
                    curves[axe] = new CurveDataProperties();
                }
            }
            SetDefaults();
        }

        /// <summary>
        /// задает конфигурацию по умолчанию.
        /// </summary>
        public void SetDefaults()
        {
            // Colours go out in order across PropL then PropR. The six left curves take the six
            // colours, so the right curve gets Yellow, as does any seventh curve onward.
            Color[] c = { Color.Red, Color.Pink, Color.Green, Color.GreenYellow, Color.Yellow, Color.Purple };
            int i = 0;
            m_leftvisible = true;
            m_rightvisible = true;
            m_headervisible = true;
            m_footervisible = true;

            m_headertext = CommonNamespace.StringProvider.GetString("GraphProperties_CurveDefaultDischarge");

            for (int arr = 0; arr < 2; arr++)
            {
                CurveDataProperties[] curves = (arr == 0 ? PropL : PropR);
                for (int axe = 0; axe < curves.Length; axe++)
                {
                    curves[axe].Enable = true;
                    curves[axe].Legend = true;
                    curves[axe].Color = i < c.Length ? c[i] : Color.Yellow;
                    curves[axe].Width = 1;
                    // Names read "<curve word> group.index", so the first left curve is 1.1, the
                    // sixth is 1.6 and the right one is 2.1, with the word taken from the string
                    // provider.
                    curves[axe].Name = string.Format("{0} {1}.{2}", CommonNamespace.StringProvider.GetString("GraphProperties_CurveCurve"), arr + 1, axe + 1);
                    curves[axe].Current = true;
                    curves[axe].YOffset = 0f;
                    i++;
                }
            }
        }
    }

    /// <summary>
    /// converter for description post processing.
    /// </summary>
    class GraphPropertiesConverter : EnumConverter
    {
        /// <summary>
        /// The enum type the converter was built for; every lookup runs against its fields.
        /// </summary>
        private Type _enumType;
        public GraphPropertiesConverter(Type type)
            : base(type)
        {
            _enumType = type;
        }

        /// <summary>
        /// Only string targets are supported.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            return destType == typeof(string);
        }

        /// <summary>
        /// value must be a defined member of _enumType, because its name is used to find the field;
        /// a member without a Description attribute falls back to ToString, which gives its name.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
        {
            System.Reflection.FieldInfo fi = _enumType.GetField(Enum.GetName(_enumType, value));
            DescriptionAttribute attribute =
                (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

            if (attribute != null)
                return attribute.Description;
            else
                return value.ToString();
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
        {
            return srcType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Description texts are tried first, across every public field of the enum; only when
            // none matches is the text passed to Enum.Parse, which compares names
            // case-sensitively.
            foreach (System.Reflection.FieldInfo fi in _enumType.GetFields())
            {
                DescriptionAttribute attribute =
                    (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

                if ((attribute != null) && ((string)value == attribute.Description))
                    return Enum.Parse(_enumType, fi.Name);
            }
            return Enum.Parse(_enumType, (string)value);
        }
    }

    /// <summary>
    /// this class is only container for properties and serializations.
    /// </summary>
    public class GraphSettings
	{
		#region Members
        GraphPropertiesLayout _layout;
        [XmlIgnore]
        CurvePropertiesLayout.GetCurvenamesDelegate _callGetCurvenames;
        #endregion

        #region Properties

        /// <summary>
        /// Setting the delegate also pushes it into the current layout, but a layout assigned later
        /// through Layout does not get it until this property is set again.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public CurvePropertiesLayout.GetCurvenamesDelegate CallGetCurvenames
        { get { return _callGetCurvenames; } set { _callGetCurvenames = value; _layout.CallGetCurvenames = value; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a layout with no curve-name delegate.
        /// </summary>
        public GraphSettings()
            : this(null)
        { }
        public GraphSettings(CurvePropertiesLayout.GetCurvenamesDelegate callGetCurvenamesArray)
        {
            _callGetCurvenames = callGetCurvenamesArray;
            _layout = new GraphPropertiesLayout(callGetCurvenamesArray);
        }
        #endregion

        /// <summary>
        /// all properties class of all curves.
        /// </summary>
        public GraphPropertiesLayout Layout
        {
            get { return _layout; }
            set { _layout = value; }
        }

        /// <summary>
        /// Copies the source layout's contents into this instance's own layout; this instance keeps
        /// its layout object and its _callGetCurvenames field.
        /// </summary>
        public void CopyFrom(GraphSettings src)
        {
            _layout.CopyFrom(src._layout);
        }

        /// <summary>
        /// This is an overload, not an override of object.Equals: two settings match when their
        /// layouts compare equal, and the delegates are not compared.
        /// </summary>
        public bool Equals(GraphSettings cmp)
        {
            int errors = 0;
            if (!_layout.Equals(cmp._layout)) errors++;
            return errors == 0;
        }

    }
}
