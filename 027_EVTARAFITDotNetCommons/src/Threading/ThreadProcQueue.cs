using System;
using System.Collections.Generic;
using System.Threading;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// State of a worker thread that can be paused.
    /// </summary>
    public enum PauseableThreadState
    {
        NotRunning,
        Running,
        Paused,
    }

    /// <summary>
    /// A queue whose items are handed, in order, to a procedure on one worker thread.
    /// When the procedure returns false the item stays at the head of the queue and is handed again
    /// (after a Resume if the procedure paused the queue).
    /// </summary>
    public class ThreadProcQueue<T>
    {
        private readonly Func<T, bool> _proc;
        private readonly LinkedList<T> _queue = new LinkedList<T>();
        private readonly object _lock = new object();
        private Thread _thread;
        private PauseableThreadState _state = PauseableThreadState.NotRunning;
        private bool _busy;
        private int _lengthLimit = int.MaxValue;

        public ThreadProcQueue(Func<T, bool> proc)
        {
            if (proc == null) throw new ArgumentNullException("proc");
            _proc = proc;
        }

        public ThreadProcQueue(Action<T> proc)
        {
            if (proc == null) throw new ArgumentNullException("proc");
            _proc = item => { proc(item); return true; };
        }

        /// <summary>Raised on the worker thread when the procedure throws; the item is dropped.</summary>
        public event EventHandler<ExceptionEventArgs> ExceptionThrown;

        public PauseableThreadState State
        {
            get { lock (_lock) return _state; }
        }

        public int Count
        {
            get { lock (_lock) return _queue.Count; }
        }

        /// <summary>Most items held; Enqueue drops new items while the queue is full.</summary>
        public int LengthLimit
        {
            get { return _lengthLimit; }
            set { _lengthLimit = value; }
        }

        public void Enqueue(T item)
        {
            lock (_lock)
            {
                if (_queue.Count >= _lengthLimit) return;
                _queue.AddLast(item);
                Monitor.PulseAll(_lock);
            }
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_state != PauseableThreadState.NotRunning) return;
                _state = PauseableThreadState.Running;
                _thread = new Thread(ThreadProc) { IsBackground = true, Name = "ThreadProcQueue<" + typeof(T).Name + ">" };
                _thread.Start();
            }
        }

        public void Pause()
        {
            lock (_lock)
            {
                if (_state == PauseableThreadState.Running) _state = PauseableThreadState.Paused;
                Monitor.PulseAll(_lock);
            }
        }

        public void Resume()
        {
            lock (_lock)
            {
                if (_state == PauseableThreadState.Paused) _state = PauseableThreadState.Running;
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Stops the worker after the item in progress; unprocessed items stay in the queue.
        /// </summary>
        public void Terminate()
        {
            Thread thread;
            lock (_lock)
            {
                if (_state == PauseableThreadState.NotRunning) return;
                _state = PauseableThreadState.NotRunning;
                thread = _thread;
                _thread = null;
                Monitor.PulseAll(_lock);
            }
            if (thread != null && thread != Thread.CurrentThread) thread.Join();
        }

        /// <summary>
        /// Waits until every queued item has been processed. Returns false on timeout.
        /// </summary>
        public bool WaitForQueueEmpty(int timeout)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeout < 0 ? int.MaxValue : timeout);
            lock (_lock)
            {
                while (_queue.Count > 0 || _busy)
                {
                    int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (timeout >= 0 && left <= 0) return false;
                    Monitor.Wait(_lock, timeout < 0 ? 1000 : left);
                }
                return true;
            }
        }

        public T[] GetUnprocessedItems()
        {
            lock (_lock)
            {
                var items = new T[_queue.Count];
                _queue.CopyTo(items, 0);
                return items;
            }
        }

        private void ThreadProc()
        {
            Thread me = Thread.CurrentThread;
            while (true)
            {
                T item;
                lock (_lock)
                {
                    while (_thread == me && (_state == PauseableThreadState.Paused || _queue.Count == 0))
                        Monitor.Wait(_lock);
                    if (_thread != me) return;
                    item = _queue.First.Value;
                    _busy = true;
                }

                bool done = true;
                try
                {
                    done = _proc(item);
                }
                catch (Exception e)
                {
                    var handler = ExceptionThrown;
                    if (handler != null) handler(this, new ExceptionEventArgs(e));
                }

                lock (_lock)
                {
                    if (done) RemoveHead(item);
                    _busy = false;
                    Monitor.PulseAll(_lock);
                }
            }
        }

        private void RemoveHead(T item)
        {
            if (_queue.Count > 0 && EqualityComparer<T>.Default.Equals(_queue.First.Value, item)) _queue.RemoveFirst();
        }
    }
}
