/*
 * Discovers every concrete Task subclass in an assembly, creates one instance of each and runs
 * them together. A hidden WaitForAllTasks task holds the same instances and blocks on each one's
 * Waiter, and its reaching 100 percent is turned into AllTasksCompleted. Progress from the other
 * tasks flows through t_TaskProgress to TaskProgress subscribers. Instances are kept in a
 * dictionary keyed by their exact type, which GetTask reads. GetDependencies reads each task's
 * Execute locals to list which task types it refers to.
 */
using System;
using System.Reflection;
using System.Web;
using System.Collections.Generic;
using System.ComponentModel;
namespace GalvoMex.TaskSystem
{
    #region << enums >>

    #endregion

    #region << class TaskManager >>
    /// <summary>
    /// class TaskManager
    /// </summary>
    public class TaskManager
    {
        #region << internal members >>



        #endregion

        #region << internal methods >>

        // constructor
        private TaskManager()
        {
        }

        /// <summary>
        /// Initialize must run before the manager is handed out, because it fills both the
        /// dictionary and the waiter's list.
        /// </summary>
        public static TaskManager CreateManager(Assembly taskAssembly)
        {
            TaskManager manager = new TaskManager();

            manager.Initialize(taskAssembly);

            return manager;
        }

        public event EventHandler<TaskProgressEventArgs> TaskProgress;
        public event EventHandler<AllTaskCompletedEventArgs> AllTasksCompleted;
        private void Initialize(Assembly taskAssembly)
        {
            Type[] Types = taskAssembly.GetTypes();
            for (int i = 0; i < Types.Length; i++)
            {
                Type currentType = Types[i];

                if (currentType.IsAbstract)
                    continue;

                // The manager's own waiter is not one of the tasks it waits for.
                if (currentType == typeof(WaitForAllTasks))
                    continue;

                if (!typeof(Task).IsAssignableFrom(currentType))
                    continue;

                // Needs a parameterless constructor on each task type.
                Task task = (Task)Activator.CreateInstance(currentType);
                task.TaskProgress += t_TaskProgress;

                tasks.Add(currentType, task);

                task.TaskManager = this;

                _waiterTask.Tasks.Add(task);
            }
        }

        public List<string> GetDependencies()
        {
            Type taskType = typeof(Task);

            List<string> dependencies = new List<string>();

            foreach (Type taskClass in tasks.Keys)
            {
                // The dependencies come from the local variables of the non-public instance
                // Execute method, not from the code that runs.
                MethodInfo mi = taskClass.GetMethod("Execute", BindingFlags.Instance | BindingFlags.NonPublic);
                MethodBody mb = mi.GetMethodBody();

                foreach (LocalVariableInfo localVar in mb.LocalVariables)
                {
                    // A local of the task's own type is not a dependency.
                    if (localVar.LocalType == taskClass)
                        continue;

                    // Any local assignable to Task counts, including one declared as the base Task
                    // type. Two locals of the same task type give two identical strings, for
                    // example "A -- B" twice.
                    if (!taskType.IsAssignableFrom(localVar.LocalType))
                        continue;

                    string depStr = string.Format("{0} -- {1}", taskClass.Name, localVar.LocalType.Name);
                    dependencies.Add(depStr);
                }
            }

            return dependencies;
        }

        void t_TaskProgress(object sender, TaskProgressEventArgs e)
        {
            // Progress from the waiter is never forwarded to TaskProgress. Only a value of exactly
            // 100 raises AllTasksCompleted.
            if (sender is WaitForAllTasks)
            {
                if (e.Percentage == 100)
                {
                    if (AllTasksCompleted != null)
                        AllTasksCompleted(this, new AllTaskCompletedEventArgs());
                }
                return;
            }

            // notify all listeners about task progress
            EventHandler<TaskProgressEventArgs> tmpEvent = TaskProgress;
            if (tmpEvent != null)
            {
                Delegate[] pList = tmpEvent.GetInvocationList();
                for (int i = 0; i < pList.Length; i++)
                {
                    EventHandler<TaskProgressEventArgs> handler = (EventHandler<TaskProgressEventArgs>)pList[i];

                    // A handler whose target needs its own thread is called through Invoke, which
                    // waits for that call to finish.
                    ISynchronizeInvoke synchronizer = handler.Target as ISynchronizeInvoke;

                    // An exception from one handler is swallowed, so the handlers after it are
                    // still called.
                    try
                    {
                        if ((synchronizer != null) && synchronizer.InvokeRequired)
                            synchronizer.Invoke(handler, new object[] { sender, e });
                        else
                            handler.Invoke(sender, e);
                    }
                    catch
                    {
                        // ignore exceptions
                    }
                }
            }
        }
        #endregion

        #region << public methods >>

        public bool Run(object taskRunParameters, bool waitForFinish)
        {
            // A later run waits for its own completions, not for those of the run before.
            foreach (Task task in tasks.Values)
            {
                // On a later run the waiter is also in the dictionary, so its Waiter is reset here
                // too.
                task.Waiter.Reset();
            }

            // start all tasks 
            foreach (Task task in tasks.Values)
            {
                // The waiter, kept from an earlier run, is started below, after the tasks.
                if (task != _waiterTask)
                    task.Run(taskRunParameters);
            }
            
            // Without waiting, AllTasksCompleted is not raised for this run. Run returns true in
            // every path.
            if (!waitForFinish) return true;
            // start special task what will wait for regression end; it is added once
            if (!tasks.ContainsKey(typeof(WaitForAllTasks)))
            {
                // The waiter is added and subscribed only on the first waiting run, so it is never
                // registered or subscribed twice.
                tasks.Add(typeof(WaitForAllTasks), _waiterTask);
                _waiterTask.TaskProgress += t_TaskProgress;
            }
            _waiterTask.Run(null);
            return true;
        }

        public T GetTask<T>() where T : Task
        {
            Task tmp;

            // The lookup uses the exact type, so a type that was not registered, such as a base
            // type, gives null instead of an exception.
            this.tasks.TryGetValue(typeof(T), out tmp);

            return (T)tmp;
        }

        /// <summary>
        /// Field initializers run before the constructor, so the waiter already exists when
        /// Initialize adds tasks to it.
        /// </summary>
        TaskManager.WaitForAllTasks _waiterTask = new WaitForAllTasks();

        class WaitForAllTasks : GalvoMex.TaskSystem.Task
        {
            List<Task> _tasks = new List<Task>();

            public List<Task> Tasks { get { return _tasks; }}
            public override string Name { get {return "Wait for all tasks";}}
            
            protected override bool Execute(object taskRunParameters)
            {
                // The waits go in list order, but the method returns only after every Waiter is
                // signalled, so the order does not change when it finishes.
                for (int i = 0; i < _tasks.Count; i++)
                {
                    _tasks[i].Waiter.WaitOne();
                }
                return true;
            }
        }
        Dictionary<Type, Task> tasks = new Dictionary<Type, Task>();

        #endregion
    }
    #endregion

    #region << delegates >>

    #endregion
}
