/*
 * Helper types for an oscilloscope-style WinForms control. PointsDataArray is a fixed-capacity
 * ring buffer of plot points; it also holds a value range and one CurveDataProperties for each
 * curve. Win32 exposes GDI BitBlt and its raster-operation codes. DblBufferedPanel is a panel set
 * up to paint without flicker. Sprite describes a bitmap placed on the plot, with its alignment,
 * visibility, tooltip text and mouse callbacks.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using System.Drawing;
using System.Drawing.Text;


using GalvoVio.Brilato;

using CommonNamespace;
using OscillNamespace_MultyLine;

namespace OscillNamespace
{
    /// <summary>
    /// A ring buffer: m_index is the next slot to write, m_length is the number of valid points,
    /// and m_loop becomes 1 once the oldest points start being overwritten.
    /// </summary>
    class PointsDataArray
    {
        PointsData[] m_array;
        int m_length;
        int m_index;
        int m_loop;
        float m_min;
        float m_max;
        float m_range;

        // separate prop for each curve
        CurveDataProperties[] m_properties = new CurveDataProperties[PointsData.GetCurvesCnt()];

        internal PointsDataArray()
        {
            // separate prop for each curve
            for (int i = 0; i < m_properties.Length; i++)
            {
                m_properties[i] = new CurveDataProperties();
            }

            // Setting Min and then Max leaves a range of 200. The range is recomputed after each
            // setter.
            MinValue = -100;
            MaxValue = 100;
        }

        internal float MinValue
        {
            get { return m_min; }

            // Changing either bound recomputes m_range as max minus min.
            set
            {
                m_min = value;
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

        internal float RangeValue { get { return m_range; } }

        /// <summary>
        /// Alloc must run before Add has any effect. It preallocates every PointsData so that Add
        /// copies into existing objects, and it resets all counters.
        /// </summary>
        internal void Alloc(int points)
        {
            m_loop = 0;

            m_index = 0;
            m_length = 0;

            int i;

            if ((m_array = new PointsData[points]) != null)
            {
                for (i = 0; i < points; i++) m_array[i] = new PointsData();
            }
        }

        /// <summary>
        /// Resets the counters but keeps the allocated points, so the capacity is unchanged.
        /// </summary>
        internal void Clear()
        {
            m_loop = 0;
            m_index = 0;
            m_length = 0;
        }

        internal void Add(PointsData val)
        {
            if ((m_array != null) && (m_array.Length > 0))
            {
                m_array[m_index].CopyFrom(val);
                // The write index moves to the next slot in 0..Length-1. Once m_length equals
                // capacity, each further Add overwrites the oldest point and sets m_loop.
                m_index = Common.GetNextIdx(m_index, 0, m_array.Length - 1);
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

        /// <summary>
        /// Returns points oldest first, or null for i at or beyond the count. With capacity 3 after
        /// four adds, m_index is 1: GetAt(0) reads slot 1, and GetAt(2) gives 3, which wraps to
        /// slot 0, the newest point.
        /// </summary>
        internal PointsData GetAt(int i)
        {
            PointsData rv = null;

            if (i < m_length)
            {
                if (m_loop == 0)
                {
                    rv = m_array[i];
                }
                else
                {
                    if ((m_index + i) < m_length)
                    {
                        rv = m_array[(m_index + i)];
                    }
                    else
                    {
                        rv = m_array[(m_index + i) - m_length];
                    }

                }
            }

            return rv;
        }

        // separate prop for each curve
        internal CurveDataProperties GetProperties(int curve)
        {
            // Returns null for a curve index at or beyond the number of curves.
            CurveDataProperties rv = null;

            if (curve < m_properties.Length)
            {
                rv = m_properties[curve];
            }

            return rv;
        }

        internal CurveDataProperties[] GetProperties()
        {
            return m_properties;
        }
    }

    class Win32
    {
        /// <summary>
        /// Raster-operation codes to pass as BitBlt's dwRop argument.
        /// </summary>
        internal const int SRCCOPY = 0x00CC0020;
        internal const int SRCPAINT = 0x00EE0086;
        internal const int SRCAND = 0x008800C6;
        internal const int SRCINVERT = 0x00660046;
        internal const int SRCERASE = 0x00440328;
        internal const int NOTSRCCOPY = 0x00330008;
        internal const int NOTSRCERASE = 0x001100A6;
        internal const int MERGECOPY = 0x00C000CA;
        internal const int MERGEPAINT = 0x00BB0226;
        internal const int PATCOPY = 0x00F00021;
        internal const int PATPAINT = 0x00FB0A09;
        internal const int PATINVERT = 0x005A0049;
        internal const int DSTINVERT = 0x00550009;
        internal const int BLACKNESS = 0x00000042;
        internal const int WHITENESS = 0x00FF0062;

        /// <summary>
        /// GDI BitBlt copies a rectangle of pixels from a source device context to a destination
        /// one, using the given raster operation.
        /// </summary>
        [DllImport("gdi32.dll")]

        internal static extern bool BitBlt([In] IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, [In] IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);
    }

    //===============================================================
    // double-buffered panel
    //===============================================================

    [System.ComponentModel.ToolboxItem(false)]
    class DblBufferedPanel : Panel
    {
        internal DblBufferedPanel()
        {
            // UserPaint and AllPaintingInWmPaint make all drawing go through OnPaint with no
            // separate background erase. OptimizedDoubleBuffer draws off-screen first, and
            // ResizeRedraw repaints the panel whenever it is resized.
            ControlStyles style = ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer;

            this.SetStyle(style, true);
            this.UpdateStyles();
        }
    }

    //===============================================================
    // sprite
    //===============================================================

    class Sprite
    {
        /// <summary>
        /// Where m_pos is anchored on the sprite's bitmap.
        /// </summary>
        internal enum Align { topLeft, topRight, topMiddle, bottomLeft, bottomRight, bottomMiddle, centerMiddle };

        /// <summary>
        /// Which rectangle m_pos is measured from.
        /// </summary>
        internal enum BaseRect { plotRect, clientRect };

        internal Bitmap m_bmp;
        internal Point m_pos;
        internal Align m_align;
        internal BaseRect m_baseRect;
        internal bool m_visible;

        internal string m_tooltipstr;
        internal string m_tooltiptitle;
        internal ToolTipIcon m_tooltipicon;

        /// <summary>
        /// A new sprite has no bitmap, is anchored top-left on the plot rectangle, is visible, and
        /// has no tooltip.
        /// </summary>
        internal Sprite()
        {
            m_bmp = null;
            m_align = Align.topLeft;
            m_baseRect = BaseRect.plotRect;
            m_visible = true;

            m_tooltipstr = "";
            m_tooltiptitle = "";
            m_tooltipicon = ToolTipIcon.None;
        }

        internal delegate void OnMouseMove(object sender, int x, int y);
        /// <summary>
        /// Callbacks receive the sender and x/y coordinates. They are null until a caller assigns
        /// them.
        /// </summary>
        internal OnMouseMove callOnMouseMove;

        internal delegate void OnDoubleClick(object sender, int x, int y);
        internal OnDoubleClick callOnDoubleClick;
    }
}
