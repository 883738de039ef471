/*
 * Supplies factory methods on the base Indicator class that hand out child indicators such as
 * StdError, Stochastics, T3 or TSI, reusing an existing instance when one with the same parameters
 * and input already exists. Each factory first scans its own cache array without locking. It then
 * locks its own shared instance, passes every parameter through that instance's property setters
 * and reads it back, and scans again before building a new child. A new child copies four settings
 * from the host, is added to Indicators, has SetUp called, and is appended by replacing the cache
 * array with a copy one slot longer. Overloads without a series argument forward the host's Input.
 */
#region Using declarations
using System;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
#endregion

// This namespace holds all indicators and is required. Do not change it.
namespace NinjaTrader.Indicator
{
    /// <summary>
    /// Standard error.
    /// </summary>
    public abstract partial class Indicator : IndicatorBase
    {
        /// <summary>
        /// Returns the StdError child for this input and period, creating and caching one on first
        /// request. A second call with the same period and an input that EqualsInput accepts
        /// returns the very same object, so every caller shares its state and values.
        /// </summary>
        public StdError StdError(IDataSeries input, int period)
        {
            // Fast path outside the lock. The cache field only ever receives a fully filled array,
            // so an unlocked reader sees either the old array or the new one. While the field is
            // still null, as on the first call, the scan is skipped. The scan is linear, so lookup
            // cost grows with the number of distinct period and input pairs requested.
            if (stdErrorCache != null)
                for (int idx = 0; idx < stdErrorCache.Length; idx++)
                    if (stdErrorCache[idx].Period == period && stdErrorCache[idx].EqualsInput(input))
                        return stdErrorCache[idx];
            
            // The lock serializes both the cache growth and the writes to the shared instance's
            // properties, so the value read back on the next line is the one this thread just
            // stored.
            lock (stdErrorShared)
			{
                // Setting and then re-reading the property makes period whatever the StdError
                // property yields after assignment. That value, not the raw argument, is used for
                // matching and for the new child, so two arguments that the property maps to the
                // same value end up on one cache entry.
                stdErrorShared.Period = period;
                period = stdErrorShared.Period;
                // The second scan inside the lock catches an entry another thread added between
                // the fast path and acquiring the lock. It also finds a match on the read-back
                // period, which the first scan, using the raw argument, could miss.
                if (stdErrorCache != null)
                    for (int idx = 0; idx < stdErrorCache.Length; idx++)
                        if (stdErrorCache[idx].Period == period && stdErrorCache[idx].EqualsInput(input))
                            return stdErrorCache[idx];
                
                StdError indicator = new StdError();
                // The child takes the host's BarsRequired, CalculateOnBarClose,
                // ForceMaximumBarsLookBack256 and MaximumBarsLookBack as they are at creation
                // time. These are not part of the cache key, so a later call made after the host
                // changes them still returns the earlier instance with the old values.
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Period = period;
                // The child is registered in the host's Indicators collection before SetUp runs.
                // If SetUp throws, the exception leaves the lock before the cache assignment
                // below. The child then stays in Indicators without a cache entry, and the next
                // call builds another.
                Indicators.Add(indicator);
                indicator.SetUp();

                // Copy-on-write growth: a cache of 2 entries yields a new array of length 3, with
                // slots 0 and 1 copied from the old array and the new child in slot 2. With a null
                // cache the array has length 1 and holds only the new child.
                StdError[] tmp = new StdError[stdErrorCache == null ? 1 : stdErrorCache.Length + 1];
                if (stdErrorCache != null)
                    stdErrorCache.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                // The filled array is published in one reference assignment, which lets the
                // unlocked scan read the field without ever meeting an empty slot.
                stdErrorCache = tmp;
                return indicator;
            }
        }
    }

    /// <summary>
    /// Stochastics.
    /// </summary>
    public abstract partial class Indicator : IndicatorBase
    {
        /// <summary>
        /// Uses the host's own Input series as the data source and forwards to the overload that
        /// takes an explicit series.
        /// </summary>
        public Stochastics Stochastics(int periodD, int periodK, int smooth)
        {
            return Stochastics(Input, periodD, periodK, smooth);
        }

        public Stochastics Stochastics(IDataSeries input, int periodD, int periodK, int smooth)
        {
            // An entry matches only when PeriodD, PeriodK and Smooth are all equal and EqualsInput
            // accepts the series. For example, (3, 14, 7) and (3, 14, 5) on the same input give
            // two separate instances.
            if (stochasticsCache != null)
                for (int idx = 0; idx < stochasticsCache.Length; idx++)
                    if (stochasticsCache[idx].PeriodD == periodD && stochasticsCache[idx].PeriodK == periodK && stochasticsCache[idx].Smooth == smooth && stochasticsCache[idx].EqualsInput(input))
                        return stochasticsCache[idx];
            
            // Stochastics has its own shared lock object, so creating a Stochastics child never
            // waits on a StdError or StochasticsFast creation running at the same time.
            lock (stochasticsShared)
			{
                // Each of the three parameters is written to the shared instance and read back in
                // turn. The key for the second scan and for the new child is therefore built from
                // property values rather than raw arguments.
                stochasticsShared.PeriodD = periodD;
                periodD = stochasticsShared.PeriodD;
                stochasticsShared.PeriodK = periodK;
                periodK = stochasticsShared.PeriodK;
                stochasticsShared.Smooth = smooth;
                smooth = stochasticsShared.Smooth;
                // If the setters map any argument to a different value, this scan can return an
                // entry that the unlocked scan above did not match.
                if (stochasticsCache != null)
                    for (int idx = 0; idx < stochasticsCache.Length; idx++)
                        if (stochasticsCache[idx].PeriodD == periodD && stochasticsCache[idx].PeriodK == periodK && stochasticsCache[idx].Smooth == smooth && stochasticsCache[idx].EqualsInput(input))
                            return stochasticsCache[idx];
                
                // Construction follows the same order as every factory here: copy host settings,
                // set Input, set the read-back parameters, register, call SetUp, then append to
                // the cache.
                Stochastics indicator = new Stochastics();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.PeriodD = periodD;
                indicator.PeriodK = periodK;
                indicator.Smooth = smooth;
                Indicators.Add(indicator);
                indicator.SetUp();

                // The new array holds every earlier Stochastics child in its original order
                // followed by this one, so older entries keep their positions and remain found
                // first by the linear scans.
                Stochastics[] tmp = new Stochastics[stochasticsCache == null ? 1 : stochasticsCache.Length + 1];
                if (stochasticsCache != null)
                    stochasticsCache.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                stochasticsCache = tmp;
                return indicator;
            }
        }
    }

    /// <summary>
    /// Fast Stochastics.
    /// </summary>
    public abstract partial class Indicator : IndicatorBase
    {
        /// <summary>
        /// Forwards with the host's Input as the series, keeping the same PeriodD and PeriodK order
        /// as the explicit overload.
        /// </summary>
        public StochasticsFast StochasticsFast(int periodD, int periodK)
        {
            return StochasticsFast(Input, periodD, periodK);
        }

        /// <summary>
        /// Same two-phase lookup as Stochastics, but keyed on PeriodD, PeriodK and input only, with
        /// a separate cache array and shared lock object.
        /// </summary>
        public StochasticsFast StochasticsFast(IDataSeries input, int periodD, int periodK)
        {
            // With no Smooth in the key, every StochasticsFast on a given input with the same two
            // periods is one shared instance.
            if (stochasticsFastCache != null)
                for (int idx = 0; idx < stochasticsFastCache.Length; idx++)
                    if (stochasticsFastCache[idx].PeriodD == periodD && stochasticsFastCache[idx].PeriodK == periodK && stochasticsFastCache[idx].EqualsInput(input))
                        return stochasticsFastCache[idx];
            
            lock (stochasticsFastShared)
			{
                // Both periods pass through the shared instance's setters before matching. A
                // caller passing an out-of-range value gets whatever the setter keeps, and that
                // kept value becomes the new child's setting.
                stochasticsFastShared.PeriodD = periodD;
                periodD = stochasticsFastShared.PeriodD;
                stochasticsFastShared.PeriodK = periodK;
                periodK = stochasticsFastShared.PeriodK;
                if (stochasticsFastCache != null)
                    for (int idx = 0; idx < stochasticsFastCache.Length; idx++)
                        if (stochasticsFastCache[idx].PeriodD == periodD && stochasticsFastCache[idx].PeriodK == periodK && stochasticsFastCache[idx].EqualsInput(input))
                            return stochasticsFastCache[idx];
                
                StochasticsFast indicator = new StochasticsFast();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.PeriodD = periodD;
                indicator.PeriodK = periodK;
                // Registration precedes SetUp here as well, so a failing SetUp leaves a registered
                // child that the cache does not list.
                Indicators.Add(indicator);
                indicator.SetUp();

                // Growing by exactly one slot per new child means the array length always equals
                // the number of StochasticsFast children this host has created and cached.
                StochasticsFast[] tmp = new StochasticsFast[stochasticsFastCache == null ? 1 : stochasticsFastCache.Length + 1];
                if (stochasticsFastCache != null)
                    stochasticsFastCache.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                stochasticsFastCache = tmp;
                return indicator;
            }
        }
    }

    /// <summary>
    /// Stochastics RSI.
    /// </summary>
    public abstract partial class Indicator : IndicatorBase
    {
        /// <summary>
        /// Forwards the host's Input and the period to the series overload.
        /// </summary>
        public StochRSI StochRSI(int period)
        {
            return StochRSI(Input, period);
        }

        public StochRSI StochRSI(IDataSeries input, int period)
        {
            // Matching is on Period and EqualsInput alone. Requesting period 14 on the same input
            // twice returns one instance, while 14 and 21 produce two.
            if (stochRsiCache != null)
                for (int idx = 0; idx < stochRsiCache.Length; idx++)
                    if (stochRsiCache[idx].Period == period && stochRsiCache[idx].EqualsInput(input))
                        return stochRsiCache[idx];
            
            lock (stochRsiShared)
			{
                // The period the setter keeps decides both which entry the second scan can find
                // and what Period the new child receives.
                stochRsiShared.Period = period;
                period = stochRsiShared.Period;
                if (stochRsiCache != null)
                    for (int idx = 0; idx < stochRsiCache.Length; idx++)
                        if (stochRsiCache[idx].Period == period && stochRsiCache[idx].EqualsInput(input))
                            return stochRsiCache[idx];
                
                StochRSI indicator = new StochRSI();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Period = period;
                Indicators.Add(indicator);
                // SetUp runs while the lock is still held, so any other thread asking for a
                // StochRSI on this host waits until setup and cache growth are both finished.
                indicator.SetUp();

                StochRSI[] tmp = new StochRSI[stochRsiCache == null ? 1 : stochRsiCache.Length + 1];
                if (stochRsiCache != null)
                    stochRsiCache.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                // Once the field is reassigned, the next unlocked scan by any thread can return
                // this child without taking the lock.
                stochRsiCache = tmp;
                return indicator;
            }
        }
    }

    /// <summary>
    /// Sum.
    /// </summary>
    public abstract partial class Indicator : IndicatorBase
    {
        /// <summary>
        /// Forwards the host's Input and period to the series overload.
        /// </summary>
        public SUM SUM(int period)
        {
            return SUM(Input, period);
        }

        public SUM SUM(IDataSeries input, int period)
        {
            // A SUM with the same period on a different series is not a match unless EqualsInput
            // accepts that series, so one host may hold several SUM children of equal period.
            if (sumCache != null)
                for (int idx = 0; idx < sumCache.Length; idx++)
                    if (sumCache[idx].Period == period && sumCache[idx].EqualsInput(input))
                        return sumCache[idx];
            
            lock (sumShared)
			{
                // Period is normalized through the shared instance before the second scan, as in
                // the other single-parameter factories.
                sumShared.Period = period;
                period = sumShared.Period;
                if (sumCache != null)
                    for (int idx = 0; idx < sumCache.Length; idx++)
                        if (sumCache[idx].Period == period && sumCache[idx].EqualsInput(input))
                            return sumCache[idx];
                
                SUM indicator = new SUM();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Period = period;
                Indicators.Add(indicator);
                // As in every factory, SetUp is called only after Input and Period are assigned,
                // so the child is set up with its final parameters.
                indicator.SetUp();

                SUM[] tmp = new SUM[sumCache == null ? 1 : sumCache.Length + 1];
                if (sumCache != null)
                    sumCache.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                sumCache = tmp;
                return indicator;
            }
        }
    }

    /// <summary>
    /// Swing.
    /// </summary>
    public abstract partial class Indicator : IndicatorBase
    {
        /// <summary>
        /// Forwards the host's Input and the strength to the series overload.
        /// </summary>
        public Swing Swing(int strength)
        {
            return Swing(Input, strength);
        }

        public Swing Swing(IDataSeries input, int strength)
        {
            // Swing is keyed on Strength and input only. Repeated calls with the same strength on
            // the same series share one instance and its computed swing values.
            if (swingCache != null)
                for (int idx = 0; idx < swingCache.Length; idx++)
                    if (swingCache[idx].Strength == strength && swingCache[idx].EqualsInput(input))
                        return swingCache[idx];
            
            lock (swingShared)
			{
                // Strength is written to and read back from the shared instance so that matching
                // and the new child both use the value the property keeps.
                swingShared.Strength = strength;
                strength = swingShared.Strength;
                if (swingCache != null)
                    for (int idx = 0; idx < swingCache.Length; idx++)
                        if (swingCache[idx].Strength == strength && swingCache[idx].EqualsInput(input))
                            return swingCache[idx];
                
                Swing indicator = new Swing();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                // Strength here is the read-back value, not necessarily the caller's argument.
                indicator.Strength = strength;
                Indicators.Add(indicator);
                indicator.SetUp();

                Swing[] tmp = new Swing[swingCache == null ? 1 : swingCache.Length + 1];
                if (swingCache != null)
                    swingCache.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                swingCache = tmp;
                return indicator;
            }
        }
    }

    /// <summary>
    /// T3.
    /// </summary>
    public abstract partial class Indicator : IndicatorBase
    {
        /// <summary>
        /// Forwards the host's Input together with period, tCount and vFactor.
        /// </summary>
        public T3 T3(int period, int tCount, double vFactor)
        {
            return T3(Input, period, tCount, vFactor);
        }

        public T3 T3(IDataSeries input, int period, int tCount, double vFactor)
        {
            // VFactor is compared with Math.Abs(difference) <= double.Epsilon. double.Epsilon is
            // the smallest positive double, so in practice only bit-for-bit equal values, or
            // values a subnormal step apart, match. For example, 0.7 and 0.7000000000000001
            // produce two instances.
            if (t3Cache != null)
                for (int idx = 0; idx < t3Cache.Length; idx++)
                    if (t3Cache[idx].Period == period && t3Cache[idx].TCount == tCount && Math.Abs(t3Cache[idx].VFactor - vFactor) <= double.Epsilon && t3Cache[idx].EqualsInput(input))
                        return t3Cache[idx];
            
            lock (t3Shared)
			{
                t3Shared.Period = period;
                period = t3Shared.Period;
                t3Shared.TCount = tCount;
                tCount = t3Shared.TCount;
                // vFactor is read back after the setter too, so the tolerance check in the second
                // scan compares against the double the property actually stored.
                t3Shared.VFactor = vFactor;
                vFactor = t3Shared.VFactor;
                if (t3Cache != null)
                    for (int idx = 0; idx < t3Cache.Length; idx++)
                        if (t3Cache[idx].Period == period && t3Cache[idx].TCount == tCount && Math.Abs(t3Cache[idx].VFactor - vFactor) <= double.Epsilon && t3Cache[idx].EqualsInput(input))
                            return t3Cache[idx];
                
                T3 indicator = new T3();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Period = period;
                indicator.TCount = tCount;
                // The child receives the same read-back vFactor that the cache comparison uses, so
                // a later identical request matches this entry.
                indicator.VFactor = vFactor;
                Indicators.Add(indicator);
                indicator.SetUp();

                T3[] tmp = new T3[t3Cache == null ? 1 : t3Cache.Length + 1];
                if (t3Cache != null)
                    t3Cache.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                t3Cache = tmp;
                return indicator;
            }
        }
    }

    /// <summary>
    /// TEMA.
    /// </summary>
    public abstract partial class Indicator : IndicatorBase
    {
        /// <summary>
        /// Forwards the host's Input and period to the series overload.
        /// </summary>
        public TEMA TEMA(int period)
        {
            return TEMA(Input, period);
        }

        public TEMA TEMA(IDataSeries input, int period)
        {
            // TEMA entries match on Period and input, and are kept apart from the TMA cache
            // further down even when the periods are equal.
            if (temaCache != null)
                for (int idx = 0; idx < temaCache.Length; idx++)
                    if (temaCache[idx].Period == period && temaCache[idx].EqualsInput(input))
                        return temaCache[idx];
            
            lock (temaShared)
			{
                // Period goes through the shared instance so that matching and the child use the
                // value the property keeps.
                temaShared.Period = period;
                period = temaShared.Period;
                if (temaCache != null)
                    for (int idx = 0; idx < temaCache.Length; idx++)
                        if (temaCache[idx].Period == period && temaCache[idx].EqualsInput(input))
                            return temaCache[idx];
                
                TEMA indicator = new TEMA();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Period = period;
                Indicators.Add(indicator);
                indicator.SetUp();

                TEMA[] tmp = new TEMA[temaCache == null ? 1 : temaCache.Length + 1];
                if (temaCache != null)
                    temaCache.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                temaCache = tmp;
                return indicator;
            }
        }
    }

    /// <summary>
    /// Tick counter.
    /// </summary>
    public abstract partial class Indicator : IndicatorBase
    {
        /// <summary>
        /// Forwards the host's Input along with both flags.
        /// </summary>
        public TickCounter TickCounter(bool countDown, bool showPercent)
        {
            return TickCounter(Input, countDown, showPercent);
        }

        public TickCounter TickCounter(IDataSeries input, bool countDown, bool showPercent)
        {
            // The key is two booleans plus the input, so a single series can have at most four
            // TickCounter children, one for each combination of countDown and showPercent.
            if (tickCounterCache != null)
                for (int idx = 0; idx < tickCounterCache.Length; idx++)
                    if (tickCounterCache[idx].CountDown == countDown && tickCounterCache[idx].ShowPercent == showPercent && tickCounterCache[idx].EqualsInput(input))
                        return tickCounterCache[idx];
            
            lock (tickCounterShared)
			{
                // Both flags are written to the shared instance and read back, which keeps the
                // same pattern as the numeric factories even though the values are booleans.
                tickCounterShared.CountDown = countDown;
                countDown = tickCounterShared.CountDown;
                tickCounterShared.ShowPercent = showPercent;
                showPercent = tickCounterShared.ShowPercent;
                if (tickCounterCache != null)
                    for (int idx = 0; idx < tickCounterCache.Length; idx++)
                        if (tickCounterCache[idx].CountDown == countDown && tickCounterCache[idx].ShowPercent == showPercent && tickCounterCache[idx].EqualsInput(input))
                            return tickCounterCache[idx];
                
                TickCounter indicator = new TickCounter();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                // The child receives the read-back flags before registration and SetUp.
                indicator.CountDown = countDown;
                indicator.ShowPercent = showPercent;
                Indicators.Add(indicator);
                indicator.SetUp();

                TickCounter[] tmp = new TickCounter[tickCounterCache == null ? 1 : tickCounterCache.Length + 1];
                if (tickCounterCache != null)
                    tickCounterCache.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                tickCounterCache = tmp;
                return indicator;
            }
        }
    }

    /// <summary>
    /// TMA.
    /// </summary>
    public abstract partial class Indicator : IndicatorBase
    {
        /// <summary>
        /// Forwards the host's Input and period to the series overload.
        /// </summary>
        public TMA TMA(int period)
        {
            return TMA(Input, period);
        }

        public TMA TMA(IDataSeries input, int period)
        {
            // TMA entries match on Period and input. A TMA with period 10 and another with period
            // 20 on the same series are two cached objects.
            if (tmaCache != null)
                for (int idx = 0; idx < tmaCache.Length; idx++)
                    if (tmaCache[idx].Period == period && tmaCache[idx].EqualsInput(input))
                        return tmaCache[idx];
            
            lock (tmaShared)
			{
                // Normalization through the shared instance happens only under the lock, so the
                // unlocked scan above compares the raw argument.
                tmaShared.Period = period;
                period = tmaShared.Period;
                if (tmaCache != null)
                    for (int idx = 0; idx < tmaCache.Length; idx++)
                        if (tmaCache[idx].Period == period && tmaCache[idx].EqualsInput(input))
                            return tmaCache[idx];
                
                TMA indicator = new TMA();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Period = period;
                Indicators.Add(indicator);
                indicator.SetUp();

                TMA[] tmp = new TMA[tmaCache == null ? 1 : tmaCache.Length + 1];
                if (tmaCache != null)
                    tmaCache.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                tmaCache = tmp;
                return indicator;
            }
        }
    }

    /// <summary>
    /// TRIX.
    /// </summary>
    public abstract partial class Indicator : IndicatorBase
    {
        public TRIX TRIX(int period, int signalPeriod)
        {
            return TRIX(Input, period, signalPeriod);
        }

        /// <summary>
        /// TRIX is keyed on Period, SignalPeriod and input. TRIX(14, 9) and TRIX(14, 3) on one
        /// series are distinct children.
        /// </summary>
        public TRIX TRIX(IDataSeries input, int period, int signalPeriod)
        {
            if (trixCache != null)
                for (int idx = 0; idx < trixCache.Length; idx++)
                    if (trixCache[idx].Period == period && trixCache[idx].SignalPeriod == signalPeriod && trixCache[idx].EqualsInput(input))
                        return trixCache[idx];
            
            // In this method trixShared is the lock, and it is also where Period and SignalPeriod
            // are stored and read back.
            lock (trixShared)
			{
                // Period is stored and read back first and SignalPeriod second, and both read-back
                // values then drive the second scan.
                trixShared.Period = period;
                period = trixShared.Period;
                trixShared.SignalPeriod = signalPeriod;
                signalPeriod = trixShared.SignalPeriod;
                if (trixCache != null)
                    for (int idx = 0; idx < trixCache.Length; idx++)
                        if (trixCache[idx].Period == period && trixCache[idx].SignalPeriod == signalPeriod && trixCache[idx].EqualsInput(input))
                            return trixCache[idx];
                
                TRIX indicator = new TRIX();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Period = period;
                indicator.SignalPeriod = signalPeriod;
                Indicators.Add(indicator);
                indicator.SetUp();

                // The cache array is replaced rather than resized in place, so a reader holding
                // the old array reference keeps a consistent view.
                TRIX[] tmp = new TRIX[trixCache == null ? 1 : trixCache.Length + 1];
                if (trixCache != null)
                    trixCache.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                trixCache = tmp;
                return indicator;
            }
        }
    }

    /// <summary>
    /// TSF.
    /// </summary>
    public abstract partial class Indicator : IndicatorBase
    {
        /// <summary>
        /// Forwards the host's Input with forecast and period in that order, matching the series
        /// overload.
        /// </summary>
        public TSF TSF(int forecast, int period)
        {
            return TSF(Input, forecast, period);
        }

        public TSF TSF(IDataSeries input, int forecast, int period)
        {
            // Argument order matters for the key: TSF(1, 14) and TSF(14, 1) compare Forecast
            // against Period differently and so produce two instances.
            if (tsfCache != null)
                for (int idx = 0; idx < tsfCache.Length; idx++)
                    if (tsfCache[idx].Forecast == forecast && tsfCache[idx].Period == period && tsfCache[idx].EqualsInput(input))
                        return tsfCache[idx];
            
            lock (tsfShared)
			{
                // Forecast and Period are each normalized through the shared instance before the
                // second scan.
                tsfShared.Forecast = forecast;
                forecast = tsfShared.Forecast;
                tsfShared.Period = period;
                period = tsfShared.Period;
                if (tsfCache != null)
                    for (int idx = 0; idx < tsfCache.Length; idx++)
                        if (tsfCache[idx].Forecast == forecast && tsfCache[idx].Period == period && tsfCache[idx].EqualsInput(input))
                            return tsfCache[idx];
                
                TSF indicator = new TSF();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Forecast = forecast;
                indicator.Period = period;
                Indicators.Add(indicator);
                indicator.SetUp();

                TSF[] tmp = new TSF[tsfCache == null ? 1 : tsfCache.Length + 1];
                if (tsfCache != null)
                    tsfCache.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                tsfCache = tmp;
                return indicator;
            }
        }
    }

    /// <summary>
    /// TSI.
    /// </summary>
    public abstract partial class Indicator : IndicatorBase
    {
        /// <summary>
        /// Forwards the host's Input with fast and slow in that order.
        /// </summary>
        public TSI TSI(int fast, int slow)
        {
            return TSI(Input, fast, slow);
        }

        public TSI TSI(IDataSeries input, int fast, int slow)
        {
            // TSI entries match only when Fast, Slow and input all agree. Swapping the two values
            // gives a different key and a different child.
            if (tsiCache != null)
                for (int idx = 0; idx < tsiCache.Length; idx++)
                    if (tsiCache[idx].Fast == fast && tsiCache[idx].Slow == slow && tsiCache[idx].EqualsInput(input))
                        return tsiCache[idx];
            
            lock (tsiShared)
			{
                // Fast and Slow pass through the shared instance's setters, and the child is built
                // from the values read back.
                tsiShared.Fast = fast;
                fast = tsiShared.Fast;
                tsiShared.Slow = slow;
                slow = tsiShared.Slow;
                if (tsiCache != null)
                    for (int idx = 0; idx < tsiCache.Length; idx++)
                        if (tsiCache[idx].Fast == fast && tsiCache[idx].Slow == slow && tsiCache[idx].EqualsInput(input))
                            return tsiCache[idx];
                
                TSI indicator = new TSI();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Fast = fast;
                indicator.Slow = slow;
                Indicators.Add(indicator);
                indicator.SetUp();

                TSI[] tmp = new TSI[tsiCache == null ? 1 : tsiCache.Length + 1];
                if (tsiCache != null)
                    tsiCache.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                tsiCache = tmp;
                return indicator;
            }
        }
    }

    /// <summary>
    /// Ultimate Oscillator.
    /// </summary>
    public abstract partial class Indicator : IndicatorBase
    {
        /// <summary>
        /// Forwards the host's Input with the three periods in fast, intermediate, slow order.
        /// </summary>
        public UltimateOscillator UltimateOscillator(int fast, int intermediate, int slow)
        {
            return UltimateOscillator(Input, fast, intermediate, slow);
        }

        public UltimateOscillator UltimateOscillator(IDataSeries input, int fast, int intermediate, int slow)
        {
            // All three periods and the input must match. Changing any one, for example
            // intermediate from 14 to 10, yields a separate cached instance.
            if (ultimateOscillatorCache != null)
                for (int idx = 0; idx < ultimateOscillatorCache.Length; idx++)
                    if (ultimateOscillatorCache[idx].Fast == fast && ultimateOscillatorCache[idx].Intermediate == intermediate && ultimateOscillatorCache[idx].Slow == slow && ultimateOscillatorCache[idx].EqualsInput(input))
                        return ultimateOscillatorCache[idx];
            
            lock (ultimateOscillatorShared)
			{
                // Each period is stored on and read back from the shared instance in turn, under
                // the lock held for the whole creation.
                ultimateOscillatorShared.Fast = fast;
                fast = ultimateOscillatorShared.Fast;
                ultimateOscillatorShared.Intermediate = intermediate;
                intermediate = ultimateOscillatorShared.Intermediate;
                ultimateOscillatorShared.Slow = slow;
                slow = ultimateOscillatorShared.Slow;
                if (ultimateOscillatorCache != null)
                    for (int idx = 0; idx < ultimateOscillatorCache.Length; idx++)
                        if (ultimateOscillatorCache[idx].Fast == fast && ultimateOscillatorCache[idx].Intermediate == intermediate && ultimateOscillatorCache[idx].Slow == slow && ultimateOscillatorCache[idx].EqualsInput(input))
                            return ultimateOscillatorCache[idx];
                
                UltimateOscillator indicator = new UltimateOscillator();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Fast = fast;
                indicator.Intermediate = intermediate;
                indicator.Slow = slow;
                Indicators.Add(indicator);
                indicator.SetUp();

                // After this assignment the cache array holds one more UltimateOscillator than
                // before, with the new child in its last slot.
                UltimateOscillator[] tmp = new UltimateOscillator[ultimateOscillatorCache == null ? 1 : ultimateOscillatorCache.Length + 1];
                if (ultimateOscillatorCache != null)
                    ultimateOscillatorCache.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                ultimateOscillatorCache = tmp;
                return indicator;
            }
        }
    }

    /// <summary>
    /// Variable moving average.
    /// </summary>
    public abstract partial class Indicator : IndicatorBase
    {
        /// <summary>
        /// Passes the host's Input along with period and volatilityPeriod to the VMA overload that
        /// takes an explicit series.
        /// </summary>
        public VMA VMA(int period, int volatilityPeriod)
        {
            return VMA(Input, period, volatilityPeriod);
        }
    }
}
