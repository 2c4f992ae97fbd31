using System;
using System.ComponentModel;
using System.Threading;

namespace GalvoMex.TaskSystem
{
    /// <summary>
    /// This is a task that will be carried out. Each task goes thru the following states:
    /// idle->running->finished or idle->running->finished->idle.
    /// The last option means that this task may be executed more than once.
    /// </summary>
    abstract class Task
    {

        /// <summary>
        /// Name of the task as it may appear in the logs. This is usually the class name.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Performs the task.
        /// </summary>
        protected abstract bool Execute(object taskRunParameters);

        private BackgroundWorker worker;

        #region constructors, properties, and events

        public Task()
            : base()
        {
            // Starts unset, so waiters block until the first run completes. Nothing here resets
            // it, so a repeat run leaves it set.
            this.Waiter = new ManualResetEvent(false);
            this.State = TaskState.Idle;
            this.Outcome = TaskOutcome.Unknown;
        }

        /// <summary>
        /// Occurs whenever the task reports a progress
        /// </summary>
        public event OnTaskProgress TaskProgress;

        public delegate void OnTaskProgress(object sender, TaskProgressEventArgs e);

        /// <summary>
        /// Used by tasks that are dependent one another. This event is set when the task
        /// has finished its execution; a task that needs to wait for another task to finish
        /// suspends its execution until this event is set.
        /// </summary>
        public ManualResetEvent Waiter { get; private set; }

        /// <summary>
        /// Task manager is used by the task to find a task that it depends on.
        /// By calling WaitFor, we can synchronize the task to execute after the other
        /// task has finished.
        /// </summary>
        public TaskManager TaskManager { get; set; }

        /// <summary>
        /// Current state of this task.
        /// </summary>
        public TaskState State { get; private set; }

        /// <summary>
        /// Output of this task. This parameter is set after the task has finished execution.
        /// </summary>
        public TaskOutcome Outcome { get; private set; }

        #endregion

        #region utility methods

        /// <summary>
        /// Waits for the given Task to finish its execution. ManualResetEvent Waiter
        /// is set after the execution of that task is finished.
        /// </summary>
        protected T WaitFor<T>()
            where T : Task
        {
            T task = TaskManager.GetTask<T>();

            // Blocks the calling worker thread with no timeout; if the other task never runs, this
            // waits forever.
            task.Waiter.WaitOne();

            return task;
        }
        #endregion

        #region control operations

        /// <summary>
        /// Runs the current task.
        /// This method should be thread safe.
        /// </summary>
        public void Run(object taskRunParameters)
        {
            this.State = TaskState.Running;

            // A new worker per run lets a finished task be run again; the previous worker is
            // simply replaced.
            worker = new BackgroundWorker();

            worker.WorkerSupportsCancellation = true;
            worker.WorkerReportsProgress = true;

            worker.DoWork += new DoWorkEventHandler(bw_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

            worker.RunWorkerAsync(taskRunParameters);
        }

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // call task-specific task.
            ReportProgress(0, Name);

            // Runs on a thread-pool thread; the returned bool becomes Outcome once the run
            // completes.
            e.Result = this.Execute(e.Argument);
        }

        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            FireProgressChanged(e);
        }

        private void FireProgressChanged(ProgressChangedEventArgs e)
        {
            if (TaskProgress != null)
            {
                TaskProgress(
                    this,
                    new TaskProgressEventArgs()
                    {
                        TaskName = this.Name,
                        Percentage = e.ProgressPercentage,
                        Message = (string)e.UserState
                    }
                );
            }
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised directly rather than through the worker, which is no longer running at this
            // point; the task name is passed as the message.
            FireProgressChanged(new ProgressChangedEventArgs(100, Name));

            // Reading Result rethrows when Execute threw, so Error is checked first; such a run ends
            // Failed and still sets Waiter, releasing any WaitFor caller.
            if (e.Error == null && (bool) e.Result)
            {
                this.Outcome = TaskOutcome.Success;
            }
            else
            {
                this.Outcome = TaskOutcome.Failed;
            }

            this.State = TaskState.Finished;

            // Set last, after Outcome and State are written, so a task released from WaitFor reads
            // the final values.
            this.Waiter.Set();
        }

        protected void ReportProgress(int percentage, string message)
        {
            // Clamps to 0..100, for example 150 becomes 100 and -5 becomes 0.
            percentage = Math.Max(0, percentage);
            percentage = Math.Min(100, percentage);

            // Calls the worker created in Run, so calling this before Run throws because worker is
            // still null.
            worker.ReportProgress(percentage, message);
        }

        #endregion
    }
}
