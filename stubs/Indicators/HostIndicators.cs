// Stand-in for the host's built-in indicators that the cached factories name: each keeps the
// settings the factories set and read back, and computes nothing. Not the host's code.
using NinjaTrader.Data;
using NinjaTrader.Cbi;

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Each class only holds the inputs that callers set and read back, with no OnBarUpdate or
	/// plots, whereas the host's indicators compute their values bar by bar. These auto-properties
	/// also start at 0 or false and accept any value, while the host's indicators set their own
	/// defaults and keep periods at least 1.
	/// </summary>
	public class CCI : Indicator
	{
		public int Period { get; set; }
	}

	public class ChaikinMoneyFlow : Indicator
	{
		public int Period { get; set; }
	}

	public class ChaikinOscillator : Indicator
	{
		public int Fast { get; set; }
		public int Slow { get; set; }
	}

	public class ChaikinVolatility : Indicator
	{
		public int Period { get; set; }
	}

	public class CMO : Indicator
	{
		public int Period { get; set; }
	}

	public class ConstantLines : Indicator
	{
		public double Line1Value { get; set; }
		public double Line2Value { get; set; }
		public double Line3Value { get; set; }
		public double Line4Value { get; set; }
	}

	public class CurrentDayOHL : Indicator
	{
	}

	public class CustomPlotSample : Indicator
	{
	}

	public class Darvas : Indicator
	{
	}

	public class DEMA : Indicator
	{
		public int Period { get; set; }
	}

	public class DM : Indicator
	{
		public int Period { get; set; }
	}

	public class DMI : Indicator
	{
		public int Period { get; set; }
	}

	public class DMIndex : Indicator
	{
		public int Smooth { get; set; }
	}

	public class DonchianChannel : Indicator
	{
		public int Period { get; set; }
	}

	public class DoubleStochastics : Indicator
	{
		public int Period { get; set; }
	}

	public class MAEnvelopes : Indicator
	{
		public double EnvelopePercentage { get; set; }
		public int MAType { get; set; }
		public int Period { get; set; }
	}

	public class MAMA : Indicator
	{
		public double FastLimit { get; set; }
		public double SlowLimit { get; set; }
	}

	public class MAX : Indicator
	{
		public int Period { get; set; }
	}

	public class MFI : Indicator
	{
		public int Period { get; set; }
	}

	public class MIN : Indicator
	{
		public int Period { get; set; }
	}

	public class Momentum : Indicator
	{
		public int Period { get; set; }
	}

	public class NBarsDown : Indicator
	{
		public int BarCount { get; set; }
		public bool BarDown { get; set; }
		public bool LowerHigh { get; set; }
		public bool LowerLow { get; set; }
	}

	public class NBarsUp : Indicator
	{
		public int BarCount { get; set; }
		public bool BarUp { get; set; }
		public bool HigherHigh { get; set; }
		public bool HigherLow { get; set; }
	}

	public class OBV : Indicator
	{
	}

	public class ParabolicSAR : Indicator
	{
		public double Acceleration { get; set; }
		public double AccelerationMax { get; set; }
		public double AccelerationStep { get; set; }
	}

	public class PFE : Indicator
	{
		public int Period { get; set; }
		public int Smooth { get; set; }
	}

	public class PPO : Indicator
	{
		public int Fast { get; set; }
		public int Slow { get; set; }
		public int Smooth { get; set; }
	}

	public class PriceAlert : Indicator
	{
		public double Price { get; set; }
		public bool ShowTriggerLine { get; set; }
	}

	public class PriceOscillator : Indicator
	{
		public int Fast { get; set; }
		public int Slow { get; set; }
		public int Smooth { get; set; }
	}

	public class PriorDayOHLC : Indicator
	{
	}

	public class Range : Indicator
	{
	}

	public class RangeCounter : Indicator
	{
		public bool CountDown { get; set; }
	}

	public class RegressionChannel : Indicator
	{
		public int Period { get; set; }
		public double Width { get; set; }
	}

	public class RIND : Indicator
	{
		public int PeriodQ { get; set; }
		public int Smooth { get; set; }
	}

	public class ROC : Indicator
	{
		public int Period { get; set; }
	}

	public class RSI : Indicator
	{
		public int Period { get; set; }
		public int Smooth { get; set; }
	}

	public class RSquared : Indicator
	{
		public int Period { get; set; }
	}

	public class RSS : Indicator
	{
		public int EMA1 { get; set; }
		public int EMA2 { get; set; }
		public int Length { get; set; }
	}

	public class RVI : Indicator
	{
		public int Period { get; set; }
	}

	public class StdDev : Indicator
	{
		public int Period { get; set; }
	}

	public class StdError : Indicator
	{
		public int Period { get; set; }
	}

	public class Stochastics : Indicator
	{
		public int PeriodD { get; set; }
		public int PeriodK { get; set; }
		public int Smooth { get; set; }
	}

	public class StochasticsFast : Indicator
	{
		public int PeriodD { get; set; }
		public int PeriodK { get; set; }
	}

	public class StochRSI : Indicator
	{
		public int Period { get; set; }
	}

	public class SUM : Indicator
	{
		public int Period { get; set; }
	}

	public class Swing : Indicator
	{
		public int Strength { get; set; }
	}

	public class T3 : Indicator
	{
		public int Period { get; set; }
		public int TCount { get; set; }
		public double VFactor { get; set; }
	}

	public class TEMA : Indicator
	{
		public int Period { get; set; }
	}

	public class TickCounter : Indicator
	{
		public bool CountDown { get; set; }
		public bool ShowPercent { get; set; }
	}

	public class TMA : Indicator
	{
		public int Period { get; set; }
	}

	public class TRIX : Indicator
	{
		public int Period { get; set; }
		public int SignalPeriod { get; set; }
	}

	public class TSF : Indicator
	{
		public int Forecast { get; set; }
		public int Period { get; set; }
	}

	public class TSI : Indicator
	{
		public int Fast { get; set; }
		public int Slow { get; set; }
	}

	public class UltimateOscillator : Indicator
	{
		public int Fast { get; set; }
		public int Intermediate { get; set; }
		public int Slow { get; set; }
	}

	public class VMA : Indicator
	{
		public int Period { get; set; }
		public int VolatilityPeriod { get; set; }
	}

	public class VOL : Indicator
	{
	}

	public class VOLMA : Indicator
	{
		public int Period { get; set; }
	}

	public class VolumeCounter : Indicator
	{
		public bool CountDown { get; set; }
		public bool ShowPercent { get; set; }
	}

	public class VolumeOscillator : Indicator
	{
		public int Fast { get; set; }
		public int Slow { get; set; }
	}

	public class VolumeProfile : Indicator
	{
		public int BarSpacing { get; set; }
		public bool DrawLines { get; set; }
		public int Transparency { get; set; }
	}

	public class VolumeUpDown : Indicator
	{
	}

	public class VolumeZones : Indicator
	{
		public int BarCount { get; set; }
		public int BarSpacing { get; set; }
		public bool DrawLines { get; set; }
		public int Transparency { get; set; }
	}

	public class VROC : Indicator
	{
		public int Period { get; set; }
		public int Smooth { get; set; }
	}

	public class VWMA : Indicator
	{
		public int Period { get; set; }
	}

	public class WilliamsR : Indicator
	{
		public int Period { get; set; }
	}

	public class ZigZag : Indicator
	{
		public DeviationType DeviationType { get; set; }
		public double DeviationValue { get; set; }
		public bool UseHighLow { get; set; }
	}

	public class ZLEMA : Indicator
	{
		public int Period { get; set; }
	}

	public class JurikDMX : Indicator
	{
		public int Smoothing { get; set; }
	}

	public class JurikJMA : Indicator
	{
		public double Phase { get; set; }
		public double Smoothing { get; set; }
	}

	public class JurikRSX : Indicator
	{
		public double Smooth { get; set; }
	}

	public class JurikVEL : Indicator
	{
		public int Depth { get; set; }
	}

	public class WoodiesCCI : Indicator
	{
		public int ChopIndicatorWidth { get; set; }
		public int NeutralBars { get; set; }
		public int Period { get; set; }
		public int PeriodEma { get; set; }
		public int PeriodLinReg { get; set; }
		public int PeriodTurbo { get; set; }
		public int SideWinderLimit0 { get; set; }
		public int SideWinderLimit1 { get; set; }
		public int SideWinderWidth { get; set; }
	}

	public class WoodiesPivots : Indicator
	{
		public HLCCalculationMode PriorDayHLC { get; set; }
		public int Width { get; set; }
	}

	public class ADX : Indicator
	{
		public int Period { get; set; }
	}

	public class ADXR : Indicator
	{
		public int Interval { get; set; }
		public int Period { get; set; }
	}

	public class APZ : Indicator
	{
		public double BandPct { get; set; }
		public int Period { get; set; }
	}

	public class Aroon : Indicator
	{
		public int Period { get; set; }
	}

	public class AroonOscillator : Indicator
	{
		public int Period { get; set; }
	}

	public class BarTimer : Indicator
	{
	}

	public class Bollinger : Indicator
	{
		public double NumStdDev { get; set; }
		public int Period { get; set; }
	}

	public class BOP : Indicator
	{
		public int Smooth { get; set; }
	}

	public class BuySellPressure : Indicator
	{
	}

	public class BuySellVolume : Indicator
	{
	}

	public class CandleStickPattern : Indicator
	{
		public ChartPattern Pattern { get; set; }
		public int TrendStrength { get; set; }
	}

	public class EaseOfMovement : Indicator
	{
		public int Smoothing { get; set; }
		public int VolumeDivisor { get; set; }
	}

	public class FisherTransform : Indicator
	{
		public int Period { get; set; }
	}

	public class FOSC : Indicator
	{
		public int Period { get; set; }
	}

	public class HeikenAshi : Indicator
	{
	}

	public class KAMA : Indicator
	{
		public int Fast { get; set; }
		public int Period { get; set; }
		public int Slow { get; set; }
	}

	public class KeltnerChannel : Indicator
	{
		public double OffsetMultiplier { get; set; }
		public int Period { get; set; }
	}

	public class KeyReversalDown : Indicator
	{
		public int Period { get; set; }
	}

	public class KeyReversalUp : Indicator
	{
		public int Period { get; set; }
	}

	public class LinRegIntercept : Indicator
	{
		public int Period { get; set; }
	}

	public class LinRegSlope : Indicator
	{
		public int Period { get; set; }
	}

	public class MACD : Indicator
	{
		public int Fast { get; set; }
		public int Slow { get; set; }
		public int Smooth { get; set; }
	}

}
