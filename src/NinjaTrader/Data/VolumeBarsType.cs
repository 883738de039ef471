namespace NinjaTrader.Data
{
	#region Using declarations
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing.Drawing2D;
	using System.Drawing.Text;
	using System.Runtime.CompilerServices;
	using NinjaTrader.Cbi;
	using NinjaTrader.Data;
	using NinjaTrader.Gui.Chart;
	#endregion

	/// <summary>
	/// Represents a class which holds volume bars
	/// </summary>
	public class VolumeBarsType : BarsType
	{
		private static bool registered;

		/// <summary>
		/// The static constructor runs once, on first use of the type, and registers a single
		/// instance with BarsType.
		/// </summary>
		static VolumeBarsType()
		{
			registered = BarsType.Register(new VolumeBarsType());
		}

		/// <summary>
		/// Creates a new volume bars type.
		/// </summary>
		public VolumeBarsType() : base(PeriodType.Volume)
		{
		}

		#region Methods
		/// <summary>
		/// Adds a data point to existing collection at the specified time.
		/// </summary>
		public override void Add(Bars bars, double open, double high, double low, double close, DateTime time, long volume, bool isRealtime)
		{
			// With no bars yet, the session check is skipped and the volume is cut into full bars.
			// Value 1000 and a volume of 2500 give bars of 1000, 1000 and 500.
			if (bars.Count == 0)
			{
				// Split the incoming volume into full bars
				while (volume > bars.Period.Value)
				{
					AddBar(bars, open, high, low, close, time, bars.Period.Value, isRealtime);
					volume -= bars.Period.Value;
				}

				// A remainder of exactly Value also lands here, since the loop tests with >. Zero
				// volume adds no bar.
				if (volume > 0)
					AddBar(bars, open, high, low, close, time, volume, isRealtime);
			}
			else
			{
				// This stays zero on a new session, so all the volume goes into new bars.
				long usedVolume = 0;

				// Fill up the last bar first if it belongs to the same session
				if (!bars.IsNewSession(time, isRealtime))
				{
					// This is the room left in the last bar, capped by the tick's volume. With
					// Value 1000, a last bar at 800 and a tick of 700, 200 fills the last bar and
					// 500 opens a new one.
					usedVolume = Math.Min(bars.Period.Value - bars.GetVolume(bars.Count - 1), volume);
					// A full last bar has no room left and is not updated.
					if (usedVolume > 0)
						UpdateBar(bars, open, high, low, close, time, usedVolume, isRealtime);
				}

				// Put the remaining volume into new bars
				long remainingVolume = volume - usedVolume;
				// Each new bar takes at most Value; a zero-volume tick adds nothing.
				while (remainingVolume > 0)
				{
					AddBar(bars, open, high, low, close, time, Math.Min(remainingVolume, bars.Period.Value), isRealtime);
					// The full Value is subtracted even after a partial bar, which drives the
					// remainder to zero or below and ends the loop.
					remainingVolume -= bars.Period.Value;
				}
			}
		}

		/// <summary>
		/// Added via reflection. Can be used to apply type specific default values
		/// to if no template exists.
		/// </summary>
		public override void ApplyDefaults(BarsData barsData)
		{
			barsData.DaysBack						= 3;
			barsData.Period.Value					= DefaultValue;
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

		/// <summary>
		/// Return the clone of this type.
		/// </summary>
		public override object Clone()
		{
			return new VolumeBarsType();
		}

		/// <summary>
		/// ToString should return a user presentable string representation for
		/// display in the user interface.
		/// </summary>
		public override string ToString(Period period)
		{
			// For example "1000 Volume"; a market data type other than Last is appended after " -
			// ".
			return string.Format("{0} Volume{1}", period.Value, period.MarketDataType != MarketDataType.Last ? " - " + period.MarketDataType : string.Empty);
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
		/// Get percentage completioin for volume bars type.
		/// </summary>
		public override double GetPercentComplete(Bars bars, DateTime now)
		{
			// This is the current bar's volume as a fraction of the target, so 250 of 1000 gives
			// 0.25. The volume is cast to double so the division is not integer division.
			return (double)bars.Get(bars.CurrentBar).Volume / bars.Period.Value;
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
		#endregion

		#region Properties
		/// <summary>
		/// Returns the period type of the underlying bar primitive the bars are built from.
		/// </summary>
		public override PeriodType BuiltFrom
		{
			// Bars are built from ticks, so each Add call carries one tick's volume.
			get { return PeriodType.Tick; }
		}

		/// <summary>
		/// Returns the default value.
		/// </summary>
		public override int DefaultValue
		{
			// The default target is 1000 per bar.
			get { return 1000; }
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
