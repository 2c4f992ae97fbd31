using System;

namespace GalvoMex
{
	/// <summary>
	/// Used to reflect the result of a data access operation
	/// Please use a IResult
	/// </summary>
	[Obsolete("Use IResult implementations instead")]
	public enum DataAccessResult
	{
		/// <summary>
		/// The result of data access operation failed
		/// </summary>
		Failed = 0,
		/// <summary>
		/// the result of data access operation was successful
		/// </summary>
		Ok = 1,
		/// <summary>
		/// The result of the data access call was successful but no records were effected
		/// This is different to failed because it implies no error occurred, but it also
		/// signifies that this result is not as expected
		/// </summary>
		OkNoRecords = 2
	}
}
