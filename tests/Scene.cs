using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Plugins;
using Xunit;

// The plugin's forms and worker threads are shared by Mono's WinForms: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeopleCounter.Tests
{
    /// <summary>
    /// Frames a camera would give (a plain background, a bright shape crossing it), the host's
    /// side of the settings dialog, and an SMTP server on loopback.
    /// </summary>
    static class Scene
    {
        public const int Width = 320, Height = 240;
        // A vertical fence down the middle: way 1 is left to right.
        public static string Config(string mode, bool overlay, int maxPeople = 1, string actions = "")
        {
            return "COUNTER_OPTIONS|" + overlay + "|50,0,50,100|" + mode + "|" + maxPeople + "|False|25|2|-657931|" + actions;
        }

        public static Bitmap Frame(int shapeX = -1)
        {
            var frame = new Bitmap(Width, Height);
            using (var gr = Graphics.FromImage(frame))
            {
                gr.Clear(Color.FromArgb(40, 48, 56));
                if (shapeX >= 0) gr.FillRectangle(Brushes.White, shapeX, 90, 30, 60);
            }
            return frame;
        }

        // A background frame, then the shape crossing the fence left to right.
        public static void CrossLeftToRight(params Main[] mains)
        {
            for (int x = -15; x <= 250; x += 15)
                foreach (Main main in mains)
                {
                    main.ProcessFrame(Frame(x));
                    Thread.Sleep(40);
                }
        }

        // Past the start-up delay, after which alerts can go out.
        public static void WaitAlertDelay()
        {
            Thread.Sleep(5200);
        }

        /// <summary>
        /// Calls Configure() as the host does and, once the dialog shows, lets act work it.
        /// </summary>
        public static string Configure(Main main, Action<Form> act)
        {
            Exception error = null;
            bool acted = false;
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
                    if (form == null) return;
                    if (acted) { error = error ?? new Exception("the dialog stayed open"); form.Close(); return; }
                    acted = true;
                    try { act(form); }
                    catch (Exception ex) { error = ex; form.Close(); }
                };
                timer.Start();
                string configuration = main.Configure();
                if (error != null) throw error;
                return configuration;
            }
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Takes one mail on a loopback port and returns what was sent as DATA.
        /// </summary>
        public static Task<string> SmtpServer(out int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            return Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                {
                    listener.Stop();
                    var data = new System.Text.StringBuilder();
                    writer.WriteLine("220 localhost");
                    for (string line; (line = reader.ReadLine()) != null;)
                    {
                        if (line.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                        if (!line.StartsWith("DATA")) { writer.WriteLine("250 OK"); continue; }
                        writer.WriteLine("354 go on");
                        while ((line = reader.ReadLine()) != "." && line != null) data.AppendLine(line);
                        writer.WriteLine("250 OK");
                    }
                    return data.ToString();
                }
            });
        }
    }
}
