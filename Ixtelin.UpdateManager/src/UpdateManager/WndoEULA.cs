/*
 * Presents a license text from an RTF file in a borderless, fixed-size window. The constructor
 * builds the controls and then loads the file. CreateParams and ProcessCmdKey take away the system
 * close and keyboard shortcuts. The mouse handlers swap button images to show hover. Each
 * activation recenters and focuses the lower button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Ixtelin.Emily.Common;
using Ixtelin.UpdateManager.Properties;
namespace Ixtelin.UpdateManager
{
    /// <summary>
    /// License dialog with no title bar and no close box. It can only be dismissed through its two
    /// buttons, and both return OK.
    /// </summary>
    public class WndoEULA : Form
    {
        private static readonly ILogger _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const int CP_NOCLOSE_BUTTON = 0x200;
        private IContainer components;
        private RichTextBox rtfEULA;
        public Label lblTitle;
        public Button btnClose;
        public Button btnNo;

        /// <summary>
        /// InitializeComponent must run first, because rtfEULA is only created there and LoadFile
        /// would otherwise use a null field.
        /// </summary>
        public WndoEULA(string filename)
        {
            InitializeComponent();
            try
            {
                // A missing file, or one that is not RTF, leaves the box empty instead of failing
                // the dialog.
                rtfEULA.LoadFile(filename);
            }
            catch
            {

            }

        }
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams ret = base.CreateParams;
                // Adding the no-close class style disables Close in the window's system menu. The
                // only ways out are the buttons.
                ret.ClassStyle = ret.ClassStyle | CP_NOCLOSE_BUTTON;
                return ret;
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Every command key is reported as handled, so keyboard shortcuts never act on the
            // form.
            return true;
        }
        private void btnClose_MouseEnter(object sender, EventArgs e)
        {
            // Hover shows the lit close image, and MouseLeave puts back the image that
            // InitializeComponent set.
            btnClose.BackgroundImage = Properties.Resources.close_ON;
        }

        private void btnClose_MouseLeave(object sender, EventArgs e)
        {
            btnClose.BackgroundImage = Properties.Resources.ixtelin_close;
        }

        private void btnNo_MouseEnter(object sender, EventArgs e)
        {
            btnNo.BackgroundImage = Properties.Resources.Login_button_ON;
            // Stretch is set again with each image swap, so the new image is fitted to the 103 ×
            // 31 button.
            btnNo.BackgroundImageLayout = ImageLayout.Stretch;

        }

        private void btnNo_MouseLeave(object sender, EventArgs e)
        {
            btnNo.BackgroundImage = Properties.Resources.Login_button;
            btnNo.BackgroundImageLayout = ImageLayout.Stretch;
        }

        private void WndoEULA_Activated(object sender, EventArgs e)
        {
            // This recenters the button on every activation. With width 520 and button 103, Left =
            // (520 - 103) / 2 = 208.
            btnNo.Left = (ClientSize.Width - btnNo.Width) / 2;
            btnNo.BackgroundImage = Properties.Resources.Login_button;
            btnNo.BackgroundImageLayout = ImageLayout.Stretch;
            btnNo.Focus();
        }



        /// <summary>
        /// InitializeComponent never assigns components, so it stays null here and only
        /// base.Dispose does work.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The layout is suspended while the controls are built, so the 520 × 519 form is laid out
        /// once at the end. Both buttons carry DialogResult OK, which lets either click end
        /// ShowDialog without a Click handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.rtfEULA = new System.Windows.Forms.RichTextBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnNo = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // rtfEULA
            // 
            this.rtfEULA.BackColor = System.Drawing.Color.Silver;
            this.rtfEULA.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtfEULA.ForeColor = System.Drawing.Color.Black;
            this.rtfEULA.Location = new System.Drawing.Point(13, 26);
            this.rtfEULA.Name = "rtfEULA";
            this.rtfEULA.Size = new System.Drawing.Size(496, 453);
            this.rtfEULA.TabIndex = 0;
            this.rtfEULA.Text = "";
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Location = new System.Drawing.Point(11, 5);
            this.lblTitle.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(249, 15);
            this.lblTitle.TabIndex = 1;
            this.lblTitle.Text = "IXTELIN SOFTWARE LICENSE AGREEMENT";
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.BackColor = System.Drawing.Color.Black;
            this.btnClose.BackgroundImage = global::Ixtelin.UpdateManager.Properties.Resources.ixtelin_close;
            this.btnClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnClose.FlatAppearance.BorderSize = 0;
            this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClose.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnClose.Location = new System.Drawing.Point(483, 5);
            this.btnClose.Margin = new System.Windows.Forms.Padding(0);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(23, 16);
            this.btnClose.TabIndex = 5;
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.MouseEnter += new System.EventHandler(this.btnClose_MouseEnter);
            this.btnClose.MouseLeave += new System.EventHandler(this.btnClose_MouseLeave);
            // 
            // btnNo
            // 
            this.btnNo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNo.BackColor = System.Drawing.Color.Transparent;
            this.btnNo.BackgroundImage = global::Ixtelin.UpdateManager.Properties.Resources.Login_button;
            this.btnNo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnNo.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnNo.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.btnNo.FlatAppearance.BorderSize = 0;
            this.btnNo.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnNo.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnNo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnNo.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F);
            this.btnNo.ForeColor = System.Drawing.Color.DarkGray;
            this.btnNo.Location = new System.Drawing.Point(171, 484);
            this.btnNo.Margin = new System.Windows.Forms.Padding(2);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(103, 31);
            this.btnNo.TabIndex = 6;
            this.btnNo.Text = "CLOSE";
            this.btnNo.UseMnemonic = false;
            this.btnNo.UseVisualStyleBackColor = false;
            this.btnNo.MouseEnter += new System.EventHandler(this.btnNo_MouseEnter);
            this.btnNo.MouseLeave += new System.EventHandler(this.btnNo_MouseLeave);
            // 
            // WndoEULA
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(5)))), ((int)(((byte)(0)))));
            this.BackgroundImage = global::Ixtelin.UpdateManager.Properties.Resources.EULA_background;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(520, 519);
            this.Controls.Add(this.btnNo);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.rtfEULA);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "WndoEULA";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "WndoEULA";
            this.TransparencyKey = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(32)))));
            this.Activated += new System.EventHandler(this.WndoEULA_Activated);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
