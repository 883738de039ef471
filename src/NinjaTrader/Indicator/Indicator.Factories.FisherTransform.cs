using System;
using System.Collections.Generic;
using NinjaTrader.Indicator;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// O calculo do Dr. Fisher Transform distribui os precos para que eles formem uma normal ou distribuicao em forma de sino (Gaussian).
	/// </summary>
	public abstract partial class Indicator : IndicatorBase
	{
		/// <summary>
		/// This is shared across all instances, so creating any FisherTransform waits on the same
		/// lock.
		/// </summary>
		private static FisherTransform fisherTransformShared = new FisherTransform();
		private FisherTransform[] fisherTransformCache = null;

		public FisherTransform FisherTransform(int period)
		{
			return FisherTransform(Input, period);
		}

		/// <summary>
		/// A match needs the same period and EqualsInput on the series. A different series with the
		/// same period gets its own indicator.
		/// </summary>
		public FisherTransform FisherTransform(Data.IDataSeries input, int period)
		{
			if (fisherTransformCache != null)
				for (int idx = 0; idx < fisherTransformCache.Length; idx++)
					if (fisherTransformCache[idx] != null && fisherTransformCache[idx].Period == period && fisherTransformCache[idx].EqualsInput(input))
						return fisherTransformCache[idx];
			// The unlocked search above can miss an entry that another caller is adding. The
			// search is therefore repeated here before anything is built.
			lock (fisherTransformShared)
			{
				fisherTransformShared.Period = period;
				period = fisherTransformShared.Period;
				if (fisherTransformCache != null)
					for (int idx = 0; idx < fisherTransformCache.Length; idx++)
						if (fisherTransformCache[idx] != null && fisherTransformCache[idx].Period == period && fisherTransformCache[idx].EqualsInput(input))
							return fisherTransformCache[idx];
				FisherTransform indicator = new FisherTransform();
				{
					// These are copied from the host, so the child uses the same bar requirement,
					// close mode and lookback limit.
					indicator.BarsRequired = BarsRequired;
					indicator.CalculateOnBarClose = CalculateOnBarClose;
					indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
					indicator.MaximumBarsLookBack = MaximumBarsLookBack;
					indicator.Input = input;
					indicator.Period = period;
				}
				Indicators.Add(indicator);
				indicator.SetUp();

				// The new array is completely filled before it is assigned, so the unlocked search
				// never meets an empty last slot.
				FisherTransform[] tmp = new FisherTransform[fisherTransformCache == null ? 1 : fisherTransformCache.Length + 1];
				if (fisherTransformCache != null)
					fisherTransformCache.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				fisherTransformCache = tmp;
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
	/// O calculo do Dr. Fisher Transform distribui os precos para que eles formem uma normal ou distribuicao em forma de sino (Gaussian).
	/// </summary>
	public abstract partial class Indicator : IndicatorBase
	{
	}
}
#endregion
