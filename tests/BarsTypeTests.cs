/*
 * Tests for range and volume bar building, the label and property-grid behaviour of those bar
 * types, and the line-on-close chart style. Most tests build a chart from semicolon-separated tick
 * records through the Chart helper and compare the resulting bars with a compact text form made by
 * Describe. The property-grid checks use Entry, where a null result means the grid hides that
 * property.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Hosting;
using NinjaTrader.Indicator;
using Xunit;

public class BarsTypeTests
{
	/// <summary>
	/// Builds a chart over one 9:30–16:00 session per day, so ticks on a new date fall into a new
	/// session; the period text, such as "Range:4", is handed to SetPeriod.
	/// </summary>
	static ChartRun Chart(string period, params string[] ticks)
	{
		var settings = new ChartSettings { SessionBegin = new TimeSpan(9, 30, 0), SessionEnd = new TimeSpan(16, 0, 0) };
		settings.SetPeriod(period);
		return Charts.Chart<ADL>(Charts.Records(ticks), settings);
	}

	/// <summary>The entries a property grid shows, by name.</summary>
	static PropertyDescriptor Entry(PropertyDescriptorCollection grid, string name)
	{
		// SingleOrDefault gives null when no property has the name, which the tests read as a
		// hidden entry, and it throws if two properties share a name.
		return grid.Cast<PropertyDescriptor>().SingleOrDefault(p => p.Name == name);
	}

	static string Describe(Bars bars)
	{
		// Each bar becomes "low-high/close:volume", and the bars are joined by spaces in index
		// order.
		return string.Join(" ", Enumerable.Range(0, bars.Count).Select(i => { var b = bars.Get(i); return string.Format("{0}-{1}/{2}:{3}", b.Low, b.High, b.Close, b.Volume); }));
	}

	[Fact]
	public void RangeBarsAreCappedAtTheRangeAndFillAJumpAndStartAgainEachSession()
	{
		// range 4 ticks of 0.25: a jump up from 100 to 103, then down to 100.5, then the next day
		ChartRun run = Chart("Range:4",
			"20261201 100000;100;100;100;100;5", "20261201 100100;100.5;100.5;100.5;100.5;6",
			"20261201 100200;103;103;103;103;7", "20261201 100300;100.5;100.5;100.5;100.5;8",
			"20261202 100000;90;90;90;90;9");
		// The first bar is capped at 100 + 4 × 0.25 = 101 and holds the volume of both early ticks
		// (5 + 6 = 11). The jump to 103 and the fall to 100.5 are spread over further bars, and
		// the tick on the next date opens a fresh bar at 90.
		Assert.Equal("100-101/101:11 101.25-102.25/102.25:7 102-103/102:1 100.75-101.75/100.75:8 100.5-100.5/100.5:1 90-90/90:9",
			Describe(run.Bars));
		Assert.Equal("4 Range", run.Bars.Period.ToString());
	}

	[Fact]
	public void VolumeBarsFillUpToTheValueAndStartAgainEachSession()
	{
		ChartRun run = Chart("Volume:1000",
			"20261201 100000;100;100;100;100;2500", "20261201 100100;101;101;101;101;800",
			"20261201 100200;102;102;102;102;700", "20261202 100000;103;103;103;103;1200");
		// Traced: 2500 fills two bars of 1000 and leaves 500 at 100, and 500 of the next 800
		// completes the third bar. The 300 left at 101 plus 700 makes the fourth bar, and the next
		// day's 1200 splits into 1000 and 200.
		Assert.Equal("100-100/100:1000 100-100/100:1000 100-101/101:1000 101-102/102:1000 103-103/103:1000 103-103/103:200", Describe(run.Bars));
		run.Run();
		// The last bar holds 200 of its 1000, so it is 0.2 complete.
		Assert.Equal(0.2, run.Bars.BarsType.GetPercentComplete(run.Bars, DateTime.Now));
	}

	[Theory]
	[InlineData(PeriodType.Range)]
	[InlineData(PeriodType.Volume)]
	public void RangeAndVolumeTypesShowTheirOwnLabelsAndSettings(PeriodType type)
	{
		BarsType bars = BarsType.GetInstance(type);
		ChartRun run = Chart(type + ":4", "20261201 100000;100;100;100;100;5");
		DateTime time = new DateTime(2026, 12, 1, 10, 5, 30);
		// Both types are expected to label the axis with the time of day and the data box with the
		// invariant short date.
		Assert.Equal(time.ToString("HH:mm:ss"), bars.ChartLabel(run.Chart, time));
		Assert.Equal(time.ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.ShortDatePattern), bars.ChartDataBoxDate(time));
		Assert.True(bars.IsIntraday);
		Assert.Equal(PeriodType.Tick, bars.BuiltFrom);

		PropertyDescriptorCollection grid = bars.GetProperties(null, run.Bars.Period, new Attribute[0]);
		Assert.Null(Entry(grid, "Value2"));
		Assert.Null(Entry(grid, "BasePeriodType"));
		Assert.Equal("\r\rValue", Entry(grid, "Value").DisplayName);
		Assert.NotNull(Entry(grid, "MarketDataType"));
	}

	[Fact]
	public void RangeBarsGiveNoPercentComplete()
	{
		ChartRun run = Chart("Range:4", "20261201 100000;100;100;100;100;5");
		// Unlike volume bars, a range bar has no fixed size to measure progress against, and
		// asking for it throws.
		Assert.Throws<ApplicationException>(() => run.Bars.BarsType.GetPercentComplete(run.Bars, DateTime.Now));
	}

	[Fact]
	public void LineOnClosePaintsTheClosesAsOneLineInItsColourAndWidth()
	{
		var settings = new ChartSettings { Style = ChartStyleType.LineOnClose };
		var run = new ChartRun(settings, Charts.Minutes(new DateTime(2026, 12, 1, 9, 30, 0),
			new double[] { 100, 104, 96, 100, 1 }, new double[] { 100, 104, 96, 102, 1 }, new double[] { 102, 104, 96, 98, 1 }), () => new ADL());
		ChartStyle style = run.Chart.ChartStyle;
		Assert.IsType<LineOnCloseStyle>(style);
		style.UpColor = Color.Magenta;
		style.BarWidthUI = 3;
		Bitmap bitmap = run.Render(600, 400);

		// the segment between the closes of bars 1 and 2 passes through their midpoint, 3 px wide
		int x = (run.Chart.GetXByBarIdx(run.Bars, 1) + run.Chart.GetXByBarIdx(run.Bars, 2)) / 2, y = run.Chart.GetYByValue(run.Bars, 100);
		// Searches 3 px above and below the line's y for a strongly red, weakly green pixel, which
		// matches the magenta set above.
		Assert.Contains(Enumerable.Range(y - 3, 7), py => bitmap.GetPixel(x, py).R > 200 && bitmap.GetPixel(x, py).G < 80);
		// no candle bodies: the high of bar 1 is not painted
		Assert.DoesNotContain(Enumerable.Range(0, 600), px => px < bitmap.Width && bitmap.GetPixel(Math.Min(px, bitmap.Width - 1), run.Chart.GetYByValue(run.Bars, 103.5)).GetBrightness() < 0.3 && px < run.Chart.CanvasRight);

		// For a width of 3 the expected paint width is 1 + 2 × (2 + 3) = 11.
		Assert.Equal(1 + 2 * (2 + 3), style.GetBarPaintWidth(3));
		Assert.False(style.IsTransparent);
		style.UpColor = Color.Transparent;
		Assert.True(style.IsTransparent);
		PropertyDescriptorCollection grid = style.GetProperties(null, style, new Attribute[0]);
		Assert.Null(Entry(grid, "DownColor"));
		Assert.Null(Entry(grid, "Pen2"));
		Assert.Equal("\r\r\r\rLine width", Entry(grid, "BarWidthUI").DisplayName);
		Assert.Equal("\r\r\rColor", Entry(grid, "UpColor").DisplayName);
	}
}
