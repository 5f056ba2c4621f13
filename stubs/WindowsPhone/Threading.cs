// Stand-in for the phone's UI thread: Silverlight's Deployment, Dispatcher and DispatcherTimer. One dispatcher
// thread runs all queued work with a SynchronizationContext of its own, so that replies of requests started on it
// come back on it; an exception of queued work goes to Application.Current.UnhandledException.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows
{
    public class Deployment
    {
        private static readonly Deployment current = new Deployment();

        public static Deployment Current
        {
            get { return current; }
        }

        public Threading.Dispatcher Dispatcher { get; } = new Threading.Dispatcher();
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        /// <summary>Host-facing: told of an exception that no UnhandledException handler marked Handled.</summary>
        public Action<Exception> Unhandled = e => Console.Error.WriteLine("unhandled: " + e);

        internal Dispatcher()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    var args = new ApplicationUnhandledExceptionEventArgs(e, false);
                    Application.Current?.RaiseUnhandledException(args);
                    if (!args.Handled) Unhandled(e);
                }
            }
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        /// <summary>
        /// Returns nothing here, unlike Silverlight's Dispatcher.BeginInvoke, which returns a
        /// DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            queue.Add(a);
        }

        /// <summary>Host-facing: runs the work on the UI thread and waits for it; its exception is thrown here.</summary>
        public void Invoke(Action a)
        {
            if (CheckAccess())
            {
                a();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { a(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    internal class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            dispatcher.BeginInvoke(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            dispatcher.Invoke(() => d(state));
        }
    }

    public class DispatcherTimer
    {
        private Timer timer;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            Timer started = null;
            started = new Timer(_ => Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (timer == started) Tick?.Invoke(this, EventArgs.Empty);
            }));
            timer = started;
            var period = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
            started.Change(period, period);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
