/*
 * Shows the license text in a dialog and records acceptance in the current user's registry hive.
 * The constructor builds the controls and then renders the embedded Markdown resource as HTML in
 * the browser control. Accept writes the current EULA name to the registry value and sets Accepted
 * before closing, while Cancel only closes. CheckEulaAccepted is static, so callers can test the
 * stored value before ever creating the form.
 */
using Markdig;
using Microsoft.Win32;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace IonConfigTool
{
    public class EulaForm : Form
    {
        private const string RegistryPath = @"Software\ALTETIX\IonConfigTool";
        private const string RegistryKeyName = "EulaVersion";
        /// <summary>
        /// The stored registry value must equal this string exactly for CheckEulaAccepted to return
        /// true, so changing it makes every user accept again.
        /// </summary>
        private const string CurrentEula = "EULA_v17134282.3.md";

        private System.ComponentModel.IContainer components;
        private Button acceptButton;
        private Button cancelButton;
        private FlowLayoutPanel buttonPanel;
        private System.Windows.Forms.WebBrowser webBrowser;

        public bool Accepted { get; private set; } = false;

        public EulaForm()
        {
            // Must run first: it creates webBrowser, which LoadEulaMarkdown writes to.
            InitializeComponent();
            LoadEulaMarkdown();
        }

        private void LoadEulaMarkdown()
        {
            try
            {
                byte[] eulaBytes = Resources.EULA_v17134282_3;
                if (eulaBytes == null || eulaBytes.Length == 0)
                {
                    webBrowser.DocumentText = "<h2>EULA file not found.</h2>";
                    return;
                }

                string markdown;
                using (var ms = new MemoryStream(eulaBytes))
                using (var reader = new StreamReader(ms))
                {
                    // StreamReader defaults to UTF-8 and honours a byte order mark if the resource
                    // has one.
                    markdown = reader.ReadToEnd();
                }

                string html = Markdown.ToHtml(markdown);

                webBrowser.DocumentText = html;
            }
            catch
            {
                // Any failure while decoding or converting shows a fixed message instead of
                // throwing out of the constructor.
                webBrowser.DocumentText = "<h2>Eula file cannot be read.</h2>";
            }
        }

        private void AcceptButton_Click(object sender, EventArgs e)
        {
            // Registry errors are swallowed in SaveEulaAccepted, so Accepted still becomes true
            // when the write fails.
            SaveEulaAccepted();
            Accepted = true;
            Close();
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            Accepted = false;
            Close();
        }

        private static void SaveEulaAccepted()
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(RegistryPath))
                {
                    key.SetValue(RegistryKeyName, CurrentEula);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the registry and returns true if the stored EULA version matches
        /// the current embedded EULA version.
        /// </summary>
        public static bool CheckEulaAccepted()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryPath))
                {
                    // A missing key gives null here, and a value of another type fails the cast to
                    // string; both end in a false result.
                    string storedVersion = key?.GetValue(RegistryKeyName) as string;

                    return storedVersion == CurrentEula;
                }
            }
            catch
            {
            }
            
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            webBrowser = new System.Windows.Forms.WebBrowser();
            acceptButton = new Button();
            cancelButton = new Button();
            buttonPanel = new FlowLayoutPanel();
            buttonPanel.SuspendLayout();
            SuspendLayout();
            // 
            // webBrowser
            // 
            webBrowser.Dock = DockStyle.Fill;
            webBrowser.Location = new Point(0, 0);
            webBrowser.MinimumSize = new Size(20, 20);
            webBrowser.Name = "webBrowser";
            webBrowser.Size = new Size(800, 540);
            webBrowser.TabIndex = 0;
            // 
            // acceptButton
            // 
            acceptButton.BackColor = Color.FromArgb(4, 149, 177);
            acceptButton.FlatAppearance.BorderColor = Color.Black;
            acceptButton.FlatStyle = FlatStyle.Flat;
            acceptButton.Font = new Font("Tahoma", 10F);
            acceptButton.ForeColor = Color.White;
            acceptButton.Location = new Point(667, 15);
            acceptButton.Margin = new Padding(5);
            acceptButton.Name = "acceptButton";
            acceptButton.Size = new Size(108, 36);
            acceptButton.TabIndex = 0;
            acceptButton.Text = "Accept";
            acceptButton.UseVisualStyleBackColor = false;
            acceptButton.Click += AcceptButton_Click;
            // 
            // cancelButton
            // 
            cancelButton.FlatStyle = FlatStyle.Flat;
            cancelButton.Font = new Font("Tahoma", 10F);
            cancelButton.Location = new Point(549, 15);
            cancelButton.Margin = new Padding(5);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(108, 36);
            cancelButton.TabIndex = 1;
            cancelButton.Text = "Cancel";
            cancelButton.Click += CancelButton_Click;
            // 
            // buttonPanel
            // 
            buttonPanel.BackColor = Color.WhiteSmoke;
            buttonPanel.Controls.Add(acceptButton);
            buttonPanel.Controls.Add(cancelButton);
            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            buttonPanel.Location = new Point(0, 540);
            buttonPanel.Name = "buttonPanel";
            buttonPanel.Padding = new Padding(10);
            buttonPanel.Size = new Size(800, 60);
            buttonPanel.TabIndex = 1;
            // 
            // EulaForm
            // 
            ClientSize = new Size(800, 600);
            Controls.Add(webBrowser);
            Controls.Add(buttonPanel);
            Name = "EulaForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "End User License Agreement";
            buttonPanel.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
