/*
 * Draws a scrolling multi-curve chart control for Windows Forms with two value groups: group 0 is
 * scaled against labels in a left column and group 1 against labels in a right column. Callers
 * push samples through AddPoint, which batches them and hands each batch to AddPointInt.
 * AddPointInt scrolls an off-screen plot buffer left by a fractional-pixel step per sample
 * (ShiftGraph) and draws the new segments (PaintGroupPoint, PaintPoint). CalcGeometric lays out
 * the header, footer legend, side labels and plot area, and reallocates buffers when sizes change.
 * Setters and data calls mostly raise m_repaintClient and m_repaintPlot under m_sync, and
 * Oscill_Paint consumes those flags before overlaying grid, current-value boxes and sprites.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;

namespace OscillNamespace_MultyLine {
    /// <summary>
    /// Most properties are hidden from the designer with Browsable(false), so the layout and
    /// colours are configured from code.
    /// </summary>
    [ToolboxItem(true), ToolboxBitmap("Oscill.bmp")]
    internal class Oscill_MultyLine : UserControl {
        /// <summary>
        /// Modes for ShiftGraph. OffsetDisable only computes and returns the pixel step for one
        /// sample, OffsetParam also scrolls the plot buffer by that step plus an extra amount, and
        /// OffsetEnable scrolls by the step alone.
        /// </summary>
        private enum tOffset { OffsetEnable, OffsetDisable, OffsetParam };
        /// <summary>
        /// Number of value groups. It sizes m_dataArray and the legend slot array, and the layout
        /// code reads group 0 for the left labels and group 1 for the right labels.
        /// </summary>
        private const int MAX_GROUP_CNT = 2;
        /// <summary>
        /// Alpha values in the 0–255 range. 255 makes the current-value box background fully
        /// opaque; 50 makes the not-valid overlay mostly see-through.
        /// </summary>
        private const int CURRENT_OPAQUE = 255;
        private const int NOTVALID_OPAQUE = 50;
        private IContainer components;
        private BufferedGraphicsContext m_context;
        /// <summary>
        /// One data store per group. Each holds the stored samples, the per-curve properties and
        /// the group's MinValue, MaxValue and RangeValue used for vertical scaling.
        /// </summary>
        private PointsDataArray[] m_dataArray = new PointsDataArray[MAX_GROUP_CNT];
        private int m_currentOpaque = CURRENT_OPAQUE;
        private int m_notValidOpaque = NOTVALID_OPAQUE;
        /// <summary>
        /// Horizontal pixels per sample, plot width divided by (m_maxPoints - 1), so that
        /// m_maxPoints samples span the plot width; it is set by CalcXMul.
        /// </summary>
        private float m_xmul;
        /// <summary>
        /// Fractional pixel carry between samples. ShiftGraph adds m_xmul to it and moves only
        /// whole pixels, keeping the remainder for the next sample.
        /// </summary>
        private float m_accumOffset;
        private int m_maxPoints;
        /// <summary>
        /// Set only after RepaintPlot succeeds and cleared when the plot buffers are reallocated;
        /// Oscill_Paint renders the plot buffer only while it is true, so a fresh, unfilled buffer
        /// never reaches the screen.
        /// </summary>
        private bool m_plotdcready;
        /// <summary>
        /// Carries a not-valid marker forward when PaintPoint could not draw the overlay because
        /// the step had zero width; PaintGroupPoint ORs it into the next point's not-valid state.
        /// </summary>
        private bool m_notvalid;
        /// <summary>
        /// Dirty flags read and cleared by Oscill_Paint. m_repaintPlot replays all stored samples
        /// into the plot buffer, and m_repaintClient redraws the frame, labels, header and legends.
        /// </summary>
        private bool m_repaintPlot = true;
        private bool m_repaintClient = true;
        /// <summary>
        /// Lock object taken by every public property and data call, so that setters, AddPoint and
        /// layout updates do not interleave with each other.
        /// </summary>
        private object m_sync = new object();
        /// <summary>
        /// True until the first ShiftGraph call after a reset; that call returns 0, so the first
        /// sample of a sequence adds no horizontal shift.
        /// </summary>
        private bool m_startPoint = true;
        /// <summary>
        /// Off-screen buffer for the plot area. ShiftGraph scrolls it with BitBlt and PaintPoint
        /// draws into it, so curves persist between paints and only new segments need drawing.
        /// </summary>
        private BufferedGraphics m_plotdcw;
        private BufferedGraphics m_plotdcs;
        private Color m_bgColor = Color.DarkGray;
        private Brush m_bgBrush = Brushes.DarkGray; 
        /// <summary>
        /// Background brush with the current-value opacity applied. PaintCurrent uses it instead of
        /// m_bgBrush while the opacity is below 250. BgColor and CurrentOpaque rebuild it.
        /// </summary>
        private Brush m_bgBrushTransparent = new SolidBrush(Color.FromArgb(CURRENT_OPAQUE, Color.DarkGray)); 
        private Color m_gridColor = Color.White;
        private Pen m_gridPen = Pens.White;
        /// <summary>
        /// Dotted pen for the three horizontal grid lines. The constructor and the GridColor setter
        /// create it with the same 1-on, 3-off dash pattern.
        /// </summary>
        private Pen m_gridPenDash;
        private Pen m_labelPen1 = Pens.Red; 
        private Pen m_labelPen2 = Pens.Green; 
        private Brush m_notValidBrush = new SolidBrush(Color.FromArgb(NOTVALID_OPAQUE, Color.White));
        private Color m_notValidColor = Color.White;
        private Color m_selectFrameColor = Color.LightGreen;
        private Pen m_selectFramePen = Pens.LightGreen;
        private bool m_selectFrame = false;
        private BufferedGraphics m_clientdc;
        private Rectangle m_clientrect;
        private Rectangle m_headerrect;
        private Rectangle m_footerrect;
        private Rectangle m_leftrect;
        private Rectangle m_rightrect;
        private Rectangle m_plotrect;
        private bool m_leftVisible = true;
        private bool m_rightVisible = true;
        private bool m_headerVisible = true;
        private bool m_footerVisible = true;
        /// <summary>
        /// Vertical inset of the top and bottom min/max labels from the edges of their column.
        /// </summary>
        private int m_minMaxOffsetY = 0; 
        /// <summary>
        /// Formatted axis labels for group 0: index 0 holds the max, 1 the min and 2 the midpoint,
        /// as filled by CalcMinMaxSizes. The _R array holds the same for group 1.
        /// </summary>
        private string[] m_minMaxStrValues_L = new string[3];
        private string[] m_minMaxStrValues_R = new string[3];
        /// <summary>
        /// Measured label sizes, all widened to the widest of the three, so the labels line up in
        /// the column.
        /// </summary>
        private Size[] m_minMaxSizes_L = new Size[3];
        private Size[] m_minMaxSizes_R = new Size[3];
        /// <summary>
        /// Gaps on the plot side and the outer side of a label column; both are added to the
        /// measured label width to size each column.
        /// </summary>
        private int m_minMaxOffsetXNear = 1; 
        private int m_minMaxOffsetXFar = 1; 
        private Font m_minMaxFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular);
        private Brush m_minMaxBrush = Brushes.White;
        private Color m_minMaxColor = Color.White;
        /// <summary>
        /// Screen rectangles of the current-value boxes, one per curve, for the left and right
        /// groups. CalcCurrentPosition fills them, and PaintCurrent and Oscill_MouseMove use them.
        /// </summary>
        private Rectangle[] m_currentRect_L = new Rectangle[PointsData.GetCurvesCnt()];
        private Rectangle[] m_currentRect_R = new Rectangle[PointsData.GetCurvesCnt()];
        /// <summary>
        /// One legend slot per curve of every group, indexed group * curve count + curve. The Y
        /// values are relative to the footer, and PaintLegends adds m_footerrect.Y when drawing.
        /// </summary>
        private Rectangle[] m_legendRect = new Rectangle[PointsData.GetCurvesCnt() * MAX_GROUP_CNT];
        /// <summary>
        /// Text width of a current-value box. CalcCurrentPosition adds 2 pixels for the outline.
        /// </summary>
        private int m_currentWidth = 40; 
        /// <summary>
        /// Extra pixels added to each legend entry's width beyond the text and the square colour
        /// swatch.
        /// </summary>
        private int m_colorXsize = 2;
        private Sprite[] m_sprites;
        /// <summary>
        /// Last drawn rectangle of each sprite, parallel to m_sprites. It is written by
        /// PaintSprites and hit-tested by the mouse handlers, and a zero size means not hittable.
        /// </summary>
        private Rectangle[] m_spritesRect;
        private string m_headerText = "Graph name";
        private Font m_headerTextFont = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular);
        private Color m_headerTextColor = Color.White;
        private Brush m_headerTextBrush = Brushes.White;
        /// <summary>
        /// When true, outlines of the layout rectangles, label cells and legend entries are drawn
        /// in solid colours to show the layout.
        /// </summary>
        private bool m_drawRects;
        private string m_currentFormat = "";
        private ToolTip toolTip1;

        /// <summary>
        /// Samples queued by AddPoint and not yet drawn. Each entry holds one PointsData per group.
        /// </summary>
        private List<PointsData[]> _accValues = new List<PointsData[]>();
        /// <summary>
        /// Tick count of the last flush of _accValues. _accLastTimeEn forces the very first
        /// AddPoint to flush at once.
        /// </summary>
        private int _accLastTime = Environment.TickCount;
        private bool _accLastTimeEn = true;
        /// <summary>
        /// Cursor position where a tooltip was last shown; the mouse handler compares against it to
        /// avoid re-showing on every move.
        /// </summary>
        private Point tooltipPoint = new Point();

        internal Oscill_MultyLine() {
            InitializeComponent();
            int i;
            // User painting with double buffering, and a full invalidate on resize so the control
            // is redrawn from its buffers after size changes.
            ControlStyles flag = ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer;
            this.SetStyle(flag, true);
            this.UpdateStyles();
            // Shared buffer context from which the client and plot buffers are allocated in
            // CalcGeometric.
            m_context = BufferedGraphicsManager.Current;
            for (i = 0; i < m_dataArray.Length; i++) {
                // Groups must exist before any layout or data call, because CalcGeometric and the
                // paint code index groups 0 and 1 unconditionally.
                m_dataArray[i] = new PointsDataArray();
            }
            m_gridPenDash = new Pen(m_gridColor);
            m_gridPenDash.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            m_gridPenDash.DashPattern = new float[] { 1, 3 };
            // Default window length. ImitateFilling immediately replaces it with 40 while filling
            // sample data.
            m_maxPoints = 100;
            ImitateFilling();
            this.Invalidate();
        }

        /// <summary>
        /// Fills group 0 with demonstration data so the control shows curves at design time. It
        /// sets up curves 0–2, sets a 0–10 range and feeds 20 rows of a triangle wave, each flushed
        /// immediately.
        /// </summary>
        private void ImitateFilling() {
            int i, j;
            // Start offsets into the wave for the three curves, so they appear phase-shifted:
            // curve 0 rises 0,1,2…, curve 1 starts at 5 and curve 2 starts at the peak 10 and
            // falls.
            int[] curveIndex = { 0, 5, 10 };
            float[] imitateArray = {0,1,2,3,4,5,6,7,8,9,10,9,8,7,6,5,4,3,2,1};
            // One PointsData per group, as AddPoint requires. Only values[0] is written; group 1
            // keeps whatever a new PointsData holds.
            PointsData[] values = new PointsData[2];
            CurveDataProperties[] properties = new CurveDataProperties[curveIndex.Length];
            try {
                for (i = 0; i < values.Length; i++) {
                    values[i] = new PointsData();
                }
                for (i = 0; i < properties.Length; i++) {
                    properties[i] = new CurveDataProperties();
                    if(i==0) {
                        properties[i].Color = Color.Green;
                    } else if (i==1) {
                        properties[i].Color = Color.Brown;
                    } else if (i == 2){
                        properties[i].Color = Color.BurlyWood;
                    } else {
                        properties[i].Color = Color.Magenta;
                    }
                    properties[i].Enable = true;
                    properties[i].Name = string.Format("Curve {0}", i);
                    // Line widths 1, 3 and 5 for curves 0, 1 and 2.
                    properties[i].Width = (i) * 2 + 1;
                    SetCurveProperties(0, i, properties[i]); 
                }
                // 2 × 20 = 40 samples per window, so the 20 demo samples fill half the plot width.
                this.MaxPoints = imitateArray.Length * 2; 
                SetGroupMinMaxValue(0, 0.0f, 10.0f);
                for (i = 0; i < imitateArray.Length; i++) {
                    for (j = 0; j < curveIndex.Length; j++) {
                        // Wraps the index back to 0 after the last element, so each curve cycles
                        // the 20-value wave continuously.
                        if (curveIndex[j] >= imitateArray.Length) {
                            curveIndex[j] = 0;
                        }
                        // The post-increment advances each curve's own position for the next row.
                        values[0].GetData(j).Val = imitateArray[curveIndex[j]++];
                    }
                    AddPoint(values, true);
                }
                RepaintClient();
                RepaintPlot();
            } catch (Exception e) {
                AddLog(e);
            }
        }

        private void AddLog(Exception ex) {
        }

        /// <summary>
        /// Keeps the context's maximum buffer size at least as large as the control, then
        /// recomputes the layout, which reallocates buffers whose rectangles changed.
        /// </summary>
        private void Oscill_SizeChanged(object sender, EventArgs e) {
            try {
                m_context.MaximumBuffer = new Size(this.Width + 1, this.Height + 1);
                CalcGeometric();
            } catch (Exception exc) {
                AddLog(exc);
            }
        }

        [Browsable(false)]
        internal Rectangle HeaderRect {
            get {
                Rectangle ret;
                lock (m_sync) {
                    ret = m_headerrect;
                }
                return ret;
            }
        }

        [Browsable(false)]
        internal Rectangle FooterRect {
            get {
                Rectangle ret;
                lock (m_sync) {
                    ret = m_footerrect;
                }
                return ret;
            }
        }

        [Browsable(false)]
        internal Rectangle LeftRect {
            get {
                Rectangle ret;
                lock (m_sync) {
                    ret = m_leftrect;
                }
                return ret;
            }
        }

        [Browsable(false)]
        internal Rectangle RightRect {
            get {
                Rectangle ret;
                lock (m_sync) {
                    ret = m_rightrect;
                }
                return ret;
            }
        }

        [Browsable(false)]
        internal Rectangle PlotRect {
            get {
                Rectangle ret;
                lock (m_sync) {
                    ret = m_plotrect;
                }
                return ret;
            }
        }

        /// <summary>
        /// Number of samples that span the plot width. The setter reallocates every group's
        /// storage, recomputes the pixel step and forces a full replay of the plot.
        /// </summary>
        [Browsable(false)]
        internal int MaxPoints {
            get {
                int ret;
                lock (m_sync) {
                    ret = m_maxPoints;
                }
                return ret;
            }
            set {
                int i;
                lock (m_sync) {
                    if (m_maxPoints != value) {
                        try {
                            m_maxPoints = value;
                            for (i = 0; i < m_dataArray.Length; i++) {
                                m_dataArray[i].Alloc(m_maxPoints);
                            }
                            CalcXMul();
                            m_repaintPlot = true;
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        internal Color BgColor {
            get {
                Color ret;
                lock (m_sync) {
                    ret = m_bgColor;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    if (m_bgColor != value) {
                        try {
                            m_bgColor = value;
                            m_bgBrush = new SolidBrush(m_bgColor);
                            m_bgBrushTransparent = new SolidBrush(Color.FromArgb(m_currentOpaque, m_bgColor));
                            m_repaintClient = true;
                            m_repaintPlot = true;
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        internal Color NotValidColor {
            get {
                Color ret;
                lock (m_sync) {
                    ret = m_notValidColor;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    if (m_notValidColor != value) {
                        try {
                            m_notValidColor = value;
                            m_notValidBrush = new SolidBrush(Color.FromArgb(m_notValidOpaque, m_notValidColor));
                            m_repaintClient = true;
                            m_repaintPlot = true;
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        internal Color MinMaxColor {
            get {
                Color ret;
                lock (m_sync) {
                    ret = m_minMaxColor;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    if (m_minMaxColor != value) {
                        try {
                            m_minMaxColor = value;
                            m_minMaxBrush = new SolidBrush(m_minMaxColor);
                            m_repaintClient = true;
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        internal Font MinMaxFont {
            get {
                Font ret;
                lock (m_sync) {
                    ret = m_minMaxFont;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    if (m_minMaxFont != value) {
                        try {
                            m_minMaxFont = value;
                            m_repaintClient = true;
                            CalcGeometric();
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        internal bool LeftVisible {
            get {
                bool ret;
                lock (m_sync) {
                    ret = m_leftVisible;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    if (m_leftVisible != value) {
                        try {
                            m_leftVisible = value;
                            CalcGeometric();
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        internal bool RightVisible {
            get {
                bool ret;
                lock (m_sync) {
                    ret = m_rightVisible;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    if (m_rightVisible != value) {
                        try {
                            m_rightVisible = value;
                            CalcGeometric();
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        internal bool HeaderVisible {
            get {
                bool ret;
                lock (m_sync) {
                    ret = m_headerVisible;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    if (m_headerVisible != value) {
                        try {
                            m_headerVisible = value;
                            CalcGeometric();
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        internal bool FooterVisible {
            get {
                bool ret;
                lock (m_sync) {
                    ret = m_footerVisible;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    if (m_footerVisible != value) {
                        try {
                            m_footerVisible = value;
                            CalcGeometric();
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        internal Color GridColor {
            get {
                Color ret;
                lock (m_sync) {
                    ret = m_gridColor;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    if (m_gridColor != value) {
                        try {
                            m_gridColor = value;
                            m_gridPen = new Pen(m_gridColor);
                            m_gridPenDash = new Pen(m_gridColor);
                            m_gridPenDash.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                            m_gridPenDash.DashPattern = new float[] { 1, 3 };
                            m_repaintClient = true;
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        internal int CurrentWidth {
            get {
                int ret;
                lock (m_sync) {
                    ret = m_currentWidth;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    try {
                        m_currentWidth = value;
                        CalcCurrentPosition();
                    } catch (Exception e) {
                        AddLog(e);
                    }
                }
            }
        }

        [Browsable(false)]
        internal string HeaderText {
            get {
                string ret;
                lock (m_sync) {
                    ret = m_headerText;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    if (m_headerText != value) {
                        try {
                            m_headerText = value;
                            m_repaintClient = true;
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        internal Font HeaderTextFont {
            get {
                Font ret;
                lock (m_sync) {
                    ret = m_headerTextFont;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    if (m_headerTextFont != value) {
                        try {
                            m_headerTextFont = value;
                            CalcGeometric();
                            m_repaintClient = true;
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        internal Color HeaderTextColor {
            get {
                Color ret;
                lock (m_sync) {
                    ret = m_headerTextColor;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    if (m_headerTextColor != value) {
                        try {
                            m_headerTextColor = value;
                            m_headerTextBrush = new SolidBrush(m_headerTextColor);
                            m_repaintClient = true;
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }
        [Browsable(false)]
        internal Pen LabelPen1 {
            get {
                Pen ret;
                lock (m_sync) {
                    ret = m_labelPen1;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    if (m_labelPen1 != value) {
                        try {
                            m_labelPen1 = value;
                            m_repaintPlot = true;
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        internal Pen LabelPen2 {
            get {
                Pen ret;
                lock (m_sync) {
                    ret = m_labelPen2;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    if (m_labelPen2 != value) {
                        try {
                            m_labelPen2 = value;
                            m_repaintPlot = true;
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        internal float CurrentOpaque {
            get {
                float ret;
                lock (m_sync) {
                    ret = m_currentOpaque * 100 / CURRENT_OPAQUE;
                }
                return ret;
            }
            set {
                int opaque;
                lock (m_sync) {
                    opaque = (int)(value * CURRENT_OPAQUE / 100.0f);
                    if (m_currentOpaque != opaque) {
                        m_currentOpaque = opaque;
                        m_bgBrushTransparent = new SolidBrush(Color.FromArgb(m_currentOpaque, m_bgColor));
                        m_repaintPlot = true;
                    }
                }
            }
        }

        [Browsable(false)]
        internal float NotValidOpaque {
            get {
                float ret;
                lock (m_sync) {
                    ret = m_notValidOpaque * 100 / CURRENT_OPAQUE;
                }
                return ret;
            }
            set {
                int opaque;
                lock (m_sync) {
                    opaque = (int)(value * CURRENT_OPAQUE / 100.0f);
                    if (m_notValidOpaque != opaque) {
                        m_notValidOpaque = opaque;
                        m_notValidBrush = new SolidBrush(Color.FromArgb(m_notValidOpaque, m_notValidColor));
                        m_repaintPlot = true;
                    }
                }
            }
        }

        [Browsable(false)]
        internal string CurrentFormat {
            get {
                string ret;
                lock (m_sync) {
                    ret = m_currentFormat;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    if (m_currentFormat != value) {
                        try {
                            m_currentFormat = value;
                            m_repaintPlot = true;
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        internal bool SelectedFrame {
            get {
                bool ret;
                lock (m_sync) {
                    ret = m_selectFrame;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    if (m_selectFrame != value) {
                        try {
                            m_selectFrame = value;
                            m_repaintClient = true;
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        internal Color SelectedFrameColor {
            get {
                Color ret;
                lock (m_sync) {
                    ret = m_selectFrameColor;
                }
                return ret;
            }
            set {
                lock (m_sync) {
                    if (m_selectFrameColor != value) {
                        try {
                            m_selectFrameColor = value;
                            m_selectFramePen = new Pen(m_selectFrameColor, 1);
                            m_repaintClient = true;
                        } catch (Exception e) {
                            AddLog(e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the sprite list and resets the hit rectangles to empty. Sprites become
        /// clickable only after PaintSprites has computed their rectangles on a paint.
        /// </summary>
        internal void SetSprites(Sprite[] sprites) {
            int i;
            lock (m_sync) {
                try {
                    m_sprites = sprites;
                    m_spritesRect = new Rectangle[sprites.Length];
                    for (i = 0; i < sprites.Length; i++) {
                        m_spritesRect[i] = new Rectangle();
                    }
                } catch (Exception e) {
                    AddLog(e);
                }
            }
        }

        /// <summary>
        /// Sets a group's vertical range and returns true only if min or max actually changed. The
        /// label texts and column widths depend on the range, so a change reruns the layout and
        /// replays everything. A group index at or beyond the group count returns false.
        /// </summary>
        internal bool SetGroupMinMaxValue (int group, float min, float max) {
            bool res = false;
            lock (m_sync) {
                try {
                    res = false;
                    if (group < m_dataArray.Length) {
                        if (m_dataArray[group].MinValue != min) {
                            m_dataArray[group].MinValue = min;
                            res = true;
                        }
                        if (m_dataArray[group].MaxValue != max) {
                            m_dataArray[group].MaxValue = max;
                            res = true;
                        }
                        if (res) {
                            CalcGeometric();
                            m_repaintClient = true;
                            m_repaintPlot = true;
                        }
                        return res;
                    }
                } catch (Exception e) {
                    AddLog(e);
                }                
                return false;
            }
        }

        /// <summary>
        /// Copies the given properties into the stored curve entry with Set, then recomputes layout
        /// and box positions, because Enable, Current and Legend affect legends and current-value
        /// boxes. An out-of-range group or curve returns false.
        /// </summary>
        internal bool SetCurveProperties(int group, int curve, CurveDataProperties prop) {
            lock (m_sync) {
                try {
                    if ((group < m_dataArray.Length) && (curve < PointsData.GetCurvesCnt())) {
                        m_dataArray[group].GetProperties(curve).Set(prop);
                        CalcGeometric();
                        CalcCurrentPosition();
                        m_repaintClient = true;
                        m_repaintPlot = true;
                        return true;
                    }
                } catch (Exception e) {
                    AddLog(e);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the stored properties entry for a curve, or null when the group or curve is out
        /// of range.
        /// </summary>
        internal CurveDataProperties GetCurveProperties(int group, int curve) {
            lock (m_sync) {
                try {
                    if ((group < m_dataArray.Length) && (curve < PointsData.GetCurvesCnt())) {
                        return m_dataArray[group].GetProperties(curve);
                    }
                } catch (Exception e) {
                    AddLog(e);
                }
                return null;
            }
        }

        /// <summary>
        /// Queues one sample row, one PointsData per group, and draws queued rows in a batch. It
        /// returns false when the array length differs from the group count; a row queued without a
        /// flush returns true.
        /// </summary>
        internal bool AddPoint(PointsData[] values, bool immediate) {
            int i;
            bool result = true;
            PointsData[] lvalues;
            lock (m_sync) {
                try {
                    if (values.Length == m_dataArray.Length) {
                        // The row is copied, so the caller can reuse its PointsData objects for
                        // the next call, as ImitateFilling does.
                        lvalues = new PointsData[values.Length];
                        for(i = 0; i < values.Length; i++) {
                            lvalues[i] = new PointsData();
                            lvalues[i].CopyFrom(values[i]);
                        }

                        _accValues.Add(lvalues);
                        // Flushes on the very first call, after 100 ms since the last flush, on
                        // request, or once 100 rows are queued. Example: last flush at tick 1000
                        // and a call at tick 1080 with immediate false and 3 rows queued only
                        // queues.
                        if (_accLastTimeEn || Math.Abs(Environment.TickCount - _accLastTime) >= 100 || immediate || _accValues.Count >= 100) {
                            result = AddPointInt(_accValues);
                            _accLastTimeEn = false;
                            _accLastTime = Environment.TickCount;
                            _accValues.Clear();
                        }                        

                        return result;
                    }
                } catch (Exception e) {
                    AddLog(e);
                }
                return false;
            }
        }

        /// <summary>
        /// Drops all stored samples, the fractional pixel carry and the not-valid carry, then
        /// forces a replay, which repaints the plot with just the background.
        /// </summary>
        internal bool Clear() {
            int i;
            lock (m_sync) {
                try {
                    for (i = 0; i < m_dataArray.Length; i++) {
                        m_dataArray[i].Clear();                        
                    }
                    m_accumOffset = 0;
                    m_repaintPlot = true;
                    m_notvalid = false;
                    return true;
                } catch (Exception e) {
                    AddLog(e);
                }
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the whole plot buffer from stored data. It fills the background, runs
        /// ShiftGraph once per visible sample without scrolling to learn the total width, then
        /// resets the carry and walks the samples again, drawing each one at its distance from the
        /// right edge.
        /// </summary>
        private bool RepaintPlot() {
            bool result = false;
            try {
                if ((m_plotrect.Width > 0) && (m_plotrect.Height > 0)) {
                    // 1) Повтор предсказанной прорисовки (согласно текущим данным)
                    int avaliblePointsCount = 0;
                    int i; int j; 
                    int offset;
                    int startOffset = 0;
                    int startIndex;
                    Graphics g = m_plotdcw.Graphics;
                    // Only the newest m_maxPoints samples of group 0 are replayed, and both groups
                    // are indexed with that count.
                    avaliblePointsCount = Math.Min(m_maxPoints, m_dataArray[0].GetCount());
                    // The carry is reset before each pass, so both passes produce the same
                    // sequence of steps, starting with 0 for the first sample.
                    m_startPoint = true;
                    m_accumOffset = 0;
                    g.FillRectangle(m_bgBrush, m_plotrect);
                    for (i = 0; i < avaliblePointsCount; i++) {
                        startOffset += ShiftGraph(tOffset.OffsetDisable, 0);
                    }
                    m_startPoint = true;
                    m_accumOffset = 0;
                    // Index of the oldest replayed sample. Example: 50 stored and 40 maximum gives
                    // 10, so samples 10–49 are drawn.
                    startIndex = m_dataArray[0].GetCount() - avaliblePointsCount;

                    for (i = 0; i < avaliblePointsCount; i++) {
                        offset = ShiftGraph(tOffset.OffsetDisable, 0);
                        // After subtracting its own step, startOffset is this sample's distance in
                        // pixels from the right edge; the last sample ends at 0.
                        startOffset -= offset;
                        for (j = 0; j < m_dataArray.Length; j++) {
                            PointsData prevData = null;
                            // The oldest replayed sample still joins to the stored sample just
                            // before it, if there is one, so the curve enters from the left edge
                            // without a gap.
                            if ((startIndex + i) > 0) {
                                prevData = m_dataArray[j].GetAt(startIndex + i - 1);
                            }
                            PaintGroupPoint(m_dataArray[j].GetAt(startIndex + i), prevData, m_dataArray[j].GetProperties(), m_dataArray[j].MinValue, m_dataArray[j].MaxValue, m_dataArray[j].RangeValue, offset, startOffset);
                        }
                    }

                    result = true;
                }
            } catch (Exception e) {
                AddLog(e);
            }
            return result;
        }

        /// <summary>
        /// Draws a batch of queued rows with a single scroll. The first pass gets each row's pixel
        /// step; only the last row uses OffsetParam, which scrolls the buffer by its own step plus
        /// all earlier steps. Example: steps 2, 3 and 2 scroll 7 pixels once, then rows are drawn
        /// 5, 2 and 0 pixels from the right edge.
        /// </summary>
        private bool AddPointInt(List<PointsData[]> array) {
            int i; int j;
            int offsetparam = 0;
            int lastCount;
            PointsData[] values = null;            
            PointsData prevData = null;
            int[] offsetparams = new int[array.Count];
            try {
                for (i = 0; i < array.Count; i++) {
                    // Rows before the last only compute their step, so the buffer is not shifted
                    // several times in a row.
                    if (i < (array.Count - 1)) { 
                        offsetparams[i] = ShiftGraph(tOffset.OffsetDisable, 0);
                    } else {
                        offsetparams[i] = ShiftGraph(tOffset.OffsetParam, offsetparam);
                    }
                    offsetparam += offsetparams[i];
                }

                for (i = 0; i < array.Count; i++) {
                    values = array[i];
                    // Counting down from the total gives each row's distance from the right edge,
                    // matching where it would have landed if scrolled one by one.
                    offsetparam -= offsetparams[i];
                    for (j = 0; j < m_dataArray.Length; j++) {
                        prevData = null;
                        // The previous point is the group's last stored sample, which after each
                        // Add in this loop is the preceding row of the same batch.
                        if ((lastCount = m_dataArray[j].GetCount()) > 0) {
                            prevData = m_dataArray[j].GetAt(lastCount - 1);
                        }
                        PaintGroupPoint(values[j], prevData, m_dataArray[j].GetProperties(), m_dataArray[j].MinValue, m_dataArray[j].MaxValue, m_dataArray[j].RangeValue, offsetparams[i], offsetparam);
                        // The row is stored only after drawing, so the next row reads it as its
                        // previous point.
                        m_dataArray[j].Add(values[j]);
                    }
                }
                return true;
            } catch (Exception e) {
                AddLog(e);
            }
            return false;
        }

        /// <summary>
        /// Returns the whole-pixel step for one sample and, in OffsetEnable or OffsetParam mode,
        /// scrolls the plot buffer left and clears the exposed strip. The first call after
        /// m_startPoint is set returns 0, and nothing happens while the plot area is empty.
        /// </summary>
        private int ShiftGraph(tOffset mode, int offsetparam) {
            try {
                int offset = 0;
                int localoffset;
                IntPtr hdc = IntPtr.Zero;
                if ((m_plotrect.Width > 0) && (m_plotrect.Height > 0)) {
                    if (!m_startPoint) {
                        // A NaN carry, for example after m_xmul was computed from an empty plot,
                        // is reset so later steps are not lost to NaN arithmetic.
                        if (Single.IsNaN(m_accumOffset)) {
                            m_accumOffset = 0;
                        }
                        // Example: width 100 with 41 points gives m_xmul 2.5. The carry runs 2.5,
                        // giving step 2 with 0.5 left, then 3.0, giving step 3 with 0 left, so
                        // steps alternate 2 and 3 and average 2.5.
                        m_accumOffset += m_xmul;
                        if (m_accumOffset >= 1) {
                            offset = (int)(m_accumOffset);
                            m_accumOffset -= offset;
                        }
                        // In OffsetParam mode the scroll also covers the steps of earlier rows in
                        // the batch, which AddPointInt passes in offsetparam.
                        localoffset = (mode == tOffset.OffsetEnable) ? offset : offset + offsetparam;
                        if ((localoffset > 0) && ((mode == tOffset.OffsetEnable) || (mode == tOffset.OffsetParam))) {
                            Graphics gout = m_plotdcw.Graphics;
                            Rectangle clearRect = new Rectangle();
                            try {
                                hdc = gout.GetHdc();
                                clearRect.X = m_plotrect.X + m_plotrect.Width - localoffset;
                                clearRect.Y = m_plotrect.Y;
                                clearRect.Width = localoffset; 
                                clearRect.Height = m_plotrect.Height;
                                // Copies the buffer onto itself shifted left by localoffset
                                // pixels, moving old curves toward the left edge.
                                Win32.BitBlt(hdc, 0, 0, m_plotrect.Width, m_plotrect.Height, hdc, localoffset, 0, Win32.SRCCOPY);
                            } catch (Exception e) {
                                AddLog(e);
                            } finally {
                                try {
                                    if (hdc != IntPtr.Zero) {
                                        gout.ReleaseHdc(hdc);
                                    }
                                } catch(Exception e) {
                                    AddLog(e);
                                }
                            }
                            try {
                                // Paints the right-hand strip exposed by the scroll with the
                                // background, so new segments are drawn onto a clear area.
                                if (clearRect.Height != 0) {
                                    gout.FillRectangle(m_bgBrush, clearRect);
                                }
                            } catch(Exception e) {
                                AddLog(e);
                            }
                        }
                    } else {
                        m_startPoint = false;
                    }
                }
                return offset;
            } catch (Exception e) {
                AddLog(e);
            }
            return 0;
        }

        /// <summary>
        /// Draws one sample of one group by calling PaintPoint for each enabled curve. It returns
        /// false when the plot area is empty or the properties array does not match the curve
        /// count.
        /// </summary>
        private bool PaintGroupPoint(PointsData value, PointsData prevValue, CurveDataProperties[] properties, float min, float max, float range, int offset, int startoffset) {
            try {
                if ((m_plotrect.Width > 0) && (m_plotrect.Height > 0)) {
                    bool label1 = value.Label1;
                    bool label2 = value.Label2;
                    // A pending not-valid marker from an earlier zero-width step applies to this
                    // sample as well.
                    bool notvalid = value.NotValid || m_notvalid;
                    int curvescount = PointsData.GetCurvesCnt();
                    if (properties.Length == curvescount) {
                        for (int i = 0; i < curvescount; i++) {
                            if (properties[i].Enable) {
                                PointData data = value.GetData(i);
                                PointData prevData = (prevValue != null) ? prevValue.GetData(i) : null;
                                PaintPoint(data, prevData, properties[i], min, max, range, offset, startoffset, label1, label2, notvalid);
                                // Label markers and the not-valid overlay are passed only with the
                                // first enabled curve, so each full-height marker is drawn once
                                // per group sample.
                                label1 = false;
                                label2 = false;
                            }
                        }
                        return true;
                    }
                }
                return false;
            } catch (Exception e) {
                AddLog(e);
            }
            return false;
        }

        /// <summary>
        /// Draws a segment from the previous value to the current one. The current point sits
        /// startoffset pixels left of the plot's right edge and the previous point a further offset
        /// to its left; each y value is scaled into the plot height.
        /// </summary>
        private void PaintPoint(PointData data, PointData prevData, CurveDataProperties prop, float min, float max, float range, int offset, int startoffset, bool label1, bool label2, bool notvalid) {
            try {
                if ((m_plotrect.Width > 0) && (m_plotrect.Height > 0)) {
                    bool notempty = true;
                    Point[] points = new Point[2];
                    int x; int y;
                    PointData d;
                    for (int i = 0; i < 2; i++) {
                        d = (i == 0) ? data : prevData;
                        x = m_plotrect.X + m_plotrect.Width - 1 - startoffset;
                        // The current value is always scaled. The previous value is scaled only if
                        // it exists; otherwise the segment is skipped and its y copies the current
                        // point.
                        if (((i == 0) || ((i != 0) && (d != null)))) {
                            if ((range != 0) && (!Single.IsNaN(d.Val))) {
                                // Example: plot Y 10, height 100, min 0, range 10, YOffset 0 and
                                // value 5 give y = 10 + 100 - (int)(50 + 0.5) = 60. A zero range
                                // or a NaN value suppresses the segment.
                                y = m_plotrect.Y + m_plotrect.Height - (int)(((d.Val - min + prop.YOffset) * m_plotrect.Height / range) + 0.5f);
                            } else {
                                notempty = false;
                                y = 0;
                            }
                        } else {
                            notempty = false;
                            y = points[0].Y;
                        }
                        if (i != 0) {
                            x -= offset;
                        }
                        points[i] = new Point(x, y);
                    }
                    Graphics gpl = m_plotdcw.Graphics;
                    if (notvalid) {
                        // The overlay spans from the previous x to the current x. When that span
                        // is zero, the marker is kept in m_notvalid for the next sample.
                        if (points[0].X - points[1].X > 0) {
                            gpl.FillRectangle(m_notValidBrush, points[1].X, m_plotrect.Y, points[0].X - points[1].X, m_plotrect.Y + m_plotrect.Height - 1);
                            m_notvalid = false;
                        } else {
                            m_notvalid = true;
                        }
                    }
                    // Full-height vertical markers at the current x, in their own pens.
                    if (label1) {
                        gpl.DrawLine(m_labelPen1, new Point(points[0].X, m_plotrect.Y), new Point(points[0].X, m_plotrect.Y + m_plotrect.Height - 1));
                    }                    
                    if (label2) {
                        gpl.DrawLine(m_labelPen2, new Point(points[0].X, m_plotrect.Y), new Point(points[0].X, m_plotrect.Y + m_plotrect.Height - 1));
                    }                    
                    if (notempty) {
                        gpl.DrawLine(prop.Pen, points[1], points[0]);
                    }
                }
            } catch (Exception e) {
                AddLog(e);
            }
        }

        /// <summary>
        /// Spreads the window so that m_maxPoints samples with m_maxPoints - 1 steps span the plot
        /// width. Example: width 300 and 40 points give about 7.69 pixels per step. A non-positive
        /// point count yields 0.
        /// </summary>
        private void CalcXMul() {
            try {
                if (m_maxPoints > 0) {
                    m_xmul = (float)m_plotrect.Width / (float)(m_maxPoints - (1));
                } else
                    m_xmul = 0;
            } catch (Exception e) {
                AddLog(e);
            }
        }

        /// <summary>
        /// Computes all layout rectangles from the client size, fonts, ranges and visibility flags,
        /// reallocates buffers whose rectangles changed, and returns true if any rectangle moved or
        /// resized. Order matters: the legends are measured before the footer, whose height they
        /// set, and the boxes and legend alignment are done after the plot rectangle is known.
        /// </summary>
        private bool CalcGeometric() {
            try {
                bool changes = false;
                Size minmaxsize_l;
                Size minmaxsize_r;
                int legendHeight = 0;

                // The old rectangles are kept to detect changes; only a change triggers buffer
                // reallocation, repaint flags and a new pixel step.
                Rectangle oldrect_clientrect = m_clientrect;
                Rectangle oldrect_headerrect = m_headerrect;
                Rectangle oldrect_footerrect = m_footerrect;
                Rectangle oldrect_leftrect = m_leftrect;
                Rectangle oldrect_rightrect = m_rightrect;
                Rectangle oldrect_plotrect = m_plotrect;

                m_clientrect = this.ClientRectangle;
                // Formats and measures the min, max and midpoint labels of both groups; the widest
                // label sets each side column's width.
                minmaxsize_l = CalcMinMaxSizes(m_dataArray[0].MinValue, m_dataArray[0].MaxValue, m_minMaxStrValues_L, m_minMaxSizes_L);
                minmaxsize_r = CalcMinMaxSizes(m_dataArray[1].MinValue, m_dataArray[1].MaxValue, m_minMaxStrValues_R, m_minMaxSizes_R);

                if (m_headerVisible) {
                    m_headerrect.X = 0;
                    m_headerrect.Y = 0;
                    m_headerrect.Width = m_clientrect.Width;
                    // Header height is one measured text line plus 4 pixels.
                    m_headerrect.Height = TextRenderer.MeasureText("ABC", m_headerTextFont).Height + 4;
                    if (m_headerrect.Width < 0)
                        m_headerrect.Width = 0;
                    if (m_headerrect.Height < 0)
                        m_headerrect.Height = 0;
                } else {
                    m_headerrect.Width = 0;
                    m_headerrect.Height = 0;
                }

                // Legend layout depends on the column widths, and its height becomes the footer
                // height.
                legendHeight = CalcLegends(minmaxsize_l.Width, minmaxsize_r.Width);

                if (m_footerVisible) {
                    m_footerrect.X = 0;
                    // Example: client height 121 with a 23-pixel legend block puts the footer at Y
                    // 98.
                    m_footerrect.Y = m_clientrect.Height - legendHeight;
                    m_footerrect.Width = m_clientrect.Width;
                    m_footerrect.Height = legendHeight;
                    if (m_footerrect.Width < 0)
                        m_footerrect.Width = 0;
                    if (m_footerrect.Height < 0)
                        m_footerrect.Height = 0;
                } else {
                    m_footerrect.Width = 0;
                    m_footerrect.Height = 0;
                }

                if (m_leftVisible) {
                    m_leftrect.X = 0;
                    // Side columns sit between the header and the footer. Example: height 121,
                    // header 24 and footer 23 give a column at Y 24 that is 74 pixels tall.
                    m_leftrect.Y = m_headerVisible ? m_headerrect.Height : 0;
                    m_leftrect.Width = minmaxsize_l.Width + m_minMaxOffsetXNear + m_minMaxOffsetXFar;
                    m_leftrect.Height = m_clientrect.Height;
                    if (m_headerVisible)
                        m_leftrect.Height -= m_headerrect.Height;
                    if (m_footerVisible)
                        m_leftrect.Height -= m_footerrect.Height;
                    if (m_leftrect.Width < 0)
                        m_leftrect.Width = 0;
                    if (m_leftrect.Height < 0)
                        m_leftrect.Height = 0;
                } else {
                    m_leftrect.Width = 0;
                    m_leftrect.Height = 0;
                }

                if (m_rightVisible) {
                    // The right column is anchored to the client's right edge by its own width.
                    m_rightrect.X = m_clientrect.Width - minmaxsize_r.Width - m_minMaxOffsetXNear - m_minMaxOffsetXFar;
                    m_rightrect.Y = m_headerVisible ? m_headerrect.Height : 0;
                    m_rightrect.Width = minmaxsize_r.Width + m_minMaxOffsetXNear + m_minMaxOffsetXFar;
                    m_rightrect.Height = m_clientrect.Height;
                    if (m_headerVisible)
                        m_rightrect.Height -= m_headerrect.Height;
                    if (m_footerVisible)
                        m_rightrect.Height -= m_footerrect.Height;
                    if (m_rightrect.Width < 0)
                        m_rightrect.Width = 0;
                    if (m_rightrect.Height < 0)
                        m_rightrect.Height = 0;
                } else {
                    m_rightrect.Width = 0;
                    m_rightrect.Height = 0;
                }

                // The plot takes what remains between the columns, header and footer.
                m_plotrect.X = m_leftVisible ? m_leftrect.Width : 0;
                m_plotrect.Y = m_headerVisible ? m_headerrect.Height : 0;
                m_plotrect.Width = m_clientrect.Width;
                if (m_leftVisible)
                    m_plotrect.Width -= m_leftrect.Width;
                if (m_rightVisible)
                    m_plotrect.Width -= m_rightrect.Width;
                m_plotrect.Height = m_clientrect.Height;
                if (m_headerVisible)
                    m_plotrect.Height -= m_headerrect.Height;
                if (m_footerVisible)
                    m_plotrect.Height -= m_footerrect.Height;

                if (m_headerVisible || m_footerVisible || m_leftVisible || m_rightVisible) {
                    // A 3-pixel inset leaves room for the border RepaintClient draws one pixel
                    // outside the plot rectangle.
                    m_plotrect.Inflate(-3, -3);
                }

                if (m_plotrect.Width < 0)
                    m_plotrect.Width = 0;
                if (m_plotrect.Height < 0)
                    m_plotrect.Height = 0;

                // A new client buffer is allocated only for a non-empty client rectangle, but the
                // change is recorded either way.
                if (oldrect_clientrect != m_clientrect) {
                    if ((m_clientrect.Width > 0) && (m_clientrect.Height > 0)) {
                        if (m_clientdc != null) {
                            m_clientdc.Dispose();
                        }
                        m_clientdc = m_context.Allocate(this.CreateGraphics(), m_clientrect);
                    }
                    changes = true;
                }

                if (oldrect_headerrect != m_headerrect)
                    changes = true;
                if (oldrect_footerrect != m_footerrect)
                    changes = true;
                if (oldrect_leftrect != m_leftrect)
                    changes = true;
                if (oldrect_rightrect != m_rightrect)
                    changes = true;

                // Both plot buffers are replaced together, and m_plotdcready is cleared, so the
                // empty new buffer is not shown until RepaintPlot fills it.
                if (oldrect_plotrect != m_plotrect) {
                    if ((m_plotrect.Width > 0) && (m_plotrect.Height > 0)) {
                        if (m_plotdcw != null) {
                            m_plotdcw.Dispose();
                        }
                        m_plotdcw = m_context.Allocate(this.CreateGraphics(), m_plotrect);
                        if (m_plotdcs != null) {
                            m_plotdcs.Dispose();
                        }
                        m_plotdcs = m_context.Allocate(this.CreateGraphics(), m_plotrect);
                        m_plotdcready = false;
                    }
                    changes = true;
                }

                // Boxes and legend alignment are recomputed on every call because they depend on
                // the plot rectangle even when nothing else changed.
                CalcCurrentPosition();
                AlignLegends();

                if (changes) {
                    m_repaintClient = true;
                    m_repaintPlot = true;
                    CalcXMul();
                }
                return changes;
            } catch (Exception e) {
                AddLog(e);
            }
            return false;
        }

        /// <summary>
        /// Stacks a current-value box for each curve with Current set, near the top of the plot:
        /// group 0 along the left edge and group 1 along the right edge. Example: font height 13
        /// and plot Y 30 give boxes at Y 35 and 55, each 15 pixels tall.
        /// </summary>
        private void CalcCurrentPosition() {
            try {
                Rectangle[] currentRect = null;
                int height = TextRenderer.MeasureText("ABC", m_minMaxFont).Height;
                int x = 5;
                int y = 5;
                int offsety = 5;
                int tOffSet;
                int offset;
                CurveDataProperties prop;

                for (int i = 0; i < m_dataArray.Length; i++) {
                    tOffSet = y;
                    offset = 0;
                    currentRect = (i == 0) ? m_currentRect_L : m_currentRect_R;
                    for (int j = 0; j < PointsData.GetCurvesCnt(); j++) {
                        prop = m_dataArray[i].GetProperties(j);
                        if (prop.Current) {
                            offset = m_currentWidth;
                            // Left boxes start 5 pixels inside the plot; right boxes end 5 pixels
                            // inside its right edge, counting the 2-pixel outline.
                            currentRect[j].X = (i == 0) ? (m_plotrect.X + x) : (m_plotrect.X + m_plotrect.Width - x - offset - 1);
                            currentRect[j].Y = m_plotrect.Y + tOffSet;
                            currentRect[j].Width = offset + 2;
                            currentRect[j].Height = height + 2;
                            // Each box advances the next one by its height plus a 5-pixel gap.
                            tOffSet += (currentRect[j].Height + offsety);
                            // A box with a negative position or size is collapsed to zero, which
                            // hides it from painting clicks via the size checks in the mouse
                            // handler.
                            if ((currentRect[j].X < 0) || (currentRect[j].Y < 0) || (currentRect[j].Width < 0) || (currentRect[j].Height < 0)) {
                                currentRect[j].Width = 0;
                                currentRect[j].Height = 0;
                            }
                        }
                    }
                }
            } catch (Exception e) {
                AddLog(e);
            }
        }

        /// <summary>
        /// Flows legend entries left to right between the side columns, wrapping to a new row on
        /// overflow, and returns the block height. Entries are shown for curves that are enabled or
        /// current and have Legend set, and only while the footer is visible; all others get an
        /// empty slot.
        /// </summary>
        private int CalcLegends(int leftWidth, int rightWidth) {
            int j, i;
            int tOffSetX, tOffSetY;
            int curveindex;
            int offsetY;
            int offsetCenterVert, offsetCenterHor;
            Rectangle client;
            Size sizes;
            CurveDataProperties prop;
            int legendHeight;

            try {
                offsetY = 5;
                tOffSetX = 0;
                tOffSetY = 0;
                curveindex = 0;
                offsetCenterVert = 2;
                offsetCenterHor = 2;
                client = new Rectangle();
                client.X = m_leftVisible ? leftWidth : 0;
                client.Width = this.ClientRectangle.Width;
                if(m_leftVisible)
                    client.Width -= leftWidth;
                if(m_rightVisible)
                    client.Width -= rightWidth;
                if (client.Width < 0)
                    client.Width = 0;

                for (j = 0; j < m_dataArray.Length; j++) {
                    for (i = 0; i < PointsData.GetCurvesCnt(); i++) {
                        // Flat slot index. For example, curve 2 of group 1 is slot curve count +
                        // 2.
                        curveindex = j * PointsData.GetCurvesCnt() + i;
                        prop = m_dataArray[j].GetProperties(i);
                        if ((prop.Enable) || (prop.Current)) {
                            if (prop.Legend && m_footerVisible) {
                                sizes = TextRenderer.MeasureText(prop.Name, m_minMaxFont);
                                m_legendRect[curveindex].X = client.X + tOffSetX;
                                m_legendRect[curveindex].Y = offsetY + tOffSetY;
                                // Entry width is text width plus a square swatch as wide as the
                                // text height plus m_colorXsize. Example: text 40 × 13 with
                                // m_colorXsize 2 gives 55.
                                m_legendRect[curveindex].Width = sizes.Width + sizes.Height + m_colorXsize;
                                m_legendRect[curveindex].Height = sizes.Height;
                                // If the entry fits, the next one starts 2 pixels after it;
                                // otherwise it moves to the start of a new row 2 pixels lower.
                                if ((m_legendRect[curveindex].X + m_legendRect[curveindex].Width) <= (client.X + client.Width)) {
                                    tOffSetX += (m_legendRect[curveindex].Width + offsetCenterVert);
                                } else {
                                    tOffSetX = 0;
                                    tOffSetY += (m_legendRect[curveindex].Height + offsetCenterHor);
                                    m_legendRect[curveindex].X = client.X + tOffSetX;
                                    m_legendRect[curveindex].Y = offsetY + tOffSetY;
                                    tOffSetX += (m_legendRect[curveindex].Width + offsetCenterVert);
                                }
                                continue;
                            }
                        }
                        m_legendRect[curveindex].X = 0;
                        m_legendRect[curveindex].Y = 0;
                        m_legendRect[curveindex].Width = 0;
                        m_legendRect[curveindex].Height = 0;
                    }
                }
                // Height is the lowest entry bottom plus the 5-pixel margin. Example: one row at Y
                // 5 with height 13 gives 5 + 13 + 5 = 23; with no visible entries it is 0.
                legendHeight = 0;
                for (i = 0; i < m_legendRect.Length; i++) {
                    tOffSetY = m_legendRect[i].Height > 0 ? m_legendRect[i].Y + m_legendRect[i].Height + offsetY : 0;
                    if (tOffSetY > legendHeight)
                        legendHeight = tOffSetY;
                }
                return legendHeight;
            } catch (Exception e) {
                AddLog(e);
            }
            return 0;
        }

        /// <summary>
        /// Centres each legend row horizontally. It scans slots from startLegend, gathers entries
        /// sharing the first visible entry's Y into a run, and stops at the first entry on another
        /// row or at the last slot. It then shifts the run and restarts the scan at the entry that
        /// began the next row.
        /// </summary>
        private void AlignLegends() {
            int i;
            int startLegend = 0;
            int rowjumpcnt = 0;
            int legendindex = 0;
            int rowoffst;
            int elemstartx = 0, elemtop = 0;
            int elemstartjump = 0, elemendjump = 0;
            try {
                while (startLegend < m_legendRect.Length) {
                    rowjumpcnt = 0;
                    elemstartx = 0;
                    elemtop = 0;
                    elemstartjump = 0;
                    legendindex = 0;
                    for (i = startLegend; i < m_legendRect.Length; i++) {
                        if ((m_legendRect[i].Width != 0) && (m_legendRect[i].Height != 0)) {
                            // The first visible entry of a run fixes the row's left edge and Y.
                            if (elemstartjump == 0) {
                                elemstartx = m_legendRect[i].X;
                                elemtop = m_legendRect[i].Y;
                                elemstartjump++;
                            }
                            if (elemtop == m_legendRect[i].Y) {
                                // elemendjump holds the right edge of the row so far.
                                elemendjump = m_legendRect[i].X + m_legendRect[i].Width;
                                startLegend++;
                                legendindex++;
                            } else {
                                // An entry on the next row ends the run without being consumed, so
                                // the following pass starts with it.
                                rowjumpcnt++;
                            }
                        } else {
                            // Empty slots are consumed into the current run but are skipped by the
                            // shift below.
                            startLegend++;
                            legendindex++;
                        }
                        if ((rowjumpcnt > 0) || (i == (m_legendRect.Length - 1))) {
                            // Shift by half the unused plot width. Example: plot width 200 and a
                            // row spanning X 40 to 150 (width 110) move every entry of the row
                            // right by 45.
                            rowoffst = (m_plotrect.Width - (elemendjump - elemstartx)) / 2;
                            for (int ii = 0; ii < legendindex; ii++) {
                                if ((m_legendRect[startLegend - legendindex + ii].Width != 0) && (m_legendRect[startLegend - legendindex + ii].Height != 0)) {
                                    m_legendRect[startLegend - legendindex + ii].X += rowoffst;
                                }
                            }
                            break;
                        }
                    }
                }
            } catch (Exception e) {
                AddLog(e);
            }
        }

        /// <summary>
        /// Draws the latest value of each current curve in its box, or "---" when the group has no
        /// samples or the value is NaN. It is drawn straight onto the screen graphics after the
        /// plot buffer, so the boxes are never scrolled.
        /// </summary>
        private void PaintCurrent(Graphics g) {
            try {
                int count;
                string curval;
                Rectangle[] currentRect = null;
                PointsData last = null;
                StringFormat f = new StringFormat();
                f.LineAlignment = StringAlignment.Center;
                f.Alignment = StringAlignment.Center;
                // Clipping keeps boxes from spilling into the side columns or the footer when the
                // plot is small.
                g.SetClip(m_plotrect);
                for (int j = 0; j < m_dataArray.Length; j++) {
                    currentRect = (j == 0) ? m_currentRect_L : m_currentRect_R;
                    count = m_dataArray[j].GetCount();
                    last = (count > 0) ? m_dataArray[j].GetAt(count - 1) : null;
                    for (int i = 0; i < PointsData.GetCurvesCnt(); i++) {
                        CurveDataProperties prop = m_dataArray[j].GetProperties(i);
                        if (prop.Current) {
                            if (last != null) {
                                if (!Single.IsNaN(last.GetData(i).Val)) {
                                    curval = last.GetData(i).Val.ToString(m_currentFormat);
                                } else {
                                    curval = "---";
                                }
                            } else {
                                curval = "---";
                            }
                            // Below alpha 250 the box background is see-through, so the curves
                            // show behind the value.
                            g.FillRectangle(m_currentOpaque < 250 ? m_bgBrushTransparent : m_bgBrush, currentRect[i]);
                            g.DrawString(curval, m_minMaxFont, m_minMaxBrush, currentRect[i], f);
                            PaintRect(g, prop.CurrentPen, currentRect[i]);
                        }
                    }
                }
                g.ResetClip();
            } catch (Exception e) {
                AddLog(e);
            }
        }

        /// <summary>
        /// Three dotted lines at a quarter, half and three quarters of the plot height. Example: Y
        /// 10 and height 100 give lines at 35, 60 and 85. They are drawn on every paint, on top of
        /// the plot buffer.
        /// </summary>
        private void PaintGrid(Graphics g) {
            try {
                g.DrawLine(m_gridPenDash, m_plotrect.X, m_plotrect.Y + m_plotrect.Height / 2, m_plotrect.X + m_plotrect.Width - 1, m_plotrect.Y + m_plotrect.Height / 2);
                g.DrawLine(m_gridPenDash, m_plotrect.X, m_plotrect.Y + m_plotrect.Height / 2 - m_plotrect.Height / 4, m_plotrect.X + m_plotrect.Width - 1, m_plotrect.Y + m_plotrect.Height / 2 - m_plotrect.Height / 4);
                g.DrawLine(m_gridPenDash, m_plotrect.X, m_plotrect.Y + m_plotrect.Height / 2 + m_plotrect.Height / 4, m_plotrect.X + m_plotrect.Width - 1, m_plotrect.Y + m_plotrect.Height / 2 + m_plotrect.Height / 4);
            } catch (Exception e) {
                AddLog(e);
            }
        }

        /// <summary>
        /// Draws each legend entry as a colour swatch on the left and the curve name right-aligned
        /// after it. It uses the same visibility test as CalcLegends, so the slots computed there
        /// line up.
        /// </summary>
        private void PaintLegends(Graphics g) {
            try {
                Rectangle legend;
                if (m_footerVisible) {
                    int curvesindex = 0;
                    StringFormat f = new StringFormat();
                    f.LineAlignment = StringAlignment.Center;
                    f.Alignment = StringAlignment.Far;
                    Rectangle tmp;
                    for (int j = 0; j < m_dataArray.Length; j++) {
                        for (int i = 0; i < PointsData.GetCurvesCnt(); i++) {
                            curvesindex = j * PointsData.GetCurvesCnt() + i;
                            CurveDataProperties prop = m_dataArray[j].GetProperties(i);
                            if ((prop.Enable) || (prop.Current)) {
                                if (prop.Legend) {
                                    legend = m_legendRect[curvesindex];
                                    // Legend Y values are relative to the footer, so the footer
                                    // top is added here.
                                    legend.Y += m_footerrect.Y;
                                    tmp = legend;
                                    // The swatch is a square as wide as the entry is tall, inset
                                    // by 2 pixels on every side.
                                    tmp.Width = tmp.Height;
                                    tmp.Inflate(-2, -2);
                                    g.FillRectangle(prop.Brush, tmp);
                                    g.DrawString(prop.Name, m_minMaxFont, m_minMaxBrush, legend, f);
                                    if (m_drawRects) {
                                        PaintRect(g, Pens.Red, legend);
                                    }
                                }
                            }
                        }
                    }
                }
            } catch (Exception e) {
                AddLog(e);
            }
        }

        /// <summary>
        /// Formats max, min and midpoint with m_currentFormat into strValues[0..2], measures them,
        /// widens all three to the widest, and returns that width with the first label's height.
        /// Example: min 0 and max 10 give "10", "0" and "5".
        /// </summary>
        private Size CalcMinMaxSizes(float min, float max, string[] strValues, Size[] sizes) {
            int i, maxwidth;
            string format;
            Size ret;
            try {
                format = this.m_currentFormat;
                strValues[0] = max.ToString(format);
                strValues[1] = min.ToString(format);
                strValues[2] = (min + (max - min) / 2.0f).ToString(format);
                for (i = 0; i < 3; i++) {
                    sizes[i] = TextRenderer.MeasureText(strValues[i], m_minMaxFont);
                }
                maxwidth = Math.Max(sizes[0].Width, sizes[1].Width);
                maxwidth = Math.Max(sizes[2].Width, maxwidth);
                for (i = 0; i < 3; i++) {
                    sizes[i].Width = maxwidth;
                }
                ret = new Size(maxwidth, sizes[0].Height);
                return ret;
            } catch (Exception e) {
                AddLog(e);
            }
            return new Size();
        }

        /// <summary>
        /// One is subtracted from the width and height because DrawRectangle draws through X +
        /// Width, so the outline stays within rect.
        /// </summary>
        private void PaintRect(Graphics g, Pen pen, Rectangle rect) {
            try {
                g.DrawRectangle(pen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
            } catch (Exception e) {
                AddLog(e);
            }
        }

        /// <summary>
        /// Consumes the dirty flags and composes the screen image. The client buffer (background,
        /// border, labels, header, legends) is rendered first, then the plot buffer over it, then
        /// the grid, current-value boxes and sprites drawn directly each time.
        /// </summary>
        private void Oscill_Paint(object sender, PaintEventArgs e) {
            try {
                Graphics g = e.Graphics;
                if (m_repaintClient) {
                    m_repaintClient = false;
                    RepaintClient();
                }
                // The client buffer is rendered even when nothing changed, because the screen
                // graphics start empty on each paint.
                m_clientdc.Render(g);
                if (m_repaintPlot) {
                    m_repaintPlot = false;
                    if (RepaintPlot()) {
                        m_plotdcready = true;
                    }
                }
                // If RepaintPlot could not draw, for example with an empty plot area, a previously
                // filled buffer still shows while m_plotdcready remains true.
                if (m_plotdcready) {
                    m_plotdcw.Render(g);
                }
                PaintGrid(g);
                PaintCurrent(g);
                PaintSprites(g);
            } catch (Exception exc) {
                AddLog(exc);
            }
        }

        /// <summary>
        /// Redraws the static parts into the client buffer: background, optional selection frame,
        /// optional layout outlines, plot border, side labels, header and legends.
        /// </summary>
        private void RepaintClient() {
            try {
                Rectangle rectgrid = m_plotrect;
                Graphics g = m_clientdc.Graphics;
                if ((m_clientrect.Width > 0) && (m_clientrect.Height > 0)) {
                    g.FillRectangle(m_bgBrush, m_clientrect);
                    if (m_selectFrame) {
                        PaintRect(g, m_selectFramePen, m_clientrect);
                    }
                    if (m_drawRects) {
                        PaintRect(g, Pens.Red, m_headerrect);
                        PaintRect(g, Pens.Green, m_footerrect);
                        PaintRect(g, Pens.Blue, m_leftrect);
                        PaintRect(g, Pens.Yellow, m_rightrect);
                        PaintRect(g, Pens.Violet, m_plotrect);
                    }
                    // The border is drawn one pixel outside the plot rectangle, within the 3-pixel
                    // inset from CalcGeometric, so the plot buffer does not cover it.
                    rectgrid.Inflate(1, 1);
                    PaintRect(g, m_gridPen, rectgrid);
                    RepainLeft(g);
                    RepainRight(g);
                    RepaintHeader(g);
                    PaintLegends(g);
                }
            } catch (Exception e) {
                AddLog(e);
            }
        }

        /// <summary>
        /// Draws group 0's max at the top, min at the bottom and midpoint at the vertical centre of
        /// the left column.
        /// </summary>
        private void RepainLeft(Graphics g) {
            try {
                int i;
                Rectangle[] rects = new Rectangle[3];
                if ((m_leftrect.Width > 0) && (m_leftrect.Height > 0)) {
                    StringFormat f = new StringFormat();
                    // Far alignment pushes the numbers against the plot side; combined with equal
                    // cell widths, the labels line up on their right edges.
                    f.Alignment = StringAlignment.Far;
                    rects[0] = new Rectangle(m_leftrect.X + m_minMaxOffsetXFar, m_leftrect.Y + m_minMaxOffsetY, m_minMaxSizes_L[0].Width, m_minMaxSizes_L[0].Height);
                    // The bottom label sits m_minMaxOffsetY plus one pixel above the column
                    // bottom.
                    rects[1] = new Rectangle(m_leftrect.X + m_minMaxOffsetXFar, m_leftrect.Y + m_leftrect.Height - m_minMaxSizes_L[1].Height - m_minMaxOffsetY - 1, m_minMaxSizes_L[1].Width, m_minMaxSizes_L[1].Height);
                    rects[2] = new Rectangle(m_leftrect.X + m_minMaxOffsetXFar, m_leftrect.Y + m_leftrect.Height / 2 - m_minMaxSizes_L[2].Height / 2, m_minMaxSizes_L[2].Width, m_minMaxSizes_L[2].Height);
                    for (i = 0; i < rects.Length; i++) {
                        g.DrawString(this.m_minMaxStrValues_L[i], m_minMaxFont, m_minMaxBrush, rects[i], f);
                        if (m_drawRects) {
                            PaintRect(g, Pens.Red, rects[i]);
                        }
                    }
                }
            } catch (Exception e) {
                AddLog(e);
            }
        }

        /// <summary>
        /// Same layout as RepainLeft for group 1, left-aligned in the right column so the labels
        /// sit against the plot side.
        /// </summary>
        private void RepainRight(Graphics g) {
            try {
                int i;
                Rectangle[] rects = new Rectangle[3];
                if ((m_rightrect.Width > 0) && (m_rightrect.Height > 0)) {
                    StringFormat f = new StringFormat();
                    f.Alignment = StringAlignment.Near;
                    rects[0] = new Rectangle(m_rightrect.X + m_minMaxOffsetXNear, m_rightrect.Y + m_minMaxOffsetY, m_minMaxSizes_R[0].Width, m_minMaxSizes_R[0].Height);
                    rects[1] = new Rectangle(m_rightrect.X + m_minMaxOffsetXNear, m_rightrect.Y + m_rightrect.Height - m_minMaxSizes_R[1].Height - m_minMaxOffsetY - 1, m_minMaxSizes_R[1].Width, m_minMaxSizes_R[1].Height);
                    rects[2] = new Rectangle(m_rightrect.X + m_minMaxOffsetXNear, m_rightrect.Y + m_rightrect.Height / 2 - m_minMaxSizes_R[2].Height / 2, m_minMaxSizes_R[2].Width, m_minMaxSizes_R[2].Height);
                    for (i = 0; i < rects.Length; i++) {
                        g.DrawString(this.m_minMaxStrValues_R[i], m_minMaxFont, m_minMaxBrush, rects[i], f);
                        if (m_drawRects) {
                            PaintRect(g, Pens.Red, rects[i]);
                        }
                    }
                }
            } catch (Exception e) {
                AddLog(e);
            }
        }

        /// <summary>
        /// Draws the title centred in the header only when the header is visible, has size and the
        /// text is not empty.
        /// </summary>
        private void RepaintHeader(Graphics g) {
            try {
                if ((m_headerVisible) && (m_headerrect.Width > 0) && (m_headerrect.Height > 0)) {
                    if (m_headerText != "") {
                        StringFormat f = new StringFormat();
                        f.LineAlignment = StringAlignment.Center;
                        f.Alignment = StringAlignment.Center;
                        g.DrawString(this.m_headerText, m_headerTextFont, m_headerTextBrush, m_headerrect, f);
                    }
                }
            } catch (Exception e) {
                AddLog(e);
            }
        }

        /// <summary>
        /// Positions each visible sprite with a bitmap against either the client or the plot
        /// rectangle, records the position in m_spritesRect for the mouse handlers, and draws the
        /// bitmap clipped to that base rectangle. Hidden sprites get an empty hit rectangle.
        /// </summary>
        private void PaintSprites(Graphics g) {
            try {
                Sprite sprite = null;
                Rectangle rect = new Rectangle();
                Rectangle useRect = m_plotrect;
                if (m_sprites != null) {
                    for (int i = 0; i < m_sprites.Length; i++) {
                        sprite = m_sprites[i];
                        if ((sprite.m_bmp != null) && (sprite.m_visible)) {
                            Sprite.BaseRect br = sprite.m_baseRect;
                            // BaseRect selects whether positions are measured within the whole
                            // control or only the plot area.
                            if (br == Sprite.BaseRect.clientRect) {
                                useRect = m_clientrect;
                            } else {
                                useRect = m_plotrect;
                            }
                            switch (sprite.m_align) {
                                case Sprite.Align.topLeft: {
                                    rect.X = useRect.X + sprite.m_pos.X;
                                    rect.Y = useRect.Y + sprite.m_pos.Y;
                                    rect.Width = sprite.m_bmp.Width;
                                    rect.Height = sprite.m_bmp.Height;
                                    break;
                                }
                                case Sprite.Align.topRight: {
                                    // For right alignments, m_pos.X is measured in from the right
                                    // edge to the sprite's left edge, minus one pixel.
                                    rect.X = useRect.X + useRect.Width - sprite.m_pos.X - 1;
                                    rect.Y = useRect.Y + sprite.m_pos.Y;
                                    rect.Width = sprite.m_bmp.Width;
                                    rect.Height = sprite.m_bmp.Height;
                                    break;
                                }
                                case Sprite.Align.topMiddle: {
                                    rect.X = useRect.X + useRect.Width / 2 - sprite.m_bmp.Width / 2 - 1;
                                    rect.Y = useRect.Y + sprite.m_pos.Y;
                                    rect.Width = sprite.m_bmp.Width;
                                    rect.Height = sprite.m_bmp.Height;
                                    break;
                                }
                                case Sprite.Align.bottomLeft: {
                                    rect.X = useRect.X + sprite.m_pos.X;
                                    // For bottom alignments, m_pos.Y is measured up from the
                                    // bottom edge to the sprite's top edge.
                                    rect.Y = useRect.Y + useRect.Height - sprite.m_pos.Y;
                                    rect.Width = sprite.m_bmp.Width;
                                    rect.Height = sprite.m_bmp.Height;
                                    break;
                                }
                                case Sprite.Align.bottomRight: {
                                    rect.X = useRect.X + useRect.Width - sprite.m_pos.X - 1;
                                    rect.Y = useRect.Y + useRect.Height - sprite.m_pos.Y;
                                    rect.Width = sprite.m_bmp.Width;
                                    rect.Height = sprite.m_bmp.Height;
                                    break;
                                }
                                case Sprite.Align.bottomMiddle: {
                                    rect.X = useRect.X + useRect.Width / 2 - sprite.m_bmp.Width / 2 - 1;
                                    rect.Y = useRect.Y + useRect.Height - sprite.m_pos.Y;
                                    rect.Width = sprite.m_bmp.Width;
                                    rect.Height = sprite.m_bmp.Height;
                                    break;
                                }
                                case Sprite.Align.centerMiddle: {
                                    rect.X = useRect.X + useRect.Width / 2 - sprite.m_bmp.Width / 2 - 1;
                                    rect.Y = useRect.Y + useRect.Height / 2 - sprite.m_bmp.Height / 2 - 1;
                                    rect.Width = sprite.m_bmp.Width;
                                    rect.Height = sprite.m_bmp.Height;
                                    break;
                                }
                                // An unknown alignment yields an empty rectangle, so the sprite is
                                // neither drawn nor hit-tested.
                                default: {
                                    rect.Width = 0;
                                    rect.Height = 0;
                                    break;
                                }
                            }
                            // Stored before drawing so the hit rectangle matches what was last
                            // painted.
                            m_spritesRect[i] = rect;
                            if ((rect.Width != 0) && (rect.Height != 0)) {
                                g.SetClip(useRect);
                                g.DrawImage(sprite.m_bmp, rect);
                                g.ResetClip();
                            }
                        } else {
                            m_spritesRect[i].Width = 0;
                            m_spritesRect[i].Height = 0;
                        }
                    }
                }
            } catch (Exception e) {
                AddLog(e);
            }
        }

        /// <summary>
        /// Shows a balloon 10 pixels right of and below the given point for 1500 ms; any exception
        /// is ignored.
        /// </summary>
        internal void ShowTooltip(string title, ToolTipIcon icon, string text, Point point) {
            try {
                toolTip1.ToolTipTitle = title;
                toolTip1.ToolTipIcon = icon;
                toolTip1.Show(text, this, point.X + 10, point.Y + 10, 1500);
            } catch (Exception) { }
        }

        /// <summary>
        /// Shows the curve name when the cursor is over a current-value box, and for sprites under
        /// the cursor calls their mouse-move callback and shows their tooltip. tooltipPoint records
        /// where a tooltip was last shown.
        /// </summary>
        private void Oscill_MouseMove(object sender, MouseEventArgs e) {
            try {
                Rectangle[] currentRect = null;
                for (int j = 0; j < m_dataArray.Length; j++) {
                    currentRect = (j == 0) ? m_currentRect_L : m_currentRect_R;
                    for (int i = 0; i < PointsData.GetCurvesCnt(); i++) {
                        CurveDataProperties prop = m_dataArray[j].GetProperties(i);
                        if (prop.Current) {
                            if ((currentRect[i].Width > 0) && (currentRect[i].Height > 0) &&
                                (currentRect[i].Contains(e.X, e.Y))) {
                                // No tooltip is reshown when the cursor shares either coordinate
                                // with the last tooltip point; the break leaves only this group's
                                // curve loop.
                                if ((tooltipPoint.X == e.X) || (tooltipPoint.Y == e.Y)) {
                                    break;
                                }
                                tooltipPoint.X = e.X;
                                tooltipPoint.Y = e.Y;
                                ShowTooltip("", ToolTipIcon.None, prop.Name, tooltipPoint);
                                break;
                            }
                        }
                    }
                }
                if (m_sprites != null) {
                    for (int i = 0; i < m_sprites.Length; i++) {
                        Sprite sprite = m_sprites[i];
                        if ((sprite.m_bmp != null) && (sprite.m_visible)) {
                            if (m_spritesRect[i].Contains(e.X, e.Y)) {
                                // Sprites react only when both coordinates differ from the last
                                // tooltip point.
                                if ((tooltipPoint.X != e.X) && (tooltipPoint.Y != e.Y)) {
                                    if (sprite.callOnMouseMove != null) {
                                        // The callback receives coordinates relative to the
                                        // sprite's top-left corner.
                                        sprite.callOnMouseMove(sprite, e.X - m_spritesRect[i].X, e.Y - m_spritesRect[i].Y);
                                    }
                                    if (!sprite.m_tooltipstr.Equals("")) {
                                        tooltipPoint.X = e.X;
                                        tooltipPoint.Y = e.Y;
                                        ShowTooltip(sprite.m_tooltiptitle, sprite.m_tooltipicon, sprite.m_tooltipstr, tooltipPoint);
                                    }
                                }
                            }
                        }
                    }
                }
            } catch (Exception exc) {
                AddLog(exc);
            }
        }

        /// <summary>
        /// Calls the double-click callback of every visible sprite whose last drawn rectangle
        /// contains the cursor, with coordinates relative to that sprite.
        /// </summary>
        private void Oscill_MouseDoubleClick(object sender, MouseEventArgs e) {
            try {
                if (m_sprites != null) {
                    for (int i = 0; i < m_sprites.Length; i++) {
                        Sprite sprite = m_sprites[i];
                        if ((sprite.m_bmp != null) && (sprite.m_visible)) {
                            if (m_spritesRect[i].Contains(e.X, e.Y)) {
                                if (sprite.callOnDoubleClick != null) {
                                    sprite.callOnDoubleClick(sprite, e.X - m_spritesRect[i].X, e.Y - m_spritesRect[i].Y);
                                }
                            }
                        }
                    }
                }
            } catch (Exception exc) {
                AddLog(exc);
            }
        }

        /// <summary>
        /// Disposes the designer container that owns the tooltip, then the base control.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


#region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();

            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 2500;
            this.toolTip1.InitialDelay = 500;
            this.toolTip1.ReshowDelay = 100;
            // 
            // Oscill
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "Oscill";
            this.Size = new System.Drawing.Size(317, 121);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Oscill_Paint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Oscill_MouseMove);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.Oscill_MouseDoubleClick);
            this.SizeChanged += new System.EventHandler(this.Oscill_SizeChanged);
            this.ResumeLayout(false);

        }
#endregion
    }
}
