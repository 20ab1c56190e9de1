/*
 * Panel hidden from the designer toolbox that switches on user painting, repainting on resize and
 * optimized double buffering, so custom drawing is composed off-screen before it is shown.
 */
using System.Windows.Forms;

namespace OscillNamespace_MultyLine
{
    [System.ComponentModel.ToolboxItem(false)]
    class DblBufferedPanel : System.Windows.Forms.Panel
    {
        internal DblBufferedPanel()
            : base()
        {
            ControlStyles style = ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer;

            SetStyle(style, true);
            UpdateStyles();
        }
    }
}
