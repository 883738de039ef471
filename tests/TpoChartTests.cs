using System;
using System.Collections.Generic;
using System.Linq;
using NinjaTrader.Hosting;
using NinjaTrader.Indicator;
using Xunit;

public class TpoChartTests
{
	static ChartSettings Rth()
	{
		return new ChartSettings { SessionBegin = new TimeSpan(9, 30, 0), SessionEnd = new TimeSpan(16, 0, 0) };
	}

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

	[Theory]
	[InlineData(ValueAreaCalculation.TPO, 100.75, 101.25, 100.25)]
	[InlineData(ValueAreaCalculation.Volume, 100.75, 101.25, 100.5)]
	[InlineData(ValueAreaCalculation.VWAP, 100.75, 101.25, 100.25)]
	public void ProfileFiguresOfADay(ValueAreaCalculation mode, double poc, double vaTop, double vaBottom)
	{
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
		Assert.Equal(100, day.InitialLow);
		Assert.Equal(101, day.SessionHigh);
		Assert.Equal(100, day.SessionLow);
		Assert.Equal(new[] { "D", "E", "F" }, day.Periods.Select(p => day.GetLabelCharacter(p)));
	}

	[Theory]
	[InlineData(SessionType.Day, 1, 40, 3, 40, "12/29", "02/06")]
	[InlineData(SessionType.Week, 1, 40, 3, 6, "12/28/25", "02/01/26")]
	[InlineData(SessionType.Month, 1, 40, 3, 3, "12/25", "02/26")]
	[InlineData(SessionType.Year, 1, 40, 3, 2, "2025", "2026")]
	[InlineData(SessionType.Minute, 30, 2, 90, 6, "12/29", "10:30")]
	public void SessionsFollowTheSessionType(SessionType type, int value, int days, int barsPerDay, int count, string first, string last)
	{
		var records = Charts.Days(new DateTime(2025, 12, 29), days, new TimeSpan(9, 30, 0), barsPerDay, 100, 0.25);
		TPOChart2 chart = Charts.Run<TPOChart2>(records, Rth(), c => { c.sessionType = type; c.sessionValue = value; c.loadAdditionalBars = false; });

		List<TpoSession> sessions = Sessions(chart);
		Assert.Equal(count, sessions.Count);
		Assert.Equal(first, sessions.First().Label);
		Assert.Equal(last, sessions.Last().Label);
		// every bar of the profile's series after the first lands in exactly one session
		var fed = chart.BarsArray[1];
		Assert.Equal(Enumerable.Range(1, fed.Count - 1).Sum(i => fed.GetVolume(i)), sessions.Sum(s => s.TotalVolume));
	}

	[Fact]
	public void DaysBackDateRthAndTickDataSessions()
	{
		var records = Charts.Days(new DateTime(2025, 12, 29), 10, new TimeSpan(9, 30, 0), 90, 100, 0.25);

		// DaysBack: windows of sessionValue days, counted back from today
		var daysBack = Sessions(Charts.Run<TPOChart2>(records, Rth(), c => { c.sessionType = SessionType.DaysBack; c.sessionValue = 3; c.loadAdditionalBars = false; }));
		Assert.All(daysBack, s => Assert.Equal(TimeSpan.FromDays(3), s.SessionEnd - s.SessionStart));

		// Date: one session from the session holding the start date
		var date = Sessions(Charts.Run<TPOChart2>(records, Rth(), c => { c.sessionType = SessionType.Date; c.sesssionStartDate = "20260102"; }));
		Assert.Equal(new DateTime(2026, 1, 2, 9, 30, 0), Assert.Single(date).SessionStart);

		// RTH times: only the bars stamped 10:00 to 11:00, both included, count, in sessions of those hours
		var rth = Sessions(Charts.Run<TPOChart2>(records, Rth(), c => { c.useRTH = true; c.rthStartTime = "10:00"; c.rthEndTime = "11:00"; }));
		Assert.Equal(10, rth.Count);
		Assert.All(rth, s => Assert.Equal(new TimeSpan(10, 0, 0), s.SessionStart.TimeOfDay));
		Assert.All(rth, s => Assert.Equal(6100, s.TotalVolume));

		// Tick data: the same profile as minute data
		var ticks = Sessions(Charts.Run<TPOChart2>(records, Rth(), c => c.mpDataType = TPOChart2.MPDataType.Tick));
		var minutes = Sessions(Charts.Run<TPOChart2>(records, Rth()));
		Assert.Equal(minutes.Select(s => s.PointOfControl), ticks.Select(s => s.PointOfControl));
		Assert.Equal(minutes.Select(s => s.TotalVolume), ticks.Select(s => s.TotalVolume));
	}
}
