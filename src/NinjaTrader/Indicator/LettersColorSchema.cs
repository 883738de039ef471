/*
 * Chooses whether each letter gets its own color or all share one.
 */
namespace NinjaTrader.Indicator
{
	public enum LettersColorSchema
	{
		EachLetterDifferentColor,
		AllLettersSameColor
	}
}
