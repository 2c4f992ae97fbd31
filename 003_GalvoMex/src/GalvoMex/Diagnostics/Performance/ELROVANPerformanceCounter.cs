using System.Diagnostics;

namespace GalvoMex.Diagnostics.Performance
{
	/// <summary>
	/// The purpose of this class is to provide access to the performance counters for
	/// creating system performance metrics
	/// </summary>
	public class ELROVANPerformanceCounter : IRESPerformanceCounter
	{
		/// <summary>
		/// Wraps System.Diagnostics.PerformanceCounter; the instance is never disposed here.
		/// </summary>
		PerformanceCounter _pc;

		/// <summary>
		/// A constructor for the ELROVANPerformanceCounter using category and name keyed to the
		/// local machine and writable mode, this is deprecated...use the PerformanceCounterFactory to handle performance counters
		/// instead.
		/// </summary>
		public ELROVANPerformanceCounter(string category, string name)
		:
		  this(category, name, ".", false)
		{ }

		/// <summary>
		/// A constructor for the ELROVANPerformanceCounter using category and name keyed to a local
		/// or remote machine and readonly mode.
		/// </summary>
		/// <param name="category">The name of the performance counter category that is being accessed</param>
		/// <param name="name">The name of the performance counter</param>
		/// <param name="machinename">The name of the machine ('.' = localhost)</param>
		/// <param name="readOnly">Identifies if this performance counter should be read only or not
		/// (if not read only it can be incremented/decremented by calling the appropriate methods,
		/// otherwise it is for queries only)</param>
		internal string InstanceName
		{
			set { _pc.InstanceName = value; }
		}

		public ELROVANPerformanceCounter(string category, string name, string machinename, bool readOnly)
		{
			// The properties are set one by one; the counter is initialised lazily on first use,
			// so an invalid name or machine only fails when a method is called.
			_pc = new PerformanceCounter();
			_pc.CategoryName = category;
			_pc.CounterName = name;
			_pc.MachineName = machinename;
			// When true, Increment, IncrementBy and Decrement throw InvalidOperationException.
			_pc.ReadOnly = readOnly;
		}

		/// <summary>
		/// Increments the performance counter according to the encapsulated implementation
		/// for this interface.
		/// </summary>
		/// <returns>Returns the value of 1 + the current count</returns>
		public long Increment()
		{
			// Returns the counter's value after the increment.
			return _pc.Increment();
		}

		/// <summary>
		/// Increments the performance counter by a specified amount according to the encapsulated implementation
		/// for this interface.
		/// </summary>
		/// <returns>Returns the value of the amount + the current count</returns>
		public long IncrementBy(long value)
		{
			return _pc.IncrementBy(value);
		}

		/// <summary>
		/// Decrements the performance counter according to the encapsulated implementation for
		/// this interface.
		/// </summary>
		/// <returns>Returns the value of 1 - the current count</returns>
		public long Decrement()
		{
			// Returns the value after subtracting 1, i.e. the current count minus 1.
			return _pc.Decrement();
		}
	}
}
