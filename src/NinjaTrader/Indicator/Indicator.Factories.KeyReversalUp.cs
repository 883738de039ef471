using System;
using System.Collections.Generic;
using NinjaTrader.Indicator;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Uma tendencia de alta e sinalizada quando a barra atual mais alta for abaixo da atual barra mais alta n pontos e fecha perto do topo da barra.
	/// </summary> 
	public partial class Indicator : IndicatorBase
	{
		/// <summary>
		/// Serves as the shared lock and period normalizer for KeyReversalUp.
		/// </summary>
		private static KeyReversalUp keyReversalUpShared = new KeyReversalUp();
		private KeyReversalUp[] keyReversalUpCache = null;

		public KeyReversalUp KeyReversalUp(int period)
		{
			return KeyReversalUp(Input, period);
		}

		/// <summary>
		/// Matching is on the period plus EqualsInput. The same period on a different series makes
		/// a new indicator.
		/// </summary>
		public KeyReversalUp KeyReversalUp(Data.IDataSeries input, int period)
		{
			if (keyReversalUpCache != null)
				for (int idx = 0; idx < keyReversalUpCache.Length; idx++)
					if (keyReversalUpCache[idx] != null && keyReversalUpCache[idx].Period == period && keyReversalUpCache[idx].EqualsInput(input))
						return keyReversalUpCache[idx];

			lock (keyReversalUpShared)
			{
				// The argument is overwritten with the stored period before it is compared or
				// assigned.
				keyReversalUpShared.Period = period;
				period = keyReversalUpShared.Period;

				// This recheck under the lock stops two callers from each building the same
				// indicator.
				if (keyReversalUpCache != null)
					for (int idx = 0; idx < keyReversalUpCache.Length; idx++)
						if (keyReversalUpCache[idx] != null && keyReversalUpCache[idx].Period == period && keyReversalUpCache[idx].EqualsInput(input))
							return keyReversalUpCache[idx];

				KeyReversalUp indicator = new KeyReversalUp();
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

				// Copy-on-write keeps the lock-free search above from reading a half-built array.
				KeyReversalUp[] tmp = new KeyReversalUp[keyReversalUpCache == null ? 1 : keyReversalUpCache.Length + 1];
				if (keyReversalUpCache != null)
					keyReversalUpCache.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				keyReversalUpCache = tmp;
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
	/// Uma tendencia de alta e sinalizada quando a barra atual mais alta for abaixo da atual barra mais alta n pontos e fecha perto do topo da barra.
	/// </summary>
	public partial class Indicator : IndicatorBase
	{
	}
}
#endregion
