/*
 * Returns a cached child indicator for an input series and parameter set, and creates and
 * registers one when no cached indicator matches. Each factory first scans its own per-type
 * instance array without a lock. On a miss it locks a per-type probe object, writes each parameter
 * into the probe and reads it back, scans again, and only then builds a new indicator. A new
 * indicator copies the host's BarsRequired, CalculateOnBarClose, ForceMaximumBarsLookBack256 and
 * MaximumBarsLookBack, is added to Indicators, has SetUp called, and is appended by building a
 * one-longer array and swapping the field to it. The shown overloads that take no input series
 * forward the host's Input.
 */
#region  Using declarations

using System;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;

using NinjaTrader.Data;

#endregion  Using declarations

namespace NinjaTrader.Indicator
{
    public abstract partial class Indicator : IndicatorBase
    {
        /// <summary>
        /// Returns the PPO whose Fast, Slow and Smooth equal the arguments and whose
        /// EqualsInput(input) is true. For example, calling PPO(series, 12, 26, 9) twice returns
        /// the same object the second time, found by the lock-free scan.
        /// </summary>
        public PPO PPO(IDataSeries input, int fast, int slow, int smooth)
        {
            // This is the fast path with no lock. A null array means no PPO has been built by this
            // host yet, so control goes straight to the locked section.
            if (ppoInstances != null)
				for (int i = 0; i < ppoInstances.Length; i++)
				{
					if (ppoInstances[i].Fast == fast && ppoInstances[i].Slow == slow && ppoInstances[i].Smooth == smooth && ppoInstances[i].EqualsInput(input))
						return ppoInstances[i];
				}
			
            // Locking the probe serialises creation of PPO instances only, and each type below
            // locks its own probe. The scan inside the lock must be repeated: another thread may
            // append a matching instance between the first scan and acquiring the lock, and
            // skipping the repeat would create and register a duplicate.
            lock (ppoProbe)
            {
				// Each argument is written into the probe and read back, so the comparison and the
				// new instance use the value as the property stores it. Two calls whose arguments
				// the setter turns into the same value therefore share one instance.
				ppoProbe.Fast = fast; fast = ppoProbe.Fast;
				ppoProbe.Slow = slow; slow = ppoProbe.Slow;
				ppoProbe.Smooth = smooth; smooth = ppoProbe.Smooth;
			
                if (ppoInstances != null)
					for (int i = 0; i < ppoInstances.Length; i++)
						if (ppoInstances[i].Fast == fast && ppoInstances[i].Slow == slow && ppoInstances[i].Smooth == smooth && ppoInstances[i].EqualsInput(input))
							return ppoInstances[i];
				
                // The child inherits the host's bar-count and look-back settings, so it computes
                // over the same history limits as the indicator that asked for it.
                PPO indicator = new PPO();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Fast = fast;
                indicator.Slow = slow;
                indicator.Smooth = smooth;
                // Registration in Indicators and SetUp come after every property is assigned, so
                // SetUp sees the final Input and parameters.
                Indicators.Add(indicator);
                indicator.SetUp();
				
                // The array grows by exactly one per creation. With no array the new one has
                // length 1. With 3 cached instances it has length 4, the old ones are copied to
                // slots 0 to 2, and the new indicator goes in slot 3.
                PPO[] tmp = new PPO[ppoInstances == null ? 1 : ppoInstances.Length + 1];
                if (ppoInstances != null)
					ppoInstances.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                // The field is swapped to a fully filled array only after the new slot is set. A
                // reader on the lock-free path sees either the old array or the complete new one,
                // never an empty slot.
                ppoInstances = tmp;
                return indicator;
            }
        }
		
        /// <summary>
        /// Uses the host's own Input as the series, then follows the same lookup-or-create path as
        /// the overload below.
        /// </summary>
        public PriceAlert PriceAlert_New(double price, bool showTriggerLine)
        {
            return PriceAlert_New(Input, price, showTriggerLine);
        }
		
        /// <summary>
        /// Matches on Price, ShowTriggerLine and input. Price is a double and is compared with a
        /// tolerance rather than ==.
        /// </summary>
        public PriceAlert PriceAlert_New(IDataSeries input, double price, bool showTriggerLine)
        {
            if (priceAlertInstances != null)
				for (int i = 0; i < priceAlertInstances.Length; i++)
				{
					// The tolerance is double.Epsilon, the smallest positive double. For example,
					// 1.25 against 1.25 gives a difference of 0 and matches, but 1.25 against
					// 1.2500001 differs by about 1e-7 and does not, so in practice only equal
					// prices share an instance.
					if (Math.Abs(priceAlertInstances[i].Price - price) <= double.Epsilon && priceAlertInstances[i].ShowTriggerLine == showTriggerLine && priceAlertInstances[i].EqualsInput(input))
						return priceAlertInstances[i];
				}
			
            lock (priceAlertProbe)
            {
				// Price and ShowTriggerLine go through the probe and back before the locked
				// rescan, so both scans of a later call compare against the stored form of the
				// values.
				priceAlertProbe.Price = price; price = priceAlertProbe.Price;
				priceAlertProbe.ShowTriggerLine = showTriggerLine; showTriggerLine = priceAlertProbe.ShowTriggerLine;
			
                if (priceAlertInstances != null)
					for (int i = 0; i < priceAlertInstances.Length; i++)
						if (Math.Abs(priceAlertInstances[i].Price - price) <= double.Epsilon && priceAlertInstances[i].ShowTriggerLine == showTriggerLine && priceAlertInstances[i].EqualsInput(input))
							return priceAlertInstances[i];
				
                PriceAlert indicator = new PriceAlert();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Price = price;
                indicator.ShowTriggerLine = showTriggerLine;
                Indicators.Add(indicator);
                indicator.SetUp();
				
                // Same append step as the other factories: copy the old array into one slot
                // longer, fill the last slot, then swap the field.
                PriceAlert[] tmp = new PriceAlert[priceAlertInstances == null ? 1 : priceAlertInstances.Length + 1];
                if (priceAlertInstances != null)
					priceAlertInstances.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                priceAlertInstances = tmp;
                return indicator;
            }
        }
		
        /// <summary>
        /// Forwards the host's Input to the overload that takes an explicit series.
        /// </summary>
        public PriceOscillator PriceOscillator(int fast, int slow, int smooth)
        {
            return PriceOscillator(Input, fast, slow, smooth);
        }
		
        /// <summary>
        /// Keyed on Fast, Slow, Smooth and input like PPO, but with a separate cache array and
        /// probe. A PPO and a PriceOscillator built with identical arguments are always distinct
        /// objects.
        /// </summary>
        public PriceOscillator PriceOscillator(IDataSeries input, int fast, int slow, int smooth)
        {
            if (priceOscillatorInstances != null)
				for (int i = 0; i < priceOscillatorInstances.Length; i++)
				{
					if (priceOscillatorInstances[i].Fast == fast && priceOscillatorInstances[i].Slow == slow && priceOscillatorInstances[i].Smooth == smooth && priceOscillatorInstances[i].EqualsInput(input))
						return priceOscillatorInstances[i];
				}
			
            // The three integer parameters pass through the probe's setters and back, so the
            // rescan and the new instance use the stored values.
            lock (priceOscillatorProbe)
            {
				priceOscillatorProbe.Fast = fast; fast = priceOscillatorProbe.Fast;
				priceOscillatorProbe.Slow = slow; slow = priceOscillatorProbe.Slow;
				priceOscillatorProbe.Smooth = smooth; smooth = priceOscillatorProbe.Smooth;
			
                if (priceOscillatorInstances != null)
					for (int i = 0; i < priceOscillatorInstances.Length; i++)
						if (priceOscillatorInstances[i].Fast == fast && priceOscillatorInstances[i].Slow == slow && priceOscillatorInstances[i].Smooth == smooth && priceOscillatorInstances[i].EqualsInput(input))
							return priceOscillatorInstances[i];
				
                // After the rescan misses, the new oscillator is configured from the host settings
                // and the adjusted parameters, then registered and set up.
                PriceOscillator indicator = new PriceOscillator();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Fast = fast;
                indicator.Slow = slow;
                indicator.Smooth = smooth;
                Indicators.Add(indicator);
                indicator.SetUp();
				
                // Appends to priceOscillatorInstances with the copy-and-swap step; each creation
                // copies every cached oscillator once.
                PriceOscillator[] tmp = new PriceOscillator[priceOscillatorInstances == null ? 1 : priceOscillatorInstances.Length + 1];
                if (priceOscillatorInstances != null)
					priceOscillatorInstances.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                priceOscillatorInstances = tmp;
                return indicator;
            }
        }
		
        /// <summary>
        /// Forwards the host's Input to the overload that takes an explicit series.
        /// </summary>
        public PriorDayOHLC PriorDayOHLC()
        {
            return PriorDayOHLC(Input);
        }
		
        /// <summary>
        /// Takes no parameters, so the cache key is the input alone. At most one PriorDayOHLC is
        /// kept per input that EqualsInput treats as equal.
        /// </summary>
        public PriorDayOHLC PriorDayOHLC(IDataSeries input)
        {
            if (priorDayOhlcInstances != null)
				for (int i = 0; i < priorDayOhlcInstances.Length; i++)
				{
					if (priorDayOhlcInstances[i].EqualsInput(input))
						return priorDayOhlcInstances[i];
				}
			
            // No parameter goes through the probe here; it serves only as the lock object that
            // serialises creation of this type.
            lock (priorDayOhlcProbe)
            {
                if (priorDayOhlcInstances != null)
					for (int i = 0; i < priorDayOhlcInstances.Length; i++)
						if (priorDayOhlcInstances[i].EqualsInput(input))
							return priorDayOhlcInstances[i];
				
                // Built with only the host's settings and the input, since this type takes no
                // parameters.
                PriorDayOHLC indicator = new PriorDayOHLC();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                Indicators.Add(indicator);
                indicator.SetUp();
				
                // Appends to priorDayOhlcInstances with the same copy-and-swap step.
                PriorDayOHLC[] tmp = new PriorDayOHLC[priorDayOhlcInstances == null ? 1 : priorDayOhlcInstances.Length + 1];
                if (priorDayOhlcInstances != null)
					priorDayOhlcInstances.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                priorDayOhlcInstances = tmp;
                return indicator;
            }
        }
		
        /// <summary>
        /// Forwards the host's Input to the overload that takes an explicit series.
        /// </summary>
        public Range Range()
        {
            return Range(Input);
        }
		
        /// <summary>
        /// Keyed on input alone, like PriorDayOHLC, so repeated calls with the same series return
        /// one Range.
        /// </summary>
        public Range Range(IDataSeries input)
        {
            if (rangeInstances != null)
				for (int i = 0; i < rangeInstances.Length; i++)
				{
					if (rangeInstances[i].EqualsInput(input))
						return rangeInstances[i];
				}
			
            // The probe is only the lock object here. The rescan stops two threads that both
            // missed the fast path from each creating a Range.
            lock (rangeProbe)
            {
                if (rangeInstances != null)
					for (int i = 0; i < rangeInstances.Length; i++)
						if (rangeInstances[i].EqualsInput(input))
							return rangeInstances[i];
				
                Range indicator = new Range();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                Indicators.Add(indicator);
                indicator.SetUp();
				
                // Appends to rangeInstances with the same copy-and-swap step.
                Range[] tmp = new Range[rangeInstances == null ? 1 : rangeInstances.Length + 1];
                if (rangeInstances != null)
					rangeInstances.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                rangeInstances = tmp;
                return indicator;
            }
        }
		
        /// <summary>
        /// Forwards the host's Input to the overload that takes an explicit series.
        /// </summary>
        public RangeCounter RangeCounter(bool countDown)
        {
            return RangeCounter(Input, countDown);
        }
		
        /// <summary>
        /// Keyed on CountDown and input. Because the key is a bool, a given input ends up with at
        /// most two cached RangeCounter instances, one for true and one for false.
        /// </summary>
        public RangeCounter RangeCounter(IDataSeries input, bool countDown)
        {
            if (rangeCounterInstances != null)
				for (int i = 0; i < rangeCounterInstances.Length; i++)
				{
					if (rangeCounterInstances[i].CountDown == countDown && rangeCounterInstances[i].EqualsInput(input))
						return rangeCounterInstances[i];
				}
			
            lock (rangeCounterProbe)
            {
				// The bool passes through the probe and back before the rescan, as the numeric
				// parameters do elsewhere.
				rangeCounterProbe.CountDown = countDown; countDown = rangeCounterProbe.CountDown;
			
                if (rangeCounterInstances != null)
					for (int i = 0; i < rangeCounterInstances.Length; i++)
						if (rangeCounterInstances[i].CountDown == countDown && rangeCounterInstances[i].EqualsInput(input))
							return rangeCounterInstances[i];
				
                RangeCounter indicator = new RangeCounter();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.CountDown = countDown;
                Indicators.Add(indicator);
                indicator.SetUp();
				
                // Appends to rangeCounterInstances with the same copy-and-swap step.
                RangeCounter[] tmp = new RangeCounter[rangeCounterInstances == null ? 1 : rangeCounterInstances.Length + 1];
                if (rangeCounterInstances != null)
					rangeCounterInstances.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                rangeCounterInstances = tmp;
                return indicator;
            }
        }
		
        /// <summary>
        /// Forwards the host's Input to the overload that takes an explicit series.
        /// </summary>
        public RegressionChannel RegressionChannel(int period, double width)
        {
            return RegressionChannel(Input, period, width);
        }
		
        /// <summary>
        /// Period is matched exactly. Width is a double and uses the same double.Epsilon tolerance
        /// as PriceAlert_New, so for example widths 2.0 and 2.0 match, while 2.0 and 2.01 create
        /// separate channels.
        /// </summary>
        public RegressionChannel RegressionChannel(IDataSeries input, int period, double width)
        {
            if (regressionChannelInstances != null)
				for (int i = 0; i < regressionChannelInstances.Length; i++)
				{
					if (regressionChannelInstances[i].Period == period && Math.Abs(regressionChannelInstances[i].Width - width) <= double.Epsilon && regressionChannelInstances[i].EqualsInput(input))
						return regressionChannelInstances[i];
				}
			
            lock (regressionChannelProbe)
            {
				// Period and Width go through the probe and back, so the locked rescan compares
				// stored values.
				regressionChannelProbe.Period = period; period = regressionChannelProbe.Period;
				regressionChannelProbe.Width = width; width = regressionChannelProbe.Width;
			
                if (regressionChannelInstances != null)
					for (int i = 0; i < regressionChannelInstances.Length; i++)
						if (regressionChannelInstances[i].Period == period && Math.Abs(regressionChannelInstances[i].Width - width) <= double.Epsilon && regressionChannelInstances[i].EqualsInput(input))
							return regressionChannelInstances[i];
				
                RegressionChannel indicator = new RegressionChannel();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Period = period;
                indicator.Width = width;
                Indicators.Add(indicator);
                indicator.SetUp();
				
                // Appends to regressionChannelInstances with the same copy-and-swap step.
                RegressionChannel[] tmp = new RegressionChannel[regressionChannelInstances == null ? 1 : regressionChannelInstances.Length + 1];
                if (regressionChannelInstances != null)
					regressionChannelInstances.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                regressionChannelInstances = tmp;
                return indicator;
            }
        }
		
        /// <summary>
        /// Forwards the host's Input to the overload that takes an explicit series.
        /// </summary>
        public RIND RIND(int periodQ, int smooth)
        {
            return RIND(Input, periodQ, smooth);
        }
		
        /// <summary>
        /// Keyed on PeriodQ, Smooth and input. Both parameters must be equal for a cached RIND to
        /// be reused.
        /// </summary>
        public RIND RIND(IDataSeries input, int periodQ, int smooth)
        {
            if (rindInstances != null)
				for (int i = 0; i < rindInstances.Length; i++)
				{
					if (rindInstances[i].PeriodQ == periodQ && rindInstances[i].Smooth == smooth && rindInstances[i].EqualsInput(input))
						return rindInstances[i];
				}
			
            lock (rindProbe)
            {
				// Both parameters pass through the probe's setters and back before the locked
				// rescan.
				rindProbe.PeriodQ = periodQ; periodQ = rindProbe.PeriodQ;
				rindProbe.Smooth = smooth; smooth = rindProbe.Smooth;
			
                if (rindInstances != null)
					for (int i = 0; i < rindInstances.Length; i++)
						if (rindInstances[i].PeriodQ == periodQ && rindInstances[i].Smooth == smooth && rindInstances[i].EqualsInput(input))
							return rindInstances[i];
				
                RIND indicator = new RIND();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.PeriodQ = periodQ;
                indicator.Smooth = smooth;
                Indicators.Add(indicator);
                indicator.SetUp();
				
                // Appends to rindInstances with the same copy-and-swap step.
                RIND[] tmp = new RIND[rindInstances == null ? 1 : rindInstances.Length + 1];
                if (rindInstances != null)
					rindInstances.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                rindInstances = tmp;
                return indicator;
            }
        }
		
        /// <summary>
        /// Forwards the host's Input to the overload that takes an explicit series.
        /// </summary>
        public ROC ROC(int period)
        {
            return ROC(Input, period);
        }
		
        /// <summary>
        /// Keyed on Period and input. For example, ROC(series, 10) and ROC(series, 14) give two
        /// separate cached instances.
        /// </summary>
        public ROC ROC(IDataSeries input, int period)
        {
            if (rocInstances != null)
				for (int i = 0; i < rocInstances.Length; i++)
				{
					if (rocInstances[i].Period == period && rocInstances[i].EqualsInput(input))
						return rocInstances[i];
				}
			
            lock (rocProbe)
            {
                // Period passes through the probe's setter and back before the locked rescan.
                rocProbe.Period = period; period = rocProbe.Period;
			
                if (rocInstances != null)
					for (int i = 0; i < rocInstances.Length; i++)
						if (rocInstances[i].Period == period && rocInstances[i].EqualsInput(input))
							return rocInstances[i];
				
                ROC indicator = new ROC();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Period = period;
                Indicators.Add(indicator);
                indicator.SetUp();
				
                // Appends to rocInstances with the same copy-and-swap step.
                ROC[] tmp = new ROC[rocInstances == null ? 1 : rocInstances.Length + 1];
                if (rocInstances != null)
					rocInstances.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                rocInstances = tmp;
                return indicator;
            }
        }
		
        /// <summary>
        /// Forwards the host's Input to the overload that takes an explicit series.
        /// </summary>
        public RSI RSI(int period, int smooth)
        {
            return RSI(Input, period, smooth);
        }
		
        /// <summary>
        /// Keyed on Period, Smooth and input; a difference in either integer creates a new RSI.
        /// </summary>
        public RSI RSI(IDataSeries input, int period, int smooth)
        {
            if (rsiInstances != null)
				for (int i = 0; i < rsiInstances.Length; i++)
				{
					if (rsiInstances[i].Period == period && rsiInstances[i].Smooth == smooth && rsiInstances[i].EqualsInput(input))
						return rsiInstances[i];
				}
			
            lock (rsiProbe)
            {
				// Period and Smooth go through the probe and back so that both scans compare like
				// with like.
				rsiProbe.Period = period; period = rsiProbe.Period;
				rsiProbe.Smooth = smooth; smooth = rsiProbe.Smooth;
			
                if (rsiInstances != null)
					for (int i = 0; i < rsiInstances.Length; i++)
						if (rsiInstances[i].Period == period && rsiInstances[i].Smooth == smooth && rsiInstances[i].EqualsInput(input))
							return rsiInstances[i];
				
                RSI indicator = new RSI();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Period = period;
                indicator.Smooth = smooth;
                Indicators.Add(indicator);
                indicator.SetUp();
				
                // Appends to rsiInstances with the same copy-and-swap step.
                RSI[] tmp = new RSI[rsiInstances == null ? 1 : rsiInstances.Length + 1];
                if (rsiInstances != null)
					rsiInstances.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                rsiInstances = tmp;
                return indicator;
            }
        }
		
        /// <summary>
        /// Forwards the host's Input to the overload that takes an explicit series.
        /// </summary>
        public RSquared RSquared(int period)
        {
            return RSquared(Input, period);
        }
		
        /// <summary>
        /// Keyed on Period and input, with its own rSquaredInstances array and rSquaredProbe lock.
        /// </summary>
        public RSquared RSquared(IDataSeries input, int period)
        {
            if (rSquaredInstances != null)
				for (int i = 0; i < rSquaredInstances.Length; i++)
				{
					if (rSquaredInstances[i].Period == period && rSquaredInstances[i].EqualsInput(input))
						return rSquaredInstances[i];
				}
			
            lock (rSquaredProbe)
            {
                // Period passes through the probe's setter and back before the locked rescan.
                rSquaredProbe.Period = period; period = rSquaredProbe.Period;
			
                if (rSquaredInstances != null)
					for (int i = 0; i < rSquaredInstances.Length; i++)
						if (rSquaredInstances[i].Period == period && rSquaredInstances[i].EqualsInput(input))
							return rSquaredInstances[i];
				
                RSquared indicator = new RSquared();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Period = period;
                Indicators.Add(indicator);
                indicator.SetUp();
				
                // Appends to rSquaredInstances with the same copy-and-swap step.
                RSquared[] tmp = new RSquared[rSquaredInstances == null ? 1 : rSquaredInstances.Length + 1];
                if (rSquaredInstances != null)
					rSquaredInstances.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                rSquaredInstances = tmp;
                return indicator;
            }
        }
		
        /// <summary>
        /// Forwards the host's Input to the overload that takes an explicit series.
        /// </summary>
        public RSS RSS(int eMA1, int eMA2, int length)
        {
            return RSS(Input, eMA1, eMA2, length);
        }
		
        /// <summary>
        /// The arguments eMA1, eMA2 and length map to the EMA1, EMA2 and Length properties, and all
        /// three plus the input must match for a cached RSS to be reused.
        /// </summary>
        public RSS RSS(IDataSeries input, int eMA1, int eMA2, int length)
        {
            if (rssInstances != null)
				for (int i = 0; i < rssInstances.Length; i++)
				{
					if (rssInstances[i].EMA1 == eMA1 && rssInstances[i].EMA2 == eMA2 && rssInstances[i].Length == length && rssInstances[i].EqualsInput(input))
						return rssInstances[i];
				}
			
            lock (rssProbe)
            {
				// All three parameters pass through the probe and back in turn before the locked
				// rescan.
				rssProbe.EMA1 = eMA1; eMA1 = rssProbe.EMA1;
				rssProbe.EMA2 = eMA2; eMA2 = rssProbe.EMA2;
				rssProbe.Length = length; length = rssProbe.Length;
			
                if (rssInstances != null)
					for (int i = 0; i < rssInstances.Length; i++)
						if (rssInstances[i].EMA1 == eMA1 && rssInstances[i].EMA2 == eMA2 && rssInstances[i].Length == length && rssInstances[i].EqualsInput(input))
							return rssInstances[i];
				
                RSS indicator = new RSS();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.EMA1 = eMA1;
                indicator.EMA2 = eMA2;
                indicator.Length = length;
                Indicators.Add(indicator);
                indicator.SetUp();
				
                // Appends to rssInstances with the same copy-and-swap step.
                RSS[] tmp = new RSS[rssInstances == null ? 1 : rssInstances.Length + 1];
                if (rssInstances != null)
					rssInstances.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                rssInstances = tmp;
                return indicator;
            }
        }
		
        /// <summary>
        /// Forwards the host's Input to the overload that takes an explicit series.
        /// </summary>
        public RVI RVI(int period)
        {
            return RVI(Input, period);
        }
		
        /// <summary>
        /// Keyed on Period and input, with its own cache array and probe lock.
        /// </summary>
        public RVI RVI(IDataSeries input, int period)
        {
            if (rviInstances != null)
				for (int i = 0; i < rviInstances.Length; i++)
				{
					if (rviInstances[i].Period == period && rviInstances[i].EqualsInput(input))
						return rviInstances[i];
				}
			
            lock (rviProbe)
            {
                // Period passes through the probe's setter and back before the locked rescan.
                rviProbe.Period = period; period = rviProbe.Period;
			
                if (rviInstances != null)
					for (int i = 0; i < rviInstances.Length; i++)
						if (rviInstances[i].Period == period && rviInstances[i].EqualsInput(input))
							return rviInstances[i];
				
                RVI indicator = new RVI();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Period = period;
                Indicators.Add(indicator);
                indicator.SetUp();
				
                // Appends to rviInstances with the same copy-and-swap step.
                RVI[] tmp = new RVI[rviInstances == null ? 1 : rviInstances.Length + 1];
                if (rviInstances != null)
					rviInstances.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                rviInstances = tmp;
                return indicator;
            }
        }
		
        /// <summary>
        /// Forwards the host's Input to the overload that takes an explicit series.
        /// </summary>
        public SMA SMA(int period)
        {
            return SMA(Input, period);
        }
		
        /// <summary>
        /// Keyed on Period and input. Repeated calls such as SMA(20) on each bar return the same
        /// cached SMA after the first, with no lock taken once it exists.
        /// </summary>
        public SMA SMA(IDataSeries input, int period)
        {
            if (smaInstances != null)
				for (int i = 0; i < smaInstances.Length; i++)
				{
					if (smaInstances[i].Period == period && smaInstances[i].EqualsInput(input))
						return smaInstances[i];
				}
			
            lock (smaProbe)
            {
                // Period passes through the probe's setter and back before the locked rescan.
                smaProbe.Period = period; period = smaProbe.Period;
			
                if (smaInstances != null)
					for (int i = 0; i < smaInstances.Length; i++)
						if (smaInstances[i].Period == period && smaInstances[i].EqualsInput(input))
							return smaInstances[i];
				
                SMA indicator = new SMA();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Period = period;
                Indicators.Add(indicator);
                indicator.SetUp();
				
                // Appends to smaInstances with the same copy-and-swap step.
                SMA[] tmp = new SMA[smaInstances == null ? 1 : smaInstances.Length + 1];
                if (smaInstances != null)
					smaInstances.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                smaInstances = tmp;
                return indicator;
            }
        }
		
        /// <summary>
        /// Forwards the host's Input to the overload that takes an explicit series.
        /// </summary>
        public StdDev StdDev(int period)
        {
            return StdDev(Input, period);
        }
		
        /// <summary>
        /// Keyed on Period and input, with its own stdDevInstances array and stdDevProbe lock.
        /// </summary>
        public StdDev StdDev(IDataSeries input, int period)
        {
            if (stdDevInstances != null)
				for (int i = 0; i < stdDevInstances.Length; i++)
				{
					if (stdDevInstances[i].Period == period && stdDevInstances[i].EqualsInput(input))
						return stdDevInstances[i];
				}
			
            lock (stdDevProbe)
            {
                // Period passes through the probe's setter and back before the locked rescan.
                stdDevProbe.Period = period; period = stdDevProbe.Period;
			
                if (stdDevInstances != null)
					for (int i = 0; i < stdDevInstances.Length; i++)
						if (stdDevInstances[i].Period == period && stdDevInstances[i].EqualsInput(input))
							return stdDevInstances[i];
				
                StdDev indicator = new StdDev();
                indicator.BarsRequired = BarsRequired;
                indicator.CalculateOnBarClose = CalculateOnBarClose;
                indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                indicator.MaximumBarsLookBack = MaximumBarsLookBack;
                indicator.Input = input;
                indicator.Period = period;
                Indicators.Add(indicator);
                indicator.SetUp();
				
                // Appends to stdDevInstances with the same copy-and-swap step.
                StdDev[] tmp = new StdDev[stdDevInstances == null ? 1 : stdDevInstances.Length + 1];
                if (stdDevInstances != null)
					stdDevInstances.CopyTo(tmp, 0);
                tmp[tmp.Length - 1] = indicator;
                stdDevInstances = tmp;
                return indicator;
            }
        }
		
        /// <summary>
        /// Forwards the host's Input as the series to the StdError overload that takes an explicit
        /// input and period.
        /// </summary>
        public StdError StdError(int period)
        {
            return StdError(Input, period);
        }
    }
}
