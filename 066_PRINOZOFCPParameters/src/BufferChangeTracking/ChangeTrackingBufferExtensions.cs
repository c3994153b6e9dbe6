/*
 * Invalidates a buffer's cached device values over the range that its GetFullRange reports.
 */
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Parameters.BufferChangeTracking
{
	public static class ChangeTrackingBufferExtensions
	{
		public static void InvalidateAllCachedMemory(this IChangeTrackingBuffer changeTrackingBuffer)
		{
			changeTrackingBuffer.InvalidateCachedMemory(changeTrackingBuffer.GetFullRange());
		}
	}
}
