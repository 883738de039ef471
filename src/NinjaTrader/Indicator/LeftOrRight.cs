/*
 * Four options, two sides plus PaintVolume and None, valued 0 to 3.
 */
namespace NinjaTrader.Indicator
{
	public enum LeftOrRight
	{
        Right,
        Left,
        PaintVolume,
		None
    }
}
