#region Using declarations
using System;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Indicator;
using Final;
#endregion

namespace NinjaTrader.Strategy
{
	/// <summary>
	/// Base of the strategies. The price helpers and the indicator factories are the indicator
	/// side's own, run by an indicator that follows the strategy's bars.
	/// </summary>
	public abstract partial class Strategy : StrategyBase
	{
		internal const string _devMachineId = NinjaTrader.Indicator.Indicator.LicensedMachineId;

		/// <summary>
		/// Debug value: the step a method last reached, logged with exceptions.
		/// </summary>
		internal double debugStep;

		private StrategyIndicator indicator;

		/// <summary>
		/// The indicator that serves this strategy's helpers and factories, created on first use.
		/// </summary>
		private sealed class StrategyIndicator : NinjaTrader.Indicator.Indicator
		{
			internal bool IsTimeGE(TimeSpan time) { return TimeGE(time); }

			internal int ComparePrices(double price1, double price2) { return Compare(price1, price2); }
		}

		private StrategyIndicator Helper
		{
			get
			{
				if (indicator == null)
				{
					indicator = new StrategyIndicator();
					indicator.CalculateOnBarClose = CalculateOnBarClose;
					indicator.Input = Input;
					Indicators.Add(indicator);
					indicator.SetUp();
				}
				return indicator;
			}
		}

		protected void log(string msg, params object[] args)
		{
			Logger.log(Name, NinjaTrader.Indicator.Indicator.LogToTrace, msg, args);
		}

		protected void error(string msg, params object[] args)
		{
			Logger.error(Name, NinjaTrader.Indicator.Indicator.LogToTrace, msg, args);
		}

		internal void LogException(string msg, Exception ex)
		{
			log("ERROR: {0} dbg={1} CurrentBar={2}", msg, debugStep, CurrentBar);
			Logger.LogException(Name, msg, ex);
			Log(string.Format("ERROR: {0} dbg={1} {2}", msg, debugStep, ex), LogLevel.Error);
		}

		/// <summary>
		/// Money per contract as a whole number of ticks.
		/// </summary>
		protected int MoneyToTicks(double money)
		{
			return (int)(money / (Instrument.MasterInstrument.PointValue * TickSize));
		}

		public double RoundPrice(double price) { return Helper.RoundPrice(price); }

		public string FormatPrice(double price) { return Helper.FormatPrice(price); }

		protected int Compare(double price1, double price2) { return Helper.ComparePrices(price1, price2); }

		protected bool TimeGE(TimeSpan time) { return Helper.IsTimeGE(time); }

		public bool CanTrade(TimeSpan startTime, TimeSpan endTime) { return Helper.CanTrade(startTime, endTime); }

		public CanvasIndicator CanvasIndicator(long iD) { return Helper.CanvasIndicator(Input, iD); }

		public SMA SMA(IDataSeries input, int period) { return Helper.SMA(input, period); }

		public EMA EMA(IDataSeries input, int period) { return Helper.EMA(input, period); }

		public HMA HMA(IDataSeries input, int period) { return Helper.HMA(input, period); }

		public WMA WMA(IDataSeries input, int period) { return Helper.WMA(input, period); }

		public LinReg LinReg(IDataSeries input, int period) { return Helper.LinReg(input, period); }

		public ATR ATR(int period) { return Helper.ATR(Input, period); }
	}
}
