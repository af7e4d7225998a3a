/*
 * A WinForms dialog for editing counter settings. On Load it copies the public fields into a
 * fence-drawing control and the widgets, and the OK button copies the widget values back. While
 * pnlAdvanced is enabled, every widget change writes the current values to the public fields and
 * raises EvtAlgoChanged. The alert and license tabs host their own controls, and their CloseForm
 * events run the same OK handler. The dialog also keeps an alert cooldown: Delay passes at most
 * once per AlertDelay seconds, GetDelay reports the seconds left, and UpdateFrame hands frames and
 * that countdown to the fence control.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;


namespace ctr_ui
{
    /// <summary>
    /// Dialog box to configure the counter displaying tool, its alert and license
    /// </summary>
    public class ConfigureCounter : Form
    {
        System.ComponentModel.IContainer components;
        Button button1;
        NumericUpDown numMaxPeople;
        Label label6;
        Panel pnlAdvanced;
        CheckBox chkOverlay;
        RadioButton rb_way1;
        RadioButton rb_way2;
        RadioButton rb_way1way2;
        RadioButton rb_way2way1;
        Label label1;
        GroupBox groupBox1;
        TrackBar trackBar_threshold;
        GroupBox groupBox2;
        GroupBox groupBox3;
        CheckBox checkBox_btn_reset;
        ToolTip toolTip1;
        TabControl tabControlPlug;
        TabPage tabPluginOptions;
        TabPage tabPage2;
        GroupBox groupBox4;
        TrackBar trackBar_gain;
        ColorDialog colorDialog_arrow;
        Button button_color;
        TabPage tabPage1;

        // Counter properties
        public bool Overlay = true;
        public string Fence = "";
        public Color Fence_color = Color.WhiteSmoke;
        public string Mode = "";

        // Alert delay
        public int AlertDelay = 5;
        /// <summary>
        /// Holds the time of the last alert that passed Delay. It starts as DateTime.MinValue, so
        /// the first Delay call succeeds and GetDelay returns 0 until InitDelay or Delay sets it.
        /// </summary>
        DateTime _previousAlrTime;

        // Counter reset
        public bool Reset;

        // max people
        public int MaxPeople = 1;

        //people max height
        public int PeopleMaxHeight;

        public int Gain = 1;

        public string Actions;

        /// <summary>
        /// Created once in the constructor. The field has no initializer, so the constructor's null
        /// check always finds it null.
        /// </summary>
        readonly Thresholder _thresholder1;
        readonly actions.Actions _actions1;
        readonly license.License _license;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            button1 = new Button();
            numMaxPeople = new NumericUpDown();
            label6 = new Label();
            pnlAdvanced = new Panel();
            chkOverlay = new CheckBox();
            rb_way1 = new RadioButton();
            rb_way2 = new RadioButton();
            rb_way1way2 = new RadioButton();
            rb_way2way1 = new RadioButton();
            label1 = new Label();
            groupBox1 = new GroupBox();
            trackBar_threshold = new TrackBar();
            groupBox2 = new GroupBox();
            groupBox3 = new GroupBox();
            checkBox_btn_reset = new CheckBox();
            toolTip1 = new ToolTip(components);
            tabControlPlug = new TabControl();
            tabPluginOptions = new TabPage();
            button_color = new Button();
            groupBox4 = new GroupBox();
            trackBar_gain = new TrackBar();
            tabPage2 = new TabPage();
            tabPage1 = new TabPage();
            colorDialog_arrow = new ColorDialog();
            ((System.ComponentModel.ISupportInitialize)numMaxPeople).BeginInit();
            groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)trackBar_threshold).BeginInit();
            groupBox2.SuspendLayout();
            groupBox3.SuspendLayout();
            tabControlPlug.SuspendLayout();
            tabPluginOptions.SuspendLayout();
            groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)trackBar_gain).BeginInit();
            SuspendLayout();
            // 
            // button1
            // 
            button1.Location = new Point(735, 345);
            button1.Name = "button1";
            button1.Size = new Size(38, 23);
            button1.TabIndex = 78;
            button1.Text = "OK";
            button1.UseVisualStyleBackColor = true;
            button1.Click += Button1Click;
            // 
            // numMaxPeople
            // 
            numMaxPeople.Location = new Point(208, 19);
            numMaxPeople.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            numMaxPeople.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numMaxPeople.Name = "numMaxPeople";
            numMaxPeople.Size = new Size(87, 20);
            numMaxPeople.TabIndex = 86;
            numMaxPeople.Tag = "0";
            numMaxPeople.Value = new decimal(new int[] { 1, 0, 0, 0 });
            numMaxPeople.ValueChanged += numMaxPeople_ValueChanged;
            // 
            // label6
            // 
            label6.Location = new Point(337, 348);
            label6.Name = "label6";
            label6.Size = new Size(166, 23);
            label6.TabIndex = 1;
            label6.Text = "Drag out a fence to count people";
            // 
            // pnlAdvanced
            // 
            pnlAdvanced.Location = new Point(340, 23);
            pnlAdvanced.Name = "pnlAdvanced";
            pnlAdvanced.Size = new Size(433, 311);
            pnlAdvanced.TabIndex = 88;
            // 
            // chkOverlay
            // 
            chkOverlay.AutoSize = true;
            chkOverlay.Checked = true;
            chkOverlay.CheckState = CheckState.Checked;
            chkOverlay.Location = new Point(18, 300);
            chkOverlay.Name = "chkOverlay";
            chkOverlay.Size = new Size(118, 17);
            chkOverlay.TabIndex = 84;
            chkOverlay.Text = "Show counter OSD";
            chkOverlay.UseVisualStyleBackColor = true;
            // 
            // rb_way1
            // 
            rb_way1.AutoSize = true;
            rb_way1.Checked = true;
            rb_way1.Location = new Point(22, 31);
            rb_way1.Name = "rb_way1";
            rb_way1.Size = new Size(56, 17);
            rb_way1.TabIndex = 97;
            rb_way1.TabStop = true;
            rb_way1.Text = "Way 1";
            rb_way1.UseVisualStyleBackColor = true;
            rb_way1.CheckedChanged += rb_way1_CheckedChanged;
            // 
            // rb_way2
            // 
            rb_way2.AutoSize = true;
            rb_way2.Location = new Point(22, 69);
            rb_way2.Name = "rb_way2";
            rb_way2.Size = new Size(56, 17);
            rb_way2.TabIndex = 93;
            rb_way2.Text = "Way 2";
            rb_way2.UseVisualStyleBackColor = true;
            rb_way2.CheckedChanged += rb_way2_CheckedChanged;
            // 
            // rb_way1way2
            // 
            rb_way1way2.AutoSize = true;
            rb_way1way2.Location = new Point(22, 109);
            rb_way1way2.Name = "rb_way1way2";
            rb_way1way2.Size = new Size(96, 17);
            rb_way1way2.TabIndex = 93;
            rb_way1way2.Text = "Way 1 - Way 2";
            rb_way1way2.UseVisualStyleBackColor = true;
            rb_way1way2.CheckedChanged += rb_way1way2_CheckedChanged;
            // 
            // rb_way2way1
            // 
            rb_way2way1.AutoSize = true;
            rb_way2way1.Location = new Point(22, 147);
            rb_way2way1.Name = "rb_way2way1";
            rb_way2way1.Size = new Size(96, 17);
            rb_way2way1.TabIndex = 99;
            rb_way2way1.Text = "Way 2 - Way 1";
            rb_way2way1.UseVisualStyleBackColor = true;
            rb_way2way1.CheckedChanged += rb_way2way1_CheckedChanged;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(19, 23);
            label1.Name = "label1";
            label1.Size = new Size(157, 13);
            label1.TabIndex = 101;
            label1.Text = "Number of people max entering:";
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(rb_way2way1);
            groupBox1.Controls.Add(rb_way1);
            groupBox1.Controls.Add(rb_way2);
            groupBox1.Controls.Add(rb_way1way2);
            groupBox1.Location = new Point(18, 88);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(130, 188);
            groupBox1.TabIndex = 103;
            groupBox1.TabStop = false;
            groupBox1.Text = " Mode";
            // 
            // trackBar_threshold
            // 
            trackBar_threshold.BackColor = SystemColors.ButtonHighlight;
            trackBar_threshold.Location = new Point(24, 19);
            trackBar_threshold.Maximum = 100;
            trackBar_threshold.Name = "trackBar_threshold";
            trackBar_threshold.Orientation = Orientation.Vertical;
            trackBar_threshold.Size = new Size(45, 156);
            trackBar_threshold.TabIndex = 103;
            trackBar_threshold.Scroll += trackBar_threshold_Scroll;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(label1);
            groupBox2.Controls.Add(numMaxPeople);
            groupBox2.Location = new Point(18, 23);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(310, 59);
            groupBox2.TabIndex = 104;
            groupBox2.TabStop = false;
            groupBox2.Text = "Alert";
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(trackBar_threshold);
            groupBox3.Location = new Point(154, 88);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new Size(84, 188);
            groupBox3.TabIndex = 105;
            groupBox3.TabStop = false;
            groupBox3.Text = "Max Height";
            // 
            // checkBox_btn_reset
            // 
            checkBox_btn_reset.Appearance = Appearance.Button;
            checkBox_btn_reset.AutoSize = true;
            checkBox_btn_reset.Location = new Point(627, 345);
            checkBox_btn_reset.Name = "checkBox_btn_reset";
            checkBox_btn_reset.Size = new Size(102, 23);
            checkBox_btn_reset.TabIndex = 106;
            checkBox_btn_reset.Text = "Reset all counters";
            checkBox_btn_reset.UseVisualStyleBackColor = true;
            checkBox_btn_reset.CheckedChanged += checkBox_btn_reset_CheckedChanged;
            // 
            // tabControlPlug
            // 
            tabControlPlug.Controls.Add(tabPluginOptions);
            tabControlPlug.Controls.Add(tabPage2);
            tabControlPlug.Controls.Add(tabPage1);
            tabControlPlug.Dock = DockStyle.Fill;
            tabControlPlug.Location = new Point(0, 0);
            tabControlPlug.Name = "tabControlPlug";
            tabControlPlug.SelectedIndex = 0;
            tabControlPlug.Size = new Size(798, 400);
            tabControlPlug.TabIndex = 107;
            // 
            // tabPluginOptions
            // 
            tabPluginOptions.Controls.Add(button_color);
            tabPluginOptions.Controls.Add(groupBox4);
            tabPluginOptions.Controls.Add(groupBox2);
            tabPluginOptions.Controls.Add(checkBox_btn_reset);
            tabPluginOptions.Controls.Add(chkOverlay);
            tabPluginOptions.Controls.Add(groupBox3);
            tabPluginOptions.Controls.Add(button1);
            tabPluginOptions.Controls.Add(pnlAdvanced);
            tabPluginOptions.Controls.Add(groupBox1);
            tabPluginOptions.Controls.Add(label6);
            tabPluginOptions.Location = new Point(4, 22);
            tabPluginOptions.Name = "tabPluginOptions";
            tabPluginOptions.Padding = new Padding(3);
            tabPluginOptions.Size = new Size(790, 374);
            tabPluginOptions.TabIndex = 0;
            tabPluginOptions.Text = "Counter options";
            tabPluginOptions.UseVisualStyleBackColor = true;
            // 
            // button_color
            // 
            button_color.Location = new Point(18, 323);
            button_color.Name = "button_color";
            button_color.Size = new Size(99, 23);
            button_color.TabIndex = 107;
            button_color.Text = "Select OSD color";
            button_color.UseVisualStyleBackColor = true;
            button_color.Click += button_color_Click;
            // 
            // groupBox4
            // 
            groupBox4.Controls.Add(trackBar_gain);
            groupBox4.Location = new Point(244, 88);
            groupBox4.Name = "groupBox4";
            groupBox4.Size = new Size(84, 188);
            groupBox4.TabIndex = 106;
            groupBox4.TabStop = false;
            groupBox4.Text = "Obj. cleaner";
            // 
            // trackBar_gain
            // 
            trackBar_gain.BackColor = SystemColors.ButtonHighlight;
            trackBar_gain.Location = new Point(24, 19);
            trackBar_gain.Maximum = 5;
            trackBar_gain.Minimum = 1;
            trackBar_gain.Name = "trackBar_gain";
            trackBar_gain.Orientation = Orientation.Vertical;
            trackBar_gain.Size = new Size(45, 156);
            trackBar_gain.TabIndex = 103;
            trackBar_gain.Value = 1;
            trackBar_gain.Scroll += trackBar_gain_Scroll;
            // 
            // tabPage2
            // 
            tabPage2.Location = new Point(4, 22);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new Padding(3);
            tabPage2.Size = new Size(790, 374);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "Alert";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // tabPage1
            // 
            tabPage1.Location = new Point(4, 22);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new Padding(3);
            tabPage1.Size = new Size(790, 374);
            tabPage1.TabIndex = 2;
            tabPage1.Text = "License";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // ConfigureCounter
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(798, 400);
            Controls.Add(tabControlPlug);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "ConfigureCounter";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Configure";
            Load += ConfigureCounterLoad;
            ((System.ComponentModel.ISupportInitialize)numMaxPeople).EndInit();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)trackBar_threshold).EndInit();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            tabControlPlug.ResumeLayout(false);
            tabPluginOptions.ResumeLayout(false);
            tabPluginOptions.PerformLayout();
            groupBox4.ResumeLayout(false);
            groupBox4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)trackBar_gain).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// Stores the color as the signed ARGB integer in decimal text, so opaque white
        /// (0xFFFFFFFF) becomes "-1". The setter throws on any text that int.Parse rejects.
        /// </summary>
        public string FColor {
            get { return Fence_color.ToArgb().ToString(); }
            set { Fence_color = Color.FromArgb(int.Parse(value)); }
        }

        /// <summary>
        /// Raised after the public fields have been refreshed, so handlers can read them directly.
        /// </summary>
        public event EventHandler EvtAlgoChanged;
        /// <summary>
        /// Does nothing while pnlAdvanced is disabled. Load disables it while it fills the widgets,
        /// so the change events fired there do not publish half-loaded values.
        /// </summary>
        void OnAlgoOptionsChanged()
        {
            if (pnlAdvanced.Enabled)
            {
                Gain = trackBar_gain.Value;
                PeopleMaxHeight = trackBar_threshold.Value  ;
                MaxPeople = Convert.ToInt32(numMaxPeople.Value);
                Fence_color = _thresholder1.Color;
                Overlay = chkOverlay.Checked;
                Reset = checkBox_btn_reset.Checked;
                Mode = _thresholder1.Mode;

                EvtAlgoChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ConfigureCounter()
        {
            // The embedded controls are built after InitializeComponent so that pnlAdvanced and
            // the tab pages exist to host them.
            InitializeComponent();

            if (_thresholder1 == null)
            {
                _thresholder1 = new Thresholder();
                _thresholder1.BackColor = Color.Black;
                _thresholder1.BackgroundImageLayout = ImageLayout.Stretch;
                _thresholder1.Cursor = Cursors.Hand;
                _thresholder1.Location = new Point(0, 0);
                _thresholder1.Margin = new Padding(0);
                _thresholder1.MinimumSize = new Size(100, 100);
                _thresholder1.Name = "thresholder1";
                _thresholder1.Padding = new Padding(0, 0, 3, 3);
                _thresholder1.Size = new Size(435, 310);
                _thresholder1.TabIndex = 4;

                pnlAdvanced.Controls.Add(_thresholder1);
                _thresholder1.BoundsChanged += _thresholder1_BoundsChanged;
            }

            if (_actions1 == null)
            {
                _actions1 = new actions.Actions();
                _actions1.Dock = DockStyle.Fill;
                // Closing from the alert or license tab runs the OK path, which commits the widget
                // values and sets DialogResult.OK.
                _actions1.CloseForm += Button1Click;
                tabPage2.Controls.Add(_actions1);
            }

            if (_license == null)
            {
                _license = new license.License("ctr");
                _license.Dock = DockStyle.Fill;
                _license.CloseForm += Button1Click;
                tabPage1.Controls.Add(_license);
            }
        }

        void _thresholder1_BoundsChanged(Object sender, EventArgs e)
        {
            _thresholder1.Invalidate();
        }


        void ConfigureCounterLoad(Object sender, EventArgs e)
        {
            // Disabling first keeps OnAlgoOptionsChanged silent while the radio buttons, trackbars
            // and numMaxPeople raise change events below.
            pnlAdvanced.Enabled = false;

            // An empty or unknown Mode leaves rb_way1 checked as its designer default, but
            // _thresholder1.Mode still receives the raw string below.
            if (Mode == "way1") 
            {
                rb_way1.Checked = true;
            }
            else if (Mode == "way2")
            {
               rb_way2.Checked = true;
            }
            else if (Mode == "way1-way2")
            {
                rb_way1way2.Checked = true;
            }
            else if (Mode == "way2-way1")
            {
                rb_way2way1.Checked = true;
            }
            

            _thresholder1.Fence = Fence;
            _thresholder1.Color = Fence_color;

            // This runs after the radio buttons because their handlers also write
            // _thresholder1.Mode, so the stored string is the one that wins.
            _thresholder1.Mode = Mode;

            _thresholder1.PeopleSize = PeopleMaxHeight;
            // The TrackBar setter throws ArgumentOutOfRangeException for values outside 0..100.
            trackBar_threshold.Value = PeopleMaxHeight;

            // MaxPeople must be 1..10000 and Gain must be 1..5 before Load runs. Both default to 1.
            numMaxPeople.Value = MaxPeople;
            chkOverlay.Checked = Overlay;

            trackBar_gain.Value = Gain;

            // Re-enabled here so that later edits by the user reach the public fields and
            // EvtAlgoChanged.
            pnlAdvanced.Enabled = true;
            _thresholder1.Invalidate();
        }

        void Button1Click(Object sender, EventArgs e)
        {
            // DialogResult is set before Close so that a ShowDialog caller sees OK.
            DialogResult = DialogResult.OK;
            Overlay = chkOverlay.Checked;
            Fence = _thresholder1.Fence;
            Fence_color = _thresholder1.Color;
            Mode = _thresholder1.Mode;
            MaxPeople = Convert.ToInt32(numMaxPeople.Value);
            PeopleMaxHeight = trackBar_threshold.Value;
            Reset = checkBox_btn_reset.Checked;
            // Reads the same ActionsStr property that SetActions writes.
            Actions = _actions1.ActionsStr;
            Close();
        }

        /// <summary>
        /// Returns false before and during Load, and true once Load has finished filling the
        /// widgets.
        /// </summary>
        public bool IsConfiguring()
        {
            return (pnlAdvanced.Enabled);
        }

        public void SetActions(string actions) 
        {
            _actions1.ActionsStr = actions;
            // Actions is read back after the assignment, so it holds whatever the control stores
            // rather than the input text itself.
            Actions = _actions1.ActionsStr;
        }

        public void UpdateFrame(Bitmap frame) 
        {
            // Frames are ignored until Load completes, and each accepted frame also refreshes the
            // countdown that the fence control shows.
            if (frame != null && pnlAdvanced.Enabled) 
            {
                _thresholder1.LastFrame = frame;
                _thresholder1.Delay = GetDelay();
            }
        }

        /// <summary>
        /// return the number of seconds left before next alert
        /// </summary>
        public int GetDelay() 
        {
            double seconds = DateTime.Now.Subtract(_previousAlrTime).TotalSeconds;

            // With AlertDelay 5 and the last alert 2.6 s ago, Convert.ToInt32 rounds 2.6 to 3 and
            // the method returns 2.
            if (seconds < AlertDelay)
                return AlertDelay - Convert.ToInt32(seconds);
            else
                return 0;
        }

        /// <summary>
        /// set the number of seconds left before next alert
        /// </summary>
        public void InitDelay(int delay)
        {
            // Backdates the last alert so that GetDelay returns delay. With AlertDelay 5 and delay
            // 3, the alert is placed 2 s ago. A delay above AlertDelay puts the time in the
            // future.
            _previousAlrTime = DateTime.Now.Subtract(TimeSpan.FromSeconds(AlertDelay - delay));
        }

        /// <summary>
        /// Returns true and restarts the cooldown only after at least min_delay_s seconds have
        /// passed. A refused call leaves the timestamp unchanged, so polling does not extend the
        /// wait.
        /// </summary>
        bool Delay(double min_delay_s) 
        {
            if (DateTime.Now.Subtract(_previousAlrTime).TotalSeconds < min_delay_s) 
                return false;

            _previousAlrTime = DateTime.Now;
            return true;
        }

        public bool Delay()
        {
            // Uses the AlertDelay value that is current at the time of the call.
            return Delay(AlertDelay);
        }

        public void SendAlert(string subject, string body, string attachment_name, Bitmap attachment_name_bmp) 
        {
            // Hands the alert to the control on the Alert tab.
            _actions1.sendAlert(subject, body, attachment_name, attachment_name_bmp);
        }

        void rb_way1_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires for both the newly checked button and the one that was cleared,
            // so this test stops the cleared one from overwriting Mode. Both events still redraw
            // and notify.
            if (rb_way1.Checked)
            {
                _thresholder1.Mode = "way1";
            }
            _thresholder1.Invalidate();
            OnAlgoOptionsChanged();
        }
        
        void rb_way2_CheckedChanged(object sender, EventArgs e)
        {
            if (rb_way2.Checked)
            {
                _thresholder1.Mode = "way2";
            }
            _thresholder1.Invalidate();
            OnAlgoOptionsChanged();
        }

        void rb_way1way2_CheckedChanged(object sender, EventArgs e)
        {
            if (rb_way1way2.Checked)
            {
                _thresholder1.Mode = "way1-way2";
            }
            _thresholder1.Invalidate();
            OnAlgoOptionsChanged();
        }

        void rb_way2way1_CheckedChanged(object sender, EventArgs e)
        {
            if (rb_way2way1.Checked)
            {
                _thresholder1.Mode = "way2-way1";
            }
            _thresholder1.Invalidate();
            OnAlgoOptionsChanged();
        }

        private void checkBox_btn_reset_CheckedChanged(object sender, EventArgs e)
        {
            OnAlgoOptionsChanged();
        }

        void trackBar_threshold_Scroll(object sender, EventArgs e)
        {
            toolTip1.SetToolTip(trackBar_threshold, trackBar_threshold.Value.ToString());
            // A value of 0 shows "auto" as the tooltip, but 0 is still passed on as PeopleSize.
            if (trackBar_threshold.Value == 0) 
            {
                toolTip1.SetToolTip(trackBar_threshold, "auto");
            }
            _thresholder1.PeopleSize = trackBar_threshold.Value;
            _thresholder1.Invalidate();
            OnAlgoOptionsChanged();
        }
        void trackBar_gain_Scroll(object sender, EventArgs e)
        {
            // The gain range is 1..5 and it feeds Gain only through OnAlgoOptionsChanged.
            toolTip1.SetToolTip(trackBar_gain, trackBar_gain.Value.ToString());
            OnAlgoOptionsChanged();
        }

        void numMaxPeople_ValueChanged(object sender, System.EventArgs e)
        {
            OnAlgoOptionsChanged();
        }

        void button_color_Click(object sender, System.EventArgs e)
        {
            DialogResult result = colorDialog_arrow.ShowDialog();
            // Only OK applies the color. _thresholder1.Color is where OnAlgoOptionsChanged and
            // Button1Click read Fence_color from.
            if (result == DialogResult.OK)
            {
                _thresholder1.Color = colorDialog_arrow.Color;
                OnAlgoOptionsChanged();
            }
        }

    }
}
