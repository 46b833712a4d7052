/*
 * Builds the fixed-size update dialog in code: a status label, a 0–100 progress bar, an info label
 * and a Cancel button, placed in one column at fixed pixel positions. The controls are public
 * fields, so UpdateWindow's event handlers set their text and value directly. SetWaiting switches
 * the bar between marquee and continuous style.
 */
using System.Drawing;
using System.Windows.Forms;
using Cultures = Ixtelin.UpdateManager.Resources.Cultures;

namespace Ixtelin.UpdateManagerUI
{
    /// <summary>
    /// The update window: status line, progress bar, progress-info line and Cancel button.
    /// </summary>
    public class MainWindow : Form
    {
        public Label lblStatus;
        public ProgressBar progressBar;
        public Label lblProgressInfo;
        public Button btnCancel;

        public MainWindow()
        {
            lblStatus = new Label { Location = new Point(12, 12), Size = new Size(456, 20), BackColor = Color.Transparent };
            progressBar = new ProgressBar { Location = new Point(12, 40), Size = new Size(456, 20), Minimum = 0, Maximum = 100 };
            lblProgressInfo = new Label { Location = new Point(12, 68), Size = new Size(456, 20), BackColor = Color.Transparent };
            btnCancel = new Button { Location = new Point(393, 96), Size = new Size(75, 23), Text = Cultures.Resources.kCancel };
            Controls.AddRange(new Control[] { lblStatus, progressBar, lblProgressInfo, btnCancel });
            // As the form's CancelButton, btnCancel is also clicked by the Esc key, so a handler
            // attached through SetUserCancelledDelegate runs on Esc as well.
            CancelButton = btnCancel;
            ClientSize = new Size(480, 131);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            BackgroundImageLayout = ImageLayout.Stretch;
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// A waiting window shows a running marquee instead of the progress.
        /// </summary>
        public void SetWaiting(bool waiting)
        {
            progressBar.Style = waiting ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
        }
    }
}
