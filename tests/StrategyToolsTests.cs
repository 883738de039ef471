/*
 * Tests Scripted's helper tools, driven as in the strategy tests by setup and rule callbacks on
 * short runs of bars. The tests cover daily loss and profit limits, managed entries with their own
 * OCO stop and target, and matching trade names by pattern. They also cover toolbar buttons and
 * context menu items, drawing trades and real-time orders on the canvas, and the slippage of the
 * default fill type. The rest check the choice of moving average, license limits, the open range
 * and logging to the trace.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NinjaTrader.Cbi;
using NinjaTrader.Hosting;
using NinjaTrader.Indicator;
using NinjaTrader.Strategy;
using Xunit;

public partial class Scripted
{
	/// <summary>
	/// Nested in Scripted for access to its members, like the strategy tests.
	/// </summary>
	public class StrategyToolsTests
	{
		[Theory]
		[InlineData("stop after the loss", "Long 1@100 Stop loss 1@98")]
		[InlineData("exit on the goal", "Long 1@100 Exit long 1@102.5")]
		[InlineData("stop fits the allowance", "Long 1@100 Stop loss 1@99")]
		public void DailyLimitsStopTradingExitAndShrinkTheStop(string rule, string fills)
		{
			// long at 100 on bar 3; rule 1 falls to a stop at 98, rule 2 rises to 102.5, rule 3 falls to 99
			double[] closes = rule == "exit on the goal" ? new double[] { 100, 100, 100, 100, 102.5, 102.5, 102.5, 102.5 }
				: new double[] { 100, 100, 100, 100, 98.5, 97.5, 97.5, 97.5, 97.5 };
			var strategy = Run(Closes(closes), t =>
			{
				t.useDailyLimits = true;
				// Rule 1: the 8-tick stop at 98 loses 2 points = 100, which reaches the daily
				// loss, so the bar 6 signal brings no new entry. Rule 3: a 40-tick stop would sit
				// at 90, but an allowance of 50 is one point, so the stop shrinks to 99.
				t.stopLoss = rule == "stop fits the allowance" ? 40 : 8;
				t.dailyLoss = rule == "stop fits the allowance" ? 50 : 100;
				// Rule 2: bar 4 closes at 102.5, a gain of 2.5 points = 125, which passes the 100
				// goal, so the position is closed.
				t.dailyProfit = 100;
				t.ExitOnDailyGoals = rule == "exit on the goal";
				t.DailyGoalsStopTargetAdjust = rule == "stop fits the allowance";
			}, t => { if (t.CurrentBar == 2 || t.CurrentBar == 6) t.TradeSignal(1); });
			Assert.Equal(fills, strategy.Fills());
		}

		[Fact]
		public void DailyLimitsWithoutStopsAndTargetsPlaceNoStop()
		{
			var strategy = Run(Closes(100, 100, 100, 100, 100), t => { t.useDailyLimits = true; t.useStopandTarget = false; t.dailyLoss = 100; },
				t => { if (t.CurrentBar == 2) t.TradeSignal(1); });
			Assert.Equal("Long 1@100", strategy.Fills());
			// Updates holds every order the run reported, so no order named Stop loss was ever
			// created.
			Assert.DoesNotContain(strategy.Updates, o => o.Name == "Stop loss");
		}

		[Fact]
		public void ManagedOrdersPlaceTheirOwnStopAndTargetCoverTheEntryAndExpire()
		{
			FinalOrder entry = null;
			IOrder expiring = null;
			// The managed entry gets its stop at 98 and its target at 102. Bar 4 closes at 102.5
			// and fills the target.
			var strategy = Run(Closes(100, 100, 100, 101, 102.5, 102.5, 102.5), t => { t.Managed = true; t.stopLoss = 8; t.target1 = 8; }, t =>
			{
				if (t.CurrentBar == 2) t.TradeSignal(1);
				// A short limit at 110 that is not kept live until cancelled; the test expects it
				// cancelled, unfilled, by the end of the run.
				if (t.CurrentBar == 3) { entry = (FinalOrder)t.activeTrades["Long"].EntryOrder(); expiring = t.self_EnterShortLimit(0, false, 1, 110, "Far"); }
			});
			Assert.Equal("Long 1@100 Long-Target 1@102", strategy.Fills());
			IOrder stop = strategy.Updates.First(o => o.Name == "Long-Stop");
			Assert.Equal(98, stop.StopPrice);
			Assert.Equal(OrderState.Cancelled, stop.OrderState);
			// The stop and target share an OCO, so the target's fill cancels the stop.
			Assert.Equal(stop.Oco, strategy.Updates.First(o => o.Name == "Long-Target").Oco);
			Assert.Equal(1, entry.coveredQuantity);
			Assert.Equal(OrderState.Cancelled, expiring.OrderState);
			Assert.Empty(strategy.managedOrderMap);
		}

		[Theory]
		[InlineData("", 3)]
		[InlineData("long*", 2)]
		[InlineData("*2", 1)]
		[InlineData("*ong*", 2)]
		[InlineData("!Long1", 2)]
		[InlineData("LONG1", 1)]
		[InlineData("*", 3)]
		public void TradeQueriesMatchEntryNamesByPattern(string pattern, int count)
		{
			// Long1 and Long2 come from the split long entry. Short1 is a limit at 110 that never
			// fills but is still tracked.
			var strategy = Run(Closes(100, 100, 100, 100, 100), t => t.qntTarget2 = 1, t =>
			{
				if (t.CurrentBar == 2) t.TradeSignal(1);
				if (t.CurrentBar == 3) t.EnterMarket(MarketPosition.Short, EEntryOrderType.Limit, true, 1, double.NaN, 110, double.NaN, 0, double.NaN, 1);
			});
			Assert.Equal(new[] { "Long1", "Long2", "Short1" }, strategy.activeTrades.Keys.OrderBy(k => k));
			// Flat selects entries of either side, as the count of 3 for the empty pattern shows.
			// Matching ignores case, * matches any run of characters, and a leading ! excludes the
			// names that match. For example, "!Long1" leaves Long2 and Short1.
			Assert.Equal(count, strategy.GetTradesByPosition(pattern, MarketPosition.Flat).Count);
		}

		[Fact]
		public void ToolBarButtonsAndMenuItemsRunTheirHandlersOnTheStrategy()
		{
			int toggled = 0;
			ChartRun run = Charts.Chart<Scripted>(Closes(100, 100, 100, 100, 100), null, s =>
			{
				// The buttons are named after the strategy plus their index, Scripted0 and
				// Scripted1. The menu item is named FINAL:Scripted0.
				s.Buttons = t => new ToolStripItem[] { t.AddButton(0, "Close", Color.Empty, t.BtnOP_ClosePosition), t.AddToggleButton(1, "Pause", false, Color.Empty, o => toggled++) };
				s.Rule = t => { if (t.CurrentBar == 2) t.TradeSignal(1); };
				s.Setup = t => t.AddMenuItem(0, "Strategy item", (o, e) => toggled += 10);
			});
			var strategy = (Scripted)run.Run();
			ToolStrip strip = run.Chart.Controls.OfType<ToolStrip>().Single(c => c.Name == "tsrTool");
			strip.Items["Scripted1"].PerformClick();
			Assert.Equal(1, toggled);
			// The Close button submits an exit for the long, still working because no bar follows
			// to fill it.
			strip.Items["Scripted0"].PerformClick();
			Assert.Contains(strategy.Updates, o => o.Name == "Exit long" && o.OrderState == OrderState.Working);

			run.Chart.ContextMenuStrip.Items["FINAL:Scripted0"].PerformClick();
			// The menu handler adds 10 to the single toggle count, giving 11.
			Assert.Equal(11, toggled);
			strategy.RemoveMenuItems();
			Assert.Null(run.Chart.ContextMenuStrip.Items["FINAL:Scripted0"]);
			// Terminating the run must also remove the strategy's toolbar buttons.
			run.Terminate();
			Assert.DoesNotContain(strip.Items.Cast<ToolStripItem>(), i => i.Name.StartsWith("Scripted"));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void DrawStopsDrawTheTradeOnTheCanvas(bool second)
		{
			// Long at 100 with its stop at 98 and target at 102. The bars then reach 101, 99 and
			// 97.5, so the stop fills.
			var strategy = Run(Closes(100, 100, 100, 100, 101, 99, 97.5, 97.5), t =>
			{
				t.stopLoss = 8; t.target1 = 8; t.drawStops = true; t.drawStopsLines_enableDrawExecutions = true;
				// The second case draws with DrawStops2 in place of the default drawer.
				if (second) t.DrawStop = s => new DrawStops2(s.canvas.activePlotObjects);
				t.EnableCanvas();
			}, t => { if (t.CurrentBar == 2) t.TradeSignal(1); });
			var objects = strategy.canvas.activePlotObjects.plotObjectsByTag;
			// fill arrows, then the stop and target: lines over the trade, or short lines at the orders
			Assert.Equal(2, objects.Keys.Count(tag => tag.StartsWith("DrawStopEntry")));
			if (second)
				Assert.Equal(2, objects.Values.OfType<PlotObjects.ShortLineObject>().Count());
			else
				Assert.Contains(objects.Keys, tag => tag.StartsWith("Stop"));
			// Reads the private drawStop field to confirm which drawer the run used.
			Assert.Equal(second ? typeof(DrawStops2) : typeof(DrawStops), Charts.Field<object>(strategy, "drawStop").GetType());
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void AShortEntryUnderTheDefaultNameIsDrawnAsAnEntry(bool second)
		{
			var strategy = Run(Closes(100, 100, 100, 100), t =>
			{
				t.drawStops = true; t.drawStopsLines_enableDrawExecutions = true; t.drawStopsLines_addSignalName = true;
				if (second) t.DrawStop = s => new DrawStops2(s.canvas.activePlotObjects);
				t.EnableCanvas();
			}, t => { if (t.CurrentBar == 2) t.EnterShort(0, 1, "Sell short"); });
			var arrow = strategy.canvas.activePlotObjects.plotObjectsByTag.Values.OfType<PlotObjects.ArrowMarker>().Single();
			// The short entry's arrow is blue and carries its signal name.
			Assert.Equal(Color.Blue, arrow.color);
			Assert.Contains("Sell short", arrow.text);
		}

		[Fact]
		public void TheNextTradesTargetAtTheSamePriceIsDrawnToo()
		{
			// signals on bars 2 and 6, long at 100 on bars 3 and 7, each with its target at 102; the first is hit on bar 4
			var strategy = Run(Closes(100, 100, 100, 100, 102.5, 100, 100, 100, 100), t =>
			{
				t.stopLoss = 8; t.target1 = 8; t.drawStops = true;
				t.EnableCanvas();
			}, t => { if (t.CurrentBar == 2 || t.CurrentBar == 6) t.TradeSignal(1); });
			// The first target fills on bar 4's rise to 102.5. The second long's target is at the
			// same 102 and must still get its own tag.
			Assert.Equal("Long 1@100 Profit target 1@102 Long 1@100", strategy.Fills());
			Assert.Contains("Target6", strategy.canvas.activePlotObjects.plotObjectsByTag.Keys);
		}

		[Fact]
		public void RealTimeOrdersAreDrawnAsLinesAtTheirPrices()
		{
			var settings = new ChartSettings { RealtimeBars = 3 };
			var run = Charts.Chart<Scripted>(Closes(100, 100, 100, 100, 100, 100), settings, s =>
			{
				s.Setup = t => { t.drawRTOrders = true; t.liveUntilCancelled = true; t.EnableCanvas(); };
				s.Rule = t => { if (t.CurrentBar == 3) t.TradeSignal(true, 99.0); };
			});
			var strategy = (Scripted)run.Run();
			// The tag carries the order's price with two decimals.
			Assert.Contains("TAG:RT_ORDER:99.00", strategy.canvas.activePlotObjects.plotObjectsByTag.Keys);
			Assert.Contains("TEXT:RT_ORDER:99.00", strategy.canvas.activePlotObjects.plotObjectsByTag.Keys);
		}
	
		[Theory]
		[InlineData(OrderAction.Buy, OrderType.Market, double.NaN, double.NaN, 101.25)]
		[InlineData(OrderAction.Sell, OrderType.Market, double.NaN, double.NaN, 100.75)]
		[InlineData(OrderAction.Sell, OrderType.Limit, 101, double.NaN, 101)]
		[InlineData(OrderAction.Buy, OrderType.Stop, double.NaN, 100.75, 101.25)]
		[InlineData(OrderAction.Buy, OrderType.StopLimit, 101.25, 101, 101.25)]
		public void DefaultFillTypeFillsWithSlippageByOrderType(OrderAction action, OrderType type, double limit, double stop, double fill)
		{
			// the order is given on bar 1 and filled on bar 2: open 101, high 101.25, low 100.5; one tick of slippage
			IOrder order = null;
			var bars = Charts.Minutes(new DateTime(2026, 12, 1, 9, 30, 0), new double[] { 100, 100.5, 99.5, 100, 1 }, new double[] { 100, 100.5, 99.5, 100, 1 }, new double[] { 101, 101.25, 100.5, 101, 1 });
			// A buy market fills at the 101 open plus one tick, 101.25. A sell market fills one
			// tick under, 100.75. The sell limit fills at its 101 price. The buy stop at 100.75
			// lies under the open, so it fills at the open plus slippage. The stop-limit fills at
			// its 101.25 limit.
			Run(bars, t => t.Slippage = 1, t => { if (t.CurrentBar == 1) order = t.SubmitOrder(0, action, type, 1, limit, stop, "", "probe"); });
			Assert.Equal(OrderState.Filled, order.OrderState);
			Assert.Equal(fill, order.AvgFillPrice);
		}

		[Theory]
		[InlineData(MAType.SMA)]
		[InlineData(MAType.EMA)]
		[InlineData(MAType.HMA)]
		[InlineData(MAType.WMA)]
		[InlineData(MAType.LinReg)]
		public void GetMaGivesTheMovingAverageOfItsType(MAType type)
		{
			Indicator ma = null;
			// The closes rise by one a bar, so the last three are 103, 104 and 105.
			Run(Closes(100, 101, 102, 103, 104, 105), null, t => ma = t.getMA(t.Close, type, 3));
			// The returned indicator's class name matches the MAType name.
			Assert.Equal(type.ToString(), ma.GetType().Name);
			// on a straight rise, a three-bar SMA lags one bar and a LinReg does not lag
			if (type == MAType.SMA) Assert.Equal(104, ma[0], 6);
			if (type == MAType.LinReg) Assert.Equal(105, ma[0], 6);
		}

		[Theory]
		[InlineData("qnt=1", false)]
		[InlineData("qnt=2", true)]
		[InlineData("Symbol = NQ, ES", true)]
		[InlineData("symbol=nq", false)]
		[InlineData("account=sim", true)]
		[InlineData("qnt=2;account=live", false)]
		public void LicenseLimitsAllowOnlyTheirQuantityAccountAndSymbols(string limits, bool allowed)
		{
			bool result = false;
			// The split entry makes the quantity 2, so qnt=1 refuses and qnt=2 allows. The chart's
			// symbol is in the list NQ, ES but is not nq, and the account passes sim but not live.
			// Limits joined by ; must all pass.
			Run(Closes(100, 100), t => t.qntTarget2 = 1, t => result = t.CheckLicenseLimit(limits));
			Assert.Equal(allowed, result);
		}

		[Fact]
		public void OpenRangeSpansTheBarsBetweenItsTimesAndIsDrawn()
		{
			double low = 0, high = 0;
			var strategy = Run(Closes(100, 101, 99, 102, 100.5, 100, 104, 96), t => t.EnableCanvas(), t =>
			{
				// Called on every bar after the first and returns the range through its out
				// parameters.
				if (t.CurrentBar > 0) t.CalcOpenRange(new TimeSpan(9, 30, 0), new TimeSpan(9, 35, 0), true, out low, out high);
			});
			// the bars stamped 09:31 to 09:35 run from 98.75 to 102.25
			Assert.Equal(98.75, low);
			Assert.Equal(102.25, high);
			Assert.Contains(strategy.canvas.activePlotObjects.plotObjectsByTag.Keys, tag => tag.StartsWith("openrange.final.high"));
		}

		[Fact]
		public void TheLogGoesToTheTraceWithTheStrategysPrefix()
		{
			var lines = new System.Collections.Generic.List<string>();
			var listener = new TraceLines(lines);
			System.Diagnostics.Trace.Listeners.Add(listener);
			// LogToTrace is static, so the finally block turns it off and removes the listener
			// even when the run fails.
			Indicator.LogToTrace = true;
			try
			{
				Run(Closes(100, 100, 100), t => t.logPrefix = "probe: ", t => { if (t.CurrentBar == 1) t.TradeSignal(1); });
			}
			finally
			{
				Indicator.LogToTrace = false;
				System.Diagnostics.Trace.Listeners.Remove(listener);
			}
			// The line carries the strategy's class name and level, then the prefix before the log
			// text.
			Assert.Contains(lines, l => l.StartsWith("LOG:,,Scripted,,Info,probe: Long signal, enter Long"));
		}
	}
}

/// <summary>Keeps the lines written to the trace.</summary>
class TraceLines : System.Diagnostics.TraceListener
{
	/// <summary>
	/// Write and WriteLine each add the message as a separate entry, so a message written in pieces
	/// shows up as several entries.
	/// </summary>
	readonly System.Collections.Generic.List<string> lines;
	public TraceLines(System.Collections.Generic.List<string> lines) { this.lines = lines; }
	public override void Write(string message) { lines.Add(message); }
	public override void WriteLine(string message) { lines.Add(message); }
}
