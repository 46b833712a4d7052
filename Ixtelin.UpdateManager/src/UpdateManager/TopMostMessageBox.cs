/*
 * Shows a modal message box that stays above other windows and returns the button the user
 * pressed. Show first creates a 1x1 helper form off screen, shows it, brings it to front and marks
 * it TopMost. It then builds a TopMostMessageBox, fills in title and text, and sets which buttons
 * appear. The dialog is shown with the helper as owner, and both forms are disposed before the
 * result is returned.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Ixtelin.Emily.Common;
using Ixtelin.UpdateManager;

namespace Ixtelin.UpdateManager
{
    [ExcludeFromCodeCoverage]
    public class TopMostMessageBox : Form
    {
        private static readonly ILogger _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private TextBox textBox1;
        private Button NoButton;
        private Button OkButton;
        private Button YesButton;

        public static DialogResult Show(string message)
        {
            return Show(message, string.Empty, MessageBoxButtons.OK);
        }

        public static DialogResult Show(string message, string title)
        {
            return Show(message, title, MessageBoxButtons.OK);
        }

        public static DialogResult Show(string message, string title, MessageBoxButtons buttons)
        {
            DialogResult result = DialogResult.None;
            Form topmostForm = new Form();
            topmostForm.Size = new Size(1, 1);
            topmostForm.StartPosition = FormStartPosition.Manual;
            var rect = SystemInformation.VirtualScreen;
            // The helper is placed past the edges of SystemInformation.VirtualScreen, so its 1x1
            // window stays out of view while it serves as the dialog's owner.
            topmostForm.Location = new Point(rect.Bottom + 10, rect.Right + 10);
            topmostForm.ShowInTaskbar = false;
            topmostForm.Icon = Ixtelin.UpdateManagerUI.Utilities.GetAssemblyIcon();
            topmostForm.Show();
            topmostForm.Focus();
            topmostForm.BringToFront();
            topmostForm.TopMost = true;
            TopMostMessageBox MessageBoxForm = new TopMostMessageBox();
            MessageBoxForm.InitializeComponent();
            MessageBoxForm.Icon = Ixtelin.UpdateManagerUI.Utilities.GetAssemblyIcon();
            MessageBoxForm.MaximizeBox = false;
            MessageBoxForm.MinimizeBox = false;
            MessageBoxForm.Text = title;
            MessageBoxForm.textBox1.Font = new Font(MessageBoxForm.textBox1.Font.FontFamily, MessageBoxForm.textBox1.Font.Size + 1);
            MessageBoxForm.textBox1.Text = message;
            // Clears the selection so the read-only text does not come up highlighted.
            MessageBoxForm.textBox1.Select(0, 0);
            MessageBoxForm.DialogResult = DialogResult.None;
            // Only OK and YesNo are supported; any other value returns Abort and the dialog is
            // never shown.
            switch (buttons)
            {
                case MessageBoxButtons.OK:
                    MessageBoxForm.YesButton.Visible = false;
                    MessageBoxForm.NoButton.Visible = false;
                    MessageBoxForm.OkButton.Visible = true;
                    MessageBoxForm.OkButton.Text = Resources.Cultures.Resources.OK;
                    break;
                case MessageBoxButtons.YesNo:
                    MessageBoxForm.OkButton.Visible = false;
                    MessageBoxForm.YesButton.Visible = true;
                    MessageBoxForm.YesButton.Text = Resources.Cultures.Resources.Yes;
                    MessageBoxForm.NoButton.Visible = true;
                    MessageBoxForm.NoButton.Text = Resources.Cultures.Resources.No;
                    break;
                default:
                    result = DialogResult.Abort;
                    break;
            }
            if (result == DialogResult.None)
            {
                result = MessageBoxForm.ShowDialog(topmostForm);
            }
            // Both forms are disposed on every path, including the Abort path where neither dialog
            // was shown modally.
            MessageBoxForm.Dispose();
            topmostForm.Dispose();
            return result;
        }

        /// <summary>
        /// Setting DialogResult on a modal form closes it, and ShowDialog returns this value.
        /// </summary>
        private void YesButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Yes;
        }

        private void NoButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.No;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Returning true reports every command key as handled, so those keys are not passed on for
        /// further processing.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            return true;
        }

        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.NoButton = new System.Windows.Forms.Button();
            this.YesButton = new System.Windows.Forms.Button();
            this.OkButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Location = new System.Drawing.Point(12, 12);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ShortcutsEnabled = false;
            this.textBox1.Size = new System.Drawing.Size(448, 75);
            this.textBox1.TabIndex = 0;
            // 
            // NoButton
            // 
            this.NoButton.Location = new System.Drawing.Point(385, 93);
            this.NoButton.Name = "NoButton";
            this.NoButton.Size = new System.Drawing.Size(75, 23);
            this.NoButton.TabIndex = 1;
            this.NoButton.Text = "No";
            this.NoButton.UseVisualStyleBackColor = true;
            this.NoButton.Click += new System.EventHandler(this.NoButton_Click);
            // 
            // YesButton
            // 
            this.YesButton.Location = new System.Drawing.Point(304, 93);
            this.YesButton.Name = "YesButton";
            this.YesButton.Size = new System.Drawing.Size(75, 23);
            this.YesButton.TabIndex = 2;
            this.YesButton.Text = "Yes";
            this.YesButton.UseVisualStyleBackColor = true;
            this.YesButton.Click += new System.EventHandler(this.YesButton_Click);
            // 
            // OkButton
            // 
            this.OkButton.Location = new System.Drawing.Point(385, 92);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(75, 23);
            this.OkButton.TabIndex = 3;
            this.OkButton.Text = "Ok";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // TopMostMessageBox
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(472, 127);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.YesButton);
            this.Controls.Add(this.NoButton);
            this.Controls.Add(this.textBox1);
            this.MaximumSize = new System.Drawing.Size(566, 215);
            this.Name = "TopMostMessageBox";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
