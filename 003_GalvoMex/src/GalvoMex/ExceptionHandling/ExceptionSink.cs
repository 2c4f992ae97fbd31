namespace GalvoMex.ExceptionHandling
{
	/// <summary>
	/// This is the interface class that accepts exceptions from an
	/// ExceptionHandler. Abstract class designed for extending without breaking
	/// all deriving classes.
	/// </summary>
	public abstract class ExceptionSink : System.IEquatable<ExceptionSink>
	{
		#region Public Methods

		/// <summary>
		/// Logs the exception to the sink.
		/// </summary>
		/// <param name="message">The exception message.</param>
		/// <param name="source">The exception source.</param>
		public abstract void LogException(string message, string source);
		#endregion

		#region IEquatable<ExceptionSink> Members

		/// <summary>
		/// Specifies that the type provides an equality check against another ErrorSink.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns></returns>
		public bool Equals(ExceptionSink other)
		{
			// Null never matches, so Contains never finds a null sink as a duplicate.
			if (other == null) return false;

			// Equality is by runtime type only: two instances of one sink class are equal, so the
			// handler keeps at most one sink of each type. GetHashCode is not overridden to match.
			return this.GetType() == other.GetType();
		}
		#endregion
	} //ExceptionSink
} //GalvoMex.ExceptionHandling
