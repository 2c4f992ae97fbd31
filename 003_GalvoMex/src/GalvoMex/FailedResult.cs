/*
 * Represents a failed outcome with an error message and, when built from an exception, that
 * exception; it reports failed and not not-connected.
 */
using System;

namespace GalvoMex
{
	public class FailedResult : Result
	{
		public FailedResult(Exception exception) : this(exception.Message) { Exception = exception; }
		readonly string _error = string.Empty;
		public FailedResult(string error) { _error = error; }

		public override bool IsOk { get { return false; } }
		public override bool IsFailed { get { return true; } }
		public override bool NotConnected { get { return false; } }
		public override string Error { get { return _error; } }

		public Exception Exception { get; private set; }
		public bool HasException { get { return Exception != null; } }

		public override string ToString() { return "FAILED"; }

		public override bool Equals(object obj) { return Equals(obj as FailedResult); }

		public bool Equals(FailedResult other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			// Only the status flags and the error text are compared, so failures with the same
			// message but different exceptions are equal.
			return Equals(other.IsFailed, IsFailed) && Equals(other.NotConnected, NotConnected) && Equals(other.Error, Error);
		}
		/// <summary>
		/// A constant hash stays consistent with Equals, which ignores the exception.
		/// </summary>
		public override int GetHashCode() { return 0; }
	}
}
