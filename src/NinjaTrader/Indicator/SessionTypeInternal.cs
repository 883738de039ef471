/*
 * Matches SessionType's numbers but lacks Date and adds Custom as 99.
 */
namespace NinjaTrader.Indicator
{
	public enum SessionTypeInternal
	{
        Minute,
		Day,
        DaysBack = 9,
		Week = 2,
		Month,
		Year=5,
        Custom=99
	}
}
