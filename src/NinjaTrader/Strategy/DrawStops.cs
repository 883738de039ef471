/*
 * Tracks a position's entry, stop and target prices from order and execution callbacks and draws
 * them on a chart through PlotObjects. The stop and target are horizontal lines, and each fill
 * gets an arrow marker. ProcessBar is called on bar updates: it moves the stored high and low into
 * the previous-bar fields when the bar number changes, resets the trade state when flat, and
 * redraws. OnOrderUpdate records the entry, stop and target prices and the bar each was set on.
 * UpdateDrawings turns those into lines and joins an old price to a new one with a step when it
 * moves. OnExecution builds a stacked fill label and queues it in executions, and Redraw draws
 * every queued fill.
 */
using NinjaTrader.Cbi;
using NinjaTrader.Indicator;

using Final;
using System;
using System.Collections.Generic;

namespace NinjaTrader.Strategy
{
    public class DrawStops : DrawStopBase
    {
        private static Logger logger = new Logger("DrawStops", "DrawStops", "DrawStops");

        private string lastOrderState = "";
        private string entryOrderName;
        private double entryPrice;
        private double targetPrice;
        private double stopPrice;
        private double barHigh;
        private double barLow;
        private double prevBarHigh;
        private double prevBarLow;
        /// <summary>
        /// Fill markers queued by OnExecution. Redraw draws each one on every call and empties the
        /// list only when called with doClear set.
        /// </summary>
        private List<DrawStopSpec> executions = new List<DrawStopSpec>();
        /// <summary>
        /// A value of -1 means no entry fill has been seen in the current trade, and UpdateDrawings
        /// draws nothing while it is negative.
        /// </summary>
        private int entryBar = -1;

        /// <summary>
        /// As with entryBar and stopBar, -1 means no target has been recorded for the current
        /// trade.
        /// </summary>
        private int targetBar = -1;
        private OrderAction targetAction = OrderAction.Buy;


        private OrderAction lastTargetAction = OrderAction.Buy;
        private OrderAction stopAction = OrderAction.Buy;
        private OrderAction lastStopAction = OrderAction.Buy;

        private int stopBar = -1;

        /// <summary>
        /// The stop price, bar and action as last drawn. UpdateDrawings compares them with the
        /// current values to decide whether a step from the old stop to the new one is needed.
        /// </summary>
        private double lastStopPrice = double.NaN;
        private int lastStopBar = -1;

        /// <summary>
        /// The target-side counterpart of the last-drawn stop values above.
        /// </summary>
        private double lastTargetPrice = double.NaN;
        private int lastTargetBar = -1;
        /// <summary>
        /// The bar index from the latest ProcessBar call, stamped onto entries, stops, targets and
        /// fills.
        /// </summary>
        private int barNumber = 0;

        private string exitReason = "";
        /// <summary>
        /// Replaces generic exit names in OnExecution and is reset to "EOD" after each use.
        /// </summary>
        private string exitName = "EOD";
        private MarketPosition lastExecutionPosition = MarketPosition.Flat;
        /// <summary>
        /// Label lines for the fills on one bar and side, stacked into a single marker label.
        /// </summary>
        private List<string> executionLines = new List<string>();
        private int lastExecutionBar = 0;

        internal DrawStops(PlotObjects po)
        {
            PlotObjects = po;
        }

        internal override void SetExitName(string name)
        {
            exitName = name;
        }
        
        /// <summary>
        /// Order and execution callbacks stamp their records with barNumber and compare prices with
        /// barHigh and barLow, so they use whatever bar this method last reported.
        /// </summary>
        internal override void ProcessBar(double high, double low, IPosition pos, int CurrentBar)
        {
            // Runs only on the first call for a bar, so repeated calls within the bar keep the
            // previous bar's values instead of overwriting them with the current bar's.
            if (barNumber != CurrentBar)
            {
                // Init data in a new bar
                prevBarHigh = barHigh;
                prevBarLow = barLow;
            }

            //Store the data of the most recent bar
            barHigh = high;
            barLow = low;
            barNumber = CurrentBar;
            // Overwritten on every call, so the entry line follows the position's average price
            // even after OnOrderUpdate has set it from a fill price.
            entryPrice = pos.AvgPrice;

            // stopPrice is not reset here, but stopBar of -1 makes the next stop order pass the
            // repeat check in OnOrderUpdate anyway. A NaN target compares unequal to every limit
            // price, so any new limit price is accepted.
            if (pos.MarketPosition == MarketPosition.Flat)
            {
                // Init data in new trade
                entryBar = -1;
                stopBar = -1;
                targetBar = -1;
                lastTargetBar = -1;
                lastStopBar = -1;
                targetPrice = double.NaN;
            }

            UpdateDrawings(false);
        }
        private void Log(string format, params object[] args)
        {
            logger.LogMessage("INFO", string.Format(format, args));
        }
        private int GetBarNumber()
        {
            return this.barNumber;
        }
        internal override void Redraw(bool doClear)
        {
            if (ShowExecutions)
            {
                foreach (var execution in executions)
                {
                    PlotObjects.ArrowMarker marker = null;

                    // A fill on the current bar uses this bar's high and low, and any older fill
                    // uses the previous bar's, because only those two bars are stored.
                    double high = ((PlotObjects.CurrentBar - execution.BarIndex == 0 ? barHigh : prevBarHigh));
                    double low = ((PlotObjects.CurrentBar - execution.BarIndex == 0 ? barLow : prevBarLow));
                    // Fills still flagged IsExecuted have their high and low swapped. Stop and
                    // close fills clear that flag in OnExecution, so they keep the normal order.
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

                    Log("Draw execution {0} high {1} low {2} high1 {3} low1 {4} currentBar {5} BarNo {6}", execution.Tag, barHigh, barLow, prevBarHigh, prevBarLow, PlotObjects.CurrentBar, execution.BarIndex);
                }
            }

            // The fills are drawn one last time before the list is emptied.
            if (doClear)
            {
                executions.Clear();
            }
        }
		
        internal override void OnOrderUpdate(IOrder order)
        {
            // Matching is case-insensitive. Any order whose name contains "stop", "target" or
            // "exit" counts as an exit order, and isEntry is true only for entry orders.
            string lower = order.Name.ToLower();
            bool isEntry = !lower.Contains("stop") && !lower.Contains("target") && !lower.Contains("exit");
            lastOrderState = order.OrderState.ToString();
            if (order.OrderState == OrderState.PartFilled || order.OrderState == OrderState.Filled)
            {
                // A new entry is recorded only for a different order name or when no entry bar is
                // set. For example, an entry part-filled on bar 10 and filled on bar 11 keeps bar
                // 10 and the first fill price.
                if (isEntry && !(entryOrderName == order.Name && entryBar >= 0))
                {
                    this.entryBar = barNumber;
                    entryOrderName = order.Name;
                    entryPrice = order.AvgFillPrice;
                }
            }
            // Pending exit orders (working, accepted or part filled) define the stop and target
            // lines.
            if ((order.OrderState == OrderState.Working || order.OrderState == OrderState.PartFilled || order.OrderState == OrderState.Accepted) && !isEntry)
            {
                if (order.OrderType == OrderType.Stop || order.OrderType == OrderType.StopLimit)
                {
                    // A repeat of the same stop price is skipped once a stop bar exists, so the
                    // line keeps its starting bar. A changed price, or a new trade with stopBar
                    // -1, is recorded anew.
                    if (!(stopPrice == order.StopPrice && stopBar >= 0))
                    {
                        stopPrice = order.StopPrice;
                        this.stopAction = order.OrderAction;
                        // The action is flipped when the stop lies on the other side of the
                        // current bar. For example, a BuyToCover stop at 99.5 with a bar low of
                        // 100 becomes Sell. This matters because UpdateDrawings joins old and new
                        // stops only when their actions match.
                        if (this.stopAction == OrderAction.BuyToCover && stopPrice < barLow)
                        {
                            this.stopAction = OrderAction.Sell;
                        }
                        if (this.stopAction == OrderAction.Sell && stopPrice > barHigh)
                        {
                            this.stopAction = OrderAction.BuyToCover;
                        }
                        stopBar = this.barNumber;
                    }
                }
                // Any exit order with a limit price sets the target while no target bar exists
                // yet; after that only limit orders do. In both cases the price must differ from
                // the stored target.
                if ((order.OrderType == OrderType.Limit || targetBar < 0) && order.LimitPrice > 0 && targetPrice != order.LimitPrice)
                {
                    targetPrice = order.LimitPrice;
                    this.targetAction = order.OrderAction;
                    targetBar = barNumber;
                }
            }
            UpdateDrawings(false);
        }
        /// <summary>
        /// Draws a line at price from barIndex to the current bar, named by name plus barIndex so
        /// that redraws from the same start bar reuse one name. previousBar moves both ends by -1.
        /// </summary>
        internal void DrawPriceLine(bool previousBar, string name, int barIndex, double price, System.Drawing.Color color, System.Drawing.Drawing2D.DashStyle dashStyle, float width)
        {
            int shift = (previousBar ? -1 : 0);
            int startBarsAgo = PlotObjects.CurrentBar - barIndex + shift;
            int endBarsAgo = shift;
            // A line that would start and end on the same bar is stretched by one bar. For
            // example, barIndex equal to CurrentBar with shift 0 gives start 0 and end -1.
            if (startBarsAgo == endBarsAgo)
            {
                endBarsAgo--;
            }
            PlotObjects.LineObject line = PlotObjects.AddLineWithStyle(name + barIndex.ToString(), startBarsAgo, price, endBarsAgo, price, color, dashStyle, width);
            line.includeInScale = false;
        }

        internal void UpdateDrawings(bool previousBar)
        {
            int shift = (previousBar ? -1 : 0);
            
            // Stop and target orders that arrive before any entry fill are recorded but not shown
            // until an entry bar is known.
            if (entryBar >= 0)
            {
                if (ShowEntryLine)
                {
                    DrawPriceLine(previousBar, "Entry", entryBar, entryPrice, EntryPen.Color, EntryPen.DashStyle, EntryPen.Width);
                }

                if (stopBar >= 0 && ShowStopLine)
                {
                    // When the stop moved to a new bar with the same action, the old stop is
                    // closed off first. For example, a stop of 99 from bar 10 replaced by 100 on
                    // bar 14 moves stopBar to 13, draws Stop10 at 99 over bars 10 to 13, draws the
                    // vertical MiscStop13 from 100 to 99, and then draws the new line from bar 13.
                    if (lastStopBar >= 0 && lastStopBar != stopBar && lastStopAction == stopAction)
                    {
                        stopBar--;
                        this.PlotObjects.AddLineWithStyle("Stop" + lastStopBar.ToString(), this.GetBarNumber() - lastStopBar + shift, lastStopPrice, this.GetBarNumber() - stopBar + shift, lastStopPrice, this.StopPen.Color, this.StopPen.DashStyle, this.StopPen.Width);
                        this.PlotObjects.AddLineWithStyle("MiscStop" + stopBar.ToString(), this.GetBarNumber() - stopBar + shift, stopPrice, this.GetBarNumber() - stopBar + shift, lastStopPrice, this.StopPen.Color, this.StopPen.DashStyle, this.StopPen.Width);
                    }

                    DrawPriceLine(previousBar, "Stop", stopBar, stopPrice, this.StopPen.Color, this.StopPen.DashStyle, this.StopPen.Width);

                    // Storing the adjusted stopBar makes lastStopBar equal stopBar on the next
                    // call, so the step is drawn only once per move.
                    lastStopBar = stopBar;
                    lastStopPrice = stopPrice;
                    lastStopAction = this.stopAction;
                }

                if (targetBar >= 0 && ShowTargetLine)
                {
                    // Works the same way as the stop step above, but uses the target's bar, price,
                    // action and pen.
                    if (lastTargetBar >= 0 && lastTargetBar != targetBar && lastTargetAction == targetAction)
                    {
                        targetBar--;
                        this.PlotObjects.AddLineWithStyle("Target" + lastTargetBar.ToString(), this.GetBarNumber() - lastTargetBar + shift, lastTargetPrice, this.GetBarNumber() - targetBar + shift, lastTargetPrice, this.TargetPen.Color, this.TargetPen.DashStyle, this.TargetPen.Width);
                        this.PlotObjects.AddLineWithStyle("MiscTarget" + targetBar.ToString(), this.GetBarNumber() - targetBar + shift, targetPrice, this.GetBarNumber() - targetBar + shift, lastTargetPrice, this.TargetPen.Color, this.TargetPen.DashStyle, this.TargetPen.Width);
                    }

                    DrawPriceLine(previousBar, "Target", targetBar, targetPrice, this.TargetPen.Color, this.TargetPen.DashStyle, this.TargetPen.Width);

                    lastTargetBar = targetBar;
                    lastTargetPrice = targetPrice;
                    lastTargetAction = this.targetAction;
                }
            }
        }



        internal override void OnExecution(IExecution execution)
        {
            DrawStopSpec item = null;
            Log("Execution {0} {1} {2}", execution, execution.Order, PlotObjects.GetHashCode());

            // Fills on the same bar and side stack into one growing label, and a new bar or a
            // change of side starts the stack over.
            if (barNumber != lastExecutionBar || lastExecutionPosition != execution.MarketPosition)
            {
                executionLines.Clear();
                lastExecutionBar = barNumber;
                lastExecutionPosition = execution.MarketPosition;
            }
            string name = execution.Name;
            // Strips a space plus the instrument's full name from the execution name, leaving the
            // order's own name.
            if (name.Contains(execution.Instrument.FullName))
            {
                name = name.Replace(" " + execution.Instrument.FullName, "");
            }

            // Generic exit names take the name last passed to SetExitName. The name is then
            // reset, so an exit with no prior SetExitName is labelled "EOD". "Sell short" is
            // the default short entry, not an exit.
            if (name.StartsWith("Buy to cover") || (name.StartsWith("Sell") && !name.StartsWith("Sell short")) || name.StartsWith("Close position"))
            {
                name = this.exitName;
                this.exitName = "EOD";
            }

            string sExecName;

            // Both branches yield the name alone. The else branch's format string uses only
            // argument {1}, so the market position is not shown.
            if (name.StartsWith("Target") ||
                name.StartsWith("Stop") ||
                name.StartsWith("Close") ||
                name.StartsWith("EOD"))
            {
                // Records why the trade closed for Target and Stop names. Close and EOD names
                // leave the earlier reason unchanged.
                if (name.StartsWith("Target"))
                {
                    exitReason = "Target Hit";
                }
                else if (name.StartsWith("Stop"))
                {
                    exitReason = "Stop Hit";
                }
                sExecName = string.Format("{0}", name);
            }
            else
            {
                sExecName = string.Format("{1}", execution.MarketPosition.ToString(), name);
            }

            // The order name heads the stack only once and only with AddSignalName set. Later fills
            // on the same bar add just their quantity lines.
            if (executionLines.Count == 0 && AddSignalName)
            {
                executionLines.Add(sExecName);
            }

            int Quantity = execution.Quantity;
            double Price = execution.Price;
            // Quantity and price formatted by the instrument, for example "2 @ 101.25".
            string fillText = string.Format("{0} @ {1}", Quantity, execution.Instrument.MasterInstrument.FormatPrice(Price));

            executionLines.Add(fillText);

            string label = "";
            // Long labels list the lines top down with the name first. Short labels reverse them,
            // so [Entry, 1 @ 10, 1 @ 10.5] becomes "1 @ 10.5", "1 @ 10", "Entry".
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
                // Colour depends on the name after the exit-name substitution: target or profit is
                // gold, EOD is gray, stop or close is black with IsExecuted cleared, and anything
                // else is blue.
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
            // Redraws every queued fill without clearing the list.
            Redraw(false);
        }
    }
}
