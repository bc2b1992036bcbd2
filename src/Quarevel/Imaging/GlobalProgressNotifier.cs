using System.Collections.Generic;

namespace Quarevel.Imaging
{
    /// <summary>
    /// The one place that keeps the last progress and total reported by each task running in the
    /// program, the task being the object that reports it.
    /// </summary>
    public class GlobalProgressNotifier
    {
        private static readonly GlobalProgressNotifier instance = new GlobalProgressNotifier();
        private readonly Dictionary<object, int[]> tasks = new Dictionary<object, int[]>();

        public static GlobalProgressNotifier Instance
        {
            get { return instance; }
        }

        public void SetTaskProgress(object task, int progress, int total)
        {
            this.tasks[task] = new int[] { progress, total };
        }
    }
}
