using System;
using System.Collections.Generic;
using NinjaTrader.Indicator;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Uma tendencia de alta e sinalizada quando a barra atual for acima da barra atual Low mais alta n pontos e fecha perto do chao da barra.
	/// </summary>
	public partial class Indicator : IndicatorBase
	{
		/// <summary>
		/// Shared by all instances. Setting Period on it also gives the normalized period used
		/// below.
		/// </summary>
		private static KeyReversalDown keyReversalDownShared = new KeyReversalDown();
		private KeyReversalDown[] keyReversalDownCache = null;

		public KeyReversalDown KeyReversalDown(int period)
		{
			return KeyReversalDown(Input, period);
		}

		/// <summary>
		/// Returns the KeyReversalDown already built for this period and series, or creates one
		/// that copies this indicator's bar settings.
		/// </summary>
		public KeyReversalDown KeyReversalDown(Data.IDataSeries input, int period)
		{
			if (keyReversalDownCache != null)
				for (int idx = 0; idx < keyReversalDownCache.Length; idx++)
					if (keyReversalDownCache[idx] != null && keyReversalDownCache[idx].Period == period && keyReversalDownCache[idx].EqualsInput(input))
						return keyReversalDownCache[idx];
			lock (keyReversalDownShared)
			{
				// The period is read back so that the cache key matches what the property holds.
				keyReversalDownShared.Period = period;
				period = keyReversalDownShared.Period;
				// The search is repeated because the unlocked one may have run while another
				// caller was adding an entry.
				if (keyReversalDownCache != null)
					for (int idx = 0; idx < keyReversalDownCache.Length; idx++)
						if (keyReversalDownCache[idx] != null && keyReversalDownCache[idx].Period == period && keyReversalDownCache[idx].EqualsInput(input))
							return keyReversalDownCache[idx];
				KeyReversalDown indicator = new KeyReversalDown();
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

				// The cache is replaced with a copy one slot longer rather than changed in place.
				KeyReversalDown[] tmp = new KeyReversalDown[keyReversalDownCache == null ? 1 : keyReversalDownCache.Length + 1];
				if (keyReversalDownCache != null)
					keyReversalDownCache.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				keyReversalDownCache = tmp;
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
	/// Uma tendencia de alta e sinalizada quando a barra atual for acima da barra atual Low mais alta n pontos e fecha perto do chao da barra.
	/// </summary>
	public partial class Indicator : IndicatorBase
	{
	}
}
#endregion
