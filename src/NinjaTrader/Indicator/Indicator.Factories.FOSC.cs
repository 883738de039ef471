/*
 * Hands out one FOSC per input series and period for this host, reusing a cached instance when
 * both Period and EqualsInput match. An unlocked scan comes first. If it misses, a second scan
 * runs under a lock on the static foscShared, after the period has passed through its setter, and
 * a new FOSC is built only if that scan also misses.
 */
using System;
using System.Collections.Generic;
using NinjaTrader.Indicator;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Oscilador de estoque.
	/// </summary>
	public partial class Indicator : IndicatorBase
	{
		private static FOSC foscShared = new FOSC();
		private FOSC[] foscCache = null;

		public FOSC FOSC(int period)
		{
			return FOSC(Input, period);
		}

		public FOSC FOSC(Data.IDataSeries input, int period)
		{
			if (foscCache != null)
				for (int idx = 0; idx < foscCache.Length; idx++)
					if (foscCache[idx] != null && foscCache[idx].Period == period && foscCache[idx].EqualsInput(input))
						return foscCache[idx];
			lock (foscShared)
			{
				foscShared.Period = period;
				period = foscShared.Period;
				if (foscCache != null)
					for (int idx = 0; idx < foscCache.Length; idx++)
						if (foscCache[idx] != null && foscCache[idx].Period == period && foscCache[idx].EqualsInput(input))
							return foscCache[idx];
				FOSC indicator = new FOSC();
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

				// Building a longer copy and assigning it in one step means a reader outside the
				// lock sees either the old array or the new full one. For example, 2 entries
				// become 3, with the new FOSC last.
				FOSC[] tmp = new FOSC[foscCache == null ? 1 : foscCache.Length + 1];
				if (foscCache != null)
					foscCache.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				foscCache = tmp;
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
	/// Oscilador de estoque.
	/// </summary>
	public partial class Indicator : IndicatorBase
	{
	}
}
#endregion
