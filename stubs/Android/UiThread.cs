// Stand-in for the Android OS: the phone's one UI thread (the main looper) with its message queue, timers and
// SynchronizationContext. Not Android; the phone stand-in owns it and waits on it until the app is idle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace QuaviVik.Stubs.Android
{
    /// <summary>
    /// A thread running posted work in order. Idle: nothing queued or running, no HTTP request in flight, no async void
    /// method pending (for up to AsyncGrace after the last work), no timer due within TimerGrace of it; held for Quiet.
    /// </summary>
    public sealed class UiThread : IDisposable
    {
        readonly object _lock = new object();
        readonly Queue<(Action Work, bool CountsAsWork)> _queue = new Queue<(Action, bool)>();
        readonly List<TimerEntry> _timers = new List<TimerEntry>();
        readonly Thread _thread;
        int _pending;
        int _asyncOps;
        bool _running;
        bool _stopped;
        long _lastWork;

        public UiThread()
        {
            HttpWatch.Start();
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(100);
        public TimeSpan TimerGrace { get; set; } = TimeSpan.FromMilliseconds(1100);
        public TimeSpan AsyncGrace { get; set; } = TimeSpan.FromSeconds(2);

        /// <summary>True while the user has to act (a dialog or a device question); pending async work then waits on them.</summary>
        public Func<bool> AwaitingUser { get; set; }

        /// <summary>Runs on the UI thread each time its queue runs empty (the platform's layout pass).</summary>
        public event Action Drained;

        /// <summary>An exception thrown by posted work: on a phone, the app would crash.</summary>
        public event Action<Exception> Crashed;

        public bool IsCurrent => Thread.CurrentThread == _thread;

        static long Now => Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000);

        public void Post(Action work) => Enqueue(work, true);

        /// <summary>Runs work on the UI thread and waits for it, passing back its exception.</summary>
        public T Run<T>(Func<T> work, TimeSpan? timeout = null)
        {
            if (IsCurrent)
                return work();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try
                    {
                        result = work();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, true);
                if (!done.Wait(timeout ?? TimeSpan.FromSeconds(30)))
                    throw new TimeoutException("the UI thread did not run the work in time");
            }
            error?.Throw();
            return result;
        }

        public void Run(Action work, TimeSpan? timeout = null) => Run<object>(() =>
        {
            work();
            return null;
        }, timeout);

        /// <summary>Device.StartTimer: each tick is posted to this thread; returning true runs it again.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var entry = new TimerEntry { Due = Now + (long)interval.TotalMilliseconds };
            lock (_timers)
                _timers.Add(entry);
            entry.Timer = new Timer(_ => Enqueue(() =>
            {
                entry.Timer?.Dispose();
                lock (_timers)
                    _timers.Remove(entry);
                if (callback())
                    StartTimer(interval, callback);
                else
                    _lastWork = Now;
            }, false), null, interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Waits until the app is idle; false when it was still busy after max (default 10 s).</summary>
        public bool WaitIdle(TimeSpan? max = null)
        {
            if (IsCurrent)
                throw new InvalidOperationException("WaitIdle on the UI thread itself");
            var deadline = Now + (long)(max ?? TimeSpan.FromSeconds(10)).TotalMilliseconds;
            long quietSince = -1;
            while (Now < deadline)
            {
                if (Busy())
                    quietSince = -1;
                else if (quietSince < 0)
                    quietSince = Now;
                else if (Now - quietSince >= Quiet.TotalMilliseconds)
                    return true;
                Thread.Sleep(5);
            }
            return false;
        }

        bool Busy()
        {
            var awaiting = AwaitingUser?.Invoke() == true;
            lock (_lock)
            {
                if (_pending > 0 && !(_running && awaiting))
                    return true;
            }
            if (HttpWatch.InFlight > 0)
                return true;
            var last = Math.Max(_lastWork, HttpWatch.LastEnd);
            if (_asyncOps > 0 && !awaiting && Now - last < AsyncGrace.TotalMilliseconds)
                return true;
            lock (_timers)
                return !awaiting && _timers.Any(t => t.Due <= last + TimerGrace.TotalMilliseconds);
        }

        void Enqueue(Action work, bool countsAsWork)
        {
            lock (_lock)
            {
                if (_stopped)
                    return;
                _queue.Enqueue((work, countsAsWork));
                _pending++;
                Monitor.Pulse(_lock);
            }
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext(this));
            while (true)
            {
                (Action Work, bool CountsAsWork) item;
                lock (_lock)
                {
                    while (_queue.Count == 0 && !_stopped)
                        Monitor.Wait(_lock);
                    if (_stopped)
                        return;
                    item = _queue.Dequeue();
                    _running = true;
                }
                Guard(item.Work);
                bool drained;
                lock (_lock)
                    drained = _queue.Count == 0;
                if (drained)
                    Guard(() => Drained?.Invoke());
                lock (_lock)
                {
                    _running = false;
                    _pending--;
                    if (item.CountsAsWork)
                        _lastWork = Now;
                }
            }
        }

        void Guard(Action work)
        {
            try
            {
                work();
            }
            catch (Exception e)
            {
                if (Crashed == null)
                    Console.Error.WriteLine("UI thread: " + e);
                Crashed?.Invoke(e);
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _stopped = true;
                Monitor.Pulse(_lock);
            }
            lock (_timers)
            {
                foreach (var t in _timers)
                    t.Timer?.Dispose();
                _timers.Clear();
            }
        }

        sealed class TimerEntry
        {
            public long Due;
            public Timer Timer;
        }

        /// <summary>Continuations of awaits started on the UI thread come back to it; async void methods are counted.</summary>
        sealed class UiContext : SynchronizationContext
        {
            readonly UiThread _ui;

            public UiContext(UiThread ui)
            {
                _ui = ui;
            }

            public override void Post(SendOrPostCallback d, object state) => _ui.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => _ui.Run(() => d(state));

            public override void OperationStarted() => Interlocked.Increment(ref _ui._asyncOps);

            public override void OperationCompleted() => Interlocked.Decrement(ref _ui._asyncOps);

            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>Counts HttpClient requests in flight (the network the OS sees), through .NET's diagnostic events.</summary>
        sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            static int s_started;
            public static int InFlight;
            public static long LastEnd;

            public static void Start()
            {
                if (Interlocked.Exchange(ref s_started, 1) == 0)
                    DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
            }

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this, name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.Request")
                    Interlocked.Increment(ref InFlight);
                else if (e.Key == "System.Net.Http.Response")
                {
                    LastEnd = Now;
                    Interlocked.Decrement(ref InFlight);
                }
            }

            public void OnCompleted() { }

            public void OnError(Exception error) { }
        }
    }
}
