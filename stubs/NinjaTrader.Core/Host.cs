// Stand-in for the trading-chart host's run loop and chart window: builds the bars of a data file,
// runs a script over every bar across all its series, then shows the chart. Written for this
// project's start; not the host's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Indicator;

namespace NinjaTrader.Hosting
{
	/// <summary>What the chart shows: instrument settings, period, style.</summary>
	public class ChartSettings
	{
		public string Instrument = "ES 12-26";
		public double TickSize = 0.25;
		public double PointValue = 50;
		public InstrumentType InstrumentType = InstrumentType.Future;
		public TimeSpan SessionBegin = TimeSpan.Zero;
		public TimeSpan SessionEnd = TimeSpan.Zero;
		public PeriodType PeriodType = PeriodType.Minute;
		public int PeriodValue = 1;
		public ChartStyleType Style = ChartStyleType.CandleStick;
		/// <summary>How many of the last bars come as real-time bars (Historical false), one update each.</summary>
		public int RealtimeBars = 0;
		/// <summary>How long a disabled script's updates are held for it to be enabled again.</summary>
		public int EnableWaitMilliseconds = 10000;

		/// <summary>Reads 'Minute:5', 'Day:1', 'Range:4' and the like.</summary>
		public void SetPeriod(string text)
		{
			string[] p = text.Split(':');
			PeriodType = (PeriodType)Enum.Parse(typeof(PeriodType), p[0], true);
			PeriodValue = p.Length > 1 ? int.Parse(p[1], CultureInfo.InvariantCulture) : 1;
		}
	}

	/// <summary>One chart: its bars, the scripts on it, the chart control and the replay of history.</summary>
	public class ChartRun
	{
		public Instrument Instrument { get; private set; }
		public Session Session { get; private set; }
		public Bars Bars { get; private set; }
		public ChartControl Chart { get; private set; }
		public List<NinjaScriptBase> Scripts { get; private set; }
		public ChartSettings Settings { get; private set; }
		readonly Func<NinjaScriptBase> create;

		/// <summary>Loads the records of the instrument and builds the chart's bars; no script yet.</summary>
		public ChartRun(ChartSettings settings, List<Bar> records, Func<NinjaScriptBase> create)
		{
			Settings = settings;
			this.create = create;
			Instrument = new Instrument(settings.Instrument, new MasterInstrument(settings.Instrument.Split(' ')[0], settings.TickSize, settings.PointValue, settings.InstrumentType));
			Session = new Session(settings.SessionBegin, settings.SessionEnd);
			DataStore.Set(Instrument, records);
			Bars = Build(settings.PeriodType, settings.PeriodValue);
			Chart = new ChartControl(Bars, ChartStyle.Create(settings.Style));
			Chart.ReloadNinjaScript += (s, e) => Reload();
			Scripts = new List<NinjaScriptBase>();
		}

		/// <summary>Bars of a period from all the instrument's records, each record handed to the registered type's Add.</summary>
		public Bars Build(PeriodType periodType, int value)
		{
			List<Bar> records = DataStore.Records(Instrument);
			DateTime from = records.Count > 0 ? records[0].Time.Date : DateTime.Today;
			DateTime to = records.Count > 0 ? records[records.Count - 1].Time.Date : DateTime.Today;
			Bars bars = new Bars(Instrument, new Period(periodType, value, MarketDataType.Last), (Session)Session.Clone(), from, to);
			if (bars.BarsType == null) throw new ArgumentException("No bars type registered for " + periodType);
			foreach (Bar r in records)
			{
				bars.BarsType.Add(bars, r.Open, r.High, r.Low, r.Close, r.Time, r.Volume, false);
				if (bars.Count > 0) bars.bars[bars.Count - 1].CloseTime = r.Time;
			}
			return bars;
		}

		/// <summary>Creates the script, sets it up, builds the series it asked for and runs it over all history.</summary>
		public NinjaScriptBase Run()
		{
			NinjaScriptBase script = create();
			Scripts.Add(script);
			IndicatorBase indicator = script as IndicatorBase;
			if (indicator != null) Chart.Indicators.Add(indicator);
			script.ChartControl = Chart;
			NinjaTrader.Strategy.StrategyBase strategy = script as NinjaTrader.Strategy.StrategyBase;
			if (strategy != null && strategy.FillType == null) strategy.FillType = NinjaTrader.Strategy.StrategyBase.FindFillType("Default");
			script.Attach(Bars);
			script.SetUp();
			List<Bars> all = new List<Bars> { Bars };
			foreach (KeyValuePair<PeriodType, int> request in script.RequestedSeries)
				all.Add(Build(request.Key, request.Value));
			script.Attach(all.ToArray());
			Replay(script);
			return script;
		}

		/// <summary>Every bar of every series in the order of their close times, the primary first on a tie.</summary>
		void Replay(NinjaScriptBase script)
		{
			Bars[] series = script.BarsArray;
			int[] next = new int[series.Length];
			DateTime realtime = Settings.RealtimeBars > 0 && Bars.Count >= Settings.RealtimeBars ? Bars.bars[Bars.Count - Settings.RealtimeBars].CloseTime : DateTime.MaxValue;
			while (true)
			{
				int pick = -1;
				for (int s = 0; s < series.Length; s++)
					if (next[s] < series[s].Count && (pick < 0 || series[s].bars[next[s]].CloseTime < series[pick].bars[next[pick]].CloseTime))
						pick = s;
				if (pick < 0) break;
				WaitWhileDisabled(script);
				script.Step(pick, next[pick], series[pick].bars[next[pick]++].CloseTime < realtime);
			}
		}

		void WaitWhileDisabled(NinjaScriptBase script)
		{
			for (int waited = 0; !script.Enabled && waited < Settings.EnableWaitMilliseconds; waited += 10)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>"Reload NinjaScript": the scripts end, then new instances run over the history again.</summary>
		public void Reload()
		{
			Terminate();
			Scripts.Clear();
			Chart.Indicators.Clear();
			Run();
			Chart.ChartPanel.Invalidate();
		}

		/// <summary>A strategy's executions, trades and position, one line each.</summary>
		public void Report(System.IO.TextWriter writer)
		{
			foreach (NinjaTrader.Strategy.StrategyBase strategy in Scripts.OfType<NinjaTrader.Strategy.StrategyBase>())
			{
				foreach (Execution execution in strategy.Executions) writer.WriteLine(execution);
				foreach (NinjaTrader.Strategy.Trade trade in strategy.Performance.AllTrades) writer.WriteLine(trade);
				writer.WriteLine(strategy.Position);
			}
		}

		public void Terminate()
		{
			foreach (NinjaScriptBase s in Scripts) s.Terminate();
		}

		/// <summary>Lays the chart out at a size and paints it, as the window would.</summary>
		public System.Drawing.Bitmap Render(int width, int height)
		{
			Chart.Size = new System.Drawing.Size(width, height);
			Chart.PerformLayout();
			System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(Chart.ChartPanel.ClientSize.Width, Chart.ChartPanel.ClientSize.Height);
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
				Chart.PaintChart(g);
			return bitmap;
		}

		/// <summary>The mouse on the chart panel: a press (with its button) or a move.</summary>
		public void Mouse(bool down, int x, int y, MouseButtons button)
		{
			((ChartControl.ChartPanelControl)Chart.ChartPanel).Mouse(down, new MouseEventArgs(button, down ? 1 : 0, x, y, 0));
		}

		/// <summary>A key pressed on the chart.</summary>
		public bool Press(Keys keys) { return Chart.ProcessShortcut(keys); }

		/// <summary>Runs the UI's pending work (timers, queued calls) for a while.</summary>
		public void Pump(int milliseconds)
		{
			for (DateTime end = DateTime.Now.AddMilliseconds(milliseconds); DateTime.Now < end; Thread.Sleep(5))
				Application.DoEvents();
		}

		/// <summary>Shows the chart in a window and runs the UI until it closes (or for closeAfter seconds).</summary>
		public void Show(string title, int closeAfterSeconds)
		{
			using (Form form = new Form { Text = title, Width = 1200, Height = 750 })
			{
				Chart.Dock = DockStyle.Fill;
				form.Controls.Add(Chart);
				Globals.SynchronizeInvoke.Target = Chart;
				form.FormClosed += (s, e) => Terminate();
				if (closeAfterSeconds > 0)
				{
					System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = closeAfterSeconds * 1000 };
					timer.Tick += (s, e) => { timer.Stop(); form.Close(); };
					timer.Start();
				}
				Application.Run(form);
				Globals.SynchronizeInvoke.Target = null;
			}
		}
	}
}
