// Stand-in for System.Management.Automation, the Windows PowerShell 5.1 hosting API, together with the
// application-server farm that its snap-ins command. Neither runs here, so this holds no farm: it carries only the
// members that XenApp6 calls, traces each command with its parameters to the console, keeps that trace in Invoked,
// and Invoke returns only the objects that a test's own Queue call set for that command (else none), or fails when
// it queued null; Undisposed counts the objects made and not yet disposed.
namespace System.Management.Automation
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Management.Automation.Runspaces;

    public sealed class PowerShell : IDisposable
    {
        static readonly Dictionary<string, Queue<PSObject[]>> queued = new Dictionary<string, Queue<PSObject[]>>();
        static readonly List<string> invoked = new List<string>();
        static int undisposed;

        readonly Runspace runspace = new Runspace();
        readonly List<string> commands = new List<string>();
        string line = string.Empty;
        bool disposed;

        private PowerShell()
        {
        }

        public static PowerShell Create()
        {
            lock (invoked) undisposed++;
            return new PowerShell();
        }

        /// <summary>Stand-in only: the next Invoke of this command returns these objects; null makes it
        /// throw, as a failing farm command does.</summary>
        public static void Queue(string command, params PSObject[] results)
        {
            lock (queued)
            {
                if (!queued.ContainsKey(command))
                    queued[command] = new Queue<PSObject[]>();
                queued[command].Enqueue(results);
            }
        }

        /// <summary>Stand-in only: each invoked command line, in order.</summary>
        public static IList<string> Invoked
        {
            get { lock (invoked) return new List<string>(invoked); }
        }

        /// <summary>Stand-in only: how many objects made by Create are not disposed yet.</summary>
        public static int Undisposed
        {
            get { lock (invoked) return undisposed; }
        }

        /// <summary>Stand-in only: forgets what was queued and invoked, and the objects not disposed.</summary>
        public static void Reset()
        {
            lock (queued) queued.Clear();
            lock (invoked) { invoked.Clear(); undisposed = 0; }
        }

        public Runspace Runspace
        {
            get { return this.runspace; }
        }

        public PowerShell AddCommand(string cmdlet)
        {
            this.commands.Add(cmdlet);
            this.line += (this.line.Length > 0 ? " | " : string.Empty) + cmdlet;
            return this;
        }

        public PowerShell AddParameter(string parameterName)
        {
            this.line += " -" + parameterName;
            return this;
        }

        public PowerShell AddParameter(string parameterName, object value)
        {
            string text = value as string;
            if (text == null && value is IEnumerable)
            {
                List<string> items = new List<string>();
                foreach (object item in (IEnumerable)value)
                    items.Add(Convert.ToString(item));
                text = string.Join(",", items.ToArray());
            }
            this.line += " -" + parameterName + " " + (text ?? Convert.ToString(value));
            return this;
        }

        public Collection<PSObject> Invoke()
        {
            lock (invoked) invoked.Add(this.line);
            Console.WriteLine("PowerShell: " + this.line);
            Collection<PSObject> results = new Collection<PSObject>();
            string command = this.commands.Count > 0 ? this.commands[this.commands.Count - 1] : string.Empty;
            lock (queued)
            {
                if (queued.ContainsKey(command) && queued[command].Count > 0)
                {
                    PSObject[] next = queued[command].Dequeue();
                    if (next == null)
                        throw new InvalidOperationException(this.line);
                    foreach (PSObject result in next)
                        results.Add(result);
                }
            }
            return results;
        }

        public void Dispose()
        {
            lock (invoked)
            {
                if (!this.disposed)
                    undisposed--;
                this.disposed = true;
            }
        }
    }

    public class PSSnapInException : Exception
    {
    }

    public class PSObject
    {
        readonly object baseObject;
        readonly PSMemberInfoCollection<PSPropertyInfo> properties = new PSMemberInfoCollection<PSPropertyInfo>();

        public PSObject()
        {
        }

        public PSObject(object obj)
        {
            this.baseObject = obj;
        }

        public PSMemberInfoCollection<PSPropertyInfo> Properties
        {
            get { return this.properties; }
        }

        public override string ToString()
        {
            return this.baseObject == null ? string.Empty : this.baseObject.ToString();
        }
    }

    public abstract class PSPropertyInfo
    {
        public string Name { get; protected set; }

        public abstract object Value { get; set; }
    }

    public class PSNoteProperty : PSPropertyInfo
    {
        object value;

        public PSNoteProperty(string name, object value)
        {
            this.Name = name;
            this.value = value;
        }

        public override object Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
    }

    /// <summary>Property names are matched without regard to case, as PowerShell does; an unknown name gives null.</summary>
    public class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSPropertyInfo
    {
        readonly List<T> members = new List<T>();

        public T this[string name]
        {
            get { return this.members.Find(delegate(T m) { return string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase); }); }
        }

        public void Add(T member)
        {
            this.members.Add(member);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.members.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.members.GetEnumerator();
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    public class Runspace
    {
        readonly RunspaceConfiguration configuration = new RunspaceConfiguration();

        public RunspaceConfiguration RunspaceConfiguration
        {
            get { return this.configuration; }
        }
    }

    /// <summary>No snap-in is installed here, so adding one loads nothing and gives no warning.</summary>
    public class RunspaceConfiguration
    {
        public void AddPSSnapIn(string name, out PSSnapInException warning)
        {
            warning = null;
        }
    }
}
