using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Halfling.Performance
{
    /// <summary>
    /// Represents a thread pool that can execute tasks in a sequential order.
    /// </summary>
    public partial class ThreadedTaskQueue : IDisposable
    {
        /// <summary>
        /// Gets the amount of threads installed in this thread pool.
        /// </summary>
        public int ThreadCount
        {
            get { return _threads.Length; }
        }

        /// <summary>
        /// Gets the amount of tasks waiting to be dispatched to a thread.
        /// </summary>
        public int WaitingTasks
        {
            get { return _queue.Count; }
        }

        /// <summary>
        /// Gets true if the dispose method has been called and the threads should be shutting down.
        /// </summary>
        public bool IsAborting
        {
            get { return _disposed; }
        }

        /// <summary>
        /// Creates a new thread pool with the specified amount of threads.
        /// </summary>
        /// <param name="threads">The amount of threads installed in this thread pool.</param>
        /// <param name="priority">The priority all threads run at.</param>
        public ThreadedTaskQueue(int threads, ThreadPriority priority = ThreadPriority.Normal)
        {
            if (threads <= 0) throw new ArgumentOutOfRangeException("threads");

            _threads = new Thread[threads];
            for(int i = 0; i < threads; i++)
            {
                Thread thr = new Thread(WorkerThread);
                thr.IsBackground = true;
                thr.Priority = priority;
                thr.Start();
                _threads[i] = thr;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose(false, true);
        }

        /// <summary>
        /// Disposes all threads in this pool, optionally aborting them immediately
        /// and waiting for them to finish.
        /// </summary>
        public void Dispose(bool immediate, bool wait)
        {
            if (_disposed) return;
            _disposed = true;

            //Cancel all tasks
            while (_queue.TryDequeue(out var item))
            {
                item.Item2?.SetCanceled();
            }

            if (immediate)
            {
                for (int i = 0; i < _threads.Length; i++)
                    _threads[i].Abort(); //Yes, abort really *is* safe here.
            }

            //Release all remaining signals to whatever blocking threads are remaining
            for (int i = 0; i < _threads.Length; i++) _semaphore.Release();

            //Make sure all threads are finished
            for (int i = 0; i < _threads.Length; i++)
            {
                if (wait) _threads[i].Join();
                _threads[i] = null;
            }

            _semaphore.Dispose();
            _semaphore = null;
        }

        /// <summary>
        /// Queues the specified task to be executed and returns a Task object that represents the
        /// execution status of this task.
        /// </summary>
        /// <param name="action">The task.</param>
        public Task<T> Run<T>(Func<ThreadedTaskQueue, T> action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            if (_disposed)
                throw new ObjectDisposedException("ThreadedTaskQueue");

            TaskCompletionSource<T> task = new TaskCompletionSource<T>();
            _queue.Enqueue((action, new TaskCompletionSourceWrapper<T>(task)));
            _semaphore.Release();
            return task.Task;
        }

        /// <summary>
        /// Queues the specified task to be executed and returns a Task object that represents the
        /// execution status of this task.
        /// </summary>
        /// <param name="action">The task.</param>
        public Task Run(Action<ThreadedTaskQueue> action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            if (_disposed)
                throw new ObjectDisposedException("ThreadedTaskQueue");

            TaskCompletionSource<object> task = new TaskCompletionSource<object>();
            _queue.Enqueue((action, new TaskCompletionSourceWrapper<object>(task)));
            _semaphore.Release();
            return task.Task;
        }

        /// <summary>
        /// Queues the specified task to be executed in the background.
        /// </summary>
        /// <param name="action">The task.</param>
        public void Post(Action<ThreadedTaskQueue> action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            if (_disposed)
                throw new ObjectDisposedException("ThreadedTaskQueue");

            _queue.Enqueue((action, (ITaskCompletionSource)null));
            _semaphore.Release();
        }

        #region Fields

        private Thread[] _threads;
        private ConcurrentQueue<(Delegate, ITaskCompletionSource)> _queue = new ConcurrentQueue<(Delegate, ITaskCompletionSource)>();
        private Semaphore _semaphore = new Semaphore(0, int.MaxValue);
        private bool _disposed = false;

        #endregion

        #region Implementation

        private void WorkerThread()
        {
            while (!IsAborting)
            {
                _semaphore.WaitOne();
                if (IsAborting) return; //Task was canceled

                if (!_queue.TryDequeue(out var next))
                {
                    if (IsAborting) return; //Task was canceled
                    throw new Exception("Internal error: Worker thread resumed but did not dequeue a task.");
                }

                try
                {
                    object result = next.Item1.DynamicInvoke(this);

                    if (IsAborting)
                    {
                        next.Item2?.SetCanceled();
                    }
                    else next.Item2?.SetResult(result);
                }
                catch(TaskCanceledException)
                {
                    next.Item2?.SetCanceled(); //The task was canceled, this is OK.
                }
                catch (ThreadAbortException)
                {
                    next.Item2?.SetCanceled(); //The task was canceled, this is OK.
                }
                catch (TargetInvocationException e) when (e.InnerException is TaskCanceledException)
                {
                    next.Item2?.SetCanceled(); //The task was canceled, this is OK.
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    next.Item2?.SetException(e.InnerException); //The task failed, send the exception back.
                }
                catch(Exception e)
                {
                    next.Item2?.SetException(e); //The task failed, send the exception back.
                }
            }
        }

        #endregion
        #region Unmanaged Task Result

        private class TaskCompletionSourceWrapper<T> : ITaskCompletionSource
        {
            private TaskCompletionSource<T> _tcs;

            public TaskCompletionSourceWrapper(TaskCompletionSource<T> tcs)
            {
                _tcs = tcs;
            }

            public void SetResult(object result)
            {
                _tcs.SetResult((T)result);
            }

            public void SetCanceled()
            {
                _tcs.SetCanceled();
            }

            public void SetException(Exception e)
            {
                _tcs.SetException(e);
            }
        }

        #endregion
    }
}
