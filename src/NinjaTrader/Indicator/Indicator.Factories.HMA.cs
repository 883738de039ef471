using System;
using System.Collections.Generic;
using NinjaTrader.Indicator;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Hull Moving Average (HMA) e um eficiente e rapido indicador de tendencia.
	/// </summary>
	public abstract partial class Indicator : IndicatorBase
	{
		/// <summary>
		/// Serves as the global lock for HMA creation and as the normalizer for its period.
		/// </summary>
		private static HMA hmaShared = new HMA();
		private HMA[] hmaCache = null;

		public HMA HMA(int period)
		{
			return HMA(Input, period);
		}

		/// <summary>
		/// Returns the existing HMA for the same period and series, or builds and caches a new one.
		/// </summary>
		public HMA HMA(Data.IDataSeries input, int period)
		{
			if (hmaCache != null)
				for (int idx = 0; idx < hmaCache.Length; idx++)
					if (hmaCache[idx] != null && hmaCache[idx].Period == period && hmaCache[idx].EqualsInput(input))
						return hmaCache[idx];

			lock (hmaShared)
			{
				// Comparing against the read-back value stops a setter-adjusted period from
				// producing a second indicator.
				hmaShared.Period = period;
				period = hmaShared.Period;

				if (hmaCache != null)
					for (int idx = 0; idx < hmaCache.Length; idx++)
						if (hmaCache[idx] != null && hmaCache[idx].Period == period && hmaCache[idx].EqualsInput(input))
							return hmaCache[idx];

				HMA indicator = new HMA();
				{
					indicator.BarsRequired = BarsRequired;
					indicator.CalculateOnBarClose = CalculateOnBarClose;
					indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
					indicator.MaximumBarsLookBack = MaximumBarsLookBack;
					indicator.Input = input;
					indicator.Period = period;
				}
				Indicators.Add(indicator);
				indicator.SetUp();

				// A new array one slot longer is built and then swapped in.
				HMA[] tmp = new HMA[hmaCache == null ? 1 : hmaCache.Length + 1];
				if (hmaCache != null)
					hmaCache.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				hmaCache = tmp;
				return indicator;
			}
		}
	}
}
#region NinjaScript generated code. Neither change nor remove.
// This namespace holds all indicators and is required. Do not change it.
namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Hull Moving Average (HMA) e um eficiente e rapido indicador de tendencia.
	/// </summary>
	public abstract partial class Indicator : IndicatorBase
	{
	}
}
#endregion
