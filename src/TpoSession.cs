/*
 * Builds one market-profile session from bar data and derives its statistics. UpdateData, called
 * per bar, snaps each accepted bar's range to ticks, spreads its volume over the PriceLevel rows
 * in Levels, groups bars into TpoPeriod time slices and clears IsCalculated. Calculate then walks
 * every tick from LowestPrice to HighestPrice to count periods per price, find the point of
 * control and grow a value area by TPO, VWAP or volume mode. CalculateStatistics adds the initial
 * balance, trend and range figures. AdjustSessionBounds sets the session window, and SplitAt and
 * MergeWithNext edit the Context's TpoSessions list.
 */
using NinjaTrader.Indicator;
using System;
using System.Collections;
using System.Collections.Generic;

internal class TpoSession
{
    internal bool IsCalculated;
    /// <summary>
    /// Maps each tick price, as an exact double key, to its PriceLevel; the indexer below adds
    /// missing keys on read.
    /// </summary>
    internal SortedList Levels;
    internal int PeriodLimit;
    internal double InitialHigh;
    internal double InitialLow;
    internal double OverallLow;
    internal double OverallHigh;
    internal double LastClose;
    internal int LabelIndex;
    internal TpoSessionManager Context;
    /// <summary>
    /// HighestPrice and LowestPrice start inverted, so in an empty session every tick walk from
    /// LowestPrice to HighestPrice runs zero times.
    /// </summary>
    internal double HighestPrice = double.MinValue;
    internal double LowestPrice = double.MaxValue;
    internal bool RangeChanged = true;
    internal double OpenPrice = double.NaN;
    internal double OpenRangeHigh;
    internal double OpenRangeLow;
    internal double PointOfControl;
    internal TpoSession VpocLineEnd;
    internal TpoSession VvahLineEnd;
    internal TpoSession VvalLineEnd;
    internal DateTime BarTime;
    internal int StartBar;
    internal int LastUpdateBar;
    internal DateTime SessionBegin;
    internal DateTime SessionStart;
    internal DateTime SessionEnd;
    /// <summary>
    /// Under AutoSplit this holds the last period index plus one; otherwise it holds the largest
    /// TPO count at any price.
    /// </summary>
    internal int PeakPeriodIndex;
    internal List<TpoPeriod> Periods;
    internal double ValueAreaLow;
    internal double ValueAreaHigh;
    internal double VolumeValueAreaLow;
    internal double VolumeValueAreaHigh;
    internal double VolumePointOfControl;
    internal int ValueAreaPeriods;
    internal int ValueAreaTicks;
    internal NinjaTrader.Indicator.TPOChart2.ProfilePlot ChartPainter;
    private bool autoSplit;
    private string label;
    private bool isHidden = false;
    internal long TotalVolume = 0L;
    internal int TotalTpoCount = 0;
    internal int AboveCount = 0;
    internal int BelowCount = 0;
    internal int TrendScore = 0;
    internal double PriceRange = 0.0;
    internal bool WasSplit = false;

    internal TpoSession(TpoSessionManager context, int startBar, DateTime barTime, DateTime sessionBegin, DateTime sessionEnd, DateTime referenceTime, int labelMode)
    {
        this.Levels = new SortedList();
        this.IsCalculated = false;
        this.PeriodLimit = startBar;
        this.LabelIndex = -1;
        this.Periods = new List<TpoPeriod>();
        this.Context = context;
        this.BarTime = barTime;
        this.StartBar = startBar;
        DateTime adjustedBegin = sessionBegin;
        DateTime timeSessBegin = sessionBegin;
        DateTime timeSessEnd = sessionEnd;
        // AdjustSessionBounds works on local copies. Only its end is kept: SessionBegin and
        // SessionStart take barTime itself, and the adjusted begin feeds only the label.
        TpoSession.AdjustSessionBounds(context, barTime, ref adjustedBegin, ref timeSessBegin, ref timeSessEnd);
        this.SessionBegin = barTime;
        this.SessionStart = barTime;
        this.SessionEnd = timeSessEnd;
        this.OpenRangeLow = double.MaxValue;
        this.OpenRangeHigh = double.MinValue;
        // labelMode above zero labels the session by the adjusted begin's clock time. Otherwise, a
        // begin after 20:00 labels it with the next calendar day, so an evening start on the 4th
        // reads as the 5th. Week uses the full date with year, Month uses month and year, Year
        // uses the year, and the rest use month and day.
        if (labelMode > 0)
        {
            this.label = adjustedBegin.ToString("HH:mm");
        }
        else if (adjustedBegin.TimeOfDay > new TimeSpan(20, 0, 0))
        { this.label = barTime.AddDays(1).ToString("MM/dd"); }
        else if (context.SessionType == SessionTypeInternal.Week)
        { this.label = barTime.ToString("MM/dd/yy"); }
        else if (context.SessionType == SessionTypeInternal.Month)
        { this.label = barTime.ToString("MM/yy"); }
        else if (context.SessionType == SessionTypeInternal.Year)
        { this.label = barTime.ToString("yyyy"); }
        else
        {
            this.label = barTime.ToString("MM/dd");
        }
    }

    /// <summary>
    /// False when ValueAreaLow is infinite, or when OverallLow is still MaxValue, which
    /// CalculateStatistics leaves in place when the session has no periods.
    /// </summary>
    internal bool HasValueArea()
    {
        return !double.IsInfinity(this.ValueAreaLow) && !(this.OverallLow == double.MaxValue);
    }

    /// <summary>
    /// Snaps the three times to the period that holds barTime, by SessionType. SessionLength is the
    /// session length in that type's unit: minutes, days, weeks or months. Only the Minute type
    /// returns a nonzero period number. Year snaps to blocks of whole years.
    /// </summary>
    internal static int AdjustSessionBounds(TpoSessionManager context, DateTime barTime, ref DateTime sessionBegin, ref DateTime sessionStart, ref DateTime sessionEnd)
    {
        DateTime time = sessionBegin;
        TimeSpan timeOfDay = sessionBegin.TimeOfDay;
        int periodNumber = 0;
        if (context.SessionType == SessionTypeInternal.Minute)
        {
            // Example: begin 09:30, bar 10:47, SessionLength 30 gives floor(77 / 30) = 2, so the
            // begin becomes 10:30 and the end 11:00.
            periodNumber = (int)Math.Floor(barTime.Subtract(time).TotalMinutes / context.SessionLength);
            int minutes = periodNumber * context.SessionLength;
            sessionBegin = sessionBegin.AddMinutes(minutes);
            sessionStart = sessionBegin;
            // The slice shrinks to SessionLength minutes only when that lands before the given
            // end; otherwise the given end is kept, so the last slice of a day can be shorter.
            if (sessionStart.AddMinutes(context.SessionLength) < sessionEnd)
            {
                sessionEnd = sessionStart.AddMinutes(context.SessionLength);
            }
            return periodNumber;
        }
        if (context.SessionType == SessionTypeInternal.Year)
        {
            // Blocks of SessionLength years, each starting on 1 January of the bar's year.
            sessionBegin = new DateTime(barTime.Year, 1, 1);
            sessionEnd = sessionBegin.AddYears(context.SessionLength);
            return periodNumber;
        }

        if (context.SessionType == SessionTypeInternal.DaysBack)
        {
            DateTime timeDday = DateTime.Now.Date;
            if (context.SessionType == SessionTypeInternal.DaysBack)
            {
                // The anchor lives on the context, so the first DaysBack session fixes it to
                // today's date and every later session counts from the same day.
                if (context.DaysBackAnchor == DateTime.MinValue)
                {
                    context.DaysBackAnchor = DateTime.Now.Date;
                    context.Log("Set global reference date to {0} {1}", new object[] { context.DaysBackAnchor, context.SessionType });
                }

                // The window ends on the anchor day. With SessionLength 3 and the anchor on the
                // 10th, the window starts on the 8th.
                timeDday = context.DaysBackAnchor.AddDays(-context.SessionLength + 1);
            }
            timeDday = timeDday.Add(timeOfDay);

            // step by whole periods until the period holding the bar time is found
            while (!(timeDday <= barTime && timeDday.AddDays(context.SessionLength) > barTime))
            {
                // A bar later than the anchor's midnight ends the search at once, leaving the
                // window where the search stood.
                if (context.SessionType == SessionTypeInternal.DaysBack && barTime > context.DaysBackAnchor)
                {
                    break;
                }
                if (timeDday < barTime)
                {
                    timeDday = timeDday.AddDays(context.SessionLength);
                }
                else if (timeDday > barTime)
                {
                    timeDday = timeDday.AddDays(-context.SessionLength);
                }
            }

            sessionBegin = timeDday;
            sessionStart = timeDday;
            sessionEnd = timeDday.AddDays(context.SessionLength);

            // The first lookup finds the instrument session at or after the window start plus ten
            // minutes. The second starts ten minutes after that session's end and puts the
            // following session's begin into timeLastSess.
            if (context.SourceBars != null)
            {
                DateTime timeLastSess, timeNextSess;

                context.SourceBars.Session.GetNextBeginEnd(sessionStart.AddMinutes(10.0), out timeLastSess, out timeNextSess);

                context.SourceBars.Session.GetNextBeginEnd(timeNextSess.AddMinutes(10.0), out timeLastSess, out timeNextSess);

                // for single day profiles, end the session where the instrument's session begins
                if (sessionEnd > timeLastSess && timeLastSess > sessionStart && context.SessionLength == 1)
                {
                    context.Log("Adjust session end time from {0} tp {1}", new object[] { sessionEnd, timeLastSess });
                    sessionEnd = timeLastSess;
                }
            }

            return periodNumber;
        }
        if (context.SessionType == SessionTypeInternal.Week)
        {
            // sessionStart is not changed for Week. The length is 7 * SessionLength days, so 2
            // gives 14.
            barTime = TpoSessionManager.GetWeekStart(barTime, DayOfWeek.Sunday);
            sessionBegin = barTime;
            sessionEnd = sessionBegin.AddDays((7 * (context.SessionLength - 1)) + 7);
            return periodNumber;
        }

        if (context.SessionType == SessionTypeInternal.Month)
        {
            // Blocks of SessionLength months are counted from January of the bar's year. With 3,
            // they start in January, April, July and October.
            DateTime monthStart = new DateTime(barTime.Year, 1, 1);

            while (!(monthStart <= barTime && monthStart.AddMonths(context.SessionLength) > barTime))
            {
                if (monthStart < barTime)
                {
                    monthStart = monthStart.AddMonths(context.SessionLength);
                }
                else if (monthStart > barTime)
                {
                    monthStart = monthStart.AddMonths(-context.SessionLength);
                }
            }

            barTime = monthStart;
            sessionBegin = barTime;
            sessionEnd = monthStart;
            // The end walks day by day to the first day after the block. An April start with 3
            // months ends on July 1, a December start with 1 month on January 1, and a January
            // start with 12 months on January 1 of the next year.
            while (sessionEnd < monthStart.AddMonths(context.SessionLength))
            {
                sessionEnd = sessionEnd.AddDays(1.0);
            }
        }
        return periodNumber;
    }

    public void LogMessage(string format, params object[] args)
    {
        this.Context.Log(format, args);
    }

    /// <summary>
    /// Clears the price rows, periods, extremes and open range so the next UpdateData calls rebuild
    /// the profile. The session bounds and label are kept, and the statistics fields keep their old
    /// values until Calculate runs again.
    /// </summary>
    internal void Reset()
    {
        this.Levels.Clear();
        this.IsCalculated = false;
        this.PeriodLimit = int.MaxValue;
        this.LabelIndex = -1;
        this.HighestPrice = double.MinValue;
        this.LowestPrice = double.MaxValue;
        this.OpenPrice = double.NaN;
        this.Periods.Clear();
        this.OpenRangeLow = double.MaxValue;
        this.OpenRangeHigh = double.MinValue;
        this.VpocLineEnd = null;
        this.VvahLineEnd = null;
        this.VvalLineEnd = null;
    }

    internal void Calculate()
    {
        // The body runs once per change: UpdateData, Reset and the AutoSplit setter clear
        // IsCalculated, and CalculateStatistics sets it again at the end.
        if (!this.IsCalculated)
        {
            this.TotalVolume = 0L;
            double tickSize = this.Context.TickSize;
            int totalTpos = 0;
            int maxTpos = 0;
            double peakPrice = 0.0;
            // midPrice is the tick-rounded middle of the range. It breaks ties for the TPO peak
            // and is the centre the TPO value area mirrors the peak around.
            double midPrice = this.Context.RoundToTick((this.HighestPrice + this.LowestPrice) / 2.0);
            double level = this.LowestPrice;
            // Reading every tick through the indexer creates an empty PriceLevel for each tick no
            // bar touched. TpoCount becomes the number of distinct periods that traded at the
            // price.
            for (; level <= this.HighestPrice; level = this.NextTick(level))
            {
                PriceLevel priceLevel = this[level];
                this.TotalVolume += priceLevel.Volume;
                int count = priceLevel.PeriodMap.Count;
                priceLevel.TpoCount = count;
                totalTpos += count;
                // Ties go to the price nearer midPrice, and on equal distance the lower one found
                // first stays. Example: mid 100.00 with 6 TPOs at both 99.50 and 100.25 picks
                // 100.25, which is 0.25 away rather than 0.50.
                if ((count > maxTpos) || ((count == maxTpos) && (Math.Abs(peakPrice - midPrice) > Math.Abs(level - midPrice))))
                {
                    maxTpos = count;
                    peakPrice = level;
                }
            }
            // GetLastPeriodIndex reads the last period, so AutoSplit needs at least one period
            // here.
            if (this.AutoSplit)
            {
                this.PeakPeriodIndex = this.GetLastPeriodIndex();
            }
            else
            {
                this.PeakPeriodIndex = maxTpos;
            }

            double price;
            double highVA;
            double lowVA;
            PriceLevel current;
            if (this.Context.ValueAreaMode == ValueAreaCalculation.VWAP)
            {
                long totalVolume = 0L;
                double weightedSum = 0.0;
                for (level = this.LowestPrice; level <= this.HighestPrice; level = this.NextTick(level))
                {
                    current = this[level];
                    totalVolume += current.Volume;
                    weightedSum += level * current.Volume;
                }
                // The quotient is computed before the check. With zero volume the weighted sum is
                // also zero, so it is NaN and is replaced by the range middle below.
                level = weightedSum / totalVolume;
                if (totalVolume > 0L)
                {
                    // The mean is clamped into the range and rounded, and that price becomes the
                    // VWAP point of control.
                    level = this.Context.RoundToTick(Math.Max(Math.Min(level, this.HighestPrice), this.LowestPrice));
                }
                else
                {
                    level = this.Context.RoundToTick((this.HighestPrice + this.LowestPrice) / 2.0);
                }
                price = level;
                highVA = price;
                lowVA = price;
                long volume = this[price].Volume;
                // Each pass widens the area one tick up and one tick down, adding both volumes,
                // until it holds ValueAreaPercent of the total: with 70 and a total of 1000 it
                // stops at 700 or more. Steps past the range add 0 through GetVolumeAt, which is
                // why the bounds are clamped after the loop.
                while (volume < ((totalVolume * this.Context.ValueAreaPercent) / 100.0))
                {
                    highVA = this.NextTick(highVA);
                    volume += this.GetVolumeAt(highVA);
                    lowVA = this.PreviousTick(lowVA);
                    volume += this.GetVolumeAt(lowVA);
                }
                highVA = this.Context.RoundToTick(Math.Min(highVA, this.HighestPrice));
                lowVA = this.Context.RoundToTick(Math.Max(lowVA, this.LowestPrice));
            }
            else if (this.Context.ValueAreaMode == ValueAreaCalculation.Volume)
            {
                this.CalculateVolumeValueArea(out highVA, out lowVA, out price);
            }
            else
            {
                // upper and lower mirror the peak around midPrice: mid 100.00 and peak 99.75 give
                // 100.25 and 99.75.
                double upper = this.Context.RoundToTick(midPrice + Math.Abs(midPrice - peakPrice));
                double lower = this.Context.RoundToTick(midPrice - Math.Abs(midPrice - peakPrice));
                if ((upper >= this.LowestPrice) && (upper <= this.HighestPrice) && (lower >= this.LowestPrice) && (lower <= this.HighestPrice) && (lower != upper))
                {
                    PriceLevel upperLevel = this[upper];
                    PriceLevel lowerLevel = this[lower];
                    // When both mirrored prices have equal counts, the peak moves to the side with
                    // more TPOs beyond it, counting strictly above upper and strictly below lower.
                    // A tie picks lower.
                    if (upperLevel.TpoCount == lowerLevel.TpoCount)
                    {
                        int countAbove = 0;
                        int countBelow = 0;
                        for (level = this.LowestPrice; level <= this.HighestPrice; level = this.NextTick(level))
                        {
                            current = this[level];
                            if (level > upper)
                            {
                                countAbove += current.TpoCount;
                            }
                            else if (level < lower)
                            {
                                countBelow += current.TpoCount;
                            }
                        }
                        if (countAbove == countBelow)
                        {
                            peakPrice = lower;
                        }
                        else if (countAbove > countBelow)
                        {
                            peakPrice = upper;
                        }
                        else
                        {
                            peakPrice = lower;
                        }
                    }
                }
                price = peakPrice;
                highVA = price;
                lowVA = price;
                int tpos = this[price].TpoCount;
                // Each pass adds two ticks on one side. It goes up when the next two rows above
                // hold at least as many TPOs as the next two below and the top is not reached, and
                // down otherwise. Example: 3+2 above against 4+0 below goes up.
                while (tpos < ((totalTpos * this.Context.ValueAreaPercent) / 100.0))
                {
                    if (this.GetTpoCountAt(highVA + tickSize) + this.GetTpoCountAt(highVA + (tickSize * 2.0)) >= (this.GetTpoCountAt(lowVA - tickSize) + this.GetTpoCountAt(lowVA - (tickSize * 2.0))) && highVA < this.HighestPrice)
                    {
                        tpos += this.GetTpoCountAt(highVA + tickSize) + this.GetTpoCountAt(highVA + (tickSize * 2.0));
                        // The upper bound is capped at HighestPrice, and reaching it stops further
                        // upward steps through the condition above.
                        highVA = Math.Min(this.HighestPrice, this.Context.RoundToTick(highVA + (tickSize * 2.0)));
                    }
                    else
                    {
                        tpos += this.GetTpoCountAt(lowVA - tickSize) + this.GetTpoCountAt(lowVA - (tickSize * 2.0));
                        lowVA = this.Context.RoundToTick(lowVA - (tickSize * 2.0));
                    }
                }
            }
            this.ValueAreaHigh = lowVA;
            this.ValueAreaLow = highVA;
            // The point of control is the adjusted peak in TPO mode, the clamped mean in VWAP
            // mode, and the highest-volume row in Volume mode.
            this.PointOfControl = price;
            // In Volume mode the results of the earlier call are reused, so the volume value area
            // is worked out once.
            if (this.Context.ValueAreaMode != ValueAreaCalculation.Volume)
            {
                this.CalculateVolumeValueArea(out highVA, out lowVA, out price);
            }
            this.VolumeValueAreaHigh = lowVA;
            this.VolumeValueAreaLow = highVA;
            this.VolumePointOfControl = price;
            // CalculateStatistics reads PointOfControl, so it must run after the assignments
            // above.
            this.CalculateStatistics();
        }
    }

    /// <summary>
    /// Splits the session's TPOs around the point of control, scores the trend across periods, and
    /// takes the initial balance and overall extremes from the periods. The returned price is the
    /// first tick past HighestPrice.
    /// </summary>
    private double CalculateStatistics()
    {
        double level;
        double initialLow = double.MaxValue;
        double initialHigh = double.MinValue;
        double overallHigh = double.MinValue;
        double overallLow = double.MaxValue;
        int rowCount = this.Context.InitialBalancePeriods;
        this.TotalTpoCount = 0;
        this.AboveCount = 0;
        this.BelowCount = 0;
        for (level = this.LowestPrice; level <= this.HighestPrice; level = this.NextTick(level))
        {
            PriceLevel priceLevel = this[level];
            this.TotalTpoCount += priceLevel.TpoCount;
            // Rows within half a tick of the point of control go into neither count.
            if ((level - this.PointOfControl) < -(this.Context.TickSize / 2.0))
            {
                this.AboveCount += priceLevel.TpoCount;
            }
            else if ((level - this.PointOfControl) > (this.Context.TickSize / 2.0))
            {
                this.BelowCount += priceLevel.TpoCount;
            }
        }
        this.TrendScore = 0;
        TpoPeriod previous = null;
        // Each consecutive pair of periods scores +1 or -1 for a higher or lower high, and again
        // for the low. Three periods, each with a higher high and higher low than the one before,
        // score +4.
        foreach (TpoPeriod period in this.Periods)
        {
            if (previous != null)
            {
                if (period.High > previous.High)
                {
                    this.TrendScore++;
                }
                else if (period.High < previous.High)
                {
                    this.TrendScore--;
                }
                if (period.Low > previous.Low)
                {
                    this.TrendScore++;
                }
                else if (period.Low < previous.Low)
                {
                    this.TrendScore--;
                }
            }
            // The overall extremes use the periods' tick-snapped Low and High, not RawLow and
            // RawHigh.
            overallLow = Math.Min(overallLow, period.Low);
            overallHigh = Math.Max(overallHigh, period.High);
            previous = period;
        }
        this.PriceRange = this.Context.RoundToTick(this.HighestPrice - this.LowestPrice);
        // The initial balance spans the first InitialBalancePeriods periods, or as many as exist.
        // With no periods it stays at the MinValue/MaxValue start values.
        for (int i = 0; i < rowCount; i++)
        {
            if (this.Periods.Count > i)
            {
                TpoPeriod period = this.Periods[i];
                initialLow = Math.Min(initialLow, period.Low);
                initialHigh = Math.Max(initialHigh, period.High);
            }
        }
        this.InitialHigh = initialHigh;
        this.InitialLow = initialLow;
        this.OverallHigh = overallHigh;
        this.OverallLow = overallLow;
        this.IsCalculated = true;
        return level;
    }

    /// <summary>
    /// The point of control is the first row with the largest volume in an upward scan with a
    /// strict comparison, so ties go to the lowest price. The area then grows one tick at a time
    /// toward the larger neighbour, preferring up on equal volume, until it holds ValueAreaPercent
    /// of the total.
    /// </summary>
    private void CalculateVolumeValueArea(out double high, out double low, out double pointOfControl)
    {
        long totalVolume = 0L;
        long maxVolume = 0L;
        double peakPrice = 0.0;
        double tickSize = this.Context.TickSize;
        for (double level = this.LowestPrice; level <= this.HighestPrice; level = this.NextTick(level))
        {
            PriceLevel priceLevel = this[level];
            if (priceLevel.Volume > maxVolume)
            {
                peakPrice = priceLevel.Price;
                maxVolume = priceLevel.Volume;
            }
            totalVolume += priceLevel.Volume;
        }
        pointOfControl = peakPrice;
        high = pointOfControl;
        low = pointOfControl;
        long volume = this[pointOfControl].Volume;
        while (volume < ((this.Context.ValueAreaPercent * totalVolume) / 100.0))
        {
            if ((this.GetVolumeAt(high + tickSize) >= this.GetVolumeAt(low - tickSize)) && (high < this.HighestPrice))
            {
                volume += this.GetVolumeAt(high + tickSize);
                high = Math.Min(this.HighestPrice, this.Context.RoundToTick(high + tickSize));
            }
            else
            {
                // The downward branch ends the loop once the bottom is reached. While the top is
                // not reached, an empty row below never beats the row above, so the loop cannot
                // stall.
                if (low <= this.LowestPrice)
                {
                    break;
                }
                volume += this.GetVolumeAt(low - tickSize);
                low = this.Context.RoundToTick(low - tickSize);
            }
        }
        high = this.Context.RoundToTick(Math.Min(high, this.HighestPrice));
        low = this.Context.RoundToTick(Math.Max(low, this.LowestPrice));
    }

    internal void Recalculate()
    {
        this.Calculate();
    }

    internal int GetLabelIndex(TpoPeriod period)
    {
        return period.LabelIndex;
    }

    internal string GetLabelCharacter(TpoPeriod period)
    {
        int index = this.GetLabelIndex(period);
        // The letter wraps around TpoChars. With 26 characters, index 27 gives the second
        // character.
        return this.Context.TpoChars.Substring(index % this.Context.TpoChars.Length, 1);
    }

    /// <summary>
    /// Each step goes through RoundToTick, so repeated walks over the range hit the same double
    /// keys in Levels instead of drifting, as adding a tick size such as 0.1 over and over would.
    /// </summary>
    internal double NextTick(double price)
    {
        return this.Context.RoundToTick(price + this.Context.TickSize);
    }

    internal double PreviousTick(double price)
    {
        return this.Context.RoundToTick(price - this.Context.TickSize);
    }

    /// <summary>
    /// A price outside the current range gives 0 without reading the indexer, so the value-area
    /// loops can probe past the range without adding rows to Levels; GetVolumeAt works the same
    /// way.
    /// </summary>
    private int GetTpoCountAt(double price)
    {
        price = this.Context.RoundToTick(price);
        int num;
        if ((price >= this.LowestPrice) && (price <= this.HighestPrice))
        {
            num = this[price].TpoCount;
        }
        else
        {
            num = 0;
        }
        return num;
    }

    private long GetVolumeAt(double price)
    {
        price = this.Context.RoundToTick(price);
        long num;
        if ((price >= this.LowestPrice) && (price <= this.HighestPrice))
        {
            num = this[price].Volume;
        }
        else
        {
            num = 0L;
        }
        return num;
    }

    internal int GetPeriodIndex(TpoPeriod period)
    {
        return period.PeriodIndex;
    }

    /// <summary>
    /// Adds one to the last period's index; Periods must not be empty.
    /// </summary>
    internal int GetLastPeriodIndex()
    {
        return this.GetPeriodIndex(this.Periods[this.Periods.Count - 1]) + 1;
    }

    /// <summary>
    /// Rounding the tick quotient to 7 decimals removes float error before Floor or Ceiling. For
    /// example, 0.3 / 0.1 is 2.9999999999999996, which floors to 2 without the rounding and to 3
    /// with it.
    /// </summary>
    private double RoundPrecision(double value)
    {
        return Math.Round(value, 7);
    }

    /// <summary>
    /// Snaps down to the tick grid, while CeilingToTick snaps up; UpdateData uses the pair to widen
    /// each bar to whole ticks.
    /// </summary>
    private double FloorToTick(double price)
    {
        return this.Context.RoundToTick(Math.Floor(this.RoundPrecision(price / this.Context.TickSize)) * this.Context.TickSize);
    }

    private double CeilingToTick(double price)
    {
        return this.Context.RoundToTick(Math.Ceiling(this.RoundPrecision(price / this.Context.TickSize)) * this.Context.TickSize);
    }

    internal void UpdateData(int barIndex, int volumeBarIndex, DateTime time, double open, double low, double high, double close, long volume, bool option)
    {
        try
        {
            // Bars outside SessionStart to SessionEnd, with both ends included, change nothing.
            if ((time >= this.SessionStart) && (time <= this.SessionEnd))
            {
                double lowTick = this.FloorToTick(low);
                double highTick = this.CeilingToTick(high);
                double level = lowTick;
                int ticks = this.Context.PriceToTickIndex(highTick - lowTick);
                // Volume is split evenly over ticks plus one rows using integer division: ticks 2
                // and volume 10 give 3 per row.
                long volumePerTick = volume / (ticks + 1);
                if (this.HighestPrice < highTick)
                {
                    this.HighestPrice = highTick;
                    this.RangeChanged = true;
                }
                if (this.LowestPrice > lowTick)
                {
                    this.LowestPrice = lowTick;
                    this.RangeChanged = true;
                }
                if (double.IsNaN(this.OpenPrice))
                {
                    this.OpenPrice = open;
                }
                this.LastClose = close;
                this.IsCalculated = false;
                TpoPeriod period = null;
                if (this.Periods.Count > 0)
                {
                    period = this.Periods[this.Periods.Count - 1];
                }
                // A new period starts when there is none or the last one ended before this bar, so
                // a bar exactly at EndTime stays in the current period. GetTpoStart supplies the
                // period's start, length and label number.
                if ((period == null) || (period.EndTime < time))
                {
                    TimeSpan offset;
                    int labelIndex;
                    DateTime periodStart = this.Context.GetTpoStart(time, out offset, out labelIndex);
                    this.Periods.Add(new TpoPeriod(this.Periods.Count, barIndex, periodStart, offset, labelIndex));
                    period = this.Periods[this.Periods.Count - 1];
                    this.IsCalculated = false;
                }
                // Only bars within OpenRangeMinutes minutes after SessionBegin count here, and a bar
                // exactly at the begin is excluded.
                if ((time > this.SessionBegin) && (time <= this.SessionBegin.AddMinutes(this.Context.OpenRangeMinutes)))
                {
                    this.OpenRangeLow = Math.Min(this.OpenRangeLow, lowTick);
                    this.OpenRangeHigh = Math.Max(this.OpenRangeHigh, highTick);
                }
                // A zero-volume bar still moves the range, period and open range, but adds no
                // volume and no TPO to any row.
                if (volume > 0L)
                {
                    while (level <= highTick)
                    {
                        // The row equal to the bar's raw high takes the remainder, so the shares
                        // add up to volume: 10 - 3 * 2 gives 4 at the top. This happens only when
                        // high lies on the tick grid.
                        if (level == high)
                        {
                            volumePerTick = volume - (volumePerTick * ticks);
                        }
                        // Passing volumeBarIndex lets a bar that updates again replace its earlier
                        // share in each row instead of adding to it.
                        this[level].AddPeriodVolume(volumeBarIndex, volumePerTick, period);
                        level = this.NextTick(level);
                    }
                }
                // The period gets the tick-snapped low and high as its range, and the raw low and
                // high as RawLow and RawHigh.
                this.IsCalculated = !period.UpdateRange(open, lowTick, highTick, close, low, high) && this.IsCalculated;
                this.LastUpdateBar = barIndex;
            }
        }
        catch (Exception exception)
        {
            // The failure is logged with the bar time and session bounds and then rethrown, so the
            // caller still sees it.
            this.LogMessage("Update Failed; {0} {1} {2}", new object[] { time, this.SessionStart, this.SessionEnd });
            NinjaTrader.Indicator.Indicator.msglog("TPO", "Exception in MarketData.Update {0} {1}", new object[] { exception.ToString(), 0 });
            throw;
        }
    }

    /// <summary>
    /// These extensions add or subtract half, one and two times the initial range. With InitialHigh
    /// 102 and InitialLow 100 they give 103, 104 and 106 above and 99, 98 and 96 below. They rely
    /// on CalculateStatistics having set both values.
    /// </summary>
    internal double HighHalfExtension()
    {
        return this.InitialHigh + ((this.InitialHigh - this.InitialLow) / 2.0);
    }

    internal double HighExtension()
    {
        return this.InitialHigh + (this.InitialHigh - this.InitialLow);
    }

    internal double HighDoubleExtension()
    {
        return this.InitialHigh + ((this.InitialHigh - this.InitialLow) * 2.0);
    }

    internal double LowHalfExtension()
    {
        return this.InitialLow - ((this.InitialHigh - this.InitialLow) / 2.0);
    }

    internal double LowExtension()
    {
        return this.InitialLow - (this.InitialHigh - this.InitialLow);
    }

    internal double LowDoubleExtension()
    {
        return this.InitialLow - ((this.InitialHigh - this.InitialLow) * 2.0);
    }

    /// <summary>
    /// Reading a missing price creates and stores an empty PriceLevel, since the non-generic
    /// SortedList returns null for an absent key. Prices match only as exact doubles.
    /// </summary>
    internal PriceLevel this[double price]
    {
        get
        {
            PriceLevel level = (PriceLevel)this.Levels[price];
            if (level == null)
            {
                level = new PriceLevel(price);
                this.Levels[price] = level;
            }
            return level;
        }
        set
        {
            this.Levels[price] = value;
        }
    }

    internal string Label
    {
        get
        {
            return this.label;
        }
        set
        {
            this.label = value;
        }
    }

    public bool IsHidden
    {
        get
        {
            return this.isHidden;
        }
        set
        {
            this.isHidden = value;
        }
    }

    internal bool AutoSplit
    {
        get
        {
            return this.autoSplit;
        }
        set
        {
            // Changing the mode clears IsCalculated because PeakPeriodIndex depends on it.
            this.autoSplit = value;
            this.IsCalculated = false;
        }
    }

    /// <summary>
    /// Cuts this session at the period's start time. The new session runs from there to the old end
    /// and sits right after this one in TpoSessions, while this session now ends at the cut. No
    /// rows or periods move across, so the new session starts empty. Nothing is cut when the period
    /// is null or starts at SessionStart, but LoadCustomSessions runs either way.
    /// </summary>
    internal void SplitAt(TpoPeriod period)
    {
        if ((period != null) && (this.SessionStart != period.StartTime))
        {
            this.WasSplit = true;
            NinjaTrader.Indicator.Indicator.msglog("TPO", "SplitSession {0} :{1} {2}", new object[] { this.BarTime, this.SessionStart, period.StartTime });
            // The new session takes the period's StartBar as its start bar and uses labelMode 1.
            TpoSession session = new TpoSession(this.Context, period.StartBar, period.StartTime, this.SessionStart, this.SessionEnd, period.StartTime, 1);
            // The bounds the constructor set are overwritten so the new session spans exactly the
            // cut to the old end.
            session.SessionStart = period.StartTime;
            session.SessionBegin = period.StartTime;
            session.SessionEnd = this.SessionEnd;
            session.WasSplit = true;
            session.Label = this.Context.FormatSessionLabel(session);
            this.SessionEnd = period.StartTime;
            int index = this.Context.TpoSessions.IndexOf(this);
            if (index == (this.Context.TpoSessions.Count - 1))
            {
                this.Context.TpoSessions.Add(session);
            }
            else
            {
                this.Context.TpoSessions.Insert(index + 1, session);
            }
        }
        this.Context.LoadCustomSessions();
    }

    /// <summary>
    /// Extends this session to the next one's end and removes the next session from TpoSessions,
    /// without carrying over its rows or periods. For the last session nothing merges, but
    /// LoadCustomSessions still runs.
    /// </summary>
    internal void MergeWithNext()
    {
        int index = this.Context.TpoSessions.IndexOf(this);
        if (index < (this.Context.TpoSessions.Count - 1))
        {
            TpoSession next = this.Context.TpoSessions[index + 1];
            this.SessionEnd = next.SessionEnd;
            this.Label = this.Context.FormatSessionLabel(this);
            this.Context.TpoSessions.Remove(next);
            foreach (TpoSession session in this.Context.TpoSessions)
            {
                this.LogMessage("Session After Merge: Name:{0} Start:{1} End:{2} ID:{3}", new object[] { session.Label, session.SessionStart, session.SessionEnd, session.BarTime });
            }
            this.WasSplit = true;
        }
        this.Context.LoadCustomSessions();
    }

    /// <summary>
    /// Counts the tick steps across the range, so the row count is one more: 100.00 to 101.00 with
    /// tick 0.25 gives 4 steps and 5 rows.
    /// </summary>
    public int TickCount
    {
        get
        {
            return (int)Math.Round((this.HighestPrice - this.LowestPrice) / this.Context.TickSize);
        }
    }
}
