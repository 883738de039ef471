// Stand-in for the trading-chart host's data layer (NinjaTrader.Data): series, bars, sessions,
// periods and the bar-building types. Written from how the project calls it; not the host's code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.Chart;

namespace NinjaTrader.Data
{
	/// <summary>
	/// Series indexed by bars ago, where [0] is each script's current bar, read their values by
	/// absolute index, either from a Bars list or from values a script stores per bar; a DataSeries
	/// first calls the owner's CatchUp so that its reads see the current bar. Bars.GetBars passes
	/// every record that DataStore holds for an instrument within the date range to the BarsType
	/// registered for the period, which either appends a new bar or merges the record into the last
	/// one. Minute and tick bars split on time slots, tick counts and new sessions; day to year
	/// bars group records by the trading day that Session derives. GetInstance first runs the
	/// static constructors of all loaded BarsType and ChartStyle subclasses so that their
	/// registrations are in place.
	/// </summary>
	public enum PeriodType { Tick, Volume, Second, Minute, Day, Week, Month, Year, Range, Renko, LineBreak, Kagi, PointAndFigure, Final0, Final1, Final2, Final3, Final4 }
	public enum MarketDataType { Ask, Bid, Last }
	public enum MaximumBarsLookBack { TwoHundredFiftySix, Infinite }
	public enum PivotRange { Daily, Weekly, Monthly }
	public enum HLCCalculationMode { CalcFromIntradayData, DailyBars, UserDefinedValues }
	public enum DeviationType { Percent, Points, Ticks }
	public enum ChartPattern { BearishBeltHold, BearishEngulfing, BullishBeltHold, BullishEngulfing, Doji, Hammer, HangingMan, InvertedHammer, MorningStar, EveningStar, ShootingStar }

	/// <summary>A series read by bars ago: [0] is the bar in progress, [1] the one before.</summary>
	public interface IDataSeries
	{
		double this[int barsAgo] { get; }
		int Count { get; }
		double Get(int index);
		bool IsValidPlot(int index);
	}

	/// <summary>Common ground of every series: a head (absolute index of the bar in progress) and absolute reads.</summary>
	public abstract class SeriesBase : IDataSeries
	{
		internal abstract int Head { get; }
		internal virtual SeriesBase Source { get { return this; } }
		public double this[int barsAgo] { get { return Get(Head - barsAgo); } }
		public abstract int Count { get; }
		public abstract double Get(int index);
		public virtual bool IsValidPlot(int index) { return index >= 0 && index < Count; }
	}

	/// <summary>A price field of a Bars series, read at the owner's current bar of that series.</summary>
	internal sealed class BarsSeries : SeriesBase
	{
		internal readonly NinjaTrader.Indicator.NinjaScriptBase Owner;
		internal readonly int BarsIndex;
		internal readonly Func<Bar, double> Field;
		internal BarsSeries(NinjaTrader.Indicator.NinjaScriptBase owner, int barsIndex, Func<Bar, double> field) { Owner = owner; BarsIndex = barsIndex; Field = field; }
		internal Bars Bars { get { return Owner.BarsArray[BarsIndex]; } }
		internal override int Head { get { return Owner.CurrentBars[BarsIndex]; } }
		public override int Count { get { return Bars == null ? 0 : Bars.Count; } }
		public override double Get(int index)
		{
			Bars b = Bars;
			if (b == null || b.Count == 0) return 0;
			return Field(b.bars[Math.Max(0, Math.Min(b.Count - 1, index))]);
		}
	}

	/// <summary>Another series read at a given script's own current bar.</summary>
	internal sealed class SeriesView : SeriesBase
	{
		readonly SeriesBase inner;
		readonly NinjaTrader.Indicator.NinjaScriptBase reader;
		internal SeriesView(SeriesBase inner, NinjaTrader.Indicator.NinjaScriptBase reader) { this.inner = inner.Source; this.reader = reader; }
		internal override SeriesBase Source { get { return inner; } }
		internal override int Head { get { return reader.CurrentBar; } }
		public override int Count { get { return inner.Count; } }
		public override double Get(int index) { return inner.Get(index); }
		public override bool IsValidPlot(int index) { return inner.IsValidPlot(index); }
	}

	/// <summary>Values kept per bar of the owner's primary series.</summary>
	public class DataSeries : SeriesBase
	{
		readonly NinjaTrader.Indicator.NinjaScriptBase owner;
		internal NinjaTrader.Indicator.NinjaScriptBase Owner { get { return owner; } }
		/// <summary>The indicator the series belongs to (null for a strategy's).</summary>
		public NinjaTrader.Indicator.IndicatorBase Indicator { get { return owner as NinjaTrader.Indicator.IndicatorBase; } }
		readonly List<double> values = new List<double>();
		readonly List<bool> set = new List<bool>();

		public DataSeries(NinjaTrader.Indicator.NinjaScriptBase owner) { this.owner = owner; }
		/// <summary>
		/// The lookBack argument is ignored and every bar's value is kept; in NinjaTrader,
		/// TwoHundredFiftySix keeps only the last 256 values, so reads further back work here but
		/// are not allowed there.
		/// </summary>
		public DataSeries(NinjaTrader.Indicator.NinjaScriptBase owner, MaximumBarsLookBack lookBack) : this(owner) { }

		internal override int Head { get { owner.CatchUp(); return owner.CurrentBars[0]; } }
		public override int Count { get { return owner.BarsArray[0] == null ? values.Count : Math.Max(values.Count, owner.BarsArray[0].Count); } }

		public override double Get(int index)
		{
			owner.CatchUp();
			return index >= 0 && index < values.Count ? values[index] : 0;
		}

		public override bool IsValidPlot(int index) { owner.CatchUp(); return index >= 0 && index < set.Count && set[index]; }

		public void Set(double value) { Set(0, value); }
		public void Set(int barsAgo, double value) { Put(owner.CurrentBars[0] - barsAgo, value, true); }
		public void Reset() { Reset(0); }
		public void Reset(int barsAgo) { Put(owner.CurrentBars[0] - barsAgo, 0, false); }

		void Put(int index, double value, bool valid)
		{
			if (index < 0) return;
			while (values.Count <= index) { values.Add(0); set.Add(false); }
			values[index] = value;
			set[index] = valid;
		}
	}

	public class BoolSeries
	{
		readonly NinjaTrader.Indicator.NinjaScriptBase owner;
		readonly List<bool> values = new List<bool>();
		public BoolSeries(NinjaTrader.Indicator.NinjaScriptBase owner) { this.owner = owner; }
		/// <summary>
		/// As with DataSeries, the lookBack argument is ignored and all values are kept, unlike
		/// NinjaTrader's 256-value limit for TwoHundredFiftySix.
		/// </summary>
		public BoolSeries(NinjaTrader.Indicator.NinjaScriptBase owner, MaximumBarsLookBack lookBack) : this(owner) { }
		public bool this[int barsAgo] { get { int i = owner.CurrentBars[0] - barsAgo; return i >= 0 && i < values.Count && values[i]; } }
		public int Count { get { return values.Count; } }
		public void Set(bool value) { Set(0, value); }
		public void Set(int barsAgo, bool value)
		{
			int i = owner.CurrentBars[0] - barsAgo;
			if (i < 0) return;
			while (values.Count <= i) values.Add(false);
			values[i] = value;
		}
	}

	/// <summary>Bar times of the owner's series in progress.</summary>
	public class TimeSeries
	{
		readonly NinjaTrader.Indicator.NinjaScriptBase owner;
		readonly int barsIndex;
		internal TimeSeries(NinjaTrader.Indicator.NinjaScriptBase owner, int barsIndex) { this.owner = owner; this.barsIndex = barsIndex; }
		public DateTime this[int barsAgo] { get { return owner.BarsArray[barsIndex].GetTime(owner.CurrentBars[barsIndex] - barsAgo); } }
		public int Count { get { return owner.BarsArray[barsIndex].Count; } }
	}

	public interface IBar
	{
		double Open { get; }
		double High { get; }
		double Low { get; }
		double Close { get; }
		long Volume { get; }
		DateTime Time { get; }
	}

	public class Bar : IBar
	{
		public double Open { get; set; }
		public double High { get; set; }
		public double Low { get; set; }
		public double Close { get; set; }
		public long Volume { get; set; }
		public DateTime Time { get; set; }
		/// <summary>Time of the last record in the bar: when the host hands the bar to scripts.</summary>
		internal DateTime CloseTime;
		public Bar(double open, double high, double low, double close, long volume, DateTime time)
		{ Open = open; High = high; Low = low; Close = close; Volume = volume; Time = time; CloseTime = time; }
	}

	public class Period
	{
		public PeriodType Id { get; set; }
		public int Value { get; set; }
		public int Value2 { get; set; }
		public MarketDataType MarketDataType { get; set; }
		public PeriodType BasePeriodType { get; set; }
		public int BasePeriodValue { get; set; }
		public Period(PeriodType id, int value, MarketDataType marketDataType) { Id = id; Value = value; MarketDataType = marketDataType; }
		public override string ToString() { return BarsType.GetInstance(Id) != null ? BarsType.GetInstance(Id).ToString(this) : Value + " " + Id; }
	}

	/// <summary>One trading session a day, from Begin to End (End at or before Begin: it ends the next day).</summary>
	public class Session : ICloneable
	{
		public TimeSpan Begin { get; set; }
		public TimeSpan End { get; set; }
		public TimeZoneInfo TimeZoneInfo { get; set; }

		public Session(TimeSpan begin, TimeSpan end) { Begin = begin; End = end; TimeZoneInfo = TimeZoneInfo.Local; }

		public object Clone() { return new Session(Begin, End) { TimeZoneInfo = TimeZoneInfo }; }

		/// <summary>The session holding time (begin &lt; time &lt;= end), or the next one when time falls between sessions.</summary>
		public void GetNextBeginEnd(DateTime time, out DateTime begin, out DateTime end)
		{
			TimeSpan length = End > Begin ? End - Begin : End - Begin + TimeSpan.FromDays(1);
			for (DateTime day = time.Date.AddDays(-1); ; day = day.AddDays(1))
			{
				begin = day + Begin;
				end = begin + length;
				if (time <= end) return;
			}
		}

		/// <summary>The trading day (the date the session ends on) of a local time.</summary>
		public DateTime GetTradingDayFromLocal(DateTime time)
		{
			DateTime begin, end;
			GetNextBeginEnd(time, out begin, out end);
			return (End == Begin ? begin : end).Date;
		}
	}

	/// <summary>Settings of a chart's data series.</summary>
	public class BarsData
	{
		public int DaysBack { get; set; }
		public Period Period { get; set; }
		public ChartStyle ChartStyle { get; set; }
		public BarsData(Period period) { Period = period; DaysBack = 5; }
	}

	/// <summary>A series of bars of one instrument, built by the registered BarsType of its period.</summary>
	public class Bars : IDisposable
	{
		internal readonly List<Bar> bars = new List<Bar>();
		internal int TickCount;

		public Instrument Instrument { get; private set; }
		public Period Period { get; private set; }
		public Session Session { get; private set; }
		public BarsData BarsData { get; private set; }
		public BarsType BarsType { get; private set; }
		public DateTime From { get; private set; }
		public DateTime To { get; private set; }
		public bool SplitAdjust { get; private set; }
		public bool DividendAdjust { get; private set; }
		public double LastPrice { get; set; }
		public int CurrentBar { get; internal set; }
		public int Count { get { return bars.Count; } }

		public Bars(Instrument instrument, Period period, Session session, DateTime from, DateTime to)
		{
			Instrument = instrument;
			Period = period;
			Session = session;
			From = from;
			To = to;
			BarsData = new BarsData(period);
			BarsType = BarsType.GetInstance(period.Id);
			CurrentBar = -1;
		}

		public IBar Get(int index) { return bars[index]; }
		public DateTime GetTime(int index) { return bars[Clamp(index)].Time; }
		public double GetHigh(int index) { return bars[Clamp(index)].High; }
		public double GetLow(int index) { return bars[Clamp(index)].Low; }
		public double GetClose(int index) { return bars[Clamp(index)].Close; }
		public long GetVolume(int index) { return bars[Clamp(index)].Volume; }
		int Clamp(int index) { return Math.Max(0, Math.Min(bars.Count - 1, index)); }

		/// <summary>Index of the first bar at or after time, clamped to the last bar.</summary>
		public int GetBar(DateTime time)
		{
			int lo = 0, hi = bars.Count - 1;
			if (hi < 0) return -1;
			while (lo < hi)
			{
				int mid = (lo + hi) / 2;
				if (bars[mid].Time < time) lo = mid + 1; else hi = mid;
			}
			return lo;
		}

		public DateTime GetTradingDayFromLocal(DateTime time) { return Session.GetTradingDayFromLocal(time); }

		/// <summary>True when time falls after the session of the last bar (or there is no bar yet).</summary>
		public bool IsNewSession(DateTime time, bool isRealtime)
		{
			if (bars.Count == 0) return true;
			DateTime begin, end;
			Session.GetNextBeginEnd(bars[bars.Count - 1].Time, out begin, out end);
			return time > end;
		}

		public void Dispose() { }

		internal void Append(Bar bar) { bars.Add(bar); }

		/// <summary>Loads bars of the period from the instrument's data, between from and to (dates, inclusive).</summary>
		public static Bars GetBars(Instrument instrument, Period period, DateTime from, DateTime to, Session session, bool splitAdjust, bool dividendAdjust)
		{
			Bars result = new Bars(instrument, period, session, from, to) { SplitAdjust = splitAdjust, DividendAdjust = dividendAdjust };
			DateTime last = to.Date.AddDays(1);
			foreach (Bar record in DataStore.Records(instrument))
				if (record.Time > from.Date && record.Time <= last)
					result.BarsType.Add(result, record.Open, record.High, record.Low, record.Close, record.Time, record.Volume, false);
			return result;
		}
	}

	/// <summary>Where the host keeps the records loaded for each instrument.</summary>
	public static class DataStore
	{
		static readonly Dictionary<string, List<Bar>> records = new Dictionary<string, List<Bar>>();

		public static void Set(Instrument instrument, List<Bar> data) { lock (records) records[instrument.FullName] = data; }

		public static List<Bar> Records(Instrument instrument)
		{
			lock (records) { List<Bar> r; return records.TryGetValue(instrument.FullName, out r) ? r : new List<Bar>(); }
		}

		/// <summary>Reads 'yyyyMMdd HHmmss;open;high;low;close;volume' lines.</summary>
		public static List<Bar> Load(string path)
		{
			List<Bar> list = new List<Bar>();
			foreach (string line in File.ReadAllLines(path))
			{
				string[] f = line.Trim().Split(';');
				if (f.Length < 6) continue;
				DateTime t = DateTime.ParseExact(f[0], "yyyyMMdd HHmmss", CultureInfo.InvariantCulture);
				Func<int, double> d = i => double.Parse(f[i], CultureInfo.InvariantCulture);
				list.Add(new Bar(d(1), d(2), d(3), d(4), long.Parse(f[5], CultureInfo.InvariantCulture), t));
			}
			return list;
		}
	}

	/// <summary>Builds bars of one period type. One registered instance per type.</summary>
	public abstract class BarsType : ICloneable
	{
		static readonly Dictionary<PeriodType, BarsType> registry = new Dictionary<PeriodType, BarsType>();
		Period period;

		static BarsType()
		{
			// Only tick, minute and day-to-year builders are registered here, and tick bars are
			// built by MinuteBarsType. Other period types, such as Volume, Second or Range, give
			// null from GetInstance unless some loaded subclass registers them, whereas
			// NinjaTrader has built-in types for them.
			Register(new MinuteBarsType(PeriodType.Tick));
			Register(new MinuteBarsType(PeriodType.Minute));
			Register(new DayBarsType(PeriodType.Day));
			Register(new DayBarsType(PeriodType.Week));
			Register(new DayBarsType(PeriodType.Month));
			Register(new DayBarsType(PeriodType.Year));
		}

		protected BarsType(PeriodType id) { period = new Period(id, 1, MarketDataType.Last); }

		public static bool Register(BarsType type) { lock (registry) registry[type.Period.Id] = type; return true; }

		/// <summary>The registered type of a period; every BarsType subclass's static constructor has run first.</summary>
		public static BarsType GetInstance(PeriodType id)
		{
			RunClassConstructors();
			lock (registry) { BarsType t; return registry.TryGetValue(id, out t) ? t : null; }
		}

		static bool constructorsRun;
		static void RunClassConstructors()
		{
			if (constructorsRun) return;
			constructorsRun = true;
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (Type t in types)
					if (!t.IsAbstract && (typeof(BarsType).IsAssignableFrom(t) || typeof(ChartStyle).IsAssignableFrom(t)))
						System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
			}
		}

		public Period Period { get { return period; } }
		public virtual PeriodType BuiltFrom { get { return PeriodType.Minute; } }
		public virtual int DefaultValue { get { return 1; } }
		public virtual string DisplayName { get { return period.Id.ToString(); } }
		public virtual bool IsIntraday { get { return true; } }
		public virtual ChartStyleType[] ChartStyleTypesSupported { get { return new[] { ChartStyleType.CandleStick, ChartStyleType.OHLC, ChartStyleType.LineOnClose }; } }

		public abstract void Add(Bars bars, double open, double high, double low, double close, DateTime time, long volume, bool isRealtime);
		public virtual void ApplyDefaults(BarsData barsData) { }
		public virtual string ChartDataBoxDate(DateTime time) { return time.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern); }
		public virtual string ChartLabel(ChartControl chartControl, DateTime time) { return time.ToString(chartControl.LabelFormatTick, Globals.CurrentCulture); }
		public abstract object Clone();
		public virtual string ToString(Period period) { return period.Value + " " + period.Id; }
		public virtual int GetInitialLookBackDays(Period period, int barsBack) { return 1; }
		public virtual double GetPercentComplete(Bars bars, DateTime now) { return 0; }

		/// <summary>The properties a data series of this type shows in the property grid.</summary>
		public virtual PropertyDescriptorCollection GetProperties(PropertyDescriptor propertyDescriptor, Period period, Attribute[] attributes)
		{
			PropertyDescriptorCollection all = TypeDescriptor.GetProperties(period, attributes);
			return new PropertyDescriptorCollection(all.Cast<PropertyDescriptor>().ToArray());
		}

		protected void AddBar(Bars bars, double open, double high, double low, double close, DateTime time, long volume, bool isRealtime)
		{
			bars.Append(new Bar(open, high, low, close, volume, time));
		}

		protected void UpdateBar(Bars bars, double open, double high, double low, double close, DateTime time, long volume, bool isRealtime)
		{
			Bar last = bars.bars[bars.Count - 1];
			last.High = Math.Max(last.High, high);
			last.Low = Math.Min(last.Low, low);
			last.Close = close;
			last.Time = time;
			last.Volume += volume;
		}
	}

	/// <summary>Tick and minute bars: a new bar when a record leaves the bar's time slot (N ticks, N minutes from midnight).</summary>
	internal sealed class MinuteBarsType : BarsType
	{
		internal MinuteBarsType(PeriodType id) : base(id) { }
		public override object Clone() { return new MinuteBarsType(Period.Id); }
		public override void Add(Bars bars, double open, double high, double low, double close, DateTime time, long volume, bool isRealtime)
		{
			bool newSession = bars.IsNewSession(time, isRealtime);
			if (Period.Id == PeriodType.Tick)
			{
				if (bars.Count == 0 || newSession || ++bars.TickCount >= bars.Period.Value) { bars.TickCount = 0; AddBar(bars, open, high, low, close, time, volume, isRealtime); }
				else UpdateBar(bars, open, high, low, close, time, volume, isRealtime);
				return;
			}
			long slot = TimeSpan.FromMinutes(bars.Period.Value).Ticks;
			DateTime end = new DateTime((time.Ticks + slot - 1) / slot * slot);
			if (bars.Count == 0 || newSession || bars.GetTime(bars.Count - 1) != end) AddBar(bars, open, high, low, close, end, volume, isRealtime);
			else UpdateBar(bars, open, high, low, close, end, volume, isRealtime);
		}
	}

	/// <summary>Day, week, month and year bars, stamped with the trading day of their last record.</summary>
	internal sealed class DayBarsType : BarsType
	{
		internal DayBarsType(PeriodType id) : base(id) { }
		public override object Clone() { return new DayBarsType(Period.Id); }
		public override bool IsIntraday { get { return false; } }
		public override PeriodType BuiltFrom { get { return PeriodType.Minute; } }

		long Key(DateTime day, int value)
		{
			switch (Period.Id)
			{
				case PeriodType.Week: return (day.AddDays(-(int)day.DayOfWeek).Ticks / TimeSpan.TicksPerDay) / (7 * value);
				case PeriodType.Month: return (day.Year * 12 + day.Month - 1) / value;
				case PeriodType.Year: return day.Year / value;
				default: return (day.Ticks / TimeSpan.TicksPerDay) / value;
			}
		}

		public override void Add(Bars bars, double open, double high, double low, double close, DateTime time, long volume, bool isRealtime)
		{
			DateTime day = bars.Session.GetTradingDayFromLocal(time);
			if (bars.Count == 0 || Key(bars.GetTime(bars.Count - 1), bars.Period.Value) != Key(day, bars.Period.Value))
				AddBar(bars, open, high, low, close, day, volume, isRealtime);
			else
				UpdateBar(bars, open, high, low, close, day, volume, isRealtime);
		}
	}
}
