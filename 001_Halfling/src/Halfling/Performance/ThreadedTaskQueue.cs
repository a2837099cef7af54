using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace Halfling.Performance
{
    /// <summary>
    /// Implements a simple multithreaded task queue with a fixed amount of threads.
    /// Supports asynchronous execution.
    /// </summary>
    public partial class ThreadedTaskQueue : IDisposable
    {
        private partial struct QueuedTask
        {
            public QueuedTask(Delegate callback, ITaskCompletionSource completionSource)
            {
                Callback = callback;
                CompletionSource = completionSource;
            }
        }

        /// <summary>
        /// Gets the number of threads this ThreadedTaskQueue holds.
        /// </summary>
        public int ThreadCount
        {
            get
            {
                return _threads.Length;
            }
        }
         
        /// <summary>
        /// Gets the number of waiting tasks in this ThreadedTaskQueue.
        /// </summary>
        public int WaitingTasks
        {
            get
            {
                return _queue.Count;
            }
        }

        /// <summary>
        /// Initializes a new ThreadedTaskQueue that will contain the specified number of threads and be ready for tasks.
        /// </summary>
        /// <param name="threads">The number of threads to operate with.</param>
        public ThreadedTaskQueue(int threads)
        {
            _queue = new ConcurrentQueue<QueuedTask>();
            _semaphore = new Semaphore(0, int.MaxValue);

            if (threads <= 0)
            {
                throw new ArgumentOutOfRangeException("threads");
            }

            _threads = new Thread[threads];

            for (int i = 0; i < threads; i++)
            {
                Thread thread = new Thread(WorkerThread);
                thread.IsBackground = true;
                thread.Start();
                _threads[i] = thread;
            }
        }

        /// <summary>
        /// Performs the disposal of this class.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;

            for (int i = 0; i < _threads.Length; i++)
            {
                _threads[i].Abort();
            }

            for (int i = 0; i < _threads.Length; i++)
            {
                _threads[i].Join();
                _threads[i] = null;
            }

            _semaphore.Dispose();
            _semaphore = null;

            // Cancel all tasks that haven't yet been processed.
            QueuedTask queuedTask;
            while (_queue.TryDequeue(out queuedTask))
            {
                if (queuedTask.CompletionSource != null)
                {
                    queuedTask.CompletionSource.SetCanceled();
                }
            }
        }

        /// <summary>
        /// Queues the specified action, to be performed at the first opportunity, asynchronously.
        /// You can safely wait on the returned Task if necessary.
        /// </summary>
        /// <typeparam name="T">The type of value to return.</typeparam>
        /// <param name="action">The action to perform.</param>
        /// <returns>A Task that can be waited for and represents the invokation of the specified action.</returns>
        public Task<T> Run<T>(Func<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            if (_disposed)
            {
                throw new ObjectDisposedException("ThreadedTaskQueue");
            }

            TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();
            _queue.Enqueue(new QueuedTask(action, new TaskCompletionSourceWrapper<T>(tcs)));
            _semaphore.Release();
            return tcs.Task;
        }

        /// <summary>
        /// Queues the specified action, to be performed at the first opportunity, asynchronously.
        /// You can safely wait on the returned Task if necessary.
        /// </summary>
        /// <param name="action">The action to perform.</param>
        /// <returns>A Task that can be waited for and represents the invokation of the specified action.</returns>
        public Task Run(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            if (_disposed)
            {
                throw new ObjectDisposedException("ThreadedTaskQueue");
            }

            TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
            _queue.Enqueue(new QueuedTask(action, new TaskCompletionSourceWrapper<object>(tcs)));
            _semaphore.Release();
            return tcs.Task;
        }

        /// <summary>
        /// Posts (queues) the specified action, to be performed at the first opportunity, asynchronously,
        /// but does not return a Task that indicates when the action is complete.
        /// </summary>
        /// <param name="action">The action to perform.</param>
        public void Post(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            if (_disposed)
            {
                throw new ObjectDisposedException("ThreadedTaskQueue");
            }

            _queue.Enqueue(new QueuedTask(action, null));
            _semaphore.Release();
        }

        private void WorkerThread()
        {
            while (true)
            {
                _semaphore.WaitOne();
                QueuedTask queuedTask;
                if (!_queue.TryDequeue(out queuedTask))
                {
                    // Appears to have been interrupted for some other reason (our semaphore should prevent this).
                    // Abort the operation loudly to warn in a big way!
                    throw new Exception("Internal error: Worker thread resumed but did not dequeue a task.");
                }

                try
                {
                    object result = queuedTask.Callback.DynamicInvoke();
                    if (queuedTask.CompletionSource != null)
                    {
                        queuedTask.CompletionSource.SetResult(result);
                    }
                }
                catch (ThreadAbortException)
                {
                    if (queuedTask.CompletionSource != null)
                    {
                        queuedTask.CompletionSource.SetCanceled();
                    }
                }
                catch (Exception e)
                {
                    if (queuedTask.CompletionSource != null)
                    {
                        queuedTask.CompletionSource.SetException(e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                    }
                }

            }
        }

        private partial class TaskCompletionSourceWrapper<T> : ITaskCompletionSource
        {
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
    
    }
}
