/*
 * Tests a worker queue and the thread marshaller service. ThreadProcQueue calls a procedure on its
 * own thread for each queued item in order, reports exceptions through an event, and keeps an item
 * when the procedure returns false. The marshaller test uses SingleThreadContext, a thread that
 * installs itself as the SynchronizationContext and runs posted work in order, in the way a UI
 * thread does.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using Xunit;

namespace EVTARA.FIT.DotNetCommons.Tests
{
    public class ThreadingTests
    {
        [Fact]
        public void ThreadProcQueue_ProcessesInOrderAndReportsExceptions()
        {
            var seen = new List<int>();
            var errors = new List<Exception>();
            var queue = new ThreadProcQueue<int>(i =>
            {
                if (i == 2) throw new InvalidOperationException("two");
                lock (seen) seen.Add(i);
            });
            // Setting Handled lets the queue go on with 3 and 4 after item 2 throws.
            queue.ExceptionThrown += (o, e) => { errors.Add(e.Exception); e.Handled = true; };
            // Items are queued before Start, so the run sees all five in order from 0.
            for (int i = 0; i < 5; i++) queue.Enqueue(i);
            queue.Start();
            Assert.True(queue.WaitForQueueEmpty(5000));
            queue.Terminate();
            // Item 2 is missing because it threw before being added.
            Assert.Equal(new[] { 0, 1, 3, 4 }, seen);
            Assert.Equal("two", Assert.Single(errors).Message);
            Assert.Equal(PauseableThreadState.NotRunning, queue.State);
        }

        [Fact]
        public void ThreadProcQueue_KeepsItemWhenProcReturnsFalse()
        {
            ThreadProcQueue<string> queue = null;
            int calls = 0;
            // This procedure returns bool, and false keeps the item. Pausing inside the call stops
            // the queue from retrying it at once.
            queue = new ThreadProcQueue<string>(s =>
            {
                calls++;
                queue.Pause();
                return false;
            });
            queue.Enqueue("hit");
            queue.Start();
            // Polls for at most 100 × 20 ms = 2 s until the queue reports Paused.
            for (int i = 0; i < 100 && queue.State != PauseableThreadState.Paused; i++) Thread.Sleep(20);
            Thread.Sleep(50);
            queue.Terminate();
            Assert.Equal(1, calls);
            // "hit" is still queued because the procedure returned false.
            Assert.Equal(new[] { "hit" }, queue.GetUnprocessedItems());
        }

        [Fact]
        public void ThreadMarshaller_RunsOnContextThreadAndRethrows()
        {
            using (var ui = new SingleThreadContext())
            {
                // The marshaller is fetched on the context thread, so it targets that thread, and
                // the test thread then needs an invoke.
                IThreadMarshaller marshaller = ui.Run(() => ThreadMarshallerService.GetThreadMarshaller());
                Assert.True(marshaller.IsInvokeRequired());
                Assert.Equal(ui.ThreadId, (int)marshaller.Invoke(new Func<int>(() => Thread.CurrentThread.ManagedThreadId)));
                // An exception thrown inside the invoked delegate reaches the caller.
                Assert.Throws<InvalidOperationException>(() => marshaller.Invoke(new Action(() => { throw new InvalidOperationException(); })));

                var order = new List<int>();
                var done = new ManualResetEvent(false);
                for (int i = 0; i < 3; i++)
                {
                    // Copies the loop variable so each closure adds its own value.
                    int n = i;
                    marshaller.InvokeAsync(new Action(() => order.Add(n)));
                }
                // The check relies on the context running posted work in order, so once done is
                // set, the three earlier actions have already run.
                marshaller.DispatcherBeginInvoke(new Action(() => done.Set()));
                Assert.True(done.WaitOne(5000));
                Assert.Equal(new[] { 0, 1, 2 }, order);
            }
            // Back on the test thread after disposal, the marshaller obtained here reports that no
            // invoke is needed.
            Assert.False(ThreadMarshallerService.GetThreadMarshaller().IsInvokeRequired());
        }

        /// <summary>A thread with a SynchronizationContext that runs posted work in order, as a UI thread does.</summary>
        sealed class SingleThreadContext : SynchronizationContext, IDisposable
        {
            /// <summary>
            /// Work queue consumed by the thread; CompleteAdding in Dispose ends its loop.
            /// </summary>
            readonly System.Collections.Concurrent.BlockingCollection<Action> _work = new System.Collections.Concurrent.BlockingCollection<Action>();
            readonly Thread _thread;

            public SingleThreadContext()
            {
                _thread = new Thread(() =>
                {
                    SetSynchronizationContext(this);
                    // Blocks until work arrives, and stops once adding is complete and the queue
                    // is empty.
                    foreach (Action a in _work.GetConsumingEnumerable()) a();
                }) { IsBackground = true };
                _thread.Start();
            }

            public int ThreadId { get { return _thread.ManagedThreadId; } }

            public override void Post(SendOrPostCallback d, object state) { _work.Add(() => d(state)); }

            public override void Send(SendOrPostCallback d, object state)
            {
                Exception error = null;
                var done = new ManualResetEvent(false);
                // The exception is caught on the context thread and done is set in every case, so
                // Send never hangs. The error is rethrown on the caller's thread.
                _work.Add(() => { try { d(state); } catch (Exception e) { error = e; } done.Set(); });
                done.WaitOne();
                if (error != null) throw error;
            }

            public T Run<T>(Func<T> f)
            {
                T result = default(T);
                // Send blocks until f has run, so result is assigned before it is returned.
                Send(o => result = f(), null);
                return result;
            }

            /// <summary>
            /// Join waits at most 5 s for the thread to drain its queue.
            /// </summary>
            public void Dispose() { _work.CompleteAdding(); _thread.Join(5000); }
        }
    }
}
