namespace GalvoMex
{
	/// <summary>
	/// Outcome of an operation: OKResult, FailedResult or NotConnectedResult.
	/// </summary>
	public abstract class Result
	{
		protected Result() { }
		protected Result(int recordsAffected) { RecordsAffected = recordsAffected; }

		public abstract bool IsOk { get; }
		public abstract bool IsFailed { get; }
		public abstract bool NotConnected { get; }
		public abstract string Error { get; }

		public int RecordsAffected { get; private set; }
		public string ErrorStatus => Error;
	}
}
