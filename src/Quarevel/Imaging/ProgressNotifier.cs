namespace Quarevel.Imaging
{
    /// <summary>
    /// Passes the progress of a piece of work to whoever listens: the work calls StartProgress,
    /// SetProgress and StopProgress, and the listeners receive the matching events, on the
    /// thread that made the call.
    /// </summary>
    public class ProgressNotifier
    {
        public delegate void StartStopHandler();
        public delegate void SetProgressHandler(string text, int progress, int total);

        public event StartStopHandler NotifyStartProgress;
        public event StartStopHandler NotifyStopProgress;
        public event SetProgressHandler NotifyProgress;

        public void StartProgress()
        {
            StartStopHandler handler = this.NotifyStartProgress;
            if (handler != null) {
                handler();
            }
        }

        /// <summary>
        /// Reports that progress out of total is done, with a text telling what is being done.
        /// </summary>
        public void SetProgress(string text, int progress, int total)
        {
            SetProgressHandler handler = this.NotifyProgress;
            if (handler != null) {
                handler(text, progress, total);
            }
        }

        public void StopProgress()
        {
            StartStopHandler handler = this.NotifyStopProgress;
            if (handler != null) {
                handler();
            }
        }
    }
}
