/*
 * Counter that changes by one or by a given amount, and each call returns a long.
 */
namespace GalvoMex.Diagnostics.Performance
{
	public interface IRESPerformanceCounter
	{
		long Increment();
		long IncrementBy(long value);
		long Decrement();
	}
}
