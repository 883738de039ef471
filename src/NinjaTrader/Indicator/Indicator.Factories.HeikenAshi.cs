using System;
using System.Collections.Generic;
using NinjaTrader.Indicator;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Renderiza barras alternativas no grafico, para suavizar as alteracoes de ticks no mercado.
	/// </summary> 
	public partial class Indicator : IndicatorBase
	{
		private static HeikenAshi heikenAshiShared = new HeikenAshi();
		private HeikenAshi[] heikenAshiCache = null;

		/// <summary>
		/// Parameterless form that uses this indicator's Input.
		/// </summary>
		public HeikenAshi HeikenAshi()
		{
			return HeikenAshi(Input);
		}

		/// <summary>
		/// The input is the only setting, so at most one indicator is cached for each series that
		/// EqualsInput tells apart.
		/// </summary>
		public HeikenAshi HeikenAshi(Data.IDataSeries input)
		{
			if (heikenAshiCache != null)
				for (int idx = 0; idx < heikenAshiCache.Length; idx++)
					if (heikenAshiCache[idx].EqualsInput(input))
						return heikenAshiCache[idx];

			// There are no settings to normalize, so the lock only serializes the recheck and the
			// creation.
			lock (heikenAshiShared)
			{
				if (heikenAshiCache != null)
					for (int idx = 0; idx < heikenAshiCache.Length; idx++)
						if (heikenAshiCache[idx] != null && heikenAshiCache[idx].EqualsInput(input))
							return heikenAshiCache[idx];

				HeikenAshi indicator = new HeikenAshi();
				{
					indicator.BarsRequired = BarsRequired;
					indicator.CalculateOnBarClose = CalculateOnBarClose;
					indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
					indicator.MaximumBarsLookBack = MaximumBarsLookBack;
					indicator.Input = input;
				}
				Indicators.Add(indicator);
				indicator.SetUp();

				// The old array stays unchanged for any reader that is still scanning it.
				HeikenAshi[] tmp = new HeikenAshi[heikenAshiCache == null ? 1 : heikenAshiCache.Length + 1];
				if (heikenAshiCache != null)
					heikenAshiCache.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				heikenAshiCache = tmp;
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
	/// Renderiza barras alternativas no grafico, para suavizar as alteracoes de ticks no mercado.
	/// </summary>
	public partial class Indicator : IndicatorBase
	{
	}
}
#endregion
