/*
 * Tests of the settings dialog, driven through Scene.Configure. Each test works the dialog's
 * controls by name, then checks the configuration string that Configure returns or, for the
 * licence, what the registry holds afterward.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Plugins;
using Xunit;

namespace PeopleCounter.Tests
{
    public class ConfigureTests
    {
        [Fact]
        public void CounterOptionsGoLiveAndCommitOnOkButNotOnClose()
        {
            var main = new Main { Configuration = "" };
            string committed = Scene.Configure(main, form =>
            {
                Scene.Find<NumericUpDown>(form, "numMaxPeople").Value = 7;
                // Field 4 is the maximum, and it changes while the dialog is still open.
                Assert.Equal("7", main.Configuration.Split('|')[4]);
                Scene.Find<RadioButton>(form, "rb_way2").Checked = true;
                // A drag from (20%, 10%) to (80%, 90%) becomes field 2, "20,10,80,90".
                Drag(Scene.Find<Control>(form, "thresholder1"), 20, 10, 80, 90);
                Scene.Find<Button>(form, "button1").PerformClick();
            });
            // The alert tab was left alone, so the last field is its default, "False;;25;;".
            Assert.Equal("COUNTER_OPTIONS|True|20,10,80,90|way2|7|False|25|2|-657931|False;;25;;", committed);

            // A drag followed by Close without OK must leave the committed configuration as it
            // was.
            string kept = Scene.Configure(main, form =>
            {
                Drag(Scene.Find<Control>(form, "thresholder1"), 5, 50, 95, 50);
                form.Close();
            });
            Assert.Equal(committed, kept);
        }

        // A mouse drag on the preview, from and to points in percent of its size.
        static void Drag(Control preview, int x1, int y1, int x2, int y2)
        {
            Press(preview, "OnMouseDown", x1, y1);
            Press(preview, "OnMouseUp", x2, y2);
        }

        static void Press(Control preview, string handler, int x, int y)
        {
            // Percent to pixels with integer division: 20% of a 300-pixel-wide preview gives 60.
            var e = new MouseEventArgs(MouseButtons.Left, 1, preview.Width * x / 100, preview.Height * y / 100, 0);
            // OnMouseDown and OnMouseUp are protected, hence the reflection.
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(preview, new object[] { e });
        }

        [Fact]
        public void FreshDialogWithNoListenerLoadsAndTakesChanges()
        {
            // The dialog is built on its own, without a Main, so nothing listens to its events.
            using (var dialog = new ctr_ui.ConfigureCounter())
            {
                dialog.Show();
                Scene.Find<NumericUpDown>(dialog, "numMaxPeople").Value = 3;
                Assert.Equal(3, dialog.MaxPeople);
            }
        }

        [Fact]
        public void AlertTabSettingsAreStoredInTheConfiguration()
        {
            var main = new Main { Configuration = "" };
            string configuration = Scene.Configure(main, form =>
            {
                // Tab 1 holds the alert settings and tab 2 the licence.
                Scene.Find<TabControl>(form, "tabControlPlug").SelectedIndex = 1;
                Scene.Find<CheckBox>(form, "checkBox_email").Checked = true;
                Scene.Find<TextBox>(form, "textBox_server").Text = "127.0.0.1";
                Scene.Find<NumericUpDown>(form, "numPort").Value = 2525;
                Scene.Find<TextBox>(form, "textBox_from").Text = "counter@localhost";
                Scene.Find<TextBox>(form, "textBox_to").Text = "guard@localhost";
                Scene.Find<Button>(form, "button_ok").PerformClick();
            });
            // The alert settings are the configuration's last field.
            Assert.EndsWith("|True;127.0.0.1;2525;counter@localhost;guard@localhost", configuration);
        }

        [Fact]
        public void LicenceKeySavedInTheTabIsWhatTheCounterReads()
        {
            var main = new Main { Configuration = "" };
            // A new key on every run, so a value left in HKEY_CURRENT_USER by an earlier run
            // cannot pass the test.
            string key = "KEY-" + Guid.NewGuid().ToString("N");
            Scene.Configure(main, form =>
            {
                Scene.Find<TabControl>(form, "tabControlPlug").SelectedIndex = 2;
                Scene.Find<TextBox>(form, "textBox_key").Text = key;
                Scene.Find<Button>(form, "button_save").PerformClick();
            });
            Assert.Equal(key, license.License.ReadRegeditKey("license_key_ctr"));
        }
    }
}
