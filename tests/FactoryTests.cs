using System;
using NinjaTrader.Indicator;
using Xunit;

public class FactoryTests
{
	[Fact]
	public void SameInputAndSettingsGiveTheCachedInstanceOtherSettingsANewRegisteredOne()
	{
		ADL adl = Charts.Run<ADL>(Charts.Days(new DateTime(2026, 12, 1), 2, TimeSpan.FromHours(9), 30, 100, 0.25));

		EMA first = adl.EMA(adl.Close, 10);
		Assert.Same(first, adl.EMA(adl.Close, 10));
		EMA other = adl.EMA(adl.Close, 20);
		Assert.NotSame(first, other);
		Assert.Equal(20, other.Period);
		Assert.Equal(new IndicatorBase[] { first, other }, adl.Indicators);
		// the new instance is set up and runs over the chart's bars
		Assert.InRange(first[0], 100.5, 102.5);
	}
}
