/*
 * Draws a chart overlay from objects that other code registers under a numeric ID in static
 * dictionaries. Those objects are shared plot objects, helper drawings, per-bar plot objects,
 * per-bar data-box text and colour series. OnBarUpdate hooks the chart's mouse once a chart
 * exists, then finds or creates the PlotObjects for the ID and applies any back or bar colour set
 * for the current bar. A mouse click records its coordinates, toggles the data box with Ctrl and
 * picks the per-bar objects for the clicked bar. GetMinMaxValues and Plot hand off to these
 * objects, and Plot saves the bounds and price range that the mouse-to-price conversion reads
 * later.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

using NinjaTrader.Data;
using NinjaTrader.Gui.Chart;
#endregion


namespace NinjaTrader.Indicator
{
    /// <summary>
    /// CanvasIndicator, Internal usage
    /// </summary>
    [Description("CanvasIndicator, Internal usage")]
    public class CanvasIndicator : NinjaTrader.Indicator.Indicator
    {

        /// <summary>
        /// Sets up one green plot named Dummy, drawn over the price panel, and keeps it out of the
        /// data box and the plot settings.
        /// </summary>
        protected override void Initialize()
        {
            Name			= "CanvasIndicator";

            Add(new NinjaTrader.Gui.Chart.Plot(Color.Green, "Dummy"));


            CalculateOnBarClose = true;
            Overlay = true;
            DisplayInDataBox = false;
            PlotsConfigurable = false;
        }


        /// <summary>
        /// Guards against attaching the MouseDown handler twice, and tells OnTermination whether it
        /// must detach it.
        /// </summary>
        private bool isMouseDownRegistered = false;
        protected override void OnTermination()
        {
            // The colour series belong to this instance, and the data box and per-bar plot
            // objects to its owner, so a later instance with this ID starts without them.
            backColorDict.Remove(ID);
            barColorDict.Remove(ID);
            dataBoxDataById.Remove(ID);
            barPlotObjectsById.Remove(ID);
            // The other static entries for this ID are removed only when the mouse handler was
            // attached, which needs a chart.
            if (isMouseDownRegistered)
            {

                // Detaching before the static entries go keeps a click from reaching an instance
                // whose objects are gone.
                ChartControl.ChartPanel.MouseDown -= ChartPanel_MouseDown;
                if (plotObjectsById.ContainsKey(ID))
                {
                    plotObjectsById.Remove(ID);
                }
                if (plotHelpersById.ContainsKey(ID))
                {
                    plotHelpersById.Remove(ID);
                }
                // Reset so that, if updates resume, OnBarUpdate attaches the handler again.
                isMouseDownRegistered = false;
            }
        }

        /// <summary>
        /// Holds the CurrentBar of the latest update, and caps the bar index a click can select.
        /// </summary>
        int maxCurrentBar = 0;
        protected override void OnBarUpdate()
        {
            // Bar updates, min/max queries and the shared object lookups for this instance all run
            // under the same lock.
            lock (this)
            {
                maxCurrentBar = this.CurrentBar;
                // The handler is attached on the first update that has a chart, because
                // ChartControl can be null during Initialize.
                if (!isMouseDownRegistered && this.ChartControl != null)
                {
                    this.ChartControl.ChartPanel.MouseDown += ChartPanel_MouseDown;
                    isMouseDownRegistered = true;

                }

                // First reuses PlotObjects already registered for this ID and binds them to this
                // instance and chart. No objects are ever looked up or created while ID is 0.
                if (this.activePlotObjects == null && this.ID != 0)
                {
                    this.activePlotObjects = this.getSelectedPlotObjects();
                    if(this.activePlotObjects!=null)
                    {
                        this.activePlotObjects.Attach(this, this.ChartControl);
                    }
                }

                // Creates and registers a set only when none exists for the ID, so Add cannot meet
                // a duplicate key here.
                if (this.activePlotObjects == null && this.ID != 0)
                {
                    this.activePlotObjects = new PlotObjects(this, this.ChartControl);
                    plotObjectsById.Add(this.ID, this.activePlotObjects);
                    // Counts each time this instance creates a fresh PlotObjects set.
                    this.uiControlVersion++;

                }
                
                if (this.activePlotObjects != null)
                {
                    this.activePlotObjects.SetCurrentBar(this.CurrentBar);
                }

                // Reads the colour stored for the current bar. NaN and 0 are skipped, so a colour
                // whose ARGB value is 0 never applies, and bars without a set colour keep their
                // default.
                if (backColorDict.ContainsKey(ID))
                {
                    var bc = backColorDict[ID][0];
                    if (!double.IsNaN(bc) && bc != 0)
                    {
                        // Rebuilds the colour from the integer that SetBackColor stored from
                        // Color.ToArgb.
                        this.BackColorAll = Color.FromArgb((int)bc);
                    }
                }


                if (barColorDict.ContainsKey(ID))
                {
                    var bc = barColorDict[ID][0];
                    if (!double.IsNaN(bc) && bc != 0)
                    {
                        this.BarColor = Color.FromArgb((int)bc);
                    }
                }
            }
        }

        int currentX;
        int currentY;
        /// <summary>
        /// Saves the click position for Mouse_GetBar and Mouse_GetPrice, then rebuilds the data box
        /// and chooses the per-bar objects for the clicked bar.
        /// </summary>
        void ChartPanel_MouseDown(object sender, MouseEventArgs e)
        {
            currentX = e.X;
            currentY = e.Y;
            bool isCTRLPressed = (Control.ModifierKeys & Keys.Control) == Keys.Control;
            SetDataBoxFlag(isCTRLPressed);

            // Cleared first, so a click on a bar with no entry hides the objects shown for an
            // earlier click.
            plotObjectsDataBoxAtRightMouse = null;
            Dictionary<int, PlotObjects> barPO = null;
            if (barPlotObjectsById.TryGetValue(ID, out barPO))
            {
                var barIdx = Mouse_GetBar();
                log("DBG:Canvas Get Bar {0} {1}", barIdx, maxCurrentBar);
                // A click to the right of the last bar picks the latest one. For example, bar 520
                // with maxCurrentBar 500 gives 500.
                barIdx = Math.Min(maxCurrentBar, barIdx);
                PlotObjects po = null;
                if (barPO.TryGetValue(barIdx, out po))
                {
                    log("DBG:Found databox {0} {1}", barIdx, maxCurrentBar);
                    // Binds the stored per-bar objects to this instance and chart before Plot
                    // draws them.
                    po.Attach(this, this.ChartControl);
                    plotObjectsDataBoxAtRightMouse = po;

                }
                else
                {
                    log("DBG:Not Found databox {0} {1}", barIdx, maxCurrentBar);
                }
            }
        }

        /// <summary>
        /// Both mouse helpers use the coordinates of the last MouseDown, not where the cursor is
        /// now.
        /// </summary>
        public int Mouse_GetBar()
        {
            return GetBar(currentX);
        }
        public double Mouse_GetPrice()
        {
            return GetValueByY(currentY);
        }

        /// <summary>
        /// Maps a pixel row to a price in linear steps, using the bounds and range saved by the
        /// last Plot. Plot bottom gives priceMin. With Y=0, Height=200, priceMin=100 and a range of
        /// 10, y=50 gives 150*10/200+100 = 107.5.
        /// </summary>
        public double GetValueByY(int y)
        {
            return (plotBounds.Y + plotBounds.Height - y) * ChartControl.MaxMinusMin(priceMax, priceMin) / plotBounds.Height + priceMin;
        }


        /// <summary>
        /// Written at the end of each Plot, so they stay at their defaults until the first render.
        /// </summary>
        internal Rectangle plotBounds;
        internal double priceMax;
        internal double priceMin;
        public int GetBar(int x)
        {
            return GetBarIdxByX(x);
        }
        /// <summary>
        /// Per-ID bar colour values are series tied to the bars, so each bar keeps its own colour.
        /// </summary>
        [XmlIgnore]
        private static Dictionary<long, DataSeries> backColorDict = new Dictionary<long, DataSeries>();

        [XmlIgnore]
        private static Dictionary<long, DataSeries> barColorDict = new Dictionary<long, DataSeries>();

        /// <summary>
        /// Starts from the base range and lets the active objects widen it, then every helper
        /// registered for this ID.
        /// </summary>
        public override void GetMinMaxValues(ChartControl chartControl, ref double min, ref double max)
        {
            base.GetMinMaxValues(chartControl, ref min, ref max);


            lock (this)
            {
                try
                {
                    // The base range is kept as it is until OnBarUpdate has found or created plot
                    // objects.
                    if (activePlotObjects == null)
                    {
                        return;
                    }

                    activePlotObjects.GetMinMaxValues(chartControl, ref min, ref max);

                    if (plotHelpersById.ContainsKey(this.ID))
                    {
                        foreach (var item in plotHelpersById[this.ID])
                        {
                            // Helper lists are shared by ID, so each helper is pointed at this
                            // instance before it reports its range.
                            item.Indicator = this;
                            item.GetMinMaxValues(chartControl, ref min, ref max);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Logged, then rethrown so the caller still sees the failure.
                    LogException("GetMinMax", e);
                    throw e;
                }
            }

        }

        /// <summary>
        /// Called on each render pass to update the chart.
        /// </summary>
        public override void Plot(Graphics graphics, Rectangle bounds, double min, double max)
        {
            // Without a chart nothing is drawn, and the saved bounds and range stay as they were.
            if (ChartControl == null)
            {
                return;
            }
            try
            {

                // Draws the shared objects first, then helpers, then the data box, with the
                // clicked bar's objects last, on top.
                if (this.activePlotObjects != null)
                {
                    this.activePlotObjects.Plot(graphics, bounds, min, max);
                }

                if (plotHelpersById.ContainsKey(ID))
                {
                    foreach (var item in plotHelpersById[ID])
                    {
                        item.Plot(graphics, bounds, min, max);
                    }
                }

                if (dataBox != null)
                {
                    dataBox.Plot(graphics, bounds, min, max);
                }
                if (plotObjectsDataBoxAtRightMouse != null)
                {
                    plotObjectsDataBoxAtRightMouse.Plot(graphics, bounds, min, max);
                }
                // Stored after drawing, for GetValueByY to use after this render.
                priceMin = min;
                priceMax = max;
                plotBounds = bounds;
                
            }
            catch (Exception e)
            {
                LogException("plot", e);
                throw e;
            }
        }

        /// <summary>
        /// The PlotObjects set this instance draws, taken from plotObjectsById or created in
        /// OnBarUpdate.
        /// </summary>
        [XmlIgnore]
        internal PlotObjects activePlotObjects;
        /// <summary>
        /// Per-bar objects chosen by the last click, or null when the clicked bar has none.
        /// </summary>
        private PlotObjects plotObjectsDataBoxAtRightMouse;

        /// <summary>
        /// Static so that every instance with the same ID shares one object set and helper list.
        /// </summary>
        [XmlIgnore]
        private static Dictionary<long, PlotObjects> plotObjectsById = new Dictionary<long, PlotObjects>();
        [XmlIgnore]
        private static Dictionary<long, List<PlotHelper>> plotHelpersById = new Dictionary<long, List<PlotHelper>>();
        /// <summary>
        /// Creates the list for this ID on first use, so helpers can be added before any bar
        /// update.
        /// </summary>
        internal void AddItem(PlotHelper obj)
        {
            if (!plotHelpersById.ContainsKey(this.ID))
            {
                plotHelpersById.Add(this.ID, new List<PlotHelper>());
            }
            plotHelpersById[this.ID].Add(obj);
        }
        /// <summary>
        /// Removing from an ID with no list leaves an empty list registered for it.
        /// </summary>
        internal void RemoveItem(PlotHelper obj)
        {
            if (!plotHelpersById.ContainsKey(this.ID))
            {
                plotHelpersById.Add(this.ID, new List<PlotHelper>());
            }
            plotHelpersById[this.ID].Remove(obj);
        }

        /// <summary>
        /// Returns null when no set is registered, and OnBarUpdate then creates one.
        /// </summary>
        private PlotObjects getSelectedPlotObjects()
        {
            if (plotObjectsById.ContainsKey(this.ID))
            {
                return plotObjectsById[this.ID];
            }
            return null;
        }

        /// <summary>
        /// Stores the colour for the current bar in this ID's series, creating the series on first
        /// use. OnBarUpdate applies it.
        /// </summary>
        public void SetBarColor(Color color)
        {
            if (!barColorDict.ContainsKey(this.ID))
            {
                barColorDict.Add(this.ID, new DataSeries(this));
            }
            barColorDict[this.ID].Set(color.ToArgb());
        }

        /// <summary>
        /// Replaces this ID's per-bar data-box text, keyed by bar index. showByDefault sets whether
        /// a click shows the box without Ctrl.
        /// </summary>
        public void SetDataBox(Dictionary<int, Dictionary<string, string>> dataBoxData, bool showByDefault)
        {
            dataBoxDataById[this.ID] = dataBoxData;
            this.showDataBox = showByDefault;
        }

        /// <summary>
        /// Replaces this ID's map from bar index to the objects drawn when that bar is clicked.
        /// </summary>
        public void SetBarPO(Dictionary<int, PlotObjects> barPO)
        {
            barPlotObjectsById[this.ID] = barPO;
        }

        /// <summary>
        /// Works like SetBarColor but fills the series that OnBarUpdate applies as BackColorAll.
        /// </summary>
        public void SetBackColor(Color color)
        {
            if (!backColorDict.ContainsKey(this.ID))
            {
                backColorDict.Add(this.ID, new DataSeries(this));
            }
            backColorDict[this.ID].Set(color.ToArgb());
        }

        /// <summary>
        /// The key for every static dictionary here. While it is 0, OnBarUpdate creates no plot
        /// objects.
        /// </summary>
        [Description("ID")]
        [GridCategory("Parameters")]
        [Gui.Design.DisplayName("ID")]
        public long ID
        {
            get
            {
                return this.idNum;
            }
            set
            {
                this.idNum = value;
            }
        }
        private long idNum = 0;

        public override string ToString()
        {
            return "";
        }


        /// <summary>
        /// Invalidates the bottom panel(where we draw) region and refreshes it.
        /// </summary>
        public void Invalidate()
        {
            // Asks the chart panel to repaint. Without a chart it does nothing.
            if (ChartControl != null)
            {
                ChartControl.ChartPanel.Invalidate();
            }
        }




        /// <summary>
        /// Ctrl-click flips this, and SetDataBox sets it.
        /// </summary>
        internal bool showDataBox = true;
        [XmlIgnore]
        internal int uiControlVersion = 0;


        /// <summary>
        /// Per-ID text shown in the data box: bar index, then row key, then value.
        /// </summary>
        [XmlIgnore]
        internal static Dictionary<long, Dictionary<int, Dictionary<string, string>>> dataBoxDataById
            = new Dictionary<long, Dictionary<int, Dictionary<string, string>>>();

        /// <summary>
        /// Per-ID map from bar index to the objects drawn after a click on that bar.
        /// </summary>
        [XmlIgnore]
        internal static Dictionary<long, Dictionary<int, PlotObjects>> barPlotObjectsById
    = new Dictionary<long, Dictionary<int, PlotObjects>>();

        [XmlIgnore]
        CanvasIndicator.DataBoxPanel dataBox = null;

        /// <summary>
        /// Ctrl flips visibility. While visible, the box is rebuilt from the clicked bar's data,
        /// and a bar with no data hides it.
        /// </summary>
        private void SetDataBoxFlag(bool toggle)
        {
            if (toggle)
            {
                this.showDataBox = !this.showDataBox;
            }
            if (showDataBox)
            {
                Dictionary<int, Dictionary<string, string>> bd = null;
                if (dataBoxDataById.TryGetValue(ID, out bd))
                {
                    var barIdx = Mouse_GetBar();
                    barIdx = Math.Min(this.maxCurrentBar, barIdx);
                    log("DBG:FormatDataBox {0}", barIdx);
                    Dictionary<string, string> barDB = null;
                    if (bd.TryGetValue(barIdx, out barDB))
                    {
                        if (dataBox == null)
                        {
                            dataBox = new DataBoxPanel(this);
                        }
                        // Cleared first, because AddRow uses Dictionary.Add and would throw on a
                        // key already present from an earlier click.
                        dataBox.Reset();
                        foreach (var k in barDB.Keys)
                        {
                            // The "Print@" key is sent to the output window and does not become a
                            // row.
                            if (k == "Print@")
                            {
                                this.Print(barDB[k]);
                            }
                            else
                            {
                                // The key is also used as the label shown for the row.
                                dataBox.AddRow(k, k);
                                dataBox.SetRowValue(k, barDB[k]);
                            }
                        }
                    }
                    else
                    {
                        dataBox = null;
                    }

                }

            }
            else
            {
                dataBox = null;
            }
        }


        /// <summary>
        /// Draws a two-column table of label and value rows. The rows keep the order they were
        /// added in.
        /// </summary>
        internal class DataBoxPanel : global::PlotHelper
        {
            /// <summary>
            /// Its measured width sets the label column. The value column is columnWidthFactor
            /// times as wide.
            /// </summary>
            internal string measureText = "XXXXXXXXXXXXXXXXXXXX";
            internal int columnWidthFactor = 5;

            private System.Drawing.Brush fillBrush;
            internal System.Drawing.StringAlignment labelAlignment = System.Drawing.StringAlignment.Near;
            internal System.Drawing.SolidBrush valueBrush;

            internal System.Drawing.Font rowFont = new System.Drawing.Font("Tahoma", 8);

            private System.Drawing.Pen borderPen = new System.Drawing.Pen(System.Drawing.Color.DarkGray);

            internal int rowHeight = 15;
            internal int topMargin = 12;
            internal int totalHeight = 0;

            private int stringWidth = 0;
            private StringFormat labelFormat = new StringFormat();



            internal Color fillColor = Color.FromKnownColor(KnownColor.ControlLight);
            internal Color defaultTextColor = Color.Black;
            internal DataBoxPanel(NinjaTrader.Indicator.Indicator indicator) : base(indicator, null, null)
            {
            }

            /// <summary>
            /// Rows are looked up by key, and keyOrderList fixes the drawing order.
            /// </summary>
            private Dictionary<string, DataBoxRow> rowsByKey = new Dictionary<string, DataBoxRow>();
            private List<string> keyOrderList = new List<string>();
            internal void Reset()
            {
                rowsByKey.Clear();
                keyOrderList.Clear();
            }


            internal void AddRow(string key, string label, Color textColor)
            {
                keyOrderList.Add(key);
                DataBoxRow item = new DataBoxRow(key, label, textColor);
                rowsByKey.Add(key, item);
            }

            internal void AddRow(string key, string label)
            {
                keyOrderList.Add(key);
                DataBoxRow item = new DataBoxRow(key, label, defaultTextColor);
                rowsByKey.Add(key, item);
            }

            /// <summary>
            /// Updating a key that was never added throws from the dictionary indexer.
            /// </summary>
            internal void UpdateRow(string key, string value, Color textColor)
            {
                DataBoxRow row = rowsByKey[key];
                row.Value = value;
                row.TextColor = textColor;
            }

            internal void SetRowValue(string key, string value)
            {
                DataBoxRow row = rowsByKey[key];
                row.Value = value;
            }

            /// <summary>
            /// Left empty so the data box never changes the chart's price range.
            /// </summary>
            public override void GetMinMaxValues(ChartControl chartControl, ref double min, ref double max)
            {

            }

            public override void Plot(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, double min, double max)
            {

                // Fonts, brushes and sizes are set up on the first draw only, while stringWidth is
                // still 0. totalHeight is not recomputed when rows change later.
                if (stringWidth == 0)
                {
                    var textSize = graphics.MeasureString(measureText, rowFont);
                    rowHeight = (int)textSize.Height;
                    stringWidth = (int)textSize.Width;
                    fillBrush = new System.Drawing.SolidBrush(fillColor);
                    valueBrush = new System.Drawing.SolidBrush(Color.Black);
                    labelFormat.Alignment = System.Drawing.StringAlignment.Far;
                    totalHeight = rowHeight * keyOrderList.Count;
                }
                var left = bounds.X;
                // Anchored at the top-left by default. With stringWidth 120, a factor of 5 and 3
                // rows of 13 pixels, the box is 720 by 39.
                var area = new System.Drawing.Rectangle(left + 2, bounds.Y + this.topMargin, stringWidth * (1 + this.columnWidthFactor), rowHeight * keyOrderList.Count);

                // With Far alignment the box is anchored to the panel bottom instead.
                if (this.labelAlignment == StringAlignment.Far)
                {
                    area = new System.Drawing.Rectangle(left + 2, bounds.Bottom - this.topMargin - rowHeight * keyOrderList.Count, stringWidth * (1 + this.columnWidthFactor), rowHeight * keyOrderList.Count);

                }
                graphics.FillRectangle(this.fillBrush, area);

                var labelCell = new System.Drawing.Rectangle(area.X, area.Y, stringWidth, rowHeight);
                var valueCell = new System.Drawing.Rectangle(area.X + stringWidth, area.Y, stringWidth * this.columnWidthFactor, rowHeight);

                int i = 0;
                foreach (var item in keyOrderList)
                {

                    var row = rowsByKey[item];
                    labelCell.X = area.X;
                    valueCell.X = area.X + stringWidth;

                    labelCell.Y = area.Y + i * rowHeight;
                    valueCell.Y = area.Y + i * rowHeight;


                    graphics.DrawRectangle(this.borderPen, labelCell);
                    graphics.DrawRectangle(this.borderPen, valueCell);

                    // After the borders are drawn, the cells shift by 2 pixels to pad the
                    // right-aligned label and the left-aligned value.
                    labelCell.X = labelCell.X - 2;
                    valueCell.X = valueCell.X + 2;
                    // The shared brush takes each row's own colour before its text is drawn.
                    this.valueBrush.Color = row.TextColor;
                    graphics.DrawString(row.Label, this.rowFont, this.valueBrush, labelCell, this.labelFormat);
                    // A row whose value was never set shows only its label.
                    if (row.Value != null)
                    {
                        graphics.DrawString(row.Value, this.rowFont, this.valueBrush, valueCell);
                    }
                    i++;
                }
            }

            internal class DataBoxRow
            {
                internal string Key;
                internal string Label;
                internal string Value;
                internal Color TextColor;
                internal DataBoxRow(string key, string label, Color textColor)
                {
                    Key = key;
                    Label = label;
                    TextColor = textColor;
                }
            }
        }
    }
}
