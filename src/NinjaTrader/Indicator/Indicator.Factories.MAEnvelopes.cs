using NinjaTrader.Indicator;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Um indicador onde o preco de mercado e filtrado com uma media movel exponencial (EMA) um percentual acima e abaixo a partir desta media.
	/// </summary>
	public partial class Indicator : IndicatorBase
	{
		/// <summary>
		/// Uses this indicator's own Input as the series. envelopePercentage, mAType and period are
		/// passed on unchanged and in the same order.
		/// </summary>
		public MAEnvelopes GetMAEnvelopes(double envelopePercentage, int mAType, int period)
		{
			return GetMAEnvelopes(Input, envelopePercentage, mAType, period);
		}
	}
}
#region NinjaScript generated code. Neither change nor remove.
// This namespace holds all indicators and is required. Do not change it.
namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Um indicador onde o preco de mercado e filtrado com uma media movel exponencial (EMA) um percentual acima e abaixo a partir desta media.
	/// </summary>
	public partial class Indicator : IndicatorBase
	{
	}
}
#endregion
