// Stand-in for the trading-chart host's script runtime: the base of indicators and strategies, with
// bars, series, plots, child indicators and the bar-by-bar life. Written from how the project calls
// it; not the host's code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;

namespace NinjaTrader.Indicator
{
	/// <summary>What indicators and strategies share: bars, series, plots and the bar-by-bar life.</summary>
	public abstract class NinjaScriptBase
	{
		public delegate void CustomEvent(object state);

		Bars[] barsArray = new Bars[0];
		int[] currentBars = new int[] { -1 };
		IDataSeries input;
		bool setUp, updating;
		internal readonly List<KeyValuePair<PeriodType, int>> RequestedSeries = new List<KeyValuePair<PeriodType, int>>();
		internal readonly Dictionary<int, Color> BarColors = new Dictionary<int, Color>();
		internal readonly Dictionary<int, Color> OutlineColors = new Dictionary<int, Color>();
		internal readonly Dictionary<int, Color> BackColors = new Dictionary<int, Color>();
		internal readonly Dictionary<int, Color> BackColorsAll = new Dictionary<int, Color>();

		protected NinjaScriptBase()
		{
			Plots = new List<Plot>();
			Values = new DataSeries[0];
			Indicators = new IndicatorCollection(this);
			CalculateOnBarClose = true;
			BarsRequired = 20;
			DisplayInDataBox = true;
			PlotsConfigurable = true;
			AutoScale = true;
			MaximumBarsLookBack = MaximumBarsLookBack.TwoHundredFiftySix;
			Name = GetType().Name;
		}

		// ------------------------------------------------------------------ settings
		[Browsable(false)] public string Name { get; set; }
		public bool CalculateOnBarClose { get; set; }
		[Browsable(false)] public bool Overlay { get; set; }
		[Browsable(false)] public bool DisplayInDataBox { get; set; }
		[Browsable(false)] public bool PlotsConfigurable { get; set; }
		[Browsable(false)] public bool AutoScale { get; set; }
		[Browsable(false)] public int BarsRequired { get; set; }
		[Browsable(false)] public bool ForceMaximumBarsLookBack256 { get; set; }
		[Browsable(false)] public MaximumBarsLookBack MaximumBarsLookBack { get; set; }
		[Browsable(false)] public int Displacement { get; set; }
		/// <summary>While false the host holds this script's bar updates until it is enabled again.</summary>
		[Browsable(false), XmlIgnore] public bool Enabled { get { return enabled; } set { enabled = value; } }
		volatile bool enabled = true;
		[Browsable(false), XmlIgnore] public bool Disposed { get; internal set; }
		[Browsable(false), XmlIgnore] public int FirstBarIndexPainted { get { return ChartControl == null ? 0 : ChartControl.FirstBarPainted; } }
		[Browsable(false), XmlIgnore] public int LastBarIndexPainted { get { return ChartControl == null ? CurrentBars[0] : ChartControl.LastBarPainted; } }

		// ------------------------------------------------------------------ bars and series
		/// <summary>The script that added this one to its Indicators; null for the chart's own.</summary>
		[Browsable(false), XmlIgnore] public NinjaScriptBase Parent { get; internal set; }
		[Browsable(false), XmlIgnore] public ChartControl ChartControl { get; set; }
		[Browsable(false), XmlIgnore] public int BarsInProgress { get; internal set; }
		[Browsable(false), XmlIgnore] public bool Historical { get; internal set; }
		[Browsable(false), XmlIgnore] public bool FirstTickOfBar { get; internal set; }

		[Browsable(false), XmlIgnore]
		public Bars[] BarsArray
		{
			get
			{
				if (barsArray.Length == 0 && Parent != null)
					Attach(InputBars());
				return barsArray;
			}
		}

		[Browsable(false), XmlIgnore] public Bars Bars { get { return BarsArray.Length > 0 ? BarsArray[0] : null; } }
		[Browsable(false), XmlIgnore] public int[] CurrentBars { get { if (barsArray.Length == 0 && Parent != null) Attach(InputBars()); CatchUp(); return currentBars; } }
		[Browsable(false), XmlIgnore] public int[] CurrentBarArray { get { return CurrentBars; } }
		[Browsable(false), XmlIgnore] public int CurrentBar { get { return CurrentBars[Math.Min(BarsInProgress, currentBars.Length - 1)]; } }
		[Browsable(false), XmlIgnore] public Instrument Instrument { get { return Bars == null ? null : Bars.Instrument; } }
		[Browsable(false), XmlIgnore] public double TickSize { get { return Instrument.MasterInstrument.TickSize; } }

		/// <summary>Gives the script its series (the chart's bars, then the secondary ones) and rewinds it.</summary>
		internal void Attach(params Bars[] bars)
		{
			barsArray = bars.Where(b => b != null).ToArray();
			currentBars = Enumerable.Repeat(-1, Math.Max(1, barsArray.Length)).ToArray();
			Opens = Series(b => b.Open);
			Highs = Series(b => b.High);
			Lows = Series(b => b.Low);
			Closes = Series(b => b.Close);
			Volumes = Series(b => b.Volume);
			Typicals = Series(b => (b.High + b.Low + b.Close) / 3);
			Times = Enumerable.Range(0, barsArray.Length).Select(i => new TimeSeries(this, i)).ToArray();
		}

		IDataSeries[] Series(Func<Bar, double> field)
		{
			return Enumerable.Range(0, barsArray.Length).Select(i => (IDataSeries)new BarsSeries(this, i, field)).ToArray();
		}

		Bars InputBars()
		{
			SeriesBase source = AsSeries(input);
			BarsSeries bs = source == null ? null : source.Source as BarsSeries;
			if (bs != null) return bs.Bars;
			DataSeries ds = source == null ? null : source.Source as DataSeries;
			if (ds != null && ds.Owner != this && ds.Owner.BarsArray.Length > 0) return ds.Owner.BarsArray[0];
			return Parent.BarsArray.Length > 0 ? Parent.BarsArray[0] : null;
		}

		[Browsable(false), XmlIgnore] public IDataSeries[] Opens { get; private set; }
		[Browsable(false), XmlIgnore] public IDataSeries[] Highs { get; private set; }
		[Browsable(false), XmlIgnore] public IDataSeries[] Lows { get; private set; }
		[Browsable(false), XmlIgnore] public IDataSeries[] Closes { get; private set; }
		[Browsable(false), XmlIgnore] public IDataSeries[] Volumes { get; private set; }
		[Browsable(false), XmlIgnore] public IDataSeries[] Typicals { get; private set; }
		[Browsable(false), XmlIgnore] public TimeSeries[] Times { get; private set; }

		/// <summary>The series in progress; reading BarsArray first gives a child its bars.</summary>
		int Bip { get { return Math.Min(BarsInProgress, BarsArray.Length - 1); } }
		[Browsable(false), XmlIgnore] public IDataSeries Open { get { int i = Bip; return Opens[i]; } }
		[Browsable(false), XmlIgnore] public IDataSeries High { get { int i = Bip; return Highs[i]; } }
		[Browsable(false), XmlIgnore] public IDataSeries Low { get { int i = Bip; return Lows[i]; } }
		[Browsable(false), XmlIgnore] public IDataSeries Close { get { int i = Bip; return Closes[i]; } }
		[Browsable(false), XmlIgnore] public IDataSeries Volume { get { int i = Bip; return Volumes[i]; } }
		[Browsable(false), XmlIgnore] public IDataSeries Typical { get { int i = Bip; return Typicals[i]; } }
		[Browsable(false), XmlIgnore] public TimeSeries Time { get { int i = Bip; return Times[i]; } }

		/// <summary>The series this script is calculated from (the chart's closes unless set), read at this script's bar.</summary>
		[Browsable(false), XmlIgnore]
		public IDataSeries Input
		{
			get
			{
				SeriesBase s = AsSeries(input ?? (BarsArray.Length > 0 ? Closes[0] : null));
				return s == null ? input : new SeriesView(s, this);
			}
			set { input = value; }
		}

		/// <summary>A series as the host reads it: an indicator is its first plot.</summary>
		internal static SeriesBase AsSeries(IDataSeries s)
		{
			IndicatorBase indicator = s as IndicatorBase;
			return indicator != null && indicator.Values.Length > 0 ? indicator.Values[0] : s as SeriesBase;
		}

		public bool EqualsInput(IDataSeries other)
		{
			return Equals(SourceOf(input), SourceOf(other));
		}

		static object SourceOf(IDataSeries s)
		{
			SeriesBase b = AsSeries(s);
			if (b == null) return s;
			BarsSeries bs = b.Source as BarsSeries;
			// the same price field of the same bars is the same input, whoever reads it
			return bs != null ? (object)Tuple.Create(bs.Bars, bs.Field.Method) : b.Source;
		}

		// ------------------------------------------------------------------ plots
		[Browsable(false), XmlIgnore] public List<Plot> Plots { get; private set; }
		[Browsable(false), XmlIgnore] public DataSeries[] Values { get; private set; }
		[Browsable(false), XmlIgnore] public DataSeries Value { get { return Values[0]; } }
		[Browsable(false), XmlIgnore] public IndicatorCollection Indicators { get; private set; }

		public void Add(Plot plot)
		{
			Plots.Add(plot);
			Values = Values.Concat(new[] { new DataSeries(this) }).ToArray();
		}

		/// <summary>Asks for a secondary series of the chart's instrument; it becomes BarsArray[n].</summary>
		public void Add(PeriodType periodType, int period) { RequestedSeries.Add(new KeyValuePair<PeriodType, int>(periodType, period)); }

		// ------------------------------------------------------------------ colours of the bar in progress
		int PaintIndex { get { return CurrentBars[0]; } }
		[Browsable(false), XmlIgnore] public Color BarColor { get { return Get(BarColors); } set { BarColors[PaintIndex] = value; } }
		[Browsable(false), XmlIgnore] public Color CandleOutlineColor { get { return Get(OutlineColors); } set { OutlineColors[PaintIndex] = value; } }
		[Browsable(false), XmlIgnore] public Color BackColor { get { return Get(BackColors); } set { BackColors[PaintIndex] = value; } }
		[Browsable(false), XmlIgnore] public Color BackColorAll { get { return Get(BackColorsAll); } set { BackColorsAll[PaintIndex] = value; } }
		Color Get(Dictionary<int, Color> colors) { Color c; return colors.TryGetValue(PaintIndex, out c) ? c : Color.Empty; }

		// ------------------------------------------------------------------ life
		protected virtual void Initialize() { }
		protected virtual void OnBarUpdate() { }
		protected virtual void OnTermination() { }

		/// <summary>Runs Initialize once.</summary>
		public void SetUp()
		{
			if (setUp) return;
			setUp = true;
			Initialize();
		}

		/// <summary>Brings a child script up to the bar of its input.</summary>
		public void Update() { CatchUp(); }

		internal void CatchUp()
		{
			if (Parent == null || updating) return;
			SeriesBase source = Input as SeriesBase;
			if (source == null) return;
			int target = source.Source.Head;
			if (BarsArray.Length == 0 || currentBars[0] >= target) return;
			updating = true;
			try
			{
				Historical = Parent.Historical;
				FirstTickOfBar = true;
				while (currentBars[0] < target)
				{
					currentBars[0]++;
					OnBarUpdate();
				}
			}
			finally { updating = false; }
		}

		/// <summary>The host's step: series barsIndex moves to bar index, then OnBarUpdate.</summary>
		internal void Step(int barsIndex, int index, bool historical)
		{
			currentBars[barsIndex] = index;
			barsArray[barsIndex].CurrentBar = index;
			BarsInProgress = barsIndex;
			Historical = historical;
			FirstTickOfBar = true;
			BeforeBar(barsIndex, index);
			updating = true;
			try
			{
				OnBarUpdate();
			}
			finally { updating = false; }
			AfterBar(barsIndex, index);
			BarsInProgress = 0;
		}

		/// <summary>The host's part before and after a bar, and after any other call into the script.</summary>
		internal virtual void BeforeBar(int barsIndex, int index) { }
		internal virtual void AfterBar(int barsIndex, int index) { }
		internal virtual void AfterCall() { }

		internal void Terminate() { OnTermination(); Disposed = true; }

		/// <summary>Runs the callback at once with the given series in progress.</summary>
		public void TriggerCustomEvent(CustomEvent customEvent, int barsIndex, object state)
		{
			int saved = BarsInProgress;
			BarsInProgress = barsIndex;
			try { customEvent(state); }
			finally { BarsInProgress = saved; }
			AfterCall();
		}

		// ------------------------------------------------------------------ output
		public void Print(string text) { Console.WriteLine(text); }
		public void Print(object value) { Console.WriteLine(value); }
		public void Log(string message, LogLevel level) { Console.Error.WriteLine("{0} {1}: {2}", DateTime.Now.ToString("HH:mm:ss"), level, message); }

		public override string ToString() { return Name; }
	}

	/// <summary>The child indicators of a script.</summary>
	public class IndicatorCollection : List<IndicatorBase>
	{
		readonly NinjaScriptBase owner;
		internal IndicatorCollection(NinjaScriptBase owner) { this.owner = owner; }

		public new void Add(IndicatorBase indicator)
		{
			indicator.Parent = owner;
			indicator.ChartControl = owner.ChartControl;
			base.Add(indicator);
		}
	}

	/// <summary>Base of every indicator; read as a series, it is its first plot.</summary>
	public abstract class IndicatorBase : NinjaScriptBase, IDataSeries
	{
		public double this[int barsAgo] { get { Update(); return Values[0][barsAgo]; } }
		public int Count { get { return Values[0].Count; } }
		public double Get(int index) { return Values[0].Get(index); }
		public bool IsValidPlot(int index) { return Values[0].IsValidPlot(index); }

		/// <summary>Draws each plot's values over the painted bars with the plot's pen.</summary>
		public virtual void Plot(Graphics graphics, Rectangle bounds, double min, double max)
		{
			ChartControl chart = ChartControl;
			if (chart == null || Bars == null) return;
			for (int p = 0; p < Values.Length && p < Plots.Count; p++)
			{
				List<Point> points = new List<Point>();
				for (int idx = Math.Max(0, chart.FirstBarPainted - 1); idx <= Math.Min(chart.LastBarPainted, Bars.Count - 1); idx++)
					if (Values[p].IsValidPlot(idx))
						points.Add(new Point(chart.GetXByBarIdx(Bars, idx), chart.GetYByValue(this, Values[p].Get(idx))));
				Plots[p].Paint(graphics, points);
			}
		}

		/// <summary>Widens min/max to the plot values of the painted bars.</summary>
		public virtual void GetMinMaxValues(ChartControl chartControl, ref double min, ref double max)
		{
			if (Bars == null) return;
			foreach (DataSeries values in Values)
				for (int idx = Math.Max(0, chartControl.FirstBarPainted); idx <= Math.Min(chartControl.LastBarPainted, Bars.Count - 1); idx++)
					if (values.IsValidPlot(idx))
					{
						min = Math.Min(min, values.Get(idx));
						max = Math.Max(max, values.Get(idx));
					}
		}
	}
}
