/*
 * Builds child indicators for a host indicator and caches them, so that repeated calls with the
 * same settings and input series return the same object instead of adding another one. Each
 * factory follows the same path. It first scans its instance array without locking. It then locks
 * a shared per-type object, normalises the arguments through that object's properties and scans
 * again. Only after that does it build a new instance, copying the host's bar and lookback
 * settings into it. The new instance is registered in Indicators, SetUp is called on it, and it is
 * appended to the array by replacing the whole array. Overloads without an input series pass the
 * host's Input.
 */
namespace NinjaTrader.Indicator 
{
	#region Namespaces
	using System;
	using System.Drawing.Drawing2D;
	using System.Xml.Serialization; 
	using NinjaTrader.Data;
	using NinjaTrader.Gui.Chart;
	#endregion
	public abstract partial class Indicator : IndicatorBase
	{
		#region CCI
		/// <summary>
		/// Returns the cached CCI whose Period and input series match, or creates, registers and
		/// caches one. Two calls with the same period on the same series get one shared object, so
		/// its state and values are shared by both callers.
		/// </summary>
		public CCI CCI(Data.IDataSeries input, int period)
		{
			// Lock-free fast path for the common case of a repeated call. The array reference is
			// read once per scan, and in this code a published array is never changed in place. A
			// concurrent append therefore only swaps in a new array and never exposes a
			// half-filled one.
			if (cciInstances != null)
				for (int idx = 0; idx < cciInstances.Length; idx++)
					if (cciInstances[idx].Period == period && cciInstances[idx].EqualsInput(input))
						return cciInstances[idx];

			// The prototype object serves as the lock for every CCI creation through this code.
			// The fast-path check and the append cannot both run inside it for two callers at
			// once, so two threads asking for the same period cannot both add an instance.
			lock (cciPrototype)
			{
				// Writing the argument into the prototype's property and reading it back means the
				// value compared and stored is whatever that setter keeps. For example, if the
				// setter adjusted 0 to some minimum, the search and the new instance would both
				// use the adjusted value, not the raw 0.
				cciPrototype.Period = period;
				period = cciPrototype.Period;

				// Second search under the lock. It catches an instance added by another thread
				// between the unlocked scan and acquiring the lock. It also catches an existing
				// instance that matches only after the period was normalised above.
				if (cciInstances != null)
					for (int idx = 0; idx < cciInstances.Length; idx++)
						if (cciInstances[idx].Period == period && cciInstances[idx].EqualsInput(input))
							return cciInstances[idx];

				// The child takes the host's BarsRequired, CalculateOnBarClose and lookback
				// settings, so it is computed under the same bar rules as the indicator that asked
				// for it.
				CCI indicator = new CCI();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				// Part of the cache key through EqualsInput. A different series with the same
				// period gets a separate instance.
				indicator.Input = input;
				indicator.Period = period;
				// Settings and input are assigned before the instance is added to Indicators and
				// before SetUp is called, so both steps see the final configuration.
				Indicators.Add(indicator);
				indicator.SetUp();

				// Grows the array by exactly one. When the field is null a one-slot array is made.
				// With 3 cached instances a 4-slot array is made: entries 0 to 2 are copied and
				// the new one lands at index 3.
				CCI[] tmp = new CCI[cciInstances == null ? 1 : cciInstances.Length + 1];
				if (cciInstances != null)
					cciInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				// The new array is assigned only after it is complete. This single reference swap
				// is what lets the unlocked scans above run safely alongside it.
				cciInstances = tmp;
				return indicator;
			}
		}
		#endregion

		#region ChaikinMoneyFlow
		/// <summary>
		/// Uses the host's current Input as the series, so the result is cached under that series
		/// and the given period.
		/// </summary>
		public ChaikinMoneyFlow ChaikinMoneyFlow(int period)
		{
			return ChaikinMoneyFlow(Input, period);
		}

		/// <summary>
		/// Same cache, lock and append sequence as CCI, keyed on Period and the input series.
		/// </summary>
		public ChaikinMoneyFlow ChaikinMoneyFlow(Data.IDataSeries input, int period)
		{
			if (chaikinMoneyFlowInstances != null)
				for (int idx = 0; idx < chaikinMoneyFlowInstances.Length; idx++)
					if (chaikinMoneyFlowInstances[idx].Period == period && chaikinMoneyFlowInstances[idx].EqualsInput(input))
						return chaikinMoneyFlowInstances[idx];

			// Locks on the ChaikinMoneyFlow prototype, so creation of this type is serialised
			// separately from the other factories here.
			lock (chaikinMoneyFlowPrototype)
			{
				chaikinMoneyFlowPrototype.Period = period;
				period = chaikinMoneyFlowPrototype.Period;

				if (chaikinMoneyFlowInstances != null)
					for (int idx = 0; idx < chaikinMoneyFlowInstances.Length; idx++)
						if (chaikinMoneyFlowInstances[idx].Period == period && chaikinMoneyFlowInstances[idx].EqualsInput(input))
							return chaikinMoneyFlowInstances[idx];

				ChaikinMoneyFlow indicator = new ChaikinMoneyFlow();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Period = period;
				Indicators.Add(indicator);
				indicator.SetUp();

				// The null case gives a one-element array. Otherwise the array is copied into one
				// slot larger, with the newest instance last.
				ChaikinMoneyFlow[] tmp = new ChaikinMoneyFlow[chaikinMoneyFlowInstances == null ? 1 : chaikinMoneyFlowInstances.Length + 1];
				if (chaikinMoneyFlowInstances != null)
					chaikinMoneyFlowInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				chaikinMoneyFlowInstances = tmp;
				return indicator;
			}
		}
		#endregion

		#region ChaikinOscillator
		public ChaikinOscillator ChaikinOscillator(int fast, int slow)
		{
			return ChaikinOscillator(Input, fast, slow);
		}

		/// <summary>
		/// Matches only when both Fast and Slow equal the arguments and the input series is equal.
		/// For example, fast 3 and slow 10 and fast 10 and slow 3 are two separate cached
		/// instances.
		/// </summary>
		public ChaikinOscillator ChaikinOscillator(Data.IDataSeries input, int fast, int slow)
		{
			if (chaikinOscillatorInstances != null)
				for (int idx = 0; idx < chaikinOscillatorInstances.Length; idx++)
					if (chaikinOscillatorInstances[idx].Fast == fast && chaikinOscillatorInstances[idx].Slow == slow && chaikinOscillatorInstances[idx].EqualsInput(input))
						return chaikinOscillatorInstances[idx];

			lock (chaikinOscillatorPrototype)
			{
				// Each argument is passed through its own prototype property before the locked
				// search, so both keys are compared in the form the setters keep.
				chaikinOscillatorPrototype.Fast = fast;
				fast = chaikinOscillatorPrototype.Fast;
				chaikinOscillatorPrototype.Slow = slow;
				slow = chaikinOscillatorPrototype.Slow;

				if (chaikinOscillatorInstances != null)
					for (int idx = 0; idx < chaikinOscillatorInstances.Length; idx++)
						if (chaikinOscillatorInstances[idx].Fast == fast && chaikinOscillatorInstances[idx].Slow == slow && chaikinOscillatorInstances[idx].EqualsInput(input))
							return chaikinOscillatorInstances[idx];

				ChaikinOscillator indicator = new ChaikinOscillator();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Fast = fast;
				indicator.Slow = slow;
				Indicators.Add(indicator);
				indicator.SetUp();

				ChaikinOscillator[] tmp = new ChaikinOscillator[chaikinOscillatorInstances == null ? 1 : chaikinOscillatorInstances.Length + 1];
				if (chaikinOscillatorInstances != null)
					chaikinOscillatorInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				chaikinOscillatorInstances = tmp;
				return indicator;
			}
		}
		#endregion

		#region ChaikinVolatility
		public ChaikinVolatility ChaikinVolatility(int period)
		{
			return ChaikinVolatility(Input, period);
		}

		/// <summary>
		/// Same double-checked cache as CCI, keyed on Period and the input series.
		/// </summary>
		public ChaikinVolatility ChaikinVolatility(Data.IDataSeries input, int period)
		{
			if (chaikinVolatilityInstances != null)
				for (int idx = 0; idx < chaikinVolatilityInstances.Length; idx++)
					if (chaikinVolatilityInstances[idx].Period == period && chaikinVolatilityInstances[idx].EqualsInput(input))
						return chaikinVolatilityInstances[idx];

			lock (chaikinVolatilityPrototype)
			{
				chaikinVolatilityPrototype.Period = period;
				period = chaikinVolatilityPrototype.Period;

				if (chaikinVolatilityInstances != null)
					for (int idx = 0; idx < chaikinVolatilityInstances.Length; idx++)
						if (chaikinVolatilityInstances[idx].Period == period && chaikinVolatilityInstances[idx].EqualsInput(input))
							return chaikinVolatilityInstances[idx];

				ChaikinVolatility indicator = new ChaikinVolatility();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Period = period;
				Indicators.Add(indicator);
				indicator.SetUp();

				ChaikinVolatility[] tmp = new ChaikinVolatility[chaikinVolatilityInstances == null ? 1 : chaikinVolatilityInstances.Length + 1];
				if (chaikinVolatilityInstances != null)
					chaikinVolatilityInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				chaikinVolatilityInstances = tmp;
				return indicator;
			}
		}
		#endregion

		#region CMO
		public CMO CMO(int period)
		{
			return CMO(Input, period);
		}

		/// <summary>
		/// Same double-checked cache as CCI, keyed on Period and the input series.
		/// </summary>
		public CMO CMO(Data.IDataSeries input, int period)
		{
			if (cmoInstances != null)
				for (int idx = 0; idx < cmoInstances.Length; idx++)
					if (cmoInstances[idx].Period == period && cmoInstances[idx].EqualsInput(input))
						return cmoInstances[idx];

			lock (cmoPrototype)
			{
				cmoPrototype.Period = period;
				period = cmoPrototype.Period;

				if (cmoInstances != null)
					for (int idx = 0; idx < cmoInstances.Length; idx++)
						if (cmoInstances[idx].Period == period && cmoInstances[idx].EqualsInput(input))
							return cmoInstances[idx];

				CMO indicator = new CMO();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Period = period;
				Indicators.Add(indicator);
				indicator.SetUp();

				CMO[] tmp = new CMO[cmoInstances == null ? 1 : cmoInstances.Length + 1];
				if (cmoInstances != null)
					cmoInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				cmoInstances = tmp;
				return indicator;
			}
		}
		#endregion

		#region ConstantLines
		public ConstantLines ConstantLines(double line1Value, double line2Value, double line3Value, double line4Value)
		{
			return ConstantLines(Input, line1Value, line2Value, line3Value, line4Value);
		}

		/// <summary>
		/// Cached on all four line values plus the input series. An instance is reused only when
		/// every one of the four matches.
		/// </summary>
		public ConstantLines ConstantLines(Data.IDataSeries input, double line1Value, double line2Value, double line3Value, double line4Value)
		{
			// double.Epsilon is the smallest positive double, so this test passes only for values
			// that are equal or differ by that tiny amount. 1.0 matches 1.0, but 1.0 does not
			// match 1.0000001. A NaN argument never satisfies the test, so each call with one
			// creates a new instance.
			if (constantLinesInstances != null)
				for (int idx = 0; idx < constantLinesInstances.Length; idx++)
					if (Math.Abs(constantLinesInstances[idx].Line1Value - line1Value) <= double.Epsilon && Math.Abs(constantLinesInstances[idx].Line2Value - line2Value) <= double.Epsilon && Math.Abs(constantLinesInstances[idx].Line3Value - line3Value) <= double.Epsilon && Math.Abs(constantLinesInstances[idx].Line4Value - line4Value) <= double.Epsilon && constantLinesInstances[idx].EqualsInput(input))
						return constantLinesInstances[idx];

			lock (constantLinesPrototype)
			{
				// All four values are normalised through the prototype before the locked search.
				// The search and the new instance then use the same stored values.
				constantLinesPrototype.Line1Value = line1Value;
				line1Value = constantLinesPrototype.Line1Value;
				constantLinesPrototype.Line2Value = line2Value;
				line2Value = constantLinesPrototype.Line2Value;
				constantLinesPrototype.Line3Value = line3Value;
				line3Value = constantLinesPrototype.Line3Value;
				constantLinesPrototype.Line4Value = line4Value;
				line4Value = constantLinesPrototype.Line4Value;

				if (constantLinesInstances != null)
					for (int idx = 0; idx < constantLinesInstances.Length; idx++)
						if (Math.Abs(constantLinesInstances[idx].Line1Value - line1Value) <= double.Epsilon && Math.Abs(constantLinesInstances[idx].Line2Value - line2Value) <= double.Epsilon && Math.Abs(constantLinesInstances[idx].Line3Value - line3Value) <= double.Epsilon && Math.Abs(constantLinesInstances[idx].Line4Value - line4Value) <= double.Epsilon && constantLinesInstances[idx].EqualsInput(input))
							return constantLinesInstances[idx];

				ConstantLines indicator = new ConstantLines();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Line1Value = line1Value;
				indicator.Line2Value = line2Value;
				indicator.Line3Value = line3Value;
				indicator.Line4Value = line4Value;
				Indicators.Add(indicator);
				indicator.SetUp();

				ConstantLines[] tmp = new ConstantLines[constantLinesInstances == null ? 1 : constantLinesInstances.Length + 1];
				if (constantLinesInstances != null)
					constantLinesInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				constantLinesInstances = tmp;
				return indicator;
			}
		}
		#endregion

		#region CurrentDayOHL
		/// <summary>
		/// Takes no settings, so the host's Input series is the only thing that decides reuse.
		/// </summary>
		public CurrentDayOHL CurrentDayOHL()
		{
			return CurrentDayOHL(Input);
		}

		/// <summary>
		/// With no parameters the only key is the input series, so each distinct series gets one
		/// instance.
		/// </summary>
		public CurrentDayOHL CurrentDayOHL(Data.IDataSeries input)
		{
			if (currentDayOhlInstances != null)
				for (int idx = 0; idx < currentDayOhlInstances.Length; idx++)
					if (currentDayOhlInstances[idx].EqualsInput(input))
						return currentDayOhlInstances[idx];

			// Locks on the shared CurrentDayOHL object. With no parameters there is nothing to
			// normalise, so it goes straight to the second search.
			lock (currentDayOHLShared)
			{
				if (currentDayOhlInstances != null)
					for (int idx = 0; idx < currentDayOhlInstances.Length; idx++)
						if (currentDayOhlInstances[idx].EqualsInput(input))
							return currentDayOhlInstances[idx];

				CurrentDayOHL indicator = new CurrentDayOHL();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				Indicators.Add(indicator);
				indicator.SetUp();

				CurrentDayOHL[] tmp = new CurrentDayOHL[currentDayOhlInstances == null ? 1 : currentDayOhlInstances.Length + 1];
				if (currentDayOhlInstances != null)
					currentDayOhlInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				currentDayOhlInstances = tmp;
				return indicator;
			}
		}
		#endregion

		#region CustomPlotSample
		public CustomPlotSample CustomPlotSample()
		{
			return CustomPlotSample(Input);
		}

		/// <summary>
		/// Keyed only on the input series. The first call for a series creates the instance and
		/// later calls return it.
		/// </summary>
		public CustomPlotSample CustomPlotSample(Data.IDataSeries input)
		{
			if (customPlotSampleInstances != null)
				for (int idx = 0; idx < customPlotSampleInstances.Length; idx++)
					if (customPlotSampleInstances[idx].EqualsInput(input))
						return customPlotSampleInstances[idx];

			lock (customPlotSamplePrototype)
			{
				if (customPlotSampleInstances != null)
					for (int idx = 0; idx < customPlotSampleInstances.Length; idx++)
						if (customPlotSampleInstances[idx].EqualsInput(input))
							return customPlotSampleInstances[idx];

				CustomPlotSample indicator = new CustomPlotSample();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				Indicators.Add(indicator);
				indicator.SetUp();

				CustomPlotSample[] tmp = new CustomPlotSample[customPlotSampleInstances == null ? 1 : customPlotSampleInstances.Length + 1];
				if (customPlotSampleInstances != null)
					customPlotSampleInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				customPlotSampleInstances = tmp;
				return indicator;
			}
		}
		#endregion

		#region Darvas
		public Darvas Darvas()
		{
			return Darvas(Input);
		}

		/// <summary>
		/// Keyed only on the input series, following the same lock, create, register and append
		/// steps as the other factories.
		/// </summary>
		public Darvas Darvas(Data.IDataSeries input)
		{
			if (darvasInstances != null)
				for (int idx = 0; idx < darvasInstances.Length; idx++)
					if (darvasInstances[idx].EqualsInput(input))
						return darvasInstances[idx];

			lock (darvasPrototype)
			{
				if (darvasInstances != null)
					for (int idx = 0; idx < darvasInstances.Length; idx++)
						if (darvasInstances[idx].EqualsInput(input))
							return darvasInstances[idx];

				Darvas indicator = new Darvas();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				Indicators.Add(indicator);
				indicator.SetUp();

				Darvas[] tmp = new Darvas[darvasInstances == null ? 1 : darvasInstances.Length + 1];
				if (darvasInstances != null)
					darvasInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				darvasInstances = tmp;
				return indicator;
			}
		}
		#endregion

		#region DEMA
		public DEMA DEMA(int period)
		{
			return DEMA(Input, period);
		}

		/// <summary>
		/// Same double-checked cache keyed on Period and the input series. The lock is the
		/// demaShared object.
		/// </summary>
		public DEMA DEMA(Data.IDataSeries input, int period)
		{
			if (demaInstances != null)
				for (int idx = 0; idx < demaInstances.Length; idx++)
					if (demaInstances[idx].Period == period && demaInstances[idx].EqualsInput(input))
						return demaInstances[idx];

			// demaShared serves both as the lock and as the object that normalises Period before
			// the second search.
			lock (demaShared)
			{
				demaShared.Period = period;
				period = demaShared.Period;

				if (demaInstances != null)
					for (int idx = 0; idx < demaInstances.Length; idx++)
						if (demaInstances[idx].Period == period && demaInstances[idx].EqualsInput(input))
							return demaInstances[idx];

				DEMA indicator = new DEMA();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Period = period;
				Indicators.Add(indicator);
				indicator.SetUp();

				DEMA[] tmp = new DEMA[demaInstances == null ? 1 : demaInstances.Length + 1];
				if (demaInstances != null)
					demaInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				demaInstances = tmp;
				return indicator;
			}
		}
		#endregion

		#region DM
		public DM DM(int period)
		{
			return DM(Input, period);
		}

		/// <summary>
		/// Same double-checked cache as CCI, keyed on Period and the input series.
		/// </summary>
		public DM DM(Data.IDataSeries input, int period)
		{
			if (dmInstances != null)
				for (int idx = 0; idx < dmInstances.Length; idx++)
					if (dmInstances[idx].Period == period && dmInstances[idx].EqualsInput(input))
						return dmInstances[idx];

			lock (dmPrototype)
			{
				dmPrototype.Period = period;
				period = dmPrototype.Period;

				if (dmInstances != null)
					for (int idx = 0; idx < dmInstances.Length; idx++)
						if (dmInstances[idx].Period == period && dmInstances[idx].EqualsInput(input))
							return dmInstances[idx];

				DM indicator = new DM();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Period = period;
				Indicators.Add(indicator);
				indicator.SetUp();

				DM[] tmp = new DM[dmInstances == null ? 1 : dmInstances.Length + 1];
				if (dmInstances != null)
					dmInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				dmInstances = tmp;
				return indicator;
			}
		}
		#endregion

		#region DMI
		public DMI DMI(int period)
		{
			return DMI(Input, period);
		}

		/// <summary>
		/// Same double-checked cache as CCI, keyed on Period and the input series.
		/// </summary>
		public DMI DMI(Data.IDataSeries input, int period)
		{
			if (dmiInstances != null)
				for (int idx = 0; idx < dmiInstances.Length; idx++)
					if (dmiInstances[idx].Period == period && dmiInstances[idx].EqualsInput(input))
						return dmiInstances[idx];

			lock (dmiPrototype)
			{
				dmiPrototype.Period = period;
				period = dmiPrototype.Period;

				if (dmiInstances != null)
					for (int idx = 0; idx < dmiInstances.Length; idx++)
						if (dmiInstances[idx].Period == period && dmiInstances[idx].EqualsInput(input))
							return dmiInstances[idx];

				DMI indicator = new DMI();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Period = period;
				Indicators.Add(indicator);
				indicator.SetUp();

				DMI[] tmp = new DMI[dmiInstances == null ? 1 : dmiInstances.Length + 1];
				if (dmiInstances != null)
					dmiInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				dmiInstances = tmp;
				return indicator;
			}
		}
		#endregion

		#region DMIndex
		public DMIndex DMIndex(int smooth)
		{
			return DMIndex(Input, smooth);
		}

		/// <summary>
		/// The key here is Smooth rather than Period, normalised through the prototype's Smooth
		/// property before the locked search.
		/// </summary>
		public DMIndex DMIndex(Data.IDataSeries input, int smooth)
		{
			if (dmIndexInstances != null)
				for (int idx = 0; idx < dmIndexInstances.Length; idx++)
					if (dmIndexInstances[idx].Smooth == smooth && dmIndexInstances[idx].EqualsInput(input))
						return dmIndexInstances[idx];

			lock (dmIndexPrototype)
			{
				dmIndexPrototype.Smooth = smooth;
				smooth = dmIndexPrototype.Smooth;

				if (dmIndexInstances != null)
					for (int idx = 0; idx < dmIndexInstances.Length; idx++)
						if (dmIndexInstances[idx].Smooth == smooth && dmIndexInstances[idx].EqualsInput(input))
							return dmIndexInstances[idx];

				DMIndex indicator = new DMIndex();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Smooth = smooth;
				Indicators.Add(indicator);
				indicator.SetUp();

				DMIndex[] tmp = new DMIndex[dmIndexInstances == null ? 1 : dmIndexInstances.Length + 1];
				if (dmIndexInstances != null)
					dmIndexInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				dmIndexInstances = tmp;
				return indicator;
			}
		}
		#endregion

		#region DonchianChannel
		public DonchianChannel DonchianChannel(int period)
		{
			return DonchianChannel(Input, period);
		}

		/// <summary>
		/// Same double-checked cache as CCI, keyed on Period and the input series.
		/// </summary>
		public DonchianChannel DonchianChannel(Data.IDataSeries input, int period)
		{
			if (donchianChannelInstances != null)
				for (int idx = 0; idx < donchianChannelInstances.Length; idx++)
					if (donchianChannelInstances[idx].Period == period && donchianChannelInstances[idx].EqualsInput(input))
						return donchianChannelInstances[idx];

			lock (donchianChannelPrototype)
			{
				donchianChannelPrototype.Period = period;
				period = donchianChannelPrototype.Period;

				if (donchianChannelInstances != null)
					for (int idx = 0; idx < donchianChannelInstances.Length; idx++)
						if (donchianChannelInstances[idx].Period == period && donchianChannelInstances[idx].EqualsInput(input))
							return donchianChannelInstances[idx];

				DonchianChannel indicator = new DonchianChannel();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Period = period;
				Indicators.Add(indicator);
				indicator.SetUp();

				DonchianChannel[] tmp = new DonchianChannel[donchianChannelInstances == null ? 1 : donchianChannelInstances.Length + 1];
				if (donchianChannelInstances != null)
					donchianChannelInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				donchianChannelInstances = tmp;
				return indicator;
			}
		}
		#endregion

		#region DoubleStochastics
		public DoubleStochastics DoubleStochastics(int period)
		{
			return DoubleStochastics(Input, period);
		}

		/// <summary>
		/// Same double-checked cache as CCI, keyed on Period and the input series.
		/// </summary>
		public DoubleStochastics DoubleStochastics(Data.IDataSeries input, int period)
		{
			if (doubleStochasticsInstances != null)
				for (int idx = 0; idx < doubleStochasticsInstances.Length; idx++)
					if (doubleStochasticsInstances[idx].Period == period && doubleStochasticsInstances[idx].EqualsInput(input))
						return doubleStochasticsInstances[idx];

			lock (doubleStochasticsPrototype)
			{
				doubleStochasticsPrototype.Period = period;
				period = doubleStochasticsPrototype.Period;

				if (doubleStochasticsInstances != null)
					for (int idx = 0; idx < doubleStochasticsInstances.Length; idx++)
						if (doubleStochasticsInstances[idx].Period == period && doubleStochasticsInstances[idx].EqualsInput(input))
							return doubleStochasticsInstances[idx];

				DoubleStochastics indicator = new DoubleStochastics();
				indicator.BarsRequired = BarsRequired;
				indicator.CalculateOnBarClose = CalculateOnBarClose;
				indicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
				indicator.MaximumBarsLookBack = MaximumBarsLookBack;
				indicator.Input = input;
				indicator.Period = period;
				Indicators.Add(indicator);
				indicator.SetUp();

				DoubleStochastics[] tmp = new DoubleStochastics[doubleStochasticsInstances == null ? 1 : doubleStochasticsInstances.Length + 1];
				if (doubleStochasticsInstances != null)
					doubleStochasticsInstances.CopyTo(tmp, 0);
				tmp[tmp.Length - 1] = indicator;
				// The new instance is published only after it is registered and set up. Any later
				// call with the same period and series then returns this object from the unlocked
				// scan.
				doubleStochasticsInstances = tmp;
				return indicator;
			}
		}
		#endregion
	}
}
