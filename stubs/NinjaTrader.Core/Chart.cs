// Stand-in for the trading-chart host's chart (NinjaTrader.Gui.Chart): the chart control with its
// panel, context menu and tool strip, chart styles, plots and lines. Written from how the project
// calls it; not the host's code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using NinjaTrader.Data;
using NinjaTrader.Indicator;

namespace NinjaTrader.Gui.Chart
{
	/// <summary>
	/// Lets the project build and run a chart without the host. ChartControl lays out one price
	/// panel and, when any indicator is not an overlay, one lower panel. On each paint it works out
	/// the ranges, fills back colours and draws the axis, then asks the chart style to paint the
	/// bars and lets each indicator plot itself, clipped left of the axis. Only the candlestick
	/// style is registered, and the view always ends at the newest bar.
	/// </summary>
	public enum PlotStyle { Bar, Block, Cross, Dot, Hash, HLine, Line, Square, TriangleDown, TriangleUp }

	public enum ChartStyleType
	{
		Box, CandleStick, LineOnClose, OHLC, HiLoBars, Kagi, PointAndFigure,
		Custom0, Custom1, Custom2, Custom3, Custom4, Custom5, Custom6, Custom7, Custom8, Custom9, Custom10, Custom11, Custom12, Custom13, Custom14
	}

	/// <summary>The property-grid category of a setting.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class GridCategoryAttribute : CategoryAttribute
	{
		public GridCategoryAttribute(string category) : base(category) { }
	}

	/// <summary>One plot of a script: its pen, style and name.</summary>
	public class Plot
	{
		public Pen Pen { get; set; }
		public PlotStyle PlotStyle { get; set; }
		public string Name { get; set; }

		public Plot(Color color, string name) : this(new Pen(color), PlotStyle.Line, name) { }
		public Plot(Color color, PlotStyle plotStyle, string name) : this(new Pen(color), plotStyle, name) { }
		public Plot(Pen pen, PlotStyle plotStyle, string name) { Pen = pen; PlotStyle = plotStyle; Name = name; }

		/// <summary>Paints the points of the plot in its style.</summary>
		internal void Paint(Graphics graphics, List<Point> points)
		{
			// Only Line (as connected lines) and Dot get their own shape here; every other style,
			// such as Bar, Square, Cross or TriangleUp, comes out as a short horizontal dash,
			// whereas the host draws each plot style in its own shape.
			if (PlotStyle == PlotStyle.Line && points.Count > 1)
			{
				graphics.DrawLines(Pen, points.ToArray());
				return;
			}
			int size = Math.Max(2, (int)Pen.Width + 1);
			using (Brush brush = new SolidBrush(Pen.Color))
				foreach (Point p in points)
					if (PlotStyle == PlotStyle.Dot) graphics.FillEllipse(brush, p.X - size, p.Y - size, 2 * size, 2 * size);
					else graphics.DrawLine(Pen, p.X - size, p.Y, p.X + size, p.Y);
		}
	}

	/// <summary>Paints bars. One registered instance per style type.</summary>
	public abstract class ChartStyle : ICloneable, IDisposable
	{
		static readonly Dictionary<ChartStyleType, ChartStyle> registry = new Dictionary<ChartStyleType, ChartStyle>();

		/// <summary>
		/// Only the candlestick style is registered, so Create gives null for Box, OHLC,
		/// LineOnClose and the other built-in types unless something else registers them, whereas
		/// the host provides those styles ready to use.
		/// </summary>
		static ChartStyle() { Register(new CandleStyle()); }

		protected ChartStyle(ChartStyleType type)
		{
			ChartStyleType = type;
			BarWidthUI = 1;
			Pen = new Pen(Color.Black);
			Pen2 = new Pen(Color.Black);
			UpColor = Color.LimeGreen;
			DownColor = Color.Red;
		}

		public static bool Register(ChartStyle style) { lock (registry) registry[style.ChartStyleType] = style; return true; }

		/// <summary>A new instance of the registered style of a type; every ChartStyle subclass's static constructor has run first.</summary>
		public static ChartStyle Create(ChartStyleType type)
		{
			BarsType.GetInstance(PeriodType.Minute);
			lock (registry) { ChartStyle s; return registry.TryGetValue(type, out s) ? (ChartStyle)s.Clone() : null; }
		}

		[Browsable(false)] public ChartStyleType ChartStyleType { get; private set; }
		[Browsable(false)] public int BarWidth { get { return BarWidthUI; } set { BarWidthUI = value; } }
		public int BarWidthUI { get; set; }
		public Pen Pen { get; set; }
		public Pen Pen2 { get; set; }
		public Color UpColor { get; set; }
		public Color DownColor { get; set; }
		[Browsable(false)] public virtual string DisplayName { get { return ChartStyleType.ToString(); } }
		[Browsable(false)] public virtual bool IsTransparent { get { return false; } }

		public abstract object Clone();
		public virtual void Dispose() { }
		public virtual int GetBarPaintWidth(int barWidth) { return 1 + 2 * barWidth; }

		/// <summary>The style's properties shown in the property grid.</summary>
		public virtual PropertyDescriptorCollection GetProperties(PropertyDescriptor propertyDescriptor, ChartStyle chartStyle, Attribute[] attributes)
		{
			return new PropertyDescriptorCollection(TypeDescriptor.GetProperties(chartStyle, attributes).Cast<PropertyDescriptor>().ToArray());
		}

		public abstract void PaintBars(ChartControl chartControl, Graphics graphics, Bars bars, int panelIdx, int fromIdx, int toIdx, Rectangle bounds, double max, double min);
	}

	/// <summary>The host's plain default: candlesticks, up in UpColor, down in DownColor, or in the bar colour a script set.</summary>
	internal sealed class CandleStyle : ChartStyle
	{
		public CandleStyle() : base(ChartStyleType.CandleStick) { BarWidthUI = 2; }
		public override object Clone() { return new CandleStyle { BarWidthUI = BarWidthUI, UpColor = UpColor, DownColor = DownColor, Pen = Globals.Clone(Pen) }; }

		public override void PaintBars(ChartControl chartControl, Graphics graphics, Bars bars, int panelIdx, int fromIdx, int toIdx, Rectangle bounds, double max, double min)
		{
			for (int idx = fromIdx; idx <= toIdx; idx++)
			{
				IBar bar = bars.Get(idx);
				int x = chartControl.GetXByBarIdx(bars, idx);
				int yo = chartControl.GetYByValue(bars, bar.Open), yc = chartControl.GetYByValue(bars, bar.Close);
				int yh = chartControl.GetYByValue(bars, bar.High), yl = chartControl.GetYByValue(bars, bar.Low);
				Color color = chartControl.BarColorOf(idx);
				if (color.IsEmpty) color = bar.Close >= bar.Open ? UpColor : DownColor;
				Color outline = chartControl.OutlineColorOf(idx);
				using (Pen pen = new Pen(outline.IsEmpty ? Pen.Color : outline))
				using (Brush brush = new SolidBrush(color))
				{
					graphics.DrawLine(pen, x, yh, x, yl);
					Rectangle body = new Rectangle(x - BarWidthUI, Math.Min(yo, yc), 2 * BarWidthUI, Math.Max(1, Math.Abs(yo - yc)));
					graphics.FillRectangle(brush, body);
					graphics.DrawRectangle(pen, body);
				}
			}
		}
	}

	/// <summary>
	/// The chart: a tool strip "tsrTool" and the chart panel, which paints the bars with the chart
	/// style, then each indicator's Plot. Bars stand BarSpace pixels apart, the last one
	/// BarMarginRight left of CanvasRight; indicators that are not overlays get a panel of their own
	/// below the price panel.
	/// </summary>
	public class ChartControl : UserControl
	{
		const int AxisWidth = 64;
		readonly List<IndicatorBase> indicators = new List<IndicatorBase>();
		readonly Dictionary<IndicatorBase, double[]> ranges = new Dictionary<IndicatorBase, double[]>();
		double priceMin, priceMax;

		public ChartControl(Bars bars, ChartStyle chartStyle)
		{
			BarsArray = new[] { bars };
			ChartStyle = chartStyle ?? ChartStyle.Create(ChartStyleType.CandleStick);
			bars.BarsData.ChartStyle = ChartStyle;
			BarSpace = 8;
			BarWidth = ChartStyle.BarWidthUI;
			BarMarginRight = 8;
			EquidistantBars = true;
			ShowBarsRequired = true;
			AxisColor = Color.Black;
			BackColor = Color.White;
			LabelFormatTick = "HH:mm:ss";
			ChartPanel = new ChartPanelControl(this) { Dock = DockStyle.Fill, BackColor = Color.White };
			ToolStrip tools = new ToolStrip { Name = "tsrTool", Dock = DockStyle.Top };
			Controls.Add(ChartPanel);
			Controls.Add(tools);
			ContextMenuStrip = new ContextMenuStrip();
			ToolStripMenuItem reload = new ToolStripMenuItem("Reload NinjaScript", null, (s, e) => { if (ReloadNinjaScript != null) ReloadNinjaScript(this, EventArgs.Empty); }) { Name = "reloadNinjaScript" };
			ContextMenuStrip.Items.Add(reload);
			ChartPanel.ContextMenuStrip = ContextMenuStrip;
		}

		/// <summary>Raised by the context menu's "Reload NinjaScript": the host reloads the scripts.</summary>
		public event EventHandler ReloadNinjaScript;

		public Control ChartPanel { get; private set; }
		public Bars[] BarsArray { get; private set; }
		public ChartStyle ChartStyle { get; private set; }
		public int BarSpace { get; set; }
		public int BarWidth { get; set; }
		public int BarMarginRight { get; set; }
		public bool EquidistantBars { get; set; }
		public bool ShowBarsRequired { get; set; }
		public Color AxisColor { get; set; }
		public string LabelFormatTick { get; set; }
		public List<IndicatorBase> Indicators { get { return indicators; } }

		Bars Bars { get { return BarsArray[0]; } }
		public int CanvasRight { get { return Math.Max(0, ChartPanel.ClientSize.Width - AxisWidth); } }
		/// <summary>
		/// Always the newest bar, so this chart cannot be scrolled back to older bars as the host's
		/// chart can.
		/// </summary>
		public int LastBarPainted { get { return Bars.Count - 1; } }
		public int BarsPainted { get { return Math.Max(0, Math.Min(Bars.Count, (CanvasRight - BarMarginRight) / Math.Max(1, BarSpace) + 1)); } }
		public int FirstBarPainted { get { return Math.Max(0, LastBarPainted - BarsPainted + 1); } }
		public DateTime LastBarTimePainted { get { return Bars.Count == 0 ? DateTime.MinValue : Bars.GetTime(LastBarPainted); } }

		public static double MaxMinusMin(double max, double min)
		{
			double d = max - min;
			return Math.Abs(d) < 1e-10 ? 1 : d;
		}

		/// <summary>
		/// The bars argument and EquidistantBars are ignored: bars always stand BarSpace pixels
		/// apart, counted back from the newest bar, whereas the host spaces bars by time when
		/// EquidistantBars is false.
		/// </summary>
		public int GetXByBarIdx(Bars bars, int barIdx)
		{
			return CanvasRight - BarMarginRight - (LastBarPainted - barIdx) * BarSpace;
		}

		/// <summary>Absolute bar index under x, -1 when no bar stands there.</summary>
		int GetBarIdxByXNonEquidistant(Bars bars, int x)
		{
			int idx = LastBarPainted - (int)Math.Round((double)(CanvasRight - BarMarginRight - x) / BarSpace);
			return idx >= 0 && idx < bars.Count ? idx : -1;
		}

		/// <summary>y of a price in the panel of owner (the bars, or an indicator).</summary>
		public int GetYByValue(object owner, double value)
		{
			Rectangle bounds = PanelBounds(owner as IndicatorBase);
			double min, max;
			Range(owner as IndicatorBase, out min, out max);
			return (int)(bounds.Y + bounds.Height - (value - min) / MaxMinusMin(max, min) * bounds.Height);
		}

		internal Color BarColorOf(int idx) { return ColorOf(idx, s => s.BarColors); }
		internal Color OutlineColorOf(int idx) { return ColorOf(idx, s => s.OutlineColors); }

		Color ColorOf(int idx, Func<NinjaScriptBase, Dictionary<int, Color>> colors)
		{
			foreach (IndicatorBase ind in indicators)
			{
				Color c;
				if (colors(ind).TryGetValue(idx, out c)) return c;
			}
			return Color.Empty;
		}

		bool HasLowerPanel { get { return indicators.Any(i => !i.Overlay); } }

		Rectangle PanelBounds(IndicatorBase indicator)
		{
			Rectangle all = new Rectangle(0, 4, CanvasRight, Math.Max(1, ChartPanel.ClientSize.Height - 24));
			if (!HasLowerPanel) return all;
			// Every indicator that is not an overlay shares this one lower third, so several such
			// indicators draw over each other, unlike the host, which by default gives each of
			// them a panel of its own.
			int split = all.Height * 2 / 3;
			return indicator != null && !indicator.Overlay
				? new Rectangle(0, all.Y + split + 8, all.Width, all.Height - split - 8)
				: new Rectangle(0, all.Y, all.Width, split);
		}

		void Range(IndicatorBase indicator, out double min, out double max)
		{
			double[] r;
			if (indicator != null && !indicator.Overlay && ranges.TryGetValue(indicator, out r)) { min = r[0]; max = r[1]; return; }
			min = priceMin; max = priceMax;
		}

		/// <summary>Works out the visible range of each panel, as painting does.</summary>
		internal void ComputeRanges()
		{
			priceMin = double.MaxValue; priceMax = double.MinValue;
			for (int idx = FirstBarPainted; idx <= LastBarPainted; idx++)
			{
				priceMin = Math.Min(priceMin, Bars.GetLow(idx));
				priceMax = Math.Max(priceMax, Bars.GetHigh(idx));
			}
			ranges.Clear();
			foreach (IndicatorBase ind in indicators)
			{
				if (ind.Overlay) { if (ind.AutoScale) ind.GetMinMaxValues(this, ref priceMin, ref priceMax); continue; }
				double min = double.MaxValue, max = double.MinValue;
				ind.GetMinMaxValues(this, ref min, ref max);
				if (min > max) { min = 0; max = 1; }
				ranges[ind] = new[] { min, max };
			}
			if (priceMin > priceMax) { priceMin = 0; priceMax = 1; }
		}

		internal void PaintChart(Graphics graphics)
		{
			graphics.Clear(ChartPanel.BackColor);
			if (Bars.Count == 0) return;
			ComputeRanges();
			Rectangle price = PanelBounds(null);
			PaintBackColors(graphics, price);
			PaintAxis(graphics, price, priceMin, priceMax);
			ChartStyle.PaintBars(this, graphics, Bars, 0, FirstBarPainted, LastBarPainted, price, priceMax, priceMin);
			foreach (IndicatorBase ind in indicators)
			{
				Rectangle bounds = PanelBounds(ind);
				double min, max;
				Range(ind, out min, out max);
				if (!ind.Overlay)
				{
					graphics.DrawRectangle(Pens.Gray, bounds);
					PaintAxis(graphics, bounds, min, max);
				}
				GraphicsState state = graphics.Save();
				graphics.SetClip(new Rectangle(0, 0, CanvasRight, ChartPanel.ClientSize.Height));
				ind.Plot(graphics, bounds, min, max);
				graphics.Restore(state);
			}
		}

		void PaintBackColors(Graphics graphics, Rectangle bounds)
		{
			for (int idx = FirstBarPainted; idx <= LastBarPainted; idx++)
			{
				Color c = ColorOf(idx, s => s.BackColorsAll);
				if (c.IsEmpty) c = ColorOf(idx, s => s.BackColors);
				if (c.IsEmpty) continue;
				using (Brush b = new SolidBrush(c))
					graphics.FillRectangle(b, GetXByBarIdx(Bars, idx) - BarSpace / 2, bounds.Y, BarSpace, bounds.Height);
			}
		}

		void PaintAxis(Graphics graphics, Rectangle bounds, double min, double max)
		{
			using (Pen pen = new Pen(AxisColor))
			using (Brush brush = new SolidBrush(AxisColor))
			{
				graphics.DrawLine(pen, CanvasRight, bounds.Top, CanvasRight, bounds.Bottom);
				for (int i = 0; i <= 4; i++)
				{
					double v = min + (max - min) * i / 4;
					int y = bounds.Bottom - (int)((v - min) / MaxMinusMin(max, min) * bounds.Height);
					graphics.DrawLine(pen, CanvasRight, y, CanvasRight + 4, y);
					graphics.DrawString(v.ToString("0.####", CultureInfo.InvariantCulture), Font, brush, CanvasRight + 6, y - Font.Height / 2);
				}
			}
		}

		/// <summary>A key pressed on the chart: the context menu item with that shortcut is clicked.</summary>
		internal bool ProcessShortcut(Keys keys)
		{
			foreach (ToolStripItem item in ContextMenuStrip.Items)
			{
				ToolStripMenuItem menuItem = item as ToolStripMenuItem;
				if (menuItem != null && menuItem.Enabled && menuItem.ShortcutKeys == keys)
				{
					menuItem.PerformClick();
					return true;
				}
			}
			return false;
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			return ProcessShortcut(keyData) || base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>The painted surface of the chart.</summary>
		internal sealed class ChartPanelControl : Panel
		{
			readonly ChartControl chart;
			public ChartPanelControl(ChartControl chart)
			{
				this.chart = chart;
				DoubleBuffered = true;
				SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				try { chart.PaintChart(e.Graphics); }
				catch (Exception ex) { Console.Error.WriteLine("Chart paint: " + ex); }
			}

			/// <summary>A press goes to the scripts' handlers, then the chart is painted again.</summary>
			protected override void OnMouseDown(MouseEventArgs e)
			{
				Focus();
				base.OnMouseDown(e);
				Invalidate();
			}

			internal void Mouse(bool down, MouseEventArgs e)
			{
				if (down) OnMouseDown(e); else OnMouseMove(e);
			}
		}
	}
}
