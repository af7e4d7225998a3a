/*
 * Licence tab. It fills a read-only box with a MAC address and the key box with the key stored for
 * the product. On Save it writes the trimmed key back under the same registry path, then raises
 * CloseForm. ReadRegeditKey is static, so the key can be read without creating the control.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Microsoft.Win32;

namespace license
{
    /// <summary>
    /// License tab: shows this machine's MAC address and stores the licence key entered for a
    /// product in HKEY_CURRENT_USER. The check itself is the counting library's.
    /// </summary>
    public class License : UserControl
    {
        const string RegistryPath = @"Software\PeopleCounter";

        Label label_mac;
        TextBox textBox_mac;
        Label label_key;
        TextBox textBox_key;
        Button button_save;

        readonly string _product;

        public event EventHandler CloseForm;

        public License(string product)
        {
            _product = product;
            InitializeComponent();
            textBox_mac.Text = GetMacAddress();
            // The value name is "license_key_" plus the product, e.g. "license_key_ctr"; when
            // nothing is stored the box shows "".
            textBox_key.Text = ReadRegeditKey("license_key_" + _product);
        }

        void InitializeComponent()
        {
            label_mac = new Label();
            textBox_mac = new TextBox();
            label_key = new Label();
            textBox_key = new TextBox();
            button_save = new Button();
            SuspendLayout();
            // 
            // label_mac
            // 
            label_mac.AutoSize = true;
            label_mac.Location = new Point(18, 26);
            label_mac.Name = "label_mac";
            label_mac.Text = "MAC address:";
            // 
            // textBox_mac
            // 
            textBox_mac.Location = new Point(120, 23);
            textBox_mac.Name = "textBox_mac";
            textBox_mac.ReadOnly = true;
            textBox_mac.Size = new Size(300, 20);
            // 
            // label_key
            // 
            label_key.AutoSize = true;
            label_key.Location = new Point(18, 62);
            label_key.Name = "label_key";
            label_key.Text = "License key:";
            // 
            // textBox_key
            // 
            textBox_key.Location = new Point(120, 59);
            textBox_key.Name = "textBox_key";
            textBox_key.Size = new Size(300, 20);
            // 
            // button_save
            // 
            button_save.Location = new Point(345, 95);
            button_save.Name = "button_save";
            button_save.Size = new Size(75, 23);
            button_save.Text = "Save";
            button_save.UseVisualStyleBackColor = true;
            button_save.Click += button_save_Click;
            // 
            // License
            // 
            Controls.Add(label_mac);
            Controls.Add(textBox_mac);
            Controls.Add(label_key);
            Controls.Add(textBox_key);
            Controls.Add(button_save);
            Name = "License";
            ResumeLayout(false);
            PerformLayout();
        }

        void button_save_Click(object sender, EventArgs e)
        {
            // CreateSubKey opens the key, or creates it on the first save.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath))
                key.SetValue("license_key_" + _product, textBox_key.Text.Trim());

            if (CloseForm != null)
                CloseForm(this, EventArgs.Empty);
        }

        /// <summary>
        /// MAC address of the first network interface that is up and not loopback, "" when none.
        /// </summary>
        public static string GetMacAddress()
        {
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            // PhysicalAddress.ToString gives bare hex digits with no separators.
            return nic == null ? "" : nic.GetPhysicalAddress().ToString();
        }

        /// <summary>
        /// The stored value, "" when none is stored.
        /// </summary>
        public static string ReadRegeditKey(string name)
        {
            // OpenSubKey answers null when nothing has been saved yet.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath))
                return key == null ? "" : Convert.ToString(key.GetValue(name, ""));
        }
    }
}
