/*
 * Gives fixed numeric codes, starting at 1, to array, class and typed value kinds.
 */
namespace ZALRAZO.Utils
{
	public enum JSONBinaryTag
	{
		Array			= 1,
		Class			= 2,
		Value			= 3,
		IntValue		= 4,
		DoubleValue		= 5,
		BoolValue		= 6,
		FloatValue		= 7,
		UIntValue		= 8,
		LongValue		= 9,
		ShortValue		= 10,
	}
}
