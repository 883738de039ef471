using System;
using System.Collections.Generic;
using NinjaTrader.Indicator;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Exponential Moving Average (EMA) is a type of Moving Average that is similar to a Simple Moving Average, except more weight is given to the latest data.
	/// </summary> 
	public abstract partial class Indicator : IndicatorBase
	{
		/// <summary>
		/// This is shared by every instance. The lock it provides is global, while emaCache belongs
		/// to each instance.
		/// </summary>
		private static EMA emaShared = new EMA();
		private EMA[] emaCache = null;

		public EMA EMA(int period)
		{
			return EMA(Input, period);
		}

		/// <summary>
		/// Returns the cached EMA when both the period and the input match. Otherwise it builds one
		/// that takes on this indicator's bar and lookback settings.
		/// </summary>
		public EMA EMA(Data.IDataSeries input, int period)
		{
			if (emaCache != null)
				for (int idx = 0; idx < emaCache.Length; idx++)
					if (emaCache[idx] != null && emaCache[idx].Period == period && emaCache[idx].EqualsInput(input))
						return emaCache[idx];

			lock (emaShared)
			{
				// The period goes through the setter and is read back, so the stored value is what
				// gets compared and assigned.
				emaShared.Period = period;
				period = emaShared.Period;

				if (emaCache != null)
					for (int idx = 0; idx < emaCache.Length; idx++)
						if (emaCache[idx] != null && emaCache[idx].Period == period && emaCache[idx].EqualsInput(input))
							return emaCache[idx];

				EMA indicator = new EMA();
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

				// On the first miss the array has length 1.
				EMA[] tmp = new EMA[emaCache == null ? 1 : emaCache.Length + 1];
				if (emaCache != null)
					emaCache.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				emaCache = tmp;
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
	/// Exponential Moving Average (EMA) is a type of Moving Average that is similar to a Simple Moving Average, except more weight is given to the latest data.
	/// </summary>
	public partial class Indicator : IndicatorBase
	{
	}
}
#endregion
