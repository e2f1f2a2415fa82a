using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Communication
{
	/// <summary>
	/// Reuses byte arrays of the same length, so that streams which receive many buffers do not
	/// allocate a new array for each. When disabled, <see cref="Next"/> always allocates.
	/// </summary>
	public static class ByteArrayPool
	{
		private const int MaxPerLength = 16;
		private static readonly Dictionary<int, Stack<byte[]>> _pool = new Dictionary<int, Stack<byte[]>>();

		static ByteArrayPool()
		{
			IsEnabled = true;
		}

		public static bool IsEnabled { get; set; }

		/// <summary>
		/// Returns an array of the given length, reused when one was released.
		/// </summary>
		public static byte[] Next(int length)
		{
			if (IsEnabled)
			{
				lock (_pool)
				{
					Stack<byte[]> stack;
					if (_pool.TryGetValue(length, out stack) && stack.Count > 0)
						return stack.Pop();
				}
			}
			return new byte[length];
		}

		/// <summary>
		/// Hands an array back for reuse; the caller must not use it afterwards.
		/// </summary>
		public static void Release(byte[] array)
		{
			if (!IsEnabled || array == null)
				return;
			lock (_pool)
			{
				Stack<byte[]> stack;
				if (!_pool.TryGetValue(array.Length, out stack))
					_pool[array.Length] = stack = new Stack<byte[]>();
				if (stack.Count < MaxPerLength && !stack.Contains(array))
					stack.Push(array);
			}
		}
	}
}
