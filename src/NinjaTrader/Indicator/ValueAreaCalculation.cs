/*
 * Three value-area methods: TPO 0, Volume 1, VWAP 2.
 */
namespace NinjaTrader.Indicator
{
	public enum ValueAreaCalculation
	{
        TPO,
        Volume,
        VWAP
    }
}
