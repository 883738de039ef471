using System;
using NinjaTrader.Strategy;

/// <summary>
/// The example strategy: two contracts with an 8-tick stop and targets of 8 and 16 ticks, long when
/// a bar closes above the highs of the two bars before it, short when it closes below their lows;
/// its fills, stops and targets are drawn on the chart.
/// </summary>
public class ExampleStrategy : FinalStrategy
{
	protected override void Initialize()
	{
		qntTarget1 = 1;
		qntTarget2 = 1;
		stopLoss = 8;
		target1 = 8;
		target2 = 16;
		drawStops = true;
		drawStopsLines_enableDrawExecutions = true;
		EnableCanvas();
	}

	protected override void OnBarUpdate()
	{
		if (CurrentBar >= 2)
		{
			if (Close[0] > Math.Max(High[1], High[2]))
				TradeSignal(1);
			else if (Close[0] < Math.Min(Low[1], Low[2]))
				TradeSignal(-1);
		}
		ProcessBarUpdate();
	}
}
