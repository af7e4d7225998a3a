/*
 * Wraps a native people-counting library as a video plugin. ProcessFrame copies each host frame
 * into a 24bpp bitmap and hands it to a background thread running Count, which sends the fence,
 * mode and tuning values to COUNTER.ExtractNumberPeople and stores the two directional counts. On
 * the same call, ProcessFrame draws the overlay on the caller's frame and raises an alert when the
 * count chosen by the mode reaches the maximum. Settings move between the fields, a
 * ConfigureCounter form and the pipe-separated Configuration string. The counts, fence points and
 * reset flag are shared between the caller's thread and the counting thread.
 */
#region

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using ctr_lib_wrapper;
using ctr_ui;

#endregion

namespace Plugins
{
    public class Main : IDisposable
    {
        #region data

      

        // disposable pattern
        private bool _disposed;
        // ctr
        private Thread _processor;
        /// <summary>
        /// Set to the cloned bitmap at the start of each Count run.
        /// </summary>
        private Bitmap _lastFrame;
        /// <summary>
        /// Created lazily on the first ProcessFrame; EndCTR sets it back to null only when the
        /// native session closes successfully.
        /// </summary>
        private COUNTER _ctr;

        //ctr configuration Form wrapper
        private ConfigureCounter _configureForm;

        // uc variables: modulable
        private int _numberPeopleWay1;
        /// <summary>
        /// Both counts are written by the counting thread through the ref parameters of
        /// ExtractNumberPeople, and read by ProcessFrame and Draw on the caller's thread.
        /// </summary>
        private int _numberPeopleWay2;
        /// <summary>
        /// Holds "x1,y1,x2,y2" in percent of the frame size; an empty value or "no fence" disables
        /// UpdateFence and the fence drawing.
        /// </summary>
        private string _fence;
        /// <summary>
        /// Set by configuration or after an alert is sent, and cleared by Count once it has passed
        /// the flag to the library.
        /// </summary>
        private bool _reset;
        private int _peopleMaxHeight;
        private int _gain;

        /// <summary>
        /// Reset to empty on every ProcessFrame; it keeps a message only on frames where the form's
        /// Delay allowed the alert to be sent.
        /// </summary>
        public string Alert="";

        // arrow thrshold
        private Thresholder _thresholder = new Thresholder();

        // internal variables
        private string _actions = "";
        /// <summary>
        /// Passed to the form's InitDelay each time Configuration is assigned.
        /// </summary>
        private int _startDelay = 5;
        #endregion

        // ctr params

        private COUNTER.CTR_PARAMETERS ctrOptions = new COUNTER.CTR_PARAMETERS();

        #region variables

        /// <summary>
        /// Fence endpoints in pixels of the current frame; when _fence is disabled it keeps its
        /// last value.
        /// </summary>
        private Thresholder.Line fence = new Thresholder.Line();
        

        // uc variables visible user
        private bool _overlay = true;
        /// <summary>
        /// Only "way1", "way2", "way1-way2" and "way2-way1" are handled; any other value gives no
        /// alert and no arrows, and Count leaves the previous native mode in place.
        /// </summary>
        private string _mode = "way1";
        private int _maxPeople = 5;
        /// <summary>
        /// Holds an ARGB integer as a decimal string, such as the result of
        /// Color.ToArgb().ToString(); Draw parses it with Int32.Parse.
        /// </summary>
        private string _color = "";

        #endregion variables


        #region Public Methods

        #region 

        // constructor
        public Main()
        {
            // setup form
            if (_configureForm == null)
            {
                // The form is created once per instance and lives until the process ends; it is
                // shared by the live-edit handler, Configure, Count and the alert logic.
                _configureForm = new ConfigureCounter();
            }
            // Live edits in the form reach the fields through this event, without waiting for the
            // dialog to return OK.
            _configureForm.EvtAlgoChanged += _algoChanged;
       

        }

        // called when user makes changes in the form
        private void _algoChanged(object sender, EventArgs e)
        {

            // Only these seven settings are taken live; the fence and the actions are copied only
            // when Configure's dialog returns OK.
            _overlay = _configureForm.Overlay;
            _maxPeople = _configureForm.MaxPeople;
            _gain = _configureForm.Gain;
            _color = _configureForm.FColor;
            _mode = _configureForm.Mode;
            _peopleMaxHeight = _configureForm.PeopleMaxHeight;
            _reset = _configureForm.Reset;
            
        }
        #endregion
        /// <summary>
        ///     Main image processing function (should not be called if the video driver is not connected)
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        public Bitmap ProcessFrame(Bitmap frame)
        {
            // The COUNTER constructor opens the native session and applies the license, so this
            // first call can be slow.
            if (_ctr == null)
            {
                _ctr = new COUNTER();
            }

            // The fence is scaled before the thread starts, so Count sends coordinates that match
            // this frame's size.
            UpdateFence(frame);

            // Only one counting thread runs at a time. Frames that arrive while it is busy are
            // still drawn and alerted on, but they are not counted.
            if (_processor == null || !_processor.IsAlive)
            {
                // Because IsBackground is false, a running Count keeps the process alive until it
                // returns.
                _processor = new Thread(Count)
                {
                    Name = "People Counter",
                    IsBackground = false
                };

                // we need to use a thread and cannot snapshot directly.
                // that will cause frame lost otherwise


                var clonedFrame = new Bitmap(frame.Width, frame.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                // The copy gives the thread a bitmap in a fixed pixel format that the host cannot
                // change, because the overlay is drawn on the original below. If drawing or Start
                // fails, the copy is released and this frame is skipped.
                try
                {
                    using (var gr = Graphics.FromImage(clonedFrame))
                        gr.DrawImage(frame, 0, 0, clonedFrame.Width, clonedFrame.Height);

                    _processor.Start(clonedFrame);
                }
                catch { clonedFrame.Dispose(); }

                
            }

            // The overlay is drawn after the copy is taken, so the counted pixels never contain
            // the overlay.
            if (_overlay) Draw(frame);

            // The "L" badge sits at 95% of the width and 2% of the height. It is green when the
            // COUNTER constructor's license call set m_bIsLicenseSet, and red otherwise.
            if (_ctr.m_bIsLicenseSet)
            {
                MessageOsd(frame, "L", 0.95f , 0.02f, 0.03f, Color.FromArgb(150, 0, 255, 0), Color.WhiteSmoke);
            } else
            {
                MessageOsd(frame, "L", 0.95f, 0.02f, 0.03f, Color.FromArgb(150, 255, 0, 0), Color.WhiteSmoke);
            }
            

            
            Alert = "";
            // Each mode compares a different count with _maxPeople. For example, in "way1-way2"
            // with way1=12, way2=5 and max 7, the difference 12-5=7 is at least 7, so an alert is
            // raised. These differences are not clamped at zero.
            if (_mode == "way1")
            {
                if (_numberPeopleWay1 >= _maxPeople)
                {
                    Alert = "Number max of people (" + _maxPeople + ")  is reached";
                }
            } 

            else if (_mode == "way2")
            {
                if (_numberPeopleWay2 >= _maxPeople)
                {
                    Alert = "Number max of people (" + _maxPeople + ")  is reached";
                }
            }
            else if (_mode == "way1-way2")
            {
                if ((_numberPeopleWay1 - _numberPeopleWay2) >= _maxPeople)
                {
                    Alert = "Number max of people (" + _maxPeople + ") is reached";
                }
            }
            else if (_mode == "way2-way1")
            {
                if ((_numberPeopleWay2 - _numberPeopleWay1) >= _maxPeople)
                {
                    Alert = "Number max of people (" + _maxPeople + ") is reached";
                }
            }

            // send alert 
            if (!String.IsNullOrEmpty(Alert) && frame!=null)
            {
                // The form's Delay gates sending. When it refuses, Alert is blanked, so callers
                // only see an alert that was actually sent. The clone includes the overlay, and
                // setting _reset makes the next Count send reset=1 to the library.
                if (_configureForm.Delay())
                {
                    _configureForm.SendAlert(Alert,"","", (Bitmap)frame.Clone());
                    _reset = true;
                }
                else
                {
                    Alert = "";
                }
            }

            
            // The same bitmap instance is returned, modified in place.
            return frame;
        }

        // reusable drawing function
        public void MessageOsd(Bitmap frame, string message, float p_x , float p_y , float size_font , Color color_bg , Color color_text)
        {
            Graphics gr = Graphics.FromImage(frame);


            // Position and font size are fractions of the frame. On a 640x480 frame with p_x 0.05,
            // p_y 0.1 and size_font 0.03, this gives x=32, y=48 and a 14-point font
            // (0.03*480=14.4, truncated).
            int x = (int)(p_x * frame.Width);
            int y = (int)(p_y * frame.Height);

            int size = (int)(size_font * frame.Height);

            Font font = new Font("Arial", size);

            Point P1 = new Point(x, y);

            // The background rectangle is sized to the measured text, so it grows with the message
            // length and font.
            SizeF str = gr.MeasureString(message, font);

            Pen rectPen = new Pen(color_text);

            rectPen.Width = 2; //line width

            SolidBrush brush = new SolidBrush(color_bg);
            gr.FillRectangle(brush, new Rectangle(P1, str.ToSize()));
            brush.Dispose();
            brush = new SolidBrush(Color.WhiteSmoke);


            gr.DrawString(message, font, brush, P1);
            brush.Dispose();
            rectPen.Dispose();
            font.Dispose();
            gr.Dispose();
        } 

        // draw interface
        public void Draw(Bitmap frame)
        {
            // define var
            Font fontq = new Font("Arial", 10);
            
            // With the default configuration, this parses WhiteSmoke's ARGB value, -657931.
            Color color = Color.FromArgb(Int32.Parse(_color));
 
            SolidBrush brush = new SolidBrush(color);



            Pen penGray = new Pen(Color.Gray);
            penGray.Width = 2;

            Pen RedPenFill = new Pen(Color.Red);
            RedPenFill.Width = 2;

            Pen BluePenFill = new Pen(Color.RoyalBlue);
            BluePenFill.Width = 2;

            Pen penWhite = new Pen(Color.WhiteSmoke);
            penWhite.Width = 2;

            Thresholder.Arrow arr1 = new Thresholder.Arrow();
            Thresholder.Arrow arr2 = new Thresholder.Arrow();

            Thresholder.Line ln = new Thresholder.Line();

            Color grayTransparent = Color.FromArgb(150, 125, 125, 125);
            Color redTransparent = Color.FromArgb(150, 255, 100, 100);


            int p1x_scaled = 0;
            int p1y_scaled = 0;
            int type = 0;
            int way = 0;
            int adv = 0;



            if (frame == null) return;


            Graphics gr = Graphics.FromImage(frame);
            gr.SmoothingMode = SmoothingMode.AntiAlias;

            // when counter is in delay mode, we draw also a msg in the osd?
            if (_configureForm.GetDelay() > 0)
            {
                // While the form's delay is running, only the wait message is drawn; the fence
                // pixels, line, arrows and counts are skipped, and the drawing objects are
                // released before returning.
                MessageOsd(frame, "Wait: " + _configureForm.GetDelay() + "s", 0.05f, 0.1f, 0.03f, redTransparent, Color.Red);
                fontq.Dispose();
                brush.Dispose();
                penGray.Dispose();
                RedPenFill.Dispose();
                BluePenFill.Dispose();
                penWhite.Dispose();
                gr.Dispose();
                return;
            }


           

            // draw all pix in red or blue
            if (_ctr.m_fence.nb_pix > 0)
            {
              
                // fence_pix is read as records of five ints: x, y, type, way and adv. The loop's
                // own i++ plus the i += 4 below advances by exactly one record. nb_pix only
                // decides whether the walk runs at all; the walk itself covers the whole buffer.
                for (uint i = 0; i < COUNTER.NB_PIX_MAX; i++)
                {
                    unsafe
                    {
                        // The buffer is a fixed array inside _ctr.m_fence, which is a field of a
                        // heap object, so it has to be pinned before it can be read through a
                        // pointer.
                        fixed (int* p = _ctr.m_fence.fence_pix)
                        {
                            // x = fence_pix[i] 
                            p1x_scaled = (int)(p[i] * frame.Width / 352f);
                            // Coordinates come in a 352x288 space and are scaled to the frame. For
                            // example, x=176 on a 704-pixel-wide frame becomes 352.
                            p1y_scaled = (int)(p[i + 1] * frame.Height / 288f);

                            type = p[i + 2];
                            way = p[i + 3];

                            adv = p[i + 4];
                        }
                        i += 4;   // because we read 5 values in this loop for each pix


                        // Only records with way 1 and adv above 2 are drawn, as 4-pixel circles:
                        // red for type 1, blue for anything else.
                        if (way != 1) continue;// the point is old....
                        if (adv <= 2) continue;// the point is old....

                        int taille = 4;
                        if (type == 1)
                        {

                            
                            gr.DrawEllipse(RedPenFill, p1x_scaled, p1y_scaled, taille, taille);
                        }
                        else
                        {
                            gr.DrawEllipse(BluePenFill, p1x_scaled, p1y_scaled, taille, taille);
                        }

                    }
                }



            }


            // fence
            if (!String.IsNullOrEmpty(_fence) && _fence != "no fence")
            {

                // The fence is drawn as a dashed gray line between the pixel endpoints set by
                // UpdateFence.
                penGray.DashStyle = DashStyle.Dash;

                gr.DrawLine(penGray, fence.p1, fence.p2);

                ln.p1 = new Point(fence.p1.X, fence.p1.Y);
                ln.p2 = new Point(fence.p2.X, fence.p2.Y);

                // "way1" and "way2" call set_arrow with the same numbers and differ only in the
                // final flag. Each draws one filled triangle and one count out of _maxPeople.
                if (_mode == "way1")
                {
                    // arrow1
                    _thresholder.set_arrow(ref arr1, ln, 0.15, 0.5, false);

                    // The triangle uses both ends of segment1 and the first point of segment2.
                    gr.FillPolygon(brush, new[] { arr1.segment1.p1, arr1.segment1.p2, arr1.segment2.p1 });

                    MessageOsd(frame, "WAY 1: " + (_numberPeopleWay1) + " / " + _maxPeople, 0.05f, 0.1f, 0.03f, grayTransparent, color);

                }

                else if (_mode == "way2")
                {
                    // arrow1
                    _thresholder.set_arrow(ref arr2, ln, 0.15, 0.5, true);

                    gr.FillPolygon(brush, new[] { arr2.segment1.p1, arr2.segment1.p2, arr2.segment2.p1 });
                    MessageOsd(frame, "WAY 2: " + (_numberPeopleWay2) + " / " + _maxPeople, 0.05f, 0.1f, 0.03f, grayTransparent, color);

                }
                else if (_mode == "way1-way2")
                {
                    
                    // arrow1
                    _thresholder.set_arrow(ref arr1, ln, 0.15, 0.2, false);

                    _thresholder.draw_arrow(gr, arr1, brush, penWhite, fontq, "1");


                    // arrow2
                    _thresholder.set_arrow(ref arr2, ln, 0.15, 0.8, true);
                    _thresholder.draw_arrow(gr, arr2, brush, penWhite, fontq, "2");


                    MessageOsd(frame, "WAY 1: " + (_numberPeopleWay1) , 0.05f, 0.1f, 0.03f, grayTransparent, color);
                    MessageOsd(frame, "WAY 2: " + (_numberPeopleWay2) , 0.05f, 0.15f, 0.03f, grayTransparent, color);


                    // The shown difference is clamped at zero. With way1=3 and way2=5, the OSD
                    // shows 0, while ProcessFrame's alert check uses the unclamped -2.
                    int differenceWay = Math.Max(0, _numberPeopleWay1 - _numberPeopleWay2);
                    MessageOsd(frame, "WAY 1 - WAY 2: " + (differenceWay) + " / " + _maxPeople , 0.05f, 0.2f, 0.03f, grayTransparent, color);

                }

                else if (_mode == "way2-way1")
                {
                    // arrow1
                    _thresholder.set_arrow(ref arr1, ln, 0.1, 0.2, false);
                    _thresholder.draw_arrow(gr, arr1, brush, penWhite, fontq, "1");


                    // arrow2
                    _thresholder.set_arrow(ref arr2, ln, 0.1, 0.8, true);
                    _thresholder.draw_arrow(gr, arr2, brush, penWhite, fontq, "2");


                    MessageOsd(frame, "WAY 1: " + (_numberPeopleWay1) , 0.05f, 0.1f, 0.03f, grayTransparent, color);
                    MessageOsd(frame, "WAY 2: " + (_numberPeopleWay2) , 0.05f, 0.15f, 0.03f, grayTransparent, color);


                    int differenceWay = Math.Max(0, _numberPeopleWay2 - _numberPeopleWay1);
                    MessageOsd(frame, "WAY 2 - WAY 1: " + (differenceWay) + " / " + _maxPeople , 0.05f, 0.2f, 0.03f, grayTransparent, color);

                }
            }




            // Every GDI+ object created at the top of Draw is released here, after the last
            // drawing call.
            fontq.Dispose();
            brush.Dispose();
            penGray.Dispose();
            RedPenFill.Dispose();
            BluePenFill.Dispose();
            penWhite.Dispose();
            gr.Dispose();
        }

        // fence keeps the pixel coordinates of _fence for Count and Draw, whether or not the
        // overlay is drawn.
        private void UpdateFence(Bitmap frame)
        {
            if (String.IsNullOrEmpty(_fence) || _fence == "no fence") return;

            // The string needs four comma-separated numbers, parsed with the current culture. For
            // example, "5,5,50,50" on a 640x480 frame gives p1 (32,24) and p2 (320,240).
            string[] fenceParts = _fence.Split(',');
            // scales UI coords (%) to image coords (360, 288)
            double wRatio = frame.Width / 100.0;
            double hRatio = frame.Height / 100.0;

            // line
            fence.p1 = new Point((int)(wRatio * Convert.ToDouble(fenceParts[0])), (int)(hRatio * Convert.ToDouble(fenceParts[1])));
            fence.p2 = new Point((int)(wRatio * Convert.ToDouble(fenceParts[2])), (int)(hRatio * Convert.ToDouble(fenceParts[3])));
        }

        /// <summary>
        /// Runs on _processor and receives the 24bpp clone made in ProcessFrame.
        /// </summary>
        public void Count(object frame)
        {
            _lastFrame = (Bitmap)frame;
            // Any exception inside the counting step is swallowed, so a failing frame leaves the
            // previous counts in place.
            try
            {

                if (_ctr != null)
                {

                    // The clone has the frame's size, so the pixel fence computed by UpdateFence
                    // matches it.
                    ctrOptions.x1 = fence.p1.X;
                    ctrOptions.y1 = fence.p1.Y;
                    ctrOptions.x2 = fence.p2.X;
                    ctrOptions.y2 = fence.p2.Y;
                    
                    if (_mode == "way1")
                    {
                        // The native mode numbers 1 to 4 follow the order of the four mode
                        // strings.
                        ctrOptions.mode = 1;
                    }
                    else if (_mode == "way2")
                    {
                        ctrOptions.mode = 2;
                    }
                    else if (_mode == "way1-way2")
                    {
                        ctrOptions.mode = 3;
                    }
                    else if (_mode == "way2-way1")
                    {
                        ctrOptions.mode = 4;
                    }

                    // _reset is consumed here: the library sees 1 for exactly one frame, after an
                    // alert or a configured reset. It is cleared only when read as set, so a flag
                    // set after the read waits for the next frame.
                    ctrOptions.reset = Convert.ToInt32(_reset);
                    if (ctrOptions.reset == 1) _reset = false;

                    ctrOptions.maxPeople = _maxPeople;
                    ctrOptions.peopleMaxHeight = _peopleMaxHeight;
                    ctrOptions.gain = _gain;
                    // Sends 1 while the form reports that configuration is in progress.
                    ctrOptions.config = Convert.ToInt32(_configureForm.IsConfiguring());

                   // ExtractNumberPeople returns false without changing the counts when no session
                   // is open or setFrame fails. On success, it also refreshes _ctr.m_fence, which
                   // Draw reads for the pixel markers.
                   _ctr.ExtractNumberPeople((Bitmap)frame,  ctrOptions, ref _numberPeopleWay1, ref _numberPeopleWay2);


                    if (_configureForm != null)
                    {
                        // The form receives the copy upright, the wrapper having undone its flip.
                        _configureForm.UpdateFrame((Bitmap)frame);


                    }

                }
            }
            catch
            {
            }

        }


        #region configuration
        /// <summary>
        ///     Get plugin configuration. This data will be stored in the scenario. If these data change through the Configure
        ///     function call, the scenario will be updated and saved
        /// </summary>
        /// <returns></returns>
        public string Configuration
        {
            get
            {
                // Fields are joined in a fixed order that the setter reads back by index. A
                // default configuration serializes as
                // "COUNTER_OPTIONS|True|5,5,50,50|way1|10000|False|25|2|-657931|" when _actions is
                // empty.
                return
                    "COUNTER_OPTIONS|" + _overlay + "|" + _fence + "|" + _mode + "|" +
                    _maxPeople + "|" + _reset + "|" + _peopleMaxHeight + "|" + _gain + "|" + _color + "|" + _actions;
            }
            // Any string containing the marker is split on '|' and must have at least ten fields,
            // indices 1 to 9. Any other string loads the defaults, which leave _actions unchanged.
            set
            {
                // overwrite user settings
                if (value.Contains("COUNTER_OPTIONS"))
                {
                    string[] options_received = value.Split('|');

                    _overlay = Convert.ToBoolean(options_received[1].ToLower());
                    _fence = options_received[2];
                    _mode = options_received[3];
                    _maxPeople = Convert.ToInt32(options_received[4].ToLower());
                    _reset = Convert.ToBoolean(options_received[5].ToLower());
                    _peopleMaxHeight =  Convert.ToInt32(options_received[6].ToLower());
                    _gain = Convert.ToInt32(options_received[7].ToLower());
                    _color = options_received[8];
                    _actions = options_received[9];

                    
                }
                else
                {
                    // default config
                    _overlay = true;
                    _maxPeople = 10000;
                    _gain = 2;
                    _mode = "way1";
                    _fence = "5,5,50,50";
                    _peopleMaxHeight = 25;
                    _color = Color.WhiteSmoke.ToArgb().ToString();
                    _reset = false;

                }

                // update the form...
                if (_configureForm != null)
                {
                    // send back the readonly config to form data

                    _configureForm.Overlay = _overlay;
                    // The loaded values are pushed into the form, and its delay is restarted each
                    // time a configuration is assigned.
                    _configureForm.MaxPeople = _maxPeople;
                    _configureForm.Gain = _gain;
                    _configureForm.Mode = _mode;
                    _configureForm.PeopleMaxHeight = _peopleMaxHeight;
                    _configureForm.Reset = _reset;
                    _configureForm.Fence = _fence;
                    _configureForm.FColor = _color;
                    _configureForm.SetActions(_actions);

                    _configureForm.InitDelay(_startDelay);
                }


            }
        }

        /// <summary>
        ///     This function is called when the plugin is hosted by the Configurator
        /// </summary>
        /// <returns>
        /// 
        /// </returns>
        public string Configure()
        {
            // show the form (before showing, set all variables to be able to see user name, both, ...) 
            if (_configureForm != null)
            {
                // send back the readonly config to form data

                _configureForm.Overlay = _overlay;
                _configureForm.MaxPeople = _maxPeople;
                _configureForm.Gain = _gain;
                _configureForm.Mode = _mode;
                _configureForm.PeopleMaxHeight = _peopleMaxHeight;
                _configureForm.Reset = _reset;
                _configureForm.Fence = _fence;
                _configureForm.FColor = _color;

            }

           
            

            // The dialog is modal. OK copies all nine settings back, including the fence and
            // actions. Cancel keeps the fields, although live edits may already have been applied
            // by _algoChanged. The serialized configuration is returned in both cases.
            if (_configureForm.ShowDialog() == DialogResult.OK)
            {
                _overlay = _configureForm.Overlay;
                _maxPeople = _configureForm.MaxPeople;
                _gain = _configureForm.Gain;
                _mode = _configureForm.Mode;
                _peopleMaxHeight = _configureForm.PeopleMaxHeight;
                _reset = _configureForm.Reset;
                _actions = _configureForm.Actions;
                _fence = _configureForm.Fence;
                _color = _configureForm.FColor;

               
                

            }


            return Configuration;
        }

        #endregion

        #endregion Public Methods

        #region disposable pattern

        public void Dispose()
        {
            // The native session is closed only on this explicit path; the finalizer passes false.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    EndCTR();
                }

                _disposed = true;
            }
        }

        /// <summary>
        ///     Closes CTR properly
        /// </summary>
        private void EndCTR()
        {
            try
            {
                // Clearing CTRInited first makes any later ExtractNumberPeople call return false.
                if (_ctr != null && _ctr.CTRInited)
                {
                    _ctr.CTRInited = false;        // avoid multiple processor creation
                    
                    _processor.Abort();   // should call EndFrame ...
                    int count = 0;
                    // Waits up to 10 x 200 ms = 2 s for the thread. If it is still alive, the
                    // method returns without closing the session and leaves _ctr set.
                    while (_processor.IsAlive)
                    {
                        count++;
                        Thread.Sleep(200);
                        if (count >= 10) return;
                    }

                    

                    // _ctr is cleared only when close_ctr reports success; otherwise it keeps the
                    // instance.
                    if (_ctr.close_ctr())
                    {
                        _ctr = null;
                    }
                }
            }
            catch
            {
            }
        }

        // use C# finalizer syntax for finalization code
        // This finalizer will run only if the Dispose method 
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide finalizer in types derived from this class.
        ~Main()
        {
            // With disposing false, EndCTR is skipped, so finalization only marks the object
            // disposed.
            Dispose(false);
        }

        #endregion
    }
}
