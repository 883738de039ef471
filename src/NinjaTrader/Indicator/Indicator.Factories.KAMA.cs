/*
 * Returns a KAMA child indicator keyed by input series, fast, period and slow, creating one only
 * when this host's cache holds no match. A lock-free scan handles hits. A miss takes the lock on
 * kamaShared, normalizes the three values through its setters, and scans again. Only then does it
 * build, register, set up and append a new instance.
 */
using System;
using System.Collections.Generic;
using NinjaTrader.Indicator;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Kaufman's Adaptive Moving Average (KAMA).
	/// </summary>
	public abstract partial class Indicator : IndicatorBase
	{
		/// <summary>
		/// Serves as the lock object and settings normalizer for KAMA.
		/// </summary>
		private static KAMA kamaShared = new KAMA();
		/// <summary>
		/// An entry matches only when Fast, Period and Slow are all equal and EqualsInput is true.
		/// The first match in array order wins.
		/// </summary>
		private KAMA[] kamaCache = null;

		public KAMA KAMA(int fast, int period, int slow)
		{
			return KAMA(Input, fast, period, slow);
		}

		public KAMA KAMA(Data.IDataSeries input, int fast, int period, int slow)
		{
			if (kamaCache != null)
				for (int idx = 0; idx < kamaCache.Length; idx++)
					if (kamaCache[idx] != null && kamaCache[idx].Fast == fast && kamaCache[idx].Period == period && kamaCache[idx].Slow == slow && kamaCache[idx].EqualsInput(input))
						return kamaCache[idx];

			lock (kamaShared)
			{
				// Each argument is set on the prototype and read back in turn, so later
				// comparisons use the stored values rather than the raw arguments.
				kamaShared.Fast = fast;
				fast = kamaShared.Fast;
				kamaShared.Period = period;
				period = kamaShared.Period;
				kamaShared.Slow = slow;
				slow = kamaShared.Slow;

				if (kamaCache != null)
					for (int idx = 0; idx < kamaCache.Length; idx++)
						if (kamaCache[idx] != null && kamaCache[idx].Fast == fast && kamaCache[idx].Period == period && kamaCache[idx].Slow == slow && kamaCache[idx].EqualsInput(input))
							return kamaCache[idx];

				KAMA indicator = new KAMA();
				{
					indicator.BarsRequired = BarsRequired;
					indicator.CalculateOnBarClose = CalculateOnBarClose;
					indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
					indicator.MaximumBarsLookBack = MaximumBarsLookBack;
					indicator.Input = input;
					indicator.Fast = fast;
					indicator.Period = period;
					indicator.Slow = slow;
				}
				// The new KAMA enters the cache only after Indicators.Add and SetUp have both
				// returned.
				Indicators.Add(indicator);
				indicator.SetUp();

				KAMA[] tmp = new KAMA[kamaCache == null ? 1 : kamaCache.Length + 1];
				if (kamaCache != null)
					kamaCache.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				kamaCache = tmp;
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
	/// Kaufman's Adaptive Moving Average (KAMA).
	/// </summary>
	public abstract partial class Indicator : IndicatorBase
	{
	}
}
#endregion
