/*
 * Tests the helper methods of the Indicator base class through Probe, a small indicator whose
 * per-bar work is a delegate set by each test. The class holding the tests is nested inside Probe,
 * so it can call the protected helpers: date parsing, debug series files, the data log, price
 * rounding, time windows, period text, filters, licence checks, chart menu items and trace
 * logging. Tests that check trace output add a listener and restore it, along with the static
 * LogToTrace or EnableTrace flags, in a finally block, so that later tests start with the default
 * state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Hosting;
using Xunit;

/// <summary>An indicator whose bar rule a test gives; the tests nested in it reach Indicator's protected helpers.</summary>
public class Probe : NinjaTrader.Indicator.Indicator
{
	/// <summary>
	/// Runs on every bar update. It does nothing until a test replaces it.
	/// </summary>
	public Action<Probe> Rule = p => { };

	protected override void OnBarUpdate() { Rule(this); }

	/// <summary>
	/// Starts a run over the given bars, using the given rule for each bar.
	/// </summary>
	static Probe Run(List<Bar> bars, Action<Probe> rule, ChartSettings settings = null)
	{
		return Charts.Run<Probe>(bars, settings, p => p.Rule = rule);
	}

	public class UtilityTests
	{
		[Fact]
		public void LogDatesAreReadInEachOfTheirFormats()
		{
			var probe = new Probe();
			// Four formats are accepted: a slashed date with an unpadded hour and minute, dotted
			// dates with or without seconds, and a compact date and time. A dashed date throws
			// FormatException.
			Assert.Equal(new DateTime(2026, 12, 14, 9, 35, 0), probe.ParseLogDate("12/14/2026 935"));
			Assert.Equal(new DateTime(2026, 12, 14, 9, 35, 0), probe.ParseLogDate("2026.12.14 09:35"));
			Assert.Equal(new DateTime(2026, 12, 14, 9, 35, 7), probe.ParseLogDate("2026.12.14 09:35:07"));
			Assert.Equal(new DateTime(2026, 12, 14, 9, 35, 0), probe.ParseLogDate("20261214 0935"));
			Assert.Throws<FormatException>(() => probe.ParseLogDate("2026-12-14"));
		}

		[Fact]
		public void DebugSeriesAreWrittenReadBackAndCompared()
		{
			// A folder with a unique GUID name keeps each run's files apart.
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "\\";
			Directory.CreateDirectory(folder.TrimEnd('\\'));
			var lines = new List<string>();
			var listener = new TraceLines(lines);
			System.Diagnostics.Trace.Listeners.Add(listener);
			NinjaTrader.Indicator.Indicator.LogToTrace = true;
			try
			{
				var bars = Charts.Minutes(new DateTime(2026, 12, 1, 9, 30, 0), new double[] { 100, 100, 100, 100, 1 }, new double[] { 101, 101, 101, 101, 1 });
				// The first run writes Close for each bar to ind_data.DEBUG1.00.txt under the
				// debugFilePrefix folder.
				var writer = Run(bars, p => { Charts.SetField(p, "debugFilePrefix", folder); p.write_tsdbg(1, p.Close[0]); });
				Dictionary<DateTime, double> series = writer.readDebugSeries(folder + "ind_data.DEBUG1.00.txt");
				// Two values are read back, one for each bar that was written.
				Assert.Equal(new[] { 100.0, 101 }, series.Values);

				// a run whose values differ from the file's says so in the log
				Run(bars, p => { Charts.SetField(p, "debugFilePrefix", folder); p.tsdbg(1, p.Close[0] + (p.CurrentBar == 1 ? 0.5 : 0)); });
				Assert.Single(lines, l => l.Contains("DEBUG1.00") && l.Contains("101.000000 != 101.500000"));
			}
			finally
			{
				NinjaTrader.Indicator.Indicator.LogToTrace = false;
				System.Diagnostics.Trace.Listeners.Remove(listener);
			}

			File.WriteAllLines(folder + "bad.txt", new[] { "2026.12.14 09:35,1", "invalid time,5", "2026.12.14 09:35,2" });
			// A file with an unreadable time line must throw exactly Exception, not a subtype.
			Assert.Throws<Exception>(() => new Probe().readDebugSeries(folder + "bad.txt"));
		}
	
		[Fact]
		public void BarAndValueLogsGoToTheDataLog()
		{
			// Each bar is logged with its stamp, which is one minute after its start, followed by
			// its open, high, low, close and volume.
			Run(Charts.Minutes(new DateTime(2026, 12, 1, 9, 30, 0), new double[] { 100, 101, 99, 100.5, 7 }, new double[] { 100.5, 102, 100, 101, 9 }), p => p.WriteBarDataLog());
			NinjaTrader.Indicator.Indicator.WriteDataLog("name", "value");
			string[] lines = File.ReadAllLines(Core.UserDataDir.Replace('\\', '/') + "log/ntDataLog.txt");
			Assert.Equal(new[] { "2026.12.01 09:31:00;100;101;99;100.5;7", "2026.12.01 09:32:00;100.5;102;100;101;9" }, lines.Take(2));
			// The third line ends with the name and value written by WriteDataLog.
			Assert.EndsWith(";name;value", lines[2]);
		}

		[Fact]
		public void PricesRoundFormatAndCompareByTheTickSize()
		{
			double rounded = 0; string formatted = null; int[] compared = null;
			Run(Charts.Minutes(new DateTime(2026, 12, 1, 9, 30, 0), new double[] { 100, 100, 100, 100, 1 }), p =>
			{
				// Rounds to the nearest tick: 100.13 lands on 100.25.
				rounded = p.RoundPrice(100.13);
				formatted = p.FormatPrice(100.5);
				// 100 and 100.1 compare as equal, a price above gives 1 and a price below gives
				// -1.
				compared = new[] { p.Compare(100, 100.1), p.Compare(100.25, 100), p.Compare(99.8, 100) };
			});
			Assert.Equal(100.25, rounded);
			Assert.Equal("100.50", formatted);
			Assert.Equal(new[] { 0, 1, -1 }, compared);
		}

		[Fact]
		public void TimeHelpersCompareTheBarTime()
		{
			var results = new List<bool>();
			Run(Charts.Minutes(new DateTime(2026, 12, 1, 9, 59, 0), new double[] { 100, 100, 100, 100, 1 }), p =>
			{
				// the bar is stamped 10:00
				TimeSpan ten = new TimeSpan(10, 0, 0);
				// At 10:00, TimeLE is expected to be false and TimeGE true. The 22:00 to 10:30
				// window runs past midnight and still holds 10:00, and a window from 10:00 to
				// 10:00 does too.
				results.AddRange(new[] { p.TimeLE(ten), p.TimeGT(ten), p.TimeGE(ten),
					p.CanTrade(new TimeSpan(9, 0, 0), ten), p.CanTrade(new TimeSpan(10, 0, 0), new TimeSpan(11, 0, 0)),
					p.CanTrade(new TimeSpan(22, 0, 0), new TimeSpan(10, 30, 0)), p.CanTrade(ten, ten),
					p.PauseTime(new TimeSpan(9, 0, 0), ten), p.PauseTime(ten, new TimeSpan(11, 0, 0)) });
			});
			Assert.Equal(new[] { false, false, true, false, true, true, true, true, false }, results);
		}

		[Fact]
		public void PeriodsAreReadFromTheirText()
		{
			var probe = new Probe();
			// A missing suffix reads as minutes, and the suffix letter is matched in either case.
			Assert.Equal(new[] { PeriodType.Minute, PeriodType.Tick, PeriodType.Range, PeriodType.Day, PeriodType.Minute },
				new[] { "5M", "100t", "3R", "2D", "15" }.Select(t => probe.PeriodTypeId(t)).ToArray());
			// A bare "M" has the value 1.
			Assert.Equal(new[] { 5, 100, 1, 15 }, new[] { "5M", "100T", "M", "15" }.Select(t => probe.PeriodTypeValue(t)));
			Assert.Equal("5M", probe.validatePeriod("5m"));
			// An unknown suffix or a zero value gives an empty string, while valid text comes back
			// upper-cased.
			Assert.Equal("", probe.validatePeriod("5X"));
			Assert.Equal("", probe.validatePeriod("0M"));
		}

		/// <summary>
		/// The rows cover the cases: an empty filter allows everything, "+" allows only the named
		/// period, "-" excludes it, instrument names match in any case, and a comma list allows a
		/// match on either part.
		/// </summary>
		[Theory]
		[InlineData("", InstrumentType.Future, PeriodType.Minute, true)]
		[InlineData("+MINUTE", InstrumentType.Future, PeriodType.Minute, true)]
		[InlineData("+MINUTE", InstrumentType.Future, PeriodType.Tick, false)]
		[InlineData("-TICK", InstrumentType.Future, PeriodType.Tick, false)]
		[InlineData("-TICK", InstrumentType.Future, PeriodType.Minute, true)]
		[InlineData("future", InstrumentType.Future, PeriodType.Minute, true)]
		[InlineData("STOCK", InstrumentType.Future, PeriodType.Minute, false)]
		[InlineData("STOCK,MINUTE", InstrumentType.Future, PeriodType.Minute, true)]
		public void InstrumentAndPeriodFiltersAllowWhatTheyName(string filter, InstrumentType instrument, PeriodType period, bool allowed)
		{
			Assert.Equal(allowed, new Probe().MatchesInstrumentPeriodFilter(filter, "@", instrument, period, 1));
		}

		[Fact]
		public void ASymbolOutsideTheLicenceLimitDisablesTheIndicator()
		{
			var results = new List<bool>();
			Run(Charts.Minutes(new DateTime(2026, 12, 1, 9, 30, 0), new double[] { 100, 100, 100, 100, 1 }), p =>
			{
				results.Add(p.CheckLicenseLimit("symbol = NQ, ES"));
				results.Add(p.CheckLicenseLimit("symbol=nq"));
				results.Add(p.CheckLicenseLimit("symbol=nq"));
				results.Add(p.CheckLicenseLimit(""));
			});
			// Once a check has failed, later calls keep returning false, even the one with an
			// empty limit.
			Assert.Equal(new[] { true, false, false, false }, results);
		}

		[Fact]
		public void MenuItemsAreAddedToTheChartAndRemovedTogether()
		{
			ChartRun run = Charts.Chart<Probe>(Charts.Minutes(new DateTime(2026, 12, 1, 9, 30, 0), new double[] { 100, 100, 100, 100, 1 }), null, p => p.Rule = q =>
			{
				q.AddMenuItem(0, "First", (o, e) => { });
				// The text "-" adds a separator instead of an item.
				q.AddMenuItem(1, "-", null);
			});
			var probe = (Probe)run.Run();
			ToolStripItemCollection items = run.Chart.ContextMenuStrip.Items;
			// Items are keyed as FINAL:, then the class name, then the index.
			Assert.Equal("First", items["FINAL:Probe0"].Text);
			Assert.IsType<ToolStripSeparator>(items["FINAL:Probe1"]);
			probe.RemoveMenuItems();
			// RemoveMenuItems takes out every item Probe added, leaving only the chart's reload
			// item.
			Assert.Equal(new[] { "Reload NinjaScript" }, items.Cast<ToolStripItem>().Select(i => i.Text));
		}

		[Fact]
		public void TheLogWritesTraceLinesForItsCallers()
		{
			var lines = new List<string>();
			var listener = new TraceLines(lines);
			System.Diagnostics.Trace.Listeners.Add(listener);
			var probe = new Probe();
			try
			{
				// Nothing is written while EnableTrace is off.
				probe.log("one {0}", 1);
				probe.EnableTrace = true;
				probe.log("two {0}", 2);
				probe.error("three {0}", 3);
				NinjaTrader.Indicator.Indicator.msglog("Module", "four {0}", 4);
				probe.LogException("five", new InvalidOperationException("boom"));
			}
			finally
			{
				probe.EnableTrace = false;
				System.Diagnostics.Trace.Listeners.Remove(listener);
			}
			Assert.DoesNotContain(lines, l => l.Contains("one 1"));
			Assert.Contains("LOG:Probe,IND,IND,,INFO,two 2", lines);
			// error names the calling method in full, where log writes IND in that place.
			Assert.Contains("LOG:Probe,IND,Probe+UtilityTests.TheLogWritesTraceLinesForItsCallers,,ERR,three 3", lines);
			Assert.Contains("LOG:,,Module,,Info,four 4", lines);
			Assert.Contains(lines, l => l.StartsWith("LOG:Probe,IND,") && l.Contains("ERROR: five dbg=0") );
			// LogException writes a line with its own message and another with the exception type
			// and message.
			Assert.Contains(lines, l => l.Contains("ERROR: System.InvalidOperationException: boom"));
		}
	}
}
