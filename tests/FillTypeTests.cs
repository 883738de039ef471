/*
 * Runs a strategy that submits unmanaged buy orders on chosen bars over three one-minute bars,
 * then checks how the default fill type treats them. A limit that the next bar's low only touches
 * keeps working. A limit that the low trades through fills at its price. A stop that the next bar
 * opens above fills at that open.
 */
using System;
using System.Collections.Generic;
using NinjaTrader.Cbi;
using NinjaTrader.Strategy;
using Xunit;

public class FillTypeTests
{
	/// <summary>Submits the orders a test gives it on the bars it names, unmanaged.</summary>
	class OrderProbe : NinjaTrader.Strategy.Strategy
	{
		/// <summary>
		/// Each pair holds a bar index and a call that submits one order. OnBarUpdate runs every
		/// pair whose index equals CurrentBar, in list order, and keeps the returned orders.
		/// </summary>
		public readonly List<Tuple<int, Func<OrderProbe, IOrder>>> Submits = new List<Tuple<int, Func<OrderProbe, IOrder>>>();
		public readonly List<IOrder> Orders = new List<IOrder>();
		protected override void OnBarUpdate()
		{
			foreach (var submit in Submits)
				if (submit.Item1 == CurrentBar) Orders.Add(submit.Item2(this));
		}
	}

	[Fact]
	public void LimitFillsOnlyWhenTheNextBarTradesThroughItAndStopFillsAtTheOpenOnAGap()
	{
		var bars = Charts.Minutes(new DateTime(2026, 12, 1, 9, 30, 0),
			new double[] { 100, 101, 99, 100, 10 },
			new double[] { 100, 100.5, 99.25, 100, 10 },
			new double[] { 102, 103, 101.5, 102.5, 10 });
		OrderProbe probe = Charts.Run<OrderProbe>(bars, null, p =>
		{
			p.Submits.Add(Tuple.Create(0, (Func<OrderProbe, IOrder>)(s => s.SubmitOrder(0, OrderAction.Buy, OrderType.Limit, 1, 99.25, double.NaN, "", "at the low"))));
			p.Submits.Add(Tuple.Create(0, (Func<OrderProbe, IOrder>)(s => s.SubmitOrder(0, OrderAction.Buy, OrderType.Limit, 1, 99.5, double.NaN, "", "through"))));
			p.Submits.Add(Tuple.Create(1, (Func<OrderProbe, IOrder>)(s => s.SubmitOrder(0, OrderAction.Buy, OrderType.Stop, 1, double.NaN, 101, "", "stop over the close"))));
		});

		// Orders holds them in submission order: the two limits from bar 0, then the stop from bar
		// 1.
		IOrder atLow = probe.Orders[0], through = probe.Orders[1], stop = probe.Orders[2];
		Assert.IsType<DefaultFillType>(probe.FillType);
		Assert.Equal(OrderState.Working, atLow.OrderState);
		Assert.Equal(99.5, through.AvgFillPrice);
		Assert.Equal(OrderState.Filled, stop.OrderState);
		// Bar 2 opens at 102, above the 101 stop, so the stop fills at that open and not at its
		// own price.
		Assert.Equal(102, stop.AvgFillPrice);
		Assert.Equal(2, probe.Position.Quantity);
	}
}
