// Stand-in for the hidden-string accessor of TelneZo (part 001): the real one decodes the program's
// hidden strings, which stay hidden. It returns a placeholder that names the id, e.g. "s1413".
static class ResourceStrings
{
    public static string GetString(int id)
    {
        return "s" + id;
    }
}
