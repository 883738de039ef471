using System;
using System.Collections.Generic;
using NinjaTrader.Indicator;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Vai retornar somente o parametro SLOPE, tambem conhecido como o ângulo da variável dependente.
	/// </summary> 
	public abstract partial class Indicator : IndicatorBase
	{
		/// <summary>
		/// Shared lock and period normalizer for LinRegSlope.
		/// </summary>
		private static LinRegSlope linRegSlopeShared = new LinRegSlope();
		private LinRegSlope[] linRegSlopeCache = null;

		public LinRegSlope LinRegSlope(int period)
		{
			return LinRegSlope(Input, period);
		}

		/// <summary>
		/// Returns the LinRegSlope cached for this period and series, or builds one with this
		/// indicator's bar and lookback settings.
		/// </summary>
		public LinRegSlope LinRegSlope(Data.IDataSeries input, int period)
		{
			if (linRegSlopeCache != null)
				for (int idx = 0; idx < linRegSlopeCache.Length; idx++)
					if (linRegSlopeCache[idx] != null && linRegSlopeCache[idx].Period == period && linRegSlopeCache[idx].EqualsInput(input))
						return linRegSlopeCache[idx];

			lock (linRegSlopeShared)
			{
				// The period is set and read back so that the key compared below is the stored
				// value.
				linRegSlopeShared.Period = period;
				period = linRegSlopeShared.Period;

				// Searched again under the lock, since the unlocked pass may be out of date.
				if (linRegSlopeCache != null)
					for (int idx = 0; idx < linRegSlopeCache.Length; idx++)
						if (linRegSlopeCache[idx] != null && linRegSlopeCache[idx].Period == period && linRegSlopeCache[idx].EqualsInput(input))
							return linRegSlopeCache[idx];

				LinRegSlope indicator = new LinRegSlope();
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

				// The last slot receives the new indicator after all earlier entries have been
				// copied.
				LinRegSlope[] tmp = new LinRegSlope[linRegSlopeCache == null ? 1 : linRegSlopeCache.Length + 1];
				if (linRegSlopeCache != null)
					linRegSlopeCache.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				linRegSlopeCache = tmp;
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
	/// Vai retornar somente o parametro SLOPE, tambem conhecido como o ângulo da variável dependente.
	/// </summary>
	public abstract partial class Indicator : IndicatorBase
	{
	}
}
#endregion
