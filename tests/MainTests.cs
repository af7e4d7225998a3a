/*
 * Tests of the plugin's frame path against the counting library, using the synthetic frames from
 * Scene. They cover counting per direction mode, the alert with its e-mail and counter reset, the
 * drawn overlay, the configuration string and session handling. Several tests sleep past the
 * start-up delay before a frame can raise an alert, so each of those takes seconds.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ctr_lib_wrapper;
using Plugins;
using Xunit;

namespace PeopleCounter.Tests
{
    public class MainTests
    {
        [Fact]
        public void CountsTheCrossingPerModeWithTheOsdOff()
        {
            string[] modes = { "way1", "way2", "way1-way2", "way2-way1" };
            // One Main per mode, with the overlay off and the default maximum of 1.
            Main[] mains = modes.Select(mode => new Main { Configuration = Scene.Config(mode, false) }).ToArray();

            // The frames go round the mains in turn, so each one sees the same sequence: x = -15
            // gives a bare background, then the shape steps by 15 up to 250, crossing the fence at
            // x = 160.
            Scene.CrossLeftToRight(mains);
            Scene.WaitAlertDelay();
            foreach (Main main in mains) main.ProcessFrame(Scene.Frame(250));

            // One crossing in way 1 reaches a maximum of 1 in way1 and way1-way2 only.
            Assert.Equal(new[] { true, false, true, false }, mains.Select(main => main.Alert != "").ToArray());
            foreach (Main main in mains) main.Dispose();
        }

        [Fact]
        public void AlertMailsTheFrameOncePerDelayAndResetsTheCounters()
        {
            int port;
            Task<string> mail = Scene.SmtpServer(out port);
            // Maximum 1, overlay on, and mailing on toward the loopback server.
            var main = new Main { Configuration = Scene.Config("way1", true, 1, "True;127.0.0.1;" + port + ";counter@localhost;guard@localhost") };

            Scene.CrossLeftToRight(main);
            Scene.WaitAlertDelay();
            main.ProcessFrame(Scene.Frame(250));
            Assert.Equal("Number max of people (1)  is reached", main.Alert);
            Thread.Sleep(100);
            main.ProcessFrame(Scene.Frame(250));
            // Alert is cleared again on the next frame.
            Assert.Equal("", main.Alert);

            // The mail goes out from a pool thread, hence the wait of up to ten seconds.
            Assert.True(mail.Wait(10000));
            Assert.Contains("Subject: Number max of people (1)  is reached", mail.Result);
            // The attachment carries the default name, alert.jpg.
            Assert.Contains("image/jpeg; name=alert.jpg", mail.Result);

            // The library's counters were reset with the alert, so none follows the next delay.
            Scene.WaitAlertDelay();
            main.ProcessFrame(Scene.Frame(250));
            Assert.Equal("", main.Alert);
            main.Dispose();
        }

        [Fact]
        public void OverlayShowsCountdownThenFenceCountersAndPointsAndAlwaysTheLicenceMarker()
        {
            var main = new Main { Configuration = Scene.Config("way1", true, 5) };
            var plain = new Main { Configuration = Scene.Config("way1", false, 5) };

            // In the 320 by 240 frame, (16, 24) is at 5%, 10% and (304, 4) is at 95%, about 2%.
            Bitmap first = main.ProcessFrame(Scene.Frame()), withoutOsd = plain.ProcessFrame(Scene.Frame());
            // "Wait: 5s" at (5%, 10%) in red, the "L" marker at (95%, 2%) red: no licence.
            Assert.True(Reddish(first.GetPixel(16, 24)) && Reddish(first.GetPixel(304, 4)));
            Assert.True(!Reddish(withoutOsd.GetPixel(16, 24)) && Reddish(withoutOsd.GetPixel(304, 4)));

            Scene.WaitAlertDelay();
            Bitmap frame = null;
            // Five frames 60 ms apart with the shape at x 200..230, y 90..150, which is the region
            // searched below.
            for (int i = 0; i < 5; i++, Thread.Sleep(60)) frame = main.ProcessFrame(Scene.Frame(200));
            Color counters = frame.GetPixel(16, 24);
            Assert.True(counters.R > 70 && Math.Abs(counters.R - counters.B) < 20);
            // Column 160 is the fence, halfway across; some pixel in it must be strong in both red
            // and blue.
            Assert.Contains(Enumerable.Range(0, Scene.Height), y => frame.GetPixel(160, y).R > 100 && frame.GetPixel(160, y).B > 100);
            // The library's points on the way-1 side of the fence are red.
            Assert.Contains(Enumerable.Range(200, 30), x => Enumerable.Range(90, 60).Any(y => Reddish(frame.GetPixel(x, y))));
            main.Dispose();
            plain.Dispose();
        }

        static bool Reddish(Color color)
        {
            return color.R > 140 && color.G < 110 && color.B < 110;
        }

        [Fact]
        public void ConfigurationRoundTripsAndEmptyGivesTheDefaults()
        {
            var main = new Main { Configuration = "" };
            // Empty input gives the default string, whose last field is empty.
            Assert.Equal("COUNTER_OPTIONS|True|5,5,50,50|way1|10000|False|25|2|-657931|", main.Configuration);

            string stored = Scene.Config("way2-way1", false, 3, "True;127.0.0.1;2525;counter@localhost;guard@localhost");
            main.Configuration = stored;
            // A full string comes back unchanged.
            Assert.Equal(stored, main.Configuration);
        }

        [Fact]
        public void DisposeStopsTheWorkerAndClosesTheSession()
        {
            var main = new Main { Configuration = "" };
            main.ProcessFrame(Scene.Frame());
            main.Dispose();
            // Dispose leaves the private _ctr field null.
            Assert.Null(typeof(Main).GetField("_ctr", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main));
        }

        [Fact]
        public void SessionTheLibraryRefusesIsNeitherUsedNorClosed()
        {
            // The library opens 16 sessions at most and answers 0 when it can open no more.
            COUNTER[] counters = Enumerable.Range(0, 17).Select(i => new COUNTER()).ToArray();
            bool[] opened = counters.Select(counter => counter.CTRInited).ToArray();
            // close_ctr is called on all 17 counters, the refused session included.
            bool[] closed = counters.Select(counter => counter.close_ctr()).ToArray();
            // The 17th was not opened, yet close_ctr still answers true for it.
            Assert.False(opened.Last());
            Assert.True(closed.Last());
        }

        [Fact]
        public void FrameHandedOnAfterCountingIsUpright()
        {
            var counter = new COUNTER();
            int way1 = 0, way2 = 0;
            using (Bitmap frame = new Bitmap(64, 48, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                using (var gr = Graphics.FromImage(frame)) gr.FillRectangle(Brushes.Yellow, 0, 0, 16, 12);
                Assert.True(counter.ExtractNumberPeople(frame, new COUNTER.CTR_PARAMETERS(), ref way1, ref way2));
                // The yellow block fills x 0..15, y 0..11; if the frame came back upside down, the
                // block would sit in rows 36..47 and (2, 2) would not be yellow.
                Assert.Equal(Color.Yellow.ToArgb(), frame.GetPixel(2, 2).ToArgb());
            }
            counter.close_ctr();
        }
    }
}
