/*
 * Draws a position's fills as arrow markers on a chart through PlotObjects. Each pending limit,
 * stop or stop-limit order's price, and the average entry price, is drawn as a short line segment
 * for each bar. Lines are keyed by price and name in currentBarLines. When the next bar starts,
 * that dictionary becomes previousBarLines, and a key found there has its existing line extended
 * instead of getting a new one, so an unchanged price forms one continuous line. OnOrderUpdate
 * keeps activeOrders in step with order states, OnExecution queues labelled fill markers as
 * DrawStops does, and Redraw draws both.
 */
using NinjaTrader.Cbi;
using NinjaTrader.Indicator;

using Final;
using System;
using System.Collections.Generic;

namespace NinjaTrader.Strategy
{
    public class DrawStops2 : DrawStopBase
    {
        private static Logger logger = new Logger("DrawStops", "DrawStops", "DrawStops");

        private double entryPrice;
        private double barHigh;
        private double barLow;
        private double prevBarHigh;
        private double prevBarLow;

        private int barNumber = 0;

        private string exitReason = "";
        private string exitName = "EOD";
        private List<DrawStopSpec> executions = new List<DrawStopSpec>();
        /// <summary>
        /// Null before the first bar, and whenever the bar before the current one was skipped, so
        /// no line can be extended.
        /// </summary>
        private Dictionary<string, PlotObjects.ShortLineObject> previousBarLines = null;
        private Dictionary<string, PlotObjects.ShortLineObject> currentBarLines = new Dictionary<string, PlotObjects.ShortLineObject>();
        private MarketPosition lastExecutionPosition = MarketPosition.Flat;
        private List<string> executionLines = new List<string>();
        private int lastExecutionBar = 0;
        /// <summary>
        /// The chart bar at the latest pending-order update. It is protected so derived classes can
        /// read it.
        /// </summary>
        protected int orderSubmitIndex = 0;

        /// <summary>
        /// Orders keyed by OrderId that are currently accepted, working or part filled.
        /// </summary>
        private Dictionary<string, IOrder> activeOrders = new Dictionary<string, IOrder>();

        internal DrawStops2(PlotObjects po)
        {
            PlotObjects = po;
        }

        internal override void SetExitName(string name)
        {
            exitName = name;
        }

        internal override void ProcessBar(double high, double low, IPosition pos, int CurrentBar)
        {
            if (barNumber != CurrentBar)
            {
                // Init data in a new bar
                prevBarHigh = barHigh;
                prevBarLow = barLow;

                // Called before barNumber is updated, because StartNewBar compares the old bar
                // number with the new one.
                StartNewBar(CurrentBar);
            }

            //Store the data of the most recent bar
            barHigh = high;
            barLow = low;
            barNumber = CurrentBar;
            entryPrice = pos.AvgPrice;

            if (pos.MarketPosition != MarketPosition.Flat && ShowEntryLine)
            {
                // The key is the average price followed by "E". A changed average price starts a
                // new line, while the same price on the next bar extends the old one.
                var key = pos.AvgPrice + "E";
                // Each price gets at most one entry line per bar.
                if (!currentBarLines.ContainsKey(key))
                {
                    if (previousBarLines != null && previousBarLines.TryGetValue(key, out var entryPriceLine))
                    {
                        // The previous bar's line has its end moved to CurrentBar + 1 and is
                        // passed to MarkChanged, instead of a new object being added.
                        entryPriceLine.EndBars = PlotObjects.CurrentBar + 1;
                        PlotObjects.MarkChanged(entryPriceLine);
                    }
                    else
                    {
                        // The line's name is the bar number followed by "AvgPrice", and its pen
                        // then comes from EntryPen.
                        entryPriceLine = PlotObjects.AddShortLine(CurrentBar + "AvgPrice", 0, pos.AvgPrice, System.Drawing.Color.Orange);
                        entryPriceLine.pen = EntryPen;
                    }

                    // Registered for this bar, so later calls in the bar skip it and the next bar
                    // can extend it.
                    currentBarLines.Add(key, entryPriceLine);
                }
            }

            Redraw(false);
        }

        private void StartNewBar(int newBar)
        {
            if (this.barNumber != newBar)
            {
                // Only consecutive bars carry lines forward. Moving from bar 7 to bar 8 makes bar
                // 7's lines the previous set, while a jump from 7 to 9 drops them, so those prices
                // start new lines.
                if (this.barNumber == newBar - 1)
                {
                    this.previousBarLines = this.currentBarLines;
                }
                else
                {
                    this.previousBarLines = null;
                }

                // A new dictionary is created instead of clearing the old one, because the old one
                // may now be previousBarLines. When it is empty and nothing was carried forward,
                // it is reused.
                if (this.currentBarLines.Count > 0 || this.previousBarLines != null)
                {
                    this.currentBarLines = new Dictionary<string, PlotObjects.ShortLineObject>();
                }
            }
        }

        internal override void OnOrderUpdate(IOrder order)
        {
            var state = order.OrderState;
            // Market orders and orders of unknown type are never tracked.
            if (order.OrderType != OrderType.Market && order.OrderType != OrderType.Unknown)
            {
                if (state == OrderState.Accepted || state == OrderState.PartFilled || state == OrderState.Working)
                {
                    // Pending states add or replace the order by id.
                    activeOrders[order.OrderId] = order;
                    orderSubmitIndex = PlotObjects.CurrentBar;
                } else if (state == OrderState.Cancelled || state == OrderState.Rejected || state == OrderState.PendingCancel || state == OrderState.Filled || state == OrderState.Unknown)
                {
                    if (activeOrders.ContainsKey(order.OrderId))
                    {
                        activeOrders.Remove(order.OrderId);
                    }
                }
            }
           
            Redraw(false);
        }

        internal override void OnExecution(IExecution execution)
        {
            DrawStopSpec item = null;
            // Label stacking, naming and colouring match DrawStops.OnExecution, and the two give
            // the same label for the same sequence of fills.
            if (this.barNumber != this.lastExecutionBar || this.lastExecutionPosition != execution.MarketPosition)
            {
                this.executionLines.Clear();
                this.lastExecutionBar = this.barNumber;
                this.lastExecutionPosition = execution.MarketPosition;
            }
            string name = execution.Name;
            if (name.Contains(execution.Instrument.FullName))
            {
                name = name.Replace(" " + execution.Instrument.FullName, "");
            }

            // Generic exit names take the name last given to SetExitName, which then resets to
            // "EOD".
            if (name.StartsWith("Buy to cover") || (name.StartsWith("Sell") && !name.StartsWith("Sell short")) || name.StartsWith("Close position"))
            {
                name = this.exitName;
                this.exitName = "EOD";
            }

            string sExecName;

            if (name.StartsWith("Target") ||
                name.StartsWith("Stop") ||
                name.StartsWith("Close") ||
                name.StartsWith("EOD"))
            {
                if (name.StartsWith("Target")) {
                    {
                        exitReason = "Target Hit";
                    }
                }
                else if (name.StartsWith("Stop"))
                {
                    exitReason = "Stop Hit";
                }
                sExecName = string.Format("{0}", name);
            }
            else
            {
                // The format string uses only argument {1}, so this is just the order name.
                sExecName = string.Format("{1}", execution.MarketPosition.ToString(), name);
            }

            // The order name heads the stack only once, and only when AddSignalName is set.
            if (executionLines.Count == 0 && AddSignalName)
            {
                executionLines.Add(sExecName);
            }

            int Quantity = execution.Quantity;
            double Price = execution.Price;
            string fillText = string.Format("{0} @ {1}", Quantity, execution.Instrument.MasterInstrument.FormatPrice(Price));

            executionLines.Add(fillText);

            string label = "";
            if (execution.MarketPosition == MarketPosition.Long)
            {
                foreach (string item2 in executionLines)
                {
                    if (label.Length > 0)
                    {
                        label += "\n";
                    }
                    label += item2;
                }
                item = new DrawStopSpec(barNumber, label, Price, true, PlotObjects.CurrentBar);
            }
            else if (execution.MarketPosition == MarketPosition.Short)
            {
                // Short stacks are reversed so the name line comes last.
                for (int i = executionLines.Count - 1; i >= 0; i--)
                {
                    if (label.Length > 0)
                    {
                        label += "\n";
                    }
                    label += executionLines[i];
                }
                item = new DrawStopSpec(barNumber, label, Price, false, PlotObjects.CurrentBar);
            }
            if (item != null)
            {
                 
                if (name.StartsWith("Target") || name.StartsWith("Profit"))
                {
                    item.Color = System.Drawing.Color.Gold;
                }
                else if (name.StartsWith("EOD"))
                {
                    item.Color = System.Drawing.Color.Gray;
                }
                else if (name.StartsWith("Stop") || name.StartsWith("Close"))
                {
                    item.Color = System.Drawing.Color.Black;
                    item.IsExecuted = false;
                }
                else
                {
                    item.Color = System.Drawing.Color.Blue;
                }
                if (item != null)
                {
                    executions.Add(item);
                }
            }
            Redraw(false);
        }


        internal override void Redraw(bool doClear)
        {
            if (ShowExecutions)
            {
                foreach (var execution in executions)
                {
                    PlotObjects.ArrowMarker marker = null;

                    // A fill on the current bar uses this bar's high and low, and older fills use
                    // the previous bar's.
                    double high = ((PlotObjects.CurrentBar - execution.BarIndex == 0 ? barHigh : prevBarHigh));
                    double low = ((PlotObjects.CurrentBar - execution.BarIndex == 0 ? barLow : prevBarLow));
                    if (execution.IsExecuted)
                    {
                        double tmpHigh = high;
                        high = low;
                        low = tmpHigh;
                    }
                    marker = PlotObjects.AddEntryArrow(
                        execution.Label,
                        this.ShowExecutionText ? execution.Tag : "",
                        PlotObjects.CurrentBar - execution.BarIndex,
                        execution.Price,
                        execution.IsLong,
                        high,
                        low);
                    marker.isOutlineOnly = false;
                    marker.color = execution.Color;
                    marker.size = SignalSize;
                }
            }

            if (doClear)
            {
                executions.Clear();
            }

            // Order lines are drawn after the markers. Orders in activeOrders with other states,
            // such as PartFilled, are kept but not drawn.
            foreach (var order in activeOrders.Values)
            {
                var state = order.OrderState;
                if (state == OrderState.Accepted || state == OrderState.Working) { 
                    var type = order.OrderType;
                    double price;
                    // Limit orders use their limit price and stop or stop-limit orders use their
                    // stop price. Any other type gets NaN and is skipped.
                    if (type == OrderType.Limit)
                    {
                        price = order.LimitPrice;
                    }
                    else if (type == OrderType.StopLimit || type == OrderType.Stop)
                    {
                        price = order.StopPrice;
                    } else
                    {
                        price = double.NaN;
                    }
                    if (!Double.IsNaN(price))
                    {
                        DrawOrderPrice(order, price, doClear);
                    }
                }
            }
        }

        /// <summary>
        /// Pens go by order name: "target" or "profit" uses TargetPen, "stop" uses StopPen, and
        /// anything else uses MarkerPen. A name containing both "profit" and "stop" gets TargetPen.
        /// </summary>
        protected virtual void DrawOrderPrice(IOrder order, double price, bool doClear)
        {
            var pen = MarkerPen;
            var orderName = order.Name.ToLower();
            if (orderName.Contains("target") || orderName.Contains("profit"))
            {
                pen = TargetPen;
            } else if (orderName.Contains("stop"))
            {
                pen = StopPen;
            }

            // With doClear set, shift is -1 and barIndex becomes CurrentBar + 1.
            int shift = (doClear ? -1 : 0);
            var barIndex = PlotObjects.CurrentBar - shift;
            // The key joins the price text and the order name, so a price of 100.5 with the name
            // "Stop" gives "100.5Stop", and a moved order gets a new key.
            var key = price + order.Name;
            if (!currentBarLines.ContainsKey(key))
            {
                // A key drawn on the immediately preceding bar has its line's EndBars set to
                // barIndex + 2 and is marked changed, instead of a second line being added.
                if (previousBarLines != null && previousBarLines.TryGetValue(key, out var line))
                {
                    line.EndBars = barIndex + 2;
                    PlotObjects.MarkChanged(line);
                }
                else
                {
                    // A new line is named by barIndex followed by the OrderId, for example "120"
                    // and "A1" give "120A1", and shift is passed as its bar offset.
                    line =PlotObjects.AddShortLine(barIndex + order.OrderId, shift, price, System.Drawing.Color.Orange);
                    line.pen = pen;
                }

                // Registering the key stops repeat drawing within this bar and lets the next bar
                // extend this line.
                currentBarLines.Add(key, line);
            }
        }
    }
}
