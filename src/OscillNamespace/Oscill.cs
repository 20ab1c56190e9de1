/*
 * Draws a scrolling multi-curve chart for two groups of curves, together with axis labels, a
 * header, a legend footer, boxes showing current values and clickable bitmap sprites. AddPoint
 * batches incoming points and hands them to AddPointInt, which scrolls an off-screen plot buffer
 * left with BitBlt and draws only the new segments into it. RepaintPlot rebuilds that buffer from
 * all stored points, and RepaintClient rebuilds a second buffer holding the frame around the plot.
 * CalcGeometric lays out every rectangle and reallocates both buffers, so it must run before any
 * drawing produces output. Setters raise m_repaintClient and m_repaintPlot, and Oscill_Paint
 * consumes them: it rebuilds the buffers, renders them, then draws the grid, the current-value
 * boxes and the sprites straight onto the screen.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.ComponentModel;
using OscillNamespace_MultyLine;

namespace OscillNamespace
{	
	/// <summary>
	/// A user control holding two groups of points. Group 0 is scaled against the left axis labels
	/// and group 1 against the right ones. Every public member takes m_sync before it touches
	/// shared state.
	/// </summary>
	[ToolboxBitmap("Oscill.bmp")]
	[ToolboxItem(true)]
	class Oscill : UserControl
	{
        //------------------ Внутренняя реализация ---------------
        private const int MAX_GROUP_CNT = 2;
		/// <summary>
		/// One PointsDataArray per group. CalcGeometric reads indexes 0 and 1 directly, so
		/// MAX_GROUP_CNT must stay at least 2.
		/// </summary>
		private PointsDataArray []m_dataArray = new PointsDataArray [MAX_GROUP_CNT];
        /// <summary>
        /// Alpha values use the 0..255 Color.FromArgb scale. The CurrentOpaque and NotValidOpaque
        /// properties convert them to and from percent.
        /// </summary>
        private const int CURRENT_OPAQUE = 255;
        private int m_currentOpaque = CURRENT_OPAQUE;
        private const int NOTVALID_OPAQUE = 50;
        private int m_notValidOpaque = NOTVALID_OPAQUE;
        /// <summary>
        /// The raster operation handed to BitBlt in ShiftGraph so the pixels are copied as they
        /// are.
        /// </summary>
        private const uint SRCCOPY = 0x00CC0020;

        /// <summary>
        /// Dirty flags read and cleared by Oscill_Paint. m_repaintPlot makes it rebuild m_plotdcw
        /// from the stored points, and m_repaintClient makes it rebuild the frame in m_clientdc.
        /// </summary>
        private bool m_repaintPlot = true;
        private bool m_repaintClient = true;
        /// <summary>
        /// The lock taken by the public properties and by SetSprites, SetGroupMinMaxValue,
        /// SetCurveProperties, AddPoint and Clear. The paint, resize and mouse handlers do not take
        /// it.
        /// </summary>
        private object m_sync = new object();
        private IContainer components;
        private ToolTip toolTip1;
        /// <summary>
        /// The application-domain buffered graphics context. All three BufferedGraphics buffers are
        /// allocated from it, and Oscill_SizeChanged raises its MaximumBuffer.
        /// </summary>
        private BufferedGraphicsContext m_context;
        
        /// <summary>
        /// Selects what ShiftGraph does with its step. OffsetEnable scrolls by the step alone and
        /// OffsetParam scrolls by the step plus offsetparam. OffsetDisable only advances the
        /// fractional accumulator and moves no pixels.
        /// </summary>
        enum tOffset
        {
            OffsetEnable=0,
            OffsetDisable=1,
            OffsetParam=2
        };
		/// <summary>
		/// While true, the next ShiftGraph call returns 0 and clears the flag, so the first point
		/// of a drawing adds no horizontal step.
		/// </summary>
		private bool m_startPoint = true;
		/// <summary>
		/// Horizontal pixels per point step, set by CalcXMul from the plot width and m_maxPoints.
		/// </summary>
		private float m_xmul = 0;
		/// <summary>
		/// Fractional pixels carried between ShiftGraph calls, so steps that are not whole numbers
		/// still add up to the right total width.
		/// </summary>
		private float m_accumOffset = 0;
        /// <summary>
        /// The number of points that fit across the plot. RepaintPlot draws at most this many of
        /// the newest stored points.
        /// </summary>
        private int m_maxPoints = 0;

        private Color m_bgColor = Color.DarkGray;
        /// <summary>
        /// Two background brushes. m_bgBrush is opaque and fills the plot and the frame; the other
        /// carries m_currentOpaque alpha and is used only behind the current-value boxes.
        /// </summary>
        private Brush m_bgBrush = Brushes.DarkGray; //для сплошной закраски фона
        private Brush m_bgBrushTransparent = new SolidBrush(Color.FromArgb(CURRENT_OPAQUE,Color.DarkGray)); //с использованием прозрачности
        private Color m_gridColor = Color.White;
        private Pen m_gridPen = Pens.White;
        /// <summary>
        /// Dotted pen for the three horizontal grid lines. It is rebuilt in the constructor and in
        /// GridColor because a new Pen is solid.
        /// </summary>
        private Pen m_gridPenDash;
        private Pen m_labelPen1 = Pens.Red;
        private Pen m_labelPen2 = Pens.Green;
        /// <summary>
        /// Translucent fill for the band between two points when either is flagged not valid.
        /// </summary>
        private Brush m_notValidBrush = new SolidBrush(Color.FromArgb(NOTVALID_OPAQUE,Color.White));
        private Color m_notValidColor = Color.White;
        
        /// <summary>
        /// Set after RepaintPlot succeeds and cleared when m_plotdcw is reallocated, so
        /// Oscill_Paint never renders a fresh, empty plot buffer.
        /// </summary>
        private bool m_plotdcready = false; //картинка готова
        /// <summary>
        /// A not-valid point whose band had zero width leaves this flag set, so the band is drawn
        /// at the next point instead.
        /// </summary>
        private bool m_notvalid = false;  //переход в запрещенную зону
        /// <summary>
        /// Off-screen buffer holding the curves. ShiftGraph, PaintPoint and RepaintPlot draw into
        /// it, and Oscill_Paint renders it over the plot rectangle.
        /// </summary>
        private BufferedGraphics m_plotdcw;
        private BufferedGraphics m_plotdcs;
        
        private bool m_selectFrame = false;
        private Color m_selectFrameColor = Color.LightGreen;
        private Pen m_selectFramePen = Pens.LightGreen;
        /// <summary>
        /// Off-screen buffer covering the whole client area. RepaintClient draws the frame, labels,
        /// header and legends into it.
        /// </summary>
        private BufferedGraphics m_clientdc;

        private bool m_leftVisible = true;
        private bool m_rightVisible = true;
        private bool m_headerVisible = true;
        private bool m_footerVisible = true;
        private Rectangle m_clientrect = new Rectangle();
        private Rectangle m_headerrect = new Rectangle();
        private Rectangle m_footerrect = new Rectangle();
        private Rectangle m_leftrect = new Rectangle();
        private Rectangle m_rightrect = new Rectangle();
        private Rectangle m_plotrect = new Rectangle();
        /// <summary>
        /// Axis label texts and their measured sizes per side. Index 0 holds the maximum, 1 the
        /// minimum and 2 the midpoint, as filled by CalcMinMaxSizes.
        /// </summary>
        private String[] m_minMaxStrValues_L = new String[3];
        private String[] m_minMaxStrValues_R = new String[3];
        private Size[] m_minMaxSizes_L = new Size[3];
        private Size[] m_minMaxSizes_R = new Size[3];
        /// <summary>
        /// Pixel gaps around the axis labels. The left labels use the far offset from the control
        /// edge, the right labels use the near offset from the plot, and the column width is the
        /// label width plus both offsets.
        /// </summary>
        private int m_minMaxOffsetXNear = 1;
        private int m_minMaxOffsetXFar = 1;
        private int m_minMaxOffsetY = 0;
        private Font m_minMaxFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular);
        private Brush m_minMaxBrush = Brushes.White;
        private Color m_minMaxColor = Color.White;

        /// <summary>
        /// One current-value box per curve: _L for group 0 at the left of the plot and _R for group
        /// 1 at the right. CalcCurrentPosition fills them and the mouse handler hit-tests them.
        /// </summary>
        private Rectangle[] m_currentRect_L = new Rectangle[PointsData.GetCurvesCnt()];
        private Rectangle[] m_currentRect_R = new Rectangle[PointsData.GetCurvesCnt()];
        /// <summary>
        /// Legend rectangles for every curve of every group, indexed group * GetCurvesCnt() +
        /// curve. Their Y is relative to the footer top.
        /// </summary>
        private Rectangle[] m_legendRect = new Rectangle[PointsData.GetCurvesCnt()*MAX_GROUP_CNT];

        /// <summary>
        /// The caller's sprite array and the rectangle each sprite was last drawn in. PaintSprites
        /// fills the rectangles, and the mouse handlers hit-test against them.
        /// </summary>
        private Sprite[] m_sprites = null;
        private Rectangle[] m_spritesRect = null;
        /// <summary>
        /// Width of the text area in a current-value box. The box itself is two pixels wider.
        /// </summary>
        private int m_currentWidth = 40;
        /// <summary>
        /// Extra pixels added to each legend width beyond the colour square and the text.
        /// </summary>
        private int m_colorXsize = 2;
        private String m_headerText = "Graph name";
        private Font m_headerTextFont = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular);
        private Color m_headerTextColor = Color.White;
        private Brush m_headerTextBrush = Brushes.White;
        /// <summary>
        /// Numeric format string used for current values and axis labels. The empty default gives
        /// the plain float ToString output.
        /// </summary>
        private String m_currentFormat = "";
        /// <summary>
        /// When true, debug outlines are drawn around the layout rectangles, labels and legends.
        /// </summary>
        private bool m_drawRects = false;

        /// <summary>
        /// Points queued by AddPoint until the next flush. Each entry holds one PointsData per
        /// group.
        /// </summary>
        List<PointsData[]> _accValues = new List<PointsData[]>();
        /// <summary>
        /// Tick count of the last flush, compared with the current tick count to enforce the 100 ms
        /// batching interval.
        /// </summary>
        int _accLastTime = Environment.TickCount;
        /// <summary>
        /// True until the first flush, so the very first AddPoint is drawn at once whatever the
        /// timing.
        /// </summary>
        bool _accLastTimeEn = true;
        //------------ Служебные внутренние переменные--------
        Point tooltipPoint = new Point();

        //Инициализация элемента
        internal Oscill()
		{
            // Must run first: it creates the tooltip and wires the Paint, mouse and SizeChanged
            // handlers used by everything below.
            InitializeComponent();
            // All painting goes through Oscill_Paint with double buffering, and ResizeRedraw
            // invalidates the whole control when it is resized.
            this.SetStyle(ControlStyles.UserPaint
                | ControlStyles.ResizeRedraw
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer
                
                , true);
            this.UpdateStyles();

            // Buffers are allocated from this context in CalcGeometric, which runs from the
            // property setters called in ImitateFilling below.
            m_context = BufferedGraphicsManager.Current;

            //теперь выделяем для хранения точек данных
            for (int i = 0; i < m_dataArray.Length; i++)
            {
                // The groups must exist before ImitateFilling or any setter touches them.
                m_dataArray[i] = new PointsDataArray();
            }

            // The dash pattern alternates 1 unit drawn with 3 units skipped.
            m_gridPenDash = new Pen(m_gridColor);
            m_gridPenDash.DashStyle = DashStyle.Dash;
            m_gridPenDash.DashPattern = new float[] { 1.0F, 3.0F };

            //Тестовый пример заполнения:

            m_maxPoints = 100;
            // The assignment just above skips Alloc. Inside ImitateFilling, MaxPoints is then set
            // to 40 (20 table values times 2), which differs from 100, so the setter does allocate
            // both groups.
            ImitateFilling();
            this.Invalidate();
            
		}
        /// <summary>
        /// Disposes the designer container, which owns toolTip1, and then the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Besides the tooltip timings, this is where the control's Paint, MouseMove,
        /// MouseDoubleClick and SizeChanged events get their handlers.
        /// </summary>
        private void InitializeComponent()
        {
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
        //Имитация заполнения
        //Заполним данными имитация реальных данных:
        //линейное нарастание до 10 и спадание до 1, кривые сдвинуты по фазе
        void ImitateFilling()
        {
            int i, k;
            // Start positions into imitateArray for the three demo curves. Each curve reads its
            // own index and wraps to 0 at the end of the table, so all three trace the same
            // triangle shifted in phase.
            int[] curveIndex = new int[] { 0, 5, 10 };
            float[] imitateArray = new float[]{0,1,2,3,4,5,6,7,8,9,10,
                                                9,8,7,6,5,4,3,2,1};
            // Two entries are needed because AddPoint rejects an array whose length differs from
            // m_dataArray.Length. Only group 0 receives values.
            PointsData []pointdataarray = new PointsData[2];
            CurveDataProperties[] propertyarray = new CurveDataProperties[curveIndex.Length];

            try
            {
                for (i = 0; i < pointdataarray.Length; i++)
                {
                    pointdataarray[i] = new PointsData();
                }

                // Configures the three demo curves of group 0. With three entries only the Green,
                // Brown and BurlyWood branches run.
                for (i = 0; i < propertyarray.Length; i++)
                {
                    propertyarray[i] = new CurveDataProperties();

                    if (i == 0)
                    {
                        propertyarray[i].Color = Color.Green;
                    }
                    else if (i == 1)
                    {
                        propertyarray[i].Color = Color.Brown;
                    }
                    else if (i == 2)
                    {
                        propertyarray[i].Color = Color.BurlyWood;
                    }
                    else
                    {
                        propertyarray[i].Color = Color.Magenta;
                    }

                    propertyarray[i].Enable = true;
                    propertyarray[i].Name = string.Format("Curve {0}", i);
                    // Gives widths 1, 3 and 5 for curves 0, 1 and 2.
                    propertyarray[i].Width = i * 2 + 1;
                    // Each call recomputes the layout and current boxes, because enable, legend
                    // and name affect the footer.
                    SetCurveProperties(0, i, propertyarray[i]);
                }

                //говорим что максимум точек:
                MaxPoints = imitateArray.Length * 2;

                //второй параметр чтобы заполнить первый раз:
                SetGroupMinMaxValue(0, 0f, 10f);

                // Twenty steps. At step 0 the curves read table indexes 0, 5 and 10. At step 10
                // curve 2's index reaches 20, wraps to 0 and reads the value 0.
                for (i = 0; i < imitateArray.Length; i++)
                {
                    for (k = 0; k < curveIndex.Length; k++)
                    {
                        // The wrap test runs before reading, so an index never goes past the last
                        // element.
                        if (curveIndex[k] >= imitateArray.Length)
                        {
                            curveIndex[k] = 0;
                        }
                        // The same two PointsData objects are reused each step. AddPoint queues
                        // fresh instances filled by CopyFrom rather than these objects.
                        pointdataarray[0].GetData(k).Val = imitateArray[(curveIndex[k]++)];
                    }
                    // immediate set to true flushes each point into the plot buffer at once
                    // instead of waiting out the 100 ms batching.
                    AddPoint(pointdataarray, true);
                }
                // Prefills both buffers. An exception from either goes to the catch below.
                RepaintClient();
                RepaintPlot();
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
            
        }
        /// <summary>
        /// The body is empty, so every exception passed here is dropped and the caller continues
        /// with its fallback return value.
        /// </summary>
        void AddLog(Exception ex)
        {
        }

       

        //изменение размеров:
        void Oscill_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                // Keeps the context's maximum buffer at least as large as the client area, so the
                // buffers Allocate creates for it fit within that limit.
                m_context.MaximumBuffer = new Size(this.Width + 1, this.Height + 1);
                // Recomputes every rectangle for the new size and reallocates the buffers whose
                // rectangles changed.
                CalcGeometric();
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
        }

        /// <summary>
        /// This and the four properties below return a snapshot taken under m_sync. Rectangle is a
        /// struct, so callers get a copy they cannot use to change the layout.
        /// </summary>
        [Browsable(false)]
        internal Rectangle HeaderRect
        {
            get 
            {
                Rectangle rect;
                lock (m_sync)
                {
                    rect=m_headerrect;
                }
                return rect; 
            }
        }
        /// <summary>
        /// The footer's Y is the client height minus the legend height found by CalcLegends.
        /// </summary>
        [Browsable(false)]
        internal Rectangle FooterRect
        {
            get 
            {
                Rectangle rect;
                lock (m_sync)
                {
                    rect=m_footerrect;
                }
                return rect; 
            }
        }
        /// <summary>
        /// Zero width and height when LeftVisible is false.
        /// </summary>
        [Browsable(false)]
        internal Rectangle LeftRect
        {
            get 
            {
                Rectangle rect;
                lock (m_sync)
                {
                    rect=m_leftrect;
                }
                return rect; 
            }
        }
        /// <summary>
        /// Zero width and height when RightVisible is false.
        /// </summary>
        [Browsable(false)]
        internal Rectangle RightRect
        {
            get 
            {
                Rectangle rect;
                lock (m_sync)
                {
                    rect=m_rightrect;
                }
                return rect; 
            }
        }
        /// <summary>
        /// The area the curves are drawn in, after header, footer and side columns and a 3 pixel
        /// inset.
        /// </summary>
        [Browsable(false)]
        internal Rectangle PlotRect
        {
            get 
            {
                Rectangle rect;
                lock (m_sync)
                {
                    rect=m_plotrect;
                }
                return rect; 
            }
        }
        //свойства:
        [Browsable(false)]
        internal int MaxPoints
        {
            get { int val; lock (m_sync) { val=m_maxPoints; } return val; }
            // A changed value reallocates every group's point storage and recomputes the step
            // width. Example: a 300 pixel wide plot with 101 points gives m_xmul = 300 / 100 = 3
            // pixels per point.
            set
            {
                int i;
                lock (m_sync)
                {
                    if (m_maxPoints != value)
                    {
                        try
                        {
                            m_maxPoints = value;
                           
                            for (i=0;i<m_dataArray.Length;i++)
                            {
                                // Every group is reallocated to the same capacity, which
                                // RepaintPlot relies on when it reads only group 0's count.
                                m_dataArray[i].Alloc(m_maxPoints);
                            }
                            
                            CalcXMul();
                            m_repaintPlot=true;
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        [Browsable(false)]
        internal Color BgColor
        {
            // The transparent brush keeps the current alpha. Both flags are raised because the
            // plot background and the frame both use m_bgBrush.
            get { Color val; lock (m_sync) { val=m_bgColor; } return val; }
            set
            {
                lock (m_sync)
                {
                    if (m_bgColor != value)
                    {
                        try
                        {
                            m_bgColor = value;
                            m_bgBrush = new SolidBrush(m_bgColor);
                            m_bgBrushTransparent = new SolidBrush(Color.FromArgb(m_currentOpaque,m_bgColor));
                            m_repaintClient=true;
                            m_repaintPlot = true;
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        [Browsable(false)]
        internal Color NotValidColor
        {
            get { Color val; lock (m_sync) { val=m_notValidColor; } return val; }
            set
            {
                lock (m_sync)
                {
                    if (m_notValidColor != value)
                    {
                        try
                        {
                            m_notValidColor = value;
                            // The new colour keeps the alpha taken from NotValidOpaque.
                            m_notValidBrush = new SolidBrush(Color.FromArgb(m_notValidOpaque,m_notValidColor));
                            m_repaintClient = true;
                            m_repaintPlot = true;
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        [Browsable(false)]
        internal Color MinMaxColor
        {
            get { Color val; lock (m_sync) { val=m_minMaxColor; } return val; }
            set
            {
                lock (m_sync)
                {
                    if (m_minMaxColor != value)
                    {
                        try
                        {
                            m_minMaxColor = value;
                            // Only the frame buffer is flagged. PaintCurrent picks up the new
                            // brush on every paint anyway.
                            m_minMaxBrush = new SolidBrush(m_minMaxColor);
                            m_repaintClient = true;
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        [Browsable(false)]
        internal Font MinMaxFont
        {
            get { Font val; lock (m_sync) { val=m_minMaxFont; } return val; }
            set
            {
                lock (m_sync)
                {
                    if (m_minMaxFont != value)
                    {
                        try
                        {
                            // The font sets label widths, legend sizes and the current box height,
                            // so the layout must be recomputed.
                            m_minMaxFont = value;
                            m_repaintClient = true;
                            // CalcGeometric raises the repaint flags itself only if some rectangle
                            // moved.
                            CalcGeometric();
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        [Browsable(false)]
        internal bool LeftVisible
        {
            get { bool val; lock (m_sync) { val=m_leftVisible; } return val; }
            set
            {
                lock (m_sync)
                {
                    if (m_leftVisible != value)
                    {
                        try
                        {
                            m_leftVisible = value;
                            // Showing or hiding a column changes the plot rectangle, which
                            // reallocates the plot buffer and changes m_xmul.
                            CalcGeometric();
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        [Browsable(false)]
        internal bool RightVisible
        {
            get { bool val; lock (m_sync) { val=m_rightVisible; } return val; }
            set
            {
                lock (m_sync)
                {
                    if (m_rightVisible != value)
                    {
                        try
                        {
                            m_rightVisible = value;
                            // Same layout effect as LeftVisible, for the right label column.
                            CalcGeometric();
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        [Browsable(false)]
        internal bool HeaderVisible
        {
            get { bool val; lock (m_sync) { val=m_headerVisible; } return val; }
            set
            {
                lock (m_sync)
                {
                    if (m_headerVisible != value)
                    {
                        try
                        {
                            m_headerVisible = value;
                            // The header height is measured from HeaderTextFont, so toggling it
                            // moves the plot and both side columns.
                            CalcGeometric();
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        [Browsable(false)]
        internal bool FooterVisible
        {
            get { bool val; lock (m_sync) { val=m_footerVisible; } return val; }
            set
            {
                lock (m_sync)
                {
                    if (m_footerVisible != value)
                    {
                        try
                        {
                            m_footerVisible = value;
                            // The footer height comes from the legends, so toggling it moves the
                            // bottom of the plot and the side columns.
                            CalcGeometric();
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        [Browsable(false)]
        internal Color GridColor
        {
            get { Color val; lock (m_sync) { val=m_gridColor; } return val; }
            set
            {
                lock (m_sync)
                {
                    if (m_gridColor != value)
                    {
                        try
                        {
                            m_gridColor = value;
                            // m_gridPen draws the border around the plot inside the frame buffer,
                            // which is why only m_repaintClient is raised.
                            m_gridPen = new Pen(m_gridColor);
                            // The dotted grid is drawn on screen in every paint, so it needs no
                            // buffer rebuild.
                            m_gridPenDash = new Pen(m_gridColor);
                            m_gridPenDash.DashStyle = DashStyle.Dash;
                            m_gridPenDash.DashPattern = new float[] { 1.0F, 3.0F };
                            m_repaintClient = true;
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        [Browsable(false)]
        internal int CurrentWidth
        {
            get { int val; lock (m_sync) { val=m_currentWidth; } return val; }
            set
            {
                lock (m_sync)
                {
                    try
                    {
                        // No change check: every assignment recomputes the box positions. The
                        // boxes are drawn on each paint, so no flag is raised.
                        m_currentWidth = value;
                        // Group 1 boxes are placed from the right edge using this width, so they
                        // move as it changes.
                        CalcCurrentPosition();
                    }
                    catch (Exception ex)
                    {
                        AddLog(ex);
                    };
                }
            }
        }
        [Browsable(false)]
        internal String HeaderText
        {
            get { String val; lock (m_sync) { val=m_headerText; } return val; }
            set
            {
                lock (m_sync)
                {
                    if (m_headerText != value)
                    {
                        try
                        {
                            m_headerText = value;
                            // The header is drawn into the frame buffer only, so the plot is left
                            // alone.
                            m_repaintClient = true;
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        [Browsable(false)]
        internal Font HeaderTextFont
        {
            get { Font val; lock (m_sync) { val=m_headerTextFont; } return val; }
            set
            {
                lock (m_sync)
                {
                    if (m_headerTextFont != value)
                    {
                        try
                        {
                            m_headerTextFont = value;
                            // The header height is measured from this font.
                            CalcGeometric();
                            m_repaintClient = true;
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        [Browsable(false)]
        internal Color HeaderTextColor
        {
            get { Color val; lock (m_sync) { val=m_headerTextColor; } return val; }
            set
            {
                lock (m_sync)
                {
                    if (m_headerTextColor != value)
                    {
                        try
                        {
                            m_headerTextColor = value;
                            // The header brush is used only by RepaintHeader in the frame buffer.
                            m_headerTextBrush = new SolidBrush(m_headerTextColor);
                            m_repaintClient = true;
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        [Browsable(false)]
        internal Pen LabelPen1
        {
            get { Pen val; lock (m_sync) { val=m_labelPen1; } return val; }
            set
            {
                lock (m_sync)
                {
                    if (m_labelPen1 != value)
                    {
                        try
                        {
                            m_labelPen1 = value;
                            // Label lines are drawn into the plot buffer as points arrive, so the
                            // whole plot must be redrawn for old lines to change colour.
                            m_repaintPlot = true;
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        [Browsable(false)]
        internal Pen LabelPen2
        {
            get { Pen val; lock (m_sync) { val=m_labelPen2; } return val; }
            set
            {
                lock (m_sync)
                {
                    if (m_labelPen2 != value)
                    {
                        try
                        {
                            m_labelPen2 = value;
                            // Same as LabelPen1, for the second vertical marker.
                            m_repaintPlot = true;
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        //прозрачность
        [Browsable(false)]
        internal float CurrentOpaque
        {
            // Converts the stored alpha to percent with integer division. Example: set 50 stores
            // (int)(50 * 255 / 100f) = (int)127.5 = 127, and reading gives 127 * 100 / 255 = 49.
            get
            {
                float val;
                lock (m_sync)
                {
                    val = m_currentOpaque * 100 / CURRENT_OPAQUE;
                }
                return val;
            }
            set
            {
                int newopaque;
                lock (m_sync)
                {
                    // Values outside 0..100 give alpha values outside 0..255, and Color.FromArgb
                    // rejects those with an exception that is not caught here.
                    newopaque = (int)(value * CURRENT_OPAQUE / 100f);
                    if (m_currentOpaque != newopaque)
                    {
                        m_currentOpaque = newopaque;
                        m_bgBrushTransparent = new SolidBrush(Color.FromArgb(m_currentOpaque,m_bgColor));
                        m_repaintPlot = true;
                    }
                }
            }
        }
        [Browsable(false)]
        internal float NotValidOpaque
        {
            get
            {
                float val;
                lock (m_sync)
                {
                    // Divides by CURRENT_OPAQUE, which is also 255, so the conversion matches
                    // CurrentOpaque.
                    val = m_notValidOpaque * 100 / CURRENT_OPAQUE;
                }
                return val;
            }
            set
            {
                int newopaque;
                lock (m_sync)
                {
                    // Raising m_repaintPlot matters because not-valid bands are baked into the
                    // plot buffer.
                    newopaque = (int)(value * CURRENT_OPAQUE / 100f);
                    if (m_notValidOpaque != newopaque)
                    {
                        m_notValidOpaque = newopaque;
                        m_notValidBrush = new SolidBrush(Color.FromArgb(m_notValidOpaque,m_notValidColor));
                        m_repaintPlot = true;
                    }
                }
            }
        }
        [Browsable(false)]
        internal String CurrentFormat
        {
            get { String val; lock (m_sync) { val=m_currentFormat; } return val; }
            // The format is read by PaintCurrent on each paint. The axis label strings are rebuilt
            // by CalcMinMaxSizes, which runs from CalcGeometric and not from this setter.
            set
            {
                lock (m_sync)
                {
                    if (m_currentFormat != value)
                    {
                        try
                        {
                            m_currentFormat = value;
                            m_repaintPlot = true;
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        [Browsable(false)]
        internal bool SelectedFrame
        {
            get { bool val; lock (m_sync) { val=m_selectFrame; } return val; }
            set
            {
                lock (m_sync)
                {
                    if (m_selectFrame != value)
                    {
                        try
                        {
                            // The outline is drawn around the whole client rectangle in
                            // RepaintClient.
                            m_selectFrame = value;
                            m_repaintClient = true;
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        [Browsable(false)]
        internal Color SelectedFrameColor
        {
            get { Color val; lock (m_sync) { val=m_selectFrameColor; } return val; }
            set
            {
                lock (m_sync)
                {
                    if (m_selectFrameColor != value)
                    {
                        try
                        {
                            m_selectFrameColor = value;
                            // A one pixel pen for the selection outline.
                            m_selectFramePen = new Pen(m_selectFrameColor, 1);
                            m_repaintClient = true;
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex);
                        };
                    }
                }
            }
        }
        //--------------------- Открытые функции -------------------
        
        internal void SetSprites(Sprite[] sprites)
        {
            // Stores the caller's array itself and makes a same-length rectangle array. The mouse
            // handlers index both with the same i, so their lengths must match.
            lock (m_sync)
            {
                try
                {
                    // Passing null sets m_sprites to null, and the Length read below throws into
                    // the catch, leaving m_spritesRect as it was. With m_sprites null, painting
                    // and hit testing skip sprites.
                    m_sprites = sprites;
                    m_spritesRect = new Rectangle[sprites.Length];
                    for (int i = 0; i < sprites.Length; i++)
                    {
                        m_spritesRect[i] = new Rectangle();
                    }
                }
                catch (Exception ex)
                {
                    AddLog(ex);
                };
            }
        }
        /// <summary>
        /// Sets a group's value range. It returns true only when min or max actually changed.
        /// </summary>
        internal bool SetGroupMinMaxValue(int group, float min, float max)
        {
            bool needrepaint=false;
            bool ret = false;
            lock (m_sync)
            {
                try
                {
                    needrepaint=false;
                    // A group index at or past the count returns false. A negative index throws
                    // into the catch and also returns false.
                    if (group < m_dataArray.Length)
                    {
                        if (m_dataArray[group].MinValue != min)
                        {
                            m_dataArray[group].MinValue = min;
                            needrepaint = true;
                        }


                        if (m_dataArray[group].MaxValue != max)
                        {
                            m_dataArray[group].MaxValue = max;
                            needrepaint = true;
                        }

                        // The axis label widths depend on min and max, so the layout and both
                        // buffers are redone.
                        if (needrepaint)
                        {
                            CalcGeometric();
                            m_repaintClient=true;
                            m_repaintPlot = true;
                        }
                        ret=needrepaint;  
                                                        
                    }
                }
                catch (Exception ex)
                {
                    AddLog(ex);
                };
            }
            return ret;
        }
        /// <summary>
        /// Copies prop into the stored properties of one curve. It returns false for a group or
        /// curve index at or past the count.
        /// </summary>
        internal bool SetCurveProperties(int group, int curve, CurveDataProperties prop)
        {
            bool ret = false;
            
            lock (m_sync)
            {
                try
                {
                    if (group < m_dataArray.Length)
                    {
                        if (curve < PointsData.GetCurvesCnt())
                        {
                            // Set copies into the stored object rather than keeping prop, so later
                            // changes to prop need another call.
                            m_dataArray[group].GetProperties(curve).Set(prop);
                            // Legend layout depends on Enable, Legend and Name, and the current
                            // boxes depend on Current, so both are recomputed.
                            CalcGeometric();
                            CalcCurrentPosition();
                            m_repaintClient=true;
                            m_repaintPlot=true;
                            
                            ret = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    AddLog(ex);
                };
            }
            return ret;
        }
        /// <summary>
        /// Queues one point per group and flushes the queue into the plot buffer when due. It
        /// returns false if the array length is wrong or an exception occurs.
        /// </summary>
        internal bool AddPoint(PointsData[] values, bool immediate)
        {
            int i;
            bool ret = false;
            PointsData[] pdarray;

            lock (m_sync)
            {
                try
                {
                    // The array must hold exactly one PointsData per group, which is 2. Otherwise
                    // nothing is queued. A null array throws into the catch.
                    if (values.Length == m_dataArray.Length)
                    {
                        // Fresh PointsData instances filled by CopyFrom are queued, not the
                        // caller's objects.
                        pdarray=new PointsData[values.Length];
                        for (i = 0; i < values.Length; i++)
                        {
                            pdarray[i] = new PointsData();
                            pdarray[i].CopyFrom(values[i]);
                        }
                        _accValues.Add(pdarray);
                        ret = true;
                        
                        // Flushes on the first call ever, when at least 100 ms have passed since
                        // the last flush, or when immediate is set. Example: with a point every 20
                        // ms, the one at 0 flushes alone, the ones at 20 to 80 wait, and the one
                        // at 100 flushes five points.
                        if (_accLastTimeEn || (Math.Abs(Environment.TickCount - _accLastTime) >= 100) || immediate)
                        {
                            // Drawing goes only to the off-screen plot buffer and nothing here
                            // invalidates the control, so the new points show on the next paint.
                            ret = AddPointInt(_accValues);
                            _accLastTimeEn = false; //флажок что время обновлено
                            _accLastTime = Environment.TickCount;
                            //сбрасываем накопленные значения
                            _accValues.Clear();
                        }
                    }
                }
                catch (Exception ex)
                {
                    AddLog(ex);
                    ret = false;
                };
            }
            return ret;

        }
        /// <summary>
        /// Empties every group, resets the fractional step and any pending not-valid band, and
        /// flags the plot for a redraw.
        /// </summary>
        internal bool Clear()
        {
            int i;
            bool ret = false;
            lock (m_sync)
            {
                try
                {
                    for (i = 0; i < m_dataArray.Length; i++)
                    {
                        m_dataArray[i].Clear();
                    }
                    // Points already waiting in _accValues are not touched and are drawn at the
                    // next flush.
                    m_accumOffset = 0;
                    m_repaintPlot = true;
                    m_notvalid = false;
                    ret=true;
                }
                catch (Exception ex)
                {
                    AddLog(ex);
                };
            }
            return ret;

        }
        //*************** Внутренние функции ***************
        bool RepaintPlot()
        {
            bool ret = false;
            try
            {
                // Redraws the plot buffer from the stored points in two passes. A zero-size plot
                // rectangle draws nothing and returns false, which keeps m_plotdcready unchanged
                // in Oscill_Paint.
                if ((m_plotrect.Width > 0) && (m_plotrect.Height > 0))
                {
                    int j;
                    int maxcnt = 0, curssoffset;
                    int ourmaxpoints;
                    int offset = 0;
                    int totaloffset=0;
                    // m_plotdcw only exists once CalcGeometric has allocated it for a non-empty
                    // plot rectangle.
                    System.Drawing.Graphics dc = m_plotdcw.Graphics;
                    //1. переинициализация, определяем начальные параметры
                    m_startPoint = true; //устанавливаем флаг, что мы начало фигуры будем рисовать - чтоб не делать лишний shift
                    m_accumOffset = 0;
                    // Only group 0's count is used. Both groups must have received the same number
                    // of points, which AddPoint arranges by taking one point per group.
                    maxcnt = m_dataArray[0].GetCount(); //берем только по первому элементу счетчик - остальные должны быть равны
                    // When more points are stored than fit, only the newest m_maxPoints are drawn.
                    // startindex below skips the older ones.
                    ourmaxpoints = Math.Min(m_maxPoints, maxcnt); //количество точек которое можем нарисовать
                    // The previous picture is wiped before everything is drawn again from scratch.
                    dc.FillRectangle(m_bgBrush, m_plotrect);

                    // First pass: adds up the same sequence of steps the second pass will produce,
                    // without moving pixels. Example with m_xmul 2.5 and 4 points: the steps are
                    // 0, 2, 3 and 2, so totaloffset is 7.
                    for (curssoffset = 0; curssoffset < ourmaxpoints; curssoffset++)
                    {
                        totaloffset += ShiftGraph(tOffset.OffsetDisable, 0);
                    }
                    m_startPoint = true; //устанавливаем флаг, что мы начало фигуры будем рисовать - чтоб не делать лишний shift
                    m_accumOffset = 0;
                    // The second pass replays the steps. Subtracting each step leaves totaloffset
                    // as the current point's distance from the right edge. In the example the
                    // points land 7, 5, 2 and 0 pixels from the edge.
                    int startindex = maxcnt - ourmaxpoints;
                    for (int i1 = 0; i1 < ourmaxpoints; i1++)
                    {
                        //получаем offset
                        offset = ShiftGraph(tOffset.OffsetDisable, 0);
                        totaloffset -= offset;
                        for (j = 0; j < m_dataArray.Length; j++)
                        {
                            PointsData prevpointdata = null;
                            // The first drawn point is joined to the stored point before it when
                            // one exists, so the curve enters from the left edge. At index 0 there
                            // is no predecessor and no segment is drawn.
                            if (startindex + i1 > 0)
                            {
                                prevpointdata = m_dataArray[j].GetAt(startindex + i1 - 1);
                            }
                            PaintGroupPoint(m_dataArray[j].GetAt(startindex + i1),
                                            prevpointdata,
                                            m_dataArray[j].GetProperties(),
                                            m_dataArray[j].MinValue,
                                            m_dataArray[j].MaxValue,
                                            m_dataArray[j].RangeValue,
                                            offset,
                                            totaloffset);
                        }
                    }

                    ret = true;
                }
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
            return ret;
        }
        /// <summary>
        /// Draws a batch of queued points into the plot buffer with a single scroll, then stores
        /// them.
        /// </summary>
        bool AddPointInt(List<PointsData[]> array)
        {
            int j;
            int maxcnt;
            int startOffset = 0;
            PointsData []pointdataarr;
            PointsData prevpoitdata;
            int []startoffset=new int[array.Count];
            try
            {
                // Only the last point's step actually scrolls. The earlier steps just accumulate,
                // and their sum is passed as offsetparam so the buffer moves once by the whole
                // batch width.
                for (j = 0; j < array.Count; j++)
                {
                    if (j < array.Count - 1)
                    {
                        startoffset[j] = ShiftGraph(tOffset.OffsetDisable, 0);
                    }
                    else
                    {
                        // Example with m_xmul 2 and three queued points: steps 2 and 2 accumulate,
                        // and the last call scrolls by 2 + 4 = 6 pixels and returns 2.
                        startoffset[j] = ShiftGraph(tOffset.OffsetParam, startOffset);
                    }
                    // After this loop startOffset is the total batch width, 6 in the example.
                    startOffset += startoffset[j];
                }
                //теперь печатаем 
                for (j = 0; j < array.Count; j++)
                {
                    pointdataarr = array[j];
                    //смещаем левую границу отрисовки графика для новой точки:
                    startOffset -= startoffset[j];
                    // In the example the three points are drawn at startOffset 4, 2 and 0 from the
                    // right edge, each joined to a predecessor that is 2 pixels further left.
                    for (int group = 0; group < m_dataArray.Length; group++)
                    {
                        prevpoitdata = null;
                        // The predecessor is the last stored point of the group. It is read before
                        // Add below, so consecutive points in a batch chain together.
                        maxcnt = m_dataArray[group].GetCount();
                        if (maxcnt > 0)
                        {
                            prevpoitdata = m_dataArray[group].GetAt(maxcnt - 1);
                        }
                        PaintGroupPoint(pointdataarr[group],
                                        prevpoitdata,
                                        m_dataArray[group].GetProperties(),
                                        m_dataArray[group].MinValue,
                                        m_dataArray[group].MaxValue,
                                        m_dataArray[group].RangeValue,
                                        startoffset[j],
                                        startOffset);

                        // Storing after painting keeps GetAt(maxcnt - 1) above pointing at the
                        // previous point.
                        m_dataArray[group].Add(pointdataarr[group]);
                    }
                }
                // An empty batch runs neither loop and still returns true.
                return true;
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
            return false;
        }
        /// <summary>
        /// Turns one point step into whole pixels and, in OffsetEnable or OffsetParam mode, scrolls
        /// the plot buffer left by that amount. The return value is the whole-pixel step only,
        /// never including offsetparam.
        /// </summary>
        int ShiftGraph(tOffset mode, int offsetparam)
        {
            try
            {
                int ret = 0;
                int offset;
                IntPtr hdc = IntPtr.Zero;
                // With a zero-size plot, the carry and m_startPoint are left untouched and 0 is
                // returned.
                if ((m_plotrect.Width > 0) && (m_plotrect.Height > 0))
                {
                    if (!m_startPoint)
                    {
                        // A NaN carry is reset to 0 so it does not spread into later steps.
                        if (Single.IsNaN(m_accumOffset))
                        {
                            m_accumOffset = 0;
                        }
                        // Example with m_xmul 0.5: successive calls return 0, 1, 0, 1, each 1
                        // leaving a carry of 0.
                        m_accumOffset += m_xmul;
                        if (m_accumOffset >= 1)
                        {
                            ret = (int)m_accumOffset;
                            m_accumOffset -= ret;
                        }

                        // offset is the number of pixels to scroll. In OffsetDisable mode it is
                        // computed but the test below skips the scroll.
                        offset = (mode == tOffset.OffsetEnable) ? ret : ret + offsetparam;
                        // A zero step moves nothing, so the HDC is never taken for it.
                        if ((offset > 0) && ((mode == tOffset.OffsetEnable) || (mode == tOffset.OffsetParam)))
                        {
                            System.Drawing.Graphics dc = m_plotdcw.Graphics;
                            Rectangle rectrange = new Rectangle();
                            try
                            {
                                hdc = dc.GetHdc();

                                // The strip of width offset at the right edge, which the move
                                // below leaves behind and which is then cleared with the
                                // background.
                                rectrange.X = m_plotrect.X + m_plotrect.Width - offset;
                                rectrange.Y = m_plotrect.Y;
                                rectrange.Width = offset;
                                rectrange.Height = m_plotrect.Height;

                                // Copies the buffer onto itself starting offset pixels to the
                                // right, which moves the picture left by offset.
                                Win32.BitBlt(hdc, 0, 0, m_plotrect.Width, m_plotrect.Height, hdc, offset, 0, SRCCOPY);
                            }
                            catch (Exception ex)
                            {
                                AddLog(ex);
                            }
                            finally
                            {
                                // The HDC must be released before the Graphics is used again. GDI+
                                // rejects drawing on a Graphics while its HDC is held.
                                try
                                {
                                    if (hdc != IntPtr.Zero)
                                    {
                                        dc.ReleaseHdc(hdc);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    AddLog(ex);
                                }
                            }
                            try
                            {
                                // rectrange keeps zero height if the HDC step threw before it was
                                // filled in, and then no strip is cleared.
                                if (rectrange.Height!=0)
                                {
                                    dc.FillRectangle(m_bgBrush, rectrange);
                                }
                            }
                            catch (Exception ex)
                            {
                                AddLog(ex);
                            }
                        }
                    }
                    else
                    {
                        // The first step after a reset produces no pixels, so a curve's first
                        // point sits exactly on the right edge.
                        m_startPoint = false;
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
            return 0;
        }
        /// <summary>
        /// Draws one point of one group for each enabled curve, joined to the previous point. It
        /// returns false if the plot is empty or the property count differs from the curve count.
        /// </summary>
        bool PaintGroupPoint(PointsData value,
                                PointsData prevValue,
                                CurveDataProperties [] properties,
                                float min, float max, float range,
                                int offset, int startoffset)
        {
            try
            {
                if ((m_plotrect.Width > 0) && (m_plotrect.Height > 0))
                {
                    bool label1 = value.Label1;//определяем есть ли тут вертикальная полоса
                    bool label2 = value.Label2;
                    // A pending band from a zero-width not-valid point is carried into this point.
                    bool notvalid=value.NotValid|m_notvalid;//определяем не валидный ли переход
                    int i;
                    int curvescnt = PointsData.GetCurvesCnt();
                    // properties must have exactly one entry per curve, or nothing is drawn.
                    if (properties.Length == curvescnt)
                    {
                        for (i = 0; i < curvescnt; i++)
                        {
                            if (properties[i].Enable)
                            {
                                PointData pointdata = value.GetData(i);
                                PointData prevpointdata = (prevValue != null) ? prevValue.GetData(i) : null;
                                PaintPoint(pointdata, prevpointdata, properties[i], min, max, range, offset, startoffset, label1, label2, notvalid);
                                // Markers are drawn with the first enabled curve only, so each
                                // point gets at most one line of each kind.
                                label1 = false;//в одной точке рисуем лейбл только один раз
                                label2 = false;//в одной точке рисуем лейбл только один раз
                            }
                        }
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
            return false;
        }
        /// <summary>
        /// Maps the current and previous values to pixels and draws the not-valid band, the marker
        /// lines and the segment between them into the plot buffer.
        /// </summary>
        void PaintPoint(PointData data, PointData prevData, CurveDataProperties prop, float min, float max, float range, int offset, int startoffset, bool label1, bool label2, bool notvalid)
        {
            try
            {
                if ((m_plotrect.Width > 0) && (m_plotrect.Height > 0))
                {
                    bool draw = true;
                    System.Drawing.Point[] pt = new System.Drawing.Point[2];
                    int i;
                    int y;
                    int x;
                    PointData pd;
                    //сначала рисуем
                    for (i = 0; i < 2; i++)
                    {
                        pd = ((i == 0) ? data : prevData);
                        // The current point is startoffset pixels in from the right edge, and the
                        // previous point a further offset pixels to the left.
                        x = m_plotrect.X + (m_plotrect.Width - 1) - startoffset;
                        if ((i == 0) || ((i != 0) && (pd != null)))
                        {
                            // Maps the value so that min minus YOffset sits on the bottom and each
                            // range unit spans the plot height. Example: plot Y 10 and height 100,
                            // min 0, range 10, YOffset 0, value 5 gives y = 110 - (int)(50.5) =
                            // 60.
                            if ((range != 0) && (!float.IsNaN(pd.Val)))
                            {
                                //берем результат готовый
                                y = m_plotrect.Y + m_plotrect.Height - (int)((pd.Val - min + prop.YOffset) * (m_plotrect.Height) / range + 0.5f);
                            }
                            else
                            {
                                draw = false;
                                y = 0;
                            }
                        }
                        else
                        {//ряд не определен, можем не рисовать
                            // With no previous point the segment is skipped. pt[0].Y is copied
                            // only so pt[1] has a defined value.
                            draw = false;
                            y = pt[0].Y;
                        }

                        //значение смещает:
                        if (i != 0)
                        {
                            // Only the previous point is moved left by the step.
                            x -= offset;
                        }
                        pt[i] = new System.Drawing.Point(x, y);
                    }

                    System.Drawing.Graphics dc=m_plotdcw.Graphics;
                    // The band spans from the previous x to the current x over the plot height.
                    if (notvalid)
                    {                        
                        // A positive width means the band can be drawn now, so the pending state
                        // is cleared.
                        if (pt[0].X - pt[1].X > 0)
                        {
                            dc.FillRectangle(m_notValidBrush, pt[1].X, m_plotrect.Y, pt[0].X - pt[1].X, m_plotrect.Y + m_plotrect.Height - 1);
                            m_notvalid = false;//изменили статус
                        }
                        else
                        {
                            // With a zero step both points share one x, so the band is deferred to
                            // the next point through m_notvalid.
                            m_notvalid = true;//одна точка все
                        }
                    }
                    // Vertical marker lines are drawn at the current point's x across the full
                    // plot height.
                    if (label1)
                    {
                        dc.DrawLine(m_labelPen1, new System.Drawing.Point(pt[0].X, m_plotrect.Y), new System.Drawing.Point(pt[0].X, m_plotrect.Y + m_plotrect.Height - 1));
                    }
                    if (label2)
                    {
                        dc.DrawLine(m_labelPen2, new System.Drawing.Point(pt[0].X, m_plotrect.Y), new System.Drawing.Point(pt[0].X, m_plotrect.Y + m_plotrect.Height - 1));
                    }
                    if (draw)
                    {
                        // Skipped when either value is NaN, the range is 0, or there is no
                        // previous point.
                        dc.DrawLine(prop.Pen, pt[1], pt[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }

        }
        /// <summary>
        /// Computes pixels per step so m_maxPoints points span the plot width.
        /// </summary>
        void CalcXMul()
        {
            try
            {

                if (m_maxPoints > 0)
                {
                    // With m_maxPoints of 1 the divisor is 0, and float division gives infinity,
                    // or NaN for a zero width, rather than throwing.
                    m_xmul = ((float)m_plotrect.Width) / (m_maxPoints - 1);
                }
                else
                {
                    m_xmul = 0;
                }
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }

        }
        /// <summary>
        /// Lays out the control and returns true if any rectangle changed. The order is axis label
        /// sizes, header, legends, footer, side columns, then the plot as what is left over.
        /// </summary>
        bool CalcGeometric()
        {
            try
            {
                bool needrepaint = false;
                Size sizeleft;
                Size sizeright;
                int legendheight = 0;
                // The old rectangles are kept to detect changes, which decide buffer reallocation
                // and the repaint flags.
                Rectangle oldclientrect = m_clientrect;
                Rectangle oldheaderrect = m_headerrect;
                Rectangle oldfooterrect = m_footerrect;
                Rectangle oldleftrect = m_leftrect;
                Rectangle oldrightrect = m_rightrect;
                Rectangle oldplotrect = m_plotrect;
                //1. расчет основной информации
                m_clientrect = ClientRectangle;
                // Label widths come from the current min and max of groups 0 and 1 and set the
                // side column widths below.
                sizeleft = CalcMinMaxSizes(m_dataArray[0].MinValue, m_dataArray[0].MaxValue, m_minMaxStrValues_L, m_minMaxSizes_L);
                sizeright = CalcMinMaxSizes(m_dataArray[1].MinValue, m_dataArray[1].MaxValue, m_minMaxStrValues_R, m_minMaxSizes_R);
                //если header видим
                if (m_headerVisible)
                {
                    m_headerrect.X = 0;
                    m_headerrect.Y = 0;
                    m_headerrect.Width = m_clientrect.Width;
                    // The header is one line of HeaderTextFont plus 4 pixels.
                    m_headerrect.Height = TextRenderer.MeasureText("ABC", m_headerTextFont).Height + 4;
                    if (m_headerrect.Width < 0)
                    {
                        m_headerrect.Width = 0;
                    }
                    if (m_headerrect.Height < 0)
                    {
                        m_headerrect.Height = 0;
                    }
                }
                else
                {
                    m_headerrect.Width = 0;
                    m_headerrect.Height = 0;
                }
                // Legends are laid out before the footer because their total height is the footer
                // height.
                legendheight = CalcLegends(sizeleft.Width, sizeright.Width);
                //если footer видим
                if (m_footerVisible)
                {
                    m_footerrect.X = 0;
                    // The footer sits at the bottom of the client area.
                    m_footerrect.Y = m_clientrect.Height - legendheight;
                    m_footerrect.Width = m_clientrect.Width;
                    m_footerrect.Height = legendheight;
                    if (m_footerrect.Width < 0)
                    {
                        m_footerrect.Width = 0;
                    }
                    if (m_footerrect.Height < 0)
                    {
                        m_footerrect.Height = 0;
                    }
                }
                else
                {
                    m_footerrect.Width = 0;
                    m_footerrect.Height = 0;
                }
                //если left видим
                if (m_leftVisible)
                {
                    m_leftrect.X = 0;
                    // The side columns start under the header and lose the header and footer
                    // heights.
                    m_leftrect.Y = m_headerVisible ? m_headerrect.Height : 0;
                    m_leftrect.Width = sizeleft.Width + m_minMaxOffsetXNear + m_minMaxOffsetXFar;
                    m_leftrect.Height = m_clientrect.Height;
                    if (m_headerVisible)
                    {
                        m_leftrect.Height -= m_headerrect.Height;
                    }
                    if (m_footerVisible)
                    {
                        m_leftrect.Height -= m_footerrect.Height;
                    }
                    if (m_leftrect.Width < 0)
                    {
                        m_leftrect.Width = 0;
                    }
                    if (m_leftrect.Height < 0)
                    {
                        m_leftrect.Height = 0;
                    }
                }
                else
                {
                    m_leftrect.Width = 0;
                    m_leftrect.Height = 0;
                }
                //если right видим
                if (m_rightVisible)
                {
                    // The right column is placed against the client's right edge.
                    m_rightrect.X = m_clientrect.Width - sizeright.Width - m_minMaxOffsetXNear - m_minMaxOffsetXFar;
                    m_rightrect.Y = m_headerVisible ? m_headerrect.Height : 0;
                    m_rightrect.Width = sizeright.Width + m_minMaxOffsetXNear + m_minMaxOffsetXFar;
                    m_rightrect.Height = m_clientrect.Height;
                    if (m_headerVisible)
                    {
                        m_rightrect.Height -= m_headerrect.Height;
                    }
                    if (m_footerVisible)
                    {
                        m_rightrect.Height -= m_footerrect.Height;
                    }
                    if (m_rightrect.Width < 0)
                    {
                        m_rightrect.Width = 0;
                    }
                    if (m_rightrect.Height < 0)
                    {
                        m_rightrect.Height = 0;
                    }
                }
                else
                {
                    m_rightrect.Width = 0;
                    m_rightrect.Height = 0;
                }
                //рассчитываем plotrect, старый метод
                m_plotrect.X = m_leftVisible ? m_leftrect.Width : 0;
                // Example: client 317 by 121 with a 24 pixel header, no legends and 30 pixel side
                // columns gives a plot at 30, 24, 257 by 97. The inset below turns it into 33, 27,
                // 251 by 91.
                m_plotrect.Y = m_headerVisible ? m_headerrect.Height : 0;
                m_plotrect.Width = m_clientrect.Width;
                if (m_leftVisible)
                {
                    m_plotrect.Width -= m_leftrect.Width;
                }
                if (m_rightVisible)
                {
                    m_plotrect.Width -= m_rightrect.Width;
                }
                m_plotrect.Height = m_clientrect.Height;
                if (m_headerVisible)
                {
                    m_plotrect.Height -= m_headerrect.Height;
                }
                if (m_footerVisible)
                {
                    m_plotrect.Height -= m_footerrect.Height;
                }
                // The 3 pixel inset leaves room for the border RepaintClient draws one pixel
                // outside the plot.
                if (m_headerVisible || m_footerVisible || m_leftVisible || m_rightVisible)
                {
                    m_plotrect.Inflate(-3, -3);
                }
                if (m_plotrect.Width < 0)
                {
                    m_plotrect.Width = 0;
                }
                if (m_plotrect.Height < 0)
                {
                    m_plotrect.Height = 0;
                }

                if (oldclientrect != m_clientrect)
                {
                    //создаем контексты для отрисовки графики - тут нужно создавать в consttime, так как при
                    //данном формировании привязка идет к mainform (метод создании  - CreateGraphics, даже если бы мы
                    //передавали другой this - то все равно не сработало бы
                    if (m_clientrect.Width > 0 && m_clientrect.Height > 0)
                    {
                        // The old buffer is released before a new one is allocated. If the new
                        // size is zero, the old buffer stays.
                        if (m_clientdc != null)
                        {
                            m_clientdc.Dispose(); //здесь graphics получается
                        }
                        m_clientdc = m_context.Allocate(this.CreateGraphics(), m_clientrect);
                    }

                    needrepaint = true;
                }
                if (oldheaderrect != m_headerrect)
                {
                    needrepaint = true;
                }
                if (oldfooterrect != m_footerrect)
                {
                    needrepaint = true;
                }
                if (oldleftrect != m_leftrect)
                {
                    needrepaint = true;
                }
                if (oldrightrect != m_rightrect)
                {
                    needrepaint = true;
                }
                if (oldplotrect != m_plotrect)
                {
                    //обновляем контекст:
                    if ((m_plotrect.Width > 0) && (m_plotrect.Height > 0))
                    {
                        if (m_plotdcw!=null)
                        {
                            m_plotdcw.Dispose();
                        }
                        // A new plot buffer starts empty, so m_plotdcready is cleared until
                        // RepaintPlot fills it again.
                        m_plotdcw = m_context.Allocate(this.CreateGraphics(), m_plotrect);
                        if (m_plotdcs!=null)
                        {
                            m_plotdcs.Dispose();
                        }
                        m_plotdcs = m_context.Allocate(this.CreateGraphics(), m_plotrect);
                        //не готов
                        m_plotdcready=false;
                    }

                    needrepaint = true;
                }
                // Both depend on m_plotrect. AlignLegends adds offsets to the X values that
                // CalcLegends just produced, so it must run exactly once after each CalcLegends,
                // and both happen only here.
                CalcCurrentPosition();
                AlignLegends();
                //нужно перерасчитать xmul:
                if (needrepaint)
                {
                    m_repaintClient = true;
                    m_repaintPlot = true;
                    // The step width is recomputed only when a rectangle changed, because it
                    // depends on the plot width.
                    CalcXMul();
                }
                return needrepaint;
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
            return false;
        }
        /// <summary>
        /// Stacks a box for each curve marked Current down from the plot top. Group 0 boxes sit at
        /// the left of the plot and group 1 boxes at the right.
        /// </summary>
        void CalcCurrentPosition()
        {
            try
            {
                Rectangle[] rect=null;
                // The box height is one text line plus 2. Example: text height 13 makes 15 pixel
                // boxes at tops 5, 25, 45 and so on.
                int labelheight = TextRenderer.MeasureText("ABC", m_minMaxFont).Height;
                int leftoffset = 5;
                int topoffset = 5;
                int yoffset = 5;
                int width;
                int i, j;
                int top;
                CurveDataProperties prop;
                for (i = 0; i < m_dataArray.Length; i++)
                {
                    top = topoffset;
                    width = 0;
                    if (i == 0)
                    {
                        rect = m_currentRect_L;
                    }
                    else
                    {
                        rect = m_currentRect_R;
                    }
                    for (j = 0; j < PointsData.GetCurvesCnt(); j++)
                    {
                        prop = m_dataArray[i].GetProperties(j);
                        if (prop.Current)
                        {
                            width = m_currentWidth;

                            // Group 1 boxes keep a 5 pixel gap from the plot's right edge.
                            // Example: plot X 33, width 251 and m_currentWidth 40 gives 33 + 251 -
                            // 5 - 40 - 1 = 238.
                            rect[j].X = (i == 0)
                                        ? (m_plotrect.X + leftoffset)
                                        : (m_plotrect.X + m_plotrect.Width - leftoffset - width - 1);
                            rect[j].Y = m_plotrect.Y + top;
                            // Entries for curves not marked Current are not touched here, and
                            // every reader checks prop.Current before using them.
                            rect[j].Width = width + 2;
                            rect[j].Height = labelheight + 2;

                            //до какой точки оффсет:
                            top += rect[j].Height + yoffset;

                            //рассчитываем определённости
                            if ((rect[j].X < 0) || (rect[j].Y < 0) || (rect[j].Width < 0) || (rect[j].Height < 0))
                            {
                                // A box with any negative coordinate or size is zeroed. The mouse
                                // handler then skips it.
                                rect[j].Width = 0;
                                rect[j].Height = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
        }
        //1. подсчитывает размеры и вычисляет координаты
        //2. выравнивает колонки по центру
        //3. возвращает высоту вертикальной легенды:
        int CalcLegends(int leftWidth, int rightWidth)
        {
            // Rows of legends are packed left to right in the band between the side columns,
            // wrapping when a row fills up. Positions are relative to the footer top.
            int i, j;
            int yoffset = 5;
            int xoffset = 5;
            int offst=0;
            int top=0;
            int retsize; //ноль используется при обработке
            int indexcurr;
            Size textsize;
            CurveDataProperties prop;
            Rectangle scrollRect;
            int legendwidth=2;
            int legendheight=2;
            //предварительный расчет, где и сколько должно быть размещено
            try
            {
                yoffset = 5;
                xoffset = 5;
                offst = 0;
                top = 0;
                scrollRect = new Rectangle();
                // The band uses the raw label widths passed in, not the side column widths that
                // include the offsets.
                scrollRect.X = (m_leftVisible) ? leftWidth : 0;
                scrollRect.Width = ClientRectangle.Width;
                if (m_leftVisible)
                {
                    scrollRect.Width -= leftWidth;
                }
                if (m_rightVisible)
                {
                    scrollRect.Width -= rightWidth;
                }
                //пойдем по кривым:
                if (scrollRect.Width < 0)
                {
                    scrollRect.Width = 0;
                }
                for (i = 0; i < m_dataArray.Length; i++)
                {
                    for (j = 0; j < PointsData.GetCurvesCnt(); j++)
                    {
                        // Flat index into m_legendRect, the same formula PaintLegends uses.
                        indexcurr = i * PointsData.GetCurvesCnt() + j;
                        prop = m_dataArray[i].GetProperties(j);
                        // A legend is laid out only for a curve that is enabled or Current, has
                        // Legend set and has the footer visible. All others get an empty
                        // rectangle.
                        if (prop.Enable || prop.Current)
                        {
                            if ((prop.Legend) && (m_footerVisible))
                            {
                                textsize = TextRenderer.MeasureText(prop.Name, m_minMaxFont);
                                m_legendRect[indexcurr].X = scrollRect.X + offst;
                                m_legendRect[indexcurr].Y = yoffset + top;
                                // The width covers a square as tall as the text for the colour
                                // patch, the m_colorXsize gap and the text.
                                m_legendRect[indexcurr].Width = textsize.Width + textsize.Height + m_colorXsize;
                                m_legendRect[indexcurr].Height = textsize.Height;
                                //проверяем хватит ли ширины для новой легенды:
                                if ((m_legendRect[indexcurr].X + m_legendRect[indexcurr].Width) > (scrollRect.X + scrollRect.Width))
                                {//нет, сдвигаем вниз
                                    // The value in legendwidth (2) is the gap between rows and
                                    // legendheight (2) the gap between items. Example: in a 250
                                    // pixel band, items of width 100 go to x 0 and 102, and the
                                    // third wraps to x 0 one row down.
                                    offst = 0;
                                    top += m_legendRect[indexcurr].Height + legendwidth;
                                    m_legendRect[indexcurr].X = scrollRect.X + offst;
                                    m_legendRect[indexcurr].Y = yoffset + top;
                                    offst += m_legendRect[indexcurr].Width + legendheight;
                                }
                                else
                                {//хватило
                                    offst += m_legendRect[indexcurr].Width + legendheight;
                                }
                            }
                            else
                            {//лебенда скрыта
                                m_legendRect[indexcurr].X = 0;
                                m_legendRect[indexcurr].Y = 0;
                                m_legendRect[indexcurr].Width = 0;
                                m_legendRect[indexcurr].Height = 0;
                            }
                        }
                        else
                        {//тоже не рисуем
                            m_legendRect[indexcurr].X = 0;
                            m_legendRect[indexcurr].Y = 0;
                            m_legendRect[indexcurr].Width = 0;
                            m_legendRect[indexcurr].Height = 0;
                        }
                    }
                }
                // The result is the lowest legend bottom plus 5, or 0 with no visible legend.
                // Example: a second row at Y 20 with height 13 gives 38.
                retsize = 0;
                for (i = 0; i < m_legendRect.Length; i++)
                {
                    top = (m_legendRect[i].Height > 0) ? (m_legendRect[i].Y + m_legendRect[i].Height + xoffset) : 0;
                    if (top > retsize)
                    {
                        retsize = top;
                    }
                }
                return retsize;
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
            return 0;
        }
        //1. расчитать координаты и сместить расчитанные легенды по центру
        void AlignLegends()
        {

            // Centres each legend row within the plot width by moving every visible rectangle of
            // the row by the same amount.
            try
            {
                int legendcurr=0;
                int rowjumpcnt = 0;
                int elemstartjump = 0;
                int elemstartx = 0;
                int elemendjump = 0;
                int elemtop = 0;
                int linesum = 0;
                int rowoffst = 0;
                int begindx=0;
                int i=0;
                // Each pass of the while handles one row. i advances past the row's entries, so
                // the next pass starts at the first rectangle of the next row.
                while (i<m_legendRect.Length)
                {
                    rowjumpcnt=0;
                    elemstartjump = 0;
                    legendcurr=0;
                    begindx=i;
                    int i2;
                    for (i2 = i; i2 < m_legendRect.Length; i2++)
                    {
                        // Empty rectangles are counted into the row but never moved.
                        if (m_legendRect[i2].Width != 0 && m_legendRect[i2].Height != 0)
                        {
                            if (elemstartjump == 0)
                            {
                                elemstartx = m_legendRect[i2].X;
                                elemtop = m_legendRect[i2].Y;
                                elemstartjump++;
                            }
                            // Rectangles on the row's first Y extend the row span. A different Y
                            // ends the row without consuming that rectangle.
                            if (elemtop == m_legendRect[i2].Y)
                            {
                                elemendjump = m_legendRect[i2].X + m_legendRect[i2].Width;
                                i++;
                                legendcurr++;
                            }
                            else
                            {
                                rowjumpcnt++;
                            }
                        }
                        else
                        {
                            i++;
                            legendcurr++;
                        }
                        // The row ends at a rectangle on a new Y or at the last rectangle.
                        if (rowjumpcnt>0 || i2==m_legendRect.Length-1)
                        {
                            linesum = elemendjump - elemstartx;
                            // Example: plot width 251 and a row spanning 0 to 202 moves every item
                            // right by (251 - 202) / 2 = 24.
                            rowoffst = (m_plotrect.Width - linesum) / 2;
                            for (int i3=0;i3<legendcurr;i3++)
                            {
                                if (m_legendRect[begindx+i3].Width!=0&&
                                    m_legendRect[begindx+i3].Height!=0)
                                {
                                    m_legendRect[begindx+i3].X=m_legendRect[begindx+i3].X+rowoffst;
                                }
                            }
                            // Leaves the inner loop so the while restarts from the first
                            // unconsumed rectangle.
                            break;
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }

        }
        /// <summary>
        /// Draws the current-value boxes straight onto the screen each paint, showing the group's
        /// last stored value for each curve marked Current.
        /// </summary>
        void PaintCurrent(Graphics g)
        {
            try
            {
                int groupcnt;
                string value;
                Rectangle[] rect=null;
                PointsData points = null;                
                StringFormat format = new StringFormat();
                format.LineAlignment = StringAlignment.Center;
                format.Alignment=StringAlignment.Center;

                // Clipping to the plot keeps boxes from spilling into the frame. ResetClip below
                // lifts it for the drawing that follows.
                g.SetClip(m_plotrect);
                for (int i = 0; i < m_dataArray.Length; i++)
                {
                    if (i == 0)
                    {
                        rect = m_currentRect_L;
                    }
                    else
                    {
                        rect = m_currentRect_R;
                    }

                    groupcnt = m_dataArray[i].GetCount();
                    // An empty group shows the dashes placeholder.
                    points = (groupcnt > 0) ? m_dataArray[i].GetAt(groupcnt - 1) : null;
                    for (int j = 0; j < PointsData.GetCurvesCnt(); j++)
                    {
                        CurveDataProperties prop = m_dataArray[i].GetProperties(j);
                        // The box background is translucent only when the stored alpha is below
                        // 250. Example: CurrentOpaque 95 stores (int)242.25 = 242 and is
                        // translucent, while 100 stores 255 and draws solid.
                        if (prop.Current)
                        {
                            if (points != null)
                            {
                                if (!Single.IsNaN(points.GetData(j).Val))
                                {
                                    value = points.GetData(j).Val.ToString(m_currentFormat);
                                }
                                else
                                {
                                    value = @"---";
                                }
                            }
                            else
                            {
                                value = @"---";
                            }
                            //закрашиваем фон:
                            g.FillRectangle((m_currentOpaque < 250)?m_bgBrushTransparent:m_bgBrush, rect[j]);
                            g.DrawString(value, m_minMaxFont, m_minMaxBrush, rect[j], format);
                            PaintRect(g, prop.CurrentPen, rect[j]);
                        }
                    }
                }
                g.ResetClip();
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
        }
        /// <summary>
        /// Draws three dotted horizontal lines at a quarter, half and three quarters of the plot
        /// height, onto the screen over the plot buffer. Example: plot height 91 puts them at Y +
        /// 23, Y + 45 and Y + 67.
        /// </summary>
        void PaintGrid(Graphics g)
        {
            try
            {
                    g.DrawLine(m_gridPenDash, m_plotrect.X, m_plotrect.Y + m_plotrect.Height / 2, m_plotrect.X + (m_plotrect.Width - 1), m_plotrect.Y + m_plotrect.Height / 2);
                    g.DrawLine(m_gridPenDash, m_plotrect.X, m_plotrect.Y + m_plotrect.Height / 2 - m_plotrect.Height / 4, m_plotrect.X + m_plotrect.Width - 1, m_plotrect.Y + m_plotrect.Height / 2 - m_plotrect.Height / 4);
                    g.DrawLine(m_gridPenDash, m_plotrect.X, m_plotrect.Y + m_plotrect.Height / 2 + m_plotrect.Height / 4, m_plotrect.X + m_plotrect.Width - 1, m_plotrect.Y + m_plotrect.Height / 2 + m_plotrect.Height / 4);
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
        }
        /// <summary>
        /// Draws each legend into the frame buffer as a colour square followed by the curve name.
        /// </summary>
        void PaintLegends(Graphics g)
        {
            try
            {
                if (m_footerVisible)
                {
                    int indexcurr=0;                    
                    StringFormat format = new StringFormat();
                    format.LineAlignment = StringAlignment.Center;
                    format.Alignment = StringAlignment.Far;
                    for (int i = 0; i < m_dataArray.Length; i++)
                    {
                        for (int j = 0; j < PointsData.GetCurvesCnt(); j++)
                        {
                            indexcurr = i * PointsData.GetCurvesCnt() + j;
                            CurveDataProperties prop = m_dataArray[i].GetProperties(j);
                            if (prop.Enable || prop.Current)
                            {
                                if (prop.Legend)
                                {
                                    Rectangle lgcolor = m_legendRect[indexcurr];
                                    // Legend Y values are relative to the footer, so the footer
                                    // top is added here.
                                    lgcolor.Y += m_footerrect.Y;
                                    Rectangle lgstring = lgcolor;
                                    // The colour square is the left part of the legend, as wide as
                                    // it is tall, shrunk by 2 on each side.
                                    lgstring.Width = lgstring.Height;
                                    lgstring.Inflate(-2, -2);
                                    //рисуем прямоугольник, показывающий цвет кривой
                                    g.FillRectangle(prop.Brush, lgstring);
                                    // Far alignment pushes the name against the right end of the
                                    // rectangle, which CalcLegends sized to the text width, so it
                                    // sits after the square.
                                    g.DrawString(prop.Name, m_minMaxFont, m_minMaxBrush, lgcolor, format);
                                    //отладка
                                    if (m_drawRects)
                                    {
                                        PaintRect(g, Pens.Red, lgcolor);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
        }
        /// <summary>
        /// Builds the max, min and midpoint label texts for one side, gives them all the widest
        /// measured width and returns that width with the first label's height.
        /// </summary>
        Size CalcMinMaxSizes(float min, float max, String[] strValues, Size[] sizes)
        {
            int i;
            int width;
            String format;
            Size ret;
            try
            {
                format = m_currentFormat;
                // Example: min 0, max 10 and an empty format give "10", "0" and "5".
                strValues[0] = max.ToString(format);
                strValues[1] = min.ToString(format);
                strValues[2] = (min + ((max - min)) / 2).ToString(format);
                for (i = 0; i < 3; i++)
                {
                    sizes[i] = TextRenderer.MeasureText(strValues[i], m_minMaxFont);
                }
                // Sharing one width keeps all three labels aligned in the side column.
                width = Math.Max(sizes[0].Width, sizes[1].Width);
                width = Math.Max(sizes[2].Width, width);
                for (i = 0; i < 3; i++)
                {
                    sizes[i].Width = width;
                }
                ret = new Size(width, sizes[0].Height);
            }
            catch (Exception ex)
            {
                AddLog(ex);
                // On failure the zero size makes the side column only as wide as its offsets.
                return new Size(); //0,0
            }
            return ret;
        }
        
        /// <summary>
        /// Outlines a rectangle just inside its bounds.
        /// </summary>
        void PaintRect(Graphics g, Pen pen, Rectangle rect)
        {
            try
            {
                // DrawRectangle with a one pixel pen covers width + 1 pixels, so subtracting 1
                // keeps the outline inside rect.
                g.DrawRectangle(pen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }

        }
        /// <summary>
        /// Rebuilds whichever buffers are flagged, renders the frame and then the plot over it, and
        /// draws the grid, current boxes and sprites on top so they never enter the scrolled
        /// buffer.
        /// </summary>
        void Oscill_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                System.Drawing.Graphics dc = e.Graphics;
                // The flags are cleared before rebuilding, so a setter that raises them while the
                // rebuild is running still triggers another rebuild.
                if (m_repaintClient)
                {
                    m_repaintClient = false;
                    RepaintClient();
                }
                // Before CalcGeometric has allocated m_clientdc this throws into the catch, and
                // nothing else is painted.
                m_clientdc.Render(dc);
                // The plot buffer is redrawn in full only when flagged. Otherwise it keeps the
                // incremental drawing done by AddPointInt.
                if (m_repaintPlot)
                {
                    m_repaintPlot = false;
                    if (RepaintPlot())
                    {
                        m_plotdcready = true;
                    }
                    
                }
                // Rendering is skipped while a freshly allocated buffer has not yet been filled.
                if (m_plotdcready)
                {
                   m_plotdcw.Render(dc);
                }
                // These overlays are drawn on every paint, so changes to current values or sprites
                // need only an Invalidate.
                PaintGrid(dc);
                PaintCurrent(dc);
                PaintSprites(dc);
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
        }
        /// <summary>
        /// Redraws the frame buffer: background, optional outlines, the plot border, the axis
        /// labels, the header and the legends.
        /// </summary>
        void RepaintClient()
        {
            try
            {
                Rectangle tmprect = m_plotrect;
                System.Drawing.Graphics plotdc=m_clientdc.Graphics;

                if (m_clientrect.Width > 0 && m_clientrect.Height > 0)
                {

                    // The whole client area is filled, including the plot, which m_plotdcw covers
                    // when rendered afterwards.
                    plotdc.FillRectangle(m_bgBrush,m_clientrect);
                    if (m_selectFrame)
                    {
                        PaintRect(plotdc,m_selectFramePen,m_clientrect);
                    }
                    if (m_drawRects)
                    {
                        PaintRect(plotdc, Pens.Red, m_headerrect);
                        PaintRect(plotdc, Pens.Green, m_footerrect);
                        PaintRect(plotdc, Pens.Blue, m_leftrect);
                        PaintRect(plotdc, Pens.Yellow, m_rightrect);
                        PaintRect(plotdc, Pens.Violet, m_plotrect);
                    }
                    // The border is drawn one pixel outside the plot so curves drawn on the plot's
                    // edge pixels do not cover it.
                    tmprect.Inflate(1, 1);
                    PaintRect(plotdc, m_gridPen, tmprect);                    
                    
                    // Drawn from the texts and sizes CalcMinMaxSizes stored during the last
                    // CalcGeometric.
                    RepainLeft(plotdc);
                    RepainRight(plotdc);
                    RepaintHeader(plotdc);
                    PaintLegends(plotdc);
                }
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
        }
        /// <summary>
        /// Draws the left axis labels: the maximum at the top, the minimum at the bottom and the
        /// midpoint centred, right-aligned toward the plot.
        /// </summary>
        void RepainLeft(Graphics g)
        {
            try
            {
                int j;
                if (m_leftrect.Width > 0 && m_leftrect.Height > 0)
                {
                 StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Far;
                Rectangle[] rect = new Rectangle[3];
                // Example: left column Y 24, height 97, label height 13 and m_minMaxOffsetY 0 put
                // the labels at Y 24, 107 and 66.
                rect[0] = new Rectangle(m_leftrect.X + m_minMaxOffsetXFar, m_leftrect.Y + m_minMaxOffsetY, m_minMaxSizes_L[0].Width, m_minMaxSizes_L[0].Height);
                // The extra 1 keeps the bottom label off the column's last pixel row.
                rect[1] = new Rectangle(m_leftrect.X + m_minMaxOffsetXFar, m_leftrect.Y + m_leftrect.Height - m_minMaxSizes_L[1].Height - m_minMaxOffsetY - 1, m_minMaxSizes_L[1].Width, m_minMaxSizes_L[1].Height);
                // The middle label is centred on the column's vertical midpoint.
                rect[2] = new Rectangle(m_leftrect.X + m_minMaxOffsetXFar, m_leftrect.Y + m_leftrect.Height / 2 - m_minMaxSizes_L[2].Height / 2, m_minMaxSizes_L[2].Width, m_minMaxSizes_L[2].Height);
                for (j = 0; j < rect.Length; j++)
                {
                    g.DrawString(m_minMaxStrValues_L[j], m_minMaxFont, m_minMaxBrush, rect[j], format);
                    if (m_drawRects)
                    {
                        PaintRect(g, Pens.Red, rect[j]);
                    }
                }
                }
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
        }
        /// <summary>
        /// Same layout as RepainLeft for group 1, measured from the right column's left edge plus
        /// the near offset.
        /// </summary>
        void RepainRight(Graphics g)
        {
            try
            {
                int j;
                if (m_rightrect.Width > 0 && m_rightrect.Height > 0)
                {
                    StringFormat format = new StringFormat();
                    // Near alignment keeps the right labels against the plot side.
                    format.Alignment = StringAlignment.Near;
                    Rectangle[] rect = new Rectangle[3];
                    rect[0] = new Rectangle(m_rightrect.X + m_minMaxOffsetXNear, m_rightrect.Y + m_minMaxOffsetY, m_minMaxSizes_R[0].Width, m_minMaxSizes_R[0].Height);
                    rect[1] = new Rectangle(m_rightrect.X + m_minMaxOffsetXNear, m_rightrect.Y + m_rightrect.Height - m_minMaxSizes_R[1].Height - m_minMaxOffsetY - 1, m_minMaxSizes_R[1].Width, m_minMaxSizes_R[1].Height);
                    rect[2] = new Rectangle(m_rightrect.X + m_minMaxOffsetXNear, m_rightrect.Y + m_rightrect.Height / 2 - m_minMaxSizes_R[2].Height / 2, m_minMaxSizes_R[2].Width, m_minMaxSizes_R[2].Height);
                    for (j = 0; j < rect.Length; j++)
                    {
                        g.DrawString(m_minMaxStrValues_R[j], m_minMaxFont, m_minMaxBrush, rect[j], format);
                        if (m_drawRects)
                        {
                            PaintRect(g, Pens.Red, rect[j]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
        }
        /// <summary>
        /// Skipped when the header is hidden, has no size or the text is empty.
        /// </summary>
        void RepaintHeader(Graphics g)
        {
            try
            {
                if (m_headerVisible && m_headerrect.Width > 0 && m_headerrect.Height > 0 && m_headerText!="")
                {
                    StringFormat format = new StringFormat();
                    format.LineAlignment = StringAlignment.Center;
                    format.Alignment=StringAlignment.Center;
                    g.DrawString(m_headerText,m_headerTextFont,m_headerTextBrush,m_headerrect,format);
                }
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
        }
        /// <summary>
        /// Positions each visible sprite relative to the plot or client rectangle, records where it
        /// went for hit testing, and draws it clipped to that rectangle.
        /// </summary>
        void PaintSprites(Graphics g)
        {
            try
            {
                Sprite sprite = null;
                Rectangle rect=new Rectangle();//для записи в список
                // Reset for each sprite from its m_baseRect, so one sprite's choice does not carry
                // over to the next.
                Rectangle useRect=m_plotrect; //используемый родительский регион
                if (m_sprites != null)
                {
                    for (int i = 0; i < m_sprites.Length; i++)
                    {
                        sprite = m_sprites[i];
                        if (sprite.m_bmp != null && sprite.m_visible)
                        {
                            //здесь отрисовываем:
                            Sprite.BaseRect baseRect = sprite.m_baseRect;
                            if (baseRect == Sprite.BaseRect.clientRect)
                            {
                                useRect = m_clientrect;
                            }
                            else
                            {
                                useRect = m_plotrect;
                            }
                            // For the left-aligned cases m_pos is the offset of the bitmap's
                            // top-left corner. The middle cases ignore m_pos.X, and centerMiddle
                            // ignores m_pos entirely.
                            switch (sprite.m_align)
                            {
                                case Sprite.Align.topLeft:
                                    {
                                        rect.X = useRect.X + sprite.m_pos.X;
                                        rect.Y = useRect.Y + sprite.m_pos.Y;
                                        rect.Width = sprite.m_bmp.Width;
                                        rect.Height = sprite.m_bmp.Height;
                                        break;
                                    }
                                case Sprite.Align.topRight:
                                    {
                                        // Right-aligned X is the bitmap's left edge, m_pos.X + 1
                                        // pixels in from the right, so m_pos.X must be at least
                                        // the bitmap width to stay inside the clip. Example: plot
                                        // X 33, width 251, m_pos.X 20 and a 16 pixel bitmap give X
                                        // 263.
                                        rect.X = useRect.X + useRect.Width - sprite.m_pos.X - 1;
                                        rect.Y = useRect.Y + sprite.m_pos.Y;
                                        rect.Width = sprite.m_bmp.Width;
                                        rect.Height = sprite.m_bmp.Height;
                                        break;
                                    }
                                case Sprite.Align.topMiddle:
                                    {
                                        rect.X = useRect.X + useRect.Width / 2 - sprite.m_bmp.Width / 2 - 1;
                                        rect.Y = useRect.Y + sprite.m_pos.Y;
                                        rect.Width = sprite.m_bmp.Width;
                                        rect.Height = sprite.m_bmp.Height;
                                        break;
                                    }
                                case Sprite.Align.bottomLeft:
                                    {
                                        rect.X = useRect.X + sprite.m_pos.X;
                                        // Likewise the top edge sits m_pos.Y above the bottom, so
                                        // m_pos.Y must be at least the bitmap height for the
                                        // sprite to show in full.
                                        rect.Y = useRect.Y + useRect.Height - sprite.m_pos.Y;
                                        rect.Width = sprite.m_bmp.Width;
                                        rect.Height = sprite.m_bmp.Height;
                                        break;
                                    }
                                case Sprite.Align.bottomRight:
                                    {
                                        rect.X = useRect.X + useRect.Width - sprite.m_pos.X-1;
                                        rect.Y = useRect.Y + useRect.Height - sprite.m_pos.Y;
                                        rect.Width = sprite.m_bmp.Width;
                                        rect.Height = sprite.m_bmp.Height;
                                        break;
                                    }
                                case Sprite.Align.bottomMiddle:
                                    {
                                        rect.X = useRect.X + useRect.Width / 2 - sprite.m_bmp.Width / 2 - 1;
                                        rect.Y = useRect.Y + useRect.Height - sprite.m_pos.Y;
                                        rect.Width = sprite.m_bmp.Width;
                                        rect.Height = sprite.m_bmp.Height;
                                        break;
                                    }
                                case Sprite.Align.centerMiddle:
                                    {
                                        rect.X = useRect.X + useRect.Width / 2 - sprite.m_bmp.Width / 2 - 1;
                                        rect.Y = useRect.Y + useRect.Height / 2 - sprite.m_bmp.Height / 2 - 1;
                                        rect.Width = sprite.m_bmp.Width;
                                        rect.Height = sprite.m_bmp.Height;
                                        break;
                                    }
                                // An unknown alignment stores an empty rectangle, which draws
                                // nothing and matches no mouse position.
                                default:
                                    {
                                        rect.Width = 0;
                                        rect.Height = 0;
                                        break;
                                    }
                            }
                            // Stored before drawing, so the mouse handlers test the same rectangle
                            // that was painted.
                            m_spritesRect[i] = rect;

                            // The clip is reset after each sprite so the next one can set its own.
                            if (rect.Width != 0 && rect.Height != 0)
                            {
                                g.SetClip(useRect);
                                g.DrawImage(sprite.m_bmp, rect);
                                g.ResetClip();
                            }
                        }
                        else
                        {
                            // Hidden or bitmap-less sprites get an empty rectangle so the mouse
                            // handlers cannot hit them.
                            m_spritesRect[i].Width = 0;
                            m_spritesRect[i].Height = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }
        }
        /// <summary>
        /// Shows the tooltip 10 pixels right of and below the point for 1500 ms. Exceptions are
        /// swallowed.
        /// </summary>
        internal void ShowTooltip(string title, ToolTipIcon icon, string text, System.Drawing.Point point)
        {
            try
            {
                toolTip1.ToolTipTitle = title;
                toolTip1.ToolTipIcon = icon;
                toolTip1.Show(text, this, point.X + 10, point.Y + 10, 1500);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Shows the curve name over a current-value box and, for sprites, calls their mouse-move
        /// callback and shows their tooltip. It relies on the rectangles stored by the last layout
        /// and paint.
        /// </summary>
        void Oscill_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                Rectangle[] rect=null;

                for (int i = 0; i < m_dataArray.Length; i++)
                {
                    if (i == 0)
                    {
                        rect = m_currentRect_L;
                    }
                    else
                    {
                        rect = m_currentRect_R;
                    }
                    for (int j = 0; j < PointsData.GetCurvesCnt(); j++)
                    {
                        CurveDataProperties prop = m_dataArray[i].GetProperties(j);
                        // Only boxes of curves marked Current hold positions filled by
                        // CalcCurrentPosition.
                        if (prop.Current)
                        {
                            if ((rect[j].Width > 0) && (rect[j].Height > 0))
                            {
                                if (rect[j].Contains(e.X, e.Y))
                                {
                                    // The tooltip is shown only when the pointer's X and its Y
                                    // both differ from the last stored point, which avoids
                                    // re-showing it for the same position.
                                    if ((tooltipPoint.X != e.X) && (tooltipPoint.Y != e.Y))
                                    {
                                        tooltipPoint.X = e.X;
                                        tooltipPoint.Y = e.Y;
                                        ShowTooltip("", ToolTipIcon.None, prop.Name, tooltipPoint);
                                    }
                                    // Leaves only this group's curve loop, so the other group's
                                    // boxes are still tested.
                                    break;
                                }
                            }
                        }
                    }
                }
                //аналогично спрайты:
                if (m_sprites != null)
                {
                    // Before the first paint m_spritesRect holds empty rectangles, so no sprite
                    // can be hit.
                    for (int i = 0; i < m_sprites.Length; i++)
                    {
                        Sprite sprite=m_sprites[i];
                        if (sprite.m_bmp != null && sprite.m_visible)
                        {
                            if (m_spritesRect[i].Contains(e.X, e.Y))
                            {
                                // The same position test as above. tooltipPoint changes only when
                                // a sprite tooltip is shown, so the callback can run on several
                                // moves within one sprite.
                                if ((tooltipPoint.X != e.X) && (tooltipPoint.Y != e.Y))
                                {
                                    //вызываем функцию, если назначена:
                                    if (sprite.callOnMouseMove!=null)
                                    {
                                        // Coordinates passed to the callback are relative to the
                                        // sprite's top-left corner as drawn.
                                        sprite.callOnMouseMove(sprite,e.X-m_spritesRect[i].X,e.Y-m_spritesRect[i].Y);
                                    }
                                    
                                    //выдаем подсказку
                                    if (!sprite.m_tooltipstr.Equals(""))
                                    {
                                        // A sprite with an empty tooltip string gets the callback
                                        // but no tooltip.
                                        tooltipPoint.X = e.X;
                                        tooltipPoint.Y = e.Y;
                                        ShowTooltip(sprite.m_tooltiptitle,sprite.m_tooltipicon, sprite.m_tooltipstr, tooltipPoint);
                                    }
                                }
                                
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }

        }
        /// <summary>
        /// Calls the double-click callback of every visible sprite under the pointer. There is no
        /// break, so overlapping sprites all receive the call.
        /// </summary>
        void Oscill_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (m_sprites != null)
                {
                    for (int i = 0; i < m_sprites.Length; i++)
                    {
                        Sprite sprite = m_sprites[i];
                        if (sprite.m_bmp != null && sprite.m_visible)
                        {
                            // Uses the rectangles recorded by the last PaintSprites.
                            if (m_spritesRect[i].Contains(e.X, e.Y))
                            {
                                //вызываем функцию, если назначена:
                                if (sprite.callOnDoubleClick != null)
                                {
                                    // As in the mouse-move handler, the callback gets coordinates
                                    // relative to the sprite's drawn position.
                                    sprite.callOnDoubleClick(sprite, e.X - m_spritesRect[i].X, e.Y - m_spritesRect[i].Y);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddLog(ex);
            }

        }

    }
}
