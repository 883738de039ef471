/*
 * Tests that drive the TPO chart indicators through the hosting helpers in Charts: bar records are
 * built, a run or a rendered chart is started with settings changed in a callback, and the
 * sessions are then read from the private sessionManager field. Later tests click letters, pick
 * menu items, press keys and hover on a rendered chart, then check the sessions, the saved split
 * templates, the data box entries and painted pixel colours. Clicks read each session's plotRect,
 * so the chart is rendered again before each click that follows a change to the sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NinjaTrader.Hosting;
using NinjaTrader.Indicator;
using Xunit;

public class TpoChartTests
{
	/// <summary>
	/// Regular trading hours from 09:30 to 16:00, shared by every test here.
	/// </summary>
	static ChartSettings Rth()
	{
		return new ChartSettings { SessionBegin = new TimeSpan(9, 30, 0), SessionEnd = new TimeSpan(16, 0, 0) };
	}

	/// <summary>
	/// Reads the private session list, so tests can check each profile's figures directly.
	/// </summary>
	static List<TpoSession> Sessions(TPOChart2 chart)
	{
		return Charts.Field<TpoSessionManager>(chart, "sessionManager").TpoSessions;
	}

	/// <summary>
	/// One day of three 30-minute periods: A 100-101, B 100.5-101.5, C 100.25-100.75, after a bar of
	/// the day before (the first secondary bar is never fed).
	/// </summary>
	static readonly string[] ThreePeriods =
	{
		"20261130 155900;99;99;99;99;10",
		"20261201 093500;100;101;100;101;100",
		"20261201 100500;101;101.5;100.5;100.5;300",
		"20261201 103500;100.5;100.75;100.25;100.5;50",
	};

	/// <summary>
	/// Letters per price: A gives 5 (100 to 101), B gives 5 (100.5 to 101.5) and C gives 3 (100.25
	/// to 100.75), which makes the 13 TPOs expected. The volumes 100, 300 and 50 make the 450
	/// expected. The bar of 11/30 is not counted in either total.
	/// </summary>
	[Theory]
	[InlineData(ValueAreaCalculation.TPO, 100.75, 101.25, 100.25)]
	[InlineData(ValueAreaCalculation.Volume, 100.75, 101.25, 100.5)]
	[InlineData(ValueAreaCalculation.VWAP, 100.75, 101.25, 100.25)]
	public void ProfileFiguresOfADay(ValueAreaCalculation mode, double poc, double vaTop, double vaBottom)
	{
		// An open range of 10 minutes takes in only the 09:35 bar, since the next bar is stamped
		// 10:05.
		TPOChart2 chart = Charts.Run<TPOChart2>(Charts.Records(ThreePeriods), Rth(), c => { c.volumeBasedValueArea = mode; c.openRangeLenght = 10; });

		TpoSession day = Sessions(chart).Last();
		Assert.Equal("12/01", day.Label);
		Assert.Equal(poc, day.PointOfControl);
		Assert.Equal(vaTop, day.ValueAreaLow);
		Assert.Equal(vaBottom, day.ValueAreaHigh);
		Assert.Equal(13, day.TotalTpoCount);
		Assert.Equal(450, day.TotalVolume);
		Assert.Equal(98, day[100.75].Volume);
		// initial balance: the first two periods; open range: the bars of the first 10 minutes
		Assert.Equal(101.5, day.InitialHigh);
		// 101.5 comes from period B and 100 from period A.
		Assert.Equal(100, day.InitialLow);
		// These are the high and the low of the 09:35 bar alone.
		Assert.Equal(101, day.OpenRangeHigh);
		Assert.Equal(100, day.OpenRangeLow);
		// The three periods of the day are labelled D, E and F, not A, B and C.
		Assert.Equal(new[] { "D", "E", "F" }, day.Periods.Select(p => day.GetLabelCharacter(p)));
	}

	/// <summary>
	/// Each row gives the session type and value, the number of days and bars per day to build, the
	/// expected session count, and the first and last labels. The labels change form with the type:
	/// month/day for days, with a two-digit year for weeks, month/year for months, and the year
	/// alone for years.
	/// </summary>
	[Theory]
	[InlineData(SessionType.Day, 1, 40, 3, 40, "12/29", "02/06")]
	[InlineData(SessionType.Week, 1, 40, 3, 6, "12/28/25", "02/01/26")]
	[InlineData(SessionType.Month, 1, 40, 3, 3, "12/25", "02/26")]
	[InlineData(SessionType.Year, 1, 40, 3, 2, "2025", "2026")]
	[InlineData(SessionType.Minute, 30, 2, 90, 6, "12/29", "10:30")]
	public void SessionsFollowTheSessionType(SessionType type, int value, int days, int barsPerDay, int count, string first, string last)
	{
		// Forty days starting on 12/29 end on 02/06, which matches the last label of the Day row.
		var records = Charts.Days(new DateTime(2025, 12, 29), days, new TimeSpan(9, 30, 0), barsPerDay, 100, 0.25);
		TPOChart2 chart = Charts.Run<TPOChart2>(records, Rth(), c => { c.sessionType = type; c.sessionValue = value; c.loadAdditionalBars = false; });

		List<TpoSession> sessions = Sessions(chart);
		Assert.Equal(count, sessions.Count);
		Assert.Equal(first, sessions.First().Label);
		Assert.Equal(last, sessions.Last().Label);
		// every bar of the profile's series after the first lands in exactly one session
		var fed = chart.BarsArray[1];
		// Bar 0 of the secondary series is left out of the sum, because it is never fed to a
		// session.
		Assert.Equal(Enumerable.Range(1, fed.Count - 1).Sum(i => fed.GetVolume(i)), sessions.Sum(s => s.TotalVolume));
	}

	[Fact]
	public void DaysBackDateRthAndTickDataSessions()
	{
		// Ten days of 90 bars each, all starting at 09:30.
		var records = Charts.Days(new DateTime(2025, 12, 29), 10, new TimeSpan(9, 30, 0), 90, 100, 0.25);

		// DaysBack: windows of sessionValue days, counted back from today
		var daysBack = Sessions(Charts.Run<TPOChart2>(records, Rth(), c => { c.sessionType = SessionType.DaysBack; c.sessionValue = 3; c.loadAdditionalBars = false; }));
		// Every DaysBack window is exactly three days long, measured from SessionStart to
		// SessionEnd.
		Assert.All(daysBack, s => Assert.Equal(TimeSpan.FromDays(3), s.SessionEnd - s.SessionStart));

		// Date: one session from the session holding the start date
		var date = Sessions(Charts.Run<TPOChart2>(records, Rth(), c => { c.sessionType = SessionType.Date; c.sesssionStartDate = "20260102"; }));
		// Only one session is built, and it starts at the regular session open of the given date.
		Assert.Equal(new DateTime(2026, 1, 2, 9, 30, 0), Assert.Single(date).SessionStart);

		// RTH times: only the bars stamped 10:00 to 11:00, both included, count, in sessions of those hours
		var rth = Sessions(Charts.Run<TPOChart2>(records, Rth(), c => { c.useRTH = true; c.rthStartTime = "10:00"; c.rthEndTime = "11:00"; }));
		// There is one session per day over the ten days.
		Assert.Equal(10, rth.Count);
		Assert.All(rth, s => Assert.Equal(new TimeSpan(10, 0, 0), s.SessionStart.TimeOfDay));
		// Both ends are included, so each session covers the 61 minute stamps from 10:00 through
		// 11:00.
		Assert.All(rth, s => Assert.Equal(6100, s.TotalVolume));

		// Tick data: the same profile as minute data
		var ticks = Sessions(Charts.Run<TPOChart2>(records, Rth(), c => c.mpDataType = TPOChart2.MPDataType.Tick));
		var minutes = Sessions(Charts.Run<TPOChart2>(records, Rth()));
		// Feeding from tick data must give the same POC and volume, session by session, as feeding
		// from minute data.
		Assert.Equal(minutes.Select(s => s.PointOfControl), ticks.Select(s => s.PointOfControl));
		Assert.Equal(minutes.Select(s => s.TotalVolume), ticks.Select(s => s.TotalVolume));
	}

	/// <summary>Right-clicks the letter of a period (by its index in the session) at a price, as the chart shows it.</summary>
	static void ClickLetter(ChartRun run, TPOChart2 chart, TpoSession session, int periodIndex, double price)
	{
		// The click lands in the middle of the period's column. For example, with a column width
		// of 12 and index 2, the x position is plotRect.X plus 30.
		int column = Charts.Field<int>(chart, "columnWidth");
		int x = session.ChartPainter.plotRect.X + periodIndex * column + column / 2;
		run.Mouse(true, x, run.Chart.GetYByValue(chart, price), System.Windows.Forms.MouseButtons.Right);
	}

	static void Menu(ChartRun run, string text)
	{
		// Single fails if the text is missing or appears more than once, so each call also checks
		// that the menu item is unique.
		run.Chart.ContextMenuStrip.Items.Cast<System.Windows.Forms.ToolStripItem>().Single(i => i.Text == text).PerformClick();
	}

	[Fact]
	public void SplitsAndMergesAreSavedAndReadBackOnTheNextStart()
	{
		var records = Charts.Days(new DateTime(2026, 12, 1), 3, new TimeSpan(9, 30, 0), 90, 100, 0.25);
		// A non-empty saveCustomeSessions names the template file that splits and merges are
		// written to and read back from.
		ChartRun run = Charts.Chart<TPOChart2>(records, Rth(), c => c.saveCustomeSessions = "splits");
		TPOChart2 chart = (TPOChart2)run.Run();
		run.Render(1200, 700);

		// Split/Unsplit Letters puts each letter of the session in its period's column, and back
		TpoSession second = Sessions(chart)[1];
		ClickLetter(run, chart, second, 0, 101.25);
		Menu(run, "Split/Unsplit Letters");
		Assert.True(second.AutoSplit);
		// Once split, the session's non-"#" marks fill columns 0, 1 and 2, and every E mark sits
		// in column 1.
		Assert.Equal(new[] { 0, 1, 2 }, second.ChartPainter.tpoMarks.Where(m => Charts.Field<string>(m, "text") != "#").Select(m => m.columnIndex).Distinct().OrderBy(c => c));
		Assert.True(second.ChartPainter.tpoMarks.Where(m => Charts.Field<string>(m, "text") == "E").All(m => m.columnIndex == 1));
		Menu(run, "Split/Unsplit Letters");
		Assert.False(second.AutoSplit);

		// the third letter (10:30) of the second day starts a session of its own
		run.Render(1200, 700);
		// Period index 2 is the 10:30 letter of the second day.
		ClickLetter(run, chart, Sessions(chart)[1], 2, 101.25);
		Menu(run, "Split Session at Letter");
		Func<TPOChart2, string[]> starts = c => Sessions(c).Select(s => s.SessionStart.ToString("MM/dd HH:mm")).ToArray();
		var split = new[] { "12/01 09:30", "12/02 09:30", "12/02 10:30", "12/03 09:30" };
		Assert.Equal(split, starts(chart));
		// The file name is built from the prefix, the session type and the session value.
		Assert.True(System.IO.File.Exists(NinjaTrader.Cbi.Core.UserDataDir + "templates\\TPOChart\\splits Day 1.xml"));
		// A fresh run with the same prefix must rebuild the split sessions from the saved file.
		Assert.Equal(split, starts(Charts.Run<TPOChart2>(records, Rth(), c => c.saveCustomeSessions = "splits")));

		// Ctrl+Shift+M on the first day merges it with the next session
		run.Render(1200, 700);
		ClickLetter(run, chart, Sessions(chart)[0], 0, 100.25);
		// Press returns true here, which the test takes to mean the key combination was handled.
		Assert.True(run.Press(System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.M));
		var merged = new[] { "12/01 09:30", "12/02 10:30", "12/03 09:30" };
		Assert.Equal(merged, starts(chart));
		// The first day now runs up to the start of the split-off 10:30 session, so the 12/02
		// 09:30 session is taken into it.
		Assert.Equal(new DateTime(2026, 12, 2, 10, 30, 0), Sessions(chart)[0].SessionEnd);
		Assert.Equal(merged, starts(Charts.Run<TPOChart2>(records, Rth(), c => c.saveCustomeSessions = "splits")));

		// Removing every split and merge restores one session per day, both in this chart and in a
		// new run that reads the saved file.
		Menu(run, "Remove Splitting and Merging");
		var days = new[] { "12/01 09:30", "12/02 09:30", "12/03 09:30" };
		Assert.Equal(days, starts(chart));
		Assert.Equal(days, starts(Charts.Run<TPOChart2>(records, Rth(), c => c.saveCustomeSessions = "splits")));
	}

	[Fact]
	public void RangeSelectPlotsTheProfileOfTheClickedBarsAndRemovesIt()
	{
		var records = Charts.Days(new DateTime(2026, 12, 1), 2, new TimeSpan(9, 30, 0), 60, 100, 0.25);
		// ZalveVelTPOIndicator_TPOChart3 shows no profile until a range is picked.
		ChartRun run = Charts.Chart<ZalveVelTPOIndicator_TPOChart3>(records, Rth());
		var chart = (ZalveVelTPOIndicator_TPOChart3)run.Run();
		run.Render(1200, 700);
		Assert.Empty(Sessions(chart));

		Func<int, int> x = bar => run.Chart.GetXByBarIdx(run.Bars, bar);
		// A right-click at bar 70 opens the menu, and a left-click at bar 100 ends the range.
		run.Mouse(true, x(70), 300, System.Windows.Forms.MouseButtons.Right);
		Menu(run, "Plot Profile");
		run.Mouse(true, x(100), 300, System.Windows.Forms.MouseButtons.Left);

		TpoSession profile = Assert.Single(Sessions(chart));
		// The profile starts at the time of the bar before the first clicked bar and ends at the
		// second clicked bar.
		Assert.Equal(run.Bars.GetTime(69), profile.SessionStart);
		Assert.Equal(run.Bars.GetTime(100), profile.SessionEnd);
		// Records 70 through 100 make 31 records, matching the clicked bar span.
		Assert.Equal(records.Skip(70).Take(31).Sum(r => r.Volume), profile.TotalVolume);

		Menu(run, "Remove Profile");
		Assert.Empty(Sessions(chart));
	}

	[Fact]
	public void HoverShowsTheSessionFiguresInTheDataBox()
	{
		ChartRun run = Charts.Chart<TPOChart2>(Charts.Records(ThreePeriods), Rth());
		TPOChart2 chart = (TPOChart2)run.Run();
		run.Render(1200, 700);
		TpoSession day = Sessions(chart).Last();

		// The pointer is placed just inside the left edge of the last day at price 100.5.
		run.Mouse(false, day.ChartPainter.plotRect.X + 2, run.Chart.GetYByValue(chart, 100.5), System.Windows.Forms.MouseButtons.None);
		// Pumping lets the hover be handled before the data box entries are read.
		run.Pump(300);

		var entries = Charts.Field<System.Collections.IDictionary>(Charts.Field<object>(chart, "destDataBox"), "entries");
		Func<string, string> value = key => Charts.Field<string>(entries[key], "Value");
		Assert.Equal("12/01", value("session"));
		// These values are the same POC and value area that ProfileFiguresOfADay finds in TPO
		// mode.
		Assert.Equal("100.75", value("POC"));
		Assert.Equal("101.25", value("VA High"));
		Assert.Equal("100.25", value("VA Low"));
		Assert.Equal("13 (4/6)", value("tpocount"));
		Assert.Equal("96", value("Volume @ Price"));
	}

	[Fact]
	public void ReloadNinjaScriptRunsANewInstanceWithItsMenuOnce()
	{
		ChartRun run = Charts.Chart<TPOChart2>(Charts.Records(ThreePeriods), Rth());
		TPOChart2 first = (TPOChart2)run.Run();
		Menu(run, "Reload NinjaScript");

		TPOChart2 second = (TPOChart2)Assert.Single(run.Scripts);
		Assert.NotSame(first, second);
		Assert.True(first.Disposed);
		Assert.Equal(Sessions(first).Select(s => s.PointOfControl), Sessions(second).Select(s => s.PointOfControl));
		// The reloaded script adds its menu items only once, not twice.
		Assert.Single(run.Chart.ContextMenuStrip.Items.Cast<System.Windows.Forms.ToolStripItem>(), i => i.Text == "Split Session at Letter");
	}

	[Fact]
	public void WeekProfileLoadsItsHistoryAndStandsAtItsFirstBar()
	{
		var records = Charts.Days(new DateTime(2026, 11, 16), 17, new TimeSpan(9, 30, 0), 30, 100, 0.25);
		ChartRun run = Charts.Chart<TPOChart2>(records, Rth(), c => { c.sessionType = SessionType.Week; c.showBars = true; });
		TPOChart2 chart = (TPOChart2)run.Run();
		// Waits up to 200 × 50 ms, or 10 s, for _startDate to move off DateTime.MaxValue before
		// reading the sessions.
		for (int wait = 0; Charts.Field<DateTime>(chart, "_startDate") == DateTime.MaxValue && wait < 200; wait++)
			System.Threading.Thread.Sleep(50);

		// history from 10 days before the last bar: part of the week of 11/22, and the week of 11/29
		TpoSession week = Sessions(chart).Last();
		Assert.Equal(new DateTime(2026, 11, 29), week.SessionStart);
		// Only records strictly after the week start are counted.
		Assert.Equal(records.Where(r => r.Time > week.SessionStart).Sum(r => r.Volume), week.TotalVolume);
		// The week's painter starts at the first bar of the week, stamped 09:31.
		Assert.Equal(run.Bars.GetBar(new DateTime(2026, 11, 29, 9, 31, 0)), week.ChartPainter.startBarIndex);
	}

	static bool RowHas(System.Drawing.Bitmap bitmap, int y, int fromX, int toX, System.Drawing.Color color)
	{
		// Scans the columns from fromX up to but not including toX, clipped to the bitmap, and
		// compares full ARGB values.
		for (int x = Math.Max(0, fromX); x < Math.Min(bitmap.Width, toX); x++)
			if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb()) return true;
		return false;
	}

	[Fact]
	public void PaintsHistogramColoursVirginLinesHiddenBarsAndTheCurrentProfileAtTheRight()
	{
		// a day, then a day far below it that leaves its POC untouched
		var records = Charts.Records(ThreePeriods.Concat(new[] { "20261202 093500;90;91;90;91;100", "20261202 100500;91;91;90;90;100" }).ToArray());
		System.Drawing.Color inside = System.Drawing.Color.Blue, outside = System.Drawing.Color.Red;
		ChartRun run = Charts.Chart<TPOChart2>(records, Rth(), c =>
		{
			// Letters, bar colouring and value-area display are switched off, so only the
			// histogram colours are left to find.
			c.showTPO = false; c.coloredBars = TPOChart2.ColoredBars.None; c.valueAreaDisplay = TPOChart2.ValueAreaDisplay.Disabled;
			c.volumeHistogramColorMode = TPOChart2.VolumeHistogramColorMode.InsideOutsideVA; c.VolumeBarsColor1 = inside; c.VolumeBarsColor2 = outside;
			c.currentProfileDisplayMode = TPOChart2.CurrentProfileDisplayMode.Right;
		});
		TPOChart2 chart = (TPOChart2)run.Run();
		var bitmap = run.Render(1200, 700);
		TpoSession day = Sessions(chart)[0];
		// The 2-pixel offset samples inside a histogram row rather than on its edge.
		Func<double, int> y = price => run.Chart.GetYByValue(chart, price) + 2;
		int left = day.ChartPainter.plotRect.X, right = run.Chart.CanvasRight;

		// inside the value area (100.25 to 101.25) Color#1, outside Color#2
		Assert.True(RowHas(bitmap, y(100.5), left, right, inside));
		Assert.False(RowHas(bitmap, y(100.5), left, right, outside));
		Assert.True(RowHas(bitmap, y(101.5), left, right, outside));
		// the untouched POC of 12/01 runs as a virgin line to the right edge
		Assert.True(RowHas(bitmap, y(100.75) - 2, right - 40, right, chart.VirginPocLines.Color));
		// the current profile stands at the right edge
		Assert.True(RowHas(bitmap, y(90.5), right - 8, right, inside));
		// bars are hidden: the bars the profile is fed on are painted transparent
		Assert.Equal(System.Drawing.Color.Transparent, chart.BarColor);
		Assert.Equal(System.Drawing.Color.Transparent, chart.CandleOutlineColor);
	}

	/// <summary>
	/// Each row gives the schema, the session type it must set, and whether it turns letters on.
	/// </summary>
	[Theory]
	[InlineData(TPOChart2.TPOChartSchema.TPOChartWithBars, SessionType.Day, true)]
	[InlineData(TPOChart2.TPOChartSchema.TPOChart2ndPanel, SessionType.Minute, true)]
	[InlineData(TPOChart2.TPOChartSchema.LongTermVolumeHistogram_Left, SessionType.DaysBack, false)]
	[InlineData(TPOChart2.TPOChartSchema.CurrentSessionTPO, SessionType.Day, true)]
	public void SchemasSetTheirSessionsAndPaintTheCurrentProfile(TPOChart2.TPOChartSchema schema, SessionType sessions, bool showTpo)
	{
		var records = Charts.Days(new DateTime(2026, 12, 1), 3, new TimeSpan(9, 30, 0), 90, 100, 0.25);
		ChartRun run = Charts.Chart<TPOChart2>(records, Rth(), c => { c.schema = schema; c.loadAdditionalBars = false; });
		TPOChart2 chart = (TPOChart2)run.Run();
		Assert.Equal(sessions, chart.sessionType);
		Assert.Equal(showTpo, chart.showTPO);

		run.Render(1200, 700);
		// the current profile was painted over its whole range, half a tick beyond each end
		TpoSession current = Sessions(chart).Last();
		// Half a tick is 0.125 for these prices, and a 1-pixel tolerance allows for rounding.
		int height = run.Chart.GetYByValue(chart, current.OverallLow - 0.125) - run.Chart.GetYByValue(chart, current.OverallHigh + 0.125);
		Assert.InRange(current.ChartPainter.plotRect.Height, height - 1, height + 1);
	}

	[Fact]
	public void AnUnreadableSplitTemplateLeavesTheDefaultSessions()
	{
		string folder = NinjaTrader.Cbi.Core.UserDataDir + "templates\\TPOChart\\";
		System.IO.Directory.CreateDirectory(folder);
		// The XML is cut off and its Begin value is not a date.
		System.IO.File.WriteAllText(folder + "broken Day 1.xml", "<ArrayOfCustomSessionSplit><CustomSessionSplit><Begin>not a date");

		var records = Charts.Days(new DateTime(2026, 12, 1), 3, new TimeSpan(9, 30, 0), 90, 100, 0.25);
		var sessions = Sessions(Charts.Run<TPOChart2>(records, Rth(), c => c.saveCustomeSessions = "broken"));
		// When the split file cannot be read, the sessions stay one per day.
		Assert.Equal(new[] { "12/01", "12/02", "12/03" }, sessions.Select(s => s.Label));
	}
}
