using System.Drawing;
using System.Windows.Forms;

namespace OscillNamespace_MultyLine
{
    /// <summary>
    /// Bitmap overlay drawn on the chart, with an optional tooltip and mouse callbacks.
    /// </summary>
    class Sprite
    {
        internal enum Align
        {
            topLeft,      // Top-left corner alignment
            topRight,
            topMiddle,
            bottomLeft,   // Box is placed just above and left of lower left corner of bitmap
            bottomRight,   // Box is placed just above and right of lower right corner of bitmap
            bottomMiddle,
            centerMiddle    // centrally middle middle position of bitmap
        }

        internal enum BaseRect
        {
            plotRect, // target rectangle is inside the plot (axes) area
            clientRect  // target rectangle is inside the overall client area
        }

        internal delegate void OnMouseMove(object sender, int x, int y);
        internal delegate void OnDoubleClick(object sender, int x, int y);

        internal Bitmap m_bmp;    // actual picture

        internal Point m_pos;  // position of alignment point in base rectangle coordinates
        internal Align m_align;     // alignment

        internal BaseRect m_baseRect;  // target rectangle base
        internal bool m_visible;     // Specifies whether the picture is visible
        internal string m_tooltipstr;  // tooltip string
        internal string m_tooltiptitle;
        internal ToolTipIcon m_tooltipicon;

        // callback any of MouseDown/MouseUp/MouseMove:
        internal OnMouseMove callOnMouseMove;

        // callback for DoubleClick event
        internal OnDoubleClick callOnDoubleClick;

        /// <summary>
        /// The default is no bitmap, top-left alignment in the plot area and visible. Tooltip
        /// strings start empty rather than null. Callbacks stay null until assigned.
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
    }

}
