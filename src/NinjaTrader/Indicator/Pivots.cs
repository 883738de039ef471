/*
 * Computes standard pivot points (PP, R1–R3, S1–S3) for daily, weekly or monthly periods and draws
 * each one as a short horizontal line with a label near the right edge of the chart. OnBarUpdate
 * collects the high, low and close of the current period from one of three sources: the chart
 * bars, a separately loaded daily series, or values the user enters. When CalculateLastBarDay
 * reports a new period key, OnBarUpdate turns the finished period's values into the seven levels.
 * PullPriorDayData loads the daily series once on a thread-pool thread while the indicator is
 * disabled, then requests a chart refresh. CalculateLastBarDay also records in shadedArea the bar
 * index where each period starts, and Plot uses this to keep lines inside the current period and
 * to show a message when history looks too short.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
#endregion

namespace NinjaTrader.Indicator
{
	/// <summary>
	/// Pivot Points.
	/// </summary>
	[Description("Pivot Points.")]
	public class Pivots : Indicator
	{
		#region Variables
		/// <summary>
		/// Bounds of the current session, cached so CalculateLastBarDay asks the session for new
		/// bounds only after a bar time passes nextEndTime.
		/// </summary>
		private DateTime	nextBeginTime	= Globals.MinDate;
		private DateTime	nextEndTime		= Globals.MinDate;
		
		/// <summary>
		/// Last period keys seen by CalculateLastBarDay; a change means a new period began, and its
		/// first bar index goes into shadedArea.
		/// </summary>
		private DateTime	curDay			= Globals.MinDate;
		private DateTime	curWeek			= Globals.MinDate;
		private DateTime	curMonth		= Globals.MinDate;
		/// <summary>
		/// Trading date of the session holding the latest bar time, in the session's time zone for
		/// intraday data.
		/// </summary>
		private DateTime	sessionDay		= Globals.MinDate;
		
		/// <summary>
		/// One brush per plot, in plot order; Plot recolors each to its plot's pen color before
		/// drawing the label.
		/// </summary>
		private SolidBrush[] 	brushes 		= {new SolidBrush(Color.Black), new SolidBrush(Color.Black), new SolidBrush(Color.Black), new SolidBrush(Color.Black), new SolidBrush(Color.Black), new SolidBrush(Color.Black), new SolidBrush(Color.Black)};
				
		/// <summary>
		/// Period key of the last processed bar for weekly and monthly ranges; Globals.MinDate
		/// means no bar has been processed yet, which suppresses both the period-change test and
		/// the plot values.
		/// </summary>
		private DateTime	pivotDisplayDateTimeLastBarWeek		= Globals.MinDate;
		private DateTime	pivotDisplayDateTimeLastBarMonth	= Globals.MinDate;
		
		/// <summary>
		/// Daily counterpart of the two keys above.
		/// </summary>
		private DateTime	lastBarDisplayTimeDaily			= Globals.MinDate;
		
		/// <summary>
		/// Current levels; they stay zero until the first period change.
		/// </summary>
		private double	pp				= 0;
		private double	r1				= 0;
		private double	s1				= 0;
		private double	r2				= 0;
		private double	s2				= 0;
		private double	r3				= 0;
		private double	s3				= 0;
		
		/// <summary>
		/// Running close, high and low of the period in progress; the extreme starting values make
		/// the first Math.Max and Math.Min take the bar's own values.
		/// </summary>
		private double	prevClose		= 0;
		private double	prevHigh		= -double.MaxValue;
		private double	prevLow			= double.MaxValue;
		
		/// <summary>
		/// Daily series loaded by PullPriorDayData; read only when havePreviousDayBar is true.
		/// </summary>
		private Bars	dailyBars = null;
		
		private bool	havePreviousDayBar 					= false;
		
		/// <summary>
		/// Set once the value source is decided, so the daily load is requested only on the first
		/// bar.
		/// </summary>
		private bool	calcRetrievedData = false;
		
		private const	string			UNAVAILABLE_INTRADAY_DATA_LONG_MESAGE = "Insufficient historical data to calculate pivots. Increase chart look back period (days back).";
		/// <summary>
		/// Measured message size plus 5 pixels of padding, used to place the message in the
		/// bottom-right corner.
		/// </summary>
		private float	unavailableIntradayDataMessageLongSizeX = 0;
		private float	unavailableIntradayDataMessageLongSizeY = 0;
		/// <summary>
		/// Bar indices where a period starts, kept ascending and free of repeats by the checks in
		/// CalculateLastBarDay.
		/// </summary>
		private ArrayList shadedArea = new ArrayList();
		
		private PivotRange		pivotRangeType 		= PivotRange.Daily;
		private HLCCalculationMode	hlcCoreRule			= HLCCalculationMode.DailyBars;
		
		private StringFormat stringFormatRight = new StringFormat();
		private StringFormat stringFormatMessage = new StringFormat();
		private SolidBrush solidBrushLongMessage = new SolidBrush(Color.Black);
		private Font fontPrefered = new Font("Arial", 30f);
		
		/// <summary>
		/// Used instead of computed prior values when PriorHlcCalculation is UserDefinedValues.
		/// </summary>
		private double	userClose	= 0;
		private double	userHigh	= 0;
		private double	userLow		= 0;
		
		private int	width		= 20;
		#endregion
		
		/// <summary>
		/// This method is used to configure the indicator and is called once before any bar data is loaded.
		/// </summary>
		protected override void Initialize()
		{
			// This order fixes the Values indices read by the PP, R1 … S3 properties and the order
			// of the brushes array.
			Add(new Plot(Color.Black,	"PP"));
			Add(new Plot(Color.Blue,	"R1"));
			Add(new Plot(Color.Red,		"S1"));
			Add(new Plot(Color.Blue,	"R2"));
			Add(new Plot(Color.Red,		"S2"));
			Add(new Plot(Color.Blue,	"R3"));
			Add(new Plot(Color.Red,		"S3"));
			
			// Pivot values are left out of the price-axis scaling and drawn on the price panel.
			AutoScale = false;
			Overlay = true;
			
			// Right alignment makes each label end at the x where its line starts.
			stringFormatRight.Alignment 	= StringAlignment.Far;
		}
		
		/// <summary>
		/// Called on each bar update event (incoming tick)
		/// </summary>
		protected override void OnBarUpdate()
		{
			if (Bars == null)
				return;

			// We need intraday data or daily bars
			if (Bars.BarsType.IsIntraday || Bars.Period.Id == PeriodType.Day)
			{
				// Daily pivots can't be calculated from daily bars
				if ( (Bars.Period.Id != PeriodType.Day) || (pivotRangeType != PivotRange.Daily) )
				{
					// Daily bars are only supported with a value of 1
					if ( (Bars.Period.Id != PeriodType.Day) || Bars.Period.Value <= 1)
					{
						// On first reaching this point, request daily bars if the prior session values come from them
						if (!calcRetrievedData)
						{
							// Outside daily-bar mode on an intraday chart, values come from the
							// chart bars or user input, so nothing needs loading.
							if ( (hlcCoreRule != HLCCalculationMode.DailyBars) || !Bars.BarsType.IsIntraday)
							{
								havePreviousDayBar = false;
								calcRetrievedData = true;
							}
							else
							{
								// The indicator stays disabled and this bar is skipped while the
								// daily series loads; PullPriorDayData sets the flags and enables
								// it again.
								Enabled = false;
								ThreadPool.QueueUserWorkItem(new WaitCallback(PullPriorDayData));
								return;
							}
						}
						
						IBar priorDataHolder = null;
						if (havePreviousDayBar)
						{
							// Uses the daily range so the lookup gets the session date even for
							// weekly or monthly pivots; this call also updates curDay and may add
							// to shadedArea.
							DateTime potentialLastBarDay = CalculateLastBarDay(Time[0], Bars, PivotRange.Daily);
							
							// Look up the retrieved daily bar for the current session
							priorDataHolder = dailyBars.Get(dailyBars.GetBar(potentialLastBarDay));
							// If the bar found is dated after the session day, the loop steps back
							// one day at a time until a daily bar with exactly that date turns up,
							// stopping at the first daily bar's time.
							if (priorDataHolder.Time.Date > potentialLastBarDay.Date)
							{
								// We failed to find what we expected, let's look backwards until we find something
								for (DateTime rollbackDate = potentialLastBarDay; rollbackDate >= dailyBars.GetTime(0); rollbackDate = rollbackDate.AddDays(-1))
								{
									priorDataHolder = dailyBars.Get(dailyBars.GetBar(rollbackDate));
									if (priorDataHolder.Time.Date == rollbackDate.Date)
										break;
								}
							}
						}
						
						double high 	= havePreviousDayBar ? priorDataHolder.High 	: High[0];
						double low 		= havePreviousDayBar ? priorDataHolder.Low		: Low[0];
						double close 	= havePreviousDayBar ? priorDataHolder.Close 	: Close[0];
						
						// Period key: the session date, the Friday ending the week, or the last
						// day of the month.
						DateTime useToday = CalculateLastBarDay(Time[0], Bars, pivotRangeType);
												
						// A flag is true only on the first bar of a new period of the selected
						// range; the first period never sets it, because its key is still
						// Globals.MinDate.
						bool dayPivotCohesion	= (lastBarDisplayTimeDaily 		!= Globals.MinDate) && (pivotRangeType == PivotRange.Daily)  && (useToday != lastBarDisplayTimeDaily);
						bool weekPivotCohesion	= (pivotDisplayDateTimeLastBarWeek	!= Globals.MinDate) && (pivotRangeType == PivotRange.Weekly)	&& (useToday != pivotDisplayDateTimeLastBarWeek);
						bool monthPivotCohesion	= (pivotDisplayDateTimeLastBarMonth	!= Globals.MinDate) && (pivotRangeType == PivotRange.Monthly)	&& (useToday != pivotDisplayDateTimeLastBarMonth);
						
						if ( dayPivotCohesion || weekPivotCohesion || monthPivotCohesion )
						{
							//Calculate Pivot Points
							pp = (prevHigh + prevLow + prevClose) / 3;
							
							//Support and resistance values
							s1 = 2 * pp - prevHigh;
							// Example: prior high 110, low 100 and close 105 give pp 105, s1 = 210
							// − 110 = 100, r1 = 210 − 100 = 110, s2 95, r2 115, s3 85, r3 125.
							r1 = 2 * pp - prevLow;
							s2 = pp - (prevHigh - prevLow);
							r2 = pp + (prevHigh - prevLow);
							s3 = pp - 2*(prevHigh - prevLow);
							r3 = pp + 2*(prevHigh - prevLow);
							
							// The levels above use the finished period, so the running values are
							// reset to this bar's or the user's values only afterwards.
							prevClose = (hlcCoreRule == HLCCalculationMode.UserDefinedValues) ? userClose 	: close;
							prevHigh  = (hlcCoreRule == HLCCalculationMode.UserDefinedValues) ? userHigh  	: high;
							prevLow   = (hlcCoreRule == HLCCalculationMode.UserDefinedValues) ? userLow   	: low;
						}
						else
						{
							// Still within the same period, extend the period's high and low
							prevClose = (hlcCoreRule == HLCCalculationMode.UserDefinedValues) ? userClose 	: close;
							// The close follows the latest bar, while high and low keep the
							// period's extremes.
							prevHigh  = (hlcCoreRule == HLCCalculationMode.UserDefinedValues) ? userHigh  	: Math.Max(prevHigh, high);
							prevLow   = (hlcCoreRule == HLCCalculationMode.UserDefinedValues) ? userLow   	: Math.Min(prevLow, low);
						}
						
						// Stored after the comparison so the next bar is compared with this bar's
						// key.
						if (pivotRangeType == PivotRange.Daily)
							lastBarDisplayTimeDaily = useToday;
						if (pivotRangeType == PivotRange.Weekly)
							pivotDisplayDateTimeLastBarWeek = useToday;
						if (pivotRangeType == PivotRange.Monthly)
							pivotDisplayDateTimeLastBarMonth = useToday;
						
						// The key was just assigned, so plots are written on each processed bar
						// unless that key is Globals.MinDate, and they show zeros until the first
						// period change.
						if ( (pivotRangeType == PivotRange.Daily && lastBarDisplayTimeDaily != Globals.MinDate) || (pivotRangeType == PivotRange.Weekly && pivotDisplayDateTimeLastBarWeek != Globals.MinDate) || (pivotRangeType == PivotRange.Monthly && pivotDisplayDateTimeLastBarMonth != Globals.MinDate) )
						{
							PP.Set(pp);
							R1.Set(r1);
							S1.Set(s1);
							R2.Set(r2);
							S2.Set(s2);
							R3.Set(r3);
							S3.Set(s3);
						}
					}
				}
			}
		}

		/// <summary>
		/// Pull daily bars starting 7 days before the chart's data and use them as calculation range
		/// </summary>
		private void PullPriorDayData(object state)
		{
			// We might be disposed before this get called, check for it and do nothing
			if (Disposed)
				return;
			// Pull daily bars for the instrument.
			dailyBars = Bars.GetBars(Bars.Instrument, new Data.Period(Data.PeriodType.Day, 1, Bars.Period.MarketDataType), Bars.From.AddDays(-7), Bars.To, (Data.Session)Bars.Session.Clone(), Bars.SplitAdjust, Bars.DividendAdjust);
			
			// A single daily bar is not enough; with two or more, the daily series becomes the
			// value source.
			havePreviousDayBar 			= dailyBars.Count > 1;
			calcRetrievedData 			= true;
			
			// Re-enable the indicator for updates
			Enabled = true;
			
			// Invoke a chart refresh
			Globals.SynchronizeInvoke.AsyncInvoke(new MethodInvoker(this.RefreshChart), null);
		}
		
		/// <summary>
		/// Returns the period key for a bar time and, when the key changes, records CurrentBar in
		/// shadedArea; for non-intraday bars nextEndTime never advances, so sessionDay is
		/// recomputed on each call.
		/// </summary>
		private DateTime CalculateLastBarDay(DateTime time, Bars bars, PivotRange tempPivotRangeType)
		{
			// Do we need to update our session begin and session end times?
			if (time > nextEndTime)
			{
				// Use BarsType.IsIntraday because BarsPeriodType can be minute for trading days bars charts which do not have LoadMinute1Data = true
				if (Bars.BarsType.IsIntraday)
				{
					Bars.Session.GetNextBeginEnd(time, out nextBeginTime, out nextEndTime);
					// The date is taken one second before the session end, so a session ending at
					// midnight counts as the day it traded.
					sessionDay = TimeZoneInfo.ConvertTime(nextEndTime.AddSeconds(-1), TimeZoneInfo.Local, Bars.Session.TimeZoneInfo).Date;
				}
				else
					sessionDay = time.Date;
			}
 
			if (tempPivotRangeType == PivotRange.Daily)
			{
				if (sessionDay != curDay)
				{
					// The check keeps the list ascending and avoids adding the same bar twice.
					if (shadedArea.Count == 0 || CurrentBar > (int)shadedArea[shadedArea.Count-1])
						shadedArea.Add(CurrentBar);
					
					curDay = sessionDay;
				}
			
				return sessionDay;
			}
			if (tempPivotRangeType == PivotRange.Weekly)
			{
				DateTime currentWeek = CalculateEndDate(sessionDay, PivotRange.Weekly);
				if (currentWeek != curWeek)
				{
					if (shadedArea.Count == 0 || CurrentBar > (int)shadedArea[shadedArea.Count-1])
						shadedArea.Add(CurrentBar);
					
					curWeek = currentWeek;
				}
			
				return currentWeek;	
			}
			else
			{
				DateTime currentMonth = CalculateEndDate(sessionDay, PivotRange.Monthly);
				if (currentMonth != curMonth)
				{
					if (shadedArea.Count == 0 || CurrentBar > (int)shadedArea[shadedArea.Count-1])
						shadedArea.Add(CurrentBar);
					
					curMonth = currentMonth;
				}
			
				return currentMonth;
			}
		}
		
		/// <summary>
		/// Last day of the week or month the given date belongs to
		/// </summary>
		private DateTime CalculateEndDate(DateTime date, PivotRange tempPivotRangeType)
		{
			if (tempPivotRangeType == PivotRange.Weekly)
			{
				// (dow + 1) % 7 maps Sunday to 1, Friday to 6 and Saturday to 0, giving offsets of
				// 5, 0 and 6: weekEnd is the Friday on or after the date, and a Saturday belongs
				// to the following Friday.
				DateTime weekEnd = date.AddDays(6 - ((int)date.DayOfWeek + 1) % 7);
				// The day difference lies between −6 and 0, so the added multiple of 7 is zero and
				// weekEnd's date is returned.
				return weekEnd.Date.AddDays(Math.Ceiling(Math.Ceiling(date.Date.Subtract(weekEnd.Date).TotalDays) / 7) * 7).Date;
			}
			if (tempPivotRangeType == PivotRange.Monthly)
				return new DateTime(date.Year, date.Month, 1).AddMonths(1).AddDays(-1);
			return date;
		}
		
		/// <summary>
		/// True if the data starts too late to cover the period prior to the given date
		/// </summary>
		private bool IsHistoryInsufficient(DateTime firstBarDate, DateTime lastBarDate)
		{
			// Each range needs data reaching into the previous period: the first of the prior
			// month, or the day before the last bar.
			if (pivotRangeType == PivotRange.Monthly)
				return firstBarDate >= new DateTime(lastBarDate.Year, lastBarDate.Month, 1).AddMonths(-1);
			if (pivotRangeType == PivotRange.Weekly)
				return firstBarDate >= lastBarDate.AddDays(-((int)lastBarDate.DayOfWeek + 1) % 7).AddDays(-7);
			if (pivotRangeType == PivotRange.Daily)
				return firstBarDate >= lastBarDate.AddDays(-1);
			return false;
		}

		#region Properties
		
		[Description("Type of period for pivot points.")]
		[GridCategory("Parameters")]
		public PivotRange PivotRangeType
		{
			get { return pivotRangeType; }
			set { pivotRangeType = value; }
		}
		
		/// <summary>
		/// Each series property returns the Values index matching its plot's position in
		/// Initialize.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore()]
		public DataSeries PP
		{
			get { return Values[0]; }
		}
		
		[Description("Approach for calculation the prior day HLC values.")]
		[GridCategory("Parameters")]
		public HLCCalculationMode PriorHlcCalculation
		{
			get { return hlcCoreRule; }
			set { hlcCoreRule = value; }
		}
		
		[Browsable(false)]
		[XmlIgnore()]
		public DataSeries R1
		{
			get { return Values[1]; }
		}
		
		[Browsable(false)]
		[XmlIgnore()]
		public DataSeries R2
		{
			get { return Values[3]; }
		}
		
		[Browsable(false)]
		[XmlIgnore()]
		public DataSeries R3
		{
			get { return Values[5]; }
		}
		
		[Browsable(false)]
		[XmlIgnore()]
		public DataSeries S1
		{
			get { return Values[2]; }
		}
		
		[Browsable(false)]
		[XmlIgnore()]
		public DataSeries S2
		{
			get { return Values[4]; }
		}
		
		[Browsable(false)]
		[XmlIgnore()]
		public DataSeries S3
		{
			get { return Values[6]; }
		}
		
		[Description("User defined prior session close value used for pivots calculation.")]
		[GridCategory("\rUser defined values")]
		public double UserDefinedClose
		{
			get { return userClose; }
			set { userClose = value; }
		}
		
		[Description("User defined prior session high value used for pivots calculation.")]
		[GridCategory("\rUser defined values")]
		public double UserDefinedHigh
		{
			get { return userHigh; }
			set { userHigh = value; }
		}
		
		[Description("User defined prior session low value used for pivots calculation.")]
		[GridCategory("\rUser defined values")]
		public double UserDefinedLow
		{
			get { return userLow; }
			set { userLow = value; }
		}
		
		[Description("Width of the pivot lines as # of bars.")]
		[GridCategory("Parameters")]
		public int Width
		{
			get { return width; }
			// Values below 1 are raised to 1.
			set { width = Math.Max(1, value); }
		}
		#endregion
		
		#region Misc
		/// <summary>
		/// Invalidates the chart and its child controls unless the indicator is disposed or has no
		/// chart; PullPriorDayData reaches it through Globals.SynchronizeInvoke.
		/// </summary>
		internal void RefreshChart()
		{
			if (!Disposed && ChartControl != null)
				ChartControl.Invalidate(true);
		}
		#endregion
		
		/// <summary>
		/// Releases the daily series and the drawing objects created in the field initializers.
		/// </summary>
		protected override void OnTermination()
		{
			if (dailyBars != null)
				dailyBars.Dispose();
			
			solidBrushLongMessage.Dispose();
				
			foreach (SolidBrush brush in brushes)
				brush.Dispose();
			
			stringFormatRight.Dispose();
			stringFormatMessage.Dispose();
		}
		
		public override void Plot(Graphics graphics, Rectangle bounds, double min, double max)
		{
			if (Bars != null && ChartControl != null)
			{
				// The font is compared by reference, so a different Font object also triggers
				// remeasuring.
				if (solidBrushLongMessage.Color != ChartControl.AxisColor || fontPrefered != ChartControl.Font)
				{
					solidBrushLongMessage.Color = ChartControl.AxisColor;
					fontPrefered = ChartControl.Font;
					
					SizeF textSize = graphics.MeasureString(UNAVAILABLE_INTRADAY_DATA_LONG_MESAGE, fontPrefered);
					unavailableIntradayDataMessageLongSizeX = textSize.Width+5;
					unavailableIntradayDataMessageLongSizeY = textSize.Height+5;
				}
				
				if (hlcCoreRule == HLCCalculationMode.CalcFromIntradayData)
				{
					// Date of the last painted bar, found by painted index on equidistant charts
					// and otherwise by painted time, clamped to the last bar; an empty series
					// yields Globals.MaxDate and leaves the message on.
					DateTime tempLastBar = Bars.Count == 0 ? Globals.MaxDate : (ChartControl.EquidistantBars ? Bars.GetTime(Math.Min(Bars.Count-1, ChartControl.LastBarPainted)).Date : Bars.GetTime(Math.Min(Bars.Count-1, Bars.GetBar(ChartControl.LastBarTimePainted))).Date);
					bool showMessage = true;
					if (tempLastBar != Globals.MaxDate)
					{
						// For minute-built bars the first timestamp moves back one second, so a
						// bar stamped at midnight counts toward the day it closes.
						DateTime firstBarDate = Bars.BarsType.BuiltFrom == PeriodType.Minute ? Bars.GetTime(0).AddSeconds(-1).Date : Bars.GetTime(0).Date;
						showMessage = IsHistoryInsufficient(firstBarDate, tempLastBar);
					}
					
					if (showMessage)
						graphics.DrawString(UNAVAILABLE_INTRADAY_DATA_LONG_MESAGE, ChartControl.Font, solidBrushLongMessage, bounds.X+bounds.Width-unavailableIntradayDataMessageLongSizeX, bounds.Y+bounds.Height-unavailableIntradayDataMessageLongSizeY, stringFormatMessage);
				}
				else
					if ( (hlcCoreRule == HLCCalculationMode.DailyBars) && havePreviousDayBar )
					{
						// Same check against the loaded daily series, done only in daily-bar mode
						// once that series holds data.
						DateTime tempLastBar = dailyBars.Count == 0 ? Globals.MaxDate : (ChartControl.EquidistantBars ? dailyBars.GetTime(Math.Min(dailyBars.Count-1, ChartControl.LastBarPainted)).Date : dailyBars.GetTime(Math.Min(dailyBars.Count-1, dailyBars.GetBar(ChartControl.LastBarTimePainted))).Date);
						bool showMessage = true;
						if (tempLastBar != Globals.MaxDate)
							showMessage = IsHistoryInsufficient(dailyBars.GetTime(0).Date, tempLastBar);
						
						if (showMessage)
							graphics.DrawString(UNAVAILABLE_INTRADAY_DATA_LONG_MESAGE, ChartControl.Font, solidBrushLongMessage, bounds.X+bounds.Width-unavailableIntradayDataMessageLongSizeX, bounds.Y+bounds.Height-unavailableIntradayDataMessageLongSizeY, stringFormatMessage);
					}
				
				float fontHeight 			= ChartControl.Font.GetHeight();
				
				for (int i = 0; i < Values.Length; ++i)
				{				
					SolidBrush	brush				= brushes[i];
					int 		lastPivotBarIndex	= -1;
					int			lastPivotX			= -1;
					int			lastPivotY			= -1;
					SmoothingMode oldMode 			= graphics.SmoothingMode;
					Plot 		currentPlot			= Plots[i];
					DataSeries	currentData			= Values[i];
					
					int j;
					int beginningIndex;
					// Finds the newest period start at or before the last painted bar; if none
					// exists, lastPivotBarIndex stays −1 and nothing cuts the walk short.
					for (j = shadedArea.Count-1; j >= 0; --j)
					{
						beginningIndex = (int)shadedArea[j];
						
						if (beginningIndex <= LastBarIndexPainted)
							break;
					}
					if (j >= 0)
						lastPivotBarIndex = (int)shadedArea[j];
						
					using (GraphicsPath gp = new GraphicsPath())
					{
						// Keeps the label brush matching the plot color, which can be changed in
						// the plot settings.
						if (brush.Color != currentPlot.Pen.Color)
							brush.Color		= currentPlot.Pen.Color;
						
						// Walks back over at most width + 1 bars, never past the first painted
						// bar; with width 20 and last painted bar 100, it visits bars 100 down to
						// 80.
						for (int barIndex = LastBarIndexPainted; barIndex >= Math.Max(FirstBarIndexPainted, LastBarIndexPainted - width); --barIndex)
						{
							// Skips bars outside the data after Displacement, bars within
							// BarsRequired unless the chart shows them, and bars without a valid
							// value.
							if (barIndex - Displacement >= 0		&&
								barIndex - Displacement < Bars.Count	&&
								(ChartControl.ShowBarsRequired || barIndex - Displacement >= BarsRequired) 	&&
								currentData.IsValidPlot(barIndex))
							{	
								// Stops at the current period's start, so a line never reaches
								// into the previous period's levels.
								if (barIndex < lastPivotBarIndex)
									break;
							
								double val = currentData.Get(barIndex);
			
								// x up to current bar, counting backwards through values			
								int x = ChartControl.GetXByBarIdx(BarsArray[0], barIndex);
							
								// y value at max price for chart scale
								int y = ChartControl.GetYByValue(this, val);
							
								if (lastPivotX >= 0)
								{
									// Each y is forced to the first point's y, so every segment is
									// horizontal at the newest painted bar's value.
									if (y != lastPivotY)
										y = lastPivotY;
									gp.AddLine(lastPivotX - currentPlot.Pen.Width/2, lastPivotY, x - currentPlot.Pen.Width/2, y);
								}
											
								lastPivotX = x;
								lastPivotY = y;
							}
						}
						
						// Antialiasing is applied only to this path, and the previous mode is
						// restored afterwards.
						graphics.SmoothingMode = SmoothingMode.AntiAlias;
						graphics.DrawPath(currentPlot.Pen, gp);
						graphics.SmoothingMode = oldMode;
					 
						// With right alignment, the label ends at the leftmost point drawn and is
						// centered vertically on the line.
						graphics.DrawString(currentPlot.Name, ChartControl.Font, brush, lastPivotX, lastPivotY-fontHeight/2, stringFormatRight);
					}
				}
			}
		}
	}
}
