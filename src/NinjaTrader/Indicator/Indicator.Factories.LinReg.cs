using System;
using System.Collections.Generic;
using NinjaTrader.Indicator;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Um grafico da regressao linear, que visa para fora o erro mais recente (entre o valor atual e a linha de tendencia).
	/// </summary>
	public abstract partial class Indicator : IndicatorBase
	{
		/// <summary>
		/// Only the lock and the period round trip use this shared instance.
		/// </summary>
		private static LinReg linRegShared = new LinReg();
		private LinReg[] linRegCache = null;

		public LinReg LinReg(int period)
		{
			return LinReg(Input, period);
		}

		/// <summary>
		/// Returns the LinReg cached for this period and series, or else builds, registers, sets up
		/// and caches one.
		/// </summary>
		public LinReg LinReg(Data.IDataSeries input, int period)
		{
			if (linRegCache != null)
				for (int idx = 0; idx < linRegCache.Length; idx++)
					if (linRegCache[idx] != null && linRegCache[idx].Period == period && linRegCache[idx].EqualsInput(input))
						return linRegCache[idx];

			lock (linRegShared)
			{
				// Reading the period back means a value the setter changes still matches on later
				// calls.
				linRegShared.Period = period;
				period = linRegShared.Period;

				if (linRegCache != null)
					for (int idx = 0; idx < linRegCache.Length; idx++)
						if (linRegCache[idx] != null && linRegCache[idx].Period == period && linRegCache[idx].EqualsInput(input))
							return linRegCache[idx];

				LinReg indicator = new LinReg();
				{
					indicator.BarsRequired = BarsRequired;
					indicator.CalculateOnBarClose = CalculateOnBarClose;
					indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
					indicator.MaximumBarsLookBack = MaximumBarsLookBack;
					indicator.Input = input;
					indicator.Period = period;
				}
				// Registered with Indicators and set up before it is published to the cache.
				Indicators.Add(indicator);
				indicator.SetUp();

				LinReg[] tmp = new LinReg[linRegCache == null ? 1 : linRegCache.Length + 1];
				if (linRegCache != null)
					linRegCache.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				linRegCache = tmp;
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
	/// Um grafico da regressao linear, que visa para fora o erro mais recente (entre o valor atual e a linha de tendencia).
	/// </summary>
	public abstract partial class Indicator : IndicatorBase
	{
	}
}
#endregion
