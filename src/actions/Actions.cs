/*
 * Settings panel for the e-mail alert, plus the sending itself. ActionsStr turns the controls into
 * a ';'-separated string and back, which is how these settings are kept between dialogs. sendAlert
 * reads the same controls and, when mailing is on, hands the frame to a pool thread that encodes
 * it as JPEG and sends it through SmtpClient. The OK button only raises CloseForm, so closing is
 * left to whoever listens.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Mail;
using System.Threading;
using System.Windows.Forms;

namespace actions
{
    /// <summary>
    /// Alert tab: what happens on an alert. The one action is an e-mail with the frame attached,
    /// sent through the SMTP server the user sets.
    /// </summary>
    public class Actions : UserControl
    {
        CheckBox checkBox_email;
        Label label_server;
        TextBox textBox_server;
        Label label_port;
        NumericUpDown numPort;
        Label label_from;
        TextBox textBox_from;
        Label label_to;
        TextBox textBox_to;
        Button button_ok;

        /// <summary>
        /// Raised by OK with this control as sender; when no one has subscribed the click does
        /// nothing.
        /// </summary>
        public event EventHandler CloseForm;

        public Actions()
        {
            InitializeComponent();
        }

        void InitializeComponent()
        {
            checkBox_email = new CheckBox();
            label_server = new Label();
            textBox_server = new TextBox();
            label_port = new Label();
            numPort = new NumericUpDown();
            label_from = new Label();
            textBox_from = new TextBox();
            label_to = new Label();
            textBox_to = new TextBox();
            button_ok = new Button();
            ((System.ComponentModel.ISupportInitialize)numPort).BeginInit();
            SuspendLayout();
            // 
            // checkBox_email
            // 
            checkBox_email.AutoSize = true;
            checkBox_email.Location = new Point(18, 23);
            checkBox_email.Name = "checkBox_email";
            checkBox_email.Text = "Send an e-mail on alert";
            checkBox_email.UseVisualStyleBackColor = true;
            // 
            // label_server
            // 
            label_server.AutoSize = true;
            label_server.Location = new Point(18, 62);
            label_server.Name = "label_server";
            label_server.Text = "SMTP server:";
            // 
            // textBox_server
            // 
            textBox_server.Location = new Point(120, 59);
            textBox_server.Name = "textBox_server";
            textBox_server.Size = new Size(200, 20);
            // 
            // label_port
            // 
            label_port.AutoSize = true;
            label_port.Location = new Point(18, 92);
            label_port.Name = "label_port";
            label_port.Text = "Port:";
            // 
            // numPort
            // 
            numPort.Location = new Point(120, 89);
            numPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            numPort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numPort.Name = "numPort";
            numPort.Size = new Size(80, 20);
            numPort.Value = new decimal(new int[] { 25, 0, 0, 0 });
            // 
            // label_from
            // 
            label_from.AutoSize = true;
            label_from.Location = new Point(18, 122);
            label_from.Name = "label_from";
            label_from.Text = "Sender:";
            // 
            // textBox_from
            // 
            textBox_from.Location = new Point(120, 119);
            textBox_from.Name = "textBox_from";
            textBox_from.Size = new Size(200, 20);
            // 
            // label_to
            // 
            label_to.AutoSize = true;
            label_to.Location = new Point(18, 152);
            label_to.Name = "label_to";
            label_to.Text = "Recipient:";
            // 
            // textBox_to
            // 
            textBox_to.Location = new Point(120, 149);
            textBox_to.Name = "textBox_to";
            textBox_to.Size = new Size(200, 20);
            // 
            // button_ok
            // 
            button_ok.Location = new Point(735, 345);
            button_ok.Name = "button_ok";
            button_ok.Size = new Size(38, 23);
            button_ok.Text = "OK";
            button_ok.UseVisualStyleBackColor = true;
            button_ok.Click += button_ok_Click;
            // 
            // Actions
            // 
            Controls.Add(checkBox_email);
            Controls.Add(label_server);
            Controls.Add(textBox_server);
            Controls.Add(label_port);
            Controls.Add(numPort);
            Controls.Add(label_from);
            Controls.Add(textBox_from);
            Controls.Add(label_to);
            Controls.Add(textBox_to);
            Controls.Add(button_ok);
            Name = "Actions";
            ((System.ComponentModel.ISupportInitialize)numPort).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        void button_ok_Click(object sender, EventArgs e)
        {
            if (CloseForm != null)
                CloseForm(this, EventArgs.Empty);
        }

        /// <summary>
        /// "enabled;server;port;sender;recipient". It is the last field of the plugin's
        /// '|'-separated configuration, so it holds no '|'. "" means nothing is set up.
        /// </summary>
        public string ActionsStr
        {
            get
            {
                return checkBox_email.Checked + ";" + textBox_server.Text + ";" + numPort.Value + ";" + textBox_from.Text + ";" + textBox_to.Text;
            }
            set
            {
                string[] a = value.Split(';');
                // "" splits into one element, so an empty or short string falls back to mailing
                // off on port 25 with blank fields; fields past the fifth are ignored.
                if (a.Length < 5) a = new[] { "False", "", "25", "", "" };

                checkBox_email.Checked = Convert.ToBoolean(a[0]);
                textBox_server.Text = a[1];
                // A value outside 1..65535 makes NumericUpDown throw ArgumentOutOfRangeException.
                numPort.Value = Convert.ToDecimal(a[2]);
                textBox_from.Text = a[3];
                textBox_to.Text = a[4];
            }
        }

        public void sendAlert(string subject, string body, string attachment_name, Bitmap attachment)
        {
            if (!checkBox_email.Checked) return;

            // Read here, on the calling thread, so the pool thread never touches the controls.
            string server = textBox_server.Text, from = textBox_from.Text, to = textBox_to.Text;
            int port = Convert.ToInt32(numPort.Value);
            // A null or empty name becomes "alert.jpg".
            string name = String.IsNullOrEmpty(attachment_name) ? "alert.jpg" : attachment_name;

            // Sent from a pool thread, so the video thread is not held up while the mail goes out.
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    using (var jpeg = new MemoryStream())
                    using (var message = new MailMessage(from, to, subject, body))
                    using (var client = new SmtpClient(server, port))
                    {
                        attachment.Save(jpeg, ImageFormat.Jpeg);
                        // Rewound so the attachment is read from the first byte rather than from
                        // the end of the stream.
                        jpeg.Position = 0;
                        message.Attachments.Add(new Attachment(jpeg, name, "image/jpeg"));
                        client.Send(message);
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Alert e-mail not sent: " + ex.Message);
                }
                finally
                {
                    attachment.Dispose();
                }
            });
        }
    }
}
