// Stand-in for Silverlight's System.Windows.Threading: the phone's one UI thread, its queue and its timers.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PhoneStandIn;

namespace System.Windows.Threading
{
    public class DispatcherOperation
    {
    }

    /// <summary>
    /// Runs the queued work of the app on one thread, in order. When the queue is empty and no
    /// background work is pending, the clock jumps to the next running timer's tick. Timers run on
    /// that clock, not on the wall clock, so the app never waits for one.
    /// </summary>
    public class Dispatcher
    {
        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        Thread thread;
        bool busy, stopped;
        int pendingOperations;
        int timerBudget;

        internal TimeSpan Now { get; private set; }

        /// <summary>Set while the UI thread waits for the user to answer a box.</summary>
        internal bool Waiting { get; set; }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            lock (gate)
            {
                queue.Enqueue(a);
                Monitor.PulseAll(gate);
            }
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            return BeginInvoke(() => d.DynamicInvoke(args));
        }

        internal void Start(Action<Exception> onException)
        {
            thread = new Thread(() => Run(onException)) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        void Run(Action<Exception> onException)
        {
            SynchronizationContext.SetSynchronizationContext(new UIContext(this));
            while (true)
            {
                Action next;
                lock (gate)
                {
                    while (queue.Count == 0 && !stopped)
                    {
                        DispatcherTimer timer = pendingOperations == 0 && timerBudget > 0 ? NextTimer() : null;
                        if (timer != null)
                        {
                            timerBudget--;
                            Now = timer.Due;
                            timer.Due = Now + timer.Interval;
                            queue.Enqueue(timer.RaiseTick);
                            break;
                        }
                        busy = false;
                        Monitor.PulseAll(gate);
                        Monitor.Wait(gate);
                    }
                    if (stopped)
                        return;
                    busy = true;
                    next = queue.Dequeue();
                }
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    onException(e is Reflection.TargetInvocationException ? e.InnerException : e);
                }
            }
        }

        DispatcherTimer NextTimer()
        {
            return Timers.Where(t => t.IsEnabled).OrderBy(t => t.Due).FirstOrDefault();
        }

        /// <summary>Runs action on the UI thread, then waits until the app has nothing left to do or waits for an answer.</summary>
        internal void Do(Action action)
        {
            lock (gate)
            {
                timerBudget = 1000;
                busy = true;
                if (action != null)
                    queue.Enqueue(action);
                Monitor.PulseAll(gate);
                while ((busy || queue.Count > 0 || pendingOperations > 0) && !Waiting)
                    Monitor.Wait(gate, 100);
            }
        }

        internal void Stop()
        {
            lock (gate)
            {
                stopped = true;
                Monitor.PulseAll(gate);
            }
        }

        internal void Pulse()
        {
            lock (gate)
                Monitor.PulseAll(gate);
        }

        /// <summary>Posts to the UI queue and counts the background operations still to finish.</summary>
        class UIContext : SynchronizationContext
        {
            readonly Dispatcher dispatcher;

            public UIContext(Dispatcher dispatcher)
            {
                this.dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                dispatcher.BeginInvoke(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (dispatcher.CheckAccess())
                    d(state);
                else
                    dispatcher.BeginInvoke(() => d(state));
            }

            public override void OperationStarted()
            {
                lock (dispatcher.gate)
                    dispatcher.pendingOperations++;
            }

            public override void OperationCompleted()
            {
                lock (dispatcher.gate)
                {
                    dispatcher.pendingOperations--;
                    Monitor.PulseAll(dispatcher.gate);
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }

    public class DispatcherTimer
    {
        internal TimeSpan Due;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }

        public event EventHandler Tick;

        public void Start()
        {
            var dispatcher = Deployment.Current.Dispatcher;
            if (!dispatcher.Timers.Contains(this))
                dispatcher.Timers.Add(this);
            Due = dispatcher.Now + Interval;
            IsEnabled = true;
        }

        public void Stop()
        {
            IsEnabled = false;
        }

        internal void RaiseTick()
        {
            if (IsEnabled)
                Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
