// Stand-in for the product's hidden-string accessor ResourceStringProvider.awo(id), whose table is not part of
// this repository. Per the project rules no string is decoded: each id gives the placeholder "s" + id (e.g. s1413).
internal static class ResourceStringProvider
{
    public static string awo(int id)
    {
        return "s" + id;
    }
}
