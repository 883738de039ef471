/*
 * Returns a MACD child indicator for an input series and fast, slow and smooth values, reusing a
 * cached instance when one matches. After an unlocked scan, the code locks the static macdShared,
 * passes each value through its setter, and scans again. Only if both scans miss does it create,
 * register, set up and append a new MACD.
 */
using System;
using System.Collections.Generic;
using NinjaTrader.Indicator;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// MACD e um popular momentum indicador.
	/// </summary> 
	public partial class Indicator : IndicatorBase
	{
		private static MACD macdShared = new MACD();
		private MACD[] macdCache = null;

		public MACD MACD(int fast, int slow, int smooth)
		{
			return MACD(Input, fast, slow, smooth);
		}

		public MACD MACD(Data.IDataSeries input, int fast, int slow, int smooth)
		{
			// A match needs Fast, Slow and Smooth each equal and EqualsInput true. Otherwise, a
			// new instance is made further down.
			if (macdCache != null)
				for (int idx = 0; idx < macdCache.Length; idx++)
					if (macdCache[idx] != null && macdCache[idx].Fast == fast && macdCache[idx].Slow == slow && macdCache[idx].Smooth == smooth && macdCache[idx].EqualsInput(input))
						return macdCache[idx];

			lock (macdShared)
			{
				// The values are read back from the prototype so that the comparison below and the
				// new indicator use what the setters stored.
				macdShared.Fast = fast;
				fast = macdShared.Fast;
				macdShared.Slow = slow;
				slow = macdShared.Slow;
				macdShared.Smooth = smooth;
				smooth = macdShared.Smooth;

				if (macdCache != null)
					for (int idx = 0; idx < macdCache.Length; idx++)
						if (macdCache[idx] != null && macdCache[idx].Fast == fast && macdCache[idx].Slow == slow && macdCache[idx].Smooth == smooth && macdCache[idx].EqualsInput(input))
							return macdCache[idx];

				MACD indicator = new MACD();
				{
					indicator.BarsRequired = BarsRequired;
					indicator.CalculateOnBarClose = CalculateOnBarClose;
					indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
					indicator.MaximumBarsLookBack = MaximumBarsLookBack;
					indicator.Input = input;
					indicator.Fast = fast;
					indicator.Slow = slow;
					indicator.Smooth = smooth;
				}
				Indicators.Add(indicator);
				indicator.SetUp();

				// For example, with 3 cached entries a 4-slot array is filled by CopyTo, and the
				// new MACD goes in index 3 before the reference is swapped.
				MACD[] tmp = new MACD[macdCache == null ? 1 : macdCache.Length + 1];
				if (macdCache != null)
					macdCache.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				macdCache = tmp;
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
	/// MACD e um popular momentum indicador.
	/// </summary>
	public partial class Indicator : IndicatorBase
	{
	}
}
#endregion
