/*
 * Values: Minute 0, Day 1, Week 2, Month 3, Year 5, Date 8, DaysBack 9.
 */
namespace NinjaTrader.Indicator
{
	public enum SessionType
	{
		Minute,
		Day,
		Date = 8,
		DaysBack,
		Week = 2,
		Month,
		Year = 5
	}
}
