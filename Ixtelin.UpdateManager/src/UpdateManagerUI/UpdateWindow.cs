/*
 * Binds an IUpdateManagerUI routine to a MainWindow that it creates. The private constructor sets
 * the caption and the optional icon and background, then subscribes to the routine's show, hide,
 * close, status, progress, info and waiting events. Each handler passes its change to OnWindow,
 * which drops it once the form is disposed and otherwise runs it on the form's thread, using a
 * blocking Invoke when called from another thread. The two factories differ only in the background
 * image.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Ixtelin.Emily.Common;

namespace Ixtelin.UpdateManagerUI
{
    /// <summary>
    /// Shows an update routine's events in a MainWindow; the events arrive from the update thread.
    /// </summary>
    public class UpdateWindow
    {
        private static readonly ILogger _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public MainWindow window { get; private set; }

        private UpdateWindow(IUpdateManagerUI updater, string caption, Icon icon, Image background)
        {
            window = new MainWindow();
            window.Text = caption;
            if (icon != null)
                window.Icon = icon;
            if (background != null)
                window.BackgroundImage = background;
            updater.ShowEventHandler += (s, e) => OnWindow(() => window.Show());
            updater.HideEventHandler += (s, e) => OnWindow(() => window.Hide());
            updater.CloseEventHandler += (s, e) => OnWindow(() => window.Close());
            updater.SetStatusEventHandler += (s, e) =>
            {
                _logger.Debug("Status: {0}", e.Status);
                OnWindow(() => window.lblStatus.Text = e.Status);
            };
            updater.SetProgressEventHandler += (s, e) =>
            {
                _logger.Debug("Progress: {0}%", e.Progress);
                // ProgressBar.Value throws outside Minimum..Maximum, so the value is clamped
                // first: 130 shows as 100, and -5 shows as 0.
                OnWindow(() => window.progressBar.Value = Math.Max(0, Math.Min(100, e.Progress)));
            };
            updater.SetProgressInfoEventHandler += (s, e) => OnWindow(() => window.lblProgressInfo.Text = e.Info);
            updater.SetProgressWaitingEventHandler += (s, e) => OnWindow(() => window.SetWaiting(e.Waiting));
            // Download waiting toggles the same marquee as overall waiting, so whichever of the
            // two events arrived last decides the bar's style.
            updater.SetDownloadProgressWaitingEventHandler += (s, e) => OnWindow(() => window.SetWaiting(e.Waiting));
        }

        public static UpdateWindow GetUpdaterWindow(IUpdateManagerUI updater, string caption, Icon icon)
        {
            return new UpdateWindow(updater, caption, icon, null);
        }

        public static UpdateWindow GetInstallerWindow(IUpdateManagerUI updater, string caption, Icon icon, Image background)
        {
            return new UpdateWindow(updater, caption, icon, background);
        }

        public void SetUserCancelledDelegate(EventHandler handler)
        {
            window.btnCancel.Click += handler;
        }

        private void OnWindow(Action action)
        {
            // Invoke on a disposed form throws, so events that arrive after Close are dropped
            // here.
            if (window.IsDisposed)
                return;
            if (window.InvokeRequired)
                window.Invoke(action);
            else
                action();
        }
    }
}
