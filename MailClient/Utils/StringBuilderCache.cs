using System;
using System.Text;

namespace MailClient.Utils
{
	/// <summary>
	/// One cached StringBuilder a thread, reused while it stays small.
	/// </summary>
	public static class StringBuilderCache
	{
		private const int MaxCapacity = 360;

		/// <summary>
		/// One field per thread, so no lock is needed.
		/// </summary>
		[ThreadStatic]
		private static StringBuilder cached;

		public static StringBuilder Acquire(int capacity)
		{
			StringBuilder sb = cached;
			if (sb != null && capacity <= sb.Capacity)
			{
				// The slot is emptied so two callers on one thread never get the same builder
				// before it is released.
				cached = null;
				return sb.Clear();
			}
			return new StringBuilder(capacity);
		}

		public static void Release(StringBuilder sb)
		{
			// Builders grown past 360 are dropped, so the cache never holds a large buffer.
			if (sb.Capacity <= MaxCapacity)
				cached = sb;
		}

		public static string GetStringAndRelease(StringBuilder sb)
		{
			string result = sb.ToString();
			Release(sb);
			return result;
		}
	}
}
