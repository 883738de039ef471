namespace NinjaTrader.Indicator
{
#region Using declarations
using System;
using System.Collections.Generic;
using NinjaTrader.Data;
using NinjaTrader.Cbi;

#endregion
public abstract partial class Indicator : IndicatorBase
{
    /// <summary>
    /// Envelopes provide a measure of a security's recent price displacement from a mean (Avg).  By creating a constant percentage shift above and below the moving average we create a dynamic envelope arond the market price.  Recent highs in price can frequently be near the upper envelope and recent lows closer to the lower envelope. 
    /// </summary>
    public MAEnvelopes GetMAEnvelopes(IDataSeries input, double envelopePercentage, int mAType, int period)
    {
		// This is an unlocked first scan for an instance with the same settings and input. Doubles
		// are compared against double.Epsilon, the smallest positive double, so they match only
		// when exactly equal. For example, 0.1 + 0.2 and 0.3 differ and give two separate
		// instances.
		if (maEnvelopesInstances != null)
			for (int idx = 0; idx < maEnvelopesInstances.Length; idx++)
				if (Math.Abs(maEnvelopesInstances[idx].EnvelopePercentage - envelopePercentage) <= double.Epsilon && maEnvelopesInstances[idx].MAType == mAType && maEnvelopesInstances[idx].Period == period && maEnvelopesInstances[idx].EqualsInput(input))
					return maEnvelopesInstances[idx];

		// The shared instance also serves as the lock, so only one caller at a time can change its
		// settings and append to this cache. Its properties are changed only inside this block.
		lock (maEnvelopesShared)
		{
			// Each argument is written to the shared instance and then read back. The cache lookup
			// and the new indicator therefore both use whatever value the property setter keeps.
			// If a setter changes a value, two different raw arguments can lead to one cached
			// instance.
			maEnvelopesShared.EnvelopePercentage = envelopePercentage;
			envelopePercentage = maEnvelopesShared.EnvelopePercentage;
			maEnvelopesShared.MAType = mAType;
			mAType = maEnvelopesShared.MAType;
			maEnvelopesShared.Period = period;
			period = maEnvelopesShared.Period;
			// The cache is scanned again under the lock for two reasons. Another caller may have
			// added a match after the unlocked scan. The read-back values may also match an entry
			// that the raw arguments missed.
			if (maEnvelopesInstances != null)
				for (int idx = 0; idx < maEnvelopesInstances.Length; idx++)
					if (Math.Abs(maEnvelopesInstances[idx].EnvelopePercentage - envelopePercentage) <= double.Epsilon && maEnvelopesInstances[idx].MAType == mAType && maEnvelopesInstances[idx].Period == period && maEnvelopesInstances[idx].EqualsInput(input))
						return maEnvelopesInstances[idx];

			// A miss here creates the indicator, registers it with this host and appends it to the
			// cache, all while still holding the lock.
			MAEnvelopes indicator = new MAEnvelopes();
			// These host values are copied but never compared when matching. An instance found in
			// the cache keeps the values it received when it was created.
			indicator.BarsRequired = BarsRequired;
			indicator.CalculateOnBarClose = CalculateOnBarClose;
			indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
			indicator.MaximumBarsLookBack = MaximumBarsLookBack;
			indicator.Input = input;
			indicator.EnvelopePercentage = envelopePercentage;
			indicator.MAType = mAType;
			indicator.Period = period;
			// Input and every setting are assigned before the indicator is registered and SetUp
			// runs, so SetUp works with the final configuration.
			Indicators.Add(indicator);
			indicator.SetUp();

			// The cache grows by copying into a new array one slot longer. For example, three
			// cached entries become a four-slot array with the new indicator at index 3. A null
			// cache becomes a one-slot array.
			MAEnvelopes[] tmp = new MAEnvelopes[maEnvelopesInstances == null ? 1 : maEnvelopesInstances.Length + 1];
			if (maEnvelopesInstances != null)
				maEnvelopesInstances.CopyTo(tmp, 0);
			tmp[tmp.Length - 1] = indicator;
			// The array field is replaced only after the new array is fully filled. An unlocked
			// scan therefore sees either the old array or the complete new one, never a partly
			// copied one.
			maEnvelopesInstances = tmp;
			return indicator;
		}
	}

    /// <summary>
    /// MAMA is an adaptive indicator based on Ehlers mesaaptive system.  The rate of change of phase measured as a difference between the current and previous phase values is used to control the Fast Limit length (shorter).  This allows the MAMA to adapt to short and long term trends without lag.
    /// </summary>
    public MAMA MAMA(double fastLimit, double slowLimit)
    {
    	// This overload uses this indicator's own Input as the data series. The other
    	// parameterless-input overloads below do the same.
    	return MAMA(Input, fastLimit, slowLimit);
    }

    /// <summary>
    /// MAMA is an adaptive indicator based on Ehlers mesaaptive system.  The rate of change of phase measured as a difference between the current and previous phase values is used to control the Fast Limit length (shorter).  This allows the MAMA to adapt to short and long term trends without lag.
    /// </summary>
    public MAMA MAMA(IDataSeries input, double fastLimit, double slowLimit)
    {
		// This follows the same sequence as GetMAEnvelopes: an unlocked scan, a locked rescan with
		// read-back values, then creation and a copy-on-write append. FastLimit and SlowLimit
		// match only when exactly equal.
		if (mamaInstances != null)
			for (int idx = 0; idx < mamaInstances.Length; idx++)
				if (Math.Abs(mamaInstances[idx].FastLimit - fastLimit) <= double.Epsilon && Math.Abs(mamaInstances[idx].SlowLimit - slowLimit) <= double.Epsilon && mamaInstances[idx].EqualsInput(input))
					return mamaInstances[idx];

		lock (mamaShared)
		{
			// From here on, the read-back limits are the values that are compared and passed to
			// the new instance.
			mamaShared.FastLimit = fastLimit;
			fastLimit = mamaShared.FastLimit;
			mamaShared.SlowLimit = slowLimit;
			slowLimit = mamaShared.SlowLimit;
			if (mamaInstances != null)
				for (int idx = 0; idx < mamaInstances.Length; idx++)
					if (Math.Abs(mamaInstances[idx].FastLimit - fastLimit) <= double.Epsilon && Math.Abs(mamaInstances[idx].SlowLimit - slowLimit) <= double.Epsilon && mamaInstances[idx].EqualsInput(input))
						return mamaInstances[idx];

			MAMA indicator = new MAMA();
			indicator.BarsRequired = BarsRequired;
			indicator.CalculateOnBarClose = CalculateOnBarClose;
			indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
			indicator.MaximumBarsLookBack = MaximumBarsLookBack;
			indicator.Input = input;
			indicator.FastLimit = fastLimit;
			indicator.SlowLimit = slowLimit;
			Indicators.Add(indicator);
			indicator.SetUp();

			MAMA[] tmp = new MAMA[mamaInstances == null ? 1 : mamaInstances.Length + 1];
			if (mamaInstances != null)
				mamaInstances.CopyTo(tmp, 0);
			tmp[tmp.Length - 1] = indicator;
			mamaInstances = tmp;
			return indicator;
		}
	}

    /// <summary>
    /// MAX returns the maximum value over a user defined period.
    /// </summary>
    public MAX MAX(int period)
    {
    	return MAX(Input, period);
    }

    /// <summary>
    /// MAX returns the maximum value over a user defined period.
    /// </summary>
    public MAX MAX(IDataSeries input, int period)
    {
		// Matching is on Period and input only. The same period on a different series gives a
		// separate instance.
		if (maxInstances != null)
			for (int idx = 0; idx < maxInstances.Length; idx++)
				if (maxInstances[idx].Period == period && maxInstances[idx].EqualsInput(input))
					return maxInstances[idx];

		lock (maxShared)
		{
			// Period is normalized through the shared instance before the locked rescan, as in
			// GetMAEnvelopes.
			maxShared.Period = period;
			period = maxShared.Period;
			if (maxInstances != null)
				for (int idx = 0; idx < maxInstances.Length; idx++)
					if (maxInstances[idx].Period == period && maxInstances[idx].EqualsInput(input))
						return maxInstances[idx];

			MAX indicator = new MAX();
			indicator.BarsRequired = BarsRequired;
			indicator.CalculateOnBarClose = CalculateOnBarClose;
			indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
			indicator.MaximumBarsLookBack = MaximumBarsLookBack;
			indicator.Input = input;
			indicator.Period = period;
			Indicators.Add(indicator);
			indicator.SetUp();

			MAX[] tmp = new MAX[maxInstances == null ? 1 : maxInstances.Length + 1];
			if (maxInstances != null)
				maxInstances.CopyTo(tmp, 0);
			tmp[tmp.Length - 1] = indicator;
			maxInstances = tmp;
			return indicator;
		}
	}

    /// <summary>
    /// The Money Flow Index (MFI) is a volume-weighted version of the Relative Strength Index (RSI).
    /// </summary>
    public MFI MFI(int period)
    {
    	return MFI(Input, period);
    }

    /// <summary>
    /// The Money Flow Index (MFI) is a volume-weighted version of the Relative Strength Index (RSI).
    /// </summary>
    public MFI MFI(IDataSeries input, int period)
    {
		// Matching is on Period and input. A cache miss follows the same locked rescan and
		// copy-on-write append used above.
		if (mfiInstances != null)
			for (int idx = 0; idx < mfiInstances.Length; idx++)
				if (mfiInstances[idx].Period == period && mfiInstances[idx].EqualsInput(input))
					return mfiInstances[idx];

		lock (mfiShared)
		{
			mfiShared.Period = period;
			period = mfiShared.Period;
			if (mfiInstances != null)
				for (int idx = 0; idx < mfiInstances.Length; idx++)
					if (mfiInstances[idx].Period == period && mfiInstances[idx].EqualsInput(input))
						return mfiInstances[idx];

			MFI indicator = new MFI();
			indicator.BarsRequired = BarsRequired;
			indicator.CalculateOnBarClose = CalculateOnBarClose;
			indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
			indicator.MaximumBarsLookBack = MaximumBarsLookBack;
			indicator.Input = input;
			indicator.Period = period;
			Indicators.Add(indicator);
			indicator.SetUp();

			MFI[] tmp = new MFI[mfiInstances == null ? 1 : mfiInstances.Length + 1];
			if (mfiInstances != null)
				mfiInstances.CopyTo(tmp, 0);
			tmp[tmp.Length - 1] = indicator;
			mfiInstances = tmp;
			return indicator;
		}
	}

    /// <summary>
    /// MIN returns the minimum value over a user defined period.
    /// </summary>
    public MIN MIN(int period)
    {
    	return MIN(Input, period);
    }

    /// <summary>
    /// MIN returns the minimum value over a user defined period.
    /// </summary>
    public MIN MIN(IDataSeries input, int period)
    {
		// MIN keeps its own cache and lock, separate from MAX. A MIN and a MAX with equal period
		// and input are always two instances.
		if (minInstances != null)
			for (int idx = 0; idx < minInstances.Length; idx++)
				if (minInstances[idx].Period == period && minInstances[idx].EqualsInput(input))
					return minInstances[idx];

		lock (minShared)
		{
			minShared.Period = period;
			period = minShared.Period;
			if (minInstances != null)
				for (int idx = 0; idx < minInstances.Length; idx++)
					if (minInstances[idx].Period == period && minInstances[idx].EqualsInput(input))
						return minInstances[idx];

			MIN indicator = new MIN();
			indicator.BarsRequired = BarsRequired;
			indicator.CalculateOnBarClose = CalculateOnBarClose;
			indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
			indicator.MaximumBarsLookBack = MaximumBarsLookBack;
			indicator.Input = input;
			indicator.Period = period;
			Indicators.Add(indicator);
			indicator.SetUp();

			MIN[] tmp = new MIN[minInstances == null ? 1 : minInstances.Length + 1];
			if (minInstances != null)
				minInstances.CopyTo(tmp, 0);
			tmp[tmp.Length - 1] = indicator;
			minInstances = tmp;
			return indicator;
		}
	}

    /// <summary>
    /// Momentum is the rate of Price Change.  It shows you how much the price of a security has changed over a given time period.  The time period defines our lookback period.  Momentum values above zero indicate Price increases.  Momentum values below Zero indicate Price decreases.  As the Momentum Line changes direction it "leads" the direction change in Price.
    /// </summary>
    public Momentum Momentum(int period)
    {
    	return Momentum(Input, period);
    }

    /// <summary>
    /// Momentum is the rate of Price Change.  It shows you how much the price of a security has changed over a given time period.  The time period defines our lookback period.  Momentum values above zero indicate Price increases.  Momentum values below Zero indicate Price decreases.  As the Momentum Line changes direction it "leads" the direction change in Price.
    /// </summary>
    public Momentum Momentum(IDataSeries input, int period)
    {
		// Matching is on Period and input. The locked path below normalizes Period before the
		// rescan.
		if (momentumInstances != null)
			for (int idx = 0; idx < momentumInstances.Length; idx++)
				if (momentumInstances[idx].Period == period && momentumInstances[idx].EqualsInput(input))
					return momentumInstances[idx];

		lock (momentumShared)
		{
			momentumShared.Period = period;
			period = momentumShared.Period;
			if (momentumInstances != null)
				for (int idx = 0; idx < momentumInstances.Length; idx++)
					if (momentumInstances[idx].Period == period && momentumInstances[idx].EqualsInput(input))
						return momentumInstances[idx];

			Momentum indicator = new Momentum();
			indicator.BarsRequired = BarsRequired;
			indicator.CalculateOnBarClose = CalculateOnBarClose;
			indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
			indicator.MaximumBarsLookBack = MaximumBarsLookBack;
			indicator.Input = input;
			indicator.Period = period;
			Indicators.Add(indicator);
			indicator.SetUp();

			Momentum[] tmp = new Momentum[momentumInstances == null ? 1 : momentumInstances.Length + 1];
			if (momentumInstances != null)
				momentumInstances.CopyTo(tmp, 0);
			tmp[tmp.Length - 1] = indicator;
			momentumInstances = tmp;
			return indicator;
		}
	}

    /// <summary>
    /// The N Bars Down bar count pattern recognition function checks for a user defined number of down bars.  A down bar is when the close of the bar is less than the close from the given bar.
    /// </summary>
    public NBarsDown GetNBarsDown(int barCount, bool barDown, bool lowerHigh, bool lowerLow)
    {
    	return GetNBarsDown(Input, barCount, barDown, lowerHigh, lowerLow);
    }

    /// <summary>
    /// The N Bars Down bar count pattern recognition function checks for a user defined number of down bars.  A down bar is when the close of the bar is less than the close from the given bar.
    /// </summary>
    public NBarsDown GetNBarsDown(IDataSeries input, int barCount, bool barDown, bool lowerHigh, bool lowerLow)
    {
		// All four settings and the input must match. A single differing flag creates an instance
		// of its own.
		if (nBarsDownInstances != null)
			for (int idx = 0; idx < nBarsDownInstances.Length; idx++)
				if (nBarsDownInstances[idx].BarCount == barCount && nBarsDownInstances[idx].BarDown == barDown && nBarsDownInstances[idx].LowerHigh == lowerHigh && nBarsDownInstances[idx].LowerLow == lowerLow && nBarsDownInstances[idx].EqualsInput(input))
					return nBarsDownInstances[idx];

		// Here the lock and the normalization go through nBarsDownTemplate, which plays the same
		// role as the shared instances of the other indicators.
		lock (nBarsDownTemplate)
		{
			// Each setting is read back before the rescan, so the cache key is the value the
			// template keeps.
			nBarsDownTemplate.BarCount = barCount;
			barCount = nBarsDownTemplate.BarCount;
			nBarsDownTemplate.BarDown = barDown;
			barDown = nBarsDownTemplate.BarDown;
			nBarsDownTemplate.LowerHigh = lowerHigh;
			lowerHigh = nBarsDownTemplate.LowerHigh;
			nBarsDownTemplate.LowerLow = lowerLow;
			lowerLow = nBarsDownTemplate.LowerLow;
			if (nBarsDownInstances != null)
				for (int idx = 0; idx < nBarsDownInstances.Length; idx++)
					if (nBarsDownInstances[idx].BarCount == barCount && nBarsDownInstances[idx].BarDown == barDown && nBarsDownInstances[idx].LowerHigh == lowerHigh && nBarsDownInstances[idx].LowerLow == lowerLow && nBarsDownInstances[idx].EqualsInput(input))
						return nBarsDownInstances[idx];

			NBarsDown indicator = new NBarsDown();
			indicator.BarsRequired = BarsRequired;
			indicator.CalculateOnBarClose = CalculateOnBarClose;
			indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
			indicator.MaximumBarsLookBack = MaximumBarsLookBack;
			indicator.Input = input;
			indicator.BarCount = barCount;
			indicator.BarDown = barDown;
			indicator.LowerHigh = lowerHigh;
			indicator.LowerLow = lowerLow;
			Indicators.Add(indicator);
			indicator.SetUp();

			NBarsDown[] tmp = new NBarsDown[nBarsDownInstances == null ? 1 : nBarsDownInstances.Length + 1];
			if (nBarsDownInstances != null)
				nBarsDownInstances.CopyTo(tmp, 0);
			tmp[tmp.Length - 1] = indicator;
			nBarsDownInstances = tmp;
			return indicator;
		}
	}

    /// <summary>
    /// The N Bars Up bar count pattern recognition function checks for a user defined number of up bars.  An up bar is when the close of the bar is higher than the close from the given bar.
    /// </summary>
    public NBarsUp NBarsUp(int barCount, bool barUp, bool higherHigh, bool higherLow)
    {
    	return NBarsUp(Input, barCount, barUp, higherHigh, higherLow);
    }

    /// <summary>
    /// The N Bars Up bar count pattern recognition function checks for a user defined number of up bars.  An up bar is when the close of the bar is higher than the close from the given bar.
    /// </summary>
    public NBarsUp NBarsUp(IDataSeries input, int barCount, bool barUp, bool higherHigh, bool higherLow)
    {
		// As with NBarsDown, all four settings and the input must match.
		if (nBarsUpInstances != null)
			for (int idx = 0; idx < nBarsUpInstances.Length; idx++)
				if (nBarsUpInstances[idx].BarCount == barCount && nBarsUpInstances[idx].BarUp == barUp && nBarsUpInstances[idx].HigherHigh == higherHigh && nBarsUpInstances[idx].HigherLow == higherLow && nBarsUpInstances[idx].EqualsInput(input))
					return nBarsUpInstances[idx];

		// nBarsUpTemplate is both the lock and the instance that normalizes the settings.
		lock (nBarsUpTemplate)
		{
			nBarsUpTemplate.BarCount = barCount;
			barCount = nBarsUpTemplate.BarCount;
			nBarsUpTemplate.BarUp = barUp;
			barUp = nBarsUpTemplate.BarUp;
			nBarsUpTemplate.HigherHigh = higherHigh;
			higherHigh = nBarsUpTemplate.HigherHigh;
			nBarsUpTemplate.HigherLow = higherLow;
			higherLow = nBarsUpTemplate.HigherLow;
			if (nBarsUpInstances != null)
				for (int idx = 0; idx < nBarsUpInstances.Length; idx++)
					if (nBarsUpInstances[idx].BarCount == barCount && nBarsUpInstances[idx].BarUp == barUp && nBarsUpInstances[idx].HigherHigh == higherHigh && nBarsUpInstances[idx].HigherLow == higherLow && nBarsUpInstances[idx].EqualsInput(input))
						return nBarsUpInstances[idx];

			NBarsUp indicator = new NBarsUp();
			indicator.BarsRequired = BarsRequired;
			indicator.CalculateOnBarClose = CalculateOnBarClose;
			indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
			indicator.MaximumBarsLookBack = MaximumBarsLookBack;
			indicator.Input = input;
			indicator.BarCount = barCount;
			indicator.BarUp = barUp;
			indicator.HigherHigh = higherHigh;
			indicator.HigherLow = higherLow;
			Indicators.Add(indicator);
			indicator.SetUp();

			NBarsUp[] tmp = new NBarsUp[nBarsUpInstances == null ? 1 : nBarsUpInstances.Length + 1];
			if (nBarsUpInstances != null)
				nBarsUpInstances.CopyTo(tmp, 0);
			tmp[tmp.Length - 1] = indicator;
			nBarsUpInstances = tmp;
			return indicator;
		}
	}

    /// <summary>
    /// On Bar Volume (OBV) is a cumulative running total of volume relative to whether the closing price of the bar is higher or lower than the previous bar.
    /// </summary>
    public OBV OBV()
    {
    	return OBV(Input);
    }

    /// <summary>
    /// On Bar Volume (OBV) is a cumulative running total of volume relative to whether the closing price of the bar is higher or lower than the previous bar.
    /// </summary>
    public OBV OBV(IDataSeries input)
    {
		// OBV takes no settings, so this cache holds at most one instance per input that
		// EqualsInput tells apart.
		if (obvInstances != null)
			for (int idx = 0; idx < obvInstances.Length; idx++)
				if (obvInstances[idx].EqualsInput(input))
					return obvInstances[idx];

		// There is nothing to read back here. The lock only serializes the rescan and the append.
		lock (obvShared)
		{
			if (obvInstances != null)
				for (int idx = 0; idx < obvInstances.Length; idx++)
					if (obvInstances[idx].EqualsInput(input))
						return obvInstances[idx];

			OBV indicator = new OBV();
			indicator.BarsRequired = BarsRequired;
			indicator.CalculateOnBarClose = CalculateOnBarClose;
			indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
			indicator.MaximumBarsLookBack = MaximumBarsLookBack;
			indicator.Input = input;
			Indicators.Add(indicator);
			indicator.SetUp();

			OBV[] tmp = new OBV[obvInstances == null ? 1 : obvInstances.Length + 1];
			if (obvInstances != null)
				obvInstances.CopyTo(tmp, 0);
			tmp[tmp.Length - 1] = indicator;
			obvInstances = tmp;
			return indicator;
		}
	}

    /// <summary>
    /// The Parabolic trading system, thought to use high leverage, is only profitable when trading a stock that's in a strong trending mode.
    /// </summary>
    public ParabolicSAR ParabolicSAR(double acceleration, double accelerationMax, double accelerationStep)
    {
    	return ParabolicSAR(Input, acceleration, accelerationMax, accelerationStep);
    }

    /// <summary>
    /// The Parabolic trading system, thought to use high leverage, is only profitable when trading a stock that's in a strong trending mode.
    /// </summary>
    public ParabolicSAR ParabolicSAR(IDataSeries input, double acceleration, double accelerationMax, double accelerationStep)
    {
		// All three acceleration values must be exactly equal. For example, a step of 0.02 and one
		// of 0.020000001 give two instances.
		if (parabolicSarInstances != null)
			for (int idx = 0; idx < parabolicSarInstances.Length; idx++)
				if (Math.Abs(parabolicSarInstances[idx].Acceleration - acceleration) <= double.Epsilon && Math.Abs(parabolicSarInstances[idx].AccelerationMax - accelerationMax) <= double.Epsilon && Math.Abs(parabolicSarInstances[idx].AccelerationStep - accelerationStep) <= double.Epsilon && parabolicSarInstances[idx].EqualsInput(input))
					return parabolicSarInstances[idx];

		lock (parabolicSarShared)
		{
			// The values are read back through the shared instance before the rescan, so
			// normalized values decide the match.
			parabolicSarShared.Acceleration = acceleration;
			acceleration = parabolicSarShared.Acceleration;
			parabolicSarShared.AccelerationMax = accelerationMax;
			accelerationMax = parabolicSarShared.AccelerationMax;
			parabolicSarShared.AccelerationStep = accelerationStep;
			accelerationStep = parabolicSarShared.AccelerationStep;
			if (parabolicSarInstances != null)
				for (int idx = 0; idx < parabolicSarInstances.Length; idx++)
					if (Math.Abs(parabolicSarInstances[idx].Acceleration - acceleration) <= double.Epsilon && Math.Abs(parabolicSarInstances[idx].AccelerationMax - accelerationMax) <= double.Epsilon && Math.Abs(parabolicSarInstances[idx].AccelerationStep - accelerationStep) <= double.Epsilon && parabolicSarInstances[idx].EqualsInput(input))
						return parabolicSarInstances[idx];

			ParabolicSAR indicator = new ParabolicSAR();
			indicator.BarsRequired = BarsRequired;
			indicator.CalculateOnBarClose = CalculateOnBarClose;
			indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
			indicator.MaximumBarsLookBack = MaximumBarsLookBack;
			indicator.Input = input;
			indicator.Acceleration = acceleration;
			indicator.AccelerationMax = accelerationMax;
			indicator.AccelerationStep = accelerationStep;
			Indicators.Add(indicator);
			indicator.SetUp();

			ParabolicSAR[] tmp = new ParabolicSAR[parabolicSarInstances == null ? 1 : parabolicSarInstances.Length + 1];
			if (parabolicSarInstances != null)
				parabolicSarInstances.CopyTo(tmp, 0);
			tmp[tmp.Length - 1] = indicator;
			parabolicSarInstances = tmp;
			return indicator;
		}
	}

    /// <summary>
    /// Polarized Fractal Efficiency (PFE) measures how far your indicator has to travel to reach it's destination as compared to how far it theoretically should be able to travel.
    /// </summary>
    public PFE PFE(int period, int smooth)
    {
    	return PFE(Input, period, smooth);
    }

    /// <summary>
    /// Polarized Fractal Efficiency (PFE) measures how far your indicator has to travel to reach it's destination as compared to how far it theoretically should be able to travel.
    /// </summary>
    public PFE PFE(IDataSeries input, int period, int smooth)
    {
		// Both Period and Smooth must match. The same period with a different smoothing gives
		// another instance.
		if (pfeInstances != null)
			for (int idx = 0; idx < pfeInstances.Length; idx++)
				if (pfeInstances[idx].Period == period && pfeInstances[idx].Smooth == smooth && pfeInstances[idx].EqualsInput(input))
					return pfeInstances[idx];

		lock (pfeShared)
		{
			// Period and Smooth are normalized through the shared instance before the locked
			// rescan.
			pfeShared.Period = period;
			period = pfeShared.Period;
			pfeShared.Smooth = smooth;
			smooth = pfeShared.Smooth;
			if (pfeInstances != null)
				for (int idx = 0; idx < pfeInstances.Length; idx++)
					if (pfeInstances[idx].Period == period && pfeInstances[idx].Smooth == smooth && pfeInstances[idx].EqualsInput(input))
						return pfeInstances[idx];

			PFE indicator = new PFE();
			indicator.BarsRequired = BarsRequired;
			indicator.CalculateOnBarClose = CalculateOnBarClose;
			indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
			indicator.MaximumBarsLookBack = MaximumBarsLookBack;
			indicator.Input = input;
			indicator.Period = period;
			indicator.Smooth = smooth;
			Indicators.Add(indicator);
			indicator.SetUp();

			PFE[] tmp = new PFE[pfeInstances == null ? 1 : pfeInstances.Length + 1];
			if (pfeInstances != null)
				pfeInstances.CopyTo(tmp, 0);
			tmp[tmp.Length - 1] = indicator;
			pfeInstances = tmp;
			return indicator;
		}
	}

    /// <summary>
    /// Pivot Points are areas of support and resistance.  Pivot Points and associated support and resistance points are calculated daily or using user defined periods for intra-day trading.
    /// </summary>
    public Pivots Pivots(PivotRange pivotRangeType, HLCCalculationMode hlcCalculationMode, double userDefinedClose, double userDefinedHigh, double userDefinedLow, int width)
    {
    	return Pivots(Input, pivotRangeType, hlcCalculationMode, userDefinedClose, userDefinedHigh, userDefinedLow, width);
    }

    /// <summary>
    /// Pivot Points are areas of support and resistance.  Pivot Points and associated support and resistance points are calculated daily or using user defined periods for intra-day trading.
    /// </summary>
    public Pivots Pivots(IDataSeries input, PivotRange pivotRangeType, HLCCalculationMode hlcCalculationMode, double userDefinedClose, double userDefinedHigh, double userDefinedLow, int width)
    {
		// Six settings and the input must all match. The three user-defined prices are compared
		// exactly, so any difference in them gives a separate instance.
		if (pivotsInstances != null)
			for (int idx = 0; idx < pivotsInstances.Length; idx++)
				if (pivotsInstances[idx].PivotRangeType == pivotRangeType && pivotsInstances[idx].PriorHlcCalculation == hlcCalculationMode && Math.Abs(pivotsInstances[idx].UserDefinedClose - userDefinedClose) <= double.Epsilon && Math.Abs(pivotsInstances[idx].UserDefinedHigh - userDefinedHigh) <= double.Epsilon && Math.Abs(pivotsInstances[idx].UserDefinedLow - userDefinedLow) <= double.Epsilon && pivotsInstances[idx].Width == width && pivotsInstances[idx].EqualsInput(input))
					return pivotsInstances[idx];

		lock (pivotsShared)
		{
			pivotsShared.PivotRangeType = pivotRangeType;
			pivotRangeType = pivotsShared.PivotRangeType;
			// The hlcCalculationMode argument is stored in, and matched against, the
			// PriorHlcCalculation property.
			pivotsShared.PriorHlcCalculation = hlcCalculationMode;
			hlcCalculationMode = pivotsShared.PriorHlcCalculation;
			pivotsShared.UserDefinedClose = userDefinedClose;
			userDefinedClose = pivotsShared.UserDefinedClose;
			pivotsShared.UserDefinedHigh = userDefinedHigh;
			userDefinedHigh = pivotsShared.UserDefinedHigh;
			pivotsShared.UserDefinedLow = userDefinedLow;
			userDefinedLow = pivotsShared.UserDefinedLow;
			// Width is read back last. The rescan that follows compares every normalized setting
			// together.
			pivotsShared.Width = width;
			width = pivotsShared.Width;
			if (pivotsInstances != null)
				for (int idx = 0; idx < pivotsInstances.Length; idx++)
					if (pivotsInstances[idx].PivotRangeType == pivotRangeType && pivotsInstances[idx].PriorHlcCalculation == hlcCalculationMode && Math.Abs(pivotsInstances[idx].UserDefinedClose - userDefinedClose) <= double.Epsilon && Math.Abs(pivotsInstances[idx].UserDefinedHigh - userDefinedHigh) <= double.Epsilon && Math.Abs(pivotsInstances[idx].UserDefinedLow - userDefinedLow) <= double.Epsilon && pivotsInstances[idx].Width == width && pivotsInstances[idx].EqualsInput(input))
						return pivotsInstances[idx];

			Pivots indicator = new Pivots();
			indicator.BarsRequired = BarsRequired;
			indicator.CalculateOnBarClose = CalculateOnBarClose;
			indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
			indicator.MaximumBarsLookBack = MaximumBarsLookBack;
			indicator.Input = input;
			indicator.PivotRangeType = pivotRangeType;
			indicator.PriorHlcCalculation = hlcCalculationMode;
			indicator.UserDefinedClose = userDefinedClose;
			indicator.UserDefinedHigh = userDefinedHigh;
			indicator.UserDefinedLow = userDefinedLow;
			indicator.Width = width;
			Indicators.Add(indicator);
			indicator.SetUp();

			Pivots[] tmp = new Pivots[pivotsInstances == null ? 1 : pivotsInstances.Length + 1];
			if (pivotsInstances != null)
				pivotsInstances.CopyTo(tmp, 0);
			tmp[tmp.Length - 1] = indicator;
			pivotsInstances = tmp;
			return indicator;
		}
	}

    /// <summary>
    /// Ppo calculation.
    /// </summary>
    public PPO PPO(int fast, int slow, int smooth)
    {
    	// This overload uses this indicator's own Input as the data series.
    	return PPO(Input, fast, slow, smooth);
    }
}
}
