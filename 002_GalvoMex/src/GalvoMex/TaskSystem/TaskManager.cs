/*
 * Discovers every concrete Task subclass in an assembly, creates one instance of each, and runs
 * them, optionally followed by a private waiter task that blocks on each task's Waiter in turn.
 * The factory builds the type-keyed registry before any Run, giving each task a back reference and
 * one shared progress handler. That handler turns the waiter's 100 percent report into
 * AllTasksCompleted and forwards all other reports to TaskProgress subscribers, on their own
 * thread when they implement ISynchronizeInvoke.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GalvoMex.TaskSystem
{
    internal class TaskManager
    {
        /// <summary>
        /// The constructor is private, so this is the only way to get a manager, and it comes back
        /// with one task per discovered type already registered.
        /// </summary>
        public static TaskManager CreateManager(Assembly taskAssembly)
        {
            TaskManager mgr = new TaskManager();
            mgr.Initialize(taskAssembly);
            return mgr;
        }

        public event EventHandler<TaskProgressEventArgs> TaskProgress;
        public event EventHandler<AllTaskCompletedEventArgs> AllTasksCompleted;

        /// <summary>
        /// Keyed by exact runtime type, which is what GetTask looks up; it holds the waiter only
        /// after a Run with waitForFinish set.
        /// </summary>
        private Dictionary<Type, Task> tasks;
        private WaitForAllTasks _waiterTask;

        private TaskManager()
        {
            tasks = new Dictionary<Type, Task>();
            _waiterTask = new WaitForAllTasks();
        }

        private void Initialize(Assembly taskAssembly)
        {
            Type[] task_types = taskAssembly.GetTypes();
            for (var i = 0; i < task_types.Length; i++)
            {
                Type taskType = task_types[i];
                // Every concrete Task subclass in the module is created through its parameterless
                // constructor, except the nested waiter: GetTypes returns it although it is
                // private, and the manager adds its own waiter when it runs.
                if (taskType.IsAbstract || !typeof(Task).IsAssignableFrom(taskType) || taskType == typeof(WaitForAllTasks))
                    continue;

                // Activator.CreateInstance is given the type alone, so a discovered subclass
                // without a public parameterless constructor makes this throw.
                Task task = (Task)Activator.CreateInstance(taskType);
                task.TaskProgress += t_TaskProgress;
                tasks.Add(taskType, task);
                task.TaskManager = this;
                _waiterTask.Tasks.Add(task);
            }
        }

        /// <summary>
        /// Gather a list of task dependencies through introspection.
        /// </summary>
        public List<string> GetDependencies()
        {
            List<string> dependencies = new List<string>();
            Type elrovanTask = typeof(Task);
            foreach (Type task in tasks.Keys)
            {
                // A task type without a private instance method named _dependencies, such as
                // the waiter, lists none.
                MethodInfo methodInfo = task.GetMethod("_dependencies", BindingFlags.NonPublic | BindingFlags.Instance);
                if (methodInfo == null) continue;
                MethodBody methodBody = methodInfo.GetMethodBody();

                // Each local of a Task-derived type other than the task's own becomes one line, so
                // task A whose _dependencies declares a local of type B yields "A <= B"; two such
                // locals yield the line twice.
                foreach (LocalVariableInfo localVariable in methodBody.LocalVariables)
                {
                    Type localType = localVariable.LocalType;
                    if (localType == task) continue;
                    if (elrovanTask.IsAssignableFrom(localType))
                        dependencies.Add(string.Format("{0} <= {1}", task.Name, localType.Name));
                }
            }
            return dependencies;
        }

        private void t_TaskProgress(object sender, TaskProgressEventArgs e)
        {
            if (sender is WaitForAllTasks)
            {
                if (e.Percentage == 100)
                {
                    EventHandler<AllTaskCompletedEventArgs> tempEvent = AllTasksCompleted;
                    if (tempEvent != null)
                        tempEvent(this, new AllTaskCompletedEventArgs());
                }
                return;
            }

            // Subscribers are called one by one so that an exception from one handler is swallowed
            // and the rest still run.
            var delegates = TaskProgress?.GetInvocationList();
            for (var i = 0; i < delegates?.Length; i++)
            {
                var @delegate = (EventHandler<TaskProgressEventArgs>)delegates[i];
                try
                {
                    if (@delegate.Target is System.ComponentModel.ISynchronizeInvoke synchronize && synchronize.InvokeRequired)
                        synchronize.Invoke(@delegate, new[] { sender, e });
                    else
                        @delegate(sender, e);
                }
                catch
                {
                }
            }
        }

        public bool Run(object taskRunParameters, bool waitForFinish)
        {
            // A later run waits for its own completions, not for those of the run before.
            foreach (Task t in tasks.Values)
                t.Waiter.Reset();

            // Tasks start in registry order with the same parameters; the waiter, present here
            // after an earlier waiting run, is left out because it is started separately below.
            foreach (Task t in tasks.Values)
                if (t != _waiterTask)
                    t.Run(taskRunParameters);

            if (waitForFinish)
            {
                // The waiter is registered once, so a second call with waitForFinish set neither
                // adds its key again nor attaches the handler twice; it is started only here.
                tasks[typeof(WaitForAllTasks)] = _waiterTask;
                _waiterTask.TaskProgress -= t_TaskProgress;
                _waiterTask.TaskProgress += t_TaskProgress;
                _waiterTask.Run(null);
            }
            return true;
        }

        /// <summary>
        /// Returns null when no task of exactly type T is registered; a registered subclass of T
        /// does not match.
        /// </summary>
        public T GetTask<T>() where T : Task
        {
            Task task;
            if (tasks.TryGetValue(typeof(T), out task))
                return (T)task;

            return null;
        }

        private class WaitForAllTasks : Task
        {
            private List<Task> _tasks = new List<Task>();

            public WaitForAllTasks()
            { }

            public List<Task> Tasks { get { return _tasks; } }

            public override string Name
            {
                get { return "WaitForAllTask"; }
            }

            /// <summary>
            /// Blocks on each task's Waiter in registration order and returns only after every one
            /// has been signalled.
            /// </summary>
            protected override bool Execute(object taskRunParameters)
            {
                for (int i = 0; i < _tasks.Count; i++)
                {
                    _tasks[i].Waiter.WaitOne();
                }
                return true;
            }
        }
    }
}
