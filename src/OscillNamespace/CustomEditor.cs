/*
 * Property-grid support for the display settings of a graph: GraphPropertiesLayout holds graph
 * colors, a font, a current-value width and opacity, plus left and right arrays of
 * CurvePropertiesLayout entries, and is saved and loaded whole through Serializer. A delegate
 * returning CurveNames is set on the graph and pushed down to every curve, and
 * CurveNameTypeConverter calls it from a curve to fill a fixed drop-down of names.
 * GraphPropertiesLayoutConverter and CustomEditor control how the curve arrays appear in the grid.
 * CopyFrom and Equals on both classes go field by field and then index by index through this
 * object's curve arrays.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

using CommonNamespace;

namespace OscillNamespace
{

    #region PropertyNode.cs

    /// <summary>
    /// Applied to the curve array properties so their grid cell shows a placeholder instead of the
    /// array's default text.
    /// </summary>
    public class GraphPropertiesLayoutConverter : ArrayConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // This class only declares that string input is accepted; the conversion itself is
            // left to ArrayConverter.
            if (sourceType == typeof(String))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // A null destination type throws before any conversion is tried.
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType");
            }
            if ((destinationType == typeof(String)) && (value is Array))
            {
                // Any array shown as text becomes the fixed string "(...)", whatever its length or
                // contents.
                return "(...)";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
    #endregion PropertyNode.cs



    #region CustomEditor.cs
    /// <summary>
    /// Collection editor attached to the curve array properties.
    /// </summary>
    public class CustomEditor : CollectionEditor
    {
        public CustomEditor(Type type) : base(type) { }

        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(
            ITypeDescriptorContext context)
        {
            // None means the grid offers no button or drop-down to open this editor, so the curves
            // are reached by expanding the array in the grid.
            return System.Drawing.Design.UITypeEditorEditStyle.None;
        }

    }
    #endregion CustomEditor.cs


    /// <summary>
    /// Turns a string property into a fixed drop-down: exclusive standard values mean the user can
    /// only pick an entry from the list, not type a free value.
    /// </summary>
    public class CurveNameTypeConverter : System.ComponentModel.StringConverter
    {
        public override bool GetStandardValuesSupported(
          System.ComponentModel.ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(
          System.ComponentModel.ITypeDescriptorContext context)
        {
            return true;
        }


        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(
          System.ComponentModel.ITypeDescriptorContext context)
        {

            System.Collections.Generic.List<string> names = null;

            // context.Instance must be a CurvePropertiesLayout: another type makes the cast throw
            // InvalidCastException, and a null instance makes the delegate check below throw
            // NullReferenceException.
            CurvePropertiesLayout itemEx = (CurvePropertiesLayout)context.Instance;

            // Получаем список строк, которые будут содержаться в выпадающем списке
            if (itemEx.CallGetCurvenames != null)
            {
                // The names are fetched again each time the list is requested, so they follow
                // whatever the delegate returns at that moment; without a delegate, names stays
                // null.
                names = itemEx.CallGetCurvenames().Names;
            }

            return new System.ComponentModel.TypeConverter.StandardValuesCollection(names);
        }
    }

    #region CurvePropertiesLayout.cs
    /// <summary>
    /// Bundles three lists returned by the curve-name delegate; only Names is read in this file,
    /// and nothing here ties the three counts together.
    /// </summary>
    public class CurveNames
    {
        private System.Collections.Generic.List<string> _names;
        private System.Collections.Generic.List<int> _telegramm;
        private System.Collections.Generic.List<int> _dataunit;

        public CurveNames()
        {
            _names = new System.Collections.Generic.List<string>();
            _telegramm = new System.Collections.Generic.List<int>();
            _dataunit = new System.Collections.Generic.List<int>();
        }

        /// <summary>
        ///  Список кривых для выбора
        /// </summary>
        public System.Collections.Generic.List<string> Names { get => _names; set => _names = value; }
        /// <summary>
        ///  Список индексов телеграмм для копирования кривой 
        /// </summary>
        public System.Collections.Generic.List<int> Telegramm { get => _telegramm; set => _telegramm = value; }
        /// <summary>
        /// Список индексов параметра в телеграмме  
        /// </summary>
        public System.Collections.Generic.List<int> Dataunit { get => _dataunit; set => _dataunit = value; }
    }

    /// <summary>
    /// ExpandableObjectConverter lets each curve open into its own sub-properties in the grid.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class CurvePropertiesLayout
    {
        public delegate CurveNames GetCurvenamesDelegate();

        #region Configuration Details

        /// <summary>
        /// Excluded from XML; a deserialized curve goes through the parameterless constructor and
        /// so has no delegate until one is set, for example through
        /// GraphPropertiesLayout.CallGetCurvenames.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [Browsable(false)]
        private GetCurvenamesDelegate _callGetCurvenames;

        /// <summary>
        /// Private with no property in this file, so XmlSerializer does not store it; it is still
        /// copied by CopyFrom and compared by Equals.
        /// </summary>
        private string m_strname = "";

        /// <summary>
        /// Public field saved as the Color element; CurveColor is the grid-facing view over it and
        /// is itself excluded from XML.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Color")]
        public ColorSerializable m_color;

        private bool m_legend;

        /// <summary>
        /// Starts at 100 and is not touched by SetDefaults.
        /// </summary>
        private float m_opacity = 100;

        private bool m_current = true;

        private int m_width = 1;
        
        #endregion Configuration Details

        #region Properties
        /// <summary>
        /// Every set replaces m_color with a new ColorSerializable; the constructor's SetDefaults
        /// call assigns it, so each constructed curve has one.
        /// </summary>
        [CustomDisplayName("GraphProperties_CurveColor")]
        [CustomDescription("GraphProperties_CurveColorDescr")]
        [System.Xml.Serialization.XmlIgnore]
        public System.Drawing.Color CurveColor { get => m_color.Color; set => m_color = new ColorSerializable(value); }

        [CustomDisplayName("GraphProperties_CurveCurrentValue")]
        [CustomDescription("GraphProperties_CurveCurrentValueDescr")]
        public bool Current
        {
            get
            {
                return m_current;
            }
            set
            {
                m_current = value;
            }
        }

        [CustomDisplayName("GraphProperties_CurveLegend")]
        [CustomDescription("GraphProperties_CurveLegendDescr")]
        public bool Legend
        {
            get
            {
                return m_legend;
            }
            set
            {
                m_legend = value;
            }
        }

        [CustomDescription("GraphProperties_CurveThicknessDescr")]
        [CustomDisplayName("GraphProperties_CurveThickness")]
        public int Width
        {
            get
            {
                return m_width;
            }
            set
            {
                m_width = value;
            }
        }

        [CustomDescription("GraphProperties_CurveOpacityDescr")]
        [CustomDisplayName("GraphProperties_CurveOpacity")]
        public float Opacity {
            get
            {
                return m_opacity;
            }
            set
            {
                m_opacity = value;
            }
        }

        [Browsable(false)]
        [System.Xml.Serialization.XmlIgnore]
        public GetCurvenamesDelegate CallGetCurvenames
        {
            get
            {
                return _callGetCurvenames;
            }
            set
            {
                _callGetCurvenames = value;
            }
        }

        #endregion Properties

        /// <summary>
        /// Parameterless constructor, as XmlSerializer needs; it starts the curve without a
        /// delegate.
        /// </summary>
        public CurvePropertiesLayout() : this(null) { }

        public CurvePropertiesLayout(GetCurvenamesDelegate callGetCurvenamesArray)
        {
            _callGetCurvenames = callGetCurvenamesArray;
            SetDefaults();
        }

        public void SetDefaults()
        {
            System.Collections.Generic.List<string> names = null;
            if (_callGetCurvenames != null)
            {
                _callGetCurvenames();
            }
            m_strname = (names != null && names.Count > 0) ? names[0] : "---";
            // Color red, current and legend on, width 2; opacity keeps its initial 100.
            this.CurveColor = System.Drawing.Color.Red;
            this.Current = true;
            this.Legend = true;
            this.Width = 2;
        }


        /// <summary>
        /// Copies every field: the color is rebuilt as a new ColorSerializable while the delegate
        /// reference is shared with src; src must not be null.
        /// </summary>
        public void CopyFrom(CurvePropertiesLayout src)
        {
            m_color = new ColorSerializable(src.m_color.Color);
            m_current = src.m_current;
            m_legend = src.m_legend;
            m_width = src.m_width;
            m_strname = src.m_strname;
            m_opacity = src.m_opacity;
            _callGetCurvenames = src._callGetCurvenames;
        }

        /// <summary>
        /// Counts mismatching fields and reports equality only when the count is zero; delegates
        /// compare equal when they wrap the same method on the same target. This is an overload
        /// taking CurvePropertiesLayout, not an override of object.Equals, and cmp must not be
        /// null.
        /// </summary>
        public bool Equals(CurvePropertiesLayout cmp)
        {
            int result = 0;

            if (!m_color.Equals(cmp.m_color))
            {
                result++;
            }
            if (!m_strname.Equals(cmp.m_strname))
            {
                result++;
            }
            if (m_current != cmp.m_current)
            {
                result++;
            }
            if (m_legend != cmp.m_legend)
            {
                result++;
            }
            if (m_width != cmp.m_width)
            {
                result++;
            }
            if (m_opacity != cmp.m_opacity)
            {
                result++;
            }
            if (_callGetCurvenames != cmp._callGetCurvenames)
            {
                result++;
            }
            return (result == 0);
        }
    }
    #endregion CurvePropertiesLayout.cs

    #region GraphPropertiesLayout.cs
    /// <summary>
    /// Root settings object for one graph, saved and loaded as a whole.
    /// </summary>
    public class GraphPropertiesLayout
    {
        public delegate System.Collections.Generic.List<string> GetCurvenamesDelegate();
        #region Configurations Details

        /// <summary>
        /// One curve per side; the constructor fills both arrays, and every loop in this class
        /// relies on the elements being non-null.
        /// </summary>
        public CurvePropertiesLayout[] PropL = new CurvePropertiesLayout[1];
        public CurvePropertiesLayout[] PropR = new CurvePropertiesLayout[1];

        [System.Xml.Serialization.XmlElement(ElementName = "MinMaxColor")]
        public ColorSerializable m_minMaxColor;

        [System.Xml.Serialization.XmlElement(ElementName = "BackgroundColor")]
        public ColorSerializable m_bgColor;

        [System.Xml.Serialization.XmlElement(ElementName = "GridColor")]
        public ColorSerializable m_gridColor;

        [System.Xml.Serialization.XmlElement(ElementName = "MinMaxFont")]
        public FontSerializable m_minMaxFont;

        private int m_currentWidth;

        private float m_currentOpaque;

        [System.Xml.Serialization.XmlIgnore]
        private CurvePropertiesLayout.GetCurvenamesDelegate _callGetCurvenames;

        [Browsable(false)]
        [System.Xml.Serialization.XmlIgnore]
        public CurvePropertiesLayout.GetCurvenamesDelegate CallGetCurvenames
        {
            get
            {
                return _callGetCurvenames;
            }
            set
            {
                // Setting the delegate pushes it to every curve in both arrays, so each curve's
                // name drop-down uses the same source as the graph.
                _callGetCurvenames = value;
                for (int bc = 0; bc < 2; bc++)
                {
                    // bc 0 walks the left array, bc 1 the right one.
                    CurvePropertiesLayout[] prop = (bc == 0) ? PropL : PropR;
                    foreach (CurvePropertiesLayout curve in prop)
                    {
                        curve.CallGetCurvenames = value;
                    }
                }
            }
        }
        #endregion Configurations Details

        #region Properties

        [System.Xml.Serialization.XmlIgnore]
        [CustomDescription("GraphProperties_CurveParameterMinMaxColorDescr")]
        [CustomDisplayName("GraphProperties_CurveParameterMinMaxColor")]
        [CustomCategory("GraphProperties_CurveParameterColorsCategory")]
        public System.Drawing.Color MinMaxColor { get => m_minMaxColor.Color; set => m_minMaxColor = new ColorSerializable(value); }

        [System.Xml.Serialization.XmlIgnore]
        [CustomDescription("GraphProperties_CurveParameterBgColorDescr")]
        [CustomCategory("GraphProperties_CurveParameterColorsCategory")]
        [CustomDisplayName("GraphProperties_CurveParameterBgColor")]
        public System.Drawing.Color BgColor { get => m_bgColor.Color; set => m_bgColor = new ColorSerializable(value); }

        [System.Xml.Serialization.XmlIgnore]
        [CustomDescription("GraphProperties_CurveParameterGridColorDescr")]
        [CustomCategory("GraphProperties_CurveParameterColorsCategory")]
        [CustomDisplayName("GraphProperties_CurveParameterGridColor")]
        public System.Drawing.Color GridColor { get => m_gridColor.Color; set => m_gridColor = new ColorSerializable(value); }

        /// <summary>
        /// The setter copies family, size and style into a new FontSerializable; a null value
        /// throws when its FontFamily is read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [CustomDescription("GraphProperties_CurveParameterMinMaxFontDescr")]
        [CustomCategory("GraphProperties_CurveParameterFontsCategory")]
        [CustomDisplayName("GraphProperties_CurveParameterMinMaxFont")]
        public System.Drawing.Font MinMaxFont { get => m_minMaxFont.Font; set => m_minMaxFont = new FontSerializable(value.FontFamily, value.Size, value.Style); }


        /// <summary>
        /// With this editor and converter, the grid shows "(...)" for the array and the curves are
        /// edited by expanding it.
        /// </summary>
        [Editor(typeof(CustomEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [CustomCategory("GraphProperties_CurveParameterCurvesCategory")]
        [CustomDisplayName("GraphProperties_CurveParameterCurvesLeft")]
        [CustomDescription("GraphProperties_CurveParameterCurvesLeftDescr")]
        [TypeConverter(typeof(GraphPropertiesLayoutConverter))]
        public CurvePropertiesLayout[] PropertyLeft
        {
            get
            {
                return PropL;
            }
            set
            {
                PropL = value;
            }
        }

        [TypeConverter(typeof(GraphPropertiesLayoutConverter))]
        [CustomDescription("GraphProperties_CurveParameterCurvesRightDescr")]
        [Editor(typeof(CustomEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [CustomDisplayName("GraphProperties_CurveParameterCurvesRight")]
        [CustomCategory("GraphProperties_CurveParameterCurvesCategory")]
        public CurvePropertiesLayout[] PropertyRight
        {
            get
            {
                return PropR;
            }
            set
            {
                PropR = value;
            }
        }

        [CustomDescription("GraphProperties_CurveParameterOtherCurrentWidthDescr")]
        [CustomCategory("GraphProperties_CurveParameterOtherCategory")]
        [CustomDisplayName("GraphProperties_CurveParameterOtherCurrentWidth")]
        public int CurrentWidth
        {
            get
            {
                return m_currentWidth;
            }
            set
            {
                m_currentWidth = value;
            }
        }

        [CustomDisplayName("GraphProperties_CurveParameterOtherCurrentOpaque")]
        [CustomDescription("GraphProperties_CurveParameterOtherCurrentOpaqueDescr")]
        [CustomCategory("GraphProperties_CurveParameterOtherCategory")]
        public float CurrentOpaque
        {
            get
            {
                return m_currentOpaque;
            }
            set
            {
                m_currentOpaque = value;
            }
        }
        #endregion Properties

        public GraphPropertiesLayout() : this(null) { }

        /// <summary>
        /// Curves get the delegate straight from the constructor argument; SetDefaults then
        /// overwrites their colors and flags.
        /// </summary>
        public GraphPropertiesLayout(CurvePropertiesLayout.GetCurvenamesDelegate callGetCurvenamesArray)
        {
            int i;
            _callGetCurvenames = callGetCurvenamesArray;

            for (int bc = 0; bc < 2; bc++)
            {
                CurvePropertiesLayout[] prop = (bc == 0) ? PropL : PropR;
                for (i = 0; i < prop.Length; i++)
                {
                    // Replaces the null slots the arrays start with, so later loops can
                    // dereference every element.
                    prop[i] = new CurvePropertiesLayout(callGetCurvenamesArray);
                }
            }
            SetDefaults();
        }

        public void SetDefaults()
        {
            int i, bc;
            int cnt = 0;
            // Colors are handed out in order across the left array and then the right one with a
            // running counter: with one curve per side, left gets Red and right gets Pink, and any
            // curve past the sixth gets Yellow.
            System.Drawing.Color[] buildInColors = { System.Drawing.Color.Red, System.Drawing.Color.Pink, System.Drawing.Color.Green, System.Drawing.Color.GreenYellow, System.Drawing.Color.Yellow, System.Drawing.Color.Purple };

            this.MinMaxColor = System.Drawing.Color.White;

            this.BgColor = System.Drawing.Color.DarkGray;

            this.GridColor = System.Drawing.Color.White;

            // Graph-level defaults for the current-value width and opacity, separate from each
            // curve's own width and opacity.
            this.CurrentWidth = 60;

            this.MinMaxFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);

            this.CurrentOpaque = 50;

            for (bc = 0; bc < 2; bc++)
            {
                CurvePropertiesLayout[] prop = (bc == 0) ? PropL : PropR;
                for (i = 0; i < prop.Length; i++)
                {
                    prop[i].Legend = true;
                    prop[i].CurveColor = (cnt < buildInColors.Length) ? buildInColors[cnt] : System.Drawing.Color.Yellow;

                    prop[i].Width = 2;
                    prop[i].Current = true;
                    cnt++;
                }

            }
        }

        /// <summary>
        /// Reads a whole layout through Serializer; the delegate is not stored, so the caller sets
        /// CallGetCurvenames again after loading.
        /// </summary>
        public static GraphPropertiesLayout Load(string filename)
        {
            return (GraphPropertiesLayout)(Serializer.Load(typeof(GraphPropertiesLayout), filename));
        }

        /// <summary>
        /// Returns Serializer's success flag for the write.
        /// </summary>
        public bool Save(string filename)
        {
            return Serializer.Save(this, filename);
        }

        /// <summary>
        /// Copies with fresh color and font wrappers, then copies curves index by index into this
        /// object's existing curves, so src's arrays must be at least as long as this one's and
        /// extra src curves are ignored. The delegate is assigned to the field directly, not
        /// through CallGetCurvenames; each curve gets its delegate through its own CopyFrom.
        /// </summary>
        public void CopyFrom(GraphPropertiesLayout src)
        {
            m_minMaxColor = new ColorSerializable(src.m_minMaxColor.Color);
            m_bgColor = new ColorSerializable(src.m_bgColor.Color);
            m_gridColor = new ColorSerializable(src.m_gridColor.Color);
            m_minMaxFont = new FontSerializable(src.m_minMaxFont.Font.FontFamily, src.m_minMaxFont.Font.Size, src.m_minMaxFont.Font.Style);
            m_currentWidth = src.m_currentWidth;
            m_currentOpaque = src.m_currentOpaque;
            _callGetCurvenames = src.CallGetCurvenames;
            int i;
            for (i = 0; i < PropL.Length; i++)
            {
                PropL[i].CopyFrom(src.PropL[i]);
            }
            for (i = 0; i < PropR.Length; i++)
            {
                PropR[i].CopyFrom(src.PropR[i]);
            }
        }

        /// <summary>
        /// Same counting scheme as the curve Equals, extended over both curve arrays. It walks this
        /// object's array lengths, so a cmp with shorter arrays throws IndexOutOfRangeException,
        /// and longer ones are compared only up to this length.
        /// </summary>
        public bool Equals(GraphPropertiesLayout cmp)
        {
            int result = 0;
            int i;

            if (!m_minMaxColor.Equals(cmp.m_minMaxColor))
            {
                result++;
            }
            if (!m_bgColor.Equals(cmp.m_bgColor))
            {
                result++;
            }
            if (!m_gridColor.Equals(cmp.m_gridColor))
            {
                result++;
            }
            if (!m_minMaxFont.Equals(cmp.m_minMaxFont))
            {
                result++;
            }
            if (!m_currentWidth.Equals(cmp.m_currentWidth))
            {
                result++;
            }
            if (!m_currentOpaque.Equals(cmp.m_currentOpaque))
            {
                result++;
            }
            if (_callGetCurvenames != cmp._callGetCurvenames)
            {
                result++;
            }
            for (i = 0; i < PropL.Length; i++)
            {
                if (!PropL[i].Equals(cmp.PropL[i]))
                {
                    result++;
                }
            }
            for (i = 0; i < PropR.Length; i++)
            {
                if (!PropR[i].Equals(cmp.PropR[i]))
                {
                    result++;
                }
            }

            return (result == 0);
        }
    }
    #endregion GraphPropertiesLayout.cs
}
