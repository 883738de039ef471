/*
 * Tests the canvas drawing layer used by scripts: plot objects, markers, aligned text, entry-arrow
 * stacking, bar colours and the data box. Most tests put a Scripted script on a shared bar series,
 * run a drawing callback on one bar, render the chart to a bitmap and look for magenta pixels near
 * the bar's x and the price's y. Canvases that share an ID are checked for sharing their plot
 * objects.
 */
using System;
using System.Drawing;
using System.Linq;
using NinjaTrader.Hosting;
using NinjaTrader.Indicator;
using Xunit;

public partial class Scripted
{
	public class CanvasTests
	{
		/// <summary>
		/// One bar series is shared by every test and is only read.
		/// </summary>
		static readonly System.Collections.Generic.List<NinjaTrader.Data.Bar> Bars = Charts.Days(new DateTime(2026, 12, 1), 1, TimeSpan.FromHours(9), 30, 100, 0.25);

		/// <summary>
		/// The loose thresholds also let blended edge pixels count as magenta.
		/// </summary>
		static bool Magenta(Color c) { return c.R > 180 && c.B > 180 && c.G < 170; }

		/// <summary>Whether a magenta pixel stands within dx, dy of a point.</summary>
		static bool MagentaNear(Bitmap bitmap, int x, int y, int dx, int dy)
		{
			// The search window is clamped to the bitmap, so a window reaching past an edge is cut
			// short rather than reading outside the image.
			for (int px = Math.Max(0, x - dx); px <= Math.Min(bitmap.Width - 1, x + dx); px++)
				for (int py = Math.Max(0, y - dy); py <= Math.Min(bitmap.Height - 1, y + dy); py++)
					if (Magenta(bitmap.GetPixel(px, py))) return true;
			return false;
		}

		/// <summary>
		/// Setup enables the canvas before any rule runs. The callback fires on bar + 1, so an
		/// offset of 1 bar back lands on the bar passed in.
		/// </summary>
		static ChartRun Draw(int bar, Action<Scripted, PlotObjects> draw)
		{
			return Charts.Chart<Scripted>(Bars, null, s =>
			{
				s.Setup = t => t.EnableCanvas();
				s.Rule = t => { if (t.CurrentBar == bar + 1) draw(t, t.canvas.activePlotObjects); };
			});
		}

		[Theory]
		[InlineData("line")]
		[InlineData("text")]
		[InlineData("arrow")]
		[InlineData("square")]
		[InlineData("diamond")]
		[InlineData("circle")]
		[InlineData("triangle")]
		[InlineData("short line")]
		[InlineData("rectangle")]
		[InlineData("dot marker")]
		[InlineData("hash marker")]
		public void EachObjectKindPaintsAtItsBarAndPrice(string kind)
		{
			Color c = Color.Magenta;
			// drawn on bar 21 about bar 20 (one bar ago) at 101
			ChartRun run = Draw(20, (t, po) =>
			{
				switch (kind)
				{
					// The line runs from 6 bars back to 1 bar back, so it ends on bar 20 at 101.
					case "line": po.AddLine("o", 6, 101, 1, 101, c); break;
					case "text": po.AddText("o", "WWW", 1, 101, c); break;
					case "arrow": po.AddEntryArrow("o", "", 1, 101, true, 101.5, 101).color = c; break;
					case "square": po.AddSquareMarker("o", 1, 101, c); break;
					case "diamond": po.AddDiamondMarker("o", 1, 101, c); break;
					case "circle": po.AddCircleMarker("o", 1, 101, c); break;
					case "triangle": po.AddTriangleMarker("o", 1, 101, c, "", true); break;
					case "short line": po.AddShortLine("o", 1, 101, c); break;
					// The rectangle spans 100.75 to 101.25, which puts 101 in its middle.
					case "rectangle": po.AddFilledRectangle("o", 6, 101.25, 1, 100.75, c, c, 255); break;
					case "dot marker": t.DotMarker(1, "o", 101, c); break;
					case "hash marker": t.HashMarker(1, "o", 101, c); break;
				}
			});
			run.Run();
			Bitmap bitmap = run.Render(900, 500);
			int x = run.Chart.GetXByBarIdx(run.Bars, 20), y = run.Chart.GetYByValue(run.Bars, 101);
			// The window is narrow in x but 40 px tall in y, which leaves room for text, arrows
			// and markers drawn above or below their anchor.
			Assert.True(MagentaNear(bitmap, x, y, 10, 40));
			// and nowhere far from there
			Assert.False(MagentaNear(bitmap, x - 200, y, 100, 200));
		}

		[Fact]
		public void AlignedTextStandsAtItsPixelOffsetAndLinesStopAtTheLastBarUnlessChartArea()
		{
			// The drawing happens on bar 29. Both lines run from 3 bars back to 20 bars ahead, so
			// they reach past the last bar.
			ChartRun run = Draw(28, (t, po) =>
			{
				po.AddAlignedText("text", "WWWW", 4, 10, Color.Magenta, new Font("Arial", 14), StringAlignment.Near, StringAlignment.Near, StringAlignment.Far, Color.Empty, Color.Empty, 0);
				po.AddLine("cut", 3, 100.5, -20, 100.5, Color.Magenta);
				po.AddLine("free", 3, 101, -20, 101, Color.Magenta).ClipMode = PlotObjects.ClipMode.ChartArea;
			});
			run.Run();
			// The right margin leaves blank space past the last bar, where the two clip modes can
			// be told apart.
			run.Chart.BarMarginRight = 100;
			Bitmap bitmap = run.Render(900, 500);
			// anchored at the bottom left, 4 px in and 10 px up
			Assert.True(MagentaNear(bitmap, 30, bitmap.Height - 40, 30, 30));
			int pastLastBar = run.Chart.GetXByBarIdx(run.Bars, run.Bars.Count - 1) + run.Chart.BarSpace;
			// The line with the default clip mode must stop at the last bar, while the ChartArea
			// line continues into the margin.
			Assert.False(MagentaNear(bitmap, pastLastBar + 10, run.Chart.GetYByValue(run.Bars, 100.5), 5, 1));
			Assert.True(MagentaNear(bitmap, pastLastBar + 10, run.Chart.GetYByValue(run.Bars, 101), 5, 1));
			// its pixel offsets are no bar and price: the range stays at the lines' prices
			double min = 100.5, max = 101;
			((Scripted)run.Scripts[0]).canvas.GetMinMaxValues(run.Chart, ref min, ref max);
			// Feeding the line prices in as the range and getting 100.5 back shows the aligned
			// text did not stretch the range.
			Assert.Equal(100.5, min);
		}

		[Fact]
		public void EntryArrowsAddedAfterAClearStackOnlyOnEachOther()
		{
			// The first two arrows are cleared, so the later arrows start stacking from zero. The
			// second is raised by the first one's label height.
			PlotObjects.ArrowMarker first = null, second = null;
			ChartRun run = Draw(20, (t, po) =>
			{
				po.AddEntryArrow("a", "A", 1, 101, true, 101.5, 101);
				po.AddEntryArrow("b", "B", 1, 101, true, 101.5, 101);
				po.ClearObjects();
				first = po.AddEntryArrow("c", "C", 1, 101, true, 101.5, 101);
				second = po.AddEntryArrow("d", "D", 1, 101, true, 101.5, 101);
			});
			run.Run();
			// Both offsets are read only after a render.
			run.Render(900, 500);
			Assert.Equal(0, first.stackOffset);
			Assert.Equal(first.GetLabelHeight(), second.stackOffset);
		}

		[Fact]
		public void ACanvasAddedAgainUnderItsIdStartsWithoutTheOldBarColours()
		{
			// The script gets canvas ID 4444. Reload swaps in a new script instance, and its
			// BarColors dictionary must be empty even though the first instance coloured a bar.
			ChartRun run = Charts.Chart<CanvasIndicator>(Bars, null, c => c.ID = 4444);
			var first = (CanvasIndicator)run.Run();
			first.SetBarColor(Color.Magenta);
			run.Reload();
			Assert.NotSame(first, run.Scripts[0]);
			Assert.Empty(Charts.Field<System.Collections.Generic.Dictionary<int, Color>>(run.Scripts[0], "BarColors"));
		}

		[Fact]
		public void LineMarkersPaintADotAtEachBarsValue()
		{
			ChartRun run = Charts.Chart<Scripted>(Bars, null, s =>
			{
				s.Setup = t => t.EnableCanvas();
				// The marker is added on every bar at that bar's close, so any bar can be checked.
				s.Rule = t => t.LineMarker("close", t.Close[0], Color.Magenta);
			});
			run.Run();
			Bitmap bitmap = run.Render(900, 500);
			foreach (int bar in new[] { 5, 17, 29 })
				Assert.True(MagentaNear(bitmap, run.Chart.GetXByBarIdx(run.Bars, bar), run.Chart.GetYByValue(run.Bars, run.Bars.GetClose(bar)), 3, 3));
		}

		[Fact]
		public void AClickOnABarOpensItsDataBoxAndItsPlotObjects()
		{
			ChartRun run = Charts.Chart<Scripted>(Bars, null, s =>
			{
				s.Setup = t => { t.useDataBox = true; t.EnableCanvas(); };
				s.Rule = t =>
				{
					t.dataBox("Close", t.Close[0]);
					// Plot objects are attached only to bar 10, so they appear only while that bar
					// is selected.
					if (t.CurrentBar == 10) t.BarPO.AddText("po", "WWW", 0, 101, Color.Magenta);
				};
			});
			var strategy = (Scripted)run.Run();
			run.Render(900, 500);
			Func<int, int> x = bar => run.Chart.GetXByBarIdx(run.Bars, bar);
			Func<string> close = () =>
			{
				// The data box and its rows are private, so the test reads them by field name
				// through Charts.Field.
				object box = Charts.Field<object>(strategy.canvas, "dataBox");
				var rows = Charts.Field<System.Collections.IDictionary>(box, "rowsByKey");
				return Charts.Field<string>(rows["Close"], "Value");
			};

			run.Mouse(true, x(10), 200, System.Windows.Forms.MouseButtons.Left);
			// The row shows the clicked bar's close with four decimals.
			Assert.Equal(run.Bars.GetClose(10).ToString("F4"), close());
			Assert.True(MagentaNear(run.Render(900, 500), x(10), run.Chart.GetYByValue(run.Bars, 101), 20, 20));

			run.Mouse(true, x(12), 200, System.Windows.Forms.MouseButtons.Left);
			Assert.Equal(run.Bars.GetClose(12).ToString("F4"), close());
			// Selecting bar 12 hides the plot objects attached to bar 10.
			Assert.False(MagentaNear(run.Render(900, 500), x(10), run.Chart.GetYByValue(run.Bars, 101), 20, 20));
		}
	
		[Fact]
		public void CanvasesOfOneIdShareTheirPlotObjects()
		{
			ADL first = Charts.Run<ADL>(Bars), second = Charts.Run<ADL>(Bars);
			// a and b sit on different ADL runs but share ID 4242, while other uses 4343 on the
			// same run as b.
			CanvasIndicator a = first.CanvasIndicator(first.Close, 4242), b = second.CanvasIndicator(second.Close, 4242), other = second.CanvasIndicator(second.Close, 4343);
			// The assertions come after each canvas has been updated.
			a.Update(); b.Update(); other.Update();
			Assert.NotNull(a.activePlotObjects);
			Assert.Same(a.activePlotObjects, b.activePlotObjects);
			Assert.NotSame(a.activePlotObjects, other.activePlotObjects);
		}
	}
}
