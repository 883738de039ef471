/*
 * Accumulates one price row of a profile. It tracks the row's volume, how many bars fed it, and
 * the set of TpoPeriod objects that traded there, which TpoSession later counts as TpoCount.
 */
using System;
using System.Collections.Generic;

internal class PriceLevel
{
    private int lastBarIndex;
    private long lastVolume;
    internal int Rank;
    internal double Price;
    internal int BarSwitchCount;
    internal int TpoCount;
    internal long Volume;
    internal Dictionary<TpoPeriod, TpoPeriod> PeriodMap = new Dictionary<TpoPeriod, TpoPeriod>();

    internal PriceLevel(double price)
    {
        this.TpoCount = 0;
        this.BarSwitchCount = 0;
        this.Volume = 0L;
        this.Price = price;
    }

    internal void AddPeriodVolume(int barIndex, long volume, TpoPeriod period)
    {
        if (volume < 0L)
        {
            throw new Exception(string.Format("Volume < 0, {0}", volume));
        }
        // A repeat call for the same bar swaps that bar's earlier share for the new one: 100 then
        // 130 for bar 5 adds 130 in all, not 230.
        if (this.lastBarIndex == barIndex)
        {
            this.Volume += volume - this.lastVolume;
        }
        else
        {
            this.lastBarIndex = barIndex;
            this.Volume += volume;
            this.BarSwitchCount++;
        }
        this.lastVolume = volume;
        this.PeriodMap[period] = period;
    }
}
