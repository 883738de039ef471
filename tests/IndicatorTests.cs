/*
 * Tests the indicators by running each one over bars built with the Charts helpers, then reading
 * its plots or pixels of a rendered chart. Reflection finds every cached indicator factory on
 * Indicator. Each factory must return its cached instance for a repeated request and a new
 * registered one when a setting or the input changes. Pivots must compute levels from the prior
 * day, week or month, refuse unsuitable chart periods and paint its lines or an insufficient-data
 * message. ADL must accumulate and draw in its own panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NinjaTrader.Data;
using NinjaTrader.Indicator;
using Xunit;

public class IndicatorTests
{
	/// <summary>
	/// Returns a sample argument for a factory parameter. Passing other picks a second, different
	/// value, so a call that differs only in this parameter must not hit the cache. For bool the
	/// first value is true. Enums take their first or second declared value. Any other type throws
	/// with the type's name.
	/// </summary>
	static object Value(Type type, bool other)
	{
		if (type == typeof(int)) return other ? 6 : 5;
		if (type == typeof(long)) return other ? 4L : 3L;
		if (type == typeof(double)) return other ? 3.0 : 2.0;
		if (type == typeof(bool)) return !other;
		if (type == typeof(string)) return other ? "y" : "x";
		if (type.IsEnum) return Enum.GetValues(type).GetValue(other ? 1 : 0);
		throw new ArgumentException(type.Name);
	}

	[Fact]
	public void EveryCachedFactoryReturnsItsInstanceForTheSameRequestAndANewRegisteredOneOtherwise()
	{
		// The ADL run only supplies a host instance to call the factories on; its Close and High
		// series serve as their inputs.
		ADL host = Charts.Run<ADL>(Charts.Days(new DateTime(2026, 12, 1), 1, TimeSpan.FromHours(9), 20, 100, 0.25));
		// Keeps the public instance overloads that return an IndicatorBase type and take an input
		// series as their first parameter.
		var factories = typeof(Indicator).GetMethods(BindingFlags.Public | BindingFlags.Instance)
			.Where(m => typeof(IndicatorBase).IsAssignableFrom(m.ReturnType) && m.GetParameters().Length > 0 && m.GetParameters()[0].ParameterType == typeof(IDataSeries))
			.ToList();
		// Keeps the loop from passing vacuously if reflection finds no factories.
		Assert.True(factories.Count > 100);
		foreach (MethodInfo factory in factories)
		{
			ParameterInfo[] parameters = factory.GetParameters();
			// The first argument is always host.Close. With other set, only the parameter at index
			// 1 changes, so the two argument sets differ in exactly one setting.
			Func<bool, object[]> args = other => parameters.Select((p, i) => i == 0 ? (object)host.Close : Value(p.ParameterType, other && i == 1)).ToArray();
			var first = (IndicatorBase)factory.Invoke(host, args(false));
			Assert.Same(first, factory.Invoke(host, args(false)));
			Assert.Contains(first, host.Indicators);
			// A factory whose only parameter is the series has no setting to vary, so the second
			// request changes the input from Close to High instead.
			var other = parameters.Length > 1 ? (IndicatorBase)factory.Invoke(host, args(true)) : (IndicatorBase)factory.Invoke(host, new object[] { host.High });
			Assert.NotSame(first, other);
			Assert.Contains(other, host.Indicators);
		}
	}

	/// <summary>
	/// The 09:30 to 16:00 session shared by the pivot tests.
	/// </summary>
	static NinjaTrader.Hosting.ChartSettings Rth()
	{
		return new NinjaTrader.Hosting.ChartSettings { SessionBegin = new TimeSpan(9, 30, 0), SessionEnd = new TimeSpan(16, 0, 0) };
	}

	/// <summary>12/01: H 110 L 100 C 105; 12/02: H 120 L 105 C 115; 12/03: two bars.</summary>
	static readonly string[] ThreeDays =
	{
		"20261201 100000;102;110;101;108;100", "20261201 110000;108;109;100;105;100",
		"20261202 100000;106;120;105;118;100", "20261202 110000;118;119;110;115;100",
		"20261203 100000;114;116;113;115;100", "20261203 110000;115;117;114;116;100",
	};

	/// <summary>
	/// The last bar lies on the third day, so the prior day is the second: high 120, low 105, close
	/// 115. That gives PP = 340 / 3 ≈ 113.333 and R1 = 2 × 113.333 − 105 ≈ 121.667. Both automatic
	/// modes must agree with this. The user-defined mode uses 200, 190 and 195 instead, giving PP
	/// 195.
	/// </summary>
	[Theory]
	[InlineData(HLCCalculationMode.DailyBars, 120, 105, 115)]
	[InlineData(HLCCalculationMode.CalcFromIntradayData, 120, 105, 115)]
	[InlineData(HLCCalculationMode.UserDefinedValues, 200, 190, 195)]
	public void DailyPivotsComeFromThePriorDaysHighLowClose(HLCCalculationMode mode, double high, double low, double close)
	{
		// The user-defined values are set in every case, but only the UserDefinedValues mode may
		// use them.
		Pivots pivots = Charts.Run<Pivots>(Charts.Records(ThreeDays), Rth(), p => { p.PriorHlcCalculation = mode; p.UserDefinedHigh = 200; p.UserDefinedLow = 190; p.UserDefinedClose = 195; });

		double pp = (high + low + close) / 3;
		// Index 0 reads the plot at the last bar. Six decimal places allow for the rounding of a
		// third.
		Assert.Equal(pp, pivots.PP[0], 6);
		Assert.Equal(2 * pp - low, pivots.R1[0], 6);
		Assert.Equal(2 * pp - high, pivots.S1[0], 6);
		Assert.Equal(pp + high - low, pivots.R2[0], 6);
		Assert.Equal(pp - (high - low), pivots.S2[0], 6);
		Assert.Equal(pp + 2 * (high - low), pivots.R3[0], 6);
		Assert.Equal(pp - 2 * (high - low), pivots.S3[0], 6);
	}

	/// <summary>One bar a day, 10:00, over the given days: high 100 + k, low 90 + k, close 95 + k for day k.</summary>
	static List<Bar> Daily(DateTime first, int days)
	{
		var list = new List<Bar>();
		// Day k gets open and close 95 + k, high 100 + k and low 90 + k, so every day's range is
		// ten points and the days rise by one.
		for (int k = 0; k < days; k++)
			list.Add(new Bar(95 + k, 100 + k, 90 + k, 95 + k, 100, first.AddDays(k).AddHours(10)));
		return list;
	}

	// weeks run Saturday to Friday
	[Theory]
	[InlineData(PivotRange.Weekly, "2026-11-28", "2026-12-04")]
	[InlineData(PivotRange.Monthly, "2026-11-01", "2026-11-30")]
	public void WeeklyAndMonthlyPivotsComeFromThePriorPeriod(PivotRange range, string from, string to)
	{
		// The 52 days run past the range each case names, so the last bar falls in the week or
		// month right after it.
		var records = Daily(new DateTime(2026, 10, 20), 52);
		Pivots pivots = Charts.Run<Pivots>(records, Rth(), p => p.PivotRangeType = range);

		// Keeps the bars whose time falls on any day from the first date through the last date.
		// The bound is the day after the last date, exclusive. The expected high is the largest
		// high, the low is the smallest low and the close is the last bar's close.
		var prior = records.Where(r => r.Time >= DateTime.Parse(from) && r.Time < DateTime.Parse(to).AddDays(1)).ToList();
		double high = prior.Max(r => r.High), low = prior.Min(r => r.Low), close = prior.Last().Close;
		Assert.Equal((high + low + close) / 3, pivots.PP[0], 6);
		Assert.Equal((high + low + close) / 3 * 2 - low, pivots.R1[0], 6);
	}

	[Theory]
	[InlineData("Day:1", PivotRange.Daily)]
	[InlineData("Day:2", PivotRange.Weekly)]
	[InlineData("Week:1", PivotRange.Weekly)]
	public void PivotsRefuseChartsTheyCannotUse(string period, PivotRange range)
	{
		var settings = Rth();
		settings.SetPeriod(period);
		Pivots pivots = Charts.Run<Pivots>(Daily(new DateTime(2026, 10, 20), 52), settings, p => p.PivotRangeType = range);
		// Checks every bar index, so a single valid PP value anywhere fails the case.
		Assert.DoesNotContain(Enumerable.Range(0, pivots.Bars.Count), i => pivots.PP.IsValidPlot(i));
	}

	/// <summary>
	/// Counts the pixels in the area with brightness under 0.3. The tests compare two renders of
	/// the same area by this count to see whether dark text appeared.
	/// </summary>
	static int CountDark(System.Drawing.Bitmap bitmap, System.Drawing.Rectangle area)
	{
		int count = 0;
		for (int x = area.Left; x < area.Right; x++)
			for (int y = area.Top; y < area.Bottom; y++)
				if (bitmap.GetPixel(x, y).GetBrightness() < 0.3) count++;
		return count;
	}

	[Fact]
	public void PivotsPaintTheirLevelsAndTheInsufficientDataMessage()
	{
		var records = Charts.Records(ThreeDays);
		var daily = Charts.Chart<Pivots>(records, Rth());
		Pivots pivots = (Pivots)daily.Run();
		var bitmap = daily.Render(1000, 600);
		int right = daily.Chart.CanvasRight;
		// Looks for a pixel of exactly the given color in a 50-pixel-wide strip that ends 10
		// pixels short of the canvas's right edge. It checks the price's y and one row above and
		// below, to allow for rounding.
		Func<double, System.Drawing.Color, bool> line = (price, color) =>
			Enumerable.Range(right - 60, 50).Any(x => Enumerable.Range(-1, 3).Any(d => bitmap.GetPixel(x, daily.Chart.GetYByValue(pivots, price) + d).ToArgb() == color.ToArgb()));
		// PP is drawn in black and S1 in red.
		Assert.True(line(pivots.PP[0], System.Drawing.Color.Black));
		Assert.True(line(pivots.S1[0], System.Drawing.Color.Red));

		// a weekly range with three days of data asks for more history at the bottom right
		var weekly = Charts.Chart<Pivots>(records, Rth(), p => p.PivotRangeType = PivotRange.Weekly);
		weekly.Run();
		// Measures a 490 by 40 area near the bottom right against the daily render, which has no
		// message there. More than 100 extra dark pixels count as the message.
		var message = new System.Drawing.Rectangle(right - 500, bitmap.Height - 60, 490, 40);
		Assert.True(CountDark(weekly.Render(1000, 600), message) > CountDark(bitmap, message) + 100);
	}

	[Fact]
	public void AdlAccumulatesAndIsPaintedInItsPanelWithItsPen()
	{
		// Each bar adds ((close − low) − (high − close)) / (high − low) × volume. Bar 0 adds (1.5
		// − 0.5) / 2 × 1000 = 500. Bar 1 adds (0 − 2) / 2 × 400 = −400, for a total of 100. Bar 2
		// has equal high and low and adds nothing, leaving 100.
		var run = Charts.Chart<ADL>(Charts.Minutes(new DateTime(2026, 12, 1, 9, 30, 0),
			new double[] { 9, 10, 8, 9.5, 1000 }, new double[] { 9.5, 11, 9, 9, 400 }, new double[] { 9, 9, 9, 9, 300 }));
		ADL adl = (ADL)run.Run();
		Assert.Equal(new[] { 500.0, 100, 100 }, Enumerable.Range(0, 3).Select(i => adl.AD.Get(i)));

		var bitmap = run.Render(1000, 600);
		int x = run.Chart.GetXByBarIdx(run.Bars, 1), y = run.Chart.GetYByValue(adl, 300);
		// the line from 500 to 100 crosses 300 between bars 0 and 1, below the price panel
		Assert.True(y > bitmap.Height * 2 / 3);
		// Searches the eight pixels left of bar 1 and five rows around the y for 300, where the
		// line passes, for the pen's green.
		Assert.Contains(Enumerable.Range(x - 8, 8), px => Enumerable.Range(y - 2, 5).Any(py => bitmap.GetPixel(px, py).ToArgb() == System.Drawing.Color.Green.ToArgb()));
	}
}
