using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace GalvoMex.TaskSystem
{
    /// <summary>
    /// Task class
    /// Represents an async task with progress reporting capabilities
    /// </summary>
    abstract class Task
    {
        /// <summary>
        /// Task progress event handler definition
        /// Should be used to provide UI progress
        /// </summary>
        public delegate void OnTaskProgress(object sender, TaskProgressEventArgs e);

        // Private member holding event subscribers
        private OnTaskProgress _taskProgessSubscribers;

        /// <summary>
        /// Task progress event
        /// Raised when a task reports worker progress
        /// Can be subscribed to by other parts like GUI
        /// to receive progress information
        /// </summary>
        public event OnTaskProgress TaskProgress
        {
            add
            {
                OnTaskProgress prevHandler;
                OnTaskProgress newHandler;
                // Delegates are immutable, so Combine builds a new list; the loop retries if
                // another thread replaced the list between the read and the swap, so no subscriber
                // is lost without taking a lock.
                do {
                    prevHandler = _taskProgessSubscribers;
                    newHandler = (OnTaskProgress)Delegate.Combine(prevHandler, value);
                } while (
                    System.Threading.Interlocked.CompareExchange<OnTaskProgress>(
                    ref this._taskProgessSubscribers,
                    newHandler,
                    prevHandler
                    ) != prevHandler
                );
            }

            remove
            {
                OnTaskProgress prevHandler;
                OnTaskProgress newHandler;
                // This uses the same compare-and-swap retry as add; Remove leaves the list
                // unchanged for a handler that is not subscribed, and gives null once the last
                // handler is removed.
                do {
                    prevHandler = _taskProgessSubscribers;
                    newHandler = (OnTaskProgress)Delegate.Remove(prevHandler, value);
                } while (
                    System.Threading.Interlocked.CompareExchange<OnTaskProgress>(
                    ref this._taskProgessSubscribers,
                    newHandler,
                    prevHandler
                    ) != prevHandler
                );
            }
        }



        /// <summary>
        /// Gets the name of this task
        /// A short reminder to the task
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Manual reset event used to block and release threads
        /// waiting for this task to finish. See in WaitFor method.
        /// Set() is called to release threads when the task
        /// is finished.
        /// </summary>
        public ManualResetEvent Waiter { get; private set; }

        /// <summary>
        /// Gets or sets a reference to the task manager
        /// The task manager is used to look up
        /// other tasks and wait for them.
        /// </summary>
        public TaskManager TaskManager { get; set; }

        /// <summary>
        /// Private field holding the background worker
        /// that runs the task.
        /// Use progress reporting to inform GUI.
        /// </summary>
        private BackgroundWorker worker;

        /// <summary>
        /// Gets task state
        /// </summary>
        public TaskState State { get; private set; }

        /// <summary>
        /// Gets task outcome
        /// </summary>
        public TaskOutcome Outcome { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public Task()
        {
            // Starts unsignaled so WaitFor blocks until completion; as a manual reset event it
            // stays set afterwards, so later waiters return at once.
            this.Waiter = new ManualResetEvent(false);
            this.Outcome = TaskOutcome.Unknown;
            this.State = TaskState.Idle;
        }

        /// <summary>
        /// Waits for a task to finish
        /// </summary>
        protected T WaitFor<T>() where T : Task
        {
            // This blocks the calling thread, normally this task's worker thread inside Execute,
            // until the other task completes; a task that never runs never releases it.
            T task = this.TaskManager.GetTask<T>();
            task.Waiter.WaitOne();
            return task;
        }

        /// <summary>
        /// Makes the task run
        /// This method is non-blocking
        /// It sets the task in a running state
        /// Then creates and runs a background job for the task
        /// No validation takes place here
        /// </summary>
        public void Run(object taskRunParameters)
        {
            // Sets Running state
            this.State = TaskState.Running;

            // Creates an instance of a background work
            worker = new BackgroundWorker();

            // Some simple initialization
            worker.WorkerSupportsCancellation = true;
            // Without this flag, worker.ReportProgress throws InvalidOperationException.
            worker.WorkerReportsProgress = true;

            // Attaches event handlers
            worker.DoWork += new DoWorkEventHandler(bw_DoWork);
            // BackgroundWorker raises ProgressChanged and RunWorkerCompleted on the
            // synchronization context captured by RunWorkerAsync, so when Run is called from the
            // UI thread these handlers run on the UI thread.
            worker.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

            // Starts it
            worker.RunWorkerAsync(taskRunParameters);
        }

        /// <summary>
        /// Provides the actual task functionality
        /// This method is a blocking method
        /// </summary>
        protected abstract bool Execute(object taskRunParameters);

        /// <summary>
        /// Event handler for the actual work (task)
        /// Delegates throws the job to abstract Execute method which should 
        /// be the one providing the actual task functionality
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Do task
            // Do some reporting along the way
            this.ReportProgress(0, "TaskPreparing");
            // Execute runs on the worker thread; its bool is boxed into Result and read back as
            // the outcome in bw_RunWorkerCompleted.
            bool result = this.Execute(e.Argument);
            e.Result = result;
        }

        /// <summary>
        /// Relays the progress changed event from the worker 
        /// to the subscribed event handler so any UI may
        /// invoke their own implementation of the event.
        /// </summary>
        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // This wraps the worker's event into the task's own event args, which carry the task
            // name.
            this.FireProgressChanged(e);
        }

        /// <summary>
        /// Fires progress changed event
        /// Constructs event arguments
        /// </summary>
        private void FireProgressChanged(ProgressChangedEventArgs e)
        {
            // The field is null when nobody has subscribed.
            if (_taskProgessSubscribers != null)
            {
                _taskProgessSubscribers(this, new TaskProgressEventArgs
                {
                    TaskName = this.Name,
                    Percentage = e.ProgressPercentage,
                    Message = (string)e.UserState
                });
            }
        }

        /// <summary>
        /// Event handler for the run worker completed event
        /// This event is fired when the background work finishes
        /// Performs a final progress of 100% and determines
        /// the outcome of the task.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Set to 100% progress and a final message
            this.FireProgressChanged(new ProgressChangedEventArgs(100, string.Format("TaskComplete", this.Name)));

            // Sets outcome; an Execute that threw counts as failed (reading Result would rethrow),
            // so Waiter is still set below.
            this.Outcome = e.Error == null && e.Result != null && (bool)e.Result ? TaskOutcome.Success : TaskOutcome.Failed;

            // Emit done by setting waiter and finished state
            this.Waiter.Set();
            // Outcome is assigned before Waiter.Set, so a thread released by WaitFor already sees
            // Success or Failed.
            this.State = TaskState.Finished;
        }

        /// <summary>
        /// Reports the progress to any reporting part like GUI
        /// Sends default worker event
        /// </summary>
        protected void ReportProgress(int percentage, string message)
        {
            // Percentage must be between 0-100
            percentage = Math.Max(0, percentage);
            // Clamps into 0..100, for example 150 becomes 100 and -5 becomes 0, because
            // BackgroundWorker passes the value through unchecked.
            percentage = Math.Min(100, percentage);
            
            // This is only valid while Run has created the worker, so ReportProgress may be called
            // from Execute but not before Run.
            this.worker.ReportProgress(percentage, message);
        }
    }
}
