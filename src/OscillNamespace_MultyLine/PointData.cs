/*
 * Stores samples of up to ten curve values together with per-curve drawing settings. PointsData is
 * one sample: ten PointData values plus two label flags and a NotValid flag. PointsDataArray keeps
 * a fixed number of preallocated PointsData slots as a ring buffer: Alloc sizes it, Add copies a
 * caller's sample into the next slot, and GetAt returns the stored samples oldest first. It also
 * holds the vertical scale as MinValue, MaxValue and their difference, and one CurveDataProperties
 * per curve, whose Set call builds pens and a brush from its color, width and opacity.
 */
using System.Drawing;


namespace OscillNamespace_MultyLine
{
    class PointData
    {
        float m_val;

        internal void CopyFrom(PointData src)
        {
            m_val = src.m_val;
        }

        internal float Val
        {
            get { return m_val; }
            set { m_val = value; }
        }
    }

    class PointsData
    {
        /// <summary>
        /// Number of curves every sample carries; it sizes m_values here and the per-curve
        /// properties array in PointsDataArray.
        /// </summary>
        internal const int CURVES_CNT = 10;

        PointData[] m_values = new PointData[CURVES_CNT];
        bool m_label1, m_label2;
        bool m_notvalid;

        internal bool Label1
        {
            get { return m_label1; }
            set { m_label1 = value; }
        }

        internal bool Label2
        {
            get { return m_label2; }
            set { m_label2 = value; }
        }

        internal bool NotValid
        {
            get { return m_notvalid; }
            set { m_notvalid = value; }
        }

        /// <summary>
        /// All ten PointData objects are created up front, so GetData returns a usable object for
        /// any index below CURVES_CNT and CopyFrom can write into them.
        /// </summary>
        internal PointsData()
        {
            for (int i = 0; i < CURVES_CNT; i++)
            {
                m_values[i] = new PointData();
            }
        }

        /// <summary>
        /// Values are copied into this instance's own PointData objects rather than sharing src's,
        /// so the caller can reuse src for the next sample.
        /// </summary>
        internal void CopyFrom(PointsData src)
        {
            for (int i = 0; i < CURVES_CNT; i++)
            {
                m_values[i].CopyFrom(src.m_values[i]);
            }
            m_label1 = src.Label1;
            m_label2 = src.Label2;
            m_notvalid = src.m_notvalid;
        }

        /// <summary>
        /// Returns the live PointData, so setting Val writes straight into this sample; curve
        /// numbers at or above CURVES_CNT give null.
        /// </summary>
        internal PointData GetData(int curve)
        {
            PointData val = null;

            if (curve < CURVES_CNT)
            {
                val = m_values[curve];
            }

            return val;            
        }

        internal static int GetCurvesCnt()
        {
            return CURVES_CNT;
        }


    }

    /// <summary>
    /// Свойства кривых на графике
    /// </summary>
    public class CurveDataProperties
    {
        #region Перменные, свойства

        /// <summary>
        /// Цвет линии 
        /// </summary>
        Color m_color = Color.Red;
        /// <summary>
        /// Ширина линии
        /// </summary>
        int m_width = 1;
        /// <summary>
        /// Whether the curve is shown; false by default, unlike Legend and Current.
        /// </summary>
        bool m_enable;
        string m_name = "curve";
        /// <summary>
        /// Перья линий
        /// </summary>
        Pen m_pen = new Pen(Color.Red, 1.0f);
        /// <summary>
        /// Перья линий
        /// </summary>
        Pen m_currentpen = new Pen(Color.Red, 1.0f);
        /// <summary>
        /// Текущая кривая
        /// </summary>
        bool m_current = true;
        /// <summary>
        /// Рисовать в легенде
        /// </summary>
        bool m_legend = true;
        /// <summary>
        /// Shared red system brush until Set replaces it with a SolidBrush of m_color.
        /// </summary>
        Brush m_brush = Brushes.Red;
        /// <summary>
        /// относительное смещение графика по оси Y
        /// </summary>
        float m_yoffset;
        /// <summary>
        /// непрозрачность, в процентах
        /// </summary>
        float m_opacity = 100;


        /// <summary>
        /// Сделать кривую видимой
        /// </summary>
        internal bool Enable
        {
            get { return m_enable; }
            set
            {
                m_enable = value;
            }
        }

        /// <summary>
        /// Отображать линию в легенде
        /// </summary>
        internal bool Legend
        {
            get { return m_legend; }
            set { m_legend = value; }
        }


        /// <summary>
        /// Цвет линии 
        /// </summary>
        internal Color Color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        /// <summary>
        /// Ширина линии 
        /// </summary>
        internal int Width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        /// <summary>
        /// Имя кривой 
        /// </summary>
        internal string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Перо графика
        /// </summary>
        internal Pen Pen
        {
            get { return m_pen; }
        }

        /// <summary>
        /// Кисточка
        /// </summary>
        internal Brush Brush
        {
            get { return m_brush; }
        }

        /// <summary>
        /// Рисуем текущее
        /// </summary>
        internal bool Current
        {
            get { return m_current; }
            set { m_current = value; }
        }

        /// <summary>
        /// Перо текущего графика
        /// </summary>
        internal Pen CurrentPen
        {
            get { return m_currentpen; }
        }

        /// <summary>
        /// Относительное смещение по Y
        /// </summary>
        internal float YOffset
        {
            get
            {
                return m_yoffset;
            }
            set
            {
                m_yoffset = value;
            }
        }

        /// <summary>
        /// Прозрачность кривой
        /// </summary>
        internal float Opacity
        {
            get { return m_opacity; }
            set
            {
                m_opacity = value;
            }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Задать все свойства от объекта
        /// </summary>
        internal void Set(CurveDataProperties prop)
        {
            // CopyFrom copies only the plain settings, so the pens and brush are rebuilt here;
            // changing Color, Width or Opacity through the properties alone leaves Pen, CurrentPen
            // and Brush unchanged until Set is called.
            CopyFrom(prop);
            // Opacity in percent becomes alpha rounded to nearest: 100 gives 255.5, truncated to
            // 255, and 50 gives 127.5 + 0.5 = 128; values well outside 0..100 make Color.FromArgb
            // throw.
            m_pen = new Pen(Color.FromArgb((int)(2.55f * m_opacity + 0.5f), m_color), m_width);
            // The current-curve pen uses the full color at width 1, ignoring both opacity and
            // Width.
            m_currentpen = new Pen(m_color, 1);
            m_brush = new SolidBrush(m_color);
        }

        /// <summary>
        /// Скопировать параметры линии
        /// </summary>
        /// <param name="prop">ссылка на свойства</param>
        internal void CopyFrom(CurveDataProperties prop)
        {
            m_enable = prop.m_enable;
            m_color = prop.m_color;
            m_width = prop.m_width;
            m_name = prop.m_name;
            m_current = prop.m_current;
            m_yoffset = prop.m_yoffset;
            m_legend = prop.m_legend;
            m_opacity = prop.m_opacity;
        }
        #endregion
    }

    class PointsDataArray
    {
        /// <summary>
        /// Preallocated slots that Add overwrites in place, so stored samples never share the
        /// caller's object.
        /// </summary>
        PointsData[] m_array;
        /// <summary>
        /// Number of stored samples, capped at the slot count.
        /// </summary>
        int m_length;

        /// <summary>
        /// часть до перезахода в начало, если loop=0 то 0й элемент это начало массива,
        /// иначе index
        /// </summary>
        int m_index;
        /// <summary>
        /// Becomes 1 only on an Add made when all slots are already full; from then on GetAt starts
        /// reading at m_index.
        /// </summary>
        int m_loop;

        float m_min;
        float m_max;
        float m_range;

        CurveDataProperties[] m_properties = new CurveDataProperties[PointsData.GetCurvesCnt()];

        internal PointsDataArray()
        {
            for (int i = 0; i < m_properties.Length; i++)
            {
                m_properties[i] = new CurveDataProperties();
            }
            // MinValue is set first while m_max is still 0, so the range is briefly 100; setting
            // MaxValue then gives the final range of 200.
            MinValue = -100; MaxValue = 100;

        }

        internal float MinValue
        {
            get { return m_min; }
            set
            {
                m_min = value;
                // Both setters refresh m_range, so RangeValue always equals MaxValue minus
                // MinValue.
                m_range = m_max - m_min;
            }
        }

        internal float MaxValue
        {
            get { return m_max; }
            set
            {
                m_max = value;
                m_range = m_max - m_min;
            }
        }

        internal float RangeValue
        {
            get { return m_range; }
        }

        internal void Alloc(int points)
        {
            // Alloc drops any previous slots and samples and starts empty; with zero points every
            // later Add does nothing.
            m_loop = 0;
            m_index = 0;
            m_length = 0;

            if ((m_array = new PointsData[points]) != null)
            {
                for (int i = 0; i < points; i++)
                {
                    // Each slot gets its own PointsData so Add can copy into it instead of storing
                    // references.
                    m_array[i] = new PointsData();
                }
            }
        }

        internal void Clear()
        {
            // Only the counters are reset; the slots keep their old values and later Adds
            // overwrite them starting from slot 0.
            m_loop = 0;
            m_index = 0;
            m_length = 0;
        }

        internal void Add(PointsData val)
        {
            // Before Alloc, or after Alloc(0), the sample is dropped without error.
            if (m_array != null && m_array.Length > 0)
            {
                m_array[m_index].CopyFrom(val);

                // The write position moves on via Common.GetNextIdx, bounded by 0 and the last
                // slot.
                m_index = CommonNamespace.Common.GetNextIdx(m_index, 0, m_array.Length - 1);

                // m_length grows until it equals the slot count; an Add after that has overwritten
                // the oldest slot, so the buffer is marked as wrapped.
                if (m_length < m_array.Length)
                {
                    m_length++;
                }
                else
                {
                    m_loop = 1;
                }
            }
        }

        internal int GetCount()
        {
            return m_length;
        }

        internal PointsData GetAt(int i)
        {
            PointsData val = null;

            // Index 0 is the oldest stored sample; indexes at or past the count give null.
            if (i < m_length)
            {
                // Before wrapping, samples sit in slots 0 to m_length-1 in the order they were
                // added.
                if (m_loop == 0)
                {
                    val = m_array[i];
                }
                else
                {
                    // After wrapping the oldest sample is at m_index; with 4 slots and m_index 2,
                    // GetAt(0) reads slot 2, GetAt(1) slot 3 and GetAt(3) slot 2+3-4=1.
                    if (m_index + i < m_length)
                    {
                        val = m_array[m_index + i];
                    }
                    else
                    {
                        val = m_array[m_index + i - m_length];
                    }
                }
            }

            return val;
        }

        internal CurveDataProperties GetProperties(int curve)
        {
            CurveDataProperties val = null;

            // Returns the shared settings object for the curve, or null for curve numbers at or
            // above the array length.
            if (curve < m_properties.Length)
            {
                val = m_properties[curve];
            }

            return val;
        }

        internal CurveDataProperties[] GetProperties()
        {
            // The internal array itself is returned, so edits by the caller change this buffer's
            // curve settings.
            return m_properties;
        }

    }

}
