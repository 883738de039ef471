/*
 * Tracks one entry order and its optional stop and target orders through getter/setter method
 * pairs, most of them over plain fields. CurrentPosition nets the entry fills against the stop and
 * target fills, and passes to ResolvePosition to get a direction only when a nonzero quantity
 * remains. StopPrice and LimitPrice return the live order's price when that order exists and is
 * not in PendingChange. Otherwise they return the value stored by the constructor or setter. Name
 * returns the entry order's name, and the stored name only when there is no entry order.
 */
#region Using declarations
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Indicator;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Strategy;
#endregion

/// <summary>
/// Tracks an entry order together with its stop loss and profit target orders.
/// </summary>
internal class OrderTracker
{
    /// <summary>
    /// Set and read only through the MovedToBreakEven method pair; nothing in this class changes it
    /// on its own.
    /// </summary>
    private bool movedToBreakEven = false;
    private IOrder entryOrder;
    internal IOrder stopOrder = null;
    internal IOrder targetOrder = null;
    private string name;
    private int quantity;
    internal int openQuantity;
    internal int entryBar;
    internal int barsInProgress = 0;
    internal bool pendingRemoval = false;
    internal int fillBar = 0;
    internal MarketPosition position = MarketPosition.Flat;
    internal double stopLossValue = double.NaN;
    internal double stopLimitOffset;
    internal double targetValue = double.NaN;
    internal double entryLimitPrice;
    internal double entryStopPrice;
    internal CalculationMode stopLossMode;
    internal CalculationMode targetMode;
    internal double lastPrice = double.NaN;
    internal string tag;
    internal int sequence;
    private double stopPrice;
    private double limitPrice;
    internal bool isFlattened = false;

    /// <summary>
    /// The stopPrice and limitPrice stored here are the fallbacks returned before stop or target
    /// orders are attached.
    /// </summary>
    internal OrderTracker(IOrder entryOrder, double stopPrice, double limitPrice, int entryBar, int barsInProgress, string tag)
    {
        this.entryOrder = entryOrder;
        this.stopPrice = stopPrice;
        this.limitPrice = limitPrice;
        this.entryBar = entryBar;
        this.barsInProgress = barsInProgress;
        this.tag = tag;
    }

    internal MarketPosition CurrentPosition()
    {
        if (entryOrder != null)
        {
            // Example: entry filled 3, stop filled 1, target filled 0 leaves 2, so direction comes
            // from ResolvePosition; entry 2 and stop 2 leave 0, giving Flat.
            int num = entryOrder.Filled;
            if (stopOrder != null)
                num = num - stopOrder.Filled;
            if (targetOrder != null)
                num = num - targetOrder.Filled;
            // A negative remainder is also nonzero and so also goes to ResolvePosition.
            if (num != 0)
                return ResolvePosition();
            else
                return MarketPosition.Flat;
        }
        else
            return MarketPosition.Flat;
    }

    // direction of the entry order once it has fills
    internal MarketPosition ResolvePosition()
    {
        // Buy maps to Long, and Sell or SellShort map to Short; any other action, or an entry with
        // no fills, gives Flat.
        if (entryOrder != null && entryOrder.Filled > 0)
        {
            if (entryOrder.OrderAction == OrderAction.Buy)
                return MarketPosition.Long;
            if (entryOrder.OrderAction == OrderAction.Sell || entryOrder.OrderAction == OrderAction.SellShort)
                return MarketPosition.Short;
        }
        return MarketPosition.Flat;
    }

    public override string ToString()
    {
        // Prints NULL when no entry order is set.
        return string.Format("Order {0}", entryOrder != null ? entryOrder.ToString() : "NULL");
    }

    public string Name()
    {
        string result;
        if (entryOrder != null)
            result = entryOrder.Name;
        else
            result = this.name;
        return result;
    }

    public void Name(string value)
    {
        name = value;
    }

    public int Quantity()
    {
        return quantity;
    }

    public void Quantity(int value)
    {
        quantity = value;
    }

    internal bool MovedToBreakEven()
    {
        return this.movedToBreakEven;
    }

    internal void MovedToBreakEven(bool value)
    {
        this.movedToBreakEven = value;
    }

    internal IOrder EntryOrder()
    {
        return this.entryOrder;
    }

    internal void EntryOrder(IOrder value)
    {
        this.entryOrder = value;
    }

    // Query stop price
    internal double StopPrice()
    {
        double price;
        // While the stop order is in PendingChange, the stored stopPrice is returned instead of
        // the order's StopPrice.
        if (this.stopOrder != null && this.stopOrder.OrderState != OrderState.PendingChange)
            price = this.stopOrder.StopPrice;
        else
            price = this.stopPrice;
        return price;
    }

    internal void StopPrice(double value)
    {
        this.stopPrice = value;
    }

    // Query limit price
    internal double LimitPrice()
    {
        double price;

        // Same rule as StopPrice: while the target order is in PendingChange, the stored
        // limitPrice is returned.
        if (this.targetOrder != null && this.targetOrder.OrderState != OrderState.PendingChange)
            price = this.targetOrder.LimitPrice;
        else
            price = this.limitPrice;
        return price;
    }

    internal void LimitPrice(double value)
    {
        this.limitPrice = value;
    }
}
