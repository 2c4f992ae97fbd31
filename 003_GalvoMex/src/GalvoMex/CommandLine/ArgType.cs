/*
 * Two kinds of command-line argument: a bare key, or a key with a value.
 */
namespace GalvoMex.CommandLine
{
	public enum ArgType
	{
		Key,
		KeyValue
	}
}
