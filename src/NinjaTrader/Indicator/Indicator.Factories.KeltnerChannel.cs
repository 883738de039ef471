using System;
using System.Collections.Generic;
using NinjaTrader.Indicator;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// O canal de Keltner foi um dos primeiros canais de envelope que foram usados pelos traders. Ele comeca com a media de n dias (denotado MA) de um mercado e estabelece dois limites, um acima e um abaixo dessa media.
	/// </summary>
	public abstract partial class Indicator : IndicatorBase
	{
		/// <summary>
		/// Shared by all instances, this serves as the lock and as the normalizer for both
		/// settings.
		/// </summary>
		private static KeltnerChannel keltnerChannelShared = new KeltnerChannel();
		private KeltnerChannel[] keltnerChannelCache = null;

		/// <summary>
		/// offsetMultiplier comes before period, and the series is taken from Input.
		/// </summary>
		public KeltnerChannel KeltnerChannel(double offsetMultiplier, int period)
		{
			return KeltnerChannel(Input, offsetMultiplier, period);
		}

		public KeltnerChannel KeltnerChannel(Data.IDataSeries input, double offsetMultiplier, int period)
		{
			// double.Epsilon is the smallest positive double, about 4.9e-324, so this test in
			// effect requires equal values. For example, 1.5 and 1.5000001 produce two separate
			// channels.
			if (keltnerChannelCache != null)
				for (int idx = 0; idx < keltnerChannelCache.Length; idx++)
					if (keltnerChannelCache[idx] != null && Math.Abs(keltnerChannelCache[idx].OffsetMultiplier - offsetMultiplier) <= double.Epsilon && keltnerChannelCache[idx].Period == period && keltnerChannelCache[idx].EqualsInput(input))
						return keltnerChannelCache[idx];

			lock (keltnerChannelShared)
			{
				// The multiplier is read back through the setter, so the comparison and the new
				// channel both use the stored double.
				keltnerChannelShared.OffsetMultiplier = offsetMultiplier;
				offsetMultiplier = keltnerChannelShared.OffsetMultiplier;
				keltnerChannelShared.Period = period;
				period = keltnerChannelShared.Period;

				// This is the same near-exact test as above, repeated under the lock.
				if (keltnerChannelCache != null)
					for (int idx = 0; idx < keltnerChannelCache.Length; idx++)
						if (keltnerChannelCache[idx] != null && Math.Abs(keltnerChannelCache[idx].OffsetMultiplier - offsetMultiplier) <= double.Epsilon && keltnerChannelCache[idx].Period == period && keltnerChannelCache[idx].EqualsInput(input))
							return keltnerChannelCache[idx];

				KeltnerChannel indicator = new KeltnerChannel();
				{
					indicator.BarsRequired = BarsRequired;
					indicator.CalculateOnBarClose = CalculateOnBarClose;
					indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
					indicator.MaximumBarsLookBack = MaximumBarsLookBack;
					indicator.Input = input;
					indicator.OffsetMultiplier = offsetMultiplier;
					indicator.Period = period;
				}
				Indicators.Add(indicator);
				indicator.SetUp();

				KeltnerChannel[] tmp = new KeltnerChannel[keltnerChannelCache == null ? 1 : keltnerChannelCache.Length + 1];
				if (keltnerChannelCache != null)
					keltnerChannelCache.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				keltnerChannelCache = tmp;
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
	/// O canal de Keltner foi um dos primeiros canais de envelope que foram usados pelos traders. Ele comeca com a media de n dias (denotado MA) de um mercado e estabelece dois limites, um acima e um abaixo dessa media.
	/// </summary>
	public abstract partial class Indicator : IndicatorBase
	{
	}
}
#endregion
