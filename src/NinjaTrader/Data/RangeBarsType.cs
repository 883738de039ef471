namespace NinjaTrader.Data
{
	#region Using declarations
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing.Drawing2D;
	using System.Drawing.Text;
	using System.Runtime.CompilerServices;
	using System.Xml.Serialization;
	#endregion
	#region NJ using declarations
	using NinjaTrader.Cbi;
	using NinjaTrader.Data;
	using NinjaTrader.Gui.Chart;
	#endregion

	/// <summary>
	/// Represents a class that handles range bars.
	/// </summary>
	public class RangeBarsType : BarsType
	{
		private static bool registered;

		/// <summary>
		/// The static constructor runs once, on first use of the type, and registers a single
		/// instance with BarsType; registered keeps the result.
		/// </summary>
		static RangeBarsType()
		{
			registered = BarsType.Register(new RangeBarsType());
		}

		/// <summary>
		/// Creates a new range bars type.
		/// </summary>
		public RangeBarsType() : base(PeriodType.Range)
		{
		}

		#region Methods
		/// <summary>
		/// Added via reflection. Can be used to apply type specific default values
		/// to if no template exists.
		/// </summary>
		public override void ApplyDefaults(BarsData barsData)
		{
			// These defaults apply only when no template exists: three days of data and a range of
			// DefaultValue ticks.
			barsData.DaysBack						= 3;
			barsData.Period.Value					= DefaultValue;
		}

		/// <summary>
		/// Adds a data point to existing collection at the specified time.
		/// </summary>
		public override void Add(Bars bars, double open, double high, double low, double close, DateTime time, long volume, bool isRealtime)
		{
			// The first bar, and the first tick of each new session, start a fresh bar from the
			// tick as given, so a range never spans a session boundary.
			if (bars.Count != 0 && !bars.IsNewSession(time, isRealtime))
			{
				// Time for some magic

				// Get the last bar
				Bar lastBar = (Bar)bars.Get(bars.Count - 1);

				// Get an aliased tick size
				double tickSize = bars.Instrument.MasterInstrument.TickSize;

				// Figure how many ticks up we have to be away to make a bar qualify for closure
				double barComplete = Math.Floor(1E7 * bars.Period.Value * tickSize) / 1E7;

				// Check on what side and how far we are currently away from the current bar to close the bar off by a certain point
				// This can help us save some actual calculations

				// We are above..
				bool addedToArray = true;
				double currentClose;
				double nextOpen;

				// Up break: the close is more than the range above the bar's low. With Value 4 and
				// tick size 0.25 the range is 1.0, so from a low of 100 a close above 101
				// qualifies.
				if (bars.Instrument.MasterInstrument.Compare(close, lastBar.Low + barComplete) > 0)
				{
					do
					{
						// Update the existing bar first to close it off
						currentClose	= lastBar.Low + barComplete;
						// The old bar is capped at exactly low plus range and gets no volume from
						// this tick; that volume goes to the first new bar instead.
						UpdateBar(bars, lastBar.Open, currentClose, lastBar.Low, currentClose, time, 0, isRealtime);
						// Each new bar opens one tick beyond the previous bar's close.
						nextOpen		= currentClose + tickSize;

						// This fills the way to the close with full-range bars, and the last one
						// may be shorter. From a low of 100 and a close of 103, the old bar ends
						// at 101, then come 101.25 to 102.25 and 102.5 to 103.
						while (bars.Instrument.MasterInstrument.Compare(close, currentClose) > 0)
						{
							// New bar
							currentClose	= Math.Min(close, nextOpen + barComplete);
							// Only the first new bar carries the tick's volume; any later fill
							// bars get a volume of 1.
							AddBar(bars, nextOpen, currentClose, nextOpen, currentClose, time, addedToArray ? volume : 1, isRealtime);
							nextOpen		= currentClose + tickSize;
							addedToArray	= false;
						}
					}
					while (false);
				}
				// We are below..
				else if (bars.Instrument.MasterInstrument.Compare(lastBar.High - barComplete, close) > 0)
				{
					do
					{
						// Update the existing bar first to close it off
						currentClose	= lastBar.High - barComplete;
						// The down break mirrors the up case: the old bar closes at its high minus
						// the range, and new bars step down one tick apart.
						UpdateBar(bars, lastBar.Open, lastBar.High, currentClose, currentClose, time, 0, isRealtime);
						nextOpen		= currentClose - tickSize;

						while (bars.Instrument.MasterInstrument.Compare(currentClose, close) > 0)
						{
							// New bar
							currentClose	= Math.Max(close, nextOpen - barComplete);
							AddBar(bars, nextOpen, nextOpen, currentClose, currentClose, time, addedToArray ? volume : 1, isRealtime);
							nextOpen		= currentClose - tickSize;
							addedToArray	= false;
						}
					}
					while (false);
				}
				// We are still in the range of the existing bar
				else
					UpdateBar(bars, open, close > lastBar.High ? close : lastBar.High, close < lastBar.Low ? close : lastBar.Low, close, time, volume, isRealtime);
			}
			else
				AddBar(bars, open, high, low, close, time, volume, isRealtime);

			// This is set on every path, including the start of a session.
			bars.LastPrice = close;
		}

		/// <summary>
		/// Used to build the date string that shows in the chart data box
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public override string ChartDataBoxDate(DateTime time)
		{
			return time.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern);
		}

		/// <summary>
		/// Used to create proper chart labels for chart axis
		/// </summary>
		/// <param name="time"></param>
		/// <param name="chartControl"></param>
		/// <returns></returns>
		public override string ChartLabel(ChartControl chartControl, DateTime time)
		{
			return time.ToString(chartControl.LabelFormatTick, Globals.CurrentCulture);
		}

		/// <summary>
		/// Return the clone of this type.
		/// </summary>
		public override object Clone()
		{
			return new RangeBarsType();
		}

		/// <summary>
		/// ToString should return a user presentable string representation for
		/// display in the user interface.
		/// </summary>
		public override string ToString(Period period)
		{
			// For example "4 Range"; a market data type other than Last is appended after " - ".
			return string.Format("{0} Range{1}", period.Value, period.MarketDataType != MarketDataType.Last ? " - " + period.MarketDataType : string.Empty);
		}

		/// <summary>
		/// GetInitialLookBackDays should calculate the number of calendar days to go back in order to make sure 
		/// we have enough bars to satisifies the users requested BarsBack.
		/// </summary>
		public override int GetInitialLookBackDays(Period period, int barsBack)
		{
			// This is always one day, whatever barsBack asks for.
			return 1;
		}

		/// <summary>
		/// Get percentage completioin for range bars.
		/// </summary>
		public override double GetPercentComplete(Bars bars, DateTime now)
		{
			// This always throws, so callers must not ask this type for percent complete.
			throw new ApplicationException(@"GetPercentComplete not supported in " + DisplayName);
		}

		/// <summary>
		/// Returns the PropertyDescriptorCollection for the type. This method is added via reflection, and
		/// enables you to adjust the enabled states of properties such as DaysBack depending
		/// on this types requirements.
		/// </summary>
		public override PropertyDescriptorCollection GetProperties(PropertyDescriptor propertyDescriptor, Period period, Attribute[] attributes)
		{
			PropertyDescriptorCollection pdc = base.GetProperties(propertyDescriptor, period, attributes);

			// Settings of other bar kinds are taken out of the property grid.
			pdc.Remove(pdc.Find("BasePeriodType", true));
			pdc.Remove(pdc.Find("BasePeriodValue", true));
			pdc.Remove(pdc.Find("PointAndFigurePriceType", true));
			pdc.Remove(pdc.Find("ReversalType", true));
			pdc.Remove(pdc.Find("Value2", true));

			NinjaTrader.Gui.Design.DisplayNameAttribute.SetDisplayName(pdc, "Value", "\r\r" + "Value");	// Hack to make it not localizable
			return pdc;
		}

		/// <summary>
		/// Returns an array of enumarable member values
		/// </summary>
		public override ChartStyleType[] ChartStyleTypesSupported
		{
			get
			{
				return new ChartStyleType[]
				{
					ChartStyleType.Box,
					ChartStyleType.CandleStick,
					ChartStyleType.LineOnClose,
					ChartStyleType.OHLC,
					ChartStyleType.HiLoBars,
					ChartStyleType.Custom5,
					ChartStyleType.Custom6,
					ChartStyleType.Custom7,
					ChartStyleType.Custom8,
					ChartStyleType.Custom9,
					ChartStyleType.Custom10,
					ChartStyleType.Custom11,
					ChartStyleType.Custom12,
					ChartStyleType.Custom13,
					ChartStyleType.Custom14,
					ChartStyleType.Custom0,
					ChartStyleType.Custom1,
					ChartStyleType.Custom2,
					ChartStyleType.Custom3,
					ChartStyleType.Custom4
				};
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Returns the period type of the underlying bar primitive the bars are built from.
		/// </summary>
		public override PeriodType BuiltFrom
		{
			// Bars are built from ticks, so each Add call carries one tick's price and volume.
			get { return PeriodType.Tick; }
		}

		/// <summary>
		/// Returns the default value.
		/// </summary>
		public override int DefaultValue
		{
			// The default range is four ticks.
			get { return 4; }
		}

		/// <summary>
		/// DisplayName is a quick way to access a well formatted description of the type and period.
		/// </summary>
		[Browsable(false)]
		public override string DisplayName
		{
			get { return Period.Id.ToString(); }
		}

		/// <summary>
		/// IsIntraday is added via reflection and should return true if the type describes
		/// an intraday type, otherwise false (i.e. for day, week, month, year bars).
		/// </summary>
		public override bool IsIntraday
		{
			get { return true; }
		}

        #endregion
	}
}
