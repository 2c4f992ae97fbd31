namespace GalvoMex.DataAccess
{
    /// <summary>
    /// This OKResult subclass is used when there have been data related changes to the
    /// given record (like insert, update, delete)
    /// </summary>
    public class DataOKResult : OKResult
    {
        /// <summary>
        /// Constructor as normal for the number of records the operation impacted
        /// </summary>
        /// <param name="recordsAffected"></param>
        public DataOKResult(int recordsAffected) : base(recordsAffected) { }

        /// <summary>
        /// Equals override on the DataOKResult type as per MSDN coding guidlines
        /// http://msdn.microsoft.com/en-us/library/336aedhh.aspx
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Casting to DataOKResult makes any other type, including a plain OKResult, compare
            // unequal.
            return Equals(obj as DataOKResult);
        }

        /// <summary>
        /// Equals override - this varies from the OKResult counterpart because this one adds in the Equality of the 
        /// record count
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(DataOKResult other)
        {
            // If parameter is null, return false.
            if (ReferenceEquals(null, other)) return false;

            // Optimization for a common success case.
            if (ReferenceEquals(this, other)) return true;

            // Check properties that this class declares.
            if (!Equals(other.IsOk, IsOk)) return false;
            // Two results are equal only when both the ok flag and the affected-record count
            // match.
            if (!Equals(other.RecordsAffected, RecordsAffected)) return false;

            // If we got this far, the objects are equal.
            return true;
        }

        /// <summary>
        /// GetHashCode override that returns the same value for every instance
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // A constant hash keeps equal instances in the same bucket, but every instance then
            // collides in hash-based collections.
            return 0;
        }

    }
}
