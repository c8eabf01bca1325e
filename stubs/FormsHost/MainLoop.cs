// Part of the FormsHost stand-in for the Android device: the app's one UI thread, as Android's main
// looper. Work posted here, awaited continuations (its SynchronizationContext) and timer ticks run on it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace FormsHost
{
    public class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _objQueue = new BlockingCollection<Action>();
        private readonly Thread _objThread;
        private readonly ConcurrentDictionary<Timer, bool> _objTimers = new ConcurrentDictionary<Timer, bool>();

        public event Action<Exception> Crashed;

        public MainLoop()
        {
            _objThread = new Thread(Run) { IsBackground = true, Name = "main" };
            _objThread.Start();
        }

        public bool IsMainThread
        {
            get { return Thread.CurrentThread == _objThread; }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _objQueue.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => { d(state); return 0; });
        }

        public void Post(Action action)
        {
            _objQueue.Add(action);
        }

        /// <summary>
        /// Runs the function on the main thread and waits for its result.
        /// </summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
            {
                return func();
            }

            T result = default(T);
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                _objQueue.Add(() =>
                {
                    try { result = func(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }

            if (error != null)
            {
                throw new InvalidOperationException(error.Message, error);
            }

            return result;
        }

        /// <summary>
        /// Calls the callback after each interval on the main thread while it returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    _objTimers.TryRemove(timer, out bool _);
                    timer.Dispose();
                }
            }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            // Held here until it ends, so the runtime does not collect a running timer.
            _objTimers[timer] = true;
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (Action action in _objQueue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // An exception thrown on Android's UI thread ends the app; here it is reported.
                    Crashed?.Invoke(ex);
                }
            }
        }
    }
}
