using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Halfling.Performance {
    /// <summary>
    /// Thread queue for async task processing. Ideal for background threads and tasks. Pass in an action with the signature of:
    /// <code>
    /// void ExampleTask( ThreadedTaskQueue taskQueue ) {
    ///     //taskQueue is this task queue for possilby more work to do.
    /// }
    /// </code>
    /// Use the Post functions to pass in new task delegates. Pass in actions/funcs as lambdas or method references.
    /// </summary>
    public partial class ThreadedTaskQueue : IDisposable {
        public int ThreadCount {
            get => _threads.Length;
        }

        public int WaitingTasks {
            get => _queue.Count;
        }

        /// <summary>
        /// Returns true if this task queue is aborting. If you have a long running task, periodically call this property.
        ///	If it is true, cancel and return as quick as possible.
        /// </summary>
        public bool IsAborting {
            get => _disposed;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Halfling.Performance.ThreadedTaskQueue"/> class.
        /// </summary>
        /// <param name="threads">Threads.</param>
        public ThreadedTaskQueue( int threads, ThreadPriority priority = ThreadPriority.Normal ) {
            _queue = new ConcurrentQueue<(Delegate, ITaskCompletionSource)>();
            _semaphore = new Semaphore( 0, int.MaxValue );

            if( threads <= 0 )
                throw new ArgumentOutOfRangeException( nameof( threads ) );

            _threads = new Thread[ threads ];

            //Create threads
            for( int i = 0; i < threads; ++i ) {
                Thread thread = new Thread( WorkerThread );
                thread.IsBackground = true;
                thread.Priority = priority;
                thread.Start();
                _threads[ i ] = thread;
            }
        }

        void IDisposable.Dispose() {
            Dispose( false, true );
        }

        /// <summary>
        /// Disposes all of the resources. Can abort immediately or wait for all tasks to process.
        /// Note that after dispose is called this will no longer accept new post calls. Also note
        /// that if a task is still being processed, the task may return normally (if IsAborting is true),
        /// or may simply use this task queue for no other purpose. In the latter case, a lack of a wait call will cause
        /// a TaskCanceledException to be raised for the returned Task, while immediate will cause a ThreadAbortException.
        /// </summary>
        /// <param name="immediate">If set to <c>true</c>, will stop any current tasks by setting IsAborting to true.</param>
        /// <param name="wait">If set to <c>true</c>, will wait for all current tasks to complete.</param>
        public void Dispose( bool immediate, bool wait ) {
            _disposed = true;

            //Flush queue, set tasks immediately to cancel.
            while( _queue.TryDequeue( out var waiting ) ) {
                waiting.Item2?.SetCanceled();
            }

            //Immediately abort any threads if specified.
            if( immediate ) {
                for( int i = 0; i < _threads.Length; ++i ) {
                    _threads[i].Abort();
                }
            }

            //Add a semaphore post for any threads waiting in await mode, one per thread. Each thread
            //will look at the aborting condition and abort.
            for( int i = 0; i < _threads.Length; ++i ) {
                _semaphore.Release();
            }

            for( int i = 0; i < _threads.Length; ++i ) {
                if( wait ) {
                    _threads[ i ].Join();
                }
                _threads[ i ] = null;
            }

            _semaphore.Dispose();
            _semaphore = null;

            //Note that we left the all tasks on the queue flushed and canceled.
        }

        /// <summary>
        /// Runs the specified task. If there are any available threads, the task will run immediately on an open thread.
        /// Otherwise, the task will be posted to any available thread later on and processed then.
        /// Note that the task may return a value normally and that value will be assigned to the task if successful.
        /// For tasks that should simply run, use Post( action ) instead, which will be nearly free since it won't
        /// use a TaskCompletionSource.
        /// </summary>
        /// <param name="action">Action.</param>
        public Task<T> Run<T>( Func<ThreadedTaskQueue, T> action ) {
            if( action == null )
                throw new ArgumentNullException( nameof( action ) );
            if( _disposed )
                throw new ObjectDisposedException( nameof( ThreadedTaskQueue ) );

            var tcs = new TaskCompletionSource<T>();

            _queue.Enqueue( (action, new TaskCompletionSourceWrapper<T>( tcs )) );
            _semaphore.Release();

            return tcs.Task;
        }

        public Task Run( Action<ThreadedTaskQueue> action ) {
            if( action == null )
                throw new ArgumentNullException( nameof( action ) );
            if( _disposed )
                throw new ObjectDisposedException( nameof( ThreadedTaskQueue ) );

            var tcs = new TaskCompletionSource<object>();

            _queue.Enqueue( (action, new TaskCompletionSourceWrapper<object>( tcs )) );
            _semaphore.Release();

            return tcs.Task;
        }

        /// <summary>
        /// Posts a new task whose return value will be ignored. Use this to minimize overhead for tasks that won't return
        /// a value.
        /// </summary>
        /// <param name="action">Action.</param>
        public void Post( Action<ThreadedTaskQueue> action ) {
            if( action == null )
                throw new ArgumentNullException( nameof( action ) );
            if( _disposed )
                throw new ObjectDisposedException( nameof( ThreadedTaskQueue ) );

            _queue.Enqueue( (action, null) );
            _semaphore.Release();
        }

        private void WorkerThread() {
            while( !IsAborting ) {
                _semaphore.WaitOne();

                //If aborting, break out.
                if( IsAborting )
                    return;

                //Now we try dequeuing and processing. If we have some kind of error and can't dequeue, something is very wrong.
                if( !_queue.TryDequeue( out var task ) )
                    throw new Exception( "Internal error: Worker thread resumed but did not dequeue a task." );

                try {
                
                    //Process the task now.
                    var result = task.Item1.DynamicInvoke( this );

                    //Immediately cancel, don't set result, in case we are trying to abort.
                    //Another thing to note is that Task returns by DynamicInvoke will need to be awaited
                    //since we are only grabbing the Task object and not the actual return value still.
                    if( IsAborting )
                        task.Item2?.SetCanceled();
                    else
                        task.Item2?.SetResult( result );
                }
                catch( TargetInvocationException e ) when( e.InnerException is TaskCanceledException ) {
                    //The task itself was canceled; report it as a cancel.
                    task.Item2?.SetCanceled();
                }
                catch( TargetInvocationException e ) when( e.InnerException != null ) {
                    //Task faulted; pass on the original exception.
                    task.Item2?.SetException( e.InnerException );
                }
                catch( TaskCanceledException ) {
                    //Do nothing, since someone could await us. But we don't need to respect a cancel.
                    task.Item2?.SetCanceled();
                }
                catch( ThreadAbortException ) {
                    //Our task got aborted urgently, so it still counts as cancel. This shouldn't be rethrown,
                    //and we shouldn't do anything else with this thread.
                    task.Item2?.SetCanceled();
                }
                catch( Exception e ) {
                    //Task faulted.
                    task.Item2?.SetException( e );
                }
            }
        }

        private partial class TaskCompletionSourceWrapper<T> :ITaskCompletionSource {
            public TaskCompletionSourceWrapper( TaskCompletionSource<T> tcs ) {
                _tcs = tcs;
            }

            public void SetResult( object result ) {
                _tcs.SetResult( (T)result );
            }

            public void SetCanceled() {
                _tcs.SetCanceled();
            }

            public void SetException( Exception e ) {
                _tcs.SetException( e );
            }
        }
    }
}
