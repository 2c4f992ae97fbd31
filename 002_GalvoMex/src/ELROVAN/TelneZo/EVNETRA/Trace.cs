/*
 * Timestamps trace text for the console, forwards the plain text to the diagnostics class, and
 * buffers up to 20 timestamped lines. A call made while 20 lines are already buffered empties the
 * buffer and does not keep its own line.
 */
namespace ELROVAN.TelneZo.EVNETRA
{
public static class Trace
{
	static System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();

    public static void Add2(string text) { }

	public static void Add(string text)
	{
		string s = System.DateTime.Now.ToString("[yyyyMMdd HH:mm:ss.fff]") + " " + text;
		System.Console.WriteLine(s);
		GalvoMex.ELROVANDiagnostics.Trace(text);
		if (lines.Count < 20)
		{
			lines.Add(s);
			return;
		}
		string msg = "";
		foreach (string item in lines)
		{
			msg += item + "\r\n";
		}
		msg += s;
        lines.Clear();
	}

	public static void ShowAll()
	{
		string msg = "";
		foreach (string item in lines)
		{
			msg += item + "\r\n";
		}
	}
}
}
