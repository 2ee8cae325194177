// Stands in for Android's main looper: one UI thread whose queue posts and awaits go to, counting async void operations.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.StandIn
{
    public sealed class UiContext : SynchronizationContext, IDisposable
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread thread;
        private int pending;
        private int operations;

        public UiContext()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "ui" };
            thread.Start();
        }

        /// <summary>Raised (on the UI thread) with what a posted callback threw.</summary>
        public event Action<Exception> Crashed;

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>Nothing queued or running, and no async void operation outstanding.</summary>
        public bool IsIdle => Volatile.Read(ref pending) == 0 && Volatile.Read(ref operations) == 0;

        public bool IsQueueEmpty => Volatile.Read(ref pending) == 0;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref pending);
            try
            {
                queue.Add((d, state));
            }
            catch (InvalidOperationException)
            {
                Interlocked.Decrement(ref pending); // closed: a dead phone's late timers and continuations are dropped
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            Invoke(() =>
            {
                d(state);
                return 0;
            });
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref operations);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public void Post(Action action)
        {
            Post(_ => action(), null);
        }

        /// <summary>Runs a function on the UI thread and returns its result (exceptions come back to the caller).</summary>
        public T Invoke<T>(Func<T> function)
        {
            if (IsCurrent)
            {
                return function();
            }
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                }, null);
                if (!done.Wait(TimeSpan.FromMinutes(2)))
                {
                    throw new TimeoutException("The UI thread did not answer.");
                }
            }
            if (error != null)
            {
                throw new InvalidOperationException(error.Message, error);
            }
            return result;
        }

        /// <summary>Waits until the UI is idle (or only its queue is empty), seen twice in a row; false on timeout.</summary>
        public bool WaitIdle(TimeSpan timeout, bool countOperations = true)
        {
            var end = DateTime.UtcNow + timeout;
            int quiet = 0;
            while (DateTime.UtcNow < end)
            {
                bool idle = countOperations ? IsIdle : IsQueueEmpty;
                quiet = idle ? quiet + 1 : 0;
                if (quiet >= 3)
                {
                    return true;
                }
                Thread.Sleep(idle ? 5 : 2);
            }
            return false;
        }

        public void Dispose()
        {
            queue.CompleteAdding();
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var item in queue.GetConsumingEnumerable())
            {
                try
                {
                    // A callback that throws is only reported through Crashed, and the loop goes
                    // on. On Android an uncaught exception on the main thread ends the process.
                    item.Callback(item.State);
                }
                catch (Exception e)
                {
                    Crashed?.Invoke(e);
                }
                finally
                {
                    Interlocked.Decrement(ref pending);
                }
            }
        }
    }
}
