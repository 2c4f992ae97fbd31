/*
 * Runs a subclass's Execute on a BackgroundWorker thread, relays its progress through the
 * TaskProgress event and records a success or failure outcome. Run starts the worker. DoWork
 * reports 0 percent and then calls Execute. On completion the task reports 100 percent, sets
 * Outcome, signals Waiter and marks itself finished. Other tasks block on Waiter through WaitFor,
 * which finds the awaited task in the shared TaskManager.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace GalvoMex.TaskSystem;

public abstract class Task
{
    public delegate void OnTaskProgress(object sender, TaskProgressEventArgs e);

    /// <summary>
    /// Backs the TaskProgress event and stays null until a handler is added, which is why
    /// FireProgressChanged checks it.
    /// </summary>
    private OnTaskProgress progressCallback;

    public event OnTaskProgress TaskProgress
    {
        add { progressCallback += value; }
        remove { progressCallback -= value; }
    }

    private BackgroundWorker worker;

    /// <summary>
    /// Manual-reset, so once set it stays signalled and releases every current and later WaitOne
    /// caller.
    /// </summary>
    public ManualResetEvent Waiter { get; private set; }

    public TaskManager TaskManager { get; set; }

    public TaskState State { get; private set; }

    public TaskOutcome Outcome { get; private set; }

    public abstract string Name { get; }

    public Task()
    {
        Waiter = new ManualResetEvent(initialState: false);
        State = TaskState.Idle;
        Outcome = TaskOutcome.Unknown;
    }

    /// <summary>
    /// Blocks the calling thread until the T task completes and needs TaskManager to be assigned;
    /// if that task is never run, this never returns.
    /// </summary>
    protected T WaitFor<T>() where T : Task
    {
        T task = TaskManager.GetTask<T>();
        task.Waiter.WaitOne();
        return task;
    }

    public void Run(object taskRunParameters)
    {
        State = TaskState.Running;
        worker = new BackgroundWorker();
        worker.WorkerReportsProgress = true;
        worker.WorkerSupportsCancellation = true;
        worker.ProgressChanged += bw_ProgressChanged;
        worker.DoWork += bw_DoWork;
        worker.RunWorkerCompleted += bw_RunWorkerCompleted;
        // The argument arrives as e.Argument in bw_DoWork and is passed on to Execute.
        worker.RunWorkerAsync(taskRunParameters);
    }

    private void bw_DoWork(object sender, DoWorkEventArgs e)
    {
        ReportProgress(0, "");
        e.Result = Execute(e.Argument);
    }

    private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        FireProgressChanged(e);
    }

    private void FireProgressChanged(ProgressChangedEventArgs e)
    {
        if (progressCallback != null)
        {
            progressCallback(this, new TaskProgressEventArgs
            {
                TaskName = Name,
                Percentage = e.ProgressPercentage,
                Message = (string)e.UserState
            });
        }
    }

    private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        FireProgressChanged(new ProgressChangedEventArgs(100, $"更新任务 {Name} 已执行完成"));
        // An Execute that throws counts as failed, so Waiter is still set.
        Outcome = ((e.Error == null && (bool)e.Result) ? TaskOutcome.Success : TaskOutcome.Failed);
        // Waiter is set before State becomes Finished, so a released waiter can briefly still see
        // Running.
        Waiter.Set();
        State = TaskState.Finished;
    }

    protected void ReportProgress(int percentage, string message)
    {
        // Clamps to 0..100 before reporting, so 150 becomes 100 and -5 becomes 0.
        percentage = Math.Max(0, percentage);
        percentage = Math.Min(100, percentage);
        // Needs the worker that Run creates, so call this only while Execute is running.
        worker.ReportProgress(percentage, message);
    }

    protected abstract bool Execute(object taskRunParameters);
}
