// Stand-in for the trading-chart host's strategy runtime (NinjaTrader.Strategy): orders, a simulated
// account that fills them through the strategy's fill type, executions, positions and trades.
// Written from how the project calls it; not the host's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Indicator;

namespace NinjaTrader.Cbi
{
	/// <summary>
	/// Orders that a strategy places, managed or unmanaged, become Order objects in a simulated
	/// account kept inside StrategyBase. Before each bar of a series, BeforeBar offers that series'
	/// working orders, market orders first, to the strategy's FillType with the bar's open, high
	/// and low. Each fill produces an Execution and updates the Position through Book, which
	/// records any closed quantity as a Trade; the fill also cancels OCO partners and places or
	/// resizes the entry's stop loss and profit target. Order, execution and position callbacks are
	/// queued and delivered only after the current call into the strategy returns. After each bar,
	/// orders that are not live until cancelled and were not given again on that bar are cancelled.
	/// </summary>
	public enum CalculationMode { Percent, Price, Ticks }
	public enum QuantityType { DefaultQuantity, CurrencyStrategy }
	public enum Priority { Low, Medium, High }

	public interface IOrder
	{
		OrderAction OrderAction { get; }
		double AvgFillPrice { get; }
		int Filled { get; }
		string FromEntrySignal { get; }
		Instrument Instrument { get; }
		double LimitPrice { get; }
		bool LiveUntilCancelled { get; }
		string Name { get; }
		string Oco { get; }
		string OrderId { get; }
		OrderState OrderState { get; }
		OrderType OrderType { get; }
		int Quantity { get; }
		double StopPrice { get; }
		DateTime Time { get; }
		TimeInForce TimeInForce { get; }
		string Token { get; }
		ErrorCode Error { get; }
		string NativeError { get; }
		bool OverFill { get; }
	}

	/// <summary>An order of the simulated account; the same object from submission to its end.</summary>
	public class Order : IOrder
	{
		public OrderAction OrderAction { get; internal set; }
		public double AvgFillPrice { get; internal set; }
		public int Filled { get; internal set; }
		public string FromEntrySignal { get; internal set; }
		public Instrument Instrument { get; internal set; }
		public double LimitPrice { get; internal set; }
		public bool LiveUntilCancelled { get; internal set; }
		public string Name { get; internal set; }
		public string Oco { get; internal set; }
		public string OrderId { get; internal set; }
		public OrderState OrderState { get; internal set; }
		public OrderType OrderType { get; internal set; }
		public int Quantity { get; internal set; }
		public double StopPrice { get; internal set; }
		public DateTime Time { get; internal set; }
		public TimeInForce TimeInForce { get; internal set; }
		public string Token { get; internal set; }
		public ErrorCode Error { get; internal set; }
		public string NativeError { get; internal set; }
		public bool OverFill { get; internal set; }
		/// <summary>Kept by the fill type: a stop-limit's stop was touched.</summary>
		public bool StopTriggered { get; set; }
		internal int BarsInProgress;
		internal int LastTouchedBar;

		internal bool IsWorking { get { return OrderState == OrderState.Working || OrderState == OrderState.Accepted || OrderState == OrderState.PartFilled; } }
		internal bool IsBuy { get { return OrderAction == OrderAction.Buy || OrderAction == OrderAction.BuyToCover; } }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "Order='{0}' Name='{1}' State={2} Action={3} Type={4} Qty={5} Limit={6} Stop={7} Filled={8} Avg={9} Oco='{10}' From='{11}'",
				OrderId, Name, OrderState, OrderAction, OrderType, Quantity, LimitPrice, StopPrice, Filled, AvgFillPrice, Oco, FromEntrySignal);
		}
	}

	public interface IExecution
	{
		IOrder Order { get; }
		Instrument Instrument { get; }
		MarketPosition MarketPosition { get; }
		string Name { get; }
		int Quantity { get; }
		double Price { get; }
		DateTime Time { get; }
	}

	public class Execution : IExecution
	{
		public IOrder Order { get; internal set; }
		public Instrument Instrument { get; internal set; }
		public MarketPosition MarketPosition { get; internal set; }
		public string Name { get; internal set; }
		public int Quantity { get; internal set; }
		public double Price { get; internal set; }
		public DateTime Time { get; internal set; }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "Execution Name='{0}' {1} {2} @ {3} Time={4:yyyy-MM-dd HH:mm} Order='{5}'", Name, MarketPosition, Quantity, Price, Time, Order.OrderId);
		}
	}

	public interface IPosition
	{
		Instrument Instrument { get; }
		MarketPosition MarketPosition { get; }
		double AvgPrice { get; }
		int Quantity { get; }
	}

	public class Position : IPosition
	{
		public Instrument Instrument { get; internal set; }
		public MarketPosition MarketPosition { get; internal set; }
		public double AvgPrice { get; internal set; }
		public int Quantity { get; internal set; }

		/// <summary>Open profit at price, in currency (all contracts), points or ticks (per contract).</summary>
		public double GetProfitLoss(double price, PerformanceUnit unit)
		{
			if (MarketPosition == MarketPosition.Flat) return 0;
			double points = (price - AvgPrice) * (MarketPosition == MarketPosition.Long ? 1 : -1);
			switch (unit)
			{
				case PerformanceUnit.Currency: return points * Quantity * Instrument.MasterInstrument.PointValue;
				case PerformanceUnit.Ticks: return points / Instrument.MasterInstrument.TickSize;
				case PerformanceUnit.Percent: return points / AvgPrice;
				default: return points;
			}
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "Position {0} {1} {2} @ {3}", Instrument, MarketPosition, Quantity, AvgPrice);
		}
	}

	public class Account
	{
		public string Name { get; internal set; }
	}
}

namespace NinjaTrader.Strategy
{
	/// <summary>One closed round trip: per-contract profit, and how many contracts.</summary>
	public class Trade
	{
		public double EntryPrice { get; internal set; }
		public double ExitPrice { get; internal set; }
		public MarketPosition MarketPosition { get; internal set; }
		public int Quantity { get; internal set; }
		public double ProfitPoints { get; internal set; }
		public double ProfitCurrency { get; internal set; }
		public DateTime ExitTime { get; internal set; }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "Trade {0} {1} entry {2} exit {3} at {4:yyyy-MM-dd HH:mm}: {5} points, {6} per contract", MarketPosition, Quantity, EntryPrice, ExitPrice, ExitTime, ProfitPoints, ProfitCurrency);
		}
	}

	public class StrategyPerformance
	{
		public List<Trade> AllTrades { get; private set; }
		internal StrategyPerformance() { AllTrades = new List<Trade>(); }
	}

	/// <summary>Decides whether an order fills on the next bar: sets FillPrice when it does.</summary>
	public abstract class FillType
	{
		public double FillPrice { get; set; }
		public double NextOpen { get; internal set; }
		public double NextHigh { get; internal set; }
		public double NextLow { get; internal set; }
		public double SlippagePoints { get; internal set; }
		public abstract void Fill(Order order);
	}

	/// <summary>
	/// Base of every strategy. Orders go to a simulated account: before each bar of a series, every
	/// working order of that series is offered to FillType with the bar's open/high/low; a fill
	/// becomes an execution, then OnOrderUpdate, OnExecution and OnPositionUpdate, all delivered
	/// after the current call into the strategy returns.
	/// </summary>
	public abstract class StrategyBase : NinjaScriptBase
	{
		readonly Queue<Action> events = new Queue<Action>();
		readonly List<Order> orders = new List<Order>();
		readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
		readonly Dictionary<string, KeyValuePair<CalculationMode, double>> stopSpecs = new Dictionary<string, KeyValuePair<CalculationMode, double>>();
		readonly Dictionary<string, KeyValuePair<CalculationMode, double>> targetSpecs = new Dictionary<string, KeyValuePair<CalculationMode, double>>();
		internal readonly List<Execution> Executions = new List<Execution>();
		double[] marketPrice = new double[0];
		int nextOrderId;
		bool delivering;

		/// <summary>What the strategy holds of one entry signal: its order, open contracts, stop and target.</summary>
		sealed class Entry
		{
			public Order Order;
			public int Open;
			public Order Stop;
			public Order Target;
		}

		protected StrategyBase()
		{
			Position = new Position { MarketPosition = MarketPosition.Flat };
			Positions = new[] { Position };
			Performance = new StrategyPerformance();
			Account = new Account { Name = "Sim101" };
			DefaultQuantity = 1;
			TimeInForce = TimeInForce.Gtc;
		}

		public Position Position { get; private set; }
		public Position[] Positions { get; private set; }
		public StrategyPerformance Performance { get; private set; }
		public Account Account { get; private set; }
		public FillType FillType { get; set; }
		/// <summary>Slippage in ticks given to the fill type.</summary>
		public int Slippage { get; set; }
		public int DefaultQuantity { get; set; }
		public QuantityType QuantityType { get; set; }
		public TimeInForce TimeInForce { get; set; }
		public bool Unmanaged { get; set; }

		protected virtual void OnOrderUpdate(IOrder order) { }
		protected virtual void OnExecution(IExecution execution) { }
		protected virtual void OnPositionUpdate(IPosition position) { }
		protected virtual void OnOrderTrace(DateTime timestamp, string message) { }

		/// <summary>Shows an indicator on the strategy's chart; it runs on the strategy's bars.</summary>
		public void Add(IndicatorBase indicator)
		{
			if (indicator.Parent == null) Indicators.Add(indicator);
			indicator.ChartControl = ChartControl;
			if (ChartControl != null && !ChartControl.Indicators.Contains(indicator)) ChartControl.Indicators.Add(indicator);
		}

		/// <summary>
		/// Both methods ignore the instrument name and market data type, and AddLineBreak also
		/// ignores the base period type and the line break count; each adds a series of the primary
		/// instrument through Add. NinjaTrader's versions add a series of the named instrument with
		/// those settings.
		/// </summary>
		public void AddRenko(string instrumentName, int period, MarketDataType marketDataType) { Add(PeriodType.Renko, period); }
		public void AddLineBreak(string instrumentName, PeriodType periodType, int period, int lineBreakCount, MarketDataType marketDataType) { Add(PeriodType.LineBreak, period); }

		/// <summary>
		/// Both always return the current bar's close; NinjaTrader does so only on historical bars
		/// and gives the live bid or ask in real time.
		/// </summary>
		public double GetCurrentBid() { return Close[0]; }
		public double GetCurrentAsk() { return Close[0]; }

		/// <summary>
		/// Only writes a log line: the sound, rearm time and colours are ignored, whereas
		/// NinjaTrader also raises the alert in its Alerts window and can play the sound.
		/// </summary>
		public void Alert(string id, Priority priority, string message, string soundLocation, int rearmSeconds, System.Drawing.Color backColor, System.Drawing.Color foreColor)
		{
			Log(string.Format("Alert {0} ({1}): {2}", id, priority, message), LogLevel.Alert);
		}

		// ------------------------------------------------------------------ ATM strategies: no templates here
		public string GetAtmStrategyUniqueId() { return Guid.NewGuid().ToString("N"); }
		/// <summary>There are no ATM strategy templates in the stand-in, so none can be created.</summary>
		public bool AtmStrategyCreate(OrderAction action, OrderType orderType, double limitPrice, double stopPrice, TimeInForce timeInForce, string orderId, string strategyTemplateName, string atmStrategyId)
		{
			Log("No ATM strategy template named " + strategyTemplateName, LogLevel.Error);
			return false;
		}
		/// <summary>
		/// These three give fixed results (false, false, Flat) whatever id they get, since no ATM
		/// strategy is ever created here.
		/// </summary>
		public bool AtmStrategyClose(string atmStrategyId) { return false; }
		public bool AtmStrategyCancelEntryOrder(string orderId) { return false; }
		public MarketPosition GetAtmStrategyMarketPosition(string atmStrategyId) { return MarketPosition.Flat; }

		// ------------------------------------------------------------------ managed entries and exits
		public IOrder EnterLong(int barsInProgressIndex, int quantity, string signalName) { return Enter(barsInProgressIndex, OrderAction.Buy, OrderType.Market, false, quantity, double.NaN, double.NaN, signalName); }
		public IOrder EnterShort(int barsInProgressIndex, int quantity, string signalName) { return Enter(barsInProgressIndex, OrderAction.SellShort, OrderType.Market, false, quantity, double.NaN, double.NaN, signalName); }
		public IOrder EnterLongLimit(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double limitPrice, string signalName) { return Enter(barsInProgressIndex, OrderAction.Buy, OrderType.Limit, liveUntilCancelled, quantity, limitPrice, double.NaN, signalName); }
		public IOrder EnterShortLimit(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double limitPrice, string signalName) { return Enter(barsInProgressIndex, OrderAction.SellShort, OrderType.Limit, liveUntilCancelled, quantity, limitPrice, double.NaN, signalName); }
		public IOrder EnterLongStop(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double stopPrice, string signalName) { return Enter(barsInProgressIndex, OrderAction.Buy, OrderType.Stop, liveUntilCancelled, quantity, double.NaN, stopPrice, signalName); }
		public IOrder EnterShortStop(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double stopPrice, string signalName) { return Enter(barsInProgressIndex, OrderAction.SellShort, OrderType.Stop, liveUntilCancelled, quantity, double.NaN, stopPrice, signalName); }
		public IOrder EnterLongStopLimit(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double limitPrice, double stopPrice, string signalName) { return Enter(barsInProgressIndex, OrderAction.Buy, OrderType.StopLimit, liveUntilCancelled, quantity, limitPrice, stopPrice, signalName); }
		public IOrder EnterShortStopLimit(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double limitPrice, double stopPrice, string signalName) { return Enter(barsInProgressIndex, OrderAction.SellShort, OrderType.StopLimit, liveUntilCancelled, quantity, limitPrice, stopPrice, signalName); }

		public IOrder ExitLong() { return ExitLong(""); }
		public IOrder ExitShort() { return ExitShort(""); }
		public IOrder ExitLong(string fromEntrySignal) { return Exit(0, OrderAction.Sell, OrderType.Market, false, 0, double.NaN, double.NaN, "", fromEntrySignal); }
		public IOrder ExitShort(string fromEntrySignal) { return Exit(0, OrderAction.BuyToCover, OrderType.Market, false, 0, double.NaN, double.NaN, "", fromEntrySignal); }
		public IOrder ExitLongLimit(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double limitPrice, string signalName, string fromEntrySignal) { return Exit(barsInProgressIndex, OrderAction.Sell, OrderType.Limit, liveUntilCancelled, quantity, limitPrice, double.NaN, signalName, fromEntrySignal); }
		public IOrder ExitShortLimit(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double limitPrice, string signalName, string fromEntrySignal) { return Exit(barsInProgressIndex, OrderAction.BuyToCover, OrderType.Limit, liveUntilCancelled, quantity, limitPrice, double.NaN, signalName, fromEntrySignal); }
		public IOrder ExitLongStop(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double stopPrice, string signalName, string fromEntrySignal) { return Exit(barsInProgressIndex, OrderAction.Sell, OrderType.Stop, liveUntilCancelled, quantity, double.NaN, stopPrice, signalName, fromEntrySignal); }
		public IOrder ExitShortStop(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double stopPrice, string signalName, string fromEntrySignal) { return Exit(barsInProgressIndex, OrderAction.BuyToCover, OrderType.Stop, liveUntilCancelled, quantity, double.NaN, stopPrice, signalName, fromEntrySignal); }
		public IOrder ExitLongStopLimit(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double limitPrice, double stopPrice, string signalName, string fromEntrySignal) { return Exit(barsInProgressIndex, OrderAction.Sell, OrderType.StopLimit, liveUntilCancelled, quantity, limitPrice, stopPrice, signalName, fromEntrySignal); }
		public IOrder ExitShortStopLimit(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double limitPrice, double stopPrice, string signalName, string fromEntrySignal) { return Exit(barsInProgressIndex, OrderAction.BuyToCover, OrderType.StopLimit, liveUntilCancelled, quantity, limitPrice, stopPrice, signalName, fromEntrySignal); }

		/// <summary>An entry: a working entry of the same name is changed and kept; a market entry closes an opposite position first, once.</summary>
		IOrder Enter(int bip, OrderAction action, OrderType type, bool liveUntilCancelled, int quantity, double limit, double stop, string signalName)
		{
			Order existing = orders.FirstOrDefault(o => o.Name == signalName && o.IsWorking && o.FromEntrySignal == "" && o.OrderAction == action);
			if (existing != null) return Resubmit(existing, bip, quantity, limit, stop);
			bool isLong = action == OrderAction.Buy;
			OrderAction close = isLong ? OrderAction.BuyToCover : OrderAction.Sell;
			if (type == OrderType.Market && Position.MarketPosition == (isLong ? MarketPosition.Short : MarketPosition.Long)
				&& !orders.Any(o => o.Name == "Close position" && o.IsWorking && o.OrderAction == close))
				Submit(bip, close, OrderType.Market, false, Position.Quantity, double.NaN, double.NaN, "", "Close position", "");
			Order order = Submit(bip, action, type, liveUntilCancelled, quantity, limit, stop, "", signalName, "");
			entries[signalName] = new Entry { Order = order };
			return order;
		}

		/// <summary>An exit of an entry's open contracts (all matching entries when fromEntrySignal is empty).</summary>
		IOrder Exit(int bip, OrderAction action, OrderType type, bool liveUntilCancelled, int quantity, double limit, double stop, string signalName, string fromEntrySignal)
		{
			bool closesLong = action == OrderAction.Sell;
			if (Position.MarketPosition != (closesLong ? MarketPosition.Long : MarketPosition.Short)) return null;
			int open = OpenEntries(fromEntrySignal, closesLong).Sum(e => e.Open);
			if (quantity <= 0 || quantity > open) quantity = open;
			if (quantity <= 0) return null;
			if (string.IsNullOrEmpty(signalName)) signalName = closesLong ? "Exit long" : "Exit short";
			Order existing = orders.FirstOrDefault(o => o.Name == signalName && o.IsWorking && o.FromEntrySignal == (fromEntrySignal ?? ""));
			if (existing != null) return Resubmit(existing, bip, quantity, limit, stop);
			return Submit(bip, action, type, liveUntilCancelled, quantity, limit, stop, "", signalName, fromEntrySignal ?? "");
		}

		/// <summary>An order given again on this bar: it stays working, with the new quantity and prices.</summary>
		Order Resubmit(Order existing, int bip, int quantity, double limit, double stop)
		{
			existing.LastTouchedBar = CurrentBars[bip];
			ChangeOrder(existing, quantity, limit, stop);
			return existing;
		}

		IEnumerable<Entry> OpenEntries(string fromEntrySignal, bool isLong)
		{
			return entries.Where(e => (string.IsNullOrEmpty(fromEntrySignal) || e.Key == fromEntrySignal) && e.Value.Open > 0 && (e.Value.Order.OrderAction == OrderAction.Buy) == isLong).Select(e => e.Value).ToList();
		}

		/// <summary>The stop loss of an entry signal ("" for all): placed when the entry fills, moved when set again.</summary>
		public void SetStopLoss(string fromEntrySignal, CalculationMode mode, double value, bool simulated)
		{
			// The simulated flag is ignored and the stop is always a working stop order, whereas
			// in NinjaTrader a simulated stop is held locally and sent as a market order when
			// touched.
			stopSpecs[fromEntrySignal ?? ""] = new KeyValuePair<CalculationMode, double>(mode, value);
			foreach (KeyValuePair<string, Entry> e in entries.Where(e => e.Value.Open > 0 && (string.IsNullOrEmpty(fromEntrySignal) || e.Key == fromEntrySignal)).ToList())
				PlaceExits(e.Key, e.Value);
		}

		/// <summary>The profit target of an entry signal ("" for all), as SetStopLoss.</summary>
		public void SetProfitTarget(string fromEntrySignal, CalculationMode mode, double value)
		{
			targetSpecs[fromEntrySignal ?? ""] = new KeyValuePair<CalculationMode, double>(mode, value);
			foreach (KeyValuePair<string, Entry> e in entries.Where(e => e.Value.Open > 0 && (string.IsNullOrEmpty(fromEntrySignal) || e.Key == fromEntrySignal)).ToList())
				PlaceExits(e.Key, e.Value);
		}

		bool Spec(Dictionary<string, KeyValuePair<CalculationMode, double>> specs, string signal, out KeyValuePair<CalculationMode, double> spec)
		{
			return specs.TryGetValue(signal, out spec) || specs.TryGetValue("", out spec);
		}

		/// <summary>Price of a stop (sign -1) or target (sign 1) for an entry filled at avg.</summary>
		double ExitPrice(KeyValuePair<CalculationMode, double> spec, double avg, bool isLong, int sign)
		{
			int dir = (isLong ? 1 : -1) * sign;
			switch (spec.Key)
			{
				case CalculationMode.Price: return spec.Value;
				case CalculationMode.Percent: return avg * (1 + dir * spec.Value / 100);
				default: return Instrument.MasterInstrument.Round2TickSize(avg + dir * spec.Value * TickSize);
			}
		}

		/// <summary>Puts the stop loss and profit target of an entry in line with its open contracts.</summary>
		void PlaceExits(string signal, Entry e)
		{
			bool isLong = e.Order.OrderAction == OrderAction.Buy;
			OrderAction action = isLong ? OrderAction.Sell : OrderAction.BuyToCover;
			KeyValuePair<CalculationMode, double> spec;
			if (e.Open <= 0)
			{
				foreach (Order o in new[] { e.Stop, e.Target })
					if (o != null && o.IsWorking) CancelOrder(o);
				return;
			}
			if (e.Stop != null && !e.Stop.IsWorking) e.Stop = null;
			if (e.Target != null && !e.Target.IsWorking) e.Target = null;
			string oco = (e.Stop ?? e.Target) != null ? (e.Stop ?? e.Target).Oco : "oco-" + e.Order.OrderId;
			if (Spec(stopSpecs, signal, out spec))
			{
				double price = ExitPrice(spec, e.Order.AvgFillPrice, isLong, -1);
				if (e.Stop == null) e.Stop = Submit(e.Order.BarsInProgress, action, OrderType.Stop, true, e.Open, double.NaN, price, oco, "Stop loss", signal);
				else ChangeOrder(e.Stop, e.Open, double.NaN, price);
			}
			if (Spec(targetSpecs, signal, out spec))
			{
				double price = ExitPrice(spec, e.Order.AvgFillPrice, isLong, 1);
				if (e.Target == null) e.Target = Submit(e.Order.BarsInProgress, action, OrderType.Limit, true, e.Open, price, double.NaN, oco, "Profit target", signal);
				else ChangeOrder(e.Target, e.Open, price, double.NaN);
			}
		}

		// ------------------------------------------------------------------ unmanaged orders
		public IOrder SubmitOrder(int barsInProgressIndex, OrderAction orderAction, OrderType orderType, int quantity, double limitPrice, double stopPrice, string ocoId, string signalName)
		{
			return Submit(barsInProgressIndex, orderAction, orderType, true, quantity, limitPrice, stopPrice, ocoId, signalName, "");
		}

		Order Submit(int bip, OrderAction action, OrderType type, bool liveUntilCancelled, int quantity, double limit, double stop, string oco, string name, string fromEntrySignal)
		{
			Order order = new Order
			{
				OrderId = (++nextOrderId).ToString(CultureInfo.InvariantCulture),
				Name = name ?? "",
				FromEntrySignal = fromEntrySignal ?? "",
				OrderAction = action,
				OrderType = type,
				Quantity = quantity,
				LimitPrice = limit,
				StopPrice = stop,
				Oco = oco ?? "",
				Token = Guid.NewGuid().ToString("N"),
				LiveUntilCancelled = liveUntilCancelled,
				TimeInForce = TimeInForce,
				Instrument = BarsArray[bip].Instrument,
				Time = Times[bip][0],
				BarsInProgress = bip,
				LastTouchedBar = CurrentBars[bip],
				OrderState = OrderState.Working,
				NativeError = "",
			};
			orders.Add(order);
			if (StopOnWrongSide(order))
				Reject(order, "The stop price is on the wrong side of the market");
			else
				Report(order);
			return order;
		}

		/// <summary>Quantity (when above 0) and the prices the order type uses; an order that is no longer working stays as it is.</summary>
		public void ChangeOrder(IOrder iorder, int quantity, double limitPrice, double stopPrice)
		{
			Order order = iorder as Order;
			if (order == null || !order.IsWorking) return;
			if (quantity > 0) order.Quantity = quantity;
			if (order.OrderType == OrderType.Limit || order.OrderType == OrderType.StopLimit) order.LimitPrice = limitPrice;
			if (order.OrderType == OrderType.Stop || order.OrderType == OrderType.StopLimit) order.StopPrice = stopPrice;
			if (StopOnWrongSide(order))
				Reject(order, "The changed stop price is on the wrong side of the market");
			else
				Report(order);
		}

		public void CancelOrder(IOrder iorder)
		{
			Order order = iorder as Order;
			if (order == null || !order.IsWorking) return;
			order.OrderState = OrderState.Cancelled;
			Report(order);
		}

		bool StopOnWrongSide(Order order)
		{
			if (order.OrderType != OrderType.Stop && order.OrderType != OrderType.StopLimit) return false;
			double market = marketPrice.Length > order.BarsInProgress ? marketPrice[order.BarsInProgress] : double.NaN;
			return !double.IsNaN(market) && (order.IsBuy ? order.StopPrice <= market : order.StopPrice >= market);
		}

		void Reject(Order order, string reason)
		{
			order.OrderState = OrderState.Rejected;
			order.Error = ErrorCode.OrderRejected;
			order.NativeError = reason;
			Log(string.Format("{0}: order rejected: {1} ({2})", Name, reason, order), LogLevel.Error);
			Report(order);
		}

		void Report(Order order)
		{
			OrderState state = order.OrderState;
			Queue(() => { if (order.OrderState == state) OnOrderUpdate(order); });
		}

		void Queue(Action action)
		{
			events.Enqueue(action);
		}

		/// <summary>Delivers what happened during a call into the strategy, in order; events they cause follow.</summary>
		void Deliver()
		{
			if (delivering) return;
			delivering = true;
			try
			{
				while (events.Count > 0) events.Dequeue()();
			}
			finally { delivering = false; }
		}

		// ------------------------------------------------------------------ the simulated account
		internal override void BeforeBar(int barsIndex, int index)
		{
			if (marketPrice.Length != BarsArray.Length) marketPrice = Enumerable.Repeat(double.NaN, BarsArray.Length).ToArray();
			Position.Instrument = Instrument;
			Bars bars = BarsArray[barsIndex];
			IBar bar = bars.Get(index);
			marketPrice[barsIndex] = bar.Open;
			FillType fill = FillType;
			if (fill == null) { marketPrice[barsIndex] = bar.Close; return; }
			fill.NextOpen = bar.Open;
			fill.NextHigh = bar.High;
			fill.NextLow = bar.Low;
			fill.SlippagePoints = Slippage * TickSize;
			// market orders fill at the open, before the stops and limits that trade later in the bar
			foreach (Order order in orders.Where(o => o.IsWorking && o.BarsInProgress == barsIndex).OrderBy(o => o.OrderType != OrderType.Market).ToList())
			{
				if (!order.IsWorking) continue;
				fill.FillPrice = double.NaN;
				fill.Fill(order);
				if (!double.IsNaN(fill.FillPrice))
					Fill(order, fill.FillPrice, bar.Time);
			}
			Deliver();
			// the strategy sees the bar at its close
			marketPrice[barsIndex] = bar.Close;
		}

		internal override void AfterBar(int barsIndex, int index)
		{
			Deliver();
			foreach (Order order in orders.Where(o => o.IsWorking && !o.LiveUntilCancelled && o.BarsInProgress == barsIndex && o.LastTouchedBar < index).ToList())
				CancelOrder(order);
			orders.RemoveAll(o => !o.IsWorking);
			Deliver();
		}

		internal override void AfterCall() { Deliver(); }

		/// <summary>The fill type of the loaded assemblies shown as displayName.</summary>
		internal static FillType FindFillType(string displayName)
		{
			Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
				.FirstOrDefault(t => !t.IsAbstract && typeof(FillType).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), true).Cast<System.ComponentModel.DisplayNameAttribute>().Any(a => a.DisplayName == displayName));
			return type == null ? null : (FillType)Activator.CreateInstance(type);
		}

		/// <summary>Fills the whole order at price: execution, position, trades, OCO partners and the entry's stop and target.</summary>
		void Fill(Order order, double price, DateTime time)
		{
			int quantity = order.Quantity - order.Filled;
			if (quantity <= 0) return;
			order.AvgFillPrice = price;
			order.Filled = order.Quantity;
			order.OrderState = OrderState.Filled;
			Execution execution = new Execution
			{
				Order = order,
				Instrument = order.Instrument,
				Name = order.Name,
				MarketPosition = order.IsBuy ? MarketPosition.Long : MarketPosition.Short,
				Quantity = quantity,
				Price = price,
				Time = time,
			};
			Executions.Add(execution);
			Report(order);
			Queue(() => OnExecution(execution));
			Book(order.IsBuy ? quantity : -quantity, price, time);
			Queue(() => OnPositionUpdate(Position));

			if (!string.IsNullOrEmpty(order.Oco))
				foreach (Order partner in orders.Where(o => o != order && o.Oco == order.Oco && o.IsWorking).ToList())
					CancelOrder(partner);

			Entry entry;
			if (entries.TryGetValue(order.Name, out entry) && entry.Order == order && order.FromEntrySignal == "")
			{
				entry.Open += quantity;
				PlaceExits(order.Name, entry);
			}
			else if (order.OrderAction == OrderAction.Sell || order.OrderAction == OrderAction.BuyToCover)
			{
				int left = quantity;
				foreach (KeyValuePair<string, Entry> e in entries.Where(e => e.Value.Open > 0 && (e.Value.Order.OrderAction == OrderAction.Buy) == (order.OrderAction == OrderAction.Sell)
					&& (order.FromEntrySignal == "" || e.Key == order.FromEntrySignal)).ToList())
				{
					int covered = Math.Min(left, e.Value.Open);
					e.Value.Open -= covered;
					left -= covered;
					PlaceExits(e.Key, e.Value);
					if (left == 0) break;
				}
			}
		}

		/// <summary>Applies a signed quantity at price to the position; what it closes becomes a trade.</summary>
		void Book(int signed, double price, DateTime time)
		{
			int held = Position.MarketPosition == MarketPosition.Long ? Position.Quantity : -Position.Quantity;
			if (held != 0 && Math.Sign(held) != Math.Sign(signed))
			{
				int closed = Math.Min(Math.Abs(held), Math.Abs(signed));
				double points = (price - Position.AvgPrice) * Math.Sign(held);
				Performance.AllTrades.Add(new Trade
				{
					EntryPrice = Position.AvgPrice,
					ExitPrice = price,
					MarketPosition = Position.MarketPosition,
					Quantity = closed,
					ProfitPoints = points,
					ProfitCurrency = points * Instrument.MasterInstrument.PointValue,
					ExitTime = time,
				});
			}
			int now = held + signed;
			if (now == 0) { Position.AvgPrice = 0; }
			else if (held == 0 || Math.Sign(now) != Math.Sign(held)) Position.AvgPrice = price;
			else if (Math.Abs(now) > Math.Abs(held)) Position.AvgPrice = (Position.AvgPrice * Math.Abs(held) + price * Math.Abs(signed)) / Math.Abs(now);
			Position.Quantity = Math.Abs(now);
			Position.MarketPosition = now > 0 ? MarketPosition.Long : now < 0 ? MarketPosition.Short : MarketPosition.Flat;
		}
	}
}
