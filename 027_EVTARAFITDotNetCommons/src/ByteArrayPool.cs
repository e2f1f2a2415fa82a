using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Reuses large byte arrays (image frames, stream buffers): Next hands out a released array of the same length,
    /// else a new one. While disabled, Next always allocates and Release drops the array.
    /// </summary>
    public static class ByteArrayPool
    {
        private const int MaxPerLength = 8;
        private static readonly Dictionary<int, Stack<byte[]>> _pool = new Dictionary<int, Stack<byte[]>>();
        private static bool _isEnabled = true;

        public static bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                if (!value) lock (_pool) _pool.Clear();
            }
        }

        public static byte[] Next(int length)
        {
            if (_isEnabled)
            {
                lock (_pool)
                {
                    Stack<byte[]> stack;
                    if (_pool.TryGetValue(length, out stack) && stack.Count > 0) return stack.Pop();
                }
            }
            return new byte[length];
        }

        public static void Release(byte[] array)
        {
            if (array == null || !_isEnabled) return;
            lock (_pool)
            {
                Stack<byte[]> stack;
                if (!_pool.TryGetValue(array.Length, out stack)) _pool[array.Length] = stack = new Stack<byte[]>();
                if (stack.Count < MaxPerLength && !stack.Contains(array)) stack.Push(array);
            }
        }
    }
}
