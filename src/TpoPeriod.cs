/*
 * Tracks one time slice of a profile session: its open, its last price, and its high and low, both
 * as tick-snapped values and as raw bar prices. The constructor seeds the extremes with
 * MaxValue/MinValue and the open with NaN, so the first UpdateRange takes the bar's values as they
 * are.
 */
using System;

internal class TpoPeriod
{
    internal double High;
    internal double LastPrice;
    internal double OpenPrice;
    internal double Low;
    internal double RawHigh;
    internal double RawLow;
    internal DateTime StartTime;
    internal int StartBar;
    internal int PeriodIndex;
    internal TimeSpan Offset;
    internal int LabelIndex;

    internal TpoPeriod(int periodIndex, int startBar, DateTime startTime, TimeSpan offset, int labelIndex)
    {
        this.PeriodIndex = periodIndex;
        this.StartBar = startBar;
        this.StartTime = startTime;
        this.Low = double.MaxValue;
        this.High = double.MinValue;
        this.OpenPrice = double.NaN;
        this.LastPrice = double.MinValue;
        this.RawLow = double.MaxValue;
        this.RawHigh = double.MinValue;
        this.Offset = offset;
        this.LabelIndex = labelIndex;
    }

    /// <summary>
    /// Returns true only when the snapped low or high widened. The open comes from the first call
    /// only, and the last price from every call.
    /// </summary>
    internal bool UpdateRange(double open, double low, double high, double last, double rawLow, double rawHigh)
    {
        if (double.IsNaN(this.OpenPrice))
        {
            this.OpenPrice = open;
        }
        low = Math.Min(this.Low, low);
        high = Math.Max(this.High, high);
        this.RawLow = Math.Min(this.RawLow, rawLow);
        this.RawHigh = Math.Max(this.RawHigh, rawHigh);
        bool flag = (low != this.Low) || (high != this.High);
        this.Low = low;
        this.High = high;
        this.LastPrice = last;
        return flag;
    }

    internal DateTime EndTime
    {
        get
        {
            return this.StartTime.Add(this.Offset);
        }
    }
}
