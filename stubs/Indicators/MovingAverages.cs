// Stand-in for the host's built-in moving averages and ATR, the ones this project reads values from
// (FinalStrategy.getMA, the ATR stop). Textbook definitions, written here; not the host's code.
using System;
using System.Drawing;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;

namespace NinjaTrader.Indicator
{
	/// <summary>The plain parts of a one-plot study with a period.</summary>
	public abstract class PeriodStudy : Indicator
	{
		int period = 14;
		public int Period { get { return period; } set { period = Math.Max(1, value); } }
		protected override void Initialize() { Add(new Plot(Color.Orange, GetType().Name)); Overlay = true; }

		/// <summary>Weighted average of the last n values of a series, weights n (newest) down to 1.</summary>
		protected static double Weighted(IDataSeries series, int n, int count)
		{
			n = Math.Min(n, count);
			double sum = 0, weights = 0;
			for (int i = 0; i < n; i++) { sum += (n - i) * series[i]; weights += n - i; }
			return sum / weights;
		}
	}

	/// <summary>Simple moving average: the mean of the last Period values.</summary>
	public class SMA : PeriodStudy
	{
		protected override void OnBarUpdate()
		{
			int n = Math.Min(Period, CurrentBar + 1);
			double sum = 0;
			for (int i = 0; i < n; i++) sum += Input[i];
			Value.Set(sum / n);
		}
	}

	/// <summary>Exponential moving average, factor 2 / (Period + 1), seeded with the first value.</summary>
	public class EMA : PeriodStudy
	{
		protected override void OnBarUpdate()
		{
			double k = 2.0 / (Period + 1);
			Value.Set(CurrentBar == 0 ? Input[0] : k * Input[0] + (1 - k) * Value[1]);
		}
	}

	/// <summary>Linearly weighted moving average.</summary>
	public class WMA : PeriodStudy
	{
		protected override void OnBarUpdate() { Value.Set(Weighted(Input, Period, CurrentBar + 1)); }
	}

	/// <summary>Hull moving average: WMA over sqrt(Period) of 2 * WMA(Period / 2) - WMA(Period).</summary>
	public class HMA : PeriodStudy
	{
		DataSeries diff;
		protected override void Initialize() { base.Initialize(); diff = new DataSeries(this); }
		protected override void OnBarUpdate()
		{
			diff.Set(2 * Weighted(Input, Math.Max(1, Period / 2), CurrentBar + 1) - Weighted(Input, Period, CurrentBar + 1));
			Value.Set(Weighted(diff, Math.Max(1, (int)Math.Sqrt(Period)), CurrentBar + 1));
		}
	}

	/// <summary>Linear regression: the value at the newest bar of the least-squares line over Period values.</summary>
	public class LinReg : PeriodStudy
	{
		protected override void OnBarUpdate()
		{
			int n = Math.Min(Period, CurrentBar + 1);
			double sx = 0, sy = 0, sxx = 0, sxy = 0;
			for (int i = 0; i < n; i++)
			{
				double x = n - 1 - i, y = Input[i];
				sx += x; sy += y; sxx += x * x; sxy += x * y;
			}
			double d = n * sxx - sx * sx;
			double slope = d == 0 ? 0 : (n * sxy - sx * sy) / d;
			Value.Set((sy - slope * sx) / n + slope * (n - 1));
		}
	}

	/// <summary>Average true range, Wilder's smoothing over Period bars.</summary>
	public class ATR : PeriodStudy
	{
		protected override void Initialize() { base.Initialize(); Overlay = false; }
		protected override void OnBarUpdate()
		{
			double range = High[0] - Low[0];
			if (CurrentBar == 0) { Value.Set(range); return; }
			double trueRange = Math.Max(range, Math.Max(Math.Abs(High[0] - Close[1]), Math.Abs(Low[0] - Close[1])));
			int n = Math.Min(Period, CurrentBar + 1);
			Value.Set(((n - 1) * Value[1] + trueRange) / n);
		}
	}
}
