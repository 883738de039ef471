#region Using declarations
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Design;
#endregion

// This namespace holds all chart styles in this folder and is required. Do not change it.
namespace NinjaTrader.Gui.Chart
{
	/// <summary>
	/// Line on close chart style
	/// </summary>
	public class LineOnCloseStyle : ChartStyle
	{
		private static bool registered;

		/// <summary>
		/// Clone style parameters
		/// </summary>
		/// <returns>chart style</returns>
		public override object Clone()
		{
			return new LineOnCloseStyle
			{
				BarWidth  = base.BarWidth,
				Pen = NinjaTrader.Gui.Globals.Clone(base.Pen),
				DownColor = DownColor,
				UpColor = UpColor,
			};
		}

		public override string DisplayName
		{
			get { return ("Line on Close");}
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
		}

		/// <summary>
		/// Obtain bar paint width based on a bar width
		/// used in determining chart width
		/// </summary>
		/// <param name="barWidth">bar bounds</param>
		/// <returns>paint (total) width</returns>
		public override int GetBarPaintWidth(int barWidth)
		{
			// Paint width is the pen width plus a margin of 2 + barWidth on each side. For
			// example, a 1-pixel pen with barWidth 3 gives 1 + 2*(2+3) = 11.
			return (int)(base.Pen.Width + 2 * (2 + barWidth));
		}

		/// <summary>
		/// Obtain properties filtered
		/// </summary>
		/// <param name="propertyDescriptor">base property descriptor</param>
		/// <param name="chartStyle">base chart style</param>
		/// <param name="attributes">atributes</param>
		/// <returns>chart properties collection</returns>
		public override PropertyDescriptorCollection GetProperties(PropertyDescriptor propertyDescriptor, ChartStyle chartStyle, Attribute[] attributes)
		{
			// retrieve the full list of supported properties from the base class
			PropertyDescriptorCollection propertyDescriptorCollection = base.GetProperties(propertyDescriptor, chartStyle, attributes);

			// remove downcolor, pen, and pen2, since we don't need it or won't use it
			propertyDescriptorCollection.Remove(propertyDescriptorCollection.Find("DownColor", true));
			propertyDescriptorCollection.Remove(propertyDescriptorCollection.Find("Pen", true));
			propertyDescriptorCollection.Remove(propertyDescriptorCollection.Find("Pen2", true));

			// rename some properties for our purposes so we can repurpose them for this chart style
			NinjaTrader.Gui.Design.DisplayNameAttribute.SetDisplayName(propertyDescriptorCollection, "BarWidthUI", "\r\r\r\rLine width");
			// UpColor becomes the single line colour. PaintBars never reads DownColor, which is
			// why it is hidden above.
			NinjaTrader.Gui.Design.DisplayNameAttribute.SetDisplayName(propertyDescriptorCollection, "UpColor", "\r\r\rColor");

			return propertyDescriptorCollection;
		}

		/// <summary>
		/// Indicates whether the line color is transparent.
		/// </summary>
		public override bool IsTransparent
		{
			// The line is drawn only in UpColor, so a transparent UpColor means nothing visible is
			// painted.
			get
			{ return UpColor == Color.Transparent; }
		}

		public LineOnCloseStyle() : base(ChartStyleType.LineOnClose)
		{
			UpColor = Color.Black;
		}

		/// <summary>
		/// Chart style bar painter
		/// </summary>
		/// <param name="chartControl">chart control</param>
		/// <param name="graphics">graphics</param>
		/// <param name="bars">bars</param>
		/// <param name="panelIdx">panel index</param>
		/// <param name="fromIdx">starting bar index</param>
		/// <param name="toIdx">ending bar index</param>
		/// <param name="bounds">painting bounds</param>
		/// <param name="max">max value</param>
		/// <param name="min">min value</param>
		public override void PaintBars(ChartControl chartControl, Graphics graphics, Bars bars, int panelIdx, int fromIdx, int toIdx, Rectangle bounds, double max, double min)
		{
			// At least two bars are needed, because DrawLines requires two points to make a
			// segment.
			if (fromIdx < toIdx)
			{
				// The width comes from BarWidthUI on the style attached to the bars' data, which
				// the property grid shows as "Line width".
				Pen pen = new Pen(UpColor, bars.BarsData.ChartStyle.BarWidthUI);
				ArrayList arrayListLine = new ArrayList();

				// The range grows by one bar on each side where such a bar exists. This lets the
				// line continue to the neighbouring closes instead of stopping at the first and
				// last visible bar.
				if (fromIdx > 0) fromIdx--;
				if (toIdx < bars.Count-1) toIdx++;

				for (int idx = fromIdx; idx <= toIdx; idx++)
				{
					// calculate the x and y pixel values for the bar index
					int xIdx = chartControl.GetXByBarIdx(bars, idx);
					Point p;
					p = new Point(xIdx, chartControl.GetYByValue(bars, bars.GetClose(idx)));
					arrayListLine.Add(p);
				}
				if (arrayListLine.Count != 0)
				{
					// save the smoothing mode
					SmoothingMode originaSmoothingMode = graphics.SmoothingMode;
					// Antialiasing applies to this line only. The caller's smoothing mode is put
					// back afterwards, so other painting on the same Graphics is unaffected.
					graphics.SmoothingMode = SmoothingMode.AntiAlias;
					graphics.DrawLines(pen, (Point[])arrayListLine.ToArray(typeof(Point)));
					// restore the smoothing mode
					graphics.SmoothingMode = originaSmoothingMode;
				}
				pen.Dispose();
			}
		}

		// static constructor which will run once the first time this class is referenced
		static LineOnCloseStyle()
		{
            // ChartStyle.Register will make the chart style loadable in the UI
			// chart styles must be registered to be loadable by the application and available in the UI
            registered = ChartStyle.Register(new LineOnCloseStyle());
		}
	}
}
