/*
 * Draws one indicator series on a chart in one of several styles, from connected lines and filled
 * bands to per-bar markers and candlesticks. Callers fill Values, plus parallel colour and size
 * series, through the setters. The chart calls GetMinMaxValues to widen the vertical range and
 * then Plot to paint. Plot hands off to DrawPlot, which walks visible bars from right to left,
 * maps each value to a pixel row, and either batches line segments into a GraphicsPath or calls
 * DrawMarker per bar. Plot records the bounds it drew in, which the next min/max pass uses to turn
 * pixel padding into price.
 */
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Indicator;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal class PlotHelper
{
	/// <summary>
	/// Border pen for filled markers; DrawPlot also clones it as the working pen when no SourcePlot
	/// is set.
	/// </summary>
	public Pen OutlinePen
	{
		get
		{
			return this.outlinePen;
		}
		set
		{
			this.outlinePen = value;
		}
	}

	/// <summary>
	/// Shared by every constructor: colour and size series keep every bar, because CalculateMinMax
	/// and DrawPlot read them by absolute bar index through Get.
	/// </summary>
	private void Initialize(Indicator indicator, LineMarkerStyle style)
	{
		this.Indicator = indicator;
		this.DrawStyle = style;
		this.colors = new DataSeries(indicator, MaximumBarsLookBack.Infinite);
		this.Sizes = new DataSeries(indicator, MaximumBarsLookBack.Infinite);
	}

	/// <summary>
	/// Starts as Line and switches to Dot or Bar when the plot's style says so, turning outlines
	/// off for those. OutlinePen is the plot's own Pen instance, not a copy, so edits to that pen
	/// show up here.
	/// </summary>
	internal PlotHelper(Indicator indicator, DataSeries values, Plot plot)
	{
		this.Initialize(indicator, LineMarkerStyle.Line);
		this.Values = values;
		if (plot != null)
		{
			this.PenWidth = (int)plot.Pen.Width;
			this.SourcePlot = plot;
			this.OutlinePen = plot.Pen;
			if (plot.PlotStyle == PlotStyle.Dot)
			{
				this.DrawStyle = LineMarkerStyle.Dot;
				this.DrawOutline = false;
			}
			if (plot.PlotStyle == PlotStyle.Bar)
			{
				this.DrawStyle = LineMarkerStyle.Bar;
				this.DrawOutline = false;
			}
		}
	}

	/// <summary>
	/// Unlike the constructor above, this keeps the caller's style and clones the plot pen, so
	/// outline edits here leave the plot untouched.
	/// </summary>
	internal PlotHelper(Indicator indicator, DataSeries values, Plot plot, LineMarkerStyle style)
	{
		this.Initialize(indicator, style);
		this.Values = values;
		if (plot != null)
		{
			this.PenWidth = (int)plot.Pen.Width;
			this.SourcePlot = plot;
			this.outlinePen = (Pen)plot.Pen.Clone();
		}
	}

	/// <summary>
	/// Pen-only form with no source plot: DrawPlot clones this pen for drawing, and Values gets a
	/// fresh series of its own.
	/// </summary>
	internal PlotHelper(Indicator indicator, Pen pen, LineMarkerStyle style)
	{
		this.Initialize(indicator, style);
		this.PenWidth = (int)pen.Width;
		this.hollow = false;
		this.outlinePen = pen;
		this.Values = new DataSeries(indicator, MaximumBarsLookBack.Infinite);
	}

	/// <summary>
	/// For line-like styles the default 1-pixel outline pen is widened to width, because DrawPlot
	/// clones outlinePen as its working pen when SourcePlot is null; marker styles keep a 1-pixel
	/// outline and use width as the marker size.
	/// </summary>
	internal PlotHelper(Indicator indicator, LineMarkerStyle style, int width, bool hollow)
	{
		this.Initialize(indicator, style);
		this.PenWidth = width;
		this.hollow = hollow;
		if (style == LineMarkerStyle.Line || style == LineMarkerStyle.VariableWidthLine || style == LineMarkerStyle.ContinuousLine || style == LineMarkerStyle.StepLine || style == LineMarkerStyle.Hash || style == LineMarkerStyle.Bar)
		{
			this.outlinePen.Width = width;
		}
		this.Values = new DataSeries(indicator, MaximumBarsLookBack.Infinite);
	}

	/// <summary>
	/// Colours are kept as ARGB integers in a double series and decoded with Color.FromArgb in
	/// DrawPlot; a size of 0 means the marker gets no vertical shift.
	/// </summary>
	internal void SetColor(int barsAgo, Color color)
	{
		this.colors.Set(barsAgo, color.ToArgb());
		this.Sizes.Set(barsAgo, 0.0);
	}

	internal double this[int barsAgo]
	{
		get
		{
			return this.Values[barsAgo];
		}
	}

	/// <summary>
	/// Resetting Sizes clears the current bar's size, so DrawPlot finds it invalid and applies no
	/// shift.
	/// </summary>
	internal void SetCurrentBarColor(Color color)
	{
		this.colors.Set(0, color.ToArgb());
		this.Sizes.Reset();
	}

	/// <summary>
	/// The bar takes the outline pen's colour unless SetColor overrides it later.
	/// </summary>
	internal void SetValue(double value)
	{
		this.Values.Set(value);
		this.colors.Set(0, this.OutlinePen.Color.ToArgb());
		this.Sizes.Reset();
	}

	internal void SetValueAt(int barsAgo, double value)
	{
		this.Values.Set(barsAgo, value);
		this.colors.Set(barsAgo, this.OutlinePen.Color.ToArgb());
		this.Sizes.Reset(barsAgo);
	}

	/// <summary>
	/// size is the marker shift read by DrawPlot: with Padding 5, a size of 1 lifts the marker 5
	/// pixels and points triangles and diamonds down, while -1 lowers it 5 pixels, pointing up; for
	/// VariableWidthLine it is the pen width.
	/// </summary>
	internal void SetBarData(int barsAgo, double value, Color color, int size)
	{
		this.colors.Set(barsAgo, color.ToArgb());
		this.Values.Set(barsAgo, value);
		this.Sizes.Set(barsAgo, size);
	}

	internal void SetCurrentBar(double value, Color color, int size)
	{
		this.colors.Set(color.ToArgb());
		this.Values.Set(value);
		this.Sizes.Set(size);
	}

	internal void ResetCurrentBar()
	{
		this.ResetAt(0);
	}

	/// <summary>
	/// Clears value, colour and size at that bar so DrawPlot skips it; for line styles other than
	/// ContinuousLine this leaves a gap in the line.
	/// </summary>
	internal void ResetAt(int barsAgo)
	{
		this.colors.Reset(barsAgo);
		this.Values.Reset(barsAgo);
		this.Sizes.Reset(barsAgo);
	}

	/// <summary>
	/// Chart entry point for range calculation; derived classes can override it to cover other
	/// series.
	/// </summary>
	public virtual void GetMinMaxValues(ChartControl chartControl, ref double min, ref double max)
	{
		this.CalculateMinMax(chartControl, ref min, ref max, this.Values);
	}

	/// <summary>
	/// Widens min and max to cover every valid value of series among the bars the chart paints,
	/// plus candle highs and lows for OHLC styles. A NaN input starts at the opposite extreme so
	/// the first data value wins. Once an earlier Plot has stored a PlotRectangle, both ends are
	/// pushed out by Padding plus 2*PenWidth+1 pixels' worth of price so markers and thick lines
	/// are not clipped.
	/// </summary>
	public void CalculateMinMax(ChartControl control, ref double min, ref double max, DataSeries series)
	{
		if (double.IsNaN(min))
		{
			min = double.MaxValue;
		}
		if (double.IsNaN(max))
		{
			max = double.MinValue;
		}
		// debugStep marks how far the method got; the catch logs it with the exception.
		this.debugStep = 20.0;
		try
		{
			this.debugStep = 21.0;
			this.chartControl = control;
			if (this.Indicator.Bars != null && series.Indicator != null)
			{
				this.debugStep = 22.0;
				int margin = this.PenWidth * 2 + 1;
				// First painted bar, moved back by BarOffset because values are drawn BarOffset
				// bars to the right. Example: LastBarPainted 499 and BarsPainted 100 with
				// BarOffset 0 give 400.
				int firstIndex = control.LastBarPainted - control.BarsPainted + 1 - this.BarOffset;
				double highest = double.MinValue;
				double lowest = double.MaxValue;
				this.debugStep = 23.0;
				for (int i = 0; i < control.BarsPainted; i++)
				{
					this.debugStep = 23.1;
					int index = firstIndex + i;
					this.debugStep = 23.2;
					if (index >= 0 && index < this.Indicator.Bars.Count)
					{
						this.debugStep = 23.3;
						double value = series.Get(index);
						this.debugStep = 23.4;
						if (this.IsValid(series, index) && !double.IsNaN(value))
						{
							this.debugStep = 23.5;
							highest = Math.Max(highest, value);
							lowest = Math.Min(lowest, value);
							if (this.DrawStyle == LineMarkerStyle.Candlestick || this.DrawStyle == LineMarkerStyle.OhlcBar)
							{
								highest = Math.Max(highest, this.HighValues.Get(index));
								lowest = Math.Min(lowest, this.LowValues.Get(index));
							}
						}
					}
					this.debugStep = 23.6;
				}
				this.debugStep = 24.0;
				// Example: Padding 5 and PenWidth 5 give 16 pixels; on a 160-pixel rectangle the
				// ratio is 0.1, so a 100-point range gains 10 points above and below.
				if (this.PlotRectangle.Height > 0)
				{
					int pixels = this.Padding + margin;
					double ratio = (double)pixels / this.PlotRectangle.Height;
					double range = Math.Max(max, highest) - Math.Min(min, lowest);
					max = Math.Max(max, highest + range * ratio);
					min = Math.Min(min, lowest - range * ratio);
				}
				else
				{
					// No stored rectangle yet, as on the first paint: use the raw extremes without
					// padding.
					max = Math.Max(max, highest);
					min = Math.Min(min, lowest);
				}
				this.debugStep = 25.0;
			}
		}
		catch (Exception ex)
		{
			Final.Logger.LogException("plothalper", string.Format("GetMinMax dbg={0}", this.debugStep), ex);
		}
	}

	/// <summary>
	/// Paints with high-quality smoothing and restores the caller's mode afterwards. The range and
	/// bounds saved at the end feed later CalculateMinMax calls. An exception is logged, not
	/// rethrown.
	/// </summary>
	public virtual void Plot(Graphics graphics, Rectangle bounds, double min, double max)
	{
		try
		{
			if (this.Indicator.Bars != null && this.Values.Indicator != null)
			{
				// chartControl is normally set by CalculateMinMax; fall back to the indicator's
				// own if Plot runs first.
				if (this.chartControl == null)
				{
					this.chartControl = this.Indicator.ChartControl;
				}
				if (this.Indicator != null && this.chartControl != null)
				{
					SmoothingMode smoothingMode = graphics.SmoothingMode;
					graphics.SmoothingMode = SmoothingMode.HighQuality;
					this.DrawPlot(graphics, bounds, min, max, this.Values, this.colors);
					graphics.SmoothingMode = smoothingMode;
					this.LastMinY = min;
					this.LastMaxY = max;
					this.PlotRectangle = bounds;
				}
			}
		}
		catch (Exception ex)
		{
			Final.Logger.LogException("plothalper", string.Format("plot dbg={0}", this.debugStep), ex);
		}
	}

	/// <summary>
	/// Walks from the last painted bar leftwards, skipping indices outside the series, and those
	/// below BarsRequired unless the chart shows them. Path styles collect consecutive same-colour
	/// segments in a GraphicsPath and draw it only when colour or width changes, a gap appears, or
	/// the loop ends. Other styles draw each bar at once.
	/// </summary>
	public void DrawPlot(Graphics graphics, Rectangle bounds, double min, double max, DataSeries series, DataSeries colorSeries)
	{
		this.debugStep = 2.01;
		this.chartControl.ChartStyle.GetBarPaintWidth(this.Indicator.BarsArray[0].BarsData.ChartStyle.BarWidthUI);
		this.debugStep = 2.1;
		this.debugStep = 2.2;
		int padding = this.Padding;
		GraphicsPath path = null;
		GraphicsPath lowerPath = null;
		int prevLowerY = -1;
		int prevX = -1;
		int prevY = -1;
		int baselineY = 0;
		Pen pen = null;
		this.debugStep = 2.3;
		// The working pen is a clone of the plot's pen, or else of outlinePen, so the colour and
		// width changes below stay local; it is disposed at the end.
		if (this.SourcePlot != null)
		{
			pen = (Pen)this.SourcePlot.Pen.Clone();
			this.debugStep = 2.4;
		}
		else if (this.outlinePen != null)
		{
			pen = (Pen)this.outlinePen.Clone();
		}
		// Pixel row of BaselineValue, where Bar style columns start; uses the same mapping as y
		// below.
		baselineY = (int)(bounds.Y + bounds.Height - (this.BaselineValue - min) / ChartControl.MaxMinusMin(max, min) * bounds.Height);
		Color lastColor = Color.Black;
		this.debugStep = 3.0;
		double width = pen.Width;
		// The lower bound caps the walk at one bar per pixel of chart width: last index 1000,
		// first 0 and width 600 stop at 400.
		for (int barIndex = this.Indicator.LastBarIndexPainted; barIndex >= Math.Max(this.Indicator.FirstBarIndexPainted, this.Indicator.LastBarIndexPainted - this.chartControl.Width); barIndex--)
		{
			int index = barIndex - this.BarOffset;
			if (index >= 0 && index < series.Count && (this.chartControl.ShowBarsRequired || index >= this.Indicator.BarsRequired))
			{
				this.debugStep = 3.1;
				double value = series.Get(index);
				int sizeOffset = 0;
				this.debugStep = 3.2;
				// Sizes is only read when UseSizes is on.
				if (this.UseSizes && this.IsValid(this.Sizes, index))
				{
					sizeOffset = (int)this.Sizes.Get(index);
				}
				this.debugStep = 3.3;
				int x = this.Indicator.ChartControl.GetXByBarIdx(this.Indicator.BarsArray[0], barIndex);
				// Price to pixel row, with max at the top of bounds: bounds.Y 0, Height 200, min
				// 10, max 20 and a value of 15 give y 100.
				int y = (int)(bounds.Y + bounds.Height - (value - min) / ChartControl.MaxMinusMin(max, min) * bounds.Height);
				if (!this.IsValid(series, index) || double.IsNaN(value))
				{
					// A missing value flushes what has been collected and restarts, so the line
					// shows a gap; ContinuousLine is not listed, so it keeps its previous point
					// and bridges missing bars.
					if (this.DrawStyle == LineMarkerStyle.Line || this.DrawStyle == LineMarkerStyle.VariableWidthLine || this.DrawStyle == LineMarkerStyle.StepLine || this.DrawStyle == LineMarkerStyle.Hash)
					{
						if (path != null && prevX >= 0)
						{
							pen.Color = lastColor;
							pen.Width = (float)width;
							graphics.DrawPath(pen, path);
							path.Dispose();
							path = new GraphicsPath();
						}
						prevX = -1;
						prevY = -1;
					}
				}
				else
				{
					this.debugStep = 4.0;
					if (this.InvertValues)
					{
						// InvertValues treats value as a pixel distance up from the bottom edge
						// instead of a price.
						y = bounds.Y + bounds.Height - (int)value;
					}
					this.debugStep = 5.0;
					Color color = Color.Empty;
					// Bars without a stored colour fall back to the pen's colour.
					if (this.IsValid(colorSeries, index))
					{
						color = Color.FromArgb((int)colorSeries.Get(index));
					}
					else
					{
						color = pen.Color;
					}
					if (this.DrawStyle == LineMarkerStyle.VariableWidthLine && this.IsValid(this.Sizes, index))
					{
						width = this.Sizes.Get(index);
					}
					this.debugStep = 6.0;
					// Segments run from the previous, right-hand point to this one. A new path
					// starts when the colour changes or, for VariableWidthLine, the width does;
					// the old path is drawn first in its own colour.
					if (this.DrawStyle == LineMarkerStyle.Line || this.DrawStyle == LineMarkerStyle.VariableWidthLine || this.DrawStyle == LineMarkerStyle.ContinuousLine)
					{
						if (prevX >= 0)
						{
							if (path == null || lastColor != color || (this.DrawStyle == LineMarkerStyle.VariableWidthLine && pen.Width != width))
							{
								pen.Color = lastColor;
								if (path != null)
								{
									graphics.DrawPath(pen, path);
									path.Dispose();
									lowerPath.Dispose();
								}
								path = new GraphicsPath();
								lowerPath = new GraphicsPath();
								pen.Width = (float)width;
								pen.Color = color;
							}
							path.AddLine(prevX, prevY, x, y);
							lastColor = color;
						}
						prevX = x;
						prevY = y;
					}
					else if (this.DrawStyle == LineMarkerStyle.StepLine)
					{
						if (prevX >= 0)
						{
							// StepLine runs flat to the midpoint, jumps vertically, then runs flat
							// to this bar; equal values give a single flat segment.
							int middleX = (prevX + x) / 2;
							if (path == null || lastColor != color || (this.DrawStyle == LineMarkerStyle.Hash && prevY != y))
							{
								pen.Color = lastColor;
								if (path != null)
								{
									graphics.DrawPath(pen, path);
									path.Dispose();
								}
								path = new GraphicsPath();
							}
							if (prevY != y && this.DrawStyle == LineMarkerStyle.StepLine)
							{
								path.AddLine(prevX, prevY, middleX, prevY);
								path.AddLine(middleX, prevY, middleX, y);
								path.AddLine(middleX, y, x, y);
							}
							else
							{
								path.AddLine(prevX, y, x, y);
							}
							lastColor = color;
						}
						prevX = x;
						prevY = y;
					}
					else if (this.DrawStyle == LineMarkerStyle.Hash)
					{
						pen.Color = color;
						// Hash draws a horizontal tick one bar space wide, centred on the bar.
						graphics.DrawLine(pen, x - this.chartControl.BarSpace / 2, y, x + this.chartControl.BarSpace / 2, y);
					}
					else if (this.DrawStyle == LineMarkerStyle.Bar)
					{
						this.debugStep = 7.0;
						pen.Color = color;
						// Bar draws a vertical column from the baseline row to the value.
						graphics.DrawLine(pen, x, baselineY, x, y);
					}
					else if (this.DrawStyle == LineMarkerStyle.Band)
					{
						// Band fills between Values and a second edge read from HighValues, whose
						// points are kept in lowerPath.
						int lowerY = (int)(bounds.Y + bounds.Height - (this.HighValues.Get(index) - min) / ChartControl.MaxMinusMin(max, min) * bounds.Height);
						if (prevX >= 0)
						{
							if (path == null || lastColor != color || (this.DrawStyle == LineMarkerStyle.VariableWidthLine && pen.Width != width))
							{
								pen.Color = lastColor;
								if (path != null)
								{
									this.brush.Color = lastColor;
									// Reversing lowerPath and appending it closes one polygon: out
									// along the first edge and back along the second.
									lowerPath.Reverse();
									path.AddPath(lowerPath, true);
									graphics.FillPath(this.brush, path);
									path.Dispose();
									lowerPath.Dispose();
								}
								path = new GraphicsPath();
								lowerPath = new GraphicsPath();
								pen.Width = (float)width;
								pen.Color = color;
							}
							path.AddLine(prevX, prevY, x, y);
							lowerPath.AddLine(prevX, prevLowerY, x, lowerY);
							lastColor = color;
						}
						prevX = x;
						prevY = y;
						prevLowerY = lowerY;
					}
					else if (this.DrawStyle == LineMarkerStyle.OhlcBar || this.DrawStyle == LineMarkerStyle.Candlestick)
					{
						this.debugStep = 7.0;
						pen.Color = color;
						// Values holds the open; high, low and close come from HighValues,
						// LowValues and CloseValues.
						int highY = (int)(bounds.Y + bounds.Height - (this.HighValues.Get(index) - min) / ChartControl.MaxMinusMin(max, min) * bounds.Height);
						int lowY = (int)(bounds.Y + bounds.Height - (this.LowValues.Get(index) - min) / ChartControl.MaxMinusMin(max, min) * bounds.Height);
						int closeY = (int)(bounds.Y + bounds.Height - (this.CloseValues.Get(index) - min) / ChartControl.MaxMinusMin(max, min) * bounds.Height);
						int openY = y;
						width = pen.Width;
						int halfPen = (int)(pen.Width / 2f);
						int barWidth = this.chartControl.BarWidth;
						if (this.DrawStyle == LineMarkerStyle.OhlcBar)
						{
							// OHLC bar: a vertical high-low line, an open tick to the left and a
							// close tick to the right, each at least one pixel long.
							graphics.DrawLine(pen, x, Math.Min(highY, lowY) - halfPen, x, Math.Max(highY, lowY) + halfPen);
							graphics.DrawLine(pen, x - halfPen - Math.Max(1, barWidth), openY, x - halfPen, openY);
							graphics.DrawLine(pen, x + halfPen, closeY, x + halfPen + Math.Max(1, barWidth), closeY);
						}
						else
						{
							// Candlestick: an equal open and close give a flat line; otherwise a
							// filled body outlined with linePen. Wicks are drawn above and below
							// only where high or low go beyond the body.
							if (openY == closeY)
							{
								graphics.DrawLine(this.linePen, x - halfPen - Math.Max(1, barWidth), closeY, x + halfPen + Math.Max(1, barWidth), closeY);
							}
							else
							{
								this.brush.Color = color;
								graphics.FillRectangle(this.brush, x - halfPen - Math.Max(1, barWidth) - 1, Math.Min(closeY, openY) + 1, 2 * (halfPen + Math.Max(1, barWidth) + 1), Math.Max(openY, closeY) - Math.Min(closeY, openY) - 1);
								graphics.DrawRectangle(this.linePen, x - halfPen - Math.Max(1, barWidth) - 1, Math.Min(closeY, openY) + 1, 2 * (halfPen + Math.Max(1, barWidth) + 1), Math.Max(openY, closeY) - Math.Min(closeY, openY) - 1);
							}
							if (highY < Math.Min(openY, closeY))
							{
								graphics.DrawLine(this.linePen, x, highY, x, Math.Min(openY, closeY));
							}
							if (lowY > Math.Max(openY, closeY))
							{
								graphics.DrawLine(this.linePen, x, lowY, x, Math.Max(openY, closeY));
							}
						}
					}
					else if (this.DrawStyle == LineMarkerStyle.BottomStrip)
					{
						// BottomStrip ignores the value and paints a PenWidth-high block, one bar
						// space wide, along the bottom edge of bounds.
						int stripWidth = this.chartControl.BarSpace + 1;
						int height = this.PenWidth;
						this.brush.Color = color;
						graphics.FillRectangle(this.brush, x - this.chartControl.BarSpace / 2, bounds.Bottom - this.PenWidth, stripWidth, height);
					}
					else if (this.DrawStyle == LineMarkerStyle.Custom)
					{
						// Custom hands the caller's delegate the same shifted position and
						// point-down flag the built-in markers get; nothing is drawn when none is
						// set.
						if (this.CustomDraw != null)
						{
							this.CustomDraw(index, graphics, x, y - padding * sizeOffset, sizeOffset == 1, color, this.hollow, this.PenWidth);
						}
					}
					else
					{
						this.debugStep = 8.0;
						if (color != Color.Empty)
						{
							// Marker size is PenWidth unless BarWidths, created by
							// CreateBarWidths, holds a value for this bar.
							int size = this.PenWidth;
							if (this.BarWidths != null && this.IsValid(this.BarWidths, index))
							{
								size = (int)this.BarWidths.Get(index);
							}
							this.DrawMarker(graphics, x, y - padding * sizeOffset, sizeOffset == 1, color, this.hollow, size);
						}
					}
				}
			}
		}
		this.debugStep = 10.0;
		// Draw the last open path; for Band, close and fill it the same way as inside the loop.
		if (this.DrawStyle == LineMarkerStyle.Line || this.DrawStyle == LineMarkerStyle.VariableWidthLine || this.DrawStyle == LineMarkerStyle.ContinuousLine || this.DrawStyle == LineMarkerStyle.StepLine || this.DrawStyle == LineMarkerStyle.Hash)
		{
			if (path != null)
			{
				pen.Color = lastColor;
				graphics.DrawPath(pen, path);
			}
		}
		else if (this.DrawStyle == LineMarkerStyle.Band && path != null)
		{
			this.brush.Color = lastColor;
			lowerPath.Reverse();
			path.AddPath(lowerPath, true);
			graphics.FillPath(this.brush, path);
		}
		pen.Dispose();
		if (path != null)
		{
			path.Dispose();
		}
		if (lowerPath != null)
		{
			lowerPath.Dispose();
		}
		this.debugStep = 11.0;
	}

	/// <summary>
	/// Draws one marker at (x, y) in the current DrawStyle. Filled shapes get an outline only when
	/// DrawOutline is set and the colour is not transparent, while hollow draws just the outline in
	/// linePen. For Square, size is the side; for Dot and Cross, it is the radius or arm length.
	/// </summary>
	private void DrawMarker(Graphics graphics, int x, int y, bool pointDown, Color color, bool hollow, int size)
	{
		int half = size / 2;
		if (this.DrawStyle == LineMarkerStyle.Square)
		{
			if (!hollow)
			{
				this.brush.Color = color;
				graphics.FillRectangle(this.brush, x - half, y - half, size, size);
				if (this.DrawOutline && color != Color.Empty && color.A != 0)
				{
					graphics.DrawRectangle(this.outlinePen, x - half, y - half, size, size);
					return;
				}
			}
			else
			{
				this.linePen.Color = color;
				graphics.DrawRectangle(this.linePen, x - half, y - half, size, size);
			}
			return;
		}
		if (this.DrawStyle == LineMarkerStyle.Dot)
		{
			if (!hollow)
			{
				this.brush.Color = color;
				graphics.FillEllipse(this.brush, x - size, y - size, size * 2, size * 2);
				if (this.DrawOutline && color != Color.Empty && color.A != 0)
				{
					graphics.DrawEllipse(this.outlinePen, x - size, y - size, size * 2, size * 2);
					return;
				}
			}
			else
			{
				this.linePen.Color = color;
				graphics.DrawEllipse(this.linePen, x - size, y - size, size * 2, size * 2);
			}
			return;
		}
		if (this.DrawStyle == LineMarkerStyle.Dash)
		{
			Pen pen = null;
			this.debugStep = 2.3;
			if (this.SourcePlot != null)
			{
				pen = (Pen)this.SourcePlot.Pen.Clone();
			}
			else if (this.outlinePen != null)
			{
				pen = (Pen)this.outlinePen.Clone();
			}
			// Dash spans one bar space rounded up: BarSpace 7 gives halfSpace 4, a line from x-4
			// to x+4.
			int halfSpace = (int)Math.Ceiling(this.chartControl.BarSpace / 2.0);
			pen.Color = color;
			graphics.DrawLine(pen, x - halfSpace, y, x + halfSpace, y);
			pen.Dispose();
			return;
		}
		if (this.DrawStyle == LineMarkerStyle.Cross)
		{
			this.linePen.Color = color;
			// Cross sets linePen to 2 pixels, and that width stays on linePen for later candle
			// outlines and hollow markers.
			this.linePen.Width = 2f;
			graphics.DrawLine(this.linePen, x - size, y, x + size, y);
			graphics.DrawLine(this.linePen, x, y - size, x, y + size);
			return;
		}
		if (this.DrawStyle == LineMarkerStyle.Triangle)
		{
			Point[] points = new Point[3];
			// The apex sits on (x, y) with the base span/2 away: size 5 gives span 11, so the base
			// corners are at x±5, y-5 when pointing down and y+5 when pointing up.
			int span = size * 2 + 1;
			if (pointDown)
			{
				points[0].X = x;
				points[0].Y = y;
				points[1].X = x - span / 2;
				points[1].Y = y - span / 2;
				points[2].X = x + span / 2;
				points[2].Y = y - span / 2;
			}
			else
			{
				points[0].X = x;
				points[0].Y = y;
				points[1].X = x - span / 2;
				points[1].Y = y + span / 2;
				points[2].X = x + span / 2;
				points[2].Y = y + span / 2;
			}
			if (!hollow)
			{
				this.brush.Color = color;
				graphics.FillPolygon(this.brush, points);
				if (this.DrawOutline && color != Color.Empty && color.A != 0)
				{
					graphics.DrawPolygon(this.outlinePen, points);
					return;
				}
			}
			else
			{
				this.linePen.Color = color;
				if (this.DrawOutline && color != Color.Empty && color != Color.Transparent)
				{
					graphics.DrawPolygon(this.linePen, points);
				}
			}
			return;
		}
		if (this.DrawStyle == LineMarkerStyle.Diamond)
		{
			Point[] points = new Point[4];
			// Size 5 pointing down gives tips at y+2 and y-12 and side corners at x±5, y-5.
			int span = size * 2 + 1;
			if (pointDown)
			{
				points[0].X = x;
				points[0].Y = y + 2;
				points[1].X = x - span / 2;
				points[1].Y = y - span / 2;
				points[2].X = x;
				points[2].Y = y - 2 * (span / 2) - 2;
				points[3].X = x + span / 2;
				points[3].Y = y - span / 2;
			}
			else
			{
				points[0].X = x;
				points[0].Y = y - 2;
				points[1].X = x - span / 2;
				points[1].Y = y + span / 2;
				points[2].X = x;
				points[2].Y = y + 2 * (span / 2) + 2;
				points[3].X = x + span / 2;
				points[3].Y = y + span / 2;
			}
			if (!hollow)
			{
				this.brush.Color = color;
				graphics.FillPolygon(this.brush, points);
				if (this.DrawOutline && color != Color.Empty && color.A != 0)
				{
					graphics.DrawPolygon(this.outlinePen, points);
					return;
				}
			}
			else
			{
				this.linePen.Color = color;
				graphics.DrawPolygon(this.linePen, points);
			}
			return;
		}
	}

	public void Log(string format, params object[] args)
	{
		this.Indicator.log(format, args);
	}

	/// <summary>
	/// Keeps the plot's pen and swaps in a transparent one. Until RestorePen runs, DrawPlot clones
	/// that transparent pen too, so bars without a stored colour draw transparent.
	/// </summary>
	public void HidePen()
	{
		if (this.SourcePlot != null)
		{
			this.savedPen = this.SourcePlot.Pen;
			this.SourcePlot.Pen = new Pen(Color.Transparent);
		}
	}

	/// <summary>
	/// Puts back the pen saved by HidePen; does nothing if HidePen never ran with a source plot.
	/// </summary>
	public void RestorePen()
	{
		if (this.SourcePlot != null && this.savedPen != null && this.SourcePlot.Pen != null)
		{
			this.SourcePlot.Pen = this.savedPen;
		}
	}

	/// <summary>
	/// The ARGB-as-double colour series that DrawPlot decodes per bar.
	/// </summary>
	public DataSeries ColorSeries
	{
		get
		{
			return this.colors;
		}
	}

	/// <summary>
	/// Enables per-bar marker sizes; BarWidths stays null until this runs.
	/// </summary>
	internal void CreateBarWidths()
	{
		this.BarWidths = new DataSeries(this.Indicator, MaximumBarsLookBack.Infinite);
	}

	/// <summary>
	/// True only where the series has a value set for that bar.
	/// </summary>
	private bool IsValid(DataSeries series, int index)
	{
		return series.IsValidPlot(index);
	}

	internal PlotHelper.CustomDrawDelegate CustomDraw;

	internal Indicator Indicator;

	private double debugStep = 0.0;

	private ChartControl chartControl;

	/// <summary>
	/// Value index i is drawn at bar i + BarOffset.
	/// </summary>
	internal int BarOffset = 0;

	internal double LastMaxY;

	internal double BaselineValue = 0.0;

	/// <summary>
	/// Line width for line styles and default marker size; CalculateMinMax also adds 2*PenWidth+1
	/// pixels of vertical padding.
	/// </summary>
	internal int PenWidth = 5;

	internal double LastMinY;

	/// <summary>
	/// Bounds from the last Plot call; a zero height turns off padding in CalculateMinMax.
	/// </summary>
	internal Rectangle PlotRectangle;

	/// <summary>
	/// Pixels per unit of marker shift, and part of the vertical padding.
	/// </summary>
	internal int Padding = 5;

	internal bool InvertValues = false;

	private Pen outlinePen = new Pen(Color.Black, 1f);

	/// <summary>
	/// Shared by all bars and recoloured before each use, as is the brush below.
	/// </summary>
	internal Pen linePen = new Pen(Color.Black, 1f);

	private SolidBrush brush = new SolidBrush(Color.Black);

	internal LineMarkerStyle DrawStyle = LineMarkerStyle.Triangle;

	internal DataSeries Values;

	/// <summary>
	/// Second edge for Band and high for OHLC styles; null unless the caller sets it.
	/// </summary>
	internal DataSeries HighValues;

	internal DataSeries LowValues;

	internal DataSeries CloseValues;

	private bool hollow = false;

	internal bool DrawOutline = true;

	internal bool UseSizes = true;

	internal Plot SourcePlot;

	private Pen savedPen;

	private DataSeries colors;

	internal DataSeries Sizes;

	internal DataSeries BarWidths;

	/// <summary>
	/// Gets the series index, the position already shifted by Sizes, and the point-down flag,
	/// colour, hollow flag and size that DrawMarker would get.
	/// </summary>
	internal delegate void CustomDrawDelegate(int index, Graphics graphics, int x, int y, bool pointDown, Color color, bool hollow, int size);
}

/// <summary>
/// Triangle, Square, Dot, Diamond, Dash and Cross are per-bar markers drawn by DrawMarker; Line,
/// VariableWidthLine, ContinuousLine and StepLine build paths; the rest have their own branches in
/// DrawPlot.
/// </summary>
[Serializable]
public enum LineMarkerStyle
{
	Triangle,
	Square,
	Dot,
	Diamond,
	Line,
	VariableWidthLine,
	ContinuousLine,
	StepLine,
	Hash,
	Bar,
	Dash,
	Cross,
	OhlcBar,
	Candlestick,
	Custom,
	Band,
	BottomStrip
}
