/*
 * Tests the example strategy and the Scripted test strategy on short runs of bars. A setup
 * callback sets options, and a rule callback signals or places orders on chosen bars. The asserts
 * read the fills string, the trade results, the position, and the entries tracked in activeTrades
 * with their stop and target orders. A signal on one bar fills on the next; in these runs, one
 * point is four ticks of 0.25 and is worth 50 in currency per contract.
 */
using System;
using System.Linq;
using NinjaTrader.Cbi;
using NinjaTrader.Strategy;
using Xunit;

public partial class Scripted
{
	/// <summary>
	/// Nesting inside Scripted lets these tests use its members, including non-public ones such as
	/// Run, Closes and activeTrades, without qualification.
	/// </summary>
	public class StrategyTests
	{
		[Fact]
		public void TheExampleStrategyEntersOnABreakoutAndExitsAtItsTargets()
		{
			// Bar 2 rises from 100 to 101. Both entries fill at bar 3's open of 101. The targets
			// fill at 103 on bar 4, whose high is 103.25, and at 105 on bar 5, whose high is
			// 105.5.
			var bars = Charts.Minutes(new DateTime(2026, 12, 1, 9, 30, 0),
				new double[] { 100, 100.25, 99.75, 100, 100 }, new double[] { 100, 100.25, 99.75, 100, 100 },
				new double[] { 100, 101, 100, 101, 100 }, new double[] { 101, 101.5, 100.75, 101.25, 100 },
				new double[] { 101.25, 103.25, 101, 103, 100 }, new double[] { 103, 105.5, 103, 104, 100 });
			var run = Charts.Chart<ExampleStrategy>(bars);
			var strategy = (ExampleStrategy)run.Run();
			var report = new System.IO.StringWriter();
			run.Report(report);
			// Takes the text of each execution line between its first 15 characters and " Time=".
			Assert.Equal(new[] { "'Long1' Long 1 @ 101", "'Long2' Long 1 @ 101", "'Profit target' Short 1 @ 103", "'Profit target' Short 1 @ 105" },
				report.ToString().Split('\n').Where(l => l.StartsWith("Execution")).Select(l => l.Substring(15, l.IndexOf(" Time=") - 15)));
			// Gains of two and four points give 100 and 200 per contract.
			Assert.Equal(new[] { 100.0, 200.0 }, strategy.Performance.AllTrades.Select(t => t.ProfitCurrency * t.Quantity));
			Assert.Equal(MarketPosition.Flat, strategy.Position.MarketPosition);
		}
	
		[Theory]
		[InlineData("limit", "Long 1@100.5")]
		[InlineData("stop", "Long 1@102")]
		[InlineData("stop-limit", "Long 1@102.25")]
		[InlineData("simulated stop-limit", "Long 1@101.75")]
		[InlineData("managed simulated stop-limit", "Long 1@101.75")]
		public void EntryTypesFillByTheirRules(string type, string fills)
		{
			// closes 101 101 101 100.5 100 102.5 101.5: bar 3 dips to 100.25, bar 5 rises to 102.75, bar 6 dips to 101.25
			var strategy = Run(Closes(101, 101, 101, 100.5, 100, 102.5, 101.5), t =>
			{
				// Set in every case, so an entry that does not fill at once can keep working until
				// a later bar fills it.
				t.liveUntilCancelled = true;
				// The managed case also gives the entry an 8-tick stop loss.
				if (type.StartsWith("managed")) { t.Managed = true; t.stopLoss = 8; }
			}, t =>
			{
				if (t.CurrentBar != 2) return;
				// The long signal is given first, and the switch then sets the order type and
				// prices for it. In the limit case, the bar 3 dip to 100.25 fills the limit at
				// 100.5. The stop fills at 102 when bar 5 rises to 102.75. A 101.75 limit under a
				// 102 stop waits after bar 5 until bar 6 dips to 101.25.
				t.TradeSignal(1);
				switch (type)
				{
					case "limit": t.TradeSignal(true, 100.5); break;
					case "stop": t.EntryOrderType = EEntryOrderType.StopMarket; t.EntryStopPrice = 102; break;
					case "stop-limit": t.EntryOrderType = EEntryOrderType.StopLimit; t.EntryStopPrice = 102; t.EntryLimitPrice = 102.25; break;
					case "simulated stop-limit":
					case "managed simulated stop-limit": t.EntryOrderType = EEntryOrderType.StopLimit; t.EntryStopPrice = 102; t.EntryLimitPrice = 101.75; break;
				}
			});
			Assert.Equal(fills, strategy.Fills());
		}

		[Fact]
		public void TradeSignalSetsTheEntryTypeAndPrice()
		{
			IOrder limitFromClose = null, market = null, limitAt = null;
			var strategy = Charts.Run<Scripted>(Closes(100, 100, 100, 100, 100, 100, 100, 100), null, s =>
			{
				s.Setup = t => t.takeReverse = true;
				s.Rule = t =>
				{
					// The bars all close at 100. (true, 2) gives a limit at 100.5, two ticks above
					// the close. (false, 99) gives a market short. (true, 99.5) gives a limit at
					// 99.5 itself. The reversal option lets the later signals replace the earlier
					// trade.
					if (t.CurrentBar == 2) t.TradeSignal(true, 2);
					if (t.CurrentBar == 4) t.TradeSignal(false, 99);
					if (t.CurrentBar == 6) t.TradeSignal(true, 99.5);
				};
				s.After = t =>
				{
					if (t.CurrentBar == 2) limitFromClose = t.activeTrades["Long"].EntryOrder();
					if (t.CurrentBar == 4) market = t.activeTrades["Short"].EntryOrder();
					if (t.CurrentBar == 6) limitAt = t.activeTrades["Long"].EntryOrder();
				};
			});
			Assert.Equal(OrderType.Limit, limitFromClose.OrderType);
			Assert.Equal(100.5, limitFromClose.LimitPrice);
			Assert.Equal(OrderType.Market, market.OrderType);
			Assert.Equal(OrderAction.SellShort, market.OrderAction);
			Assert.Equal(99.5, limitAt.LimitPrice);
		}

		[Fact]
		public void RangeEntriesOnBothSidesShareAnOcoSoOneFillCancelsTheOther()
		{
			IOrder shortEntry = null;
			// Both entries get the OCO prefix R, and two-sided trading lets long and short entries
			// work together.
			var strategy = Run(Closes(101, 101, 101, 101.5, 102.5, 102.5), t => { t.Managed = true; t.EntryOcoIDPrefix = "R"; t.AllowTwoSideTrade = true; }, t =>
			{
				if (t.CurrentBar != 2) return;
				// A long stop at 102 and a short stop at 99. Bar 4 rises past 102 and fills the
				// long, which must cancel the short.
				t.SubmitOrders(EEntryOrderType.StopMarket, true, 1, true, 102, double.NaN, double.NaN, double.NaN, 1);
				t.SubmitOrders(EEntryOrderType.StopMarket, true, 1, false, 99, double.NaN, double.NaN, double.NaN, 1);
				// The short entry is the last tracked trade; ntOrder is the order it wraps.
				shortEntry = ((FinalOrder)t.activeTrades.Values.Last().EntryOrder()).ntOrder;
			});
			Assert.Equal("Long 1@102", strategy.Fills());
			Assert.Equal("R[1]", shortEntry.Oco);
			Assert.Equal(OrderState.Cancelled, shortEntry.OrderState);

			// OCOSwitch: a close in the upper part of the range arms a long stop at its high
			Scripted armed = Run(Closes(101, 101, 101), null, t => { if (t.CurrentBar == 2) t.TradeSignal(t.OCOSwitch_StopEntry(101.5, 100) == MarketPosition.Long ? 1 : 0); });
			// The long stop is armed at 101.5, the high given to OCOSwitch_StopEntry.
			Assert.Equal(101.5, armed.longStopPrice);
			Assert.Equal(EEntryOrderType.StopMarket, armed.EntryOrderType);
		}

		[Theory]
		[InlineData("bias", "Short 1@101")]
		[InlineData("no reverse", "Long 1@100")]
		[InlineData("reverse", "Long 1@100 Close position 1@101 Short 1@101")]
		[InlineData("multiple entries", "Long_1 1@100 Long_2 1@101")]
		[InlineData("one signal a bar", "Long 1@100")]
		[InlineData("session", "Long 1@101")]
		public void SignalsPassTheFiltersOrNot(string filter, string fills)
		{
			// a long signal on bar 2, another signal on bar 4
			var strategy = Run(Closes(100, 100, 100, 100, 101, 101, 101), t =>
			{
				// A short bias drops the long signal on bar 2, and the short signal on bar 4 fills
				// at 101.
				if (filter == "bias") t.tradeBiasFilter = TradeBiasFilter.Short;
				// Without reversal, the short signal on bar 4 is ignored while long. With it, the
				// long is closed at 101 before the short.
				if (filter == "reverse") t.takeReverse = true;
				// A second long entry is allowed and is named Long_2, while the first becomes
				// Long_1.
				if (filter == "multiple entries") t.allowMultipleEntriesPerDirection = true;
				// The session begins at 09:34. It refuses the bar 2 signal and admits the bar 4
				// one, which fills at 101.
				if (filter == "session") { t.sessionStart1 = new TimeSpan(9, 34, 0); t.sessionEnd1 = new TimeSpan(10, 0, 0); }
			}, t =>
			{
				if (t.CurrentBar == 2)
				{
					t.TradeSignal(1);
					// The short signal on the same bar, after the update, is dropped.
					if (filter == "one signal a bar") { t.ProcessBarUpdate(); t.TradeSignal(-1); }
				}
				if (t.CurrentBar == 4) t.TradeSignal(filter == "multiple entries" || filter == "session" ? 1 : -1);
			});
			Assert.Equal(fills, strategy.Fills());
		}
	
		[Fact]
		public void AReversalOfTwoEntriesClosesThePositionOnceBeforeTheOldStopsCanFill()
		{
			// long 2 at 100 with stops at 98; the short signal's bar opens at 100.5 and falls through 98
			var strategy = Run(Closes(100, 100, 100, 100.5, 97.5), t => { t.takeReverse = true; t.qntTarget1 = 1; t.qntTarget2 = 1; t.stopLoss = 8; t.target1 = 40; t.target2 = 80; },
				t => { if (t.CurrentBar == 2) t.TradeSignal(1); if (t.CurrentBar == 3) t.TradeSignal(-1); });
			// Both long entries close in a single order of 2 at bar 4's open of 100.5, before the
			// 98 stops can fill as the bar falls. The two shorts then fill at the same price,
			// leaving short 2.
			Assert.Equal("Long1 1@100 Long2 1@100 Close position 2@100.5 Short1 1@100.5 Short2 1@100.5", strategy.Fills());
			Assert.Equal(MarketPosition.Short, strategy.Position.MarketPosition);
			Assert.Equal(2, strategy.Position.Quantity);
		}

		/// <summary>Three contracts entered long at 100 on bar 3: 8-tick stops and targets of 4, 8 and 12 ticks.</summary>
		static Action<Scripted> ThreeTargets = t =>
		{
			t.qntTarget1 = 1; t.qntTarget2 = 1; t.qntTarget3 = 1;
			// From an entry at 100, targets of 4, 8 and 12 ticks sit at 101, 102 and 103, and the
			// 8-tick stops sit at 98.
			t.target1 = 4; t.target2 = 8; t.target3 = 12; t.stopLoss = 8;
		};

		[Fact]
		public void StopLossAndTargetsCloseTheContractsOfTheirEntries()
		{
			// Bar 4 reaches 101 and fills the first target, for +1 point = 50. Bar 6 falls through
			// 98 and stops the other two, for −2 points = −100 each.
			var strategy = Run(Closes(100, 100, 100, 100.5, 101, 100, 97.5), ThreeTargets, t => { if (t.CurrentBar == 2) t.TradeSignal(1); });
			Assert.Equal("Long1 1@100 Long2 1@100 Long3 1@100 Profit target 1@101 Stop loss 1@98 Stop loss 1@98", strategy.Fills());
			Assert.Equal(new[] { 50.0, -100, -100 }, strategy.Performance.AllTrades.Select(x => x.ProfitCurrency));
			Assert.Equal(MarketPosition.Flat, strategy.Position.MarketPosition);
		}

		[Fact]
		public void TargetsAndStopsMoveAsAsked()
		{
			var strategy = Run(Closes(100, 100, 100, 100, 100, 100), ThreeTargets, t =>
			{
				if (t.CurrentBar == 2) t.TradeSignal(1);
				if (t.CurrentBar != 4) return;
				// SetTarget and ChangeTarget take prices. ChangeTargetTicks counts ticks from the
				// 100 entry, so 2 gives 100.5.
				t.SetTarget("Long1", 103);
				t.ChangeTargetTicks("Long2", 2);
				t.ChangeTarget("Long3", 104);
				t.MoveStop("Long1", 99, "test");
				t.SetStopPrice("Long2", 98.5, "tighter");
				t.SetStopPrice("Long3", 97, "looser");
				// Long3's stop ends at 97.5, the price of this last call.
				t.ChangeStopLoss("Long3", 97.5, "either way");
			});
			Func<string, OrderTracker> trade = name => strategy.activeTrades[name];
			Assert.Equal(new[] { 103, 100.5, 104 }, new[] { "Long1", "Long2", "Long3" }.Select(n => trade(n).targetOrder.LimitPrice));
			Assert.Equal(new[] { 99, 98.5, 97.5 }, new[] { "Long1", "Long2", "Long3" }.Select(n => trade(n).stopOrder.StopPrice));
		}

		[Theory]
		[InlineData("break-even", 100.25)]
		[InlineData("move to break-even", 100.5)]
		[InlineData("trailing", 100.25)]
		// ATR(3) on bar 4 is (0.5 + 0.5 + 1.5) / 3: the stop goes to 101 - 0.833, rounded to the tick
		[InlineData("ATR", 100.25)]
		public void StopAdjustersTightenTheStop(string adjuster, double stop)
		{
			// long at 100 on bar 3, a bar up to 101.25 (close 101) on bar 4
			var strategy = Run(Closes(100, 100, 100, 100, 101, 101), t =>
			{
				// A 40-tick stop starts 10 points away at 90, so only an adjuster can bring it
				// near 100.
				t.stopLoss = 40;
				// Four ticks of profit reach 101, and the stop moves to entry plus one tick,
				// 100.25.
				if (adjuster == "break-even") { t.beUse = true; t.beLevel = 4; t.beOffset = 1; }
				if (adjuster == "trailing") { t.useTrailingStop = true; t.profitFloor1 = 4; t.profitRisk1 = 4; }
				if (adjuster == "ATR") { t.atrStopEnabled = true; t.atrStop_period = 3; t.atrStop_numberOfAtrs = 1; }
			}, t =>
			{
				if (t.CurrentBar == 2) t.TradeSignal(1);
				// MoveToBreakEven with 2 puts the stop two ticks over the entry, 100.5.
				if (t.CurrentBar == 4 && adjuster == "move to break-even") t.MoveToBreakEven("", 2);
			});
			Assert.Equal(stop, strategy.activeTrades["Long"].stopOrder.StopPrice);
		}

		[Theory]
		[InlineData("exit one", "Long1 1@100 Long2 1@100 Exit long 1@100", MarketPosition.Long)]
		[InlineData("safe exit", "Long1 1@100 Long2 1@100 Exit long 1@100 Exit long 1@100", MarketPosition.Flat)]
		[InlineData("flat all", "Long1 1@100 Long2 1@100 Exit long 1@100 Exit long 1@100", MarketPosition.Flat)]
		[InlineData("end of day", "Long1 1@100 Long2 1@100 Exit long 1@100 Exit long 1@100", MarketPosition.Flat)]
		public void ExitsCloseWhatTheyMatch(string exit, string fills, MarketPosition position)
		{
			IOrder pending = null;
			// A second target quantity splits the entry into Long1 and Long2. The short limit at
			// 105 added on bar 3 never fills.
			var strategy = Run(Closes(100, 100, 100, 100, 100, 100, 100), t => { t.qntTarget2 = 1; t.liveUntilCancelled = true; }, t =>
			{
				if (t.CurrentBar == 2) t.TradeSignal(1);
				if (t.CurrentBar == 3) pending = t.self_EnterShortLimit(0, true, 1, 105, "Short pending");
				if (t.CurrentBar != 4) return;
				// Only Long1 is closed, so the position stays long.
				if (exit == "exit one") t.ExitMarket("Long1", "test");
				if (exit == "safe exit") t.SafeExitMarket("Long*", "test");
				if (exit == "flat all") t.FlatAll("test");
				// CheckEOD is called on bar 4 with a window from 09:00 to 09:32; both entries are
				// closed and the position ends flat.
				if (exit == "end of day") t.CheckEOD(new TimeSpan(9, 0, 0), new TimeSpan(9, 32, 0));
			});
			Assert.Equal(fills, strategy.Fills());
			Assert.Equal(position, strategy.Position.MarketPosition);
		}

		[Fact]
		public void CancelPendingOrdersCancelsTheMatchingWorkingEntries()
		{
			IOrder entry = null;
			var strategy = Run(Closes(100, 100, 100, 100, 100), t => t.liveUntilCancelled = true, t =>
			{
				// A long limit at 95 sits below every bar, so it never fills and stays pending.
				if (t.CurrentBar == 1) { t.TradeSignal(true, 95.0); }
				// Lo* matches the entry named Long, so its working order is cancelled.
				if (t.CurrentBar == 2) { entry = t.activeTrades["Long"].EntryOrder(); t.CancelPendingOrders("Lo*", "test"); }
			});
			Assert.Equal(OrderState.Cancelled, entry.OrderState);
			Assert.Equal("", strategy.Fills());
		}

		[Fact]
		public void ARejectedStopLossClosesThePositionAtMarket()
		{
			var strategy = Run(Closes(100, 100, 100, 100, 100), null, t =>
			{
				// A long stop at 101, above the 100 market, is set right after the signal. The
				// test expects the position closed at market as Exit long at 100.
				if (t.CurrentBar == 2) { t.TradeSignal(1); t.initialStopLoss = 101; }
			});
			Assert.Equal("Long 1@100 Exit long 1@100", strategy.Fills());
			Assert.Equal(MarketPosition.Flat, strategy.Position.MarketPosition);
		}
	
		/// <summary>
		/// Note is a string setting that nothing sets, so it stays null when the strategy starts.
		/// </summary>
		public class Noted : Scripted
		{
			public string Note { get; set; }
		}

		[Fact]
		public void AStrategyWithAnUnsetStringSettingStarts()
		{
			var strategy = Charts.Run<Noted>(Closes(100, 100, 100, 100), null, s => s.Rule = t => { if (t.CurrentBar == 2) t.TradeSignal(1); });
			Assert.Equal("Long 1@100", strategy.Fills());
		}

		[Fact]
		public void InRealTimeASafeExitMovesTheTargetThroughTheMarket()
		{
			// Only the last three bars arrive in real time, so the safe exit on bar 4 runs live.
			var run = Charts.Chart<Scripted>(Closes(100, 100, 100, 100, 100, 100), new NinjaTrader.Hosting.ChartSettings { RealtimeBars = 3 }, s =>
			{
				s.Setup = t => t.target1 = 20;
				s.Rule = t =>
				{
					if (t.CurrentBar == 2) t.TradeSignal(1);
					// a simulated stop-limit entry still waiting for its stop
					if (t.CurrentBar == 3) t.EnterMarket(MarketPosition.Long, EEntryOrderType.StopLimit, true, 2, 103, 102.5, double.NaN, 0, double.NaN, 1);
					if (t.CurrentBar == 4) t.SafeExitMarket("Long*", "test");
				};
			});
			var strategy = (Scripted)run.Run();
			// the target goes to 10 ticks under the close and fills on the next bar's open
			Assert.Equal("Long 1@100 Profit target 1@97.5", strategy.Fills());
		}
	}
}
