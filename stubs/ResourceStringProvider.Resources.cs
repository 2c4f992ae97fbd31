// Stand-in for the GalvoMex library's resource table (Resources.GetString(Resources.ID.x)), which is not part of this
// repository. Per the project rules no text is written in its place: each id gives the placeholder "s" + its name.
namespace GalvoMex
{
    internal static class Resources
    {
        internal enum ID
        {
            Rules_Evaluator_Not_Evaluated
        }

        public static string GetString(ID id)
        {
            return "s" + id;
        }
    }
}
