/*
 * Represents a successful Result: it reports OK, never failed or disconnected, with empty error
 * text, and two instances count as equal when their IsOk and RecordsAffected match.
 */
namespace GalvoMex
{
    public class OKResult: Result
    {
        public OKResult()
        {
        }
        /// <summary>
        /// Only derived types can set a RecordsAffected count.
        /// </summary>
        protected OKResult(int recordsAffected) : base(recordsAffected)
        {
        }
        public override bool IsOk => true;
        public override bool IsFailed => false;
        public override bool NotConnected => false;

        public override string Error => string.Empty;

        public override string ToString()
        {
            return $"OK [{RecordsAffected}, {ErrorStatus}";
        }
        public override bool Equals(object obj)
        {
            // Any other type becomes null here, so the comparison returns false.
            return Equals(obj as OKResult);
        }
        public bool Equals(OKResult other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.IsOk, IsOk) && Equals(other.RecordsAffected, RecordsAffected);
        }
        public override int GetHashCode()
        {
            // Every instance shares one hash code, which keeps equal instances consistent with
            // Equals.
            return 0;
        }
    }
}
