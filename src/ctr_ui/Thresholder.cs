/*
 * Provides a drawing panel where the user drags a fence line over a scaled video frame; both
 * endpoints are kept as percentages (0 to 100) of the panel's width and height, not as pixels.
 * Mouse down, move and up update RectStart and RectStop, derive a normalized area rectangle and
 * raise BoundsChanged. OnPaint turns the percentages back into pixels. It draws the fence, a red
 * measure segment sized by PeopleSize and, depending on Mode, one or two direction arrows built by
 * set_arrow and filled by draw_arrow. Area and Fence expose the same state as comma-separated
 * strings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ctr_ui
{
    /// <summary>
    /// Represents a Rectangle selector panel
    /// </summary>
    public sealed class Thresholder : Panel
    {
        private IContainer components;
        private bool _bMouseDown;
        /// <summary>
        /// Fence endpoints in percent units of the panel, not pixels; after a completed drag
        /// RectStart.X is less than RectStop.X.
        /// </summary>
        public Point RectStart = Point.Empty;
        public Point RectStop = Point.Empty;

        /// <summary>
        /// Selects which arrows OnPaint draws: "way1", "way2", "way1-way2" or "way2-way1"; any
        /// other value draws the fence and measure line only.
        /// </summary>
        public string Mode="way1";

        /// <summary>
        /// Percentage of the fence length, counted from RectStart, that OnPaint marks with the red
        /// measure segment.
        /// </summary>
        public int PeopleSize;

        /// <summary>
        /// Segment between two pixel points, used for the fence and for each part of an arrow.
        /// </summary>
        public struct Line
        {
            public Point p1;
            public Point p2;
        };

        /// <summary>
        /// trunc is the arrow shaft laid across the fence with its tip at trunc.p2; segment1 and
        /// segment2 run from the two head wing points to that tip.
        /// </summary>
        public struct Arrow
        {
            public Line trunc;
            public Line segment1;
            public Line segment2;
        }

        private Rectangle _areaRectangle = Rectangle.Empty;
        private Color _color = Color.WhiteSmoke;

        private Bitmap _lastFrame;
        private int _delay;


        public Thresholder()
        {
            InitializeComponent();

            // Double buffering with all painting in WM_PAINT avoids flicker, since every mouse
            // move repaints the frame and overlay.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            Margin = new Padding(0, 0, 0, 0);
            Padding = new Padding(0, 0, 3, 3);

            BackgroundImageLayout = ImageLayout.Stretch;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && _lastFrame != null)
                _lastFrame.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Thresholder));
            this.SuspendLayout();
            // 
            // Thresholder
            // 
            this.BackColor = System.Drawing.Color.Black;
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.MinimumSize = new System.Drawing.Size(100, 100);
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }

        #region Public Members

        /// <summary>
        /// Gets or sets the area
        /// </summary>
        public string Area
        {
            get
            {

                // An empty rectangle reads back as "", so callers can tell "no area" apart from a
                // real zero-sized rectangle.
                if (_areaRectangle == Rectangle.Empty) return "";
                return _areaRectangle.X + "," + _areaRectangle.Y + "," + _areaRectangle.Width + "," + _areaRectangle.Height;
            }
            set
            {

                if (string.IsNullOrEmpty(value))
                {
                    _areaRectangle = Rectangle.Empty;
                    return;
                }

                // Expects "X,Y,Width,Height" in percent units; fewer than four parts makes the
                // indexing throw, and non-numeric parts make Convert throw.
                String[] areaS = value.Split(',');

                _areaRectangle = new Rectangle(Convert.ToInt32(areaS[0]), Convert.ToInt32(areaS[1]), Convert.ToInt32(areaS[2]), Convert.ToInt32(areaS[3]));

            }
        }

        /// <summary>
        /// Gets or sets the fence line
        /// </summary>
        public string Fence
        {
            get
            {
                // Always yields four numbers, so an unset fence reads as "0,0,0,0" rather than an
                // empty string.
                return RectStart.X + "," + RectStart.Y  + "," + RectStop.X + "," + RectStop.Y;
            }
            set
            {

                if (string.IsNullOrEmpty(value))
                {
                    RectStart = Point.Empty;
                    RectStop = Point.Empty;
                    return;
                }

                String[] areaS = value.Split(',');
                RectStart = new Point(Convert.ToInt32(areaS[0]), Convert.ToInt32(areaS[1]));
                RectStop = new Point(Convert.ToInt32(areaS[2]), Convert.ToInt32(areaS[3]));
            }
        }



        /// <summary>
        /// Gets or sets the color of the selection area
        /// </summary>
        [DefaultValue(typeof(Color), "WhiteSmoke")]
        public Color Color
        {
            get { return _color; }
            set { _color = value; }
        }

        public int Delay
        {
            get
            {
                return _delay;
            }

            set
            {
                _delay = value;
            }
        }

        /// <summary>
        /// get or set image
        /// </summary>
        public Bitmap LastFrame
        {
            // Takes ownership of the bitmap: the previous frame is disposed here and the current
            // one in Dispose, so callers must not reuse a bitmap after passing it in.
            set
            {
                if (_lastFrame != null)
                    _lastFrame.Dispose();

                _lastFrame = value;
                Invalidate();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Event that is called when the fence has been drawn
        /// </summary>
        public event EventHandler BoundsChanged;

        /// <summary>
        /// Event that is called when the bounds are changed
        /// </summary>
        private void OnBoundsChanged()
        {
            EventHandler handler = BoundsChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Resets only the area rectangle; the fence points stay and no repaint is requested.
        /// </summary>
        public void ClearRectangles()
        {
            _areaRectangle = Rectangle.Empty;
        }

        /// <summary>
        /// Invoked when the mouse has is pressed down
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Converts the pixel position to a percentage, e.g. e.X 100 on a 400-pixel-wide panel
            // gives 25; only the upper bound is clamped to 100.
            int X = Convert.ToInt32(e.X * 1.0 / (this.Width * 1.0) * 100);
            int Y = Convert.ToInt32(e.Y * 1.0 / (this.Height * 1.0) * 100);

            if (X > 100) X = 100;
            if (Y > 100) Y = 100;
            // Start and stop begin at the same point, so the fence grows from here as OnMouseMove
            // moves RectStop.
            RectStop = new Point(X, Y);
            RectStart = new Point(X, Y);
            _bMouseDown = true;
        }

        /// <summary>
        /// Invoked on the mouse up event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            int X = Convert.ToInt32(e.X * 1.0 / (this.Width * 1.0) * 100);
            int Y = Convert.ToInt32(e.Y * 1.0 / (this.Height * 1.0) * 100);

            if (X > 100) X = 100;
            if (Y > 100) Y = 100;
            RectStop = new Point(X, Y);

           // A drag shorter than 5 percent units counts as a click and selects the whole panel,
           // e.g. down at (50,50) and up at (52,53) is about 3.6 apart.
           if (Math.Sqrt(Math.Pow(X - RectStart.X, 2) + Math.Pow(Y - RectStart.Y, 2)) < 5)
            {
                RectStart = new Point(0,0);
                RectStop =  new Point(100,100);
            }

            // Takes the per-axis minimum and maximum so the area rectangle has a non-negative size
            // whatever the drag direction.
            Point p1 = new Point(), p2=new Point();
            p1.X = RectStart.X;
            if (RectStop.X < RectStart.X) p1.X = RectStop.X;
            p1.Y = RectStart.Y;
            if (RectStop.Y < RectStart.Y) p1.Y = RectStop.Y;
            p2.X = RectStop.X;
            if (RectStop.X < RectStart.X) p2.X = RectStart.X;
            p2.Y = RectStop.Y;
            if (RectStop.Y < RectStart.Y) p2.Y = RectStart.Y;

            Size size = new Size(p2.X - p1.X, p2.Y - p1.Y);

            _areaRectangle = new Rectangle(p1, size);
       
            // Orders the fence left to right so later code can rely on RectStart.X < RectStop.X;
            // equal X values also swap. For example, start (80,10) and stop (20,50) give area
            // (20,10,60,40), then start (20,50) and stop (80,10).
            if (RectStart.X >= RectStop.X)
            {
               
                Point tmp = RectStart;

                RectStart = RectStop;
                RectStop = tmp;
               
            }

            _bMouseDown = false;
            OnBoundsChanged();
        }

        /// <summary>
        /// Invoked when the mouse is moved
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            
            // Only a drag that began inside the panel moves the stop point; the repaint below runs
            // on every move anyway.
            if (_bMouseDown)
            {
                int X = Convert.ToInt32(e.X * 1.0 / (this.Width * 1.0) * 100);
                int Y = Convert.ToInt32(e.Y * 1.0 / (this.Height * 1.0) * 100);

                if (X > 100) X = 100;
                if (Y > 100) Y = 100;
                RectStop = new Point(X, Y);
            }

            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Leaving the panel ends the drag without the mouse-up steps, so the area rectangle is
            // not rebuilt and BoundsChanged is not raised.
            _bMouseDown = false;
        }

        /// <summary>
        /// Invoked when the panel repaints
        /// </summary>
        /// <param name="pe"></param>
        protected override void OnPaint(PaintEventArgs pe)
        {
            // Paints under a lock on this control. The empty catch below swallows drawing errors
            // so the pens, brush and font are disposed and Monitor.Exit is still reached.
            System.Threading.Monitor.Enter(this);

            // get graphics
            Graphics gr = pe.Graphics;

            gr.SmoothingMode = SmoothingMode.AntiAlias;

            Line line;

            Pen gray = new Pen(Color.Gray);
            gray.Width = 2;
            gray.DashStyle = DashStyle.Dash;

            Arrow arrow1 = new Arrow(), arrow2 = new Arrow();

            Pen drawPen = new Pen(_color);
            drawPen.Width = 2;

            SolidBrush fileBrush = new SolidBrush(_color);

            Pen redPen = new Pen(Color.OrangeRed);
            redPen.Width = 3;

            Font drawFont = new Font("Arial", 10);
         
            try {

                // width and height with ratio applied
                double dWidth = Width / 100.0;
                // One percent of the panel size in pixels, used to map the stored percentages back
                // to screen coordinates.
                double dHeight = Height / 100.0;

                // scale frame to fit panel
                if (_lastFrame != null)
                    gr.DrawImage(_lastFrame, 0, 0, Width, Height);

                Point p1 = new Point(Convert.ToInt32(RectStart.X * dWidth), Convert.ToInt32(RectStart.Y * dHeight));
                Point p2 = new Point(Convert.ToInt32(RectStop.X * dWidth), Convert.ToInt32(RectStop.Y * dHeight));

                gr.DrawLine(gray, p1, p2);

                // The measure line and arrows are hidden while dragging, so only the dashed fence
                // follows the cursor.
                if (!_bMouseDown)
                {
                    line.p1 = new Point(p1.X, p1.Y);
                    line.p2 = new Point(p2.X, p2.Y);


                    // Passing (100 - PeopleSize)/100 measured from p2 puts the point PeopleSize
                    // percent of the length away from p1. For example, with PeopleSize 25 the red
                    // segment covers the first quarter of the fence.
                    Point measureLine = get_position_on_fence(line, (100 - PeopleSize) / 100.0);

                    gr.DrawLine(redPen, line.p1, measureLine);

                    if (Mode == "way1")
                    {
                       
                        // One arrow at the middle of the fence; the false flag keeps the shaft's
                        // default orientation.
                        set_arrow(ref arrow1, line, 0.15, 0.5, false);
                                              
                        draw_arrow(gr, arrow1, fileBrush, drawPen, drawFont, "1");
                    }
                    else if (Mode == "way2")
                    {
                        
                        set_arrow(ref arrow2, line, 0.15, 0.5, true);
                        
                        draw_arrow(gr, arrow2, fileBrush, drawPen, drawFont, "2");
                    }
                    else if (Mode == "way1-way2")
                    {
                        // With both directions, the arrows sit at 20% and 80% of the way from p2
                        // to p1 so they do not overlap; the sign label at p1 is the only
                        // difference from "way2-way1".
                        set_arrow(ref arrow1, line, 0.15, 0.2, false);
                        set_arrow(ref arrow2, line, 0.15, 0.8, true);

                        draw_arrow(gr, arrow1, fileBrush, drawPen, drawFont, "1");
                        draw_arrow(gr, arrow2, fileBrush, drawPen, drawFont, "2");

                        gr.DrawString("(-)", drawFont, fileBrush, new Point(line.p1.X, line.p1.Y));
                    }
                    else if (Mode == "way2-way1")
                    {
                        set_arrow(ref arrow1, line, 0.15, 0.2, false);
                        set_arrow(ref arrow2, line, 0.15, 0.8, true);

                        draw_arrow(gr, arrow1, fileBrush, drawPen, drawFont, "1");
                        draw_arrow(gr, arrow2, fileBrush, drawPen, drawFont, "2");
                        
                        gr.DrawString("(+)", drawFont, fileBrush, new Point(line.p1.X, line.p1.Y));
                    }


                }
            }
            catch {
            }

            fileBrush.Dispose();
            gray.Dispose();
            drawPen.Dispose();
            redPen.Dispose();
            drawFont.Dispose();

            System.Threading.Monitor.Exit(this);
            base.OnPaint(pe);
        }

        #endregion 

        #region Public Methods

        /// <summary>
        /// Returns the point at the given fraction of the fence length, walking from line.p2 toward
        /// line.p1. Adding 2π to the angle does not change cos or sin. For example, p1 (0,0), p2
        /// (100,0) and fraction 0.25 give angle π and the point (75,0). Results are truncated to
        /// whole pixels.
        /// </summary>
        public Point get_position_on_fence(Line line, double arrow_slider_position)
        {
            Point out1 = new Point();

            double dis = Math.Sqrt((line.p1.X - line.p2.X) * (line.p1.X - line.p2.X) +
                                    (line.p1.Y - line.p2.Y) * (line.p1.Y - line.p2.Y));

            double ang = Math.Atan2(line.p1.Y - line.p2.Y, line.p1.X - line.p2.X);

            out1.X = (int)(line.p2.X + dis * arrow_slider_position * Math.Cos(ang + Math.PI * 2));
            out1.Y = (int)(line.p2.Y + dis * arrow_slider_position * Math.Sin(ang + Math.PI * 2));

            return out1;
        }

        /// <summary>
        /// Fills the triangle formed by the two head wing points and the tip, then writes the label
        /// at the tip.
        /// </summary>
        public void draw_arrow(Graphics g, Arrow a, SolidBrush brush_a, Pen pen_a, Font font_a, string label_a)
        {
            g.FillPolygon(brush_a,new Point[3]{a.segment1.p1,a.segment1.p2,a.segment2.p1});

            g.DrawString(label_a, font_a, brush_a, new Point(a.trunc.p2.X, a.trunc.p2.Y));
        }



        /// <summary>
        /// Builds an arrow crossing the fence at arrow_position, measured from p2 as in
        /// get_position_on_fence. The shaft is perpendicular to the fence and extends arrow_size
        /// times the fence length to each side. For example, p1 (0,0), p2 (200,0), position 0.5 and
        /// size 0.15 give centre (100,0), arrow_len 30, and shaft from (100,30) to tip (100,-30).
        /// </summary>
        public void set_arrow(ref Arrow a, Line line, double arrow_size, double arrow_position, bool way)
        {
            Point temp = new Point();

            double dis = Math.Sqrt((line.p1.X - line.p2.X) * (line.p1.X - line.p2.X) +
                                    (line.p1.Y - line.p2.Y) * (line.p1.Y - line.p2.Y));

            double ang = Math.Atan2(line.p1.Y - line.p2.Y, line.p1.X - line.p2.X);

            temp.X = (int) (line.p2.X + dis * arrow_position * Math.Cos(ang + Math.PI * 2));
            temp.Y = (int) (line.p2.Y + dis * arrow_position * Math.Sin(ang + Math.PI * 2));

            double arrow_len = dis * arrow_size;

            a.trunc.p2.X = (int) (temp.X + arrow_len * Math.Cos(ang + Math.PI/2));
            a.trunc.p2.Y = (int)(temp.Y + arrow_len * Math.Sin(ang + Math.PI / 2));

            a.trunc.p1.X = (int)(temp.X + arrow_len * Math.Cos(ang - Math.PI/2));
            a.trunc.p1.Y = (int)(temp.Y + arrow_len * Math.Sin(ang - Math.PI/2));

            // Swapping the shaft ends moves the tip to the other side of the fence, which gives
            // the opposite direction.
            if (way)
            {
                temp.X = a.trunc.p1.X;
                temp.Y = a.trunc.p1.Y;
                a.trunc.p1.X = a.trunc.p2.X;
                a.trunc.p1.Y = a.trunc.p2.Y;
                a.trunc.p2.X = temp.X;
                a.trunc.p2.Y = temp.Y;
            }

            // The head is 30% of the half-shaft length but at least 10 pixels, so short fences
            // still get a visible head.
            double arrow_len_head = Math.Max(arrow_len * 0.3,10);

            // This angle points from the tip back along the shaft. Rotating it by ±π/8 places the
            // two wing points behind the tip, 22.5 degrees either side of the shaft.
            ang = Math.Atan2(a.trunc.p1.Y - a.trunc.p2.Y, a.trunc.p1.X - a.trunc.p2.X);

            a.segment1.p1.X = (int)(a.trunc.p2.X + arrow_len_head * Math.Cos(ang + Math.PI / 8));
            a.segment1.p1.Y = (int)(a.trunc.p2.Y + arrow_len_head * Math.Sin(ang + Math.PI / 8));
            a.segment1.p2.X = a.trunc.p2.X;
            a.segment1.p2.Y = a.trunc.p2.Y;

            a.segment2.p1.X = (int)(a.trunc.p2.X + arrow_len_head * Math.Cos(ang - Math.PI / 8));
            a.segment2.p1.Y = (int)(a.trunc.p2.Y + arrow_len_head * Math.Sin(ang - Math.PI / 8));
            a.segment2.p2.X = a.trunc.p2.X;
            a.segment2.p2.Y = a.trunc.p2.Y;




          }

        #endregion
    }
}
