/*
 * Keeps a tag-keyed set of chart drawings and paints them onto a chart, turning bar indexes and
 * prices into pixels through an IBarInfo. Each Add method turns a bars-ago offset into an absolute
 * bar index and passes the new object to Register, which links it to this container and replaces
 * any object with the same tag. Before scaling or painting, entry markers are stacked so that
 * labels on the same bar do not overlap. Painting filters objects by the visible bar range and
 * clips each one by its ClipMode. An object's Plot call then creates its pens and brushes once, on
 * first use, and draws it. When recording is on, objects that are replaced or removed are
 * collected in changedObjects.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using NinjaTrader.Gui.Chart;
#endregion

namespace NinjaTrader.Indicator
{
    public class PlotObjects
    {
        /// <summary>
        /// Read by each PlotObject's field initializer when the object is constructed, so changing
        /// it affects only objects created afterwards.
        /// </summary>
        public static ClipMode deafultClipMode = ClipMode.BarsArea;

        /// <summary>
        /// The integer values index the clip rectangle array built in Plot (clip bounds, bars-area
        /// rectangle, clip bounds), so they must stay 0, 1 and 2 in this order.
        /// </summary>
        public enum ClipMode
        {
            ChartArea = 0,
            BarsArea = 1,
            Signal = 2
        }

		/// <summary>
		/// Contract that the container uses for scaling and painting; RefreshBarNo and IsNew are
		/// the only members it lets callers write.
		/// </summary>
		public interface IPO
		{
			int RefreshBarNo { get; set; }
			bool IsNew { get; set; }
			int BarIdx { get; }
			string Tag { get; }
			ClipMode ClipMode { get; }
			void GetMinMaxValues(ChartControl chartControl, ref double min, ref double max);
			void Plot(Graphics graphics, Rectangle bounds, double min, double max);
		}

		/// <summary>
		/// Maps bar indexes and prices to chart pixels. ConvertBarIndex turns a stored index into
		/// the one the chart uses, and the painted-bar properties bound which objects are drawn.
		/// </summary>
		internal interface IBarInfo
		{
			int ConvertBarIndex(int barIdx);
			int NormalizeBar(int barIdx);
			int GetBarX(int barIdx);
			int GetPriceY(double price);

			int LastBarIndexPainted { get; }
            int FirstBarIndexPainted { get; }
		}

		/// <summary>
		/// Marks objects that span from BarIdx to EndBars; the container's visibility tests use
		/// EndBars only when an item implements this.
		/// </summary>
		internal interface IEndBarsObject : IPO
		{
			int EndBars { get; }
		}

		/// <summary>
		/// Base for drawable objects. It stores an absolute bar index and a price (startY);
		/// creation of GDI resources is deferred to Initialize, which runs on first paint.
		/// </summary>
		public abstract class PlotObject : IPO
		{
			string tag;
			int barIdx;
			private bool backFromTheFuture;
			/// <summary>
			/// Price of the anchor point, fed to GetYPos; scaling widens the min/max range by it
			/// unless includeInScale is false.
			/// </summary>
			internal double startY;
			internal Color color;
			/// <summary>
			/// Taken from the static default when the object is constructed.
			/// </summary>
			private ClipMode clipMode = deafultClipMode;
			internal bool includeInScale = true;
			/// <summary>
			/// Starts true. While it stays true, the container does not add this object to
			/// changedObjects when it is replaced or removed.
			/// </summary>
			private bool isNew = true;
			private int refreshBarNo = 0;

			/// <summary>
			/// Copied from the last Plot call, so Initialize and DrawObject overrides can read the
			/// drawing area and the price range.
			/// </summary>
			internal Rectangle bounds;
			internal double plotMin;
			internal double plotMax;
			internal bool initialized;

			/// <summary>
			/// Set by Register. GetXPos and GetYPos dereference it, so an object that was never
			/// registered throws when it is drawn.
			/// </summary>
			internal PlotObjects parent;

			internal PlotObject(string tag, int startBars, double startY, Color color)
			{
				this.tag = tag;
				this.barIdx = startBars;
				this.startY = startY;
				this.color = color;
				this.backFromTheFuture = false;
                this.initialized = false;
			}

			public ClipMode ClipMode
			{
				get { return this.clipMode; }
				set { this.clipMode = value; }
			}

			public string Tag
			{
				get { return this.tag; }
				set { this.tag = value; }
			}

			public int BarIdx
			{
				get { return barIdx; }
				set { barIdx = value; }
			}

			public bool BackFromTheFuture
			{
				get { return this.backFromTheFuture; }
				set { this.backFromTheFuture = value; }
			}

			/// <summary>
			/// Widens the caller's running range by the anchor price. For example, min 10, max 20
			/// and startY 25 give min 10 and max 25.
			/// </summary>
			public virtual void GetMinMaxValues(ChartControl chartControl, ref double min, ref double max)
			{
				if (this.includeInScale)
				{
					min = Math.Min(min, this.startY);
					max = Math.Max(max, this.startY);
				}
			}

			/// <summary>
			/// Runs Initialize at most once per object, so fields it reads (size, shapeType, color,
			/// lineWidth) can be changed freely after construction but before the first paint or
			/// marker adjustment, and later changes do not reshape or recolour it.
			/// </summary>
			internal void EnsureInitialized()
			{
				if(!this.initialized)
				{
					this.Initialize();
					this.initialized = true;
				}
			}

            /// <summary>
            /// Stores bounds and range before initializing because Initialize and DrawObject may
            /// read them; the min and max are kept but not used to position anything here, since
            /// positions come from the parent.
            /// </summary>
            public void Plot(Graphics graphics, Rectangle bounds, double min, double max)
			{
				this.bounds = bounds;
				this.plotMin = min;
				this.plotMax = max;
				this.EnsureInitialized();
				DrawObject(graphics);
			}

			internal virtual void Initialize()
			{}

			/// <summary>
			/// Price to pixel y through the parent container and its IBarInfo.
			/// </summary>
			protected int GetYPos(double price)
			{
                return this.parent.ToYPosition(price);
			}

			/// <summary>
			/// Absolute bar index to pixel x through the parent; int.MaxValue maps to the canvas
			/// right edge.
			/// </summary>
			protected int GetXPos(int barNo)
			{
                return this.parent.ToXPosition(barNo);
			}

			internal abstract void DrawObject(Graphics graphics);

			internal int AdjustForFuture(int barNo)
			{
				if (BackFromTheFuture)
				{
					return barNo;
				}
				else
				{
					return barNo;
				}
			}

			/// <summary>
			/// Pixel x of the start bar.
			/// </summary>
			internal int XPosition
			{
				get
				{
					if (this.BackFromTheFuture)
					{
						return this.GetXPos(AdjustForFuture(this.barIdx));
					}
					else
					{
						return this.GetXPos(this.barIdx);
					}
				}
			}

			internal int YPosition
			{
				get
				{
					return this.GetYPos(this.startY);
				}
			}

			public bool IsNew
			{
				get { return isNew; }
				set { isNew = value; }
			}

			public int RefreshBarNo
			{
				get
				{
					return refreshBarNo;
				}

				set
				{
					refreshBarNo = value;
				}
			}
		}

		/// <summary>
		/// A shape spanning from (BarIdx, startY) to (EndBars, endPrice), drawn with a pen.
		/// </summary>
		internal abstract class BarRangeObject : PlotObject, IEndBarsObject
		{
			int endBars;
			public int EndBars
			{
				get { return this.endBars; }
				set { this.endBars = value; }
			}

			internal DashStyle dashStyle;
			internal float lineWidth;
			internal double endPrice;

			/// <summary>
			/// Builds the pen only when none is set, so a pen assigned directly before the first
			/// paint is kept and its dash style is not overwritten.
			/// </summary>
			internal override void Initialize()
			{
				if(pen == null)
				{
				this.pen = new Pen(this.color, lineWidth);
				this.pen.DashStyle = this.dashStyle;
				}
			}

			internal BarRangeObject(string tag, int startBars, double startY, int endBars, double endY, Color color, DashStyle dashStyle, double width)
				: base(tag, startBars, startY, color)
			{
				this.endBars = endBars;
				this.endPrice = endY;
				this.dashStyle = dashStyle;
				this.lineWidth = (float)width;
			}

			internal Pen pen = null;
			internal int offsetX = 0;

			/// <summary>
			/// Adds the end price on top of the start price, so both corners of the range enter the
			/// scale.
			/// </summary>
			public override void GetMinMaxValues(ChartControl chartControl, ref double min, ref double max)
			{
				if (this.includeInScale)
				{
					base.GetMinMaxValues(chartControl, ref min, ref max);
					min = Math.Min(min, this.endPrice);
					max = Math.Max(max, this.endPrice);
				}
			}

			/// <summary>
			/// Pixel x of the end bar, found the same way as XPosition.
			/// </summary>
			internal int EndX
			{
				get
				{
					if (this.BackFromTheFuture)
					{
						return this.GetXPos(AdjustForFuture(this.EndBars));
					}
					else
					{
						return this.GetXPos(this.EndBars);
					}
				}
			}

			internal int EndY
			{
				get
				{
					return this.GetYPos(this.endPrice);
				}
			}
		}

		/// <summary>
		/// Straight line between the two anchor points, optionally underlaid by a second pen.
		/// </summary>
		internal class LineObject : BarRangeObject
		{
			internal LineObject(string tag, int startBars, double startY, int endBars, double endY, Color color, DashStyle dashStyle, double width)
				: base(tag, startBars, startY, endBars, endY, color, dashStyle, width)
			{
			}

			internal Pen secondaryPen;
			/// <summary>
			/// The clamps below keep very large projected coordinates within a fixed window before
			/// GDI+ draws. A vertical line (same x) has its first y capped at 3000 and its second
			/// raised to at least -1000. A horizontal line (same y) has both x values pulled into
			/// -1000..3000, so an end at x 5000 is drawn at 3000.
			/// </summary>
			internal override void DrawObject(Graphics graphics)
			{
				int ptFirstY = this.YPosition;
				int ptSecondY = this.EndY;

                int ptFirstX = this.XPosition;
                int ptSecondX = this.EndX;
				if (ptFirstX == ptSecondX)
				{
					ptFirstY = Math.Min(3000, ptFirstY);
					ptSecondY = Math.Max(-1000, ptSecondY);
				}

				if (ptFirstY == ptSecondY)
				{
					ptFirstX = Math.Max(-1000, Math.Min(ptFirstX, 3000));
					ptSecondX = Math.Max(-1000, Math.Min(ptSecondX, 3000));
				}

				// The secondary pen is drawn first so the main pen lies on top of it; both use the
				// same offsets.
				if (secondaryPen != null)
				{
					graphics.DrawLine(secondaryPen, ptFirstX + offsetX, ptFirstY + offsetY, ptSecondX + offsetX, ptSecondY + offsetY);
				}
				graphics.DrawLine(this.pen, ptFirstX + offsetX, ptFirstY + offsetY, ptSecondX + offsetX, ptSecondY + offsetY);
			}

			/// <summary>
			/// Pixel shift added to both endpoints' y; offsetX, inherited, does the same for x.
			/// </summary>
			internal int offsetY = 0;
		}

		/// <summary>
		/// Arch-shaped curve that begins and ends at the start price and bends toward the end
		/// price.
		/// </summary>
		internal class BezierObject : BarRangeObject
		{
			internal BezierObject(string tag, int startBars, double startY, int endBars, double endY, Color color, DashStyle dashStyle, double width) : base(tag, startBars, startY, endBars, endY, color, dashStyle, width)
			{
			}

			/// <summary>
			/// Both control points sit at the end price's y, a quarter of the horizontal span in
			/// from each end. For XPosition 100 and EndX 300, conDif is 50, so the controls are at
			/// x 150 and 250, and the curve returns to the start y at x 300.
			/// </summary>
			internal override void DrawObject(Graphics graphics)
			{
				int ptFirstY = this.YPosition;
				int ptSecondY = this.EndY;

                int conDif = (EndX - XPosition) / 4;

                graphics.DrawBezier(pen,
                    XPosition + offsetX , ptFirstY,
                    XPosition + conDif + offsetX, ptSecondY,
                    EndX - conDif + offsetX, ptSecondY,
                    EndX + offsetX, ptFirstY);
			}
		}

		/// <summary>
		/// Range shape with an optional fill. fillAlpha is on a 0–10 scale that Initialize converts
		/// to a 0–255 alpha.
		/// </summary>
		internal abstract class FilledRangeObject : BarRangeObject
		{
			internal Color fillColor;
			internal double fillAlpha;

			internal FilledRangeObject(string tag, int startBars, double startY, int endBars, double endY, Color color, Color fillColor, double fillAlpha) : base(tag, startBars, startY, endBars, endY, color, DashStyle.Solid, 1)
			{
				this.fillColor = fillColor;
				this.fillAlpha = fillAlpha;
			}

			internal SolidBrush fillBrush = null;

            /// <summary>
            /// Alpha is 255 × fillAlpha / 10, truncated and clamped to 0..255. For example, 4 gives
            /// 102, 3 gives 76 (from 76.5) and 12 gives 255. An empty fill colour leaves fillBrush
            /// null, so no fill is drawn.
            /// </summary>
            internal override void Initialize()
            {
                base.Initialize();
                this.fillBrush = null;
                if (this.fillColor != Color.Empty)
                {
                    this.fillBrush = new SolidBrush(Color.FromArgb(Math.Min(255, Math.Max(0, (int)(255 * this.fillAlpha / 10))), this.fillColor));
                }
            }
        }

		internal class EllipseObject : FilledRangeObject
		{
			internal EllipseObject(string tag, int startBars, double startY, int endBars, double endY, Color color, Color fillColor, double fillAlpha)
				: base(tag, startBars, startY, endBars, endY, color, fillColor, fillAlpha)
			{
			}
			/// <summary>
			/// The box is normalised with Min and Abs, so the two corners can be given in any
			/// order. Filling comes before the outline so the outline stays visible; offsetX moves
			/// only x.
			/// </summary>
			internal override void DrawObject(Graphics graphics)
			{
                int ptFirstX = this.XPosition;
                if (fillBrush != null)
				{
                    graphics.FillEllipse(
                                    fillBrush,
                                    Math.Min(ptFirstX, EndX) + offsetX,
                                    Math.Min(this.YPosition, this.EndY),
                                    Math.Abs(EndX - ptFirstX),
                                    Math.Abs(EndY - this.YPosition));
				}
                graphics.DrawEllipse(this.pen,
                                Math.Min(ptFirstX, EndX) + offsetX,
                                Math.Min(this.YPosition, this.EndY),
                                Math.Abs(EndX - ptFirstX),
                                Math.Abs(EndY - this.YPosition));
			}
		}

		internal class RectangleObject : FilledRangeObject
		{
			internal RectangleObject(string tag, int startBars, double startY, int endBars, double endY, Color color, Color fillColor, double fillAlpha)
				: base(tag, startBars, startY, endBars, endY, color, fillColor, fillAlpha)
			{
			}

			/// <summary>
			/// Same corner normalisation as the ellipse: fill first, then the outline over it.
			/// </summary>
			internal override void DrawObject(Graphics graphics)
			{
                int ptFirstX = this.XPosition;
                if (fillBrush != null)
				{
                    graphics.FillRectangle(
                                    fillBrush,
                                    Math.Min(ptFirstX, EndX) + offsetX,
                                    Math.Min(this.YPosition, this.EndY),
                                    Math.Abs(EndX - ptFirstX),
                                    Math.Abs(EndY - this.YPosition));
				}
                graphics.DrawRectangle(this.pen, 
                                Math.Min(ptFirstX, EndX) + offsetX, 
                                Math.Min(this.YPosition, this.EndY), 
                                Math.Abs(EndX - ptFirstX), 
                                Math.Abs(EndY - this.YPosition));
			}
		}

		/// <summary>
		/// Text anchored at one bar and price. It passes its bar and price as both corners, so the
		/// range has zero width and height; the border pen and optional fill frame the measured
		/// text.
		/// </summary>
		internal class TextObject : FilledRangeObject
		{
			internal string text;
			internal Font font;
			internal Color textColor;
			internal StringFormat format;
			internal int verticalOffset;
			internal SolidBrush textBrush;
			internal StringAlignment verticalAlignment;

			/// <summary>
			/// fillAlpha is an int here but uses the same 0–10 scale as FilledRangeObject;
			/// borderColor becomes the pen colour.
			/// </summary>
			internal TextObject(string tag, string text, Font font, StringAlignment alignment, int barIdx, double y, Color textColor, Color borderColor, Color fillColor, int fillAlpha)
				: base(tag, barIdx, y, barIdx, y, borderColor, fillColor, fillAlpha)
			{
				this.text = text;
				this.font = font;
				this.textColor = textColor;
				this.format = new StringFormat();
				this.format.Alignment = alignment;
				this.verticalAlignment = StringAlignment.Center;
				EndBars = barIdx;
				this.endPrice = y;
				this.verticalOffset = 0;
			}

			/// <summary>
			/// Places the text vertically around the anchor's y. With font height 12 and anchor y
			/// 200: Center gives 194, Far gives 186 (plus verticalOffset further up), and Near
			/// gives 201 (plus verticalOffset further down).
			/// </summary>
			private int GetTextY()
			{
				if (this.verticalAlignment == StringAlignment.Center)
				{
					return this.YPosition - (int)(this.font.GetHeight() / 2);
				}
				else if (this.verticalAlignment == StringAlignment.Far)
				{
					return this.YPosition - (int)this.font.GetHeight() - this.verticalOffset - 2;
				}
				else
				{
					return this.YPosition + this.verticalOffset + 1;
				}
			}

			/// <summary>
			/// Returns the text box in pixels. x moves left by the full width (less 1) for Far
			/// alignment, by half the width for Center, and not at all for Near; xPadding is added
			/// to x, and the height is trimmed by one pixel.
			/// </summary>
			internal RectangleF MeasureText(Graphics graphics, ChartControl chartControl)
			{
				SizeF size = graphics.MeasureString(this.text, this.font);
				return new RectangleF(
					this.XPosition + xPadding + (format.Alignment == StringAlignment.Far ? -size.Width + 1 : format.Alignment == StringAlignment.Center ? -size.Width / 2 : 0),
					this.GetTextY(),
					size.Width,
					size.Height - 1);
			}

			internal int xPadding = 0;
			internal int padding = 0;

			/// <summary>
			/// Runs the pen and fill setup of the base class first, then adds the text brush.
			/// </summary>
			internal override void Initialize()
			{
				base.Initialize();
				this.textBrush = new SolidBrush(this.textColor);
			}

			/// <summary>
			/// Fill and border use the measured box grown by padding on every side. The string is
			/// drawn at EndX, which equals XPosition because both bar indexes are the same, and the
			/// StringFormat does the horizontal alignment, so xPadding shifts only the box.
			/// </summary>
			internal override void DrawObject(Graphics graphics)
			{
                RectangleF textBounds = this.MeasureText(graphics, this.parent.chartControl);
                if (this.fillBrush != null)
				{
                    graphics.FillRectangle(this.fillBrush, (int)textBounds.X - padding, (int)textBounds.Y - padding, (int)textBounds.Width + padding * 2, (int)textBounds.Height + padding * 2);
				}

                if (this.pen.Width > 0 && this.pen.Color != Color.Empty)
				{
					graphics.DrawRectangle(this.pen, (int)textBounds.X - padding, (int)textBounds.Y - padding, (int)textBounds.Width + 2 * padding, (int)textBounds.Height + 2 * padding);
				}

				graphics.DrawString(this.text, this.font, this.textBrush, this.EndX, this.GetTextY(), this.format);
			}
		}

		/// <summary>
		/// Text placed in pixels relative to the plot bounds rather than at a bar and price. BarIdx
		/// holds a horizontal pixel offset and startY a vertical pixel offset.
		/// </summary>
		internal class AlignedTextObject : TextObject
		{
			internal StringAlignment horizontalAlignment;
			internal StringAlignment anchorAlignment;

			internal AlignedTextObject(string tag, string text, Font font, StringAlignment alignment, int xOffset, double yOffset, Color textColor, Color borderColor, Color fillColor, int fillAlpha)
				: base(tag, text, font, alignment, xOffset, yOffset, textColor, borderColor, fillColor, fillAlpha)
			{
			}

			internal float fixedWidth = 0;

			/// <summary>
			/// With bounds Left 0, Right 800 and offset 10: Near gives 10, Far gives 790 and Center
			/// gives 410. The Center case adds half the width to the offset without adding
			/// bounds.Left.
			/// </summary>
			internal int GetAnchorX()
			{
				if (this.horizontalAlignment == StringAlignment.Near)
				{
					return this.bounds.Left + this.BarIdx;
				}
				else if (this.horizontalAlignment == StringAlignment.Far)
				{
					return this.bounds.Right - this.BarIdx;		
				}
				else
				{
					return (this.bounds.Right - this.bounds.Left) / 2 + this.BarIdx;
				}
			}

			/// <summary>
			/// Near measures down from the top edge and Far up from the bottom edge; any other
			/// anchor gives y 0.
			/// </summary>
			internal int GetAnchorY()
			{
				if (this.anchorAlignment == StringAlignment.Near)
				{
					return this.bounds.Top + (int)(this.startY);		
				}
				else if (this.anchorAlignment == StringAlignment.Far)
				{
					return this.bounds.Bottom - (int)(this.startY);		
				}
				else
				{
					return 0;
				}
			}

			/// <summary>
			/// AddAlignedText sets verticalAlignment equal to the anchor alignment. With a Far
			/// anchor, the text therefore sits above the bottom edge, and with Near it sits just
			/// below the top edge.
			/// </summary>
			private int GetAlignedTextY()
			{
				if (this.verticalAlignment == StringAlignment.Center)
				{
					return this.GetAnchorY() - (int)(this.font.GetHeight() / 2);
				}
				else if (this.verticalAlignment == StringAlignment.Far)
				{
					return this.GetAnchorY() - (int)this.font.GetHeight() - 2;
				}
				else
				{
					return this.GetAnchorY() + 1;
				}
			}

			/// <summary>
			/// The width is latched on the first measure while fixedWidth is 0. Later, longer text
			/// keeps that first width unless fixedWidth is reset to 0.
			/// </summary>
			internal RectangleF MeasureAlignedText(Graphics graphics, ChartControl chartControl)
			{
				SizeF size = graphics.MeasureString(this.text, this.font);
				if (this.fixedWidth == 0)
				{
					this.fixedWidth = size.Width;
				}
				return new RectangleF(
					this.GetAnchorX(),
					this.GetAlignedTextY(),
					this.fixedWidth,
					size.Height);
			}

			/// <summary>
			/// extOffset moves the box left so that it ends at (Far) or is centred on (Center) the
			/// anchor. sfOffset moves the draw point to the edge the StringFormat aligns against.
			/// For width 100 with Far and Far, the box runs from anchor−100 to the anchor, and the
			/// text is drawn right-aligned at x = anchor.
			/// </summary>
			internal override void DrawObject(Graphics graphics)
			{
				RectangleF textBounds = this.MeasureAlignedText(graphics, this.parent.chartControl);
				
				float sfOffset = this.format.Alignment == StringAlignment.Far ? textBounds.Width : this.format.Alignment == StringAlignment.Center ? textBounds.Width/2 : 0;
				float extOffset = this.horizontalAlignment == StringAlignment.Far ? -textBounds.Width : this.horizontalAlignment == StringAlignment.Center ? -textBounds.Width/2 : 0;
				if (this.fillBrush != null)
				{
					graphics.FillRectangle(this.fillBrush, (int)(textBounds.X + extOffset), (int)textBounds.Y, (int)textBounds.Width, (int)textBounds.Height);
				}

				if (this.pen.Width > 0 && this.pen.Color != Color.Empty)
				{
					graphics.DrawRectangle(this.pen, (int)(textBounds.X + extOffset), (int)textBounds.Y, (int)textBounds.Width, (int)textBounds.Height);
				}
				
				graphics.DrawString(this.text, this.font, this.textBrush, textBounds.X + sfOffset + extOffset, GetAlignedTextY(), this.format);
			}
		}

		/// <summary>
		/// Point marker with an optional label. points holds a polygon relative to the anchor, and
		/// stackOffset pushes the marker away from other markers on the same bar.
		/// </summary>
		internal abstract class ChartMarker : PlotObject
		{
			internal Point[] points;

			internal string text;
			internal bool isAbove;
			internal SolidBrush fillBrush;
			internal Pen outlinePen;
			internal SolidBrush textBrush;

			/// <summary>
			/// Pixel distance between the marker anchor and its label. It starts equal to size, and
			/// ArrowMarker.Initialize resets it per shape.
			/// </summary>
			internal int labelOffset;

			/// <summary>
			/// Label rectangle from the last paint; later markers in the same paint pass test
			/// against it to avoid overlapping labels.
			/// </summary>
			internal Rectangle labelBounds;
			internal string extraText;
			internal Bitmap icon;
			internal int size = 7;
			internal bool isOutlineOnly = false;
			internal Font font = new Font("Arial", 8);
			internal StringFormat format = new StringFormat();
			internal int stackOffset = 0;
			internal int xOffset = 0;
			internal int textPadding = 0;
			internal bool drawBorder = true;

			internal ChartMarker(string tag, int barIdx, double y, Color color, string text, bool isAbove)
				: base(tag, barIdx, y, color)
			{
				this.text = text;
				this.isAbove = isAbove;
				this.textBrush = new SolidBrush(Color.Black);
				this.labelOffset = this.size;
			}

			/// <summary>
			/// Creates the outline pen and fill brush from color here rather than in the
			/// constructor, so a colour set after Register (as the coloured and sized entry helpers
			/// do) still takes effect.
			/// </summary>
			internal override void Initialize()
			{
				base.Initialize();
				this.format.Alignment = StringAlignment.Center;
				this.outlinePen = new Pen(this.color, 2);
				this.fillBrush = new SolidBrush(this.color);
			}

			/// <summary>
			/// Screen y grows downward. With isAbove, the marker moves down by 4 + textPadding +
			/// stackOffset and the label sits labelOffset below it; otherwise both move up.
			/// </summary>
			internal override void DrawObject(Graphics graphics)
			{
				SmoothingMode smoothingMode = graphics.SmoothingMode;
                graphics.SmoothingMode = SmoothingMode.None;
				int markerOffsetY;
				int textOffsetY;
				if (this.isAbove)
				{
					markerOffsetY = 4 + this.textPadding + this.stackOffset;
					textOffsetY = this.labelOffset;
				}
				else
				{
					// Below-side labels are lifted by their full height so the last line ends
					// above the marker. With labelOffset 21, font height 12 and two lines,
					// textOffsetY is −21 − 24 − 2 = −47. The height is truncated to int before it
					// is multiplied by the line count.
					markerOffsetY = -(4 + this.textPadding) - this.stackOffset;
					int lineCount = 1;
					if (this.text != null)
					{	
						string[] lines = this.text.Split('\n');
						lineCount = lines.Length;
					}
					textOffsetY = -this.labelOffset - (int)this.font.GetHeight() * lineCount - 2;
				}
				int x = this.XPosition + this.xOffset;
				int y = this.YPosition + markerOffsetY;
				// Labels are tested against every label already drawn in this paint (drawnLabels
				// is cleared at the start of each container Plot). On any intersection, y steps 5
				// px further away and the test restarts. Since the marker uses the same y, it
				// moves along with its label.
				if (this.text != null)
				{
					SizeF textSize = graphics.MeasureString(this.text, this.font, new PointF(0, 0), this.format);
					bool overlapping = true;
					while (overlapping)
					{
						overlapping = false;
                        this.labelBounds = new Rectangle((int)(x - textSize.Width / 2) - 2, y + textOffsetY - 2, (int)textSize.Width + 4, (int)textSize.Height + 4);
						foreach (ChartMarker other in this.parent.drawnLabels)
						{
							if (other.labelBounds.IntersectsWith(this.labelBounds))
							{
								if (this.isAbove)
								{
									y += 5;
								}
								else
								{
									y -= 5;
								}
								overlapping = true;
								break;
							}
						}
					}

					graphics.DrawString(this.text, this.font, this.textBrush, x, y + textOffsetY, this.format);

					this.parent.drawnLabels.Add(this);
				}

				// The polygon is shifted to screen coordinates in place and shifted back after
				// drawing, so the shared array keeps anchor-relative points between paints; the
				// two loops must stay paired.
				if (this.icon == null)
				{
					if (this.points != null)
					{
						for (int i = 0; i < this.points.Length; i++)
						{
							this.points[i].Offset(x, y);
						}
						if (this.isOutlineOnly == false)
						{
							graphics.FillPolygon(this.fillBrush, this.points);
							if (this.drawBorder == true)
							{
								graphics.DrawPolygon(Pens.Black, this.points);
							}
						}
						else
						{
							graphics.DrawPolygon(this.outlinePen, this.points);
						}
						for (int i = 0; i < this.points.Length; i++)
						{
							this.points[i].Offset(-x, -y);
						}
					}
				}
				else
				{
					// Icons are drawn as a square of twice size, centred on x, below the anchor
					// for isAbove and above it otherwise.
					graphics.DrawImage(this.icon, x - this.size, y + (this.isAbove ? 0 : -this.size * 2), this.size * 2, this.size * 2);
				}
				graphics.SmoothingMode = smoothingMode;
			}

			/// <summary>
			/// Space one stacked marker takes: labelOffset + 4, plus the font height + 2 when there
			/// is a label. With labelOffset 21 and font height 12 this gives 39.
			/// </summary>
			internal int GetLabelHeight()
			{
                int height = this.labelOffset + 4;
                if (this.text != null)
                {
                    height += (int)this.font.GetHeight() + 2;
                }
                return height;
			}

			/// <summary>
			/// Applies only when both markers share a bar and a side. The offset becomes the
			/// other's offset plus the other's height. Calling it in turn for every earlier marker
			/// leaves the value from the last matching one: three stacked markers of height 39 get
			/// 0, 39 and 78.
			/// </summary>
			internal void StackAfter(ChartMarker other)
			{
				if (this.BarIdx != other.BarIdx)
				{
					return;
				}
				if (this.isAbove != other.isAbove)
				{
					return;
				}
				this.stackOffset = other.stackOffset + other.GetLabelHeight();
			}
		}

		/// <summary>
		/// Marker whose polygon is chosen by shapeType in Initialize; a non-NaN price also gets a
		/// dot drawn at that price.
		/// </summary>
		internal class ArrowMarker : ChartMarker
		{
			internal double price;
			internal int shapeType = 1;

			internal ArrowMarker(string tag, int barIdx, double y, double price, Color color, string text, bool isAbove)
				: base(tag, barIdx, y, color, text, isAbove)
			{
				this.price = price;
			}

			/// <summary>
			/// labelOffset starts at 3 × size, and half is floor(size/2), so size 7 gives half 3.
			/// Each branch builds the polygon for one shapeType, mirrored in y by isAbove; some
			/// branches also set their own labelOffset. Shape 0 draws no polygon and no label gap,
			/// and any value without a branch keeps the points already set.
			/// </summary>
			internal override void Initialize()
			{
				base.Initialize();
				this.labelOffset = 3 * this.size;
				int half = (int)Math.Floor(this.size / 2d);
				if (this.shapeType == 0)
				{
					this.points = null;
					this.labelOffset = 0;
				}
				else if (this.shapeType == 1)
				{
					if (this.isAbove)
					{
						this.points = new Point[]
                        {
                        new Point(0, 0),
                        new Point(this.size, this.size),
                        new Point(half,this.size),
                        new Point(half,2 * this.size),
                        new Point(-half,2 * this.size),
                        new Point(-half,this.size),
                        new Point(-this.size, this.size),
                        new Point(0, 0)
                        };
					}
					else
					{
						this.points = new Point[]
                        {
                        new Point(-half,-2 * this.size),
                        new Point(half,-2 * this.size),
                        new Point(half,-this.size),
                        new Point(this.size,-this.size),
                        new Point(0, 0),
                        new Point(-this.size, -this.size),
                        new Point(-half,-this.size),
                        new Point(-half,-2 * this.size)
                        };
					}
				}
				else if (this.shapeType == 7)
				{
					if (!this.isAbove)
					{
						this.points = new Point[]
                    {
                        new Point(0, 0),
                        new Point(this.size, this.size),
                        new Point(half,this.size),
                        new Point(half,2 * this.size),
                        new Point(-half,2 * this.size),
                        new Point(-half,this.size),
                        new Point(-this.size, this.size),
                        new Point(0, 0)
                    };
					}
					else
					{
						this.points = new Point[]
                    {
                        new Point(-half,-2 * this.size),
                        new Point(half,-2 * this.size),
                        new Point(half,-this.size),
                        new Point(this.size,-this.size),
                        new Point(0, 0),
                        new Point(-this.size, -this.size),
                        new Point(-half,-this.size),
                        new Point(-half,-2 * this.size)
                    };
					}
				}
				else if (this.shapeType == 2)
				{
					if (this.isAbove)
					{
						this.points = new Point[]
                        {
                        new Point(0, 0),
                        new Point(-this.size, this.size),
                        new Point(this.size, this.size)
                        };
					}
					else
					{
						this.points = new Point[]
                        {
                        new Point(0, 0),
                        new Point(-this.size, -this.size),
                        new Point(this.size, -this.size)
                        };
					}
					this.labelOffset = this.size;
				}
				else if (this.shapeType == 6)
				{
					if (this.isAbove)
					{
						this.points = new Point[]
                            {
                            new Point(0, this.size),
                            new Point(-this.size, 0),
                            new Point(this.size, 0)
                            };
					}
					else
					{
						this.points = new Point[]
                            {
                            new Point(0, -this.size),
                            new Point(-this.size, 0),
                            new Point(this.size, 0)
                            };
					}
					this.labelOffset = this.size;
				}
				else if (this.shapeType == 3)
				{
					if (this.isAbove)
					{
						this.points = new Point[]
                        {
                        new Point(0, 0),
                        new Point(-this.size, this.size),
                        new Point(0, this.size),
                        new Point(-this.size, 2 * this.size),
                        new Point(this.size, 2 * this.size),
                        new Point(0, this.size),
                        new Point(this.size, this.size)
                        };
					}
					else
					{
						this.points = new Point[]
                        {
                        new Point(0, 0),
                        new Point(-this.size,- this.size),
                        new Point(0, -this.size),
                        new Point(-this.size,- 2 * this.size),
                        new Point(this.size, -2*this.size),
                        new Point(0, -this.size),
                        new Point(this.size, -this.size)
                        };
					}
				}
				else if (this.shapeType == 4)
				{
					if (this.isAbove)
					{
						this.points = new Point[]
                        {
                        new Point(-this.size/2, this.size),
                        new Point(+this.size/2, this.size),
                        new Point(+this.size/2,0),
                        new Point(-this.size/2,0)
                        };
					}
					else
					{
						this.points = new Point[]
                        {
                        new Point(-this.size/2, 0),
                        new Point(+this.size/2, 0),
                        new Point(+this.size/2, -this.size),
                        new Point(-this.size/2, -this.size)
                        };
					}
					this.labelOffset = this.size * 2;
				}
				else if (this.shapeType == 5)
				{
					this.points = new Point[]
                        {
                        new Point(0, this.size),
                        new Point(-this.size, 0),
                        new Point(0, -this.size),
                        new Point(this.size,0)
                        };
					this.labelOffset = this.size * 2;
				}
				else if (this.shapeType == 8)
				{
					if (this.isAbove)
					{
						this.points = new Point[]
                    {
                        new Point(0, 0),
                        new Point(this.size, this.size),
                        new Point(half,this.size),
                        new Point(half,4 * this.size),
                        new Point(-half,4 * this.size),
                        new Point(-half,this.size),
                        new Point(-this.size, this.size),
                        new Point(0, 0)
                    };
					}
					else
					{
						this.points = new Point[]
                    {
                        new Point(-half,-4 * this.size),
                        new Point(half,-4 * this.size),
                        new Point(half,-this.size),
                        new Point(this.size,-this.size),
                        new Point(0, 0),
                        new Point(-this.size, -this.size),
                        new Point(-half,-this.size),
                        new Point(-half,-2 * this.size)
                    };
					}
				}
			}

			/// <summary>
			/// The dot is 6 px across, centred on the price's y and the marker's x, and uses the
			/// label's black brush.
			/// </summary>
			internal override void DrawObject(Graphics graphics)
			{
				base.DrawObject(graphics);
				if (!Double.IsNaN(this.price))
				{
					graphics.FillEllipse(this.textBrush, this.XPosition + this.xOffset - 3, this.GetYPos(this.price) - 3, 6, 6);
				}
			}
		}

		/// <summary>
		/// Entry arrow: blue for long and red for short, with isAbove equal to isLong.
		/// </summary>
		internal class EntryMarker : ArrowMarker
		{
			internal EntryMarker(string tag, string text, int barIdx, double y, double price, bool isLong)
				: base(tag, barIdx, y, price, isLong ? Color.Blue : Color.Red, text, isLong)
			{
			}
		}

		/// <summary>
		/// Exit arrow, always black, with isAbove equal to isLong.
		/// </summary>
		internal class ExitMarker : ArrowMarker
		{
			internal ExitMarker(string tag, string text, int barIdx, double y, double price, bool isLong)
				: base(tag, barIdx, y, price, Color.Black, text, isLong)
			{
			}
		}

		/// <summary>
		/// Horizontal stroke two pixels wide covering one bar at a single price.
		/// </summary>
		internal class ShortLineObject : LineObject
		{
			internal ShortLineObject(string tag, int barIdx, double y, Color color)
				: base(tag, barIdx, y, barIdx+1, y, color, DashStyle.Solid, 2)
			{
			}

			/// <summary>
			/// barWidth is half the distance between the neighbouring bars, i.e. one bar spacing.
			/// If x(b−1) is 80, x(b+1) is 120, XPosition is 100 and EndX is 120, barWidth is 20 and
			/// the stroke runs from 90 to 110, centred on the bar.
			/// </summary>
			internal override void DrawObject(Graphics graphics)
			{
				int barWidth = (this.GetXPos(this.BarIdx+1) - this.GetXPos(this.BarIdx-1)) / 2;
				graphics.DrawLine(this.pen, this.XPosition - barWidth / 2, this.YPosition + this.offsetY, this.EndX - barWidth / 2, this.YPosition + this.offsetY);
			}
		}

		/// <summary>
		/// size is the diameter; the circle is centred on the anchor and moved down by textPadding,
		/// and it ignores stackOffset.
		/// </summary>
		internal class CircleMarker : ChartMarker
		{
            internal CircleMarker(string tag, int barIdx, double y, Color color)
				: base(tag, barIdx, y, color, null, false)
			{
			}

			internal override void DrawObject(Graphics graphics)
			{
				if (this.isOutlineOnly)
				{
					graphics.DrawEllipse(this.outlinePen, this.XPosition - this.size / 2, this.YPosition - this.size / 2 + this.textPadding, this.size, this.size);
				}
				else
				{
					graphics.FillEllipse(this.fillBrush, this.XPosition - this.size / 2, this.YPosition - this.size / 2 + this.textPadding, this.size, this.size);
					if (this.drawBorder == true)
					{
						graphics.DrawEllipse(Pens.Black, this.XPosition - this.size / 2, this.YPosition - this.size / 2 + this.textPadding, this.size, this.size);
					}
				}
			}
		}

		internal class SquareMarker : ChartMarker
		{
            internal SquareMarker(string tag, int barIdx, double y, Color color)
				: base(tag, barIdx, y, color, null, false)
			{
			}

			/// <summary>
			/// Smoothing is switched off while drawing because the container sets AntiAlias for the
			/// pass; the caller's mode is restored afterwards.
			/// </summary>
			internal override void DrawObject(Graphics graphics)
			{
				SmoothingMode smoothingMode = graphics.SmoothingMode;
                graphics.SmoothingMode = SmoothingMode.None;

                graphics.FillRectangle(this.fillBrush, this.XPosition - this.size / 2, this.YPosition - this.size / 2, this.size, this.size);
				if (this.drawBorder == true)
				{
					graphics.DrawRectangle(Pens.Black, this.XPosition - this.size / 2, this.YPosition - this.size / 2, this.size, this.size);
				}
				graphics.SmoothingMode = smoothingMode;
			}
		}

		/// <summary>
		/// Supplies only a polygon and is drawn by ChartMarker.DrawObject. With no text and isAbove
		/// false, it sits 4 + textPadding + stackOffset pixels above its price.
		/// </summary>
		internal class DiamondMarker : ChartMarker
		{
            internal DiamondMarker(string tag, int barIdx, double y, Color color)
				: base(tag, barIdx, y, color, null, false)
			{
			}

			internal override void Initialize()
			{
				base.Initialize();
				this.points = new Point[]
				{
				new Point(0, size),
				new Point(-this.size, 0),
				new Point(0, -this.size),
				new Point(this.size, 0),
				};
			}
		}

		internal class TriangleMarker : ChartMarker
		{
			internal bool isLong;
			internal TriangleMarker(string tag, int barIdx, double y, Color color, string text, bool isLong)
				: base(tag, barIdx, y, color, text, isLong)
			{
				this.isLong = isLong;
			}

			/// <summary>
			/// A long triangle points up with its tip at the anchor. When not above, it shifts up
			/// by size so its base lies on the anchor. A short triangle points down and, when
			/// above, shifts down by size.
			/// </summary>
			internal override void Initialize()
			{
				base.Initialize();
				if (this.isLong == true)
				{
					this.points = new Point[]
                    {
					new Point(0, 0),
					new Point(-this.size, this.size),
					new Point(this.size, this.size)
					};
					if (this.isAbove == false)
					{
						for (int i = 0; i < points.Length; i++)
						{
                            this.points[i].Offset(0, -this.size);
						}
					}
				}
				else
				{
					this.points = new Point[]
                    {
					new Point(0, 0),
					new Point(-this.size, -this.size),
					new Point(this.size, -this.size)
					};
					if (this.isAbove == true)
					{
						for (int i = 0; i < this.points.Length; i++)
						{
							this.points[i].Offset(0, this.size);
						}
					}
				}
			}
		}

		/// <summary>
		/// Object with no drawing that carries a payload. Its fixed tag makes each new registration
		/// replace the previous one.
		/// </summary>
		internal class PlayObject : PlotObject
		{
			internal string payload;
			internal PlayObject(string payload) : base("PLAY", 0, 0, Color.Empty)
			{
				this.payload = payload;
			}
			internal override void DrawObject(Graphics graphics)
			{
			}
		}

		/// <summary>
		/// Object with no drawing that holds alert text and colours. Like PlayObject, it has a
		/// fixed tag, so only the latest registration is kept.
		/// </summary>
		internal class AlertObject : PlotObject
		{
			internal string title;
			internal Color fillColor;
			internal Color textColor;
			internal string message;
			public AlertObject(string title, Color fillColor, Color textColor, string message)
				: base("ALERT", 0, 0, Color.Empty)
			{
				this.title = title;
				this.fillColor = fillColor;
				this.textColor = textColor;
				this.message = message;
			}

			internal override void DrawObject(Graphics graphics)
			{
			}
		}

		/// <summary>
		/// IBarInfo backed by an indicator's chart control and primary bar series. Index conversion
		/// is the identity here; the methods are virtual so subclasses can remap them.
		/// </summary>
		internal class IndicatorBarInfo : IBarInfo
		{
			internal Indicator indicator;
			
			internal IndicatorBarInfo(Indicator indicator)
			{
				this.indicator = indicator;
			}

			public virtual int ConvertBarIndex(int barIdx)
			{
				return barIdx;
			}

			public virtual int NormalizeBar(int barIdx)
			{
				return barIdx;
			}

			/// <summary>
			/// When the chart has more than one bar series and the index lies beyond the last bar
			/// of the primary series, the position is extrapolated by reflecting about that last
			/// bar. With Count 100 and barIdx 103, the mirror index is 95 and the result is
			/// 2·x(103) − x(95).
			/// </summary>
			public int GetBarX(int barIdx)
			{
				int x = this.indicator.ChartControl.GetXByBarIdx(this.indicator.BarsArray[0], barIdx);
				if (this.indicator.ChartControl.BarsArray.Length > 1 && barIdx >= this.indicator.BarsArray[0].Count)
				{
					int mirroredX = this.indicator.ChartControl.GetXByBarIdx(this.indicator.BarsArray[0], (this.indicator.BarsArray[0].Count - 1) * 2 - barIdx);
					x = x * 2 - mirroredX;
				}
				return x;
			}

			/// <summary>
			/// Any exception from the chart's price-to-y conversion becomes y 0.
			/// </summary>
			public int GetPriceY(double price)
			{
				try
				{
					return this.indicator.ChartControl.GetYByValue(this.indicator, price);
				}
				catch (Exception)
				{
					return 0;
				}
			}

            public int LastBarIndexPainted
            {
                get { return indicator.LastBarIndexPainted; }
            }

            public int FirstBarIndexPainted
            {
                get { return indicator.FirstBarIndexPainted; }
            }
		}

        /// <summary>
        /// Current mapping from bars and prices to pixels; the constructors and Attach replace it.
        /// </summary>
        internal IBarInfo barInfo;
        internal IEnumerator<string> tagEnumerator;
        internal List<string> pendingTags;
        internal ChartControl chartControl;

        internal bool GetRecording()
        {
            return this.savePO;
        }

        /// <summary>
        /// The recording collections are created the first time recording is turned on and kept
        /// when it is turned off, so changedObjects is non-null whenever savePO is true.
        /// </summary>
        internal void SetRecording(bool value)
        {
            this.savePO = value;
            if (this.savePO && this.changedObjects == null)
            {
                this.changedObjects = new List<IPO>();
                this.recordedById = new Dictionary<long, IPO>();
                this.idMap = new Dictionary<long, long>();
            }
        }

        public int CurrentBar
        {
            get
            {
                return this.currentBar;
            }
        }

        /// <summary>
        /// All bars-ago conversions in the Add methods are relative to this value, so it must be
        /// set before objects are added for a bar.
        /// </summary>
        internal void SetCurrentBar(int bar)
        {
            this.currentBar = bar;
            if (this.savePO)
            {
                this.pendingRefreshBar = 0;
                this.tagEnumerator = null;
            }
        }

		/// <summary>
		/// Number of bars beyond the last painted bar within which an object's start still counts
		/// as visible in Plot.
		/// </summary>
		public int MaxBarRight = 30;
        internal Dictionary<string, IPO> plotObjectsByTag = new Dictionary<string, IPO>();
        /// <summary>
        /// Entry markers only, kept sorted by BarIdx by Register; this is the list AdjustMarkers
        /// stacks.
        /// </summary>
        List<IPO> iposList = new List<IPO>();
		bool adjustOrder = true;
        private int currentBar = -1;
        /// <summary>
        /// Labels already placed during the current paint pass; Plot clears it and
        /// ChartMarker.DrawObject adds to it.
        /// </summary>
        internal List<ChartMarker> drawnLabels = new List<ChartMarker>();
        private bool savePO = false;
        internal int pendingRefreshBar = -1;
        internal List<IPO> changedObjects = null;
        internal Dictionary<long, IPO> recordedById = null;
        internal Dictionary<long, long> idMap = null;
		/// <summary>
		/// Another container whose entry markers are stacked together with these, listed ahead of
		/// them.
		/// </summary>
		public PlotObjects AdditionalAdjustable = null;

        internal PlotObjects(Indicator ind, ChartControl chartControl)
        {
            this.barInfo = new IndicatorBarInfo(ind);
            this.chartControl = chartControl;
        }

        /// <summary>
        /// Rebinds an existing container to another indicator and chart without touching its
        /// objects.
        /// </summary>
        internal void Attach(Indicator indicator, ChartControl chartControl)
        {
            this.barInfo = new IndicatorBarInfo(indicator);
            this.chartControl = chartControl;
        }

        internal PlotObjects(IBarInfo barInfo, ChartControl chartControl)
        {
            this.barInfo = barInfo;
            this.chartControl = chartControl;
        }

        /// <summary>
        /// Matching tags are collected first because removing from the dictionary while enumerating
        /// its keys would throw InvalidOperationException.
        /// </summary>
        internal void RemoveByPrefix(string prefix)
        {
            List<string> tags = new List<string>();
            foreach (string tag in plotObjectsByTag.Keys)
            {
                if (tag.StartsWith(prefix))
                {
                    tags.Add(tag);
                }
            }
            foreach (string tag in tags)
            {
                this.RemoveByTag(tag);
            }
        }

        /// <summary>
        /// When recording, every object is recorded regardless of its IsNew flag, unlike
        /// RemoveByTag and Register.
        /// </summary>
        internal void ClearObjects()
		{
			if (savePO == true)
			{
				changedObjects.AddRange(this.plotObjectsByTag.Values);
			}
            this.plotObjectsByTag.Clear();
            this.iposList.Clear();
        }

        /// <summary>
        /// An unknown tag is ignored. The object also leaves the entry-marker list, and it is
        /// recorded only if it is no longer new.
        /// </summary>
        internal void RemoveByTag(string tag)
        {
			if (plotObjectsByTag.ContainsKey(tag) == true)
			{
				IPO removed = plotObjectsByTag[tag];
				this.plotObjectsByTag.Remove(tag);
				this.iposList.Remove(removed);
				if (savePO == true && !removed.IsNew)
				{
					changedObjects.Add(removed);
				}
			}
        }

        internal IPO GetByTag(string tag)
        {
            if (this.plotObjectsByTag.ContainsKey(tag))
            {
                return this.plotObjectsByTag[tag];
            }
            return null;
        }

        /// <summary>
        /// int.MaxValue passes through as a marker for the right edge of the canvas. Otherwise,
        /// with currentBar 500, barsAgo 3 gives bar 497, and a negative barsAgo gives a bar to the
        /// right of the current one.
        /// </summary>
        internal virtual int ToBarIndex(int barsAgo)
        {
            if (barsAgo == int.MaxValue)
            {
                return barsAgo;
            }
            return this.currentBar - barsAgo;
        }

        internal LineObject AddLine(string tag, int startBarsAgo, double startY, int endBarsAgo, double endY, Color color)
        {
            return this.AddLineWithStyle(tag, startBarsAgo, startY, endBarsAgo, endY, color, DashStyle.Solid, 1);
        }

        /// <summary>
        /// Only the pen's colour, dash style and width are copied; the pen object itself is not
        /// kept.
        /// </summary>
        internal LineObject AddLine(string tag, int startBarsAgo, double startY, int endBarsAgo, double endY, Pen pen)
        {
            return this.AddLineWithStyle(tag, startBarsAgo, startY, endBarsAgo, endY, pen.Color, pen.DashStyle, pen.Width);
        }

        internal LineObject AddLineWithStyle(string tag, int startBarsAgo, double startY, int endBarsAgo, double endY, Color color, DashStyle dashStyle, double width)
        {
            LineObject line = new LineObject(tag, this.ToBarIndex(startBarsAgo), startY, this.ToBarIndex(endBarsAgo), endY, color, dashStyle, width);
            this.Register(line);
            return line;
        }

        internal BezierObject AddBezier(string tag, int startBarsAgo, double startY, int endBarsAgo, double endY, Color color, DashStyle dashStyle, double width)
        {
            BezierObject bezier = new BezierObject(tag, this.ToBarIndex(startBarsAgo), startY, this.ToBarIndex(endBarsAgo), endY, color, dashStyle, width);
            this.Register(bezier);
            return bezier;
        }

        /// <summary>
        /// Outline only: an empty fill colour leaves the fill brush null.
        /// </summary>
        internal RectangleObject AddRectangle(string tag, int startBarsAgo, double startY, int endBarsAgo, double endY, Color color)
        {
            return this.AddFilledRectangle(tag, startBarsAgo, startY, endBarsAgo, endY, color, Color.Empty, 0);
        }

        internal RectangleObject AddFilledRectangle(string tag, int startBarsAgo, double startY, int endBarsAgo, double endY, Color color, Color fillColor, double fillAlpha)
        {
            RectangleObject rectangle = new RectangleObject(tag, this.ToBarIndex(startBarsAgo), startY, this.ToBarIndex(endBarsAgo), endY, color, fillColor, fillAlpha);
            this.Register(rectangle);
            return rectangle;
        }

        internal EllipseObject AddEllipse(string tag, int startBarsAgo, double startY, int endBarsAgo, double endY, Color color, Color fillColor, double fillAlpha)
        {
            EllipseObject ellipse = new EllipseObject(tag, this.ToBarIndex(startBarsAgo), startY, this.ToBarIndex(endBarsAgo), endY, color, fillColor, fillAlpha);
            this.Register(ellipse);
            return ellipse;
        }

        /// <summary>
        /// Creates a new 8-point Arial font for every call, centred, with no border and no fill.
        /// </summary>
        internal TextObject AddText(string tag, string text, int barsAgo, double y, Color color)
        {
            return this.AddTextWithFont(tag, text, barsAgo, y, color, new Font("Arial", 8), StringAlignment.Center, Color.Empty, Color.Empty, 0);
        }

        internal TextObject AddTextWithFont(string tag, string text, int barsAgo, double y, Color color, Font font, StringAlignment alignment, Color borderColor, Color fillColor, int fillAlpha)
        {
            TextObject textObject = new TextObject(tag, text, font, alignment, this.ToBarIndex(barsAgo), y, color, borderColor, fillColor, fillAlpha);
            this.Register(textObject);
            return textObject;
        }

        /// <summary>
        /// Both offsets are pixels measured from the plot bounds (see AlignedTextObject), not a bar
        /// and a price.
        /// </summary>
        internal AlignedTextObject AddAlignedText(string tag, string text, int xOffset, double yOffset, Color color, Font font, StringAlignment alignment, StringAlignment horizontalAlignment, StringAlignment anchorAlignment, Color borderColor, Color fillColor, int fillAlpha)
        {
            AlignedTextObject textObject = new AlignedTextObject(tag, text, font, alignment, xOffset, yOffset, color, borderColor, fillColor, fillAlpha);
            textObject.horizontalAlignment = horizontalAlignment;
            textObject.anchorAlignment = anchorAlignment;
            textObject.verticalAlignment = anchorAlignment;
            // The offsets are pixels, not a bar and a price, so they take no part in scaling.
            textObject.includeInScale = false;
            Register(textObject);
            return textObject;
        }

        internal ChartMarker AddSquareMarker(string tag, int barsAgo, double y, Color color)
        {
            SquareMarker marker = new SquareMarker(tag, this.ToBarIndex(barsAgo), y, color);
            this.Register(marker);
            return marker;
        }

        internal DiamondMarker AddDiamondMarker(string tag, int barsAgo, double y, Color color)
        {
            DiamondMarker marker = new DiamondMarker(tag, this.ToBarIndex(barsAgo), y, color);
            this.Register(marker);
            return marker;
        }

        internal CircleMarker AddCircleMarker(string tag, int barsAgo, double y, Color color)
        {
            CircleMarker marker = new CircleMarker(tag, this.ToBarIndex(barsAgo), y, color);
            this.Register(marker);
            return marker;
        }

        internal ShortLineObject AddShortLine(string tag, int barsAgo, double y, Color color)
        {
            ShortLineObject line = new ShortLineObject(tag, this.ToBarIndex(barsAgo), y, color);
            this.Register(line);
            return line;
        }

        internal ChartMarker AddTriangleMarker(string tag, int barsAgo, double y, Color color, string text, bool isLong)
        {
            ChartMarker marker = new TriangleMarker(tag, this.ToBarIndex(barsAgo), y, color, text, isLong);
            this.Register(marker);
            return marker;
        }

        /// <summary>
        /// The tag combines the current bar and the side, so one long and one short entry can exist
        /// per bar, and adding the same side again on that bar replaces the earlier one.
        /// </summary>
        internal ArrowMarker AddEntry(string text, int barsAgo, double price, bool isLong, double high, double low)
        {
            return this.AddEntryArrow("ENTRY:" + this.currentBar.ToString() + (isLong ? "L" : "S"), text, barsAgo, price, isLong, high, low);
        }

        internal ArrowMarker AddEntryArrow(string tag, string text, int barsAgo, double price, bool isLong, double high, double low)
        {
            // Entries anchor at the low for longs and the high for shorts, with isAbove equal to
            // isLong. Exits (AddExitArrow) use the opposite extreme.
            ArrowMarker marker = new EntryMarker(tag, text, this.ToBarIndex(barsAgo), isLong ? low : high, price, isLong);
            this.Register(marker);
            return marker;
        }

        /// <summary>
        /// The colour is assigned after Register; this still takes effect because pens and brushes
        /// are created in Initialize on first use.
        /// </summary>
        internal ArrowMarker AddColoredEntryArrow(string tag, string text, int barsAgo, double price, bool isLong, double high, double low, Color longColor, Color shortColor)
        {
            ArrowMarker marker = new EntryMarker(tag, text, this.ToBarIndex(barsAgo), isLong ? low : high, price, isLong);
            this.Register(marker);
            marker.color = isLong ? longColor : shortColor;
            return marker;
        }

        /// <summary>
        /// The size is assigned after Register for the same reason: ArrowMarker.Initialize reads it
        /// later, when it builds the polygon.
        /// </summary>
        internal ArrowMarker AddSizedEntryArrow(string tag, string text, int barsAgo, double price, bool isLong, double high, double low, Color longColor, Color shortColor, int size)
        {
            ArrowMarker marker = new EntryMarker(tag, text, this.ToBarIndex(barsAgo), isLong ? low : high, price, isLong);
            this.Register(marker);
            marker.color = isLong ? longColor : shortColor;
            marker.size = size;
            return marker;
        }

        /// <summary>
        /// Removes every tag that starts with the current bar's entry prefix, covering both the L
        /// and S variants.
        /// </summary>
        public void RemoveEntry()
        {
            this.RemoveByPrefix("ENTRY:" + this.currentBar.ToString());
        }

        /// <summary>
        /// The exit tag has no side suffix, so a later exit on the same bar replaces the earlier
        /// one whatever its side.
        /// </summary>
        internal ArrowMarker AddExit(string text, int barsAgo, double price, bool isLong, double high, double low)
        {
            return this.AddExitArrow("EXIT:" + this.currentBar.ToString(), text, barsAgo, price, isLong, high, low);
        }

        internal ArrowMarker AddExitArrow(string tag, string text, int barsAgo, double price, bool isLong, double high, double low)
        {
            ArrowMarker marker = new ExitMarker(tag, text, this.ToBarIndex(barsAgo), isLong ? high : low, price, isLong);
            this.Register(marker);
            return marker;
        }

        /// <summary>
        /// Applies only to registered tags. The object is recorded once when it is not yet new, and
        /// then flagged new, so a repeated call does not record it again.
        /// </summary>
        internal void MarkChanged(IPO plotObject)
        {
			if (this.plotObjectsByTag.ContainsKey(plotObject.Tag) == true)
			{
				if (savePO == true && !plotObject.IsNew)
				{
					changedObjects.Add(plotObject);
				}
				plotObject.IsNew = true;
			}
        }

        /// <summary>
        /// An existing object with the same tag is swapped out in place and removed from the entry
        /// list. It goes into changedObjects only when recording is on and it is no longer new.
        /// </summary>
        internal void Register(IPO plotObject)
        {
			if (plotObject is PlotObject)
			{
				(plotObject as PlotObject).parent = this;
			}

            if (this.plotObjectsByTag.ContainsKey(plotObject.Tag))
            {
				IPO replaced = this.plotObjectsByTag[plotObject.Tag];
                this.plotObjectsByTag[plotObject.Tag] = plotObject;
				this.iposList.Remove(replaced);

				if (savePO == true && !replaced.IsNew)
				{
					changedObjects.Add(replaced);
				}
			}
            else
            {
                this.plotObjectsByTag.Add(plotObject.Tag, plotObject);
            }
            // Entry markers are insertion-sorted by BarIdx, placed after the last entry whose bar
            // is less than or equal to the new one, so entries on the same bar keep their
            // registration order. For bars [3, 5, 8], a new 6 goes to index 2, giving [3, 5, 6,
            // 8], and a new 1 goes to index 0.
            if (plotObject is EntryMarker)
            {
                this.adjustOrder = true;
				bool breaked = false;
				if ((this.iposList.Count == 0) || (this.iposList[this.iposList.Count - 1].BarIdx <= plotObject.BarIdx))
				{
				    this.iposList.Add(plotObject);
				}
				else
				{
					int index = this.iposList.Count - 2;
					for (; index >= 0; index--)
					{
						if (this.iposList[index].BarIdx <= plotObject.BarIdx)
						{
							breaked = true;
							break;
						}
					}
					if (breaked)
					{
						this.iposList.Insert(index + 1, plotObject);
					}
					else
					{
						this.iposList.Insert(0, plotObject);
					}
				}
            }
        }

		/// <summary>
		/// The chart's last painted bar plus the right margin counted in whole bars, rounded up. A
		/// 25 px margin with a 10 px bar space adds 3.
		/// </summary>
		private int LastBarPainted
		{
			get
			{
                return this.chartControl.LastBarPainted + (int)System.Math.Ceiling( ((double)chartControl.BarMarginRight)/chartControl.BarSpace);
			}
		}

		/// <summary>
		/// The combined list puts the other container's markers first, so these are stacked after
		/// them. Each marker is reset to offset 0 and then tested against every earlier one; only
		/// entry markers are in these lists, so the cast to ChartMarker applies to each element.
		/// </summary>
		public void AdjustMarkers()
		{
            bool adjOrder = adjustOrder;
            List<IPO> ipoList = iposList;
            if (AdditionalAdjustable != null)
            {
                adjOrder = adjOrder || AdditionalAdjustable.adjustOrder;
                ipoList = new List<IPO>();
                ipoList.AddRange(AdditionalAdjustable.iposList);
                ipoList.AddRange(iposList);
            }

			if (adjOrder == true)
			{
				for (int i = 0; i < ipoList.Count; i++)
				{
					ChartMarker marker = ipoList[i] as ChartMarker;
					marker.stackOffset = 0;
					marker.EnsureInitialized();
					for (int j = 0; j < i; j++)
					{
						ChartMarker previous = ipoList[j] as ChartMarker;
						marker.StackAfter(previous);
					}
				}
				adjOrder = false;
			}
		}

		/// <summary>
		/// Markers are stacked first so that they are initialized before scaling. An item is
		/// skipped only when both its span and its start miss the painted bars. A line from bar 10
		/// to bar 200 with bars 50–150 painted still counts, because its end is at least 50 and its
		/// start is before the last painted bar.
		/// </summary>
		public virtual void GetMinMaxValues(ChartControl chartControl, ref double min, ref double max)
		{
			this.AdjustMarkers();

            foreach (IPO item in this.plotObjectsByTag.Values)
            {
                bool endOutside = !(item is IEndBarsObject) || chartControl.FirstBarPainted > (item as IEndBarsObject).EndBars || this.LastBarPainted < barInfo.ConvertBarIndex(item.BarIdx);
                if (endOutside && (item == null || chartControl.FirstBarPainted > barInfo.ConvertBarIndex(item.BarIdx) || chartControl.LastBarPainted < barInfo.ConvertBarIndex(item.BarIdx)))
                {
                    continue;
                }
                item.GetMinMaxValues(chartControl, ref min, ref max);
            }
		}

		/// <summary>
		/// The caller's clip and smoothing mode are saved and restored even when an
		/// InvalidOperationException, such as from the dictionary being changed during enumeration,
		/// cuts the pass short; objects not yet drawn are then skipped for this paint.
		/// </summary>
		internal virtual void Plot(Graphics graphics, Rectangle bounds, double min, double max)
        {
            RectangleF clipBounds = graphics.ClipBounds;
			SmoothingMode smoothingMode = graphics.SmoothingMode;

            try
            {
				this.AdjustMarkers();

                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                drawnLabels.Clear();

                // Right edge of the bars area: the x of the last painted bar plus half a bar
                // space. BarsArea objects are clipped there, while ChartArea and Signal objects
                // use the full clip bounds.
                int maxX = this.ToXPosition(barInfo.NormalizeBar(barInfo.LastBarIndexPainted)) + this.chartControl.BarSpace/2;
                RectangleF rect = new RectangleF(clipBounds.Left, clipBounds.Top, Math.Min(clipBounds.Width, maxX - clipBounds.Left), clipBounds.Height);
                RectangleF[] arRectangleF = { clipBounds, rect, clipBounds };
                
                foreach (IPO item in this.plotObjectsByTag.Values)
                {
                    int _1stBar = item.BarIdx;
                    int _2ndBar = _1stBar;
                    if (item is IEndBarsObject)
                    {
                        _2ndBar = (item as IEndBarsObject).EndBars;
                    }
                    int firstBar = Math.Min(_1stBar, _2ndBar);
                    int lastBar = Math.Max(_1stBar, _2ndBar);
                    PlotObject plotObject = null;
                    if (item is PlotObject)
                    {
                        plotObject = item as PlotObject;
                    }

                    bool rangeOutside = !(item is IEndBarsObject)
                        || barInfo.FirstBarIndexPainted > barInfo.ConvertBarIndex(lastBar)
                        || ((plotObject == null || !plotObject.BackFromTheFuture || this.LastBarPainted < plotObject.AdjustForFuture(firstBar))
                            && ((plotObject != null && plotObject.BackFromTheFuture) || barInfo.LastBarIndexPainted < barInfo.ConvertBarIndex(firstBar)));
                    bool startOutside = item == null
                        || barInfo.FirstBarIndexPainted > barInfo.ConvertBarIndex(firstBar)
                        || barInfo.LastBarIndexPainted + this.MaxBarRight < barInfo.ConvertBarIndex(firstBar);

                    // An object is drawn unless both its span and its start (allowing MaxBarRight
                    // bars to the right) miss the painted bars. Aligned text, which is positioned
                    // in pixels, and objects starting at int.MaxValue are always drawn. Signal
                    // objects are further limited to bars that have already been painted.
                    if (!(rangeOutside && startOutside) || item is AlignedTextObject || firstBar == int.MaxValue)
                    {
                        graphics.SetClip(arRectangleF[(int)item.ClipMode]);
                        if (item.ClipMode != ClipMode.Signal || barInfo.ConvertBarIndex(item.BarIdx) <= barInfo.LastBarIndexPainted)
                        {
                            item.Plot(graphics, bounds, min, max);
                        }
                    }
                }
            }
			catch (System.InvalidOperationException)
			{
			}

			graphics.SetClip(clipBounds); 
			graphics.SmoothingMode = smoothingMode;
		}

		internal virtual int ToYPosition(double price)
		{
			return this.barInfo.GetPriceY(price);
		}

        /// <summary>
        /// int.MaxValue is the right-edge marker from ToBarIndex and maps straight to the canvas
        /// right edge; other values go through the IBarInfo conversion first.
        /// </summary>
        internal virtual int ToXPosition(int barNo)
        {
            int xPos;
            if (barNo == int.MaxValue)
            {
                xPos = this.chartControl.CanvasRight;
            }
            else
            {
                int barNoOld = this.barInfo.ConvertBarIndex(barNo);
                xPos = this.barInfo.GetBarX(barNoOld);
            }
            return xPos;
        }

		/// <summary>
		/// Order record that implements IPO but has no drawing and adds nothing to the scale. Its
		/// tag is the id as text, and IsNew starts false, so the container records it on removal or
		/// replacement unless IsNew is set.
		/// </summary>
		public class POOrderChanges : IPO
		{
			private string tag;
			internal int barIdx;
			internal int endBars;
			internal int orderIndex;
			private int quantity;
			private int filledQuantity;
			private double limitPrice;
			private double stopPrice;
			private string orderName;
			private double averagePrice;
			private double targetPrice;
			private int orderType;
            private int id;
			private bool isNew;
			private int refreshBarNo = 0;

			internal int GetQuantity()
			{
				return this.quantity;
			}

			internal void SetQuantity(int value)
			{
				this.quantity = value;
			}

			internal int GetFilledQuantity()
			{
				return this.filledQuantity;
			}

			internal void SetFilledQuantity(int value)
			{
				this.filledQuantity = value;
			}

			internal double GetLimitPrice()
			{
				return this.limitPrice;
			}

			internal void SetLimitPrice(double value)
			{
				this.limitPrice = value;
			}

			internal double GetStopPrice()
			{
				return this.stopPrice;
			}

			internal void SetStopPrice(double value)
			{
				this.stopPrice = value;
			}

			internal string GetOrderName()
			{
				return this.orderName;
			}

			internal void SetOrderName(string value)
			{
				this.orderName = value;
			}

			internal double GetAveragePrice()
			{
				return this.averagePrice;
			}

			internal void SetAveragePrice(double value)
			{
				this.averagePrice = value;
			}

			internal double GetTargetPrice()
			{
				return this.targetPrice;
			}

			internal void SetTargetPrice(double value)
			{
				this.targetPrice = value;
			}

			internal int GetOrderType()
			{
				return this.orderType;
			}

			internal void SetOrderType(int value)
			{
				this.orderType = value;
			}

			/// <summary>
			/// The tag is fixed here; setting Id later leaves the tag unchanged.
			/// </summary>
			internal POOrderChanges(int id)
			{
				this.tag = id.ToString();
				this.Id = id;
			}

			public int Id
			{
                get { return this.id; }
                set { this.id = value; }
            }

			public bool IsNew
			{
				get
				{
					return this.isNew;
				}

				set
				{
					this.isNew = value;
				}
			}

			public int BarIdx
			{
				get
				{
					return this.barIdx;
				}
			}

			public int EndBars
			{
				get
				{
					return this.endBars;
				}
			}

			public string Tag
			{
				get
				{
					return this.tag;
				}
			}

			/// <summary>
			/// Always ChartArea, so if drawn it would use the full clip bounds.
			/// </summary>
			public ClipMode ClipMode
			{
				get
				{
					return ClipMode.ChartArea;
				}
			}

			public int RefreshBarNo
			{
				get
				{
					return this.refreshBarNo;
				}

				set
				{
					this.refreshBarNo = value;
				}
			}

			public string EntryAdditionalInfo
			{
				get; set;
			}

			public void GetMinMaxValues(ChartControl chartControl, ref double min, ref double max)
			{
			}

			public void Plot(Graphics graphics, Rectangle bounds, double min, double max)
			{
			}

			public string ExitFrom
			{
				get; set;
			}
		}
    }
}
