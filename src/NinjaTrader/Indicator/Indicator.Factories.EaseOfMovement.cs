/*
 * Returns an EaseOfMovement child indicator for an input series, smoothing and volume divisor,
 * reusing a cached one when a match exists and building one otherwise. A scan of this host's cache
 * runs first without a lock. A second scan runs under a lock on the static prototype, after the
 * arguments have passed through its setters. A new instance takes this host's bar settings, is
 * added to Indicators, gets SetUp, and is appended to the cache.
 */
using System;
using System.Collections.Generic;
using NinjaTrader.Indicator;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// This indicator is used to determine the ease of a security to move.
	/// </summary>
	public abstract partial class Indicator : IndicatorBase
	{
		/// <summary>
		/// Static, so this one object is the lock and the value normalizer for every host instance,
		/// while each host keeps its own cache.
		/// </summary>
		private static EaseOfMovement easeOfMovementShared = new EaseOfMovement();
		/// <summary>
		/// Each host has its own cache. It is replaced by a longer copy rather than edited in
		/// place, so an unlocked scan always walks a complete array.
		/// </summary>
		private EaseOfMovement[] easeOfMovementCache = null;

		public EaseOfMovement EaseOfMovement(int smoothing, int volumeDivisor)
		{
			return EaseOfMovement(Input, smoothing, volumeDivisor);
		}
		public EaseOfMovement EaseOfMovement(Data.IDataSeries input, int smoothing, int volumeDivisor)
		{
			if (easeOfMovementCache != null)
				for (int idx = 0; idx < easeOfMovementCache.Length; idx++)
					if (easeOfMovementCache[idx] != null && easeOfMovementCache[idx].Smoothing == smoothing && easeOfMovementCache[idx].VolumeDivisor == volumeDivisor && easeOfMovementCache[idx].EqualsInput(input))
						return easeOfMovementCache[idx];
			 // This second scan, inside the lock, catches an instance another thread added after
			 // the first scan missed, so equal settings are not built twice.
			 lock (easeOfMovementShared) 
			{
				// Each value is set on the prototype and read back, so the cache comparison and
				// the new indicator both use the value as the setter stores it.
				easeOfMovementShared.Smoothing = smoothing;
				smoothing = easeOfMovementShared.Smoothing;
				easeOfMovementShared.VolumeDivisor = volumeDivisor;
				volumeDivisor = easeOfMovementShared.VolumeDivisor;
				if (easeOfMovementCache != null)
					for (int idx = 0; idx < easeOfMovementCache.Length; idx++)
						if (easeOfMovementCache[idx] != null && easeOfMovementCache[idx].Smoothing == smoothing && easeOfMovementCache[idx].VolumeDivisor == volumeDivisor && easeOfMovementCache[idx].EqualsInput(input))
							return easeOfMovementCache[idx];
				EaseOfMovement indicator = new EaseOfMovement();
				{
					indicator.BarsRequired = BarsRequired;
					indicator.CalculateOnBarClose = CalculateOnBarClose;
					indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
					indicator.MaximumBarsLookBack = MaximumBarsLookBack;
					indicator.Input = input;
					indicator.Smoothing = smoothing;
					indicator.VolumeDivisor = volumeDivisor;
				}
				Indicators.Add(indicator);
				indicator.SetUp();

				// A null cache gives a one-slot array. A cache of 2 gives length 3, with the new
				// indicator at index 2.
				EaseOfMovement[] tmp = new EaseOfMovement[easeOfMovementCache == null ? 1 : easeOfMovementCache.Length + 1];
				if (easeOfMovementCache != null)
					easeOfMovementCache.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				easeOfMovementCache = tmp;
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
	/// This indicator is used to determine the ease of a security to move.
	/// </summary>
	public abstract partial class Indicator : IndicatorBase
	{
	}
}
#endregion
