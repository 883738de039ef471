/*
 * Supplies a LinRegIntercept child indicator for an input series and period, reusing this host's
 * cached instance when Period and EqualsInput match. The lookup is checked once without a lock and
 * again under the static lock, after the period has been normalized through the prototype's
 * setter. On a miss, the code builds a new instance from this host's settings, registers it, sets
 * it up, and appends it to the cache.
 */
using System;
using System.Collections.Generic;
using NinjaTrader.Indicator;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Modelo linear de dependencia de uma variavel y, numa variavel independente x.
	/// </summary>
	public abstract partial class Indicator : IndicatorBase
	{
		private static LinRegIntercept linRegInterceptShared = new LinRegIntercept();
		private LinRegIntercept[] linRegInterceptCache = null;

		public LinRegIntercept LinRegIntercept(int period)
		{
			return LinRegIntercept(Input, period);
		}

		public LinRegIntercept LinRegIntercept(Data.IDataSeries input, int period)
		{
			// On a hit, this fast path returns without taking the static lock.
			if (linRegInterceptCache != null)
				for (int idx = 0; idx < linRegInterceptCache.Length; idx++)
					if (linRegInterceptCache[idx] != null && linRegInterceptCache[idx].Period == period && linRegInterceptCache[idx].EqualsInput(input))
						return linRegInterceptCache[idx];

			// Because the lock object is static, creation is serialized across all hosts, even
			// though each host has its own cache.
			lock (linRegInterceptShared)
			{
				linRegInterceptShared.Period = period;
				period = linRegInterceptShared.Period;

				if (linRegInterceptCache != null)
					for (int idx = 0; idx < linRegInterceptCache.Length; idx++)
						if (linRegInterceptCache[idx] != null && linRegInterceptCache[idx].Period == period && linRegInterceptCache[idx].EqualsInput(input))
							return linRegInterceptCache[idx];

				LinRegIntercept indicator = new LinRegIntercept();
				{
					// The bar count, update timing and look-back settings are copied from this
					// host before SetUp runs.
					indicator.BarsRequired = BarsRequired;
					indicator.CalculateOnBarClose = CalculateOnBarClose;
					indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
					indicator.MaximumBarsLookBack = MaximumBarsLookBack;
					indicator.Input = input;
					indicator.Period = period;
				}
				Indicators.Add(indicator);
				indicator.SetUp();

				// For example, a null cache becomes a one-element array, and a cache of 4 becomes
				// 5, with the new entry at index 4.
				LinRegIntercept[] tmp = new LinRegIntercept[linRegInterceptCache == null ? 1 : linRegInterceptCache.Length + 1];
				if (linRegInterceptCache != null)
					linRegInterceptCache.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				linRegInterceptCache = tmp;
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
	/// Modelo linear de dependencia de uma variavel y, numa variavel independente x.
	/// </summary>
	public abstract partial class Indicator : IndicatorBase
	{
	}
}
#endregion
