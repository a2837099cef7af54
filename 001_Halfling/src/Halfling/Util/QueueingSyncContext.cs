/*
 * Queues callbacks posted to this synchronization context and runs them later, on whichever thread
 * calls HandleQueue. Post may be called from any thread because the queue is a ConcurrentQueue;
 * each PostInfo keeps either a SendOrPostCallback with its state or a bare Action.
 */
using Halfling.Async;
using Halfling.Timing;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Halfling.Application
{
    public partial class QueueingSyncContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state)
        {
            _queue.Enqueue(new PostInfo(d, state));
        }
        public void Post(Action action)
        {
            _queue.Enqueue(new PostInfo(action));
        }
        /// <summary>
        /// Drains until the queue is empty, so callbacks posted while draining also run in this
        /// call; an exception from one stops the loop and leaves the rest queued.
        /// </summary>
        public void HandleQueue()
        {
            while (_queue.TryDequeue(out var postInfo))
            {
                postInfo.Call();
            }
        }
        public QueueingSyncContext()
        {
            _queue = new ConcurrentQueue<PostInfo>();
        }

        private partial struct PostInfo
        {
            public PostInfo(SendOrPostCallback callback, object state)
            {
                _callback = callback;
                _state = state;
            }
            public PostInfo(Action callback)
            {
                _callback = callback;
                _state = null;
            }
            /// <summary>
            /// The runtime type of _callback picks the call form; an Action stored by the second
            /// constructor is run with no state.
            /// </summary>
            public void Call()
            {
                if (_callback is SendOrPostCallback sop)
                {
                    sop(_state);
                }
                else
                {
                    ((Action)_callback)();
                }
            }
        }
    }
}
