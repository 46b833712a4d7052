/*
 * Defines the events an update routine raises so that a window can follow it. It also defines four
 * EventArgs carriers: a status string, an integer progress, an info string and a waiting flag.
 * Download progress reuses the same progress and waiting carriers as overall progress.
 * UpdateWindow subscribes to these events and moves each change onto the form's thread.
 */
using System;

namespace Ixtelin.UpdateManagerUI
{
    /// <summary>
    /// The events an update routine raises for its window.
    /// </summary>
    public interface IUpdateManagerUI
    {
        event EventHandler ShowEventHandler;
        event EventHandler HideEventHandler;
        event EventHandler CloseEventHandler;
        event EventHandler<StatusEventArgs> SetStatusEventHandler;
        event EventHandler<ProgressEventArgs> SetProgressEventHandler;
        event EventHandler<ProgressInfoEventArgs> SetProgressInfoEventHandler;
        event EventHandler<ProgressWaitingEventArgs> SetProgressWaitingEventHandler;
        event EventHandler<ProgressEventArgs> SetDownloadProgressEventHandler;
        event EventHandler<ProgressWaitingEventArgs> SetDownloadProgressWaitingEventHandler;
    }

    public class StatusEventArgs : EventArgs
    {
        public string Status { get; private set; }

        public StatusEventArgs(string status)
        {
            Status = status;
        }
    }

    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Unlike the other payloads, Progress has a public setter, so a handler can change it
        /// after construction. No range is enforced here; UpdateWindow clamps it to 0–100.
        /// </summary>
        public int Progress { get; set; }

        public ProgressEventArgs(int progress)
        {
            Progress = progress;
        }
    }

    public class ProgressInfoEventArgs : EventArgs
    {
        public string Info { get; private set; }

        public ProgressInfoEventArgs(string info)
        {
            Info = info;
        }
    }

    public class ProgressWaitingEventArgs : EventArgs
    {
        public bool Waiting { get; private set; }

        public ProgressWaitingEventArgs(bool waiting)
        {
            Waiting = waiting;
        }
    }
}
