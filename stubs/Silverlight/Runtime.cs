// Stand-in for the Silverlight 5 runtime: System.Windows.Threading (one UI thread with a
// BeginInvoke queue and timers), .Input, .Resources, .Browser, and the namespaces .Ink and
// .Documents that the project imports. Plain behaviour only, as shared/DESIGN.md sets out.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Silverlight.Hosting;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static Dispatcher Main;
        internal readonly Thread Thread = Thread.CurrentThread;
        internal readonly AutoResetEvent Signal = new AutoResetEvent(false);
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        private readonly Queue<Action> _queue = new Queue<Action>();

        public bool CheckAccess()
        {
            return Thread.CurrentThread == Thread;
        }

        public void BeginInvoke(Action a)
        {
            lock (_queue)
            {
                _queue.Enqueue(a);
            }
            Signal.Set();
        }

        internal Action[] TakeAll()
        {
            lock (_queue)
            {
                Action[] actions = _queue.ToArray();
                _queue.Clear();
                return actions;
            }
        }
    }

    // Posts to the UI thread, so that WebClient and BackgroundWorker events come back on it.
    internal class DispatcherSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state)
        {
            Dispatcher.Main.BeginInvoke(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Dispatcher.Main.CheckAccess())
            {
                d(state);
                return;
            }
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Dispatcher.Main.BeginInvoke(() => { d(state); done.Set(); });
                done.Wait();
            }
        }
    }

    public class DispatcherTimer
    {
        internal DateTime Due;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled
        {
            get { return Dispatcher.Main.Timers.Contains(this); }
        }

        public event EventHandler Tick;

        public void Start()
        {
            Due = DateTime.UtcNow + Interval;
            if (!IsEnabled)
            {
                Dispatcher.Main.Timers.Add(this);
            }
        }

        public void Stop()
        {
            Dispatcher.Main.Timers.Remove(this);
        }

        internal void RaiseTick()
        {
            Due = DateTime.UtcNow + Interval;
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
        internal Point Position;

        // The host gives one point; it stands for the mouse whatever the element asked about.
        public Point GetPosition(UIElement relativeTo)
        {
            return Position;
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public int ClickCount { get; internal set; }
        public bool Handled { get; set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    internal enum MouseKind
    {
        Down,
        Up,
        Move,
        Enter,
        Leave
    }

    public class Cursor
    {
    }

    public static class Cursors
    {
        public static Cursor Hand { get; } = new Cursor();
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            Stream = stream;
            ContentType = contentType;
        }

        public Stream Stream { get; private set; }
        public string ContentType { get; private set; }
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();
    }

    // Scripts go to the host, which prints them; no page runs them.
    public class HtmlWindow
    {
        public object Eval(string code)
        {
            HostEngine.Report("Eval: " + code);
            return null;
        }
    }
}

namespace System.Windows.Ink
{
    // Only the namespace is imported by the project.
    public class StrokeCollection
    {
    }
}

namespace System.Windows.Documents
{
    // Only the namespace is imported by the project.
    public class Run
    {
    }
}
