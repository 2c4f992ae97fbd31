/*
 * Ways to write a boolean as text; YesNo is 0, so an unset value reads as YesNo.
 */
namespace GalvoMex.ExtensionMethods
{
	public enum BooleanStringRepresentation
	{
		YesNo,
		// [1|0]
		OneZero,
		// [True|False]
		TrueFalse,
		// [Y|N]
		YN
	}
}
