/*
 * Returns shared child indicators of each type (VMA, VOL, VOLMA, VolumeCounter, VolumeOscillator,
 * VolumeProfile, VolumeUpDown, VolumeZones, VROC, VWMA, WilliamsR, WMA, ZigZag, ZLEMA), so that
 * repeated calls with the same input and parameters get the same object. Each type has its own
 * cache array and its own shared object, which serves both as the lock and as a place to pass
 * parameters through a property setter. A call first scans the cache without locking. Under the
 * lock it reads parameters back through the shared object, scans again, and on a miss builds,
 * configures, registers and sets up a new instance. That instance is then appended by swapping in
 * a larger copy of the array.
 */
#region Using declarations
using System;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
#endregion

// This namespace holds all indicators and is required. Do not change it.
namespace NinjaTrader.Indicator
{
	public abstract partial class Indicator : IndicatorBase
	{
		/// <summary>
		/// Volatility Moving Average (VMA) is a moving average that reduces false trends when market is running sideways (when volatility is low).
		/// </summary>
		public VMA VMA(Data.IDataSeries input, int period, int volatilityPeriod)
		{
			// Fast path with no lock: compares the raw arguments and the input against each cached
			// VMA and returns the first one whose Period, VolatilityPeriod and input all match. A
			// miss here is not final, because the locked path below compares the values as read
			// back from the setters, which can differ from the raw arguments.
			if (vmaInstances != null)
				for (int idx = 0; idx < vmaInstances.Length; idx++)
					if (vmaInstances[idx].Period == period && vmaInstances[idx].VolatilityPeriod == volatilityPeriod && vmaInstances[idx].EqualsInput(input))
						return vmaInstances[idx];

			// vmaShared guards only VMA creation. Two threads asking for different indicator types
			// never wait on each other, while two threads asking for VMA are serialized, so at
			// most one of them appends a given configuration.
			lock (vmaShared)
			{
				// Each argument is written into the shared VMA's property and read back. Whatever
				// that setter stores is the value used from here on, both for matching and for the
				// new instance, so the cache key matches what an instance would actually hold.
				vmaShared.Period = period;
				period = vmaShared.Period;
				vmaShared.VolatilityPeriod = volatilityPeriod;
				volatilityPeriod = vmaShared.VolatilityPeriod;

				// Second scan under the lock, with the read-back values. It catches an instance
				// added by another thread since the unlocked scan. It also catches one whose
				// stored parameters equal these read-back values even though the raw arguments
				// differed.
				if (vmaInstances != null)
					for (int idx = 0; idx < vmaInstances.Length; idx++)
						if (vmaInstances[idx].Period == period && vmaInstances[idx].VolatilityPeriod == volatilityPeriod && vmaInstances[idx].EqualsInput(input))
							return vmaInstances[idx];

				// The new child copies the host's BarsRequired, CalculateOnBarClose,
				// ForceMaximumBarsLookBack256 and MaximumBarsLookBack, so it runs under the same
				// calculation settings as the indicator that requested it.
				VMA indicator = new VMA();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Period = period;
				indicator.VolatilityPeriod = volatilityPeriod;
				// The child is added to the host's Indicators collection and SetUp is called on it
				// before it is placed in the cache. A thread on the unlocked fast path therefore
				// never receives an instance that has not been registered and set up.
				Indicators.Add(indicator);
				indicator.SetUp();

				// Copy-on-write growth: a null cache becomes a one-element array, and a cache of
				// length 3 becomes a new array of length 4 with entries 0–2 copied and the new VMA
				// at index 3. In this code the arrays only grow, so the lock-free loops can keep
				// reading while one of them is replaced.
				VMA[] tmp = new VMA[vmaInstances == null ? 1 : vmaInstances.Length + 1];
				if (vmaInstances != null)
					vmaInstances.CopyTo(tmp, 0);
				// The field is reassigned only after the new array is completely filled, so a
				// reader never sees a slot that is still null.
				tmp[tmp.Length - 1] = indicator;
				vmaInstances = tmp;
				return indicator;
			}
		}

		/// <summary>
		/// Volume
		/// </summary>
		public VOL VOL()
		{
			// Forwards to the input-taking overload with this indicator's own Input.
			return VOL(Input);
		}

		/// <summary>
		/// Volume
		/// </summary>
		public VOL VOL(Data.IDataSeries input)
		{
			// VOL has no parameters, so the cache key is the input alone: one VOL per distinct
			// input, found with EqualsInput.
			if (volInstances != null)
				for (int idx = 0; idx < volInstances.Length; idx++)
					if (volInstances[idx].EqualsInput(input))
						return volInstances[idx];

			// With nothing to read back through volShared, the lock here only serializes the
			// recheck and the creation of new VOL instances.
			lock (volShared)
			{
				// Recheck under the lock, so that two threads that both missed the unlocked scan
				// for the same input do not each create and append a VOL.
				if (volInstances != null)
					for (int idx = 0; idx < volInstances.Length; idx++)
						if (volInstances[idx].EqualsInput(input))
							return volInstances[idx];

				// The same setup order as every other factory here: copy the host's settings, set
				// Input, add to Indicators, call SetUp, then publish in the cache.
				VOL indicator = new VOL();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				Indicators.Add(indicator);
				indicator.SetUp();

				// Grows volInstances by one through a fresh array, as in the VMA factory.
				VOL[] tmp = new VOL[volInstances == null ? 1 : volInstances.Length + 1];
				if (volInstances != null)
					volInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				volInstances = tmp;
				return indicator;
			}
		}

		/// <summary>
		/// Volume Moving Average simple moving average of volume to the volume indicator panel.
		/// </summary>
		public VOLMA VOLMA(int period)
		{
			// Uses the host's Input, so VOLMA(14) and VOLMA(Input, 14) resolve to the same cached
			// instance.
			return VOLMA(Input, period);
		}

		/// <summary>
		/// Volume Moving Average simple moving average of volume to the volume indicator panel.
		/// </summary>
		public VOLMA VOLMA(Data.IDataSeries input, int period)
		{
			// Matches on Period plus input; the same input with Period 10 and 20 yields two
			// separate VOLMA instances.
			if (volmaInstances != null)
				for (int idx = 0; idx < volmaInstances.Length; idx++)
					if (volmaInstances[idx].Period == period && volmaInstances[idx].EqualsInput(input))
						return volmaInstances[idx];

			lock (volmaShared)
			{
				// Period is passed through volmaShared's setter and the stored value is used for
				// both the recheck and the new instance.
				volmaShared.Period = period;
				period = volmaShared.Period;

				if (volmaInstances != null)
					for (int idx = 0; idx < volmaInstances.Length; idx++)
						if (volmaInstances[idx].Period == period && volmaInstances[idx].EqualsInput(input))
							return volmaInstances[idx];

				VOLMA indicator = new VOLMA();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Period = period;
				Indicators.Add(indicator);
				indicator.SetUp();

				// The new VOLMA goes at the last index of a copy one element longer than the
				// current cache.
				VOLMA[] tmp = new VOLMA[volmaInstances == null ? 1 : volmaInstances.Length + 1];
				if (volmaInstances != null)
					volmaInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				volmaInstances = tmp;
				return indicator;
			}
		}

		/// <summary>
		/// Volume Counter
		/// </summary>
		public VolumeCounter VolumeCounter(bool countDown, bool showPercent)
		{
			// Forwards to the input-taking overload with the host's Input.
			return VolumeCounter(Input, countDown, showPercent);
		}

		/// <summary>
		/// Volume Counter
		/// </summary>
		public VolumeCounter VolumeCounter(Data.IDataSeries input, bool countDown, bool showPercent)
		{
			// The key is both flags plus input. With two booleans there are at most four
			// VolumeCounter configurations per distinct input.
			if (volumeCounterInstances != null)
				for (int idx = 0; idx < volumeCounterInstances.Length; idx++)
					if (volumeCounterInstances[idx].CountDown == countDown && volumeCounterInstances[idx].ShowPercent == showPercent && volumeCounterInstances[idx].EqualsInput(input))
						return volumeCounterInstances[idx];

			lock (volumeCounterShared)
			{
				// Both flags are read back through volumeCounterShared before the recheck, so the
				// comparison uses the stored values.
				volumeCounterShared.CountDown = countDown;
				countDown = volumeCounterShared.CountDown;
				volumeCounterShared.ShowPercent = showPercent;
				showPercent = volumeCounterShared.ShowPercent;

				if (volumeCounterInstances != null)
					for (int idx = 0; idx < volumeCounterInstances.Length; idx++)
						if (volumeCounterInstances[idx].CountDown == countDown && volumeCounterInstances[idx].ShowPercent == showPercent && volumeCounterInstances[idx].EqualsInput(input))
							return volumeCounterInstances[idx];

				VolumeCounter indicator = new VolumeCounter();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				// The new instance receives the read-back flags rather than the raw arguments.
				indicator.CountDown = countDown;
				indicator.ShowPercent = showPercent;
				Indicators.Add(indicator);
				indicator.SetUp();

				// Publishes the new VolumeCounter by replacing volumeCounterInstances with a copy
				// one element longer.
				VolumeCounter[] tmp = new VolumeCounter[volumeCounterInstances == null ? 1 : volumeCounterInstances.Length + 1];
				if (volumeCounterInstances != null)
					volumeCounterInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				volumeCounterInstances = tmp;
				return indicator;
			}
		}

		/// <summary>
		/// Plots the Volume Oscillator (VOSC) study.
		/// </summary>
		public VolumeOscillator VolumeOscillator(int fast, int slow)
		{
			// Forwards fast and slow with the host's Input.
			return VolumeOscillator(Input, fast, slow);
		}

		/// <summary>
		/// Plots the Volume Oscillator (VOSC) study.
		/// </summary>
		public VolumeOscillator VolumeOscillator(Data.IDataSeries input, int fast, int slow)
		{
			// Fast and Slow are matched separately, so (fast 5, slow 10) and (fast 10, slow 5) are
			// different keys and produce different instances.
			if (volumeOscillatorInstances != null)
				for (int idx = 0; idx < volumeOscillatorInstances.Length; idx++)
					if (volumeOscillatorInstances[idx].Fast == fast && volumeOscillatorInstances[idx].Slow == slow && volumeOscillatorInstances[idx].EqualsInput(input))
						return volumeOscillatorInstances[idx];

			lock (volumeOscillatorShared)
			{
				// Fast is written and read back before Slow, each through its own setter on
				// volumeOscillatorShared, and the read-back pair becomes the key for the recheck.
				volumeOscillatorShared.Fast = fast;
				fast = volumeOscillatorShared.Fast;
				volumeOscillatorShared.Slow = slow;
				slow = volumeOscillatorShared.Slow;

				if (volumeOscillatorInstances != null)
					for (int idx = 0; idx < volumeOscillatorInstances.Length; idx++)
						if (volumeOscillatorInstances[idx].Fast == fast && volumeOscillatorInstances[idx].Slow == slow && volumeOscillatorInstances[idx].EqualsInput(input))
							return volumeOscillatorInstances[idx];

				// The new oscillator gets the read-back Fast and Slow along with the host's
				// settings.
				VolumeOscillator indicator = new VolumeOscillator();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Fast = fast;
				indicator.Slow = slow;
				Indicators.Add(indicator);
				indicator.SetUp();

				// The cache grows by one through a copied array, as in the other factories.
				VolumeOscillator[] tmp = new VolumeOscillator[volumeOscillatorInstances == null ? 1 : volumeOscillatorInstances.Length + 1];
				if (volumeOscillatorInstances != null)
					volumeOscillatorInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				volumeOscillatorInstances = tmp;
				return indicator;
			}
		}

		/// <summary>
		/// Volume Profile 
		/// </summary>
		public VolumeProfile VolumeProfile(int barSpacing, bool drawLines, int transparency)
		{
			// Forwards all three display parameters with the host's Input.
			return VolumeProfile(Input, barSpacing, drawLines, transparency);
		}

		/// <summary>
		/// Volume Profile 
		/// </summary>
		public VolumeProfile VolumeProfile(Data.IDataSeries input, int barSpacing, bool drawLines, int transparency)
		{
			// All of BarSpacing, DrawLines and Transparency must match along with the input.
			// Changing only Transparency, say from 80 to 60, creates and registers a separate
			// VolumeProfile.
			if (volumeProfileInstances != null)
				for (int idx = 0; idx < volumeProfileInstances.Length; idx++)
					if (volumeProfileInstances[idx].BarSpacing == barSpacing && volumeProfileInstances[idx].DrawLines == drawLines && volumeProfileInstances[idx].Transparency == transparency && volumeProfileInstances[idx].EqualsInput(input))
						return volumeProfileInstances[idx];

			lock (volumeProfileShared)
			{
				// Each of the three parameters is read back through volumeProfileShared before the
				// recheck and before it is assigned to the new instance.
				volumeProfileShared.BarSpacing = barSpacing;
				barSpacing = volumeProfileShared.BarSpacing;
				volumeProfileShared.DrawLines = drawLines;
				drawLines = volumeProfileShared.DrawLines;
				volumeProfileShared.Transparency = transparency;
				transparency = volumeProfileShared.Transparency;

				if (volumeProfileInstances != null)
					for (int idx = 0; idx < volumeProfileInstances.Length; idx++)
						if (volumeProfileInstances[idx].BarSpacing == barSpacing && volumeProfileInstances[idx].DrawLines == drawLines && volumeProfileInstances[idx].Transparency == transparency && volumeProfileInstances[idx].EqualsInput(input))
							return volumeProfileInstances[idx];

				// A cache miss here always adds one more child to the host's Indicators
				// collection.
				VolumeProfile indicator = new VolumeProfile();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.BarSpacing = barSpacing;
				indicator.DrawLines = drawLines;
				indicator.Transparency = transparency;
				Indicators.Add(indicator);
				indicator.SetUp();

				// Publishes the new VolumeProfile by swapping in an array one element longer.
				VolumeProfile[] tmp = new VolumeProfile[volumeProfileInstances == null ? 1 : volumeProfileInstances.Length + 1];
				if (volumeProfileInstances != null)
					volumeProfileInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				volumeProfileInstances = tmp;
				return indicator;
			}
		}

		/// <summary>
		/// Volume Up/Down 
		/// </summary>
		public VolumeUpDown VolumeUpDown()
		{
			// Forwards to the input-only overload with the host's Input.
			return VolumeUpDown(Input);
		}

		/// <summary>
		/// Volume Up/Down 
		/// </summary>
		public VolumeUpDown VolumeUpDown(Data.IDataSeries input)
		{
			// As with VOL, the only key is the input.
			if (volumeUpDownInstances != null)
				for (int idx = 0; idx < volumeUpDownInstances.Length; idx++)
					if (volumeUpDownInstances[idx].EqualsInput(input))
						return volumeUpDownInstances[idx];

			lock (volumeUpDownShared)
			{
				// The locked recheck prevents duplicate VolumeUpDown instances for the same input
				// when two threads race.
				if (volumeUpDownInstances != null)
					for (int idx = 0; idx < volumeUpDownInstances.Length; idx++)
						if (volumeUpDownInstances[idx].EqualsInput(input))
							return volumeUpDownInstances[idx];

				VolumeUpDown indicator = new VolumeUpDown();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				Indicators.Add(indicator);
				indicator.SetUp();

				// Appends by copying into an array one element longer and then reassigning the
				// field.
				VolumeUpDown[] tmp = new VolumeUpDown[volumeUpDownInstances == null ? 1 : volumeUpDownInstances.Length + 1];
				if (volumeUpDownInstances != null)
					volumeUpDownInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				volumeUpDownInstances = tmp;
				return indicator;
			}
		}

		/// <summary>
		/// Volume Zones 
		/// </summary>
		public VolumeZones VolumeZones(int barCount, int barSpacing, bool drawLines, int transparency)
		{
			// Forwards all four parameters with the host's Input.
			return VolumeZones(Input, barCount, barSpacing, drawLines, transparency);
		}

		/// <summary>
		/// Volume Zones 
		/// </summary>
		public VolumeZones VolumeZones(Data.IDataSeries input, int barCount, int barSpacing, bool drawLines, int transparency)
		{
			// The widest key in this file: four parameters plus the input must all be equal for a
			// cached VolumeZones to be reused, so barCount 10 and 20 on one input give two
			// instances.
			if (volumeZonesInstances != null)
				for (int idx = 0; idx < volumeZonesInstances.Length; idx++)
					if (volumeZonesInstances[idx].BarCount == barCount && volumeZonesInstances[idx].BarSpacing == barSpacing && volumeZonesInstances[idx].DrawLines == drawLines && volumeZonesInstances[idx].Transparency == transparency && volumeZonesInstances[idx].EqualsInput(input))
						return volumeZonesInstances[idx];

			lock (volumeZonesShared)
			{
				// All four values are read back through volumeZonesShared in order. The recheck
				// and the new instance both use these stored values.
				volumeZonesShared.BarCount = barCount;
				barCount = volumeZonesShared.BarCount;
				volumeZonesShared.BarSpacing = barSpacing;
				barSpacing = volumeZonesShared.BarSpacing;
				volumeZonesShared.DrawLines = drawLines;
				drawLines = volumeZonesShared.DrawLines;
				volumeZonesShared.Transparency = transparency;
				transparency = volumeZonesShared.Transparency;

				if (volumeZonesInstances != null)
					for (int idx = 0; idx < volumeZonesInstances.Length; idx++)
						if (volumeZonesInstances[idx].BarCount == barCount && volumeZonesInstances[idx].BarSpacing == barSpacing && volumeZonesInstances[idx].DrawLines == drawLines && volumeZonesInstances[idx].Transparency == transparency && volumeZonesInstances[idx].EqualsInput(input))
							return volumeZonesInstances[idx];

				// The new instance is configured from the read-back values and the host's settings
				// before it is added and set up.
				VolumeZones indicator = new VolumeZones();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.BarCount = barCount;
				indicator.BarSpacing = barSpacing;
				indicator.DrawLines = drawLines;
				indicator.Transparency = transparency;
				Indicators.Add(indicator);
				indicator.SetUp();

				// Appends the new VolumeZones at the last index of a copy of the cache.
				VolumeZones[] tmp = new VolumeZones[volumeZonesInstances == null ? 1 : volumeZonesInstances.Length + 1];
				if (volumeZonesInstances != null)
					volumeZonesInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				volumeZonesInstances = tmp;
				return indicator;
			}
		}

		/// <summary>
		/// Volume Rate of Change (VROC) Volume rate of change is obtained by calculating the percentage change in volume from one period to the next.
		/// </summary>
		public VROC VROC(int period, int smooth)
		{
			// Forwards period and smooth with the host's Input.
			return VROC(Input, period, smooth);
		}

		/// <summary>
		/// Volume Rate of Change (VROC) Volume rate of change is obtained by calculating the percentage change in volume from one period to the next.
		/// </summary>
		public VROC VROC(Data.IDataSeries input, int period, int smooth)
		{
			// The key is Period, Smooth and input; it is reused only when all three match.
			if (vrocInstances != null)
				for (int idx = 0; idx < vrocInstances.Length; idx++)
					if (vrocInstances[idx].Period == period && vrocInstances[idx].Smooth == smooth && vrocInstances[idx].EqualsInput(input))
						return vrocInstances[idx];

			lock (vrocShared)
			{
				// Period and Smooth are read back through vrocShared before the recheck.
				vrocShared.Period = period;
				period = vrocShared.Period;
				vrocShared.Smooth = smooth;
				smooth = vrocShared.Smooth;

				if (vrocInstances != null)
					for (int idx = 0; idx < vrocInstances.Length; idx++)
						if (vrocInstances[idx].Period == period && vrocInstances[idx].Smooth == smooth && vrocInstances[idx].EqualsInput(input))
							return vrocInstances[idx];

				VROC indicator = new VROC();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Period = period;
				indicator.Smooth = smooth;
				Indicators.Add(indicator);
				indicator.SetUp();

				// Grows vrocInstances by one; for example, with two cached VROCs the new array has
				// length 3 and the new one sits at index 2.
				VROC[] tmp = new VROC[vrocInstances == null ? 1 : vrocInstances.Length + 1];
				if (vrocInstances != null)
					vrocInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				vrocInstances = tmp;
				return indicator;
			}
		}

		/// <summary>
		/// Volume Weighted Moving Average (VWMA) is a Moving average weighted by volume.It can be used by itself, or as a component of another indicator.
		/// </summary>
		public VWMA VWMA(int period)
		{
			// Forwards to the input-taking overload with the host's Input.
			return VWMA(Input, period);
		}

		/// <summary>
		/// Volume Weighted Moving Average (VWMA) is a Moving average weighted by volume.It can be used by itself, or as a component of another indicator.
		/// </summary>
		public VWMA VWMA(Data.IDataSeries input, int period)
		{
			// Matches on Period plus input.
			if (vwmaInstances != null)
				for (int idx = 0; idx < vwmaInstances.Length; idx++)
					if (vwmaInstances[idx].Period == period && vwmaInstances[idx].EqualsInput(input))
						return vwmaInstances[idx];

			lock (vwmaShared)
			{
				// The stored Period from vwmaShared becomes the key for the recheck and the value
				// given to the new VWMA.
				vwmaShared.Period = period;
				period = vwmaShared.Period;

				if (vwmaInstances != null)
					for (int idx = 0; idx < vwmaInstances.Length; idx++)
						if (vwmaInstances[idx].Period == period && vwmaInstances[idx].EqualsInput(input))
							return vwmaInstances[idx];

				VWMA indicator = new VWMA();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Period = period;
				Indicators.Add(indicator);
				indicator.SetUp();

				// Appends through a copied array so that lock-free readers of vwmaInstances stay
				// valid.
				VWMA[] tmp = new VWMA[vwmaInstances == null ? 1 : vwmaInstances.Length + 1];
				if (vwmaInstances != null)
					vwmaInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				vwmaInstances = tmp;
				return indicator;
			}
		}

		/// <summary>
		/// Plots the William%R indicator to the chart panel.
		/// </summary>
		public WilliamsR WilliamsR(int period)
		{
			// Forwards period with the host's Input.
			return WilliamsR(Input, period);
		}

		/// <summary>
		/// Plots the William%R indicator to the chart panel.
		/// </summary>
		public WilliamsR WilliamsR(Data.IDataSeries input, int period)
		{
			// Matches on Period plus input.
			if (williamsRInstances != null)
				for (int idx = 0; idx < williamsRInstances.Length; idx++)
					if (williamsRInstances[idx].Period == period && williamsRInstances[idx].EqualsInput(input))
						return williamsRInstances[idx];

			lock (williamsRShared)
			{
				// Period is read back through williamsRShared before the recheck and before it is
				// assigned.
				williamsRShared.Period = period;
				period = williamsRShared.Period;

				if (williamsRInstances != null)
					for (int idx = 0; idx < williamsRInstances.Length; idx++)
						if (williamsRInstances[idx].Period == period && williamsRInstances[idx].EqualsInput(input))
							return williamsRInstances[idx];

				WilliamsR indicator = new WilliamsR();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Period = period;
				Indicators.Add(indicator);
				indicator.SetUp();

				// Appends the new WilliamsR via a copy one element longer.
				WilliamsR[] tmp = new WilliamsR[williamsRInstances == null ? 1 : williamsRInstances.Length + 1];
				if (williamsRInstances != null)
					williamsRInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				williamsRInstances = tmp;
				return indicator;
			}
		}

		/// <summary>
		/// The Weighted Moving Average (WMA) is more critical of data that is close to the time of evaluation.
		/// </summary>
		public WMA WMA(int period)
		{
			// Forwards period with the host's Input.
			return WMA(Input, period);
		}

		/// <summary>
		/// The Weighted Moving Average (WMA) is more critical of data that is close to the time of evaluation.
		/// </summary>
		public WMA WMA(Data.IDataSeries input, int period)
		{
			// Matches on Period plus input.
			if (wmaInstances != null)
				for (int idx = 0; idx < wmaInstances.Length; idx++)
					if (wmaInstances[idx].Period == period && wmaInstances[idx].EqualsInput(input))
						return wmaInstances[idx];

			lock (wmaShared)
			{
				// The stored Period from wmaShared is used for the recheck and for the new
				// instance.
				wmaShared.Period = period;
				period = wmaShared.Period;

				if (wmaInstances != null)
					for (int idx = 0; idx < wmaInstances.Length; idx++)
						if (wmaInstances[idx].Period == period && wmaInstances[idx].EqualsInput(input))
							return wmaInstances[idx];

				WMA indicator = new WMA();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Period = period;
				Indicators.Add(indicator);
				indicator.SetUp();

				// Appends the new WMA via a copy one element longer.
				WMA[] tmp = new WMA[wmaInstances == null ? 1 : wmaInstances.Length + 1];
				if (wmaInstances != null)
					wmaInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				wmaInstances = tmp;
				return indicator;
			}
		}

		/// <summary>
		/// The ZigZag indicator shows only significant market moves.
		/// </summary>
		public ZigZag ZigZag(NinjaTrader.Data.DeviationType deviationType, double deviationValue, bool useHighLow)
		{
			// Forwards the deviation settings with the host's Input.
			return ZigZag(Input, deviationType, deviationValue, useHighLow);
		}

		/// <summary>
		/// The ZigZag indicator shows only significant market moves.
		/// </summary>
		public ZigZag ZigZag(Data.IDataSeries input, NinjaTrader.Data.DeviationType deviationType, double deviationValue, bool useHighLow)
		{
			// DeviationValue is a double compared within double.Epsilon, the smallest positive
			// double, so in practice only an exact match reuses an instance. For example, 0.5 and
			// 0.5000001 differ by 1e-7, well above that tolerance, so they produce two ZigZags.
			if (zigZagInstances != null)
				for (int idx = 0; idx < zigZagInstances.Length; idx++)
					if (zigZagInstances[idx].DeviationType == deviationType && Math.Abs(zigZagInstances[idx].DeviationValue - deviationValue) <= double.Epsilon && zigZagInstances[idx].UseHighLow == useHighLow && zigZagInstances[idx].EqualsInput(input))
						return zigZagInstances[idx];

			lock (zigZagShared)
			{
				// All three values are read back through zigZagShared, including the double, so
				// the recheck compares DeviationValue exactly as the setter stored it.
				zigZagShared.DeviationType = deviationType;
				deviationType = zigZagShared.DeviationType;
				zigZagShared.DeviationValue = deviationValue;
				deviationValue = zigZagShared.DeviationValue;
				zigZagShared.UseHighLow = useHighLow;
				useHighLow = zigZagShared.UseHighLow;

				if (zigZagInstances != null)
					for (int idx = 0; idx < zigZagInstances.Length; idx++)
						if (zigZagInstances[idx].DeviationType == deviationType && Math.Abs(zigZagInstances[idx].DeviationValue - deviationValue) <= double.Epsilon && zigZagInstances[idx].UseHighLow == useHighLow && zigZagInstances[idx].EqualsInput(input))
							return zigZagInstances[idx];

				// The new ZigZag receives the read-back deviation type, value and high/low flag.
				ZigZag indicator = new ZigZag();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.DeviationType = deviationType;
				indicator.DeviationValue = deviationValue;
				indicator.UseHighLow = useHighLow;
				Indicators.Add(indicator);
				indicator.SetUp();

				// Appends the new ZigZag through a copied array, as elsewhere in this file.
				ZigZag[] tmp = new ZigZag[zigZagInstances == null ? 1 : zigZagInstances.Length + 1];
				if (zigZagInstances != null)
					zigZagInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				zigZagInstances = tmp;
				return indicator;
			}
		}

		/// <summary>
		/// The Zero Lag Exponential Moving Average.
		/// </summary>
		public ZLEMA ZLEMA(int period)
		{
			// Forwards period with the host's Input.
			return ZLEMA(Input, period);
		}

		/// <summary>
		/// The Zero Lag Exponential Moving Average.
		/// </summary>
		public ZLEMA ZLEMA(Data.IDataSeries input, int period)
		{
			// Matches on Period plus input.
			if (zlemaInstances != null)
				for (int idx = 0; idx < zlemaInstances.Length; idx++)
					if (zlemaInstances[idx].Period == period && zlemaInstances[idx].EqualsInput(input))
						return zlemaInstances[idx];

			lock (zlemaShared)
			{
				// Period is read back through zlemaShared before the recheck and before it is
				// assigned.
				zlemaShared.Period = period;
				period = zlemaShared.Period;

				if (zlemaInstances != null)
					for (int idx = 0; idx < zlemaInstances.Length; idx++)
						if (zlemaInstances[idx].Period == period && zlemaInstances[idx].EqualsInput(input))
							return zlemaInstances[idx];

				ZLEMA indicator = new ZLEMA();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Period = period;
				Indicators.Add(indicator);
				indicator.SetUp();

				// Appends the new ZLEMA as the last entry of a copy one element longer.
				ZLEMA[] tmp = new ZLEMA[zlemaInstances == null ? 1 : zlemaInstances.Length + 1];
				if (zlemaInstances != null)
					zlemaInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				zlemaInstances = tmp;
				return indicator;
			}
		}
		#region NinjaScript generated code. Neither change nor remove.

		/// <summary>
		/// An easy-to-use canvas that can be used as either a data box or an indicator.
		/// </summary>
		public CanvasIndicator CanvasIndicator(Int64 iD)
		{
			// Passes iD through unchanged and supplies the host's own Input as the data series.
			return CanvasIndicator(Input, iD);
		}
		#endregion
	}
}
