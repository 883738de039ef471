/*
 * Base NinjaTrader strategy that turns a one-shot trade signal into entry orders with attached
 * stop-loss and profit-target orders, then manages those orders while the position is open. A
 * subclass sets tradeSignal and the entry prices before ProcessBarUpdate runs. ProcessBarUpdate
 * then applies the session gate and the daily P&L gate, submits entries through SubmitOrders and
 * _EnterLong/_EnterShort, and tightens stops with the break-even, trailing and ATR rules. Each
 * entry gets an OrderTracker in activeTrades, keyed by signal name. The order, execution and
 * position callbacks update these trackers, and CleanupOrderLists removes them after a quiet
 * period measured in ticks. The self_* wrappers send orders either to NinjaTrader's managed
 * methods or to an in-class unmanaged layer of FinalOrder wrappers that tracks covered quantity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using NinjaTrader.Data;
using NinjaTrader.Cbi;
using NinjaTrader.Indicator;
using NinjaTrader.Gui.Chart;
using System.Drawing.Drawing2D;
using System.Text;

namespace NinjaTrader.Strategy
{
	/// <summary>
	/// Base final strategy class
	/// </summary>
	public abstract class FinalStrategy : NinjaTrader.Strategy.Strategy
	{
		/// <summary>
		/// SubmitOrders maps this to NinjaTrader's OrderType for ATM entries, and
		/// _EnterLong/_EnterShort use it to choose which submission method to call.
		/// </summary>
		public enum EEntryOrderType { Market = 0, Limit = 1, StopLimit = 2, StopMarket = 3 }

		/// <summary>
		/// Selects the moving average that getMA returns. Any other value makes getMA return null.
		/// </summary>
		public enum MAType { SMA = 0, EMA = 1, HMA = 2, WMA = 3, LinReg = 4 }

		/// <summary>
		/// HandleTrailingStop measures trailing profit from one of three prices: the position
		/// average, the tracker's own fill price, or initialEntryPrice, which is recorded when the
		/// position opened.
		/// </summary>
		public enum StopLossBasePriceMode { PositionAverage = 0, OrderAverage = 1, InitialEntry = 2 }

		/// <summary>
		/// ProcessBarUpdate lets a long signal through only for Long or Both, and a short signal
		/// only for Short or Both. None blocks both directions.
		/// </summary>
		public enum TradeBiasFilter { None = 0, Long = 1, Short = 2, Both = 3 }

		public enum TradeBiasFilter2 { Long = 1, Short = 2, Both = 3 }

		public enum TradeBiasFilter3 { Long = 1, Short = 2 }

		/// <summary>
		/// Global field for the entire strategy
		/// </summary>
		protected bool init = false;

		#region Strategy control params

		/// <summary>
		/// date to help debuging
		/// </summary>
		private DateTime logStartDate = DateTime.MinValue;
		/// <summary>
		/// trace() writes a log line only while the bar time falls within ddbgLength minutes from
		/// this moment.
		/// </summary>
		protected DateTime ddbgDate = new DateTime(2009, 12, 10, 7, 12, 0);
		/// <summary>
		/// In Minutes
		/// </summary>
		protected int ddbgLength = 120;

		#endregion

		#region Entry & Exit params
		/// <summary>
		/// When false, a long signal is ignored while short and a short signal is ignored while
		/// long. When true, the opposite signal is submitted against the open position.
		/// </summary>
		protected bool takeReverse = false;

		/// <summary>
		/// The order type of go long / short orders.
		/// </summary>
		protected EEntryOrderType orderType = EEntryOrderType.Market;
		/// <summary>
		/// Together with useDailyLimits, this narrows the stop and target tick distances of new
		/// entries to what is left of the daily loss and profit budgets.
		/// </summary>
		protected bool DailyGoalsStopTargetAdjust = false;
		/// <summary>
		/// When the daily limits are breached, ProcessBarUpdate also exits every open trade at
		/// market instead of only blocking new signals.
		/// </summary>
		protected bool ExitOnDailyGoals = false;
		/// <summary>
		/// Use Stop and Profit target or just close positions on reverse signal
		/// </summary>
		protected bool useStopandTarget = true;
		/// <summary>
		/// Allow more than one open position in the same direction
		/// </summary>
		protected bool allowMultipleEntriesPerDirection = false;
		/// <summary>
		/// When the position is not already in the signal's direction, entryIndex starts again at
		/// 1, so signal names restart at "_1" after the trade closes or reverses.
		/// </summary>
		protected bool resetMultipleEntriesCount = true;
		/// <summary>
		/// Is the order should be GTC
		/// </summary>
		protected bool liveUntilCancelled = false;
		/// <summary>
		/// When false, lastSignalBar lets only one signal through per bar of the current series.
		/// </summary>
		protected bool AllowMultipleSignalsSameBar = false;
		/// <summary>
		/// When false, a good-till-cancelled non-market entry first cancels pending entries of the
		/// opposite side. When true, managed entries carry entryOcoId as their OCO group instead.
		/// </summary>
		protected bool AllowTwoSideTrade = false;
		/// <summary>
		/// Set entry OCO id prefix
		/// </summary>
		protected string EntryOcoIDPrefix = null;

		/// <summary>
		/// Built by _EnterLong/_EnterShort as the prefix followed by "[index]", and read by
		/// ManagedOrders when it submits a two-sided entry.
		/// </summary>
		private string entryOcoId = null;

		/// <summary>
		/// Additional information attached to each new trade
		/// </summary>
		protected string EntryAdditionalInfo;

		#endregion

		#region Debug params

		/// <summary>
		/// Controls if execution should be printed to the file log
		/// </summary>
		protected bool enableExecutionLog = true;

		#endregion

		#region Orders

		/// <summary>
		/// Controls the submited order signal prefix
		/// </summary>
		protected string orderPrefix = "";

		/// <summary>
		/// Appended to signal names when several entries per direction are allowed. It is
		/// incremented after each submission so the next entry gets a new name.
		/// </summary>
		private int entryIndex = 1;

		#endregion

		#region DrawStops control params

		/// <summary>
		/// Controls if DrawStops indicator should be enabled
		/// </summary>
		protected bool drawStops = false;
		/// <summary>
		/// Rest the indicators filter string to watch one symbol only
		/// </summary>
		protected string drawStops_filterSymbolName = null;
		/// <summary>
		/// These drawing settings are copied into the DrawStop instance once, when ProcessBarUpdate
		/// creates it. Changing them later has no effect on that instance.
		/// </summary>
		protected bool drawStopsLines_enableDrawExecutions = false;
		protected bool drawStopsLines_enableDrawExecutionsText = true;
		protected bool drawStopsLines_enableDrawStopLine = true;
		protected bool drawStopsLines_enableDrawTargetLine = true;
		protected bool drawStopsLines_enableDrawEntryLine = false;
		protected int drawStopsLines_signalSize = 5;
		protected bool drawStopsLines_addSignalName = false;
		protected Pen drawStopsLines_targetLine = new Pen(Color.Blue, 2);
		protected Pen drawStopsLines_stopLine = new Pen(Color.Black, 2);
		protected Pen drawStopsLines_entryLine = new Pen(Color.Green, 1);

		#endregion

		#region RtOrders control params

		/// <summary>
		/// Should RtOrders will be drawn
		/// </summary>
		protected bool drawRTOrders = false;
		/// <summary>
		/// Default length of RtOrder: 20
		/// </summary>
		protected int drawRTOrders_LineLength = 20;
		/// <summary>
		/// true while processing real-time bars
		/// </summary>
		private bool isRealtime = false;

		#endregion

		#region Strategy run-time state variables

		/// <summary>
		/// The expected trading signal
		/// </summary>
		protected MarketPosition tradeSignal = MarketPosition.Flat;
		/// <summary>
		/// Entry Long Limit price or LimitOrder.Long signal
		/// </summary>
		protected double longLimitPrice = double.NaN;
		/// <summary>
		/// Entry Short Limit price or LimitOrder.Short signal
		/// </summary>
		protected double shortLimitPrice = double.NaN;
		/// <summary>
		/// Entry Long Stop price
		/// </summary>
		protected double longStopPrice = double.NaN;
		/// <summary>
		/// Entry Short Stop price
		/// </summary>
		protected double shortStopPrice = double.NaN;
		/// <summary>
		/// A stop given as a price. NaN means the stop falls back to usedStopLoss ticks.
		/// ProcessBarUpdate resets it to NaN after every update.
		/// </summary>
		protected double initialStopLoss = double.NaN;
		/// <summary>
		/// Price-level targets for target slots 1 to 3. NaN means a tick-based target is used.
		/// These are reset to NaN together with initialStopLoss.
		/// </summary>
		protected double initialTarget1 = double.NaN;
		protected double initialTarget2 = double.NaN;
		protected double initialTarget3 = double.NaN;

		/// <summary>
		/// How much to add to max qnt if target 1 isn't set to zero.
		/// </summary>
		protected int useTarget1 = 0;
		/// <summary>
		/// How much to add to max qnt if target 2 isn't set to zero.
		/// </summary>
		protected int useTarget2 = 0;
		/// <summary>
		/// How much to add to max qnt if target 3 isn't set to zero.
		/// </summary>
		protected int useTarget3 = 0;
		/// <summary>
		/// If your indicator values has been updated intrabar, set it to true will update the stop values in each tick event.
		/// </summary>
		protected bool adjustStopIntraBar = false;

		/// <summary>
		/// Create a filter of opposite directions signals, only one is allowed to pass through.
		/// </summary>
		protected TradeBiasFilter tradeBiasFilter = TradeBiasFilter.Both;

		/// <summary>
		/// HandleTrailingStop reads this to decide which entry price the profit in ticks is
		/// measured from.
		/// </summary>
		protected StopLossBasePriceMode stopLostBasePrice = StopLossBasePriceMode.InitialEntry;

		/// <summary>
		/// On Event Position Updated set this value to the position avg. price if cuuently Flat
		/// </summary>
		protected double initialEntryPrice = double.NaN;

		/// <summary>
		/// On Event Position Updated set this value to the last bar number if cuuently Flat
		/// </summary>
		protected int initialEntryBar = 0;

		/// <summary>
		/// OnPositionUpdate compares against this to detect a position opening, closing or
		/// reversing.
		/// </summary>
		private MarketPosition previousPosition = MarketPosition.Flat;

		#endregion

		#region Strategy ATM mode

		/// <summary>
		/// Set to a value to execute the entry signal via ATM strategy instead of the standard Enter Long/Enter Short methods.
		/// </summary>
		protected string ATMStrategyName = "";
		/// <summary>
		/// When ATMStrategyName isn't empty this variable is set to true
		/// </summary>
		protected bool atmMode = false;
		/// <summary>
		/// Used in ATM mode to store the ATM strategy Id as assigned by AtmStrategyCreate
		/// </summary>
		protected string ATM_strategyId;
		/// <summary>
		/// Used in ATM mode to store the ATM execution order id as assigned by AtmStrategyCreate
		/// </summary>
		protected string ATM_orderId;

		#endregion

		/// <summary>
		/// Object database to store all TradeInfo by entry signal
		/// </summary>
		internal Dictionary<string, OrderTracker> activeTrades = new Dictionary<string, OrderTracker>();

		/// <summary>
		/// Simulated Stop entry orders
		/// </summary>
		internal Dictionary<string, OrderTracker> simulatedStopTrades = new Dictionary<string, OrderTracker>();

		/// <summary>
		/// Get the help to keep track on the trades associated with the strategy
		/// </summary>
		protected string logPrefix;

		/// <summary>
		/// The last execution name
		/// </summary>
		protected string lastExecution;

		#region Miscellaneous

		/// <summary>
		/// Stays null until EnableCanvas runs. Every drawing helper checks it, or the plot objects
		/// under it, before drawing.
		/// </summary>
		protected CanvasIndicator canvas = null;

		/// <summary>
		/// Created lazily on the primary series, and only when drawStops is set and a canvas
		/// exists.
		/// </summary>
		private DrawStopBase drawStop = null;

		/// <summary>
		/// 0 or 1
		/// </summary>
		protected int executionBIP = 0;

		/// <summary>
		/// When zero or more, ManagedOrders records this series index on new orders instead of the
		/// submitting one. CancelExpiredOrders and the stop and target helpers then use it.
		/// </summary>
		protected int checkCancelBIP = -1;

		/// <summary>
		/// The stop distance in ticks for the current signal. int.MaxValue means no tick-based
		/// stop, which is the value used when useStopandTarget is off.
		/// </summary>
		protected int usedStopLoss = 0;

		/// <summary>
		/// An upper bound on target ticks, set from the remaining daily profit. int.MaxValue means
		/// no bound and no tick-based target.
		/// </summary>
		private int maxTargetTicks = 0;

		/// <summary>
		/// Targeted statistics
		/// </summary>
		protected int tradeCount_losers = 0;

		/// <summary>
		/// Targeted statistics
		/// </summary>
		protected int tradeCount_winners = 0;

		/// <summary>
		/// Targeted statistics
		/// </summary>
		protected int tradeCount_totals = 0;

		protected bool useAvoidDuplicateOrder = true;

		/// <summary>
		/// Counts closed losing trades. ResetDailyValues clears it when the session rolls over.
		/// </summary>
		protected int dailyLossersCount = 0; // reset each day

		/// <summary>
		/// Accumulates pendingSignalCount as trades close. It is reset each session.
		/// </summary>
		protected int dailyTradesSignalCount = 0; // reset each day

		/// <summary>
		/// Signals submitted since the last closed trade
		/// </summary>
		private int pendingSignalCount = 0;

		/// <summary>
		/// P&amp;L of the trades processed in the latest batch of updatePnL, in currency.
		/// </summary>
		internal double barTradePnl = 0;
		/// <summary>
		/// Realized currency P&amp;L since the session began. Together with unrealizedPnl it drives
		/// the daily limits.
		/// </summary>
		internal double dailyPnl = 0d;
		internal int dailyTicks = 0;
		/// <summary>
		/// Realized P&amp;L since start-up. It is never reset and feeds GetAccountBalance.
		/// </summary>
		internal double totalRealizedPnl = 0;
		internal int tradedQuantity = 0;

		/// <summary>
		/// Open P&amp;L over all positions at the latest close. It is recomputed on every updatePnL
		/// call.
		/// </summary>
		internal double unrealizedPnl = 0;

		/// <summary>
		/// The number of entries in Performance.AllTrades already counted. updatePnL processes only
		/// the entries after this index.
		/// </summary>
		private int processedTradeCount = 0;

		private DateTime lastUpdateTime = System.DateTime.MinValue;

		/// <summary>
		/// The bar number of the last submitted signal. Unless AllowMultipleSignalsSameBar is set,
		/// it blocks another signal on that bar.
		/// </summary>
		internal int lastSignalBar = 0;

		/// <summary>
		/// The highest trailing level applied to a long. A new long signal resets it to 0. Once a
		/// higher level has been applied, lower levels stop trailing.
		/// </summary>
		protected int lastTrailingStopLevel_Long = 0;

		protected int lastTrailingStopLevel_Short = 0;

		/// <summary>
		/// A new non-flat signal that differs from this one makes ProcessBarUpdate try cleanup
		/// immediately.
		/// </summary>
		protected MarketPosition lastTradeSignal = MarketPosition.Flat;

		/// <summary>
		/// Set once the strategy start-up work was done
		/// </summary>
		private bool isStrategyStarted = false;

		/// <summary>
		/// Incremented once per ProcessBarUpdate call. It is the clock for the tick delays that
		/// defer tracker removal after order activity.
		/// </summary>
		protected long tickCounter = 0;

		/// <summary>
		/// The bar number stamped on fills as fillBar. In real-time tick mode it is set one ahead
		/// of CurrentBar at the end of each update.
		/// </summary>
		protected int currentBarCounter = 0;

		/// <summary>
		/// last order event occurred at last tickProcessed
		/// </summary>
		private long lastOrderEventTick = 0;

		/// <summary>
		/// tigger checkStop events
		/// </summary>
		protected int checkStopBIP = -1;

		/// <summary>
		/// Adds the instrument name to signal names and makes MatchesEntry ignore trackers that
		/// belong to another series.
		/// </summary>
		internal bool multiInstruments = false;

		/// <summary>
		/// Makes PreStrategy register this instance in the shared static registry, and
		/// OnTermination remove it.
		/// </summary>
		internal bool useStrategyRegistry = false;

		internal bool useBackColor = false;

		/// <summary>
		/// The primary bar on which CleanupOrderLists last ran. Cleanup is retried on each update
		/// until it has run for the current bar.
		/// </summary>
		private int lastCleanupBar;
		#endregion

		protected bool useDataBox = false;

		protected bool useDataBox_OnOtherBIP = true;

		protected bool dataBox_traceOnValueChange = false;

		protected bool forceDataBoxDump = false;

		protected bool dataBox_DisplayOrders = true;

		protected bool dataBox_Trace = true;

		protected bool dataBox_ShowByDefault = true;

		/// <summary>
		/// Cleared at the start of every update. Set when an entry submission returned no order and
		/// no simulated stop entry was created.
		/// </summary>
		protected bool OrderSubmiteError = false;

		/// <summary>
		/// The number format used by the double overload of dataBox.
		/// </summary>
		private string dataBoxNumberFormat = "F4";

		/// <summary>
		/// Set by market entries, exits by target, and position updates. A cancelled or rejected
		/// unfilled market order resets it to the real position.
		/// </summary>
		public MarketPosition expectedPosition = MarketPosition.Flat;

		/// <summary>
		/// The tickCounter value at which expectedPosition was last set.
		/// </summary>
		protected long expectedPositionTick = 0;

		/// <summary>
		/// When useExtremeLog is set, every log call is also appended here. ProcessBarUpdate shows
		/// it in the data box under "Print@" and starts a new buffer on each new bar.
		/// </summary>
		private StringBuilder extremeLogBuffer = new StringBuilder(10000);

		private int extremeLogBar = 0;

		protected bool useExtremeLog = false;		//use for debuging only!

		internal bool extraHookEnabled = false;

		#region Manual Orders
		/// <summary>
		/// When on TakeRealtimeOrder will use manualOrders instead of NT order management.
		/// Use this flag if you want to handle your own wayward NT orders.
		/// </summary>
		protected bool managedOrders = false;

		/// <summary>
		/// When on manualOrders = true, Stop and Target Orders will also be submited using manualOrders.
		/// </summary>
		protected bool managedStopAndTarget = false;

		/// <summary>
		/// With managed stops and targets, ApplyStopOrder submits stop-limit exits in real time and
		/// plain stop exits on historical bars.
		/// </summary>
		protected bool managedStopAndTarget_StopLoss_UseStopLimit = true;

		/// <summary>
		/// The number of ticks between the stop price and the limit price of a stop-limit exit.
		/// </summary>
		protected int stopLossLimitOffset = 10;

		protected bool handleOverfill = false;

		#endregion

		protected bool strategyTradingEnabled = true;

		/// <summary>
		/// The end of the session that updatePnL last looked up. Passing it triggers
		/// ResetDailyValues.
		/// </summary>
		private DateTime sessionEndTime = System.DateTime.MinValue;

		/// <summary>
		/// Set once CheckEOD has exited and cancelled outside trading hours. Cleared again inside
		/// trading hours.
		/// </summary>
		internal bool eodExitDone = false;

		/// <summary>
		/// On each new session set as true if self.trade were valid at the first bar of the session
		/// </summary>
		private bool sessionTradable = false;

		/// <summary>
		/// The bar on which sessionTradable was last refreshed for background colouring.
		/// </summary>
		private int lastSessionCheckBar = 0;

		#region Advance Condition Structure

		/// <summary>
		/// The running result of the Cond chain. It is true until the first failing condition.
		/// </summary>
		protected bool cond_value = true;

		protected string cond_resaon = "";

		protected string cond_name = "";

		#endregion

		#region LineMarker

		/// <summary>
		/// One PlotHelper per name, created on first use by GetLineMarker.
		/// </summary>
		private Dictionary<string, PlotHelper> lineMarkers = new Dictionary<string, PlotHelper>();

		#endregion

		#region barPO object

		/// <summary>
		/// Per-bar plot object sets. They are created only by EnableCanvas when useDataBox is set.
		/// </summary>
		private Dictionary<int, PlotObjects> barPlotObjects = null;

		#endregion

		#region Data Box

		/// <summary>
		/// Maps absolute bar index to data box name-value pairs. It is null unless useDataBox was
		/// set when EnableCanvas ran.
		/// </summary>
		internal Dictionary<int, Dictionary<string, string>> dataBoxValues = null;

		#endregion

		/// <summary>
		/// A snapshot of the data box
		/// </summary>
		private string lastDataBoxSnapshot = "";

		/// <summary>
		/// The text last drawn by Plot_PausedText, kept so the same text is not drawn again.
		/// </summary>
		private string pausedText = string.Empty;

		protected int pausedText_XOffset = 2;


		#region Entry & Exit params

		/// <summary>
		/// Qnt for the profit target #1
		/// </summary>
		protected int target1 = 0;
		/// <summary>
		/// Qnt for the profit target #2
		/// </summary>
		protected int target2 = 0;
		/// <summary>
		/// Qnt for the profit target #3
		/// </summary>
		protected int target3 = 0;
		/// <summary>
		/// Contract counts for the three target slots. A slot with 0 submits no entry. TotalQnt
		/// sums these slots together with the four extras.
		/// </summary>
		protected int qntTarget1 = 1;
		protected int qntTarget2 = 0;
		protected int qntTarget3 = 0;
		/// <summary>
		/// In this class the extra quantities count only in TotalQnt and in SName's choice of a
		/// plain or suffixed signal name.
		/// </summary>
		protected int qntExtraA = 0;
		protected int qntExtraB = 0;
		protected int qntExtraC = 0;
		protected int qntExtraD = 0;

		/// <summary>
		/// Set to some value to override trade signal initial stop.
		/// </summary>
		protected int stopLoss = 0;
		protected bool beUse = false;
		/// <summary>
		/// The profit level to activate the breakeven
		/// </summary>
		protected int beLevel = 0;
		/// <summary>
		/// The break-even trigger price, used only when beLevel is 0. NaN disables break-even.
		/// </summary>
		protected double beLevelPrice = double.NaN;
		/// <summary>
		/// Ticks beyond the fill price at which the break-even stop is placed.
		/// </summary>
		protected int beOffset = 0;

		#endregion

		#region Session Session params
		/// <summary>
		/// The first trading session window. Equal start and end times are passed through unchanged
		/// to the base CanTrade check.
		/// </summary>
		protected TimeSpan sessionStart1 = new TimeSpan(0, 0, 0);
		protected TimeSpan sessionEnd1 = new TimeSpan(0, 0, 0);
		/// <summary>
		/// The optional second session window. It is ignored when its start equals its end.
		/// </summary>
		protected TimeSpan sessionStart2 = new TimeSpan(0, 0, 0);
		protected TimeSpan sessionEnd2 = new TimeSpan(0, 0, 0);
		#endregion

		#region Traling Stop params

		/// <summary>
		/// Enables the three-level trailing stop in HandleTrailingStop. PreStrategy turns it off in
		/// ATM mode.
		/// </summary>
		protected bool useTrailingStop = false;

		/// <summary>
		/// Profit level to lock trailing stop at
		/// </summary>
		protected int profitFloor1 = 20;

		/// <summary>
		/// Trailing Stop at this risk from profit level
		/// </summary>
		protected int profitRisk1 = 20;

		/// <summary>
		/// Profit level to lock trailing stop at
		/// </summary>
		protected int profitFloor2 = 30;

		/// <summary>
		/// Trailing Stop at this risk from profit level
		/// </summary>
		protected int profitRisk2 = 15;

		/// <summary>
		/// Profit level to lock trailing stop at
		/// </summary>
		protected int profitFloor3 = 40;

		/// <summary>
		/// Trailing Stop at this risk from profit level
		/// </summary>
		protected int profitRisk3 = 10;

		#endregion

		#region ATR Stop control multiplier 1.4, 14 period

		/// <summary>
		/// ATR stop settings: when enabled, a stop is placed this many ATRs of the given period
		/// away from the close.
		/// </summary>
		protected bool atrStopEnabled = false;

		protected int atrStop_period = 14;

		protected double atrStop_numberOfAtrs = 1.4;
		#endregion

		#region Daily Limits
		protected bool backtest = false;

		/// <summary>
		/// Activate to judge the profit and loss daily limits (by money)
		/// </summary>
		protected bool useDailyLimits = false;

		/// <summary>
		/// The daily profit goal in activate currency
		/// </summary>
		protected double dailyProfit = 0;

		/// <summary>
		/// The worst daily loss in active currency
		/// </summary>
		protected double dailyLoss = 0;
		#endregion

		#region ToolBarButton Control

		private Font rtOrderFont = new Font("Tahoma", 11);

		private ToolStrip toolStrip = null;

		protected string tsrPrefix = "";

		#endregion

		#region OpenRange

		/// <summary>
		/// Maps a price in whole ticks to the signed pending quantity at that price: buys positive,
		/// sells negative. UpdateRtOrders and RedrawRtOrders draw from it.
		/// </summary>
		private Dictionary<int, int> rtOrders = new Dictionary<int, int>();

		protected DateTime lastSessionORBegin = System.DateTime.MinValue;

		/// <summary>
		/// The open range cached between CalcOpenRange calls. MinValue means no range has been
		/// found for the session yet.
		/// </summary>
		private double openRangeHigh = double.MinValue;

		/// <summary>
		/// when opening rang is on this variable will help keeping the lower bound between recalculations
		/// </summary>
		private int openRangeStartOffset = 0;

		/// <summary>
		/// The matching low of the cached open range.
		/// </summary>
		private double openRangeLow;

		#endregion

		private string lastLicenseMessage = "";

		/// <summary>
		/// The result of the last license check. It is returned again until the license message
		/// text changes.
		/// </summary>
		private bool licenseValid = true;

		private int lastAlertBar = 0;

		#region ManagedOrders data structures

		/// <summary>
		/// The unmanaged order layer, keyed by signal name. It holds entry and exit wrappers, which
		/// ManagedCancelOrder and CancelExpiredOrders remove.
		/// </summary>
		internal Dictionary<string, FinalOrder> managedOrderMap = new Dictionary<string, FinalOrder>();
		#endregion

		/// <summary>
		/// Wraps a NinjaTrader order for the unmanaged layer. Most members pass through to the
		/// wrapped order, but FromEntrySignal and LiveUntilCancelled come from this wrapper's own
		/// fields. coveredQuantity records how much of a fill has been matched by opposite fills.
		/// </summary>
		public class FinalOrder : IOrder
		{

			public override string ToString()
			{
				return string.Format("Name={0} Qnt={1} Filled={2} Covered={3} fromEntrySignal={4} NtOrder={5}", Name, ntOrder.Quantity, ntOrder.Filled, coveredQuantity, this.entrySignalName, ntOrder);
			}

			internal int spareIndex;
			/// <summary>
			/// Token
			/// </summary>
			internal string ocoGroupId;
			/// <summary>
			/// Ninjatrader instance of IOrder rapped
			/// </summary>
			internal IOrder ntOrder;

			/// <summary>
			/// The good-till-cancelled flag given at submission. CancelExpiredOrders keeps such
			/// orders past their bar.
			/// </summary>
			internal bool liveUntilCancel;
			/// <summary>
			/// bar asset associated with order
			/// </summary>
			internal int entryBarsInProgress;
			/// <summary>
			/// fromEntrySignal
			/// </summary>
			internal string entrySignalName;
			/// <summary>
			/// Bar Number
			/// </summary>
			internal int entryBarIndex = 0;
			/// <summary>
			/// Covered quantity
			/// </summary>
			internal int coveredQuantity = 0;

			/// <summary>
			/// The caller fills in the link fields after construction. ManagedOrders does this for
			/// every order it submits.
			/// </summary>
			public FinalOrder(IOrder ntOrder)
			{
				this.ntOrder = ntOrder;
			}

			#region IOrder Members

			public OrderAction OrderAction
			{
				get
				{
					return ntOrder.OrderAction;
				}
			}

			public double AvgFillPrice
			{
				get
				{
					return ntOrder.AvgFillPrice;
				}
			}

			public int Filled
			{
				get
				{
					return ntOrder.Filled;
				}
			}

			/// <summary>
			/// Returns the linked entry signal stored by ManagedOrders, so exits submitted through
			/// the unmanaged layer point at their entry wrapper.
			/// </summary>
			public string FromEntrySignal
			{
				get
				{
					return this.entrySignalName;
				}
			}

			public Instrument Instrument
			{
				get
				{
					return ntOrder.Instrument;
				}
			}

			public double LimitPrice
			{
				get
				{
					return ntOrder.LimitPrice;
				}
			}

			/// <summary>
			/// Comes from the wrapper rather than the wrapped order, because ManagedOrders submits
			/// through SubmitOrder, which does not take this flag.
			/// </summary>
			public bool LiveUntilCancelled
			{
				get
				{
					return this.liveUntilCancel;
				}
			}

			public string Name
			{
				get
				{
					return ntOrder.Name;
				}
			}

			public string Oco
			{
				get
				{
					return ntOrder.Oco;
				}
			}

			public string OrderId
			{
				get
				{
					return ntOrder.OrderId;
				}
			}

			public OrderState OrderState
			{
				get
				{
					return ntOrder.OrderState;
				}
			}

			public OrderType OrderType
			{
				get
				{
					return ntOrder.OrderType;
				}
			}

			public int Quantity
			{
				get
				{
					return ntOrder.Quantity;
				}
			}

			public double StopPrice
			{
				get
				{
					return ntOrder.StopPrice;
				}
			}

			public DateTime Time
			{
				get
				{
					return ntOrder.Time;
				}
			}

			public TimeInForce TimeInForce
			{
				get
				{
					return ntOrder.TimeInForce;
				}
			}

			public string Token
			{
				get
				{
					return ntOrder.Token;
				}
			}

			public ErrorCode Error
			{
				get
				{
					return ntOrder.Error;
				}
			}

			public string NativeError
			{
				get
				{
					return ntOrder.NativeError;
				}
			}

			public bool OverFill
			{
				get
				{
					return ntOrder.OverFill;
				}
			}

			#endregion
		}

		/// <summary>
		/// Lets InstallToolBarItems re-invoke itself on the chart's UI thread.
		/// </summary>
		private delegate void ToolStripUpdateDelegate(ToolStripItem[] items);

		/// <summary>
		/// Static, so every strategy instance loaded in the same process shares one registry.
		/// </summary>
		internal static StrategyRegistry strategyRegistry = new StrategyRegistry();

		/// <summary>
		/// A list of running strategies, used to find other instances of the same concrete type.
		/// </summary>
		internal class StrategyRegistry
		{
			internal List<StrategyBase> registeredStrategies = new List<StrategyBase>();

			/// <summary>
			/// Adding an instance that is already registered does nothing.
			/// </summary>
			internal void Register(StrategyBase strategy)
			{
				if (!registeredStrategies.Contains(strategy))
				{
					registeredStrategies.Add(strategy);
				}
			}

			/// <summary>
			/// Returns -1 when the strategy is not registered.
			/// </summary>
			internal int GetIndex(StrategyBase strategy)
			{
				return registeredStrategies.IndexOf(strategy);
			}

			internal void Unregister(StrategyBase strategy)
			{
				if (registeredStrategies.Contains(strategy))
				{
					registeredStrategies.Remove(strategy);
				}
			}

			/// <summary>
			/// Returns the instances of exactly the same concrete type, without the caller itself.
			/// </summary>
			internal IList<StrategyBase> GetOtherInstances(StrategyBase strategy)
			{
				IList<StrategyBase> PeerStrategies = new List<StrategyBase>();
				foreach (StrategyBase strat in registeredStrategies)
				{
					// if same instance - then continue
					if (strat == strategy || strat.GetType() != strategy.GetType())
					{
						continue;
					}

					PeerStrategies.Add(strat);
				}

				return PeerStrategies;
			}

			/// <summary>
			/// Like GetOtherInstances, but the caller's own instance is included.
			/// </summary>
			internal IList<StrategyBase> GetSameTypeInstances(StrategyBase strategy)
			{
				IList<StrategyBase> PeerStrategies = new List<StrategyBase>();
				foreach (StrategyBase strat in registeredStrategies)
				{
					if (strat.GetType() != strategy.GetType())
					{
						continue;
					}

					PeerStrategies.Add(strat);
				}

				return PeerStrategies;
			}
		}

		/// <summary>
		/// Connects a toolbar button to the strategy. A click is routed through TriggerCustomEvent
		/// so the handler runs in the strategy's event context.
		/// </summary>
		internal class TradeButtonHandler
		{
			internal StrategyBase.CustomEvent customEventHandler;
			private FinalStrategy strategy;

			internal TradeButtonHandler(FinalStrategy strategy, StrategyBase.CustomEvent customEvent)
			{
				this.strategy = strategy;
				this.customEventHandler = customEvent;
			}

			internal void OnClick(object sender, EventArgs e)
			{
				try
				{
					strategy.TriggerCustomEvent(customEventHandler, 0, e);
				}
				catch (Exception ex)
				{
					// Exceptions from the handler are logged and swallowed here, so a failing
					// button does not propagate the exception into the chart's event handling.
					strategy.LogException("Trigger Button Event", ex);
				}
			}
		}

		#region Logging

		/// <summary>
		/// Formats and writes to the base log, with logPrefix added, either always or only within
		/// 24 hours of logStartDate when that is set. When useExtremeLog is set, the message is
		/// also kept in the in-memory buffer.
		/// </summary>
		protected void log(string msg, params object[] args)
		{
			if (logStartDate == DateTime.MinValue || (Time[0] >= logStartDate && Time[0] <= logStartDate.AddHours(24)))
			{
				base.log(logPrefix + msg, args);
			}
			if (useExtremeLog)
			{
				// Keeps the buffer bounded. Past about 28k characters it is replaced by a new
				// buffer that starts with a "<CUT>" marker.
				if (extremeLogBuffer.Length > 28096)
				{
					extremeLogBuffer = new StringBuilder(10000);
					extremeLogBuffer.AppendLine("<CUT>");
				}
				extremeLogBuffer.Append(logPrefix);
				extremeLogBuffer.AppendFormat(msg, args);
				extremeLogBuffer.AppendLine();
			}
		}

		/// <summary>
		/// Writes a "DDBG:" line only inside the debug window that starts at ddbgDate and lasts
		/// ddbgLength minutes.
		/// </summary>
		protected void trace(string msg, params object[] args)
		{
			if (Time[0] >= ddbgDate && Time[0] <= ddbgDate.AddMinutes(ddbgLength))
			{
				base.log(logPrefix + "DDBG: " + string.Format(msg, args));
			}
		}

		protected override void OnOrderTrace(DateTime timestamp, string message)
		{
			log("{0} Trace Order: {1}", timestamp, message);
		}

		protected void error(string msg, params object[] args)
		{
			base.error(logPrefix + string.Format(msg, args));
		}

		#endregion

		#region Signal names

		/// <summary>
		/// The suffix that tells the target slots apart. Subclasses may override it, for example to
		/// use letters.
		/// </summary>
		protected virtual string SNamePostfix(int index)
		{
			return index.ToString();
		}

		/// <summary>
		/// Adds the master instrument name and a dash when several instruments trade, so signal
		/// names stay unique per instrument.
		/// </summary>
		protected virtual string multiInstrumentsPrefix()
		{
			if (multiInstruments)
			{
				return Bars.Instrument.MasterInstrument.Name + "-";
			}
			return "";
		}

		/// <summary>
		/// Builds the entry signal name for a direction and target slot. Example with an empty
		/// prefix: slot 1 with only qntTarget1 set gives "Long". With qntTarget2 also set, slot 2
		/// gives "Long2". With multiple entries per direction and entryIndex 3, that becomes
		/// "Long2_3".
		/// </summary>
		protected virtual string SName(bool isLong, int index)
		{
			string result;
			// Slot 0 gives the bare base name without an entry index. Callers add "*" to it to
			// match every entry of that direction.
			if (index == 0)
			{
				result = orderPrefix + multiInstrumentsPrefix() + (isLong ? "Long" : "Short");
			}
			else
			{
				// When only the first slot has quantity, slot 1 drops its numeric suffix.
				if (qntTarget2 == 0 && qntTarget3 == 0 && qntExtraA == 0 && qntExtraB == 0 && qntExtraC == 0 && qntExtraD == 0 && index == 1)
				{
					result = isLong ? "Long" : "Short";
				}
				else
				{
					result = (isLong ? "Long" : "Short") + SNamePostfix(index);
				}
				if (allowMultipleEntriesPerDirection)
				{
					result = result + "_" + entryIndex.ToString();
				}
				result = orderPrefix + multiInstrumentsPrefix() + result;
			}
			return result;
		}

		#endregion

		#region FinalStrategy override NT methods

		// UPDATE GUI Related Plots
		internal void ProcessBarUpdate()
		{
			// Runs the per-update pipeline in a fixed order: start-up work, drawing on the primary
			// series, cleanup, P&L refresh, data box output, session and daily-limit gates, signal
			// submission, simulated stop triggers, reset of the one-shot signal fields, stop
			// adjustment, and cancellation of expired managed orders. ProcessBarUpdate calls
			// PreStrategy only until isStrategyStarted is set.
			if (!isStrategyStarted) PreStrategy();

			if (this.BarsInProgress == 0)
			{
				// Global Canvas - Auto
				if (canvas != null)
				{
					UpdateCanvas();

					// Init once
					if (drawStop == null && this.drawStops)
					{
						// The virtual CreateDrawStop lets subclasses supply their own
						// DrawStopBase. The settings are copied once, right after creation.
						drawStop = this.CreateDrawStop();

						drawStop.ShowExecutions = this.drawStopsLines_enableDrawExecutions;
						drawStop.ShowExecutionText = this.drawStopsLines_enableDrawExecutionsText;
						drawStop.ShowStopLine = this.drawStopsLines_enableDrawStopLine;
						drawStop.ShowTargetLine = this.drawStopsLines_enableDrawTargetLine;
						drawStop.ShowEntryLine = this.drawStopsLines_enableDrawEntryLine;
						drawStop.SignalSize = this.drawStopsLines_signalSize;
						drawStop.AddSignalName = this.drawStopsLines_addSignalName;
						drawStop.TargetPen = this.drawStopsLines_targetLine;
						drawStop.StopPen = this.drawStopsLines_stopLine;
						drawStop.EntryPen = this.drawStopsLines_entryLine;
					}
				}

				if (drawStop != null && this.BarsInProgress == 0)
				{
					// Feeds the bar's range and the current position to the stop drawing, then
					// redraws it.
					drawStop.ProcessBar(High[0], Low[0], Position, CurrentBar);
					drawStop.Redraw(true);
				}
			}

			// Historical bars are not redrawn. Real-time order lines are refreshed only on the
			// primary series.
			isRealtime = !Historical;
			if (isRealtime && drawRTOrders && this.BarsInProgress == 0)
			{
				RedrawRtOrders();
			}
			OrderSubmiteError = false;
			// Each call counts as one tick for the cleanup delays, whichever series triggered it.
			tickCounter++;
			currentBarCounter = this.CurrentBar;

			// Cleanup is attempted on each update until it has run for the current primary bar. It
			// is attempted again right away when a new non-flat signal differs from the previous
			// one.
			if (lastCleanupBar != CurrentBarArray[0] ||
				(this.tradeSignal != lastTradeSignal && this.tradeSignal != MarketPosition.Flat))
			{
				CleanupOrderLists();
			}
			// Runs before the gates so the daily limit check sees trades closed since the last
			// update.
			updatePnL();

			if (dataBox_DisplayOrders && useDataBox)
			{
				ShowOrdersInDataBox();
			}

			if (dataBox_Trace && useDataBox)
			{
				TraceDataBox();
			}

			bool canTrade = CanTrade();
			bool canTradePL = true;

			#region Daily PnL limits

			if (useDailyLimits)
			{
				// The currency value of one tick. Limits trip one tick early.
				double tickValue = Instrument.MasterInstrument.PointValue * TickSize;
				// Zero or NaN disables a limit. Example with PointValue 50 and TickSize 0.25, so
				// 12.5 per tick: a daily profit of 500 allows trading while realized plus open P&L
				// is at most 487.5. A daily loss of 300 allows it while the total is at least
				// -287.5.
				canTradePL = (double.IsNaN(dailyProfit) || dailyProfit == 0 || (dailyPnl + unrealizedPnl) <= (dailyProfit - tickValue)) &&
					(double.IsNaN(dailyLoss) || dailyLoss == 0 || (dailyPnl + unrealizedPnl) >= -(dailyLoss - tickValue));

				if (!canTradePL && ExitOnDailyGoals)
				{
					// Exits only when there is a position. In ATM mode this closes the ATM
					// strategy.
					if (PositionSign != 0)
					{
						ExitMarket("P&L Limits");
					}
				}
			}
			#endregion

			bool submitted = false;

			//TradeSignal Handling
			if (canTrade && canTradePL && (this.AllowMultipleSignalsSameBar || this.lastSignalBar != this.CurrentBar))
			{
				// initialize trade parameters
				if (this.useStopandTarget)
				{
					// Resets the per-signal stop and target bounds from the configured values
					// before the daily adjustment may narrow them.
					this.usedStopLoss = this.stopLoss;
				}
				else
				{
					this.usedStopLoss = int.MaxValue;
				}
				this.maxTargetTicks = int.MaxValue;

				#region Daily PnL Limits adjustment

				if (useDailyLimits && DailyGoalsStopTargetAdjust)
				{
					// The stop and target budgets are divided per contract. Currency-based
					// quantity uses DefaultQuantity instead of the target quantities.
					int qnt = this.TotalQnt();
					if (this.QuantityType == QuantityType.CurrencyStrategy)
					{
						qnt = this.DefaultQuantity;
					}

					if (!double.IsNaN(dailyLoss) && dailyLoss > 0)
					{
						// The loss still allowed today, per contract, is converted to ticks by
						// MoneyToTicks. Example: dailyLoss 300, dailyPnl -100, no open P&L and 2
						// contracts give 100 per contract. The stop becomes the smaller of the
						// configured stop and this value, or just this value when no stop is
						// configured. It is never less than 1 tick.
						int lossTicks = MoneyToTicks((dailyLoss + dailyPnl + unrealizedPnl) / (qnt));
						this.usedStopLoss = Math.Max(1, (this.usedStopLoss > 0) ?
							Math.Min(this.usedStopLoss, lossTicks) : lossTicks);
						// A price-level stop cannot be narrowed this way, so setting one together
						// with this mode throws.
						if (!double.IsNaN(this.initialStopLoss))
						{
							throw new Exception("initialStopLoss cannot be used with useDailyLimits && DailyGoalsStopTargetAdjust\nadjust initialStopLoss  manually or use stopLoss");
						}
					}

					if (!double.IsNaN(dailyProfit) && dailyProfit > 0)
					{
						// The remaining profit per contract, converted to ticks, caps the target.
						// Example: 500 goal, 200 realized, 2 contracts give 150 per contract. The
						// cap is at least 1 tick.
						int usedTarget = MoneyToTicks(((dailyProfit - dailyPnl - unrealizedPnl)) / (qnt));
						this.maxTargetTicks = Math.Max(1, usedTarget);
						// initialTarget returns slot 1's price, so only that slot is checked here.
						if (!double.IsNaN(this.initialTarget))
						{
							throw new Exception("initialTarget cannot be used with useDailyLimits && DailyGoalsStopTargetAdjust\nadjust initialTarget manually or use target?");
						}
					}
				}
				#endregion

				if (tradeSignal == MarketPosition.Long)
				{
					// A long is allowed when adding is permitted or the position is not already
					// long, and when reversing is permitted or the position is not short.
					if ((this.allowMultipleEntriesPerDirection || this.CurrentPosition.MarketPosition != MarketPosition.Long) &&
						(takeReverse || this.CurrentPosition.MarketPosition != MarketPosition.Short))
					{
						if (this.tradeBiasFilter == TradeBiasFilter.Long || this.tradeBiasFilter == TradeBiasFilter.Both)
						{
							// This signal is added to dailyTradesSignalCount when the next trade
							// closes.
							pendingSignalCount = 1;
							if (this.resetMultipleEntriesCount && this.CurrentPosition.MarketPosition != MarketPosition.Long)
							{
								// The counter is reset before naming, so SubmitOrders starts again
								// at "_1".
								entryIndex = 1;
							}
							// Marks order activity so that cleanup waits for the new orders to
							// settle before it removes any trackers.
							lastOrderEventTick = tickCounter;
							SubmitOrders(true);
							submitted = true;
							// Incremented after submission, so the next signal in the same
							// direction gets a different name.
							entryIndex++;
							this.lastSignalBar = this.CurrentBar;
							this.lastTradeSignal = MarketPosition.Long;
							// A fresh trade restarts trailing from level 1.
							this.lastTrailingStopLevel_Long = 0;
						}
					}
				}
				else if (tradeSignal == MarketPosition.Short)
				{
					if ((this.allowMultipleEntriesPerDirection || this.CurrentPosition.MarketPosition != MarketPosition.Short) &&
						(takeReverse || this.CurrentPosition.MarketPosition != MarketPosition.Long))
					{
						if (this.tradeBiasFilter == TradeBiasFilter.Short || this.tradeBiasFilter == TradeBiasFilter.Both)
						{
							pendingSignalCount = 1;
							if (this.resetMultipleEntriesCount && this.CurrentPosition.MarketPosition != MarketPosition.Short)
							{
								entryIndex = 1;
							}
							lastOrderEventTick = tickCounter;
							this.SubmitOrders(false);
							submitted = true;
							entryIndex++;
							this.lastSignalBar = this.CurrentBar;
							this.lastTradeSignal = MarketPosition.Short;
							this.lastTrailingStopLevel_Short = 0;
						}
					}
				}
			}

			// Signals dropped by the position, bias or same-bar checks, or by the daily limits,
			// are logged to the data box. Nothing is logged when the session gate fails.
			if ((tradeSignal != MarketPosition.Flat) && !submitted && canTrade)
			{
				dataBox("Ignore Signal", "{4} canTradePL:{0} Daily PnL {1} Unrealize PnL {2} Position {3} bias {5} lastTradeBar {6}", canTradePL, dailyPnl, unrealizedPnl, CurrentPosition.MarketPosition, tradeSignal, tradeBiasFilter, lastSignalBar);
			}

			#region Handle Manual Stop Order

			// Simulated stop entries are polled only on the execution series, because they are
			// entered there.
			if (this.BarsInProgress == executionBIP && simulatedStopTrades.Count > 0)
			{
				foreach (OrderTracker tracker in simulatedStopTrades.Values)
				{
					// not executed yet!
					if (tracker.EntryOrder() != null)
						continue;

					// A simulated stop entry triggers when the close reaches the stop level in the
					// trade's direction. Example: a long with entryStopPrice 100.50 fires once
					// Close >= 100.50. It then enters with a limit order at entryLimitPrice, the
					// limit price of the original stop-limit request.
					int dir = (tracker.position == MarketPosition.Long) ? 1 : -1;

					// enter trade if condition met
					if ((Close[0] * dir) >= (tracker.entryStopPrice * dir))
					{
						// The stop and target values (stopLossValue/stopLossMode and
						// targetValue/targetMode) were stored on the tracker when the
						// signal was processed, so they are replayed here now that an entry order
						// exists.
						IOrder entryOrder = null;
						// Once triggered, the entry is a limit order at the original stop-limit's
						// limit price, submitted on the execution series.
						if (dir > 0)
						{
							entryOrder = self_EnterLongLimit(executionBIP, liveUntilCancelled, tracker.Quantity(), tracker.entryLimitPrice, tracker.Name());
						}
						else
						{
							entryOrder = self_EnterShortLimit(executionBIP, liveUntilCancelled, tracker.Quantity(), tracker.entryLimitPrice, tracker.Name());
						}

						// Finish set Stop / Target orders
						_SetStopLoss(tracker.Name(), tracker.stopLossMode, tracker.stopLossValue, tracker.stopLimitOffset);
						_SetProfitTarget(tracker.Name(), tracker.targetMode, tracker.targetValue, "Init");

						// Storing the entry marks the tracker as triggered, so the check above
						// skips it from now on.
						tracker.EntryOrder(entryOrder);

						log("Simulated Stop entry hit, Excute Trade {0} {1} {2} {3} {4} {5} {6}", tracker.Name(), tracker.entryStopPrice, tracker.entryLimitPrice, tracker.stopLossMode, tracker.stopLossValue, tracker.targetMode, tracker.targetValue);
					}
				}
			}

			// The signal and its price-level stop and targets are cleared whether or not they were
			// used, so a filtered signal is dropped and not retried.
			this.tradeSignal = MarketPosition.Flat;
			this.initialStopLoss = double.NaN;
			this.initialTarget1 = double.NaN;
			this.initialTarget2 = double.NaN;
			this.initialTarget3 = double.NaN;

			#endregion
			#region Handling Go Stops

			// Stops are managed only while a position exists and stops are in use. Each tracker
			// that has an entry order and belongs to this series or to checkStopBIP is reviewed.
			if ((this.CurrentPosition.MarketPosition != MarketPosition.Flat) && this.useStopandTarget)
			{
				foreach (OrderTracker tracker in activeTrades.Values)
				{
					if (tracker.EntryOrder() == null || (tracker.barsInProgress != BarsInProgress && this.checkStopBIP != BarsInProgress))
					{
						log("Check Stop A29, trailing stop {0} {1} {2}", tracker.barsInProgress, BarsInProgress, checkStopBIP);
						continue;
					}

					string reason = "";

					// Break-even, then trailing, then ATR each move the stop only in the trade's
					// favour. The result is rounded to a tick and compared with the tracker's
					// current stop.
					double stopPrice = tracker.StopPrice();
					CheckBreakEven(tracker, ref stopPrice, ref reason);
					HandleTrailingStop(tracker, ref stopPrice, ref reason);
					HandleAtrStop(tracker, ref stopPrice, ref reason);

					stopPrice = RoundPrice(stopPrice);

					// Don't allow stop loss to go against market order direction
					if ((tracker.ResolvePosition() == MarketPosition.Long && tracker.StopPrice() > stopPrice) ||
						 (tracker.ResolvePosition() == MarketPosition.Short && tracker.StopPrice() < stopPrice))
					{
						stopPrice = tracker.StopPrice();
					}

					// Only do the update when NT stop is different
					if (!double.IsNaN(stopPrice) && tracker.StopPrice() != stopPrice)
					{
						// validate=true lets ApplyStopLoss pull a stop that is too close to the
						// market back to two ticks away.
						ApplyStopLoss(tracker, stopPrice, reason, true);
					}
				}
			}

			if (CalculateOnBarClose == false && !Historical)
			{
				// In real-time tick mode the forming bar is one ahead of CurrentBar. Fills get
				// this value in fillBar, which HandleTrailingStop compares against.
				currentBarCounter = this.CurrentBar + 1;
				if (drawStop != null && BarsInProgress == 0)
				{
					drawStop.PlotObjects.SetCurrentBar(this.CurrentBar + 1);
				}
			}

			#endregion

			// Secondary series write here only when useDataBox_OnOtherBIP is set.
			if (!(this.BarsInProgress != 0 && !this.useDataBox_OnOtherBIP))
			{
				// The "@" in the name keeps the key from getting a series suffix and keeps it out
				// of TraceDataBox's change detection.
				dataBox("Print@", extremeLogBuffer.ToString());

				if (extremeLogBar != this.CurrentBar)
				{
					extremeLogBuffer = new StringBuilder(10000);
					extremeLogBar = this.CurrentBar;
				}
			}

			// Acts only in managed-order mode.
			CancelExpiredOrders();

			if (extraHookEnabled)
			{
				// ExtraHook's body is empty here, so enabling it has no effect in this class.
				ExtraHook();
			}
		}

		/// <summary>
		/// Clean the order lists of closed trades
		/// </summary>
		private void CleanupOrderLists()
		{
			// Runs on every historical bar. In real time it runs only after a quiet period since
			// the last order event: 6 ticks with CalculateOnBarClose and 200 ticks otherwise.
			// Example: activity at tick 100 allows cleanup from tick 107 when calculating on bar
			// close.
			if (this.Historical ||
				(this.CalculateOnBarClose && this.lastOrderEventTick + 6L < this.tickCounter) ||
				(!this.CalculateOnBarClose && this.lastOrderEventTick + 200L < this.tickCounter))
			{
				// Recording the bar stops ProcessBarUpdate from calling again on this bar unless a
				// new signal arrives.
				lastCleanupBar = this.CurrentBarArray[0];
				// Several positions can share an instrument, and each instrument's trackers are
				// cleaned once per pass.
				List<Instrument> instruments = new List<Instrument>();

				foreach (IPosition position in base.Positions)
				{
					if (!instruments.Contains(position.Instrument))
					{
						CleanOrderList(position);
						instruments.Add(position.Instrument);
					}
				}
			}
		}

		#endregion

		#region General methods
		/// <summary>
		/// Should be called on every OnStartUp() !
		/// </summary>
		protected int TotalQnt() //on all barsINprogress
		{
			// The contract count of one full signal. It is used to split the daily budgets per
			// contract and to check the license quantity limit.
			return qntTarget1 + qntTarget2 + qntTarget3 + qntExtraA + qntExtraB + qntExtraC + qntExtraD;
		}

		protected virtual DrawStopBase CreateDrawStop()
		{
			// Draws onto the canvas's active plot objects, so it needs EnableCanvas to have run
			// first.
			return new DrawStops(canvas.activePlotObjects);
		}
		#endregion

		#region Stop&Target Methods


		/// <summary>
		/// Sends a new price stop for a tracker that has an entry order, and records the stop on
		/// the tracker. With validate set, a stop that would sit within two ticks of the close on
		/// the wrong side is pulled back. Example: long, close 100.00, tick 0.25 and a requested
		/// stop of 99.75 give a stop at 99.50.
		/// </summary>
		private void ApplyStopLoss(OrderTracker tracker, double stopPrice, string reason, bool validate)
		{
			stopPrice = RoundPrice(stopPrice);

			string entryName = tracker.EntryOrder().Name;
			if (tracker.ResolvePosition() == MarketPosition.Long && stopPrice > Close[0] - 2 * TickSize && validate)
			{
				log("IGNORE STOP LOSS MOVE, StopLoss Force exit long {0} Stop:{1} Close:{2} reason {3}", entryName, stopPrice, Close[0], reason);
				reason = reason + string.Format("!ADJUST Long SL from {0} To {1} Close {2} {3}", stopPrice, RoundPrice(Close[0] - 2 * TickSize), Close[0], tracker.EntryOrder().OrderState);
				stopPrice = RoundPrice(Close[0] - 2 * TickSize);
			}
			else if (tracker.ResolvePosition() == MarketPosition.Short && stopPrice < Close[0] + 2 * TickSize && validate)
			{
				log("IGNORE STOP LOSS MOVE, StopLoss Force exit short {0} Stop:{1} Close:{2} reason {3}", entryName, stopPrice, Close[0], reason);
				reason = reason + string.Format("!ADJUST Short SL from {0} To {1} Close {2} {3}", stopPrice, RoundPrice(Close[0] + 2 * TickSize), Close[0], tracker.EntryOrder().OrderState);
				stopPrice = RoundPrice(Close[0] + 2 * TickSize);
			}
			else
			{
				log("StopLoss change {0} Stop:{1} Close:{2} reason {3}", entryName, stopPrice, Close[0], reason);
			}
			// The price is passed through _SetStopLoss, so managed mode reprices its own stop
			// order and otherwise NinjaTrader's SetStopLoss is used.
			_SetStopLoss(entryName, CalculationMode.Price, stopPrice, stopLossLimitOffset);
			// The tracker's copy is what ProcessBarUpdate and SetStopPrice compare new stops
			// against.
			tracker.StopPrice(stopPrice);
			if (useDataBox)
			{
				dataBox("Change Stop: " + tracker.EntryOrder().Name, string.Format("{0} [{1}]", stopPrice, reason));
			}
		}

		/// <summary>
		/// In real-time exit by moving the target beyond the market, otherwise exit at market
		/// </summary>
		protected void SafeExitMarket(string entryName, string reason)
		{
			// On historical bars this exits at market. In real time it instead moves the target of
			// each matching trade 10 ticks through the close. Example: long, close 100.00 and tick
			// 0.25 put the target at 97.50, which fills immediately. SetTarget does this only when
			// a position exists and stops and targets are in use.
			if (this.Historical)
			{
				ExitMarket(entryName, reason);
			}
			else
			{
				log("SafeExitMarket {0} {1}", entryName, reason);
				foreach (OrderTracker tracker in activeTrades.Values)
				{
					// match entry signals
					if (!MatchesEntry(entryName, tracker))
					{
						continue;
					}

					dataBox("Exit: " + tracker.Name(), "{0}", reason);

					// close
					SetTarget(tracker.Name(),
						RoundPrice(Close[0] - 10 * TickSize *
						((tracker.ResolvePosition() == MarketPosition.Long) ? 1 : -1)));
				}
			}
		}

		/// <summary>
		/// For general Use
		/// </summary>
		protected void ExitMarket(string entryName, string reason)
		{

			// Exits each tracker that matches the signal pattern, according to its resolved
			// direction. An empty pattern matches every tracker. Trackers that resolve to flat are
			// skipped.
			log("ExitMarket {0} {1}", entryName, reason);

			foreach (OrderTracker tracker in activeTrades.Values)
			{
				// match entry signals
				if (!MatchesEntry(entryName, tracker))
				{
					continue;
				}

				dataBox("Exit: " + tracker.Name(), "{0}", reason);

				if (tracker.ResolvePosition() == MarketPosition.Long)
				{
					self_ExitLong(tracker.Name());
				}
				else if (tracker.ResolvePosition() == MarketPosition.Short)
				{
					self_ExitShort(tracker.Name());
				}
			}
		}

		/// <summary>
		/// Closes everything: in ATM mode through the ATM strategy, provided one was created, and
		/// otherwise through every tracked entry.
		/// </summary>
		protected void ExitMarket(string reason)
		{
			if (this.atmMode)
			{
				if (!string.IsNullOrEmpty(ATM_strategyId))
				{
					log("AtmStrategyClose {0}", this.ATM_strategyId);
					AtmStrategyClose(this.ATM_strategyId);
				}

			}
			else
			{
				ExitMarket("", reason);
			}
		}

		/// <summary>
		/// Exits a long by moving its target 10 ticks below the close, or by a market exit when no
		/// target order is attached. In both cases the position is then expected to be flat.
		/// </summary>
		private void ExitLongByTarget(string reason, OrderTracker tracker)	//Exit Long by modify the target price
		{
			if (tracker.targetOrder != null)
			{
				log("[{0}] Exit long by modify the target price {1}", reason, tracker.EntryOrder().Name);
				_SetProfitTarget(tracker.EntryOrder().Name, CalculationMode.Price, this.Close[0] - (10 * this.TickSize), "ExitByTarget");
			}
			else
			{
				log("[{0}] Target not found, Exit long {1}", reason, tracker.EntryOrder().Name);
				self_ExitLong(tracker.EntryOrder().Name);
			}

			this.SetExpectedPosition(MarketPosition.Flat);

		}

		/// <summary>
		/// Short counterpart: the target goes 10 ticks above the close.
		/// </summary>
		private void ExitShortByTarget(string reason, OrderTracker tracker)	//Exit Short by modify the target price
		{
			if (tracker.targetOrder != null)
			{
				log("[{0}] Exit short by modify the target price {1}", reason, tracker.EntryOrder().Name);
				_SetProfitTarget(tracker.EntryOrder().Name, CalculationMode.Price, this.Close[0] + (10 * this.TickSize), "ExitByTarget");
			}
			else
			{
				log("[{0}] Target not found, Exit short {1}", reason, tracker.EntryOrder().Name);
				self_ExitShort(tracker.EntryOrder().Name);
			}
			this.SetExpectedPosition(MarketPosition.Flat);
		}


		/// <summary>
		/// Records what the position should become, and on which tick, ahead of the position
		/// update.
		/// </summary>
		protected void SetExpectedPosition(MarketPosition pos)
		{
			this.expectedPosition = pos;
			this.expectedPositionTick = this.tickCounter;
		}

		/// <summary>
		/// Use ; do not override. (Isntead use ManagedOrders if possibale)
		/// </summary>
		/// <param name="isLong">Long or Short</param>
		protected virtual void SubmitOrders(bool isLong)
		{
			// ATM Mode
			if (this.atmMode)
			{
				// Historical bars do not support the ATM Strategy
				if (!this.Historical)
				{
					// ATM entries are created only in real time. Historical signals in ATM mode
					// submit nothing. A new strategy id and a new order id are generated for each
					// signal.
					this.ATM_strategyId = this.GetAtmStrategyUniqueId();
					this.ATM_orderId = this.GetAtmStrategyUniqueId();

					// Maps the entry type to an order type and passes the side's limit and stop
					// prices. The ATM template then manages the exits.
					if (this.AtmStrategyCreate(isLong ? OrderAction.Buy : OrderAction.SellShort,
						EntryOrderType == EEntryOrderType.Market ? OrderType.Market : (EntryOrderType == EEntryOrderType.Limit ? OrderType.Limit : (EntryOrderType == EEntryOrderType.StopLimit ? OrderType.StopLimit : OrderType.StopMarket)),
						isLong ? longLimitPrice : shortLimitPrice,
						isLong ? longStopPrice : shortStopPrice, this.TimeInForce, this.ATM_orderId, this.ATMStrategyName, this.ATM_strategyId))
					{
						log("Submited ATM Strategy: {0} {1} {2} Limit:{3} Stop:{4} tif {5} order {6} strategy {7}", this.ATMStrategyName, isLong ? OrderAction.Buy : OrderAction.SellShort, this.EntryOrderType, isLong ? longLimitPrice : shortLimitPrice, isLong ? longStopPrice : shortStopPrice, this.TimeInForce, this.ATM_orderId, this.ATM_strategyId);
					}
				}
			}
			else
			{
				// Submits up to three entries, one per target slot. A slot with zero quantity
				// submits nothing. A non-zero useTargetN overrides targetN as that slot's target
				// ticks.
				if (isLong)
				{
					this._EnterLong(1, useTarget1 == 0 ? target1 : useTarget1, this.initialTarget1, qntTarget1);
					this._EnterLong(2, useTarget2 == 0 ? target2 : useTarget2, this.initialTarget2, qntTarget2);
					this._EnterLong(3, useTarget3 == 0 ? target3 : useTarget3, this.initialTarget3, qntTarget3);
				}
				else
				{
					this._EnterShort(1, useTarget1 == 0 ? target1 : useTarget1, this.initialTarget1, qntTarget1);
					this._EnterShort(2, useTarget2 == 0 ? target2 : useTarget2, this.initialTarget2, qntTarget2);
					this._EnterShort(3, useTarget3 == 0 ? target3 : useTarget3, this.initialTarget3, qntTarget3);
				}
			}
		}

		/// <summary>
		/// SubmitOrders Part 2: sumbit orders by using this method with your own entry parameters
		/// </summary>
		protected virtual void SubmitOrders(EEntryOrderType EntryOrderType, bool liveUntilCancelled, int index, bool isLong, double stopPrice, double limitPrice, double initialStopLoss, double initialTarget, int qnt)
		{
			// Entry with caller-supplied parameters and no tick target. The target therefore comes
			// from initialTarget, or from maxTargetTicks when that is bounded. Unlike the signal
			// path, this increments entryIndex itself.
			if (isLong)
			{
				this._EnterLong(EntryOrderType, liveUntilCancelled, index, stopPrice, limitPrice, initialStopLoss, 0, initialTarget, qnt);
			}
			else
			{
				this._EnterShort(EntryOrderType, liveUntilCancelled, index, stopPrice, limitPrice, initialStopLoss, 0, initialTarget, qnt);
			}
			entryIndex++;
		}


		/// <summary>
		/// Same as the three-argument overload with the reason "Unknown".
		/// </summary>
		internal bool SetTarget(string signal, double price)
		{
			return this.SetTarget(signal, price, "Unknown");
		}

		/// <summary>
		/// Sets a price target on every matching tracker and stores it as the tracker's limit
		/// price. Returns false when flat, when stops and targets are off, or when nothing matched.
		/// </summary>
		internal bool SetTarget(string signal, double price, string reason)
		{
			log("FinalStrategy.SetTarget {0} {1} reason {2}", signal, price, reason);

			price = RoundPrice(price);

			bool changed = false;
			if (CurrentPosition.MarketPosition != MarketPosition.Flat && useStopandTarget)
			{
				foreach (OrderTracker tracker in this.activeTrades.Values)
				{
					if (!MatchesEntry(signal, tracker))
					{
						continue;
					}
					string entryName = tracker.Name();
					_SetProfitTarget(entryName, CalculationMode.Price, price, reason);
					tracker.LimitPrice(price);
					changed = true;
				}
			}
			return changed;
		}

		/// <summary>
		/// Find the first trade that is not flat
		/// </summary>
		internal OrderTracker FindActiveTrade(string signal)
		{
			// Returns the first matching tracker whose trade is not flat, in dictionary order, or
			// null.
			foreach (OrderTracker tracker in this.activeTrades.Values)
			{
				if (!MatchesEntry(signal, tracker))
				{
					continue;
				}

				if (tracker.CurrentPosition() != MarketPosition.Flat)
				{
					return tracker;
				}
			}
			return null;
		}

		/// <summary>
		/// True when any matching tracker has already moved to break-even.
		/// </summary>
		internal bool HasFlaggedTrade(string signal)
		{

			foreach (OrderTracker tracker in this.activeTrades.Values)
			{
				if (!MatchesEntry(signal, tracker))
				{
					continue;
				}

				if (tracker.MovedToBreakEven())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Collects the matching trackers in the given direction. Flat selects all matching
		/// trackers.
		/// </summary>
		internal IList<OrderTracker> GetTradesByPosition(string signal, MarketPosition marketPosition)
		{
			IList<OrderTracker> trades = new List<OrderTracker>();
			foreach (OrderTracker tracker in this.activeTrades.Values)
			{
				if (!MatchesEntry(signal, tracker))
				{
					continue;
				}
				if (tracker.CurrentPosition() == marketPosition || marketPosition == MarketPosition.Flat)
				{
					trades.Add(tracker);
				}
			}
			return trades;
		}

		/// <summary>
		/// The fill-weighted average entry price. Example: 2 filled at 100 and 1 filled at 103 give
		/// 101. NaN when nothing has filled.
		/// </summary>
		internal double GetAveragePrice(string signal)
		{
			double result = 0d;
			int filledQuantity = 0;
			foreach (OrderTracker tracker in this.activeTrades.Values)
			{
				if (!MatchesEntry(signal, tracker))
				{
					continue;
				}

				result += tracker.EntryOrder().AvgFillPrice * tracker.EntryOrder().Filled;
				filledQuantity += tracker.EntryOrder().Filled;
			}
			return (filledQuantity == 0) ? double.NaN : (result / filledQuantity);
		}

		internal bool MoveStop(string signal, double price, string reason)
		{
			return this.MoveStop(signal, price, reason, true);
		}

		/// <summary>
		/// Applies the price to every matching tracker without comparing it with the current stop,
		/// so the stop can move either way. The only limit is ApplyStopLoss's two-tick check when
		/// validate is set.
		/// </summary>
		internal bool MoveStop(string signal, double price, string reason, bool validate)
		{

			price = RoundPrice(price);

			bool changed = false;
			if (this.CurrentPosition.MarketPosition != MarketPosition.Flat && this.useStopandTarget)
			{
				foreach (OrderTracker tracker in this.activeTrades.Values)
				{
					if (!MatchesEntry(signal, tracker))
					{
						continue;
					}
					this.ApplyStopLoss(tracker, price, reason, validate);

					changed = true;
				}
			}
			return changed;
		}

		/// <summary>
		/// Moves each matching trade's stop to its fill price plus the offset, once per tracker.
		/// Example: a long filled at 100.00 with 2 ticks at 0.25 gets a stop at 100.50. Trackers
		/// that already moved are skipped.
		/// </summary>
		internal bool MoveToBreakEven(string signal, int offsetTicks)
		{

			bool changed = false;
			if (this.CurrentPosition.MarketPosition != MarketPosition.Flat && this.useStopandTarget)
			{
				foreach (OrderTracker tracker in this.activeTrades.Values)
				{
					if (!MatchesEntry(signal, tracker) || tracker.MovedToBreakEven())
					{
						continue;
					}

					int sign = (tracker.ResolvePosition() == MarketPosition.Long) ? 1 : -1;

					double price = RoundPrice(tracker.EntryOrder().AvgFillPrice + (sign) * offsetTicks * TickSize);
					log("MoveBE, move stop to {0}", price);
					ApplyStopLoss(tracker, price, "MoveToBE", true);
					tracker.MovedToBreakEven(true);
					changed = true;
				}
			}
			return changed;
		}

		/// <summary>
		/// Resets the target of each matching trade to a tick distance from its entry.
		/// _SetProfitTarget records the mode and value on the tracker.
		/// </summary>
		internal bool ChangeTargetTicks(string signal, int ticks)
		{
			bool changed = false;
			if (CurrentPosition.MarketPosition != MarketPosition.Flat && useStopandTarget)
			{
				foreach (OrderTracker tracker in activeTrades.Values)
				{
					if (!MatchesEntry(signal, tracker))
					{
						continue;
					}
					string entryName = tracker.EntryOrder().Name;
					_SetProfitTarget(entryName, CalculationMode.Ticks, ticks, "Change");
					changed = true;
				}
			}
			return changed;
		}

		/// <summary>
		/// Resets the target of each matching trade to an absolute price, rounded to a tick.
		/// </summary>
		internal bool ChangeTarget(string signal, double price)
		{

			price = RoundPrice(price);

			bool changed = false;
			if (CurrentPosition.MarketPosition != MarketPosition.Flat && useStopandTarget)
			{
				foreach (OrderTracker tracker in activeTrades.Values)
				{
					if (!MatchesEntry(signal, tracker))
					{
						continue;
					}
					string entryName = tracker.EntryOrder().Name;
					_SetProfitTarget(entryName, CalculationMode.Price, price, "Change");
					changed = true;
				}
			}
			return changed;
		}

		/// <summary>
		/// Validating variant of the stop setter.
		/// </summary>
		internal bool SetStopPrice(string signal, double price, string reason)
		{
			return this.SetStopPrice(signal, price, reason, true);
		}

		/// <summary>
		/// Tighten-only stop update. A long stop moves only up and a short stop only down. Example:
		/// a long stop at 99.00 moves to 99.50, but a request for 98.50 changes nothing and returns
		/// false. In ATM mode this returns true without acting.
		/// </summary>
		internal bool SetStopPrice(string signal, double price, string reason, bool validate)
		{
			if (this.atmMode)
			{
				return true;
			}
			price = RoundPrice(price);

			bool changed = false;
			if (this.CurrentPosition.MarketPosition != MarketPosition.Flat && this.useStopandTarget)
			{
				foreach (OrderTracker tracker in this.activeTrades.Values)
				{
					if (!MatchesEntry(signal, tracker))
					{
						continue;
					}
					double newStop = tracker.StopPrice();
					// don't allow NT stop to go against the position
					if ((tracker.ResolvePosition() == MarketPosition.Long && price > newStop) ||
						 (tracker.ResolvePosition() == MarketPosition.Short && price < newStop))
					{
						newStop = price;
					}
					if (!(double.IsNaN(newStop) || tracker.StopPrice() == newStop))
					{
						ApplyStopLoss(tracker, newStop, reason, validate);
						changed = true;
					}
				}
			}
			return changed;
		}

		/// <summary>
		/// Change StopLoss to specific price, change stop independent from daily PnL
		/// </summary>
		internal bool ChangeStopLoss(string signal, double price, string reason)
		{
			// Moves the stop of each matching trade to the price in either direction. Unlike
			// SetStopPrice, it does not require useStopandTarget.
			price = RoundPrice(price);

			bool changed = false;
			if (this.CurrentPosition.MarketPosition != MarketPosition.Flat)
			{
				foreach (OrderTracker tracker in this.activeTrades.Values)
				{
					if (!MatchesEntry(signal, tracker))
					{
						continue;
					}
					string entryName = tracker.EntryOrder().Name;
					double newStop = price;
					if (!(double.IsNaN(newStop) || tracker.StopPrice() == newStop))
					{
						log("Change StopLoss {0} stop loss from {2} to {1} reason {3}", entryName, newStop, tracker.StopPrice(), reason);
						ApplyStopLoss(tracker, newStop, reason, true);
						changed = true;
					}
				}
			}
			return changed;
		}
		#endregion

		#region Protected Methods

		/// <summary>
		/// Entry method 99 means a market order.
		/// </summary>
		private void SignalMarketEntry(bool isLong)
		{
			TradeSignal(isLong, 99);
		}

		/// <summary>
		/// Sets only the direction. A positive value means long, a negative one short and zero
		/// flat. The order type and prices keep their current values.
		/// </summary>
		protected void TradeSignal(int signal)
		{
			this.tradeSignal = (signal > 0) ? MarketPosition.Long : ((signal < 0) ? MarketPosition.Short : MarketPosition.Flat);
		}

		/// <summary>
		/// Method 99 enters at market. Any other value places a limit that many ticks from the bid
		/// for a long or the ask for a short, using the close on historical bars or when no quote
		/// is available. Example: a long with bid 100.00, method -2 and tick 0.25 gives a limit at
		/// 99.50.
		/// </summary>
		protected void TradeSignal(bool isLong, int entryMethod)
		{
			this.tradeSignal = (isLong ? MarketPosition.Long : MarketPosition.Short);

			// entry method 99 is a market entry
			if (entryMethod == 99)
			{
				this.EntryOrderType = EEntryOrderType.Market;
			}
			else
			{
				this.EntryOrderType = EEntryOrderType.Limit;
				if (isLong)
				{
					this.longLimitPrice = ((Historical || double.IsNaN(GetCurrentBid())) ? Close[0] : GetCurrentBid()) + entryMethod * TickSize;
				}
				else
				{
					this.shortLimitPrice = ((Historical || double.IsNaN(GetCurrentAsk())) ? Close[0] : GetCurrentAsk()) - entryMethod * TickSize;
				}
			}
		}

		/// <summary>
		/// Limit entry at an explicit price. The price is rounded later by _EnterLong/_EnterShort.
		/// </summary>
		protected void TradeSignal(bool isLong, double entryPrice)
		{
			this.tradeSignal = (isLong ? MarketPosition.Long : MarketPosition.Short);

			this.EntryOrderType = EEntryOrderType.Limit;
			if (isLong)
			{
				longLimitPrice = entryPrice;
			}
			else
			{
				shortLimitPrice = entryPrice;
			}
		}
		#endregion

		#region PnL

		/// <summary>
		/// Adds each newly closed trade to the daily, session and lifetime totals. Each closed
		/// trade adds ProfitCurrency × Quantity. Example for ticks: 2.5 points at a tick of 0.25
		/// add 10 ticks to dailyTicks.
		/// </summary>
		protected void updatePnL()
		{
			if (Performance.AllTrades.Count != processedTradeCount)
			{
				barTradePnl = 0d;
				for (int i = processedTradeCount; i < Performance.AllTrades.Count; i++)
				{
					Trade trade = Performance.AllTrades[i];
					dailyPnl += trade.ProfitCurrency * trade.Quantity;
					barTradePnl += trade.ProfitCurrency * trade.Quantity;
					dailyTicks += (int)Math.Round(trade.ProfitPoints / TickSize);
					totalRealizedPnl += trade.ProfitCurrency * trade.Quantity;
					tradedQuantity += trade.Quantity;
					// pendingSignalCount is zeroed after the first trade, so a signal that closes
					// as several trades counts once.
					dailyTradesSignalCount += pendingSignalCount;
					pendingSignalCount = 0;
					// A trade with zero profit counts as a winner.
					if (trade.ProfitPoints < 0d)
					{
						dailyLossersCount++;
						tradeCount_losers++;
					}
					else
					{
						tradeCount_winners++;
					}
					tradeCount_totals++;
					log("Trade exited, Trade PnL {0}, Daily Lossers {1} Daily PnL {2} ticks {6} : tradeCount_losers={3} , tradeCount_winners={4} , tradeCount_totals={5} dailyTradesSignalCount {7}", trade.ProfitPoints, dailyLossersCount, dailyPnl, tradeCount_losers, tradeCount_winners, tradeCount_totals, dailyTicks, dailyTradesSignalCount);
					UpdatePnL(trade.ProfitPoints >= 0d, trade.ProfitCurrency * trade.Quantity);
				}
				processedTradeCount = Performance.AllTrades.Count;
			}

			DateTime time = Time[0];
			// The session end starts at MinValue, so the first call looks up the session and
			// resets the daily values. After that they reset each time a bar passes the stored
			// session end.
			if (time > sessionEndTime)
			{
				DateTime sessionBegin;
				BarsArray[0].Session.GetNextBeginEnd(time, out sessionBegin, out sessionEndTime);
				ResetDailyValues();
			}
			lastUpdateTime = time;
			// Open P&L is valued at the latest close of the series being processed.
			unrealizedPnl = GetUnrealizedPnL(Close[0]);
		}

		/// <summary>
		/// Called once for each closed trade, after the totals are updated. The base does nothing.
		/// </summary>
		protected virtual void UpdatePnL(bool winner, double tradeUsdPnL)
		{
		}

		/// <summary>
		/// Overrides that do not call this base leave these daily counters running across sessions.
		/// </summary>
		protected virtual void ResetDailyValues()
		{
			dailyLossersCount = 0;
			dailyTradesSignalCount = 0;
			dailyPnl = 0d;
			dailyTicks = 0;
		}

		/// <summary>
		/// Sums open P&amp;L over all non-flat positions at one price. It also writes the total to
		/// unrealizedPnl.
		/// </summary>
		protected double GetUnrealizedPnL(double price)
		{
			unrealizedPnl = 0d;
			foreach (NinjaTrader.Cbi.Position position in Positions)
			{
				if (position.MarketPosition != MarketPosition.Flat)
				{
					unrealizedPnl += position.GetProfitLoss(price, PerformanceUnit.Currency);
				}
			}
			return unrealizedPnl;
		}

		#endregion

		#region Entry methods

		/// <summary>
		/// Uses the signal state in the fields: entry type, good-till-cancelled flag, long prices
		/// and initialStopLoss.
		/// </summary>
		protected void _EnterLong(int index, int target, double initialTarget, int qnt)
		{
			_EnterLong(EntryOrderType, liveUntilCancelled, index, longStopPrice, longLimitPrice, initialStopLoss, target, initialTarget, qnt);
		}

		protected void _EnterShort(int index, int target, double initialTarget, int qnt)
		{
			_EnterShort(EntryOrderType, liveUntilCancelled, index, shortStopPrice, shortLimitPrice, initialStopLoss, target, initialTarget, qnt);
		}

		/// <summary>
		/// Submits one short entry and its protective orders, and creates its tracker. A zero
		/// quantity does nothing. A stop-limit whose limit is above its stop is not sent;
		/// ProcessBarUpdate's simulated stop loop triggers it later.
		/// </summary>
		protected void _EnterShort(EEntryOrderType EntryOrderType, bool liveUntilCancelled, int index, double shortStopPrice, double shortLimitPrice, double initialStopLoss, int target, double initialTarget, int qnt)
		{
			if (qnt > 0)
			{
				IOrder order = null;
				double stopPrice = double.NaN;
				double targetPrice = double.NaN;
				shortLimitPrice = RoundPrice(shortLimitPrice);
				string signalName = SName(false, index);
				bool simulated = false;

				string orderDesc;
				switch (EntryOrderType)
				{
					case EEntryOrderType.StopMarket:
						orderDesc = string.Format("STPMKT {0}", shortStopPrice);
						break;
					case EEntryOrderType.Limit:
						orderDesc = string.Format("LMT {0}", shortLimitPrice);
						break;
					case EEntryOrderType.StopLimit:
						orderDesc = string.Format("STPLMT {0} {1}", shortStopPrice, shortLimitPrice);
						break;
					default:
						orderDesc = "MKT";
						break;
				}

				// A good-till-cancelled non-market short first cancels pending long entries,
				// matched by their base name plus "*", unless two-sided trading is allowed.
				if (liveUntilCancelled && !AllowTwoSideTrade && EntryOrderType != EEntryOrderType.Market)
				{
					CancelPendingOrders(SName(true, 0) + "*", "BeforeSubmit");
				}

				if (!string.IsNullOrEmpty(EntryOcoIDPrefix))
				{
					dataBox("DDB: EntryOcoIDPrefix", "{0} {1}", EntryOcoIDPrefix == null, EntryOcoIDPrefix);
					log("Set OCO Id = {0} {1}", EntryOcoIDPrefix, index);
					entryOcoId = string.Format("{0}[{1}]", EntryOcoIDPrefix, index);
				}

				// AdjustEntryPrices has an empty body here and leaves both prices unchanged.
				AdjustEntryPrices(-1, EntryOrderType, ref shortStopPrice, ref shortLimitPrice);

				log("Short signal, enter {0} {1} {7} target {2} qnt {3} orderType {4} maxTarget {5} usedStop {6}", signalName, index, !double.IsNaN(initialTarget) ? initialTarget : target, qnt, orderType, maxTargetTicks, !double.IsNaN(initialStopLoss) ? initialStopLoss : usedStopLoss, orderDesc);

				// entryPrice estimates where the fill will be, so that the tracker's stop and
				// target prices can be computed. For a market entry it is the close.
				double entryPrice;
				if (EntryOrderType == EEntryOrderType.Limit)
				{
					order = self_EnterShortLimit(executionBIP, liveUntilCancelled, qnt, shortLimitPrice, signalName);
					entryPrice = shortLimitPrice;
				}
				else if (EntryOrderType == EEntryOrderType.StopMarket)
				{
					order = self_EnterShortStop(executionBIP, liveUntilCancelled, qnt, shortStopPrice, signalName);
					entryPrice = shortStopPrice;
				}
				else if (EntryOrderType == EEntryOrderType.StopLimit)
				{
					// This combination is kept as a simulated entry, with no order until the close
					// reaches the stop.
					if (shortLimitPrice > shortStopPrice)
					{
						order = null;
						simulated = true;
					}
					else
					{
						order = self_EnterShortStopLimit(executionBIP, liveUntilCancelled, qnt, shortLimitPrice, shortStopPrice, signalName);
					}
					entryPrice = shortStopPrice;
				}
				else
				{
					order = self_EnterShort(executionBIP, qnt, signalName);
					entryPrice = Close[0];
				}

				if (order != null || simulated)
				{
					OrderTracker tracker = new OrderTracker(order, double.NaN, double.NaN, CurrentBar, executionBIP, EntryAdditionalInfo);
					tracker.position = MarketPosition.Short;
					tracker.entryLimitPrice = shortLimitPrice;
					tracker.entryStopPrice = shortStopPrice;
					tracker.Name(signalName);
					tracker.Quantity(qnt);
					// Keyed by signal name, so resubmitting a name replaces the older tracker.
					activeTrades[signalName] = tracker;
					if (simulated)
					{
						log("Add trade to simulated stop order list {0}", signalName);
						simulatedStopTrades[signalName] = tracker;
					}
					if (EntryOrderType == EEntryOrderType.Market)
					{
						SetExpectedPosition(MarketPosition.Short);
					}
				}
				else
				{
					OrderSubmiteError = true;
					log("D1: Didn't add prder to order list, Order == null");
				}

				// Protective orders are registered by name before the fill. For a simulated entry,
				// _SetStopLoss and _SetProfitTarget only record the settings on the tracker, and
				// the trigger loop replays them.
				if (useStopandTarget || useDailyLimits)
				{
					if (!double.IsNaN(initialStopLoss))
					{
						initialStopLoss = RoundPrice(initialStopLoss);
						_SetStopLoss(signalName, CalculationMode.Price, initialStopLoss, stopLossLimitOffset);
						stopPrice = initialStopLoss;
					}
					else if (usedStopLoss > 0 && usedStopLoss != int.MaxValue)
					{
						_SetStopLoss(signalName, CalculationMode.Ticks, usedStopLoss, stopLossLimitOffset);
						// A short stop lies above the entry. Example: entry 100.00 with 8 ticks at
						// 0.25 gives 102.00.
						stopPrice = RoundPrice(entryPrice + usedStopLoss * TickSize);
					}

					// A slot's tick target is capped by the remaining daily profit ticks. A slot
					// target of 0 leaves only the cap, and an unbounded cap means no tick target.
					int maxTarget = 0;
					if (useStopandTarget && target != 0)
					{
						maxTarget = Math.Min(maxTargetTicks, target);
					}
					else
					{
						maxTarget = maxTargetTicks;
					}

					if (!double.IsNaN(initialTarget))
					{
						initialTarget = RoundPrice(initialTarget);
						targetPrice = initialTarget;
						_SetProfitTarget(signalName, CalculationMode.Price, initialTarget, "Entry");
					}
					else if (maxTarget != 0 && maxTarget != int.MaxValue)
					{
						// A short target lies below the entry. Example: 100.00 with 12 ticks at
						// 0.25 gives 97.00.
						targetPrice = entryPrice - maxTarget * TickSize;
						_SetProfitTarget(signalName, CalculationMode.Ticks, maxTarget, "Entry");
					}
				}

				// Only real orders get the estimated prices. A simulated tracker keeps the
				// defaults set when it was created.
				if (order != null)
				{
					activeTrades[signalName].StopPrice(stopPrice);
					activeTrades[signalName].LimitPrice(targetPrice);
				}
			}
		}

		/// <summary>
		/// Routes to the long or short entry. The long-named price parameters are passed unchanged
		/// for shorts, and a flat direction does nothing.
		/// </summary>
		protected void EnterMarket(MarketPosition direction, EEntryOrderType EntryOrderType, bool liveUntilCancelled, int index, double longStopPrice, double longLimitPrice, double initialStopLoss, int target, double initialTarget, int qnt)
		{
			if (direction == MarketPosition.Long)
			{
				_EnterLong(EntryOrderType, liveUntilCancelled, index, longStopPrice, longLimitPrice, initialStopLoss, target, initialTarget, qnt);
			}
			else if (direction == MarketPosition.Short)
			{
				_EnterShort(EntryOrderType, liveUntilCancelled, index, longStopPrice, longLimitPrice, initialStopLoss, target, initialTarget, qnt);
			}
		}

		/// <summary>
		/// Long mirror of _EnterShort. A good-till-cancelled non-market long cancels pending short
		/// entries, and a stop-limit whose limit is below its stop becomes a simulated entry.
		/// </summary>
		protected void _EnterLong(EEntryOrderType EntryOrderType, bool liveUntilCancelled, int index, double longStopPrice, double longLimitPrice, double initialStopLoss, int target, double initialTarget, int qnt)
		{
			if (qnt > 0)
			{
				IOrder order = null;
				double stopPrice = double.NaN;
				double targetPrice = double.NaN;
				longLimitPrice = RoundPrice(longLimitPrice);
				string signalName = SName(true, index);
				bool simulated = false;

				string orderDesc;
				switch (EntryOrderType)
				{
					case EEntryOrderType.StopMarket:
						orderDesc = string.Format("STPMKT {0}", longStopPrice);
						break;
					case EEntryOrderType.Limit:
						orderDesc = string.Format("LMT {0}", longLimitPrice);
						break;
					case EEntryOrderType.StopLimit:
						orderDesc = string.Format("STPLMT {0} {1}", longStopPrice, longLimitPrice);
						break;
					default:
						orderDesc = "MKT";
						break;
				}

				if (liveUntilCancelled && !AllowTwoSideTrade && EntryOrderType != EEntryOrderType.Market)
				{
					CancelPendingOrders(SName(false, 0) + "*", "BeforeSubmit");
				}

				if (!string.IsNullOrEmpty(EntryOcoIDPrefix))
				{
					log("Set OCO Id = {0} {1}", EntryOcoIDPrefix, index);
					entryOcoId = string.Format("{0}[{1}]", EntryOcoIDPrefix, index);
				}

				AdjustEntryPrices(1, EntryOrderType, ref longStopPrice, ref longLimitPrice);

				log("Long signal, enter {0} {1} {8} target {2} qnt {3} orderType {4} {5} maxTarget {6} usedStop {7}", signalName, index, !double.IsNaN(initialTarget) ? initialTarget : target, qnt, EntryOrderType, shortLimitPrice, maxTargetTicks, !double.IsNaN(initialStopLoss) ? initialStopLoss : usedStopLoss, orderDesc);

				double entryPrice;
				if (EntryOrderType == EEntryOrderType.Limit)
				{
					order = self_EnterLongLimit(executionBIP, liveUntilCancelled, qnt, longLimitPrice, signalName);
					entryPrice = longLimitPrice;
				}
				else if (EntryOrderType == EEntryOrderType.StopMarket)
				{
					order = self_EnterLongStop(executionBIP, liveUntilCancelled, qnt, longStopPrice, signalName);
					entryPrice = longStopPrice;
				}
				else if (EntryOrderType == EEntryOrderType.StopLimit)
				{
					if (longLimitPrice < longStopPrice)
					{
						order = null;
						simulated = true;
					}
					else
					{
						order = self_EnterLongStopLimit(executionBIP, liveUntilCancelled, qnt, longLimitPrice, longStopPrice, signalName);
					}
					entryPrice = longStopPrice;
				}
				else
				{
					order = self_EnterLong(executionBIP, qnt, signalName);
					entryPrice = Close[0];
				}

				if (order != null || simulated)
				{
					OrderTracker tracker = new OrderTracker(order, double.NaN, double.NaN, CurrentBar, executionBIP, EntryAdditionalInfo);
					tracker.position = MarketPosition.Long;
					tracker.entryLimitPrice = longLimitPrice;
					tracker.entryStopPrice = longStopPrice;
					tracker.Name(signalName);
					tracker.Quantity(qnt);
					activeTrades[signalName] = tracker;
					if (simulated)
					{
						log("Add trade to simulated stop order list {0}", signalName);
						simulatedStopTrades[signalName] = tracker;
					}
					if (EntryOrderType == EEntryOrderType.Market)
					{
						SetExpectedPosition(MarketPosition.Long);
					}
				}
				else
				{
					OrderSubmiteError = true;
					log("D2: Didn't add prder to order list, Order == null");
				}

				if (useStopandTarget || useDailyLimits)
				{
					if (!double.IsNaN(initialStopLoss))
					{
						initialStopLoss = RoundPrice(initialStopLoss);
						_SetStopLoss(signalName, CalculationMode.Price, initialStopLoss, stopLossLimitOffset);
						stopPrice = initialStopLoss;
					}
					else if (usedStopLoss > 0 && usedStopLoss != int.MaxValue)
					{
						_SetStopLoss(signalName, CalculationMode.Ticks, usedStopLoss, stopLossLimitOffset);
						// A long stop lies below the entry. Example: entry 100.00 with 8 ticks at
						// 0.25 gives 98.00.
						stopPrice = entryPrice - usedStopLoss * TickSize;
					}

					int maxTarget = 0;
					if (useStopandTarget && target != 0)
					{
						maxTarget = Math.Min(maxTargetTicks, target);
					}
					else
					{
						maxTarget = maxTargetTicks;
					}

					if (!double.IsNaN(initialTarget))
					{
						initialTarget = RoundPrice(initialTarget);
						targetPrice = initialTarget;
						_SetProfitTarget(signalName, CalculationMode.Price, initialTarget, "Entry");
					}
					else if (maxTarget != 0 && maxTarget != int.MaxValue)
					{
						// A long target lies above the entry. Example: 100.00 with 12 ticks at
						// 0.25 gives 103.00.
						targetPrice = entryPrice + maxTarget * TickSize;
						_SetProfitTarget(signalName, CalculationMode.Ticks, maxTarget, "Entry");
					}
				}

				if (order != null)
				{
					activeTrades[signalName].StopPrice(stopPrice);
					activeTrades[signalName].LimitPrice(targetPrice);
				}
			}
		}

		#endregion

		#region Strategy Start Helper methods

		/// <summary>
		/// Move the stop to breakeven once the breakeven level was hit
		/// </summary>
		private double CheckBreakEven(OrderTracker tracker, ref double currentStop, ref string reason)
		{
			// The trigger is beLevel ticks from the fill, or beLevelPrice when beLevel is 0.
			// Example for a long: fill 100.00, beLevel 8, beOffset 1, tick 0.25. Once the high
			// reaches 102.00, the stop rises to at least 100.25. It happens once per tracker, and
			// the return value repeats currentStop.
			double beTrigger = beLevelPrice;
			int sign = (tracker.ResolvePosition() == MarketPosition.Long) ? 1 : -1;
			if (beLevel != 0)
			{
				beTrigger = RoundPrice(tracker.EntryOrder().AvgFillPrice + sign * beLevel * TickSize);
			}
			double beStop = RoundPrice(tracker.EntryOrder().AvgFillPrice + sign * beOffset * TickSize);

			if ((tracker.ResolvePosition() == MarketPosition.Long) &&
					beUse &&
					!tracker.MovedToBreakEven() &&
				!double.IsNaN(beTrigger) &&
				Compare(High[0], beTrigger) >= 0)
			{
				// Adjust the stops intrabar
				this.ValidateStoplossPrice(sign, double.NaN, ref beStop);
				if (currentStop < beStop)
				{
					currentStop = beStop;
				}

				log("Breakeven level hit, move stop from {0} to {1} (v1)", currentStop, beStop);
				// MovedToBreakEven(true) makes breakeven a one-time move per tracker. MoveToBreakEven
				// also skips trackers that already carry the flag.
				tracker.MovedToBreakEven(true);
				reason = "MovedToBE";
			}
			if ((tracker.ResolvePosition() == MarketPosition.Short) &&
					beUse &&
					!tracker.MovedToBreakEven() &&
				!double.IsNaN(beTrigger) &&
				Compare(Low[0], beTrigger) <= 0)
			{
				// Adjust the stops intrabar
				this.ValidateStoplossPrice(sign, double.NaN, ref beStop);
				if (currentStop > beStop)
				{
					currentStop = beStop;
				}

				log("Breakeven level hit, move stop from {0} to {1} (v2)", currentStop, beStop);
				tracker.MovedToBreakEven(true);

				reason = "MovedToBE";
			}
			return currentStop;
		}

		/// <summary>
		/// Cancels pending entries first, so none fills after the exit.
		/// </summary>
		protected void FlatAll(string reason)
		{
			CancelPendingOrders("", reason);
			ExitMarket(reason);
		}

		/// <summary>
		/// Exits and cancels on every call made outside the given window, not only the first.
		/// </summary>
		protected void CheckEOD(TimeSpan start, TimeSpan end)
		{
			if (!this.CanTrade(start, end))
			{
				ExitMarket("EOD");
				this.CancelPendingOrders("", "EOD");
				this.eodExitDone = true;
			}
			else
			{
				this.eodExitDone = false;
			}
		}

		/// <summary>
		/// Exits and cancels once per stretch outside trading hours, guarded by eodExitDone.
		/// </summary>
		protected void CheckEOD()
		{
			if (!this.CanTrade())
			{
				if (!this.eodExitDone)
				{
					ExitMarket("EOD");
					this.CancelPendingOrders("", "EOD");
					this.eodExitDone = true;
				}
			}
			else
			{
				this.eodExitDone = false;
			}
		}


		/// <summary>
		/// cancel pending entry orders
		/// </summary>
		protected void CancelPendingOrders(string entryName, string reason)
		{
			// In ATM mode this cancels the ATM entry order. Otherwise it cancels each matching
			// live entry that is not already done or cancelling, and drops matching simulated
			// entries from both dictionaries. Removals are collected first because the dictionary
			// is being enumerated.
			if (this.atmMode)
			{
				if (!string.IsNullOrEmpty(ATM_orderId))
				{
					log("Exit ATM {0}", ATM_orderId);
					AtmStrategyCancelEntryOrder(this.ATM_orderId);
				}
			}
			else
			{
				if (activeTrades.Count > 0)
				{
					List<OrderTracker> removeList = new List<OrderTracker>();
					foreach (OrderTracker tracker in activeTrades.Values)
					{
						if (!MatchesEntry(entryName, tracker))
						{
							continue;
						}

						// Live order
						if (tracker.EntryOrder() != null)
						{
							if (tracker.EntryOrder().OrderState != OrderState.Cancelled &&
								tracker.EntryOrder().OrderState != OrderState.Filled &&
								tracker.EntryOrder().OrderState != OrderState.PendingCancel &&
								tracker.EntryOrder().OrderState != OrderState.Rejected)
							{
								log("Cancel working order: {0} reason: {1} State {2}", tracker.EntryOrder().Name, reason, tracker.EntryOrder().OrderState);

								self_CancelOrder(tracker.EntryOrder());
							}
						}
						// Simulated Order
						else
						{
							if (simulatedStopTrades.ContainsKey(tracker.Name()))
							{
								removeList.Add(tracker);

								simulatedStopTrades.Remove(tracker.Name());
								log("Remove simulated order {0}", tracker.Name(), simulatedStopTrades.Count);
							}
						}
					}

					foreach (OrderTracker tracker in removeList)
					{
						log("Remove order C4 {0}", tracker.Name());
						activeTrades.Remove(tracker.Name());
					}
				}
			}
		}


		/// <summary>
		/// Case-insensitive pattern match on the tracker's name. "" matches all, "!x" negates x,
		/// "x*" is a prefix, "*x" a suffix and "*x*" a substring. Example: "long*" matches
		/// "Long2_3", and "!long*" matches "Short1". With multiInstruments set, trackers from other
		/// series never match, even under negation.
		/// </summary>
		internal bool MatchesEntry(string signal, OrderTracker tracker)
		{
			string name = tracker.Name().ToLower();
			signal = signal.ToLower();

			if (this.multiInstruments && tracker.barsInProgress != BarsInProgress)
			{
				return false;
			}

			if (signal.StartsWith("!"))
			{
				string negated = signal.Substring(1);
				return !MatchesEntry(negated, tracker);
			}

			// wild card
			if (
				(signal.Length > 1 && signal.EndsWith("*") && signal.StartsWith("*") && name.Contains(signal.Substring(1, signal.Length - 2))) ||
				(signal.EndsWith("*") && name.StartsWith(signal.Substring(0, signal.Length - 1))) ||
				(signal.StartsWith("*") && name.EndsWith(signal.Substring(1))) ||
				(signal == "" || signal == null) ||
				name == signal)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Find the filled entry with the best fill price
		/// </summary>
		private OrderTracker FindBestFilledTrade()
		{
			// For a long position this picks the filled tracker with the lowest fill price, and
			// for a short the highest. Example: long fills at 100 and 99 select the 99 tracker.
			// Returns null when nothing has filled.
			OrderTracker result = null;

			int sign = (this.CurrentPosition.MarketPosition == MarketPosition.Long) ? 1 : -1;

			foreach (OrderTracker tracker in this.activeTrades.Values)
			{
				if (tracker.EntryOrder().Filled > 0)
				{
					if (result != null && ((result.EntryOrder().AvgFillPrice * sign) <= (tracker.EntryOrder().AvgFillPrice * sign)))
					{
						continue;
					}

					result = tracker;
				}
			}

			return result;
		}

		void HandleTrailingStop(OrderTracker tracker, ref double currentStop, ref string reason)
		{

			// Runs only on the first tick of a bar unless intrabar stop adjustment is enabled.
			if ((this.FirstTickOfBar) == false && this.adjustStopIntraBar == false)
			{
				return;
			}

			if (!useTrailingStop)
			{
				return;
			}

			// on real-time tick updates use the previous (completed) bar
			int barsAgo = (!base.Historical && this.CalculateOnBarClose == false) ? 1 : 0;

			// In real-time tick mode the completed bar's range is used, or the last price when
			// adjusting intrabar.
			double high = High[barsAgo];
			double low = Low[barsAgo];

			if (this.adjustStopIntraBar && !base.Historical && this.CalculateOnBarClose == false)
			{
				high = Close[0];
				low = Close[0];
			}
			else if ((base.Historical || this.CalculateOnBarClose) && tracker.fillBar == this.currentBarCounter)
			{
				// improve value accuracy for intra bar previous bar partial fill
				if (tracker.ResolvePosition() == MarketPosition.Long && Close[barsAgo] < Open[barsAgo])
				{
					high = Close[0];
					log("handleTrailingStop Adjusted High value {0} {1} {2}", tracker.fillBar, high, tracker);
				}
				if (tracker.ResolvePosition() == MarketPosition.Short && Close[barsAgo] > Open[barsAgo])
				{
					low = Close[0];
					log("handleTrailingStop Adjusted Low value {0} {1} {2}", tracker.fillBar, high, tracker);
				}
			}

			if (tracker.ResolvePosition() != MarketPosition.Flat)
			{
				// The base price follows stopLostBasePrice. Profit is in whole ticks from that
				// price to the favourable extreme. Example: base 100.00, high 105.00, tick 0.25
				// give 20 ticks for a long.
				double avgPrice = CurrentPosition.AvgPrice;
				double avgEntryPrice = avgPrice;
				// use when the oder avgfill price not the entry price
				if (stopLostBasePrice == StopLossBasePriceMode.PositionAverage) avgEntryPrice = avgPrice;
				else if (stopLostBasePrice == StopLossBasePriceMode.InitialEntry) avgEntryPrice = initialEntryPrice;
				else if (stopLostBasePrice == StopLossBasePriceMode.OrderAverage) avgEntryPrice = tracker.EntryOrder().AvgFillPrice;

				int profit;

				if (tracker.ResolvePosition() == MarketPosition.Long)
				{
					profit = (int)Math.Round((high - avgEntryPrice) / TickSize);
				}
				// go short, short has a negative position size but we negate
				// this to keep the bull and bear model intact
				else
				{
					profit = (int)Math.Round((avgEntryPrice - low) / TickSize);
				}

				int direction = (tracker.ResolvePosition() == MarketPosition.Long) ? 1 : -1;

				CheckStop(tracker, profit, high, low, avgEntryPrice, direction, ref currentStop, ref reason);
			}
		}

		/// <summary>
		/// Checks the three trailing levels in ascending order. Subclasses may override it with
		/// their own rule.
		/// </summary>
		internal virtual void CheckStop(OrderTracker tradeInfo, int profit, double high, double low, double avgPrice, int sign, ref double currentStop, ref string reason)
		{
			CheckTrailingLevel(1, profitFloor1, profitRisk1, profit, tradeInfo, high, low, ref currentStop, ref reason);
			CheckTrailingLevel(2, profitFloor2, profitRisk2, profit, tradeInfo, high, low, ref currentStop, ref reason);
			CheckTrailingLevel(3, profitFloor3, profitRisk3, profit, tradeInfo, high, low, ref currentStop, ref reason);
		}

		/// <summary>
		/// Once profit reaches the floor, the stop trails risk ticks behind the extreme. Example:
		/// long at 100.00, high 108.00 (32 ticks). Level 1 (20/20) puts the stop at 103.00, then
		/// level 2 (30/15) at 104.25. After level 2, level 1 is skipped because of the last-level
		/// check.
		/// </summary>
		private void CheckTrailingLevel(int level, int profitFloor, int profitRisk, int profit, OrderTracker tracker, double high, double low, ref double currentStop, ref string reason)
		{

			if (profit >= profitFloor && profitRisk != 0)
			{
				if (tracker.ResolvePosition() == MarketPosition.Long && lastTrailingStopLevel_Long <= level)
				{
					double newStop = RoundPrice(high - profitRisk * TickSize);
					if (currentStop < newStop)
					{
						currentStop = newStop;
						reason = "MoveStopLevel" + level;

						log("Move stop Level {0} High {1} Avg Price {2} Stop {3} Profit {4} floor {5}",
							level, high, CurrentPosition.AvgPrice, newStop, profit, profitFloor);
					}
					lastTrailingStopLevel_Long = level;
				}
				else if (tracker.ResolvePosition() == MarketPosition.Short && lastTrailingStopLevel_Short <= level)
				{
					double newStop = RoundPrice(low + profitRisk * TickSize);
					if (currentStop > newStop)
					{
						currentStop = newStop;
						reason = "MoveStopLevel" + level;

						log("Move stop Level {0} Low {1} Avg Price {2} Stop {3} Profit {4}",
							level, low, CurrentPosition.AvgPrice, newStop, profit);
					}
					lastTrailingStopLevel_Short = level;
				}
			}
		}

		void HandleAtrStop(OrderTracker tracker, ref double currentStop, ref string reason)
		{

			// The stop sits numberOfAtrs ATRs from the close. Example: a long with close 100, ATR
			// 2 and 1.4 gives 97.2. It is adopted only when it tightens the stop and stays on the
			// profit side of the close.
			if (!atrStopEnabled)
			{
				return;
			}

			double atrStop = Close[0] - (tracker.ResolvePosition() == MarketPosition.Long ? 1 : -1) * atrStop_numberOfAtrs * ATR(atrStop_period)[0];

			if (tracker.ResolvePosition() == MarketPosition.Long)
			{
				if ((currentStop < atrStop) && (atrStop < Close[0]))
				{
					currentStop = atrStop;
					reason = "ATRStop";
					log("Move stop to ATR Stop ", atrStop);
				}
			}

			if (tracker.ResolvePosition() == MarketPosition.Short)
			{
				if ((currentStop > atrStop) && (atrStop > Close[0]))
				{
					currentStop = atrStop;
					reason = "ATRStop";
					log("Move stop to ATR Stop ", atrStop);
				}
			}
		}

		/// <summary>
		/// Marks trackers on this position's instrument whose entry order is no longer alive and
		/// whose trade is flat or conflicts with the position. A tracker can be added more than
		/// once. Removal takes two passes in real time.
		/// </summary>
		void CleanOrderList(IPosition position)
		{
			List<OrderTracker> removeList = new List<OrderTracker>();

			foreach (OrderTracker tracker in this.activeTrades.Values)
			{

				log("cleanOrderList B9 {0} {1} {2} {3}", tracker.Name(), tracker.CurrentPosition(), (tracker.EntryOrder() == null) ? "NULL" : tracker.EntryOrder().OrderState.ToString(), OrderIsAlive(tracker.EntryOrder()));

				// Mark to remove order
				if (tracker.EntryOrder() != null && tracker.EntryOrder().Instrument.FullName == position.Instrument.FullName)
				{

					// Trade is flat and the order is not alive
					if (tracker.CurrentPosition() == MarketPosition.Flat && !OrderIsAlive(tracker.EntryOrder()))
					{
						log("Remove order C0 {0} {1} {2} last update {3} {4} pending {5}", tracker.EntryOrder().Name, tracker.ResolvePosition(), position.MarketPosition, this.lastOrderEventTick, tickCounter, tracker.pendingRemoval);
						removeList.Add(tracker);
					}

					// Trade direction differs from the position
					if (tracker.ResolvePosition() != MarketPosition.Flat && tracker.ResolvePosition() != position.MarketPosition && !OrderIsAlive(tracker.EntryOrder()))
					{
						log("Remove order C1 {0} {1} {2} last update {3} {4} pending {5} Order {6} {7}"
							, tracker.EntryOrder().Name, tracker.ResolvePosition(), position.MarketPosition, this.lastOrderEventTick, tickCounter, tracker.pendingRemoval, (tracker.EntryOrder() == null) ? "NULL" : tracker.EntryOrder().Name, (tracker.EntryOrder() == null) ? "NULL" : tracker.EntryOrder().OrderState.ToString());
						removeList.Add(tracker);
					}

					// Long position with short entry signal
					if (position.MarketPosition == MarketPosition.Long && (tracker.EntryOrder().OrderAction == OrderAction.Sell || tracker.EntryOrder().OrderAction == OrderAction.SellShort) && !OrderIsAlive(tracker.EntryOrder()))
					{
						log("Remove order C2 {0} {1} {2} last update {3} {4} pending {5}", tracker.EntryOrder().Name, tracker.ResolvePosition(), position.MarketPosition, this.lastOrderEventTick, tickCounter, tracker.pendingRemoval);
						removeList.Add(tracker);
					}

					// Short position with long entry signal
					if (position.MarketPosition == MarketPosition.Short && tracker.EntryOrder().OrderAction == OrderAction.Buy && !OrderIsAlive(tracker.EntryOrder()))
					{
						log("Remove order C3 {0} {1} {2} last update {3} {4} pending {5}", tracker.EntryOrder().Name, tracker.ResolvePosition(), position.MarketPosition, this.lastOrderEventTick, tickCounter, tracker.pendingRemoval);
						removeList.Add(tracker);
					}

				}
			}

			foreach (OrderTracker tracker in removeList)
			{
				// delete only marked orders once enough ticks have passed
				if (this.Historical ||
					(tracker.pendingRemoval &&
					 ((CalculateOnBarClose == false && this.lastOrderEventTick + 200 < tickCounter) || (this.CalculateOnBarClose && this.lastOrderEventTick + 6 < tickCounter))))
				{
					string key = tracker.EntryOrder().Name;
					activeTrades.Remove(key);
					if (simulatedStopTrades.ContainsKey(key))
					{
						log("Remove order C5 {0} {1} {2} last update {3} {4} pending {5} Order {6} {7}"
							, tracker.EntryOrder().Name, tracker.ResolvePosition(), position.MarketPosition, lastOrderEventTick, tickCounter, tracker.pendingRemoval, (tracker.EntryOrder() == null) ? "NULL" : tracker.EntryOrder().Name, (tracker.EntryOrder() == null) ? "NULL" : tracker.EntryOrder().OrderState.ToString());
						simulatedStopTrades.Remove(key);

					}
					else
					{
						log("Remove order C7 {0} {1} {2} last update {3} {4} pending {5} Order {6} {7}"
							, tracker.EntryOrder().Name, tracker.ResolvePosition(), position.MarketPosition, lastOrderEventTick, tickCounter, tracker.pendingRemoval, (tracker.EntryOrder() == null) ? "NULL" : tracker.EntryOrder().Name, (tracker.EntryOrder() == null) ? "NULL" : tracker.EntryOrder().OrderState.ToString());
					}
				}
				else
				{
					log("Mark to remove C6 {0} {1} {2} last update {3} {4} pending {5} Order {6} {7}"
						, tracker.EntryOrder().Name, tracker.ResolvePosition(), position.MarketPosition, lastOrderEventTick, tickCounter, tracker.pendingRemoval, (tracker.EntryOrder() == null) ? "NULL" : tracker.EntryOrder().Name, (tracker.EntryOrder() == null) ? "NULL" : tracker.EntryOrder().OrderState.ToString());
					// The first pass only marks the tracker and restarts the tick gap. pendingRemoval
					// serves as the removal mark here. A later pass, once enough ticks have gone
					// by, removes it. An order or execution event for the tracker clears the mark,
					// so a trade that becomes active again is kept.
					tracker.pendingRemoval = true;
					lastOrderEventTick = tickCounter;
				}
			}
		}

		/// <summary>
		/// A short text for logs and the data box: the order type, its prices, state, average fill
		/// and filled quantity.
		/// </summary>
		protected string OrderDesc(IOrder order)
		{
			String result = "";
			if (order.OrderType == OrderType.Limit)
			{
				result = string.Format("LMT {0}", order.LimitPrice);
			}
			else if (order.OrderType == OrderType.Market)
			{
				result = string.Format("MKT");
			}
			else if (order.OrderType == OrderType.StopMarket)
			{
				result = string.Format("STP {0}", order.StopPrice);
			}
			else if (order.OrderType == OrderType.StopLimit)
			{
				result = string.Format("STPLMT {0} {1}", order.StopPrice, order.LimitPrice);
			}
			else if (order.OrderType == OrderType.Unknown)
			{
				result = string.Format("UNKNOWN");
			}

			return string.Format("{0} {1} Avg:{2} Filled:{3}", result, order.OrderState, order.AvgFillPrice, order.Filled);
		}

		/// <summary>
		/// Alive means the order can still fill or change. Null, filled, cancelled, rejected and
		/// pending-cancel orders are not alive.
		/// </summary>
		protected bool OrderIsAlive(IOrder order)
		{
			if (order == null)
			{
				return false;
			}
			else
			{
				return
					(order.OrderState == OrderState.Accepted) ||
					(order.OrderState == OrderState.Initialized) ||
					(order.OrderState == OrderState.PartFilled) ||
					(order.OrderState == OrderState.PendingSubmit) ||
					(order.OrderState == OrderState.PendingChange) ||
					(order.OrderState == OrderState.Working);
			}
		}

		/// <summary>
		/// Records the price and primary bar at which a position opens. A change between long and
		/// short also counts as opening. Going flat clears both values. Every update counts as
		/// order activity and sets the expected position.
		/// </summary>
		protected override void OnPositionUpdate(IPosition position)
		{
			base.OnPositionUpdate(position);

			if (this.previousPosition != position.MarketPosition)
			{
				// trade open
				if (position.MarketPosition != MarketPosition.Flat)
				{
					initialEntryPrice = position.AvgPrice;
					initialEntryBar = this.CurrentBarArray[0];
				}
				else
				{
					this.initialEntryBar = 0;
					this.initialEntryPrice = double.NaN;
				}

				this.previousPosition = position.MarketPosition;
			}

			this.lastOrderEventTick = this.tickCounter;
			this.SetExpectedPosition(position.MarketPosition);

			log("On position update {0} tickCounter {1} expectedPosition {2}", position, tickCounter, expectedPosition);
		}

		/// <summary>
		/// Classifies by name only: any order whose name contains "stop", in any case, counts as a
		/// stop loss.
		/// </summary>
		protected bool isStopLoss(IOrder order)
		{
			return (order.Name.ToLower().Contains("stop"));
		}

		/// <summary>
		/// Any order whose name contains "target" counts as a profit target.
		/// </summary>
		protected bool isProfitTarget(IOrder order)
		{
			return (order.Name.ToLower().Contains("target"));
		}


		/// <summary>
		/// A rejected stop loss triggers a market exit, a rejected target throws, and a rejected
		/// entry is logged and ignored. In managed mode a raw NinjaTrader order is routed to
		/// HandleManagedOrderUpdate, which calls back here with its wrapper. Live stop and target
		/// orders are attached to their entry's tracker.
		/// </summary>
		protected override void OnOrderUpdate(IOrder order)
		{

			try
			{
				if (order.OrderState == OrderState.Rejected)
				{
					log("REJECTED ORDER!: Stop:{0} Target:{1} Order {2}", isStopLoss(order), isProfitTarget(order), order);
					DotMarker("order.Rejected", Close[0], Color.Magenta);

					if (isStopLoss(order))
					{
						base.Log(string.Format("{0} Stoploss order rejected, exit with a market order {1}", Name, order), LogLevel.Alert);
						ExitMarket("Stoploss Rejected");
					}
					else
					{
						if (isProfitTarget(order))
						{
							throw new Exception(string.Format("Profit Target Order Rejected {0}", order));
						}

						base.Log(string.Format("{0} Entry order rejected, Ignore signal {1}", Name, order), LogLevel.Alert);
					}
					return;
				}

				if (drawStop != null && MatchesDrawStopsFilter(order.Instrument.FullName))
				{
					drawStop.OnOrderUpdate(order);
				}

				// Handle managed orders
				if (managedOrders && !(order is FinalOrder))
				{
					HandleManagedOrderUpdate(order);
					return;
				}

				this.lastOrderEventTick = this.tickCounter;

				if (order.OrderState == OrderState.Cancelled || order.OrderState == OrderState.Rejected)
				{
					// fixup expectedPostion if last Entry order was Canceled/Rejected
					if (order.Filled == 0 && order.OrderType == OrderType.Market &&
						this.expectedPosition == (order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover ? MarketPosition.Long : MarketPosition.Short))
					{
						log("Market order was Cancled/Rejected, reset expectedPosition from {0} to {1}", this.expectedPosition, this.Position.MarketPosition);
						this.expectedPosition = this.Position.MarketPosition;
					}
				}

				debugStep = 71;

				if (OrderIsAlive(order))
				{
					if (isStopLoss(order) || isProfitTarget(order))
					{
						// this is a stop or target order
						debugStep = 72;
						// Stops and targets are linked to trackers through FromEntrySignal, and a
						// live one clears any pending removal mark.
						string fromEntrySignal = order.FromEntrySignal;
						if (!string.IsNullOrEmpty(fromEntrySignal))
						{
							debugStep = 73;
							OrderTracker tracker;
							// Working stops and targets are attached to their entry's tracker
							// through FromEntrySignal. Clearing pendingRemoval cancels any pending
							// removal mark.
							if (activeTrades.TryGetValue(fromEntrySignal, out tracker))
							{
								tracker.pendingRemoval = false;
								debugStep = 74;
								if (this.isStopLoss(order))
								{
									tracker.stopOrder = order;
								}
								else
								{
									tracker.targetOrder = order;
								}
								debugStep = 75;
							}
							else
							{
								debugStep = 76;
								log("Failed to assign stop or target order to TradeInfo {0}, order {1}", fromEntrySignal, order);
							}
							debugStep = 77;
						}
					}
				}
				debugStep = 78;
				// Real-time order lines are rebuilt after every non-rejected update that reaches
				// this point.
				if (drawRTOrders && isRealtime)
				{
					UpdateRtOrders(order);
				}
			}
			catch (Exception ex)
			{
				LogException("OnOrderUpdate", ex);
				// The exception is rethrown after logging so NinjaTrader still sees the failure.
				throw ex;
			}
		}

		/// <summary>
		/// An empty filter lets every instrument through.
		/// </summary>
		private bool MatchesDrawStopsFilter(string instrumentName)
		{
			return string.IsNullOrEmpty(this.drawStops_filterSymbolName) || this.drawStops_filterSymbolName == instrumentName;
		}

		/// <summary>
		/// Stamps the fill bar on the entry's tracker and clears its removal mark. It then places
		/// managed stops and targets. When a target fills, the still-pending entries of the same
		/// signal are cancelled. Exceptions are logged and rethrown.
		/// </summary>
		protected override void OnExecution(IExecution execution)
		{
			try
			{
				this.lastOrderEventTick = this.tickCounter;

				if (this.drawStop != null && MatchesDrawStopsFilter(execution.Instrument.FullName))
				{
					this.drawStop.OnExecution(execution);
				}

				lastExecution = execution.Name;
				if (enableExecutionLog)
				{
					log("OnExecution: {0} tickCounter:{1} {2}", execution, this.tickCounter, currentBarCounter);
				}

				OrderTracker tracker;
				if (activeTrades.TryGetValue(execution.Order.Name, out tracker))
				{
					tracker.fillBar = this.currentBarCounter;
					tracker.pendingRemoval = false;
				}
				else if (!isStopLoss(execution.Order) && !isProfitTarget(execution.Order))
				{
					log("OnExec order not found {0}", execution.Order.Name);
				}

				// Acts only with managed stops and targets, and only when the execution's name
				// equals a tracker's key.
				ApplyStopAndTarget(execution.Name);

				// Handle target fill orders - unlink orders
				if (isProfitTarget(execution.Order))
				{
					string fromEntrySignal = execution.Order.FromEntrySignal;

					FinalOrder fiOrder;
					// A managed target's own FromEntrySignal already comes from the wrapper. The
					// map lookup takes the entry name from the stored wrapper.
					if (this.managedOrders && managedOrderMap.TryGetValue(execution.Order.Name, out fiOrder))
					{
						// get linked entry signal
						fromEntrySignal = fiOrder.FromEntrySignal;
					}

					log("Target filled {0}, Cancel entry order [{1}]", execution.Order.Name, fromEntrySignal);
					CancelPendingOrders(fromEntrySignal, "TargetFilled");
				}

			}
			catch (Exception e)
			{
				LogException("OnExecution", e);
				throw e;
			}
		}

		/// <summary>
		/// True inside the window from just after begin through end. Windows wrap past midnight.
		/// Example: 22:00 to 02:00 gives true at 23:00 and 01:00 and false at 12:00. Equal times
		/// give false.
		/// </summary>
		protected bool PauseTime(TimeSpan begin, TimeSpan end)
		{
			if (begin == end)
			{
				return false;
			}

			return ((end > begin && Time[0].TimeOfDay > begin && Time[0].TimeOfDay <= end) ||
				(end < begin && (Time[0].TimeOfDay > begin || Time[0].TimeOfDay <= end)));
		}

		/// <summary>
		/// Exact, case-sensitive lookup by signal name, unlike the pattern matching used elsewhere.
		/// </summary>
		internal OrderTracker FindTradeByKey(string key)
		{
			OrderTracker tracker;
			if (activeTrades.TryGetValue(key, out tracker))
			{
				return tracker;
			}
			return null;
		}

		/// <summary>
		/// Daily bars always trade. Otherwise the first session is checked, and the second one too
		/// when its start differs from its end.
		/// </summary>
		protected virtual bool CanTrade()
		{
			if (Bars.Period.Id == PeriodType.Day)
			{
				return true;
			}
			// split session support
			if (this.sessionStart2 == this.sessionEnd2)
			{
				return CanTrade(this.sessionStart1, this.sessionEnd1);
			}
			else
			{
				return CanTrade(this.sessionStart1, this.sessionEnd1) || CanTrade(this.sessionStart2, this.sessionEnd2);
			}
		}

		protected bool TimeLE(TimeSpan time)
		{
			return Time[0].TimeOfDay <= time;
		}


		/// <summary>
		/// Must run before any data box or drawing helper. The data box map exists only when
		/// useDataBox is set at this point, and the canvas indicator is added to the chart here.
		/// </summary>
		protected void EnableCanvas()
		{
			if (useDataBox)
			{
				dataBoxValues = new Dictionary<int, Dictionary<string, string>>();
			}

			canvas = CanvasIndicator(GetHashCode());

			canvas.AutoScale = false;
			Add(canvas);

			// data box setup
			if (useDataBox)
			{
				canvas.SetDataBox(dataBoxValues, dataBox_ShowByDefault);
				barPlotObjects = new Dictionary<int, PlotObjects>();
				canvas.SetBarPO(barPlotObjects);
			}

		}

		/// <summary>
		/// One-time start-up: registry, parameter log, toolbar buttons, and ATM detection, which
		/// turns off the trailing stop. Each call then paints the background on the primary series
		/// and refreshes the canvas and the P&amp;L.
		/// </summary>
		protected void PreStrategy()
		{
			if (!isStrategyStarted)
			{
				// Global Strategy - Once
				if (useStrategyRegistry)
				{
					FinalStrategy.strategyRegistry.Register(this);
				}

				logParamters();

				AddToolBarButtons();

				atmMode = !String.IsNullOrEmpty(ATMStrategyName);
				if (atmMode)
				{
					this.useTrailingStop = false;
				}

				isStrategyStarted = true;
			}
			// Main series
			if (this.BarsInProgress == 0)
			{
				if (this.useBackColor)
				{
					bool tradable = this.CanTrade();
					// The grey background on a bar's first tick uses the tradable state recorded
					// on the previous bar, because the refresh below comes after it.
					if (FirstTickOfBar == true && this.sessionTradable)
					{
						BackColor = Color.Gray;
					}
					if (this.lastSessionCheckBar != this.CurrentBar)
					{
						this.lastSessionCheckBar = this.CurrentBar;
						this.sessionTradable = tradable;
					}
				}

				// Global Canvas - Auto
				UpdateCanvas();
			}


			updatePnL();
		}

		/// <summary>
		/// Refreshes the canvas and moves its plot objects to the current bar, so markers added
		/// afterwards are placed correctly.
		/// </summary>
		protected void UpdateCanvas()
		{
			if (canvas != null)
			{
				canvas.Update();

				canvas.activePlotObjects.SetCurrentBar(this.CurrentBar);
			}
		}

		#endregion

		#region Advance Condition Structure

		/// <summary>
		/// Starts a condition chain. The reason text begins with the given prefix.
		/// </summary>
		protected void CondReset(string reason_prefix)
		{
			this.cond_name = reason_prefix;
			this.cond_value = true;
			this.cond_resaon = reason_prefix;
		}

		protected bool Cond()
		{
			return this.cond_value;
		}

		/// <summary>
		/// Records only the first failing condition. Example: after CondReset("Long"), Cond(false,
		/// "rsi {0}", 72) sets the reason to "Long: rsi 72", and later failures are not appended.
		/// </summary>
		protected bool Cond(bool cond, string reason, params object[] args)
		{
			if (this.cond_value && !cond)
			{
				this.cond_resaon = this.cond_resaon + ": " + String.Format(reason, args);
				this.cond_value = cond;
			}
			return this.cond_value;
		}

		#endregion

		#region LineMarker

		/// <summary>
		/// Returns null when no canvas exists.
		/// </summary>
		internal PlotObjects.ArrowMarker AddPlotObject(int barsAgo, int direction, string tag, Color color)
		{
			if (this.canvas != null && canvas.activePlotObjects != null)
			{
				return AddPlotObjectTo(canvas.activePlotObjects, barsAgo, direction, tag, color);
			}
			return null;
		}

		internal PlotObjects.ArrowMarker AddPlotObjectTo(PlotObjects plotObjects, int barsAgo, int direction, string tag, Color color)
		{
			// The tag includes the absolute bar number, so each bar gets its own marker for a tag.
			PlotObjects.ArrowMarker marker = plotObjects.AddEntryArrow(tag + (barsAgo + this.CurrentBar).ToString(), tag, barsAgo, double.NaN, (direction > 0), this.High[barsAgo], this.Low[barsAgo]);
			marker.size = 5;
			marker.textPadding = 25;
			marker.color = color;
			return marker;
		}

		/// <summary>
		/// Paint a dot
		/// </summary>
		protected void DotMarker(string tag, double price, Color color)
		{
			// NaN prices are skipped.
			if (!double.IsNaN(price))
			{
				this.DotMarker(0, tag, price, color);
			}
		}

		protected void DotMarker(int barsBack, string tag, double price, Color color)
		{
			if (canvas != null && canvas.activePlotObjects != null)
			{
				UpdateCanvas();
				// The "&" plus absolute bar in the tag gives one dot per tag per bar.
				canvas.activePlotObjects.AddCircleMarker(tag + "&" + (barsBack + CurrentBar).ToString(), barsBack, price, color);
			}
		}

		/// <summary>
		/// Paint a hash mark
		/// </summary>
		protected void HashMarker(string tag, double price, Color color)
		{
			// NaN prices are skipped.
			if (!double.IsNaN(price))
			{
				this.HashMarker(0, tag, price, color);
			}
		}

		protected void HashMarker(int barsBack, string tag, double price, Color color)
		{
			if (canvas != null && canvas.activePlotObjects != null)
			{
				UpdateCanvas();
				canvas.activePlotObjects.AddShortLine(tag + "&" + (barsBack + CurrentBar).ToString(), barsBack, price, color);
			}
		}

		/// <summary>
		/// Passes an exit label to the stop drawing. It does nothing when drawStops is off.
		/// </summary>
		internal void NotifyDrawStop(string tag)
		{
			if (drawStop != null)
			{
				drawStop.SetExitName(tag);
			}
		}

		/// <summary>
		/// Breakout setup inside a range. A close in the top 40% arms a long stop entry at the
		/// high, and a close in the bottom 40% a short stop entry at the low. Example with range
		/// 100–110: 107 gives Long at 110 and 103 gives Short at 100. For 105 the result is Flat,
		/// although shortStopPrice and the order type are still set.
		/// </summary>
		protected MarketPosition OCOSwitch_StopEntry(double high, double low)
		{
			MarketPosition result = MarketPosition.Flat;
			if (Close[0] < high && Close[0] > low)
			{
				double range = high - low;

				if (Close[0] > (high - 0.4 * range))
				{
					result = MarketPosition.Long;
				}
				else if (Close[0] < (high - 0.6 * range))
				{
					result = MarketPosition.Short;
				}

				if (result == MarketPosition.Long)
				{
					longStopPrice = high;
				}
				else
				{
					shortStopPrice = low;
				}
				liveUntilCancelled = true;
				this.EntryOrderType = EEntryOrderType.StopMarket;
			}
			return result;
		}

		/// <summary>
		/// Fade setup, the mirror of the stop version. The top 40% gives a short limit at the high
		/// and the bottom 40% a long limit at the low. Example with range 100–110: 107 gives Short
		/// at 110.
		/// </summary>
		protected MarketPosition OCOSwitch_LimitEntry(double high, double low)
		{
			MarketPosition result = MarketPosition.Flat;
			if (Close[0] < high && Close[0] > low)
			{
				double range = high - low;

				if (Close[0] > (high - 0.4 * range))
				{
					result = MarketPosition.Short;
				}
				else if (Close[0] < (high - 0.6 * range))
				{
					result = MarketPosition.Long;
				}

				if (result == MarketPosition.Long)
				{
					longLimitPrice = low;
				}
				else
				{
					shortLimitPrice = high;
				}
				liveUntilCancelled = true;
				this.EntryOrderType = EEntryOrderType.Limit;
			}
			return result;
		}


		/// <summary>
		/// The starting balance plus all realized P&amp;L since start-up.
		/// </summary>
		protected double GetAccountBalance(double initialBalance)
		{
			return initialBalance + this.totalRealizedPnl;
		}


		/// <summary>
		/// Returns the first tracker whose name matches the pattern, in dictionary order, or null.
		/// </summary>
		internal OrderTracker FindFirstMatchingTrade(string signal)
		{
			foreach (OrderTracker tracker in this.activeTrades.Values)
			{
				if (MatchesEntry(signal, tracker))
				{
					return tracker;
				}
			}
			return null;
		}

		/// <summary>
		/// Reads and writes the price of the current signal's side, so set tradeSignal first. With
		/// no signal, writes go to the short price. Writes are rounded to a tick.
		/// </summary>
		protected double EntryLimitPrice
		{
			get
			{
				return tradeSignal == MarketPosition.Long ? longLimitPrice : shortLimitPrice;
			}
			set
			{
				double value2 = RoundPrice(value);
				if (tradeSignal == MarketPosition.Long)
				{
					longLimitPrice = value2;
				}
				else
				{
					shortLimitPrice = value2;
				}
			}
		}

		/// <summary>
		/// Same side rule as EntryLimitPrice, applied to the stop entry prices.
		/// </summary>
		protected double EntryStopPrice
		{
			get
			{
				return tradeSignal == MarketPosition.Long ? longStopPrice : shortStopPrice;
			}
			set
			{
				double value2 = RoundPrice(value);
				if (tradeSignal == MarketPosition.Long)
				{
					longStopPrice = value2;
				}
				else
				{
					shortStopPrice = value2;
				}
			}
		}

		/// <summary>
		/// For historical range bars the next open is assumed to be one tick beyond the close in
		/// the bar's direction. Example: an up bar closing at 100.00 with tick 0.25 gives 100.25.
		/// Otherwise the close is returned.
		/// </summary>
		protected double ExpectedNextOpen()
		{
			if (!CalculateOnBarClose && !Historical)
			{
				return Close[0];
			}
			else if (Bars.Period.Id == PeriodType.Range)
			{
				return Close[0] + 1 * TickSize * Math.Sign(Close[0] - Open[0]);
			}
			else
			{
				return Close[0];
			}
		}

		/// <summary>
		/// Gets current sign for provided <paramref name="position"/>.
		/// </summary>
		/// <param name="position"></param>
		protected int GetSign(MarketPosition position)
		{
			// Long gives 1, Short gives -1, and anything else 0.
			switch (position)
			{
				case MarketPosition.Short: return -1;
				case MarketPosition.Long: return 1;
				default: return 0;
			}
		}

		/// <summary>
		/// Gets the High or Low series for the current signal.
		/// </summary>
		protected IDataSeries HighLow(int sign)
		{
			// Gives the favourable extreme series for a direction: the highs for 1 and the lows
			// for any other value.
			return (sign == 1) ? High : Low;
		}

		/// <summary>
		/// Gets the Low or High series for the current signal.
		/// </summary>
		protected IDataSeries LowHigh(int sign)
		{
			// Gives the adverse extreme series: the lows for 1 and the highs otherwise.
			return (sign == 1) ? Low : High;
		}

		/// <summary>
		/// Picks the value nearer to the adverse side: the minimum for longs and the maximum for
		/// shorts.
		/// </summary>
		protected double MinMax(int sign, double val1, double val2)
		{
			if (sign > 0)
			{
				return Math.Min(val1, val2);
			}
			else
			{
				return Math.Max(val1, val2);
			}
		}

		/// <summary>
		/// Picks the value further to the favourable side: the maximum for longs and the minimum
		/// for shorts.
		/// </summary>
		protected double MaxMin(int sign, double val1, double val2)
		{
			if (sign > 0)
			{
				return Math.Max(val1, val2);
			}
			else
			{
				return Math.Min(val1, val2);
			}
		}

		/// <summary>
		/// Returns the bars-ago index of the extreme between the two bounds, including both: the
		/// highest value for sign 1 and the lowest for -1. The range is clamped to the available
		/// bars, and ties keep the more recent bar. Example: Highs 5, 7, 7 at 0, 1 and 2 bars ago
		/// give 1.
		/// </summary>
		protected int GetMaxMin(int sign, IDataSeries series, int fromBarsAgo, int toBarsAgo)
		{
			int barsAgo = fromBarsAgo;
			int result = barsAgo;
			while (barsAgo <= Math.Min(this.CurrentBar, toBarsAgo))
			{
				if (series[barsAgo] * sign > series[result] * sign)
				{
					result = barsAgo;
				}
				barsAgo += 1;
			}
			return result;
		}

		/// <summary>
		/// Gets current sign for my <c>TradeSignal</c>.
		/// </summary>
		protected int Sign
		{
			// The direction of the pending signal, or 0 when there is none.
			get
			{
				return GetSign(this.tradeSignal);
			}
		}

		/// <summary>
		/// Gets current slope sign for provided <paramref name="series"/>.
		/// </summary>
		/// <param name="series"></param>
		protected int SlopeSign(IDataSeries series)
		{
			// Compares the latest value with the previous one: 1 when rising, -1 when falling, 0
			// when unchanged.
			return series[0] > series[1] ? 1 : (series[0] < series[1] ? -1 : 0);
		}

		/// <summary>
		/// Gets current sign for my <c>CurrentPosition</c>.
		/// </summary>
		[Browsable(false), XmlIgnore]
		public int PositionSign
		{
			// In ATM mode the direction comes from the ATM strategy, and is 0 before one exists.
			// Otherwise it is the strategy position.
			get
			{
				if (this.atmMode)
				{
					if (string.IsNullOrEmpty(ATM_strategyId))
					{
						return 0;
					}
					return GetSign(GetAtmStrategyMarketPosition(ATM_strategyId));
				}
				return GetSign(this.CurrentPosition.MarketPosition);
			}
		}

		/// <summary>
		/// Gets Max value in positive trade or Min value otherwise.
		/// </summary>
		/// <param name="value1"></param>
		/// <param name="value2"></param>
		protected double SignMax(int sign, double value1, double value2)
		{
			// The more favourable value for the direction.
			return (sign == 1) ? Math.Max(value1, value2) : Math.Min(value1, value2);
		}

		/// <summary>
		/// Flat maps to Long.
		/// </summary>
		protected MarketPosition ReverseSignal(MarketPosition position)
		{
			return ((position == MarketPosition.Long) ? MarketPosition.Short : MarketPosition.Long);
		}

		/// <summary>
		/// Setting false only reverts to market when the type is currently limit. Any other type is
		/// left alone.
		/// </summary>
		protected bool useLimitOrders
		{
			get
			{
				return this.orderType == EEntryOrderType.Limit;
			}
			set
			{
				if (value)
				{
					this.orderType = EEntryOrderType.Limit;
				}
				else if (this.orderType == EEntryOrderType.Limit)
				{
					this.orderType = EEntryOrderType.Market;
				}
			}
		}

		/// <summary>
		/// Setting false only reverts to market when the type is currently stop-market.
		/// </summary>
		protected bool useStopOrders
		{
			get
			{
				return this.orderType == EEntryOrderType.StopMarket;
			}
			set
			{
				if (value)
				{
					this.orderType = EEntryOrderType.StopMarket;
				}
				else if (this.orderType == EEntryOrderType.StopMarket)
				{
					this.orderType = EEntryOrderType.Market;
				}
			}
		}

		/// <summary>
		/// Setting this applies one price target to all three slots. Reading returns slot 1.
		/// </summary>
		protected double initialTarget
		{
			get
			{
				return initialTarget1;
			}
			set
			{
				initialTarget1 = value;
				initialTarget2 = value;
				initialTarget3 = value;
			}
		}

		protected EEntryOrderType EntryOrderType
		{
			get
			{
				return orderType;
			}
			set
			{
				this.orderType = value;
			}
		}
		#endregion

		#region Line Marker support

		/// <summary>
		/// Creates the line marker and adds it to the canvas on first use. The canvas must already
		/// exist.
		/// </summary>
		internal PlotHelper GetLineMarker(string name)
		{
			PlotHelper marker;
			if (!this.lineMarkers.TryGetValue(name, out marker))
			{
				marker = new PlotHelper(canvas, LineMarkerStyle.Dot, 2, false);
				canvas.AddItem(marker);
				lineMarkers.Add(name, marker);
			}
			return marker;
		}

		/// <summary>
		/// Plots the value on the current bar in the given colour.
		/// </summary>
		protected void LineMarker(string name, double value, Color color)
		{
			PlotHelper marker = this.GetLineMarker(name);
			marker.SetCurrentBar(value, color, 0);
		}

		#endregion

		#region Debug Support

		public void dataBox(string name, string value, params object[] args)
		{
			this.dataBox(0, name, value, args);
		}

		/// <summary>
		/// Returns the plot objects for a bar, creating and caching them per bar index. The objects
		/// are positioned at the current primary bar. It needs the map that EnableCanvas creates
		/// when useDataBox is set.
		/// </summary>
		protected PlotObjects GetBarPO(int barIdx)
		{
			int index = CurrentBarArray[0];
			PlotObjects obj;
			if (!barPlotObjects.TryGetValue(barIdx, out obj))
			{
				obj = new PlotObjects(canvas, canvas.ChartControl);
				obj.AdditionalAdjustable = canvas.activePlotObjects;

				this.barPlotObjects[barIdx] = obj;
			}
			obj.SetCurrentBar(index);

			return obj;
		}

		protected PlotObjects BarPO
		{
			get
			{
				return GetBarPO(CurrentBarArray[0]);
			}
		}

		/// <summary>
		/// Empties the current bar's data box entries and forces the next TraceDataBox call to
		/// dump.
		/// </summary>
		public void ForceDataBox(bool cleanDataBox)
		{
			int index = CurrentBarArray[0];
			Dictionary<string, string> dic;
			if (this.dataBoxValues.TryGetValue(index, out dic))
			{
				dic.Clear();
			}
			this.forceDataBoxDump = true;
		}

		/// <summary>
		/// Stores a formatted value for the bar barsAgo back on the primary series. On secondary
		/// series the name gets a ":index" suffix unless it contains "@". A format error is logged
		/// and the value is stored as "Format Error". Any failure inside that recovery is
		/// swallowed.
		/// </summary>
		public void dataBox(int barsAgo, string name, string value, params object[] args)
		{
			try
			{
				if (useDataBox && (BarsInProgress == 0 || useDataBox_OnOtherBIP))
				{
					int index = CurrentBarArray[0] - barsAgo;

					Dictionary<string, string> barValues;
					if (!this.dataBoxValues.TryGetValue(index, out barValues))
					{
						barValues = new Dictionary<string, string>();
						dataBoxValues.Add(index, barValues);
					}

					if (this.BarsInProgress > 0 && name.Contains("@") == false)
					{
						name = name + ":" + BarsInProgress;
					}
					barValues[name] = string.Format(value, args);
				}
			}
			catch (Exception e)
			{
				try
				{
					base.Log(string.Format("Error data box value: {0} [{1}]", name, value), LogLevel.Error);
					log("Error data box value: {0} [{1}]", name, value);
					string source = "DataBox";
					log("ERROR: {0} dbg={1}", source, debugStep);
					log("ERROR: {0}", e.ToString());
					log("ERROR: {0}", e.StackTrace.ToString());
					base.Log(string.Format("ERROR: {0} dbg={1}", source, debugStep), LogLevel.Error);
					base.Log(string.Format("ERROR: {0}", e.ToString()), LogLevel.Error);
					base.Log(string.Format("ERROR: {0}", e.StackTrace.ToString()), LogLevel.Error);
					dataBox(barsAgo, name, "Format Error");
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Formatted with dataBoxNumberFormat, by default four decimals.
		/// </summary>
		protected void dataBox(int barsAgo, string name, double value)
		{
			if (useDataBox)
			{
				dataBox(barsAgo, name, value.ToString(dataBoxNumberFormat));
			}
		}

		protected void dataBox(string name, double value)
		{
			dataBox(0, name, value);
		}

		protected void dataBox(int barsAgo, string name, int value)
		{
			if (useDataBox)
			{
				dataBox(barsAgo, name, value.ToString());
			}
		}

		protected void dataBox(int barsAgo, string name, bool value)
		{
			dataBox(barsAgo, name, value.ToString());
		}

		protected void dataBox(string name, int value)
		{
			dataBox(0, name, value);
		}


		protected void dataBox(string name, bool value)
		{
			dataBox(0, name, value.ToString());
		}

		#endregion

		#region Stop & Target Management


		/// <summary>
		/// Shows a trade's live target and stop prices in the data box while the trade is not flat.
		/// </summary>
		private void ShowStopAndTarget(OrderTracker tracker)
		{
			if (tracker.CurrentPosition() != MarketPosition.Flat)
			{
				string name = tracker.Name();
				if (OrderIsAlive(tracker.targetOrder))
				{
					dataBox(string.Format("Profit Target #{0}", name), this.FormatPrice(tracker.targetOrder.LimitPrice));
				}
				if (OrderIsAlive(tracker.stopOrder))
				{
					dataBox(string.Format("Stoploss #{0}", name), this.FormatPrice(tracker.stopOrder.StopPrice));
				}
			}
		}

		/// <summary>
		/// Writes the open positions, the daily P&amp;L summary, working or simulated entries, and
		/// the stops and targets of trades in the position's direction.
		/// </summary>
		private void ShowOrdersInDataBox()
		{
			// display position
			foreach (IPosition position in base.Positions)
			{
				if (position.MarketPosition != MarketPosition.Flat)
				{
					dataBox("Position: " + position.Instrument.MasterInstrument.Name, string.Format("{0} {2} @ {1:F4}", position.MarketPosition, position.AvgPrice, position.Quantity));
				}
			}

			// Display DAILY PnL goals
			if (useDailyLimits)
			{
				dataBox(
					"Daily PnL",
					"{0:F2} Winners: {1} Lossers {2} Limits Profit {3} Loss {4}", dailyPnl + unrealizedPnl,
					tradeCount_winners,
					tradeCount_losers,
					this.dailyProfit,
					this.dailyLoss);
			}

			// List trades
			foreach (OrderTracker tracker in this.activeTrades.Values)
			{
				if (tracker.EntryOrder() != null)
				{
					// Entry is working
					if (tracker.EntryOrder().Filled < tracker.EntryOrder().Quantity &&
						 OrderIsAlive(tracker.EntryOrder()))
					{
						dataBox(
							string.Format("Entry {0}", tracker.EntryOrder().Name),
							string.Format("{0} {1} {2}", tracker.EntryOrder().OrderAction, tracker.EntryOrder().Quantity, this.OrderDesc(tracker.EntryOrder())));
					}
				}
				else
				{
					dataBox(
						string.Format("Simulated Entry {0}", tracker.Name()),
						string.Format("{0} {1} {2} {3}", tracker.position, tracker.Quantity(), tracker.entryStopPrice, tracker.entryLimitPrice));
				}

				if (CurrentPosition.MarketPosition == tracker.ResolvePosition())
				{
					ShowStopAndTarget(tracker);
				}
			}
		}

		/// <summary>
		/// Logs the bar's data box entries on the first tick, on every update when tracing value
		/// changes, or once when forced. In real-time tick mode the first tick dumps the bar that
		/// just completed. A "Time" entry is added when a regular entry exists.
		/// </summary>
		private void TraceDataBox()
		{
			if (this.FirstTickOfBar || dataBox_traceOnValueChange || this.forceDataBoxDump)
			{
				forceDataBoxDump = false;

				// on real-time tick updates trace the previous (completed) bar
				int barsAgo = (this.FirstTickOfBar && !Historical &&
					CalculateOnBarClose == false) ? 1 : 0;

				bool barDataBoxValueChange = false;
				String printDataBox = "";
				String barDataBox = "";

				debugStep = 90;
				int index = this.CurrentBarArray[0] - barsAgo;
				debugStep = 91;
				Dictionary<string, string> barValues;
				if (dataBoxValues.TryGetValue(index, out barValues))
				{
					debugStep = 92;
					foreach (string name in barValues.Keys)
					{
						string item = string.Format("   {0} = {1}\r\n", name, barValues[name]);

						if (name != "Time" && name.Contains("@") == false)
						{
							barDataBox += item;
							barDataBoxValueChange = true;
						}
						printDataBox += item;
					}

					log("DataBox: {0}", printDataBox);
				}

				debugStep = 93;
				if (barDataBoxValueChange)
				{
					debugStep = 94;

					if (this.FirstTickOfBar || barDataBox != this.lastDataBoxSnapshot)
					{
						this.lastDataBoxSnapshot = barDataBox;
					}

					debugStep = 95;
					dataBox(barsAgo, "Time", Time[barsAgo] + " " + (this.CurrentBarArray[0] - barsAgo));
				}
				debugStep = 96;
			}

		}

		/// <summary>
		/// Logs each public property declared directly on the concrete strategy class. Properties
		/// marked XmlIgnore, and the SaveAs and LoadTemplate properties, are skipped.
		/// </summary>
		protected void logParamters()
		{
			Type strategyType = this.GetType();
			MemberInfo[] miList = strategyType.GetMembers();

			String paramater = "";
			foreach (MemberInfo minfo in miList)
			{

				if (minfo is PropertyInfo)
				{
					PropertyInfo pinfo = (PropertyInfo)minfo;

					if (pinfo.DeclaringType.FullName != strategyType.FullName)
					{
						continue;
					}

					bool skip = false;
					object[] attrs = pinfo.GetCustomAttributes(false);
					foreach (Object attr in attrs)
					{
						if (attr is XmlIgnoreAttribute)
						{
							skip = true;
							break;
						}
					}

					if (pinfo.Name == "SaveAs" || pinfo.Name == "LoadTemplate")
					{
						skip = true;
					}

					if (skip == false)
					{
						Object value = pinfo.GetValue(this, null);
						paramater += String.Format("   {0} = {1}\r\n", pinfo.Name, value);
					}
				}
			}
			log("Started Strategy {0} Paramters:\r\n{1}", strategyType.Name, paramater);
		}
		#endregion

		protected IPosition CurrentPosition
		{
			get
			{
				return Position;
			}
		}

		/// <summary>
		/// Unregisters from the shared registry and removes this strategy's toolbar buttons.
		/// </summary>
		protected override void OnTermination()
		{
			// Global Strategy - Once
			if (useStrategyRegistry)
			{
				FinalStrategy.strategyRegistry.Unregister(this);
			}
			if (toolStrip != null)
			{
				RemoveToolBarItems();

				toolStrip = null;
			}
		}

		/// <summary>
		/// Removes every context menu item whose name starts with this strategy's "FINAL:" tag.
		/// </summary>
		protected void RemoveMenuItems()
		{
			if (this.ChartControl != null && ChartControl.ContextMenuStrip != null)
			{
				String menuTag = "FINAL:" + GetType().Name;

				List<ToolStripItem> list_ToolStripItem = new List<ToolStripItem>();
				foreach (object obj in ChartControl.ContextMenuStrip.Items)
				{
					ToolStripItem toolStripItem = (ToolStripItem)obj;
					if (toolStripItem.Name.StartsWith(menuTag))
					{
						list_ToolStripItem.Add(toolStripItem);
					}
				}
				foreach (ToolStripItem toolStripItem2 in list_ToolStripItem)
				{
					ChartControl.ContextMenuStrip.Items.Remove(toolStripItem2);
				}
			}
		}

		/// <summary>
		/// Inserts at position id. The text "-" makes a separator. The name is the type tag plus
		/// id, so RemoveMenuItems can find the item.
		/// </summary>
		protected ToolStripItem AddMenuItem(int id, String text, EventHandler eventHandler, Keys shortcut)
		{
			ToolStripItem result = null;
			if (this.ChartControl != null && ChartControl.ContextMenuStrip != null)
			{
				String menuTag = "FINAL:" + GetType().Name + id;

				if (text != "-")
				{
					ToolStripMenuItem menuItem = new ToolStripMenuItem(text, null, eventHandler, menuTag);
					menuItem.ShortcutKeys = shortcut;
					result = menuItem;
				}
				else
				{
					result = new ToolStripSeparator();
					result.Name = menuTag;
				}

				ChartControl.ContextMenuStrip.Items.Insert(id, result);
			}
			return result;
		}

		protected ToolStripItem AddMenuItem(int id, String text, EventHandler eventHandler)
		{
			return AddMenuItem(id, text, eventHandler, Keys.None);
		}

		/// <summary>
		/// Installs the subclass's buttons once, and only when a chart is attached.
		/// </summary>
		private void AddToolBarButtons()
		{

			if (this.toolStrip == null && this.ChartControl != null)
			{
				log("AddToolBarButton {0} {1}", ChartControl, ChartControl.InvokeRequired);

				tsrPrefix = this.GetType().Name;
				ToolStripItem[] items = AddButtons();

				if (items != null)
				{
					InstallToolBarItems(items);
				}
			}
		}

		/// <summary>
		/// Marshals to the chart's UI thread when needed. It then finds the "tsrTool" toolbar,
		/// removes this strategy's old buttons and adds the new ones, with layout suspended while
		/// it works.
		/// </summary>
		private void InstallToolBarItems(ToolStripItem[] items)
		{
			if (this.ChartControl.InvokeRequired)
			{
				this.ChartControl.Invoke(new ToolStripUpdateDelegate(InstallToolBarItems), new object[]
				{
					items
				});
			}
			else
			{
				foreach (Control control in this.ChartControl.Controls)
				{
					if (control.Name == "tsrTool")
					{
						this.toolStrip = (ToolStrip)control;
						this.toolStrip.SuspendLayout();
						this.ChartControl.SuspendLayout();

						this.RemoveToolBarItems();
						this.toolStrip.Items.AddRange(items);

						this.toolStrip.ResumeLayout(false);
						this.toolStrip.PerformLayout();
						this.ChartControl.ResumeLayout(false);
						this.ChartControl.PerformLayout();
						break;
					}
				}
			}

		}

		/// <summary>
		/// Override to return the buttons to install. Null installs nothing.
		/// </summary>
		public virtual ToolStripItem[] AddButtons()
		{
			return null;
		}


		protected void BtnOP_ClosePosition(object sender)
		{
			log("BtnOP_ClosePosition");
			ExitMarket("ManualExit");
		}

		/// <summary>
		/// The name is tsrPrefix plus index so that RemoveToolBarItems can find the button. A click
		/// runs the handler through TriggerCustomEvent.
		/// </summary>
		protected ToolStripButton AddButton(int index, string text, Color color, StrategyBase.CustomEvent eventHandler)
		{
			ToolStripButton toolStripButton = new ToolStripButton();
			toolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
			toolStripButton.CheckOnClick = false;
			toolStripButton.ImageTransparentColor = Color.Magenta;
			toolStripButton.Name = this.tsrPrefix + index;
			toolStripButton.Tag = index;
			toolStripButton.Text = text;
			if (color != Color.Empty) toolStripButton.BackColor = color;
			FinalStrategy.TradeButtonHandler handler = new TradeButtonHandler(this, eventHandler);
			toolStripButton.Click += new EventHandler(handler.OnClick);
			return toolStripButton;
		}

		/// <summary>
		/// The handler fires on CheckedChanged, once for each toggle.
		/// </summary>
		protected ToolStripButton AddToggleButton(int index, string text, bool enabled, Color color, StrategyBase.CustomEvent eventHandler)
		{
			ToolStripButton toolStripButton = new ToolStripButton();
			toolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
			toolStripButton.CheckOnClick = true;
			toolStripButton.ImageTransparentColor = Color.Magenta;
			toolStripButton.Name = this.tsrPrefix + index;
			toolStripButton.Tag = index;
			toolStripButton.Checked = enabled;
			toolStripButton.Text = text;
			if (color != Color.Empty) toolStripButton.BackColor = color;
			FinalStrategy.TradeButtonHandler handler = new TradeButtonHandler(this, eventHandler);
			toolStripButton.CheckedChanged += new EventHandler(handler.OnClick);
			return toolStripButton;
		}

		#region Button Auxiliary methods

		/// <summary>
		/// Removes only the items named with this strategy's prefix. Other buttons on the shared
		/// toolbar stay.
		/// </summary>
		private void RemoveToolBarItems()
		{
			List<ToolStripItem> list_ToolStripItem = new List<ToolStripItem>();
			foreach (object obj in this.toolStrip.Items)
			{
				ToolStripItem toolStripItem = (ToolStripItem)obj;
				if (toolStripItem.Name.StartsWith(this.tsrPrefix))
				{
					list_ToolStripItem.Add(toolStripItem);
				}
			}
			foreach (ToolStripItem toolStripItem2 in list_ToolStripItem)
			{
				this.toolStrip.Items.Remove(toolStripItem2);
			}
		}

		/// <summary>
		/// Redraws only when the text changes. An empty string removes the overlay.
		/// </summary>
		protected void Plot_PausedText(String text)
		{
			if (this.pausedText != text)
			{
				if (this.canvas != null && this.canvas.activePlotObjects != null)
				{
					if (!String.IsNullOrEmpty(text))
					{
						Font textFont = new Font("Arial", 64.0f, FontStyle.Bold);
						this.canvas.activePlotObjects.AddAlignedText("finalStrategyTradingMode", text, this.pausedText_XOffset, 2.0, Color.FromArgb(96, Color.Red), textFont, StringAlignment.Near, StringAlignment.Near, StringAlignment.Far, Color.Empty, Color.Empty, 0);
					}
					else
					{
						this.canvas.activePlotObjects.RemoveByTag("finalStrategyTradingMode");
					}
					this.canvas.Invalidate();
				}
				this.pausedText = text;
			}
		}


		#endregion

		#region RT Orders drawing

		private void RemoveRtOrderDrawing(string tag)
		{
			canvas.activePlotObjects.RemoveByTag("TAG:" + tag);
			canvas.activePlotObjects.RemoveByTag("TEXT:" + tag);
		}

		/// <summary>
		/// Draws a line from length bars back to the right edge at the price, with a label at its
		/// start.
		/// </summary>
		private void DrawRtOrderLine(double price, string tag, string text, Color textColor, Color backColor)
		{
			int length = this.drawRTOrders_LineLength;
			Color lineColor = Color.Black;
			PlotObjects.LineObject line = canvas.activePlotObjects.AddLine("TAG:" + tag, length, price, -1, price, Color.FromArgb(128, lineColor));
			line.lineWidth = 1;
			line.dashStyle = DashStyle.Solid;
			canvas.activePlotObjects.AddTextWithFont("TEXT:" + tag, " " + text + " ", length, price, textColor, rtOrderFont, StringAlignment.Far, Color.Empty, backColor, 10);
		}

		/// <summary>
		/// Rebuilds the net pending quantity per tick price from every tracker's entry, stop and
		/// target. It draws each price and erases prices that no longer have orders, then keeps the
		/// new map for redraws.
		/// </summary>
		private void UpdateRtOrders(IOrder order)
		{
			log("Order changed: {0}", order);
			if ((this.isStopLoss(order)) && order.OrderState == OrderState.Cancelled)
			{
				this.debugStep = 90;
			}

			this.debugStep = 89;
			Dictionary<int, int> tmpRTOrders = new Dictionary<int, int>();
			this.debugStep = 89.1;
			foreach (OrderTracker tracker in this.activeTrades.Values)
			{
				AccumulateRtOrder(tmpRTOrders, tracker.EntryOrder());
				AccumulateRtOrder(tmpRTOrders, tracker.stopOrder);
				AccumulateRtOrder(tmpRTOrders, tracker.targetOrder);
			}
			debugStep = 89.2;
			foreach (int key in tmpRTOrders.Keys)
			{
				int qnt = tmpRTOrders[key];
				DrawRtOrder(RoundPrice(key * this.TickSize), qnt);
				log("DrawRTOrder {0} {1}", RoundPrice(key * this.TickSize), qnt);
			}
			foreach (int key in this.rtOrders.Keys)
			{
				int qnt = 0;
				if (!tmpRTOrders.TryGetValue(key, out qnt) || qnt == 0)
				{
					DrawRtOrder(RoundPrice(key * this.TickSize), 0);
					log("Remove order {0}", RoundPrice(key * this.TickSize));
				}

			}
			this.rtOrders = tmpRTOrders;
			this.canvas.Invalidate();
		}

		/// <summary>
		/// Redraws the current map on every real-time update, so the lines follow the chart.
		/// </summary>
		private void RedrawRtOrders()
		{
			foreach (int key in this.rtOrders.Keys)
			{
				int qnt = this.rtOrders[key];
				DrawRtOrder(RoundPrice(key * this.TickSize), qnt);
			}
		}

		/// <summary>
		/// Positive quantities draw as buys in lime, negative as sells in red, and zero erases the
		/// price's line.
		/// </summary>
		private void DrawRtOrder(double price, int qnt)
		{
			string tag = "RT_ORDER:" + FormatPrice(price);

			if (qnt == 0)
			{
				RemoveRtOrderDrawing(tag);
			}
			else
			{
				string text = string.Format("{0} {1} @ {2}", (qnt > 0) ? "Buy" : "Sell", Math.Abs(qnt), FormatPrice(price));
				DrawRtOrderLine(price, tag, text, (qnt > 0) ? Color.Black : Color.White, (qnt > 0) ? Color.Lime : Color.Red);
			}
		}

		/// <summary>
		/// How many quantity shuold be sold / bought from the current location
		/// </summary>
		private int GetPendingQuantity(IOrder order)
		{
			// Quantity still open on a live order, signed by side. Example: a sell of 3 with 1
			// filled gives -2. Orders in other states give 0.
			if (order.OrderState == OrderState.Accepted || order.OrderState == OrderState.PartFilled || order.OrderState == OrderState.Working)
			{
				return (order.Quantity - order.Filled) *
						(order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover ? 1 : -1);
			}
			return 0;
		}

		private void AccumulateRtOrder(Dictionary<int, int> rtOrderList, IOrder order)
		{
			int qnt = 0;
			if (order != null)
			{
				double price = GetOrderPrice(order);
				// Prices are keyed in whole ticks to avoid floating-point keys. Example: 100.25 at
				// tick 0.25 becomes 401.
				int priceKey = (int)Math.Round(price / this.TickSize);
				qnt = GetPendingQuantity(order);

				if (qnt != 0)
				{
					if (!rtOrderList.ContainsKey(priceKey))
					{
						log("UPDATE: {2} Set qnt = {0} , order {1}", qnt, order, FormatPrice(priceKey * TickSize));
						rtOrderList[priceKey] = qnt;
					}
					else
					{
						log("UPDATE: {3} Increment from {0} qnt = {1} , order {2}", rtOrderList[priceKey], qnt, order, FormatPrice(priceKey * TickSize));
						rtOrderList[priceKey] = rtOrderList[priceKey] + qnt;
					}
				}
			}
		}

		/// <summary>
		/// Limit orders use their limit price and stop orders their stop price. Market orders give
		/// NaN.
		/// </summary>
		private double GetOrderPrice(IOrder order)
		{
			double result = double.NaN;
			if (order.OrderType == OrderType.Limit)
			{
				result = order.LimitPrice;
			}
			else if (order.OrderType == OrderType.StopMarket || order.OrderType == OrderType.StopLimit)
			{
				result = order.StopPrice;
			}
			result = RoundPrice(result);

			return result;
		}

		/// <summary>
		/// The cast requires an entry submitted through the managed layer. The stop is recomputed
		/// from the tracker's settings: a price as given, or ticks from the fill. Example: long
		/// fill 100.00, 8 ticks at 0.25 gives 98.00. The stop covers the full filled quantity and
		/// reuses the "-Stop" order name.
		/// </summary>
		private void ApplyStopOrder(OrderTracker tracker)
		{
			// A simulated entry has no order until it triggers, and its stop is placed when it
			// fills. A failed entry has no tracker.
			if (tracker == null || tracker.EntryOrder() == null)
			{
				return;
			}
			int barsInProgressIndex = ((FinalOrder)tracker.EntryOrder()).entryBarsInProgress;
			int covered = ((FinalOrder)tracker.EntryOrder()).coveredQuantity;

			if ((tracker.EntryOrder().Filled - covered) > 0 && !double.IsNaN(tracker.stopLossValue))
			{
				int sign = (tracker.EntryOrder().OrderAction == OrderAction.Buy ? 1 : -1);
				double usedStopLoss;
				if (tracker.stopLossMode == CalculationMode.Price)
				{
					usedStopLoss = tracker.stopLossValue;
				}
				else
				{
					usedStopLoss = tracker.EntryOrder().AvgFillPrice - sign * tracker.stopLossValue * this.TickSize;
				}
				usedStopLoss = RoundPrice(usedStopLoss);
				// The stop-limit's limit sits stopLimitOffset ticks beyond the stop. Example: stop
				// 98.00 with an offset of 10 ticks gives a limit of 95.50 for a long.
				double gotoLimit = RoundPrice(usedStopLoss - sign * tracker.stopLimitOffset * this.TickSize);

				log("Apply stop orders Stop:{0} Limit:{1} Avg {2} SValue {3} {4}", usedStopLoss, gotoLimit, tracker.EntryOrder().AvgFillPrice, tracker.stopLossValue, tracker);
				IOrder ntOrder = null;

				// Historical bars use plain stop exits even when the stop-limit option is set.
				if (managedStopAndTarget_StopLoss_UseStopLimit && !Historical)
				{
					if (tracker.EntryOrder().OrderAction == OrderAction.Buy)
					{
						ntOrder = this.self_ExitLongStopLimit(barsInProgressIndex, true, tracker.EntryOrder().Filled, gotoLimit, usedStopLoss, tracker.EntryOrder().Name + "-Stop", tracker.EntryOrder().Name);
					}
					else
					{
						ntOrder = this.self_ExitShortStopLimit(barsInProgressIndex, true, tracker.EntryOrder().Filled, gotoLimit, usedStopLoss, tracker.EntryOrder().Name + "-Stop", tracker.EntryOrder().Name);
					}
				}
				else
				{
					if (tracker.EntryOrder().OrderAction == OrderAction.Buy)
					{
						ntOrder = this.self_ExitLongStop(barsInProgressIndex, true, tracker.EntryOrder().Filled, usedStopLoss, tracker.EntryOrder().Name + "-Stop", tracker.EntryOrder().Name);
					}
					else
					{
						ntOrder = this.self_ExitShortStop(barsInProgressIndex, true, tracker.EntryOrder().Filled, usedStopLoss, tracker.EntryOrder().Name + "-Stop", tracker.EntryOrder().Name);
					}
				}
				tracker.stopOrder = ntOrder;
			}
		}

		/// <summary>
		/// Places or reprices the "-Target" limit exit for the filled quantity. Example: long fill
		/// 100.00 with 12 ticks at 0.25 gives 103.00. Like the stop, it requires a managed entry.
		/// </summary>
		private void ApplyTargetOrder(OrderTracker tracker)
		{
			if (tracker == null || tracker.EntryOrder() == null)
			{
				return;
			}
			int barsInProgressIndex = ((FinalOrder)tracker.EntryOrder()).entryBarsInProgress;
			int covered = ((FinalOrder)tracker.EntryOrder()).coveredQuantity;

			if ((tracker.EntryOrder().Filled - covered) > 0 && !double.IsNaN(tracker.targetValue))
			{
				int sign = (tracker.EntryOrder().OrderAction == OrderAction.Buy ? 1 : -1);
				double usedTarget;
				if (tracker.targetMode == CalculationMode.Price)
				{
					usedTarget = tracker.targetValue;
				}
				else
				{
					usedTarget = tracker.EntryOrder().AvgFillPrice + sign * tracker.targetValue * this.TickSize;
				}
				usedTarget = RoundPrice(usedTarget);
				log("Apply target orders Limit:{0} {1}", usedTarget, tracker);
				IOrder ntOrder = null;

				if (tracker.EntryOrder().OrderAction == OrderAction.Buy)
				{
					ntOrder = this.self_ExitLongLimit(barsInProgressIndex, true, tracker.EntryOrder().Filled, usedTarget, tracker.EntryOrder().Name + "-Target", tracker.EntryOrder().Name);
				}
				else
				{
					ntOrder = this.self_ExitShortLimit(barsInProgressIndex, true, tracker.EntryOrder().Filled, usedTarget, tracker.EntryOrder().Name + "-Target", tracker.EntryOrder().Name);
				}
				tracker.targetOrder = ntOrder;

			}
		}

		/// <summary>
		/// Called on every execution. It acts only in managed stop and target mode and when the
		/// execution name is a tracker key.
		/// </summary>
		private void ApplyStopAndTarget(String executionName)
		{
			OrderTracker tracker;

			if (this.managedStopAndTarget && this.activeTrades.TryGetValue(executionName, out tracker))
			{
				log("ApplyStopAndTarget: {0} {1}", executionName, tracker);

				this.ApplyStopOrder(tracker);
				this.ApplyTargetOrder(tracker);
			}
		}

		/// <summary>
		/// Records the stop settings on the tracker when one exists, so simulated entries can
		/// replay them. Managed mode places its own stop order now. Otherwise NinjaTrader's
		/// SetStopLoss is used, and the stop-limit offset is not passed to it.
		/// </summary>
		protected virtual void _SetStopLoss(String entryName, CalculationMode calculationMode, double value, double stop_limitValue)
		{
			OrderTracker tracker;
			if (activeTrades.TryGetValue(entryName, out tracker))
			{
				tracker.stopLossMode = calculationMode;
				tracker.stopLossValue = value;
				tracker.stopLimitOffset = stop_limitValue;
			}

			if (managedStopAndTarget)
			{
				log("_SetStopLoss {0}", tracker);
				this.ApplyStopOrder(tracker);
			}
			else
			{
				base.SetStopLoss(entryName, calculationMode, value, false);
			}
		}

		/// <summary>
		/// Records the target settings on the tracker, then places a managed target or calls
		/// NinjaTrader's SetProfitTarget.
		/// </summary>
		protected virtual void _SetProfitTarget(string entryName, CalculationMode calculationMode, double value, string reason)
		{
			OrderTracker tracker;
			if (this.activeTrades.TryGetValue(entryName, out tracker))
			{
				tracker.targetMode = calculationMode;
				tracker.targetValue = value;
			}

			if (this.managedStopAndTarget)
			{
				log("_SetProfitTarget {0} [{1}]", tracker, reason);
				this.ApplyTargetOrder(tracker);
			}
			else
			{
				base.SetProfitTarget(entryName, calculationMode, value);
			}
		}

		/// <summary>
		/// True only when both the license machine id and the machine name equal the values in this
		/// check.
		/// </summary>
		protected bool LocalMachine()
		{
			return NinjaTrader.Cbi.License.MachineId == _devMachineId && Environment.MachineName == "DEVSTATION";
		}

		/// <summary>
		/// 1 bull candle, -1 bear candle, 0 doji
		/// </summary>
		/// <param name="barsAgo"></param>
		/// <returns></returns>
		public int GetBarSign(int barsAgo)
		{
			// Compares open and close: 1 for an up bar, -1 for a down bar, 0 when equal.
			if (Open[barsAgo] > Close[barsAgo])
				return -1;
			else if (Open[barsAgo] < Close[barsAgo]) return 1;
			else return 0;
		}

		public NinjaTrader.Indicator.Indicator getMA(IDataSeries dataSeries, MAType type, int length)
		{
			switch (type)
			{
				case MAType.SMA:
					return SMA(dataSeries, length);
				case MAType.EMA:
					return EMA(dataSeries, length);
				case MAType.HMA:
					return HMA(dataSeries, length);
				case MAType.WMA:
					return WMA(dataSeries, length);
				case MAType.LinReg:
					return LinReg(dataSeries, length);
				default:
					return null;
			}
		}

		#endregion

		#region usefull methods

		/// <summary>
		/// Writes a data box entry on the bar at exactly this time, which gives a fixed bar to
		/// inspect when debugging.
		/// </summary>
		protected void BreakOnDate(int year, int month, int day, int hour, int min, int sec)
		{
			if (Time[0] == new DateTime(year, month, day, hour, min, sec))
			{
				dataBox("Break", "{0} cb {1}", Time[0], CurrentBar);
			}
		}

		/// <summary>
		/// Places a time window on the current trading day. If its start is before the next
		/// session's begin, it moves a day forward, and an end before the start rolls to the next
		/// day. Example: 18:00–02:00 gives an end on the following day.
		/// </summary>
		protected void GetSessionDates(TimeSpan _timeBegin, TimeSpan _timeEnd, out DateTime sessionBegin, out DateTime sessionEnd)
		{
			DateTime NextBegin;
			DateTime NextEnd;

			Bars.Session.GetNextBeginEnd(Time[0], out NextBegin, out NextEnd);

			DateTime now = Bars.GetTradingDayFromLocal(Time[0]);
			sessionBegin = now.Add(_timeBegin);
			sessionEnd = now.Add(_timeEnd);

			if (sessionBegin < NextBegin)
			{
				sessionBegin = sessionBegin.AddDays(+1);
				sessionEnd = sessionEnd.AddDays(+1);
			}

			if (sessionEnd < sessionBegin)
			{
				sessionEnd = sessionEnd.AddDays(1);
			}
		}

		/// <summary>
		/// Computes the high and low of the bars between begin and end once per session, on the
		/// first update at or after end. The range is cached in fields, so later calls return it
		/// unchanged. When asked, it also draws the range box and lines.
		/// </summary>
		protected void CalcOpenRange(TimeSpan _timeBegin, TimeSpan _timeEnd, bool ShowGraphics, out double orLow, out double orHigh)
		{
			orLow = this.openRangeLow;
			orHigh = this.openRangeHigh;

			DateTime NextBegin;
			DateTime NextEnd;
			Bars.Session.GetNextBeginEnd(Time[0], out NextBegin, out NextEnd);

			DateTime NextBegin_last, tmp0;
			Bars.Session.GetNextBeginEnd(Time[1], out NextBegin_last, out tmp0);

			DateTime begin = NextBegin.Date.Add(_timeBegin);
			DateTime end = NextBegin.Date.Add(_timeEnd);

			// Moves the window to the next day when the whole window lies before the session
			// begin.
			if (begin < NextBegin && begin < NextBegin_last && end < NextBegin)
			{
				begin = begin.AddDays(1);
				end = end.AddDays(1);
			}

			// Handle start/end > midnigth
			if (end <= begin)
			{
				// For windows past midnight, this decides whether the current time belongs to the
				// window that started yesterday or the one ending tomorrow.
				if (Time[0] <= end || Time[1] <= begin)
				{
					begin = begin.AddDays(-1);
				}
				else
				{
					end = end.AddDays(1);
				}
			}

			// calculate open range from beginning of the session
			if (Time[0] > begin && begin != this.lastSessionORBegin)
			{
				orHigh = double.MinValue;

				// calculate the range once the end time was reached on the end date
				if (this.TimeGE(end.TimeOfDay) && (Time[0].Date == end.Date))
				{
					// In real-time tick mode the still-forming bar is skipped.
					int barsAgo = (CalculateOnBarClose || base.Historical) ? 0 : 1;
					orHigh = double.MinValue;
					orLow = double.MaxValue;

					int firstBarAgo = 0;

					// Walks back over bars later than begin. Only the current bar may lie past
					// end. An older bar past end means end was passed earlier, so the range is
					// discarded, and this session is not retried because lastSessionORBegin is
					// set.
					while (barsAgo < this.CurrentBar && Time[barsAgo] > begin)
					{
						// make sure we are inside the range
						if (Time[barsAgo] <= end)
						{
							orHigh = Math.Max(orHigh, this.High[barsAgo]);
							orLow = Math.Min(orLow, this.Low[barsAgo]);
							firstBarAgo = barsAgo;
						}
						else if (barsAgo > 0)
						{
							orHigh = double.MinValue;
							break;
						}

						barsAgo++;
					}

					this.lastSessionORBegin = begin;

					// construct open rage area plot
					if (orHigh != double.MinValue && ShowGraphics)
					{
						this.canvas.activePlotObjects.AddFilledRectangle("area" + this.lastSessionORBegin.ToString(), 0, orHigh, firstBarAgo, orLow, Color.Empty, Color.Blue, 2);
					}
					// Stores the first range bar as an absolute bar, so the lines can be drawn
					// from it on later bars.
					openRangeStartOffset = CurrentBar - firstBarAgo;
				}
			}
			if (orHigh != double.MinValue && ShowGraphics)
			{
				this.canvas.activePlotObjects.AddLine("openrange.final.high" + this.lastSessionORBegin.ToString(), CurrentBar - this.openRangeStartOffset, orHigh, 0, orHigh, Color.Blue);
				this.canvas.activePlotObjects.AddLine("openrange.final.low" + this.lastSessionORBegin.ToString(), CurrentBar - openRangeStartOffset, orLow, 0, orLow, Color.Red);
			}
			this.openRangeLow = orLow;
			this.openRangeHigh = orHigh;
		}

		/// <summary>
		/// Check the Template License Limtis: [;][qnt=4;][account=Sim101, Sim102;][symbol=ES,NQ]
		/// </summary>
		/// <param name="msg"></param>
		/// <returns></returns>
		protected bool CheckLicenseLimit(String msg)
		{
			// Parses a ';'-separated option list, lowercased with spaces removed. "qnt=" caps the
			// contract count, "account=" needs one name contained in the account name, and
			// "symbol=" needs an exact match. Example: "qnt=2;symbol=es" fails when TotalQnt is 3.
			// The result is cached until the message changes. An empty message returns the cached
			// value.
			bool canRun = licenseValid;
			int licenseQnt = 1;

			if (!String.IsNullOrEmpty(msg) && lastLicenseMessage != msg)
			{
				// Parse optinos, remove spaces, convert to lowercase
				String options = msg.Trim();
				options = options.Replace(" ", "");
				options = options.ToLower();

				String[] optionList = options.Split(';');
				String symbol = Instrument.MasterInstrument.Name.ToLower();

				foreach (String exp in optionList)
				{
					// license distribution limitation
					String value;
					log("SaleComment: {0}", exp);
					if (exp.StartsWith("qnt="))
					{
						value = exp.Replace("qnt=", "");
						if (!int.TryParse(value, out licenseQnt))
						{
							continue;
						}
						int qntOfOrders = this.TotalQnt();
						if (this.QuantityType == QuantityType.CurrencyStrategy)
						{
							qntOfOrders = this.DefaultQuantity;
						}
						if (qntOfOrders > licenseQnt)
						{
							string errorText = string.Format("ERROR: Strategy {0} License Violation Error: License Limit Qnt = {1}, Strategy Qnt = {2}", Name, licenseQnt, qntOfOrders);
							log("{0}", errorText);
							base.Log(errorText, LogLevel.Error);
							canRun = false;
							break;
						}
					}
					else if (exp.StartsWith("account="))
					{
						value = exp.Replace("account=", "");
						String[] accountList = value.Split(',');
						bool found = false;

						foreach (String item in accountList)
						{
							if (Account.Name.ToLower().Contains(item))
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							String errorText = string.Format("ERROR: Strategy {0} License Violation Error: License Account = [{1}], Strategy Account = [{2}]", Name, value, Account.Name);
							log("{0}", errorText);
							base.Log(errorText, LogLevel.Error);
							canRun = false;
							break;
						}
					}
					else if (exp.StartsWith("symbol="))
					{
						value = exp.Replace("symbol=", "");
						String[] nameList = value.Split(',');
						bool found = false;

						foreach (String item in nameList)
						{
							if (symbol == item)
							{
								found = true;
								break;
							}
						}

						if (!found)
						{
							String errorText = string.Format("ERROR: Strategy {0} License Violation Error: License Limit Symbol = [{1}], Strategy Symbol = [{2}]", Name, value, symbol);
							log("{0}", errorText);
							base.Log(errorText, LogLevel.Error);
							canRun = false;
							break;
						}
					}
				}
				log("Check License Limit: [{0}] -> {1}", msg, canRun);
				// set canRun correctly, log the result one time
				licenseValid = canRun;
				this.lastLicenseMessage = msg;
			}

			return canRun;
		}

		/// <summary>
		/// Draws an arrow on every call with a direction. The platform alert fires at most once per
		/// bar and only in real time.
		/// </summary>
		protected void Alert(int sign, String msg, bool enableAlerts, bool showArrow, String alertFileName)
		{
			if (sign != 0 && showArrow)
			{
				canvas.activePlotObjects.AddEntryArrow(CurrentBar.ToString() + "Alert", "", 0, double.NaN, sign > 0, High[0], Low[0]);
			}
			if (sign != 0 && enableAlerts && this.lastAlertBar != CurrentBar && Historical == false)
			{
				base.Alert(this.GetType().Name, Priority.Medium, msg, alertFileName, 10, Color.White, Color.Black);
				lastAlertBar = CurrentBar;
			}
		}

		/// <summary>
		/// Renko and line-break series need their own add methods. Other period types use the plain
		/// Add.
		/// </summary>
		protected void AddBars(PeriodType periodType, int period, PeriodType LineBreak_ChartType, int LineBreak_ChartValue, int LineBreak_LineBreak)
		{
			log("Add Bars: {0} {1}", periodType, period);

			if (periodType == PeriodType.Renko)
			{
				base.AddRenko(this.Instrument.FullName, period, MarketDataType.Last);
			}
			else if (periodType == PeriodType.LineBreak)
			{
				base.AddLineBreak(this.Instrument.FullName, LineBreak_ChartType, LineBreak_ChartValue, LineBreak_LineBreak, MarketDataType.Last);
			}
			else
			{
				this.Add(periodType, period);
			}
		}

		/// <summary>
		/// Sets every element to zero in place.
		/// </summary>
		protected void ResetArray(ref int[] array)
		{
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = 0;
			}
		}
		#endregion

		#region managedOrder

		#region NT order Submission

		/// <summary>
		/// These wrappers all pick between the managed layer and NinjaTrader's built-in methods. In
		/// the managed layer a NaN price means that price is not used, so two NaNs mean a market
		/// order. The market entries use the liveUntilCancelled field, not a parameter.
		/// </summary>
		public IOrder self_EnterLong(int barsInProgressIndex, int quantity, String signalName)
		{
			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(1, false, barsInProgressIndex, liveUntilCancelled, quantity, double.NaN, double.NaN, signalName, null);
			}
			else
			{
				ntOrder = EnterLong(barsInProgressIndex, quantity, signalName);
			}
			return ntOrder;
		}

		public IOrder self_EnterShort(int barsInProgressIndex, int quantity, String signalName)
		{
			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(-1, false, barsInProgressIndex, liveUntilCancelled, quantity, double.NaN, double.NaN, signalName, null);
			}
			else
			{
				ntOrder = EnterShort(barsInProgressIndex, quantity, signalName);
			}
			return ntOrder;
		}

		/// <summary>
		/// The parameter named stopPrice is the limit price in both paths.
		/// </summary>
		public IOrder self_EnterLongLimit(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double stopPrice, String signalName)
		{
			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(1, false, barsInProgressIndex, liveUntilCancelled, quantity, stopPrice, double.NaN, signalName, null);
			}
			else
			{
				ntOrder = EnterLongLimit(barsInProgressIndex, liveUntilCancelled, quantity, stopPrice, signalName);
			}
			return ntOrder;
		}

		public IOrder self_EnterShortLimit(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double stopPrice, String signalName)
		{
			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(-1, false, barsInProgressIndex, liveUntilCancelled, quantity, stopPrice, double.NaN, signalName, null);
			}
			else
			{
				ntOrder = EnterShortLimit(barsInProgressIndex, liveUntilCancelled, quantity, stopPrice, signalName);
			}
			return ntOrder;
		}

		public IOrder self_EnterLongStop(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double stopPrice, String signalName)
		{
			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(1, false, barsInProgressIndex, liveUntilCancelled, quantity, double.NaN, stopPrice, signalName, null);
			}
			else
			{
				ntOrder = EnterLongStop(barsInProgressIndex, liveUntilCancelled, quantity, stopPrice, signalName);
			}
			return ntOrder;
		}

		public IOrder self_EnterShortStop(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double stopPrice, String signalName)
		{
			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(-1, false, barsInProgressIndex, liveUntilCancelled, quantity, double.NaN, stopPrice, signalName, null);
			}
			else
			{
				ntOrder = EnterShortStop(barsInProgressIndex, liveUntilCancelled, quantity, stopPrice, signalName);
			}
			return ntOrder;
		}

		protected IOrder self_EnterShortStopLimit(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double limitPrice, double stopPrice, String signalName)
		{
			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(-1, false, barsInProgressIndex, liveUntilCancelled, quantity, limitPrice, stopPrice, signalName, null);
			}
			else
			{
				ntOrder = EnterShortStopLimit(barsInProgressIndex, liveUntilCancelled, quantity, limitPrice, stopPrice, signalName);
			}
			return ntOrder;
		}

		protected IOrder self_EnterLongStopLimit(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double limitPrice, double stopPrice, String signalName)
		{
			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(1, false, barsInProgressIndex, liveUntilCancelled, quantity, limitPrice, stopPrice, signalName, null);
			}
			else
			{
				ntOrder = EnterLongStopLimit(barsInProgressIndex, liveUntilCancelled, quantity, limitPrice, stopPrice, signalName);
			}
			return ntOrder;
		}

		/// <summary>
		/// In the managed layer, exits ask for int.MaxValue contracts, and ManagedOrders caps that
		/// at the open quantity.
		/// </summary>
		protected IOrder self_ExitLong()
		{
			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(1, true, this.executionBIP, false, int.MaxValue, double.NaN, double.NaN, "", "");
			}
			else
			{
				ntOrder = ExitLong();
			}
			return ntOrder;
		}

		protected IOrder self_ExitShort()
		{
			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(-1, true, this.executionBIP, false, int.MaxValue, double.NaN, double.NaN, "", "");
			}
			else
			{
				ntOrder = ExitShort();
			}
			return ntOrder;
		}

		protected IOrder self_ExitLong(String fromEntrySignal)
		{
			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(1, true, this.executionBIP, false, int.MaxValue, double.NaN, double.NaN, "", fromEntrySignal);
			}
			else
			{
				ntOrder = ExitLong(fromEntrySignal);
			}
			return ntOrder;
		}

		protected IOrder self_ExitShort(String fromEntrySignal)
		{
			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(-1, true, this.executionBIP, false, int.MaxValue, double.NaN, double.NaN, "", fromEntrySignal);
			}
			else
			{
				ntOrder = ExitShort(fromEntrySignal);
			}
			return ntOrder;
		}

		protected IOrder self_ExitLongStopLimit(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double limitPrice, double stopPrice, String signalName, String fromEntrySignal)
		{
			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(1, true, barsInProgressIndex, liveUntilCancelled, quantity, limitPrice, stopPrice, signalName, fromEntrySignal);
			}
			else
			{
				ntOrder = ExitLongStopLimit(barsInProgressIndex, liveUntilCancelled, quantity, limitPrice, stopPrice, signalName, fromEntrySignal);
			}

			return ntOrder;
		}

		protected IOrder self_ExitShortStopLimit(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double limitPrice, double stopPrice, String signalName, String fromEntrySignal)
		{

			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(-1, true, barsInProgressIndex, liveUntilCancelled, quantity, limitPrice, stopPrice, signalName, fromEntrySignal);
			}
			else
			{
				ntOrder = ExitShortStopLimit(barsInProgressIndex, liveUntilCancelled, quantity, limitPrice, stopPrice, signalName, fromEntrySignal);
			}
			return ntOrder;
		}

		protected IOrder self_ExitLongStop(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double stopPrice, String signalName, String fromEntrySignal)
		{
			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(1, true, barsInProgressIndex, liveUntilCancelled, quantity, double.NaN, stopPrice, signalName, fromEntrySignal);
			}
			else
			{
				ntOrder = ExitLongStop(barsInProgressIndex, liveUntilCancelled, quantity, stopPrice, signalName, fromEntrySignal);
			}
			return ntOrder;
		}

		protected IOrder self_ExitShortStop(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double stopPrice, String signalName, String fromEntrySignal)
		{
			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(-1, true, barsInProgressIndex, liveUntilCancelled, quantity, double.NaN, stopPrice, signalName, fromEntrySignal);
			}
			else
			{
				ntOrder = ExitShortStop(barsInProgressIndex, liveUntilCancelled, quantity, stopPrice, signalName, fromEntrySignal);
			}
			return ntOrder;
		}

		protected IOrder self_ExitLongLimit(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double limitPrice, String signalName, String fromEntrySignal)
		{
			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(1, true, barsInProgressIndex, liveUntilCancelled, quantity, limitPrice, double.NaN, signalName, fromEntrySignal);
			}
			else
			{
				ntOrder = ExitLongLimit(barsInProgressIndex, liveUntilCancelled, quantity, limitPrice, signalName, fromEntrySignal);
			}
			return ntOrder;
		}

		protected IOrder self_ExitShortLimit(int barsInProgressIndex, bool liveUntilCancelled, int quantity, double limitPrice, String signalName, String fromEntrySignal)
		{
			IOrder ntOrder;
			if (this.managedOrders)
			{
				ntOrder = this.ManagedOrders(-1, true, barsInProgressIndex, liveUntilCancelled, quantity, limitPrice, double.NaN, signalName, fromEntrySignal);
			}
			else
			{
				ntOrder = ExitShortLimit(barsInProgressIndex, liveUntilCancelled, quantity, limitPrice, signalName, fromEntrySignal);
			}
			return ntOrder;
		}

		/// <summary>
		/// In the managed layer the order must be a FinalOrder wrapper.
		/// </summary>
		protected void self_CancelOrder(IOrder order)
		{
			if (this.managedOrders)
			{
				ManagedCancelOrder(order);
			}
			else
			{
				CancelOrder(order);
			}
		}


		#endregion

		/// <summary>
		/// 32 uppercase hexadecimal characters. It is used as the OCO group id shared by an entry's
		/// exits.
		/// </summary>
		public string NewOrderId()
		{
			// GUID without hyphens
			return Guid.NewGuid().ToString("N").ToUpper();
		}

		/// <summary>
		/// Sends one order through the unmanaged API. The action comes from the sign and the exit
		/// flag, and the order type from which prices are NaN. Exits are capped at the uncovered
		/// quantity. A working, unfilled order with the same name is changed in place. New orders
		/// are wrapped and stored by name. Returns the wrapper, or null when nothing was sent or
		/// kept.
		/// </summary>
		protected IOrder ManagedOrders(int sign, bool exitOrder, int barsInProgressIndex, bool liveUntilCancelled, int quantity, double limitPrice, double stopPrice, String signalName, String fromEntrySignal)
		{
			// Foriegn series orders are handled here
			int actualBIP = barsInProgressIndex;
			if (this.checkCancelBIP >= 0)
			{
				actualBIP = this.checkCancelBIP;
			}

			log("ManagedOrders: sign {0}, exitOrder {1}, barsInProgressIndex {2}, liveUntilCancelled {3}, quantity {4}, limitPrice {5}, stopPrice {6}, signalName {7}, fromEntrySignal {8}",
				sign, exitOrder, barsInProgressIndex, liveUntilCancelled, quantity, limitPrice, stopPrice, signalName, fromEntrySignal);

			// Example: sign -1 on an exit with a limit of 99 and no stop gives a BuyToCover limit
			// order.
			OrderAction orderAction = (exitOrder ? (sign > 0 ? OrderAction.Sell : OrderAction.BuyToCover) : (sign > 0 ? OrderAction.Buy : OrderAction.SellShort));
			OrderType orderType = Double.IsNaN(limitPrice) ? (Double.IsNaN(stopPrice) ? OrderType.Market : OrderType.StopMarket) : (Double.IsNaN(stopPrice) ? OrderType.Limit : OrderType.StopLimit);
			FinalOrder fromEntryOrder = null;

			// Handle exit orders
			if (exitOrder)
			{
				int maxQnt = 0;
				if (!String.IsNullOrEmpty(fromEntrySignal))
				{
					if (managedOrderMap.TryGetValue(fromEntrySignal, out fromEntryOrder))
					{
						// An exit for a known entry covers only what is filled and not yet
						// covered. Example: 3 filled and 1 covered allow 2.
						maxQnt = fromEntryOrder.Filled - fromEntryOrder.coveredQuantity;
					}
					log("ManagedOrders: exit MaxQnt = {0} from entry {1}", maxQnt, fromEntryOrder);
				}
				else
				{
					// If closing position no pend orders, use position
					if ((orderAction == OrderAction.Sell && this.Position.MarketPosition == MarketPosition.Long) ||
						(orderAction == OrderAction.BuyToCover && this.Position.MarketPosition == MarketPosition.Short))
					{
						// Without an entry link, an exit may close the whole position, but only on
						// the side that closes it.
						maxQnt = Position.Quantity;
					}
					log("ManagedOrders: exit MaxQnt = {0} from positon {1}", maxQnt, Position);
				}
				// A cap of 0 means no order is sent below. An existing same-name order may still
				// be returned.
				quantity = Math.Min(quantity, maxQnt);
			}

			if (String.IsNullOrEmpty(signalName))
			{
				if (exitOrder)
				{
					// Unnamed orders are named after the linked entry, for example "Exit" plus the
					// entry name.
					signalName = "Exit" + fromEntrySignal;
				}
				else
				{
					signalName = (sign > 0 ? "Long" : "Short") + fromEntrySignal;
				}
				log("ManagedOrders: Assign SignalName= {0}", signalName);
			}


			IOrder result = null;
			FinalOrder myOrder = null;
			bool submitOrder = true;

			// If there is a leftover order, update attributes and exit
			if (this.managedOrderMap.TryGetValue(signalName, out myOrder))
			{
				// Reuse needs a positive quantity and no fill, and the order must not be filled,
				// cancelled, cancelling or rejected. Otherwise a new order replaces the map entry.
				if (quantity > 0 && myOrder.Filled == 0 && myOrder.OrderState != OrderState.Filled &&
					 myOrder.OrderState != OrderState.Cancelled && myOrder.OrderState != OrderState.PendingCancel &&
					 myOrder.OrderState != OrderState.Rejected)
				{
					if (quantity != myOrder.Quantity || (limitPrice != myOrder.LimitPrice) || stopPrice != myOrder.StopPrice)
					{
						base.ChangeOrder(myOrder.ntOrder, quantity, limitPrice, stopPrice);
						log("ManagedOrders: Changed Existing Order {0}", myOrder);
					}
					submitOrder = false;
				}
			}

			// Submit the order
			if (submitOrder)
			{
				string ocoId = "";
				// Exits of one entry share the entry's OCO group, created on first use, so a
				// filled stop cancels its target and a filled target cancels its stop.
				if (exitOrder && fromEntryOrder != null)
				{
					if (fromEntryOrder.ocoGroupId == null)
					{
						fromEntryOrder.ocoGroupId = this.NewOrderId();
					}
					ocoId = fromEntryOrder.ocoGroupId;
				}
				else if (this.AllowTwoSideTrade && !exitOrder && !String.IsNullOrEmpty(this.entryOcoId))
				{
					dataBox("DDB: EntryOcoID", "{0}", entryOcoId);
					log("Set Order OCO = {0}", entryOcoId);
					ocoId = entryOcoId;
				}

				if (quantity > 0)
				{
					result = SubmitOrder(barsInProgressIndex, orderAction, orderType, quantity, limitPrice, stopPrice, ocoId, signalName);
				}

				if (result != null)
				{
					myOrder = new FinalOrder(result);
					myOrder.liveUntilCancel = liveUntilCancelled;
					myOrder.entryBarsInProgress = actualBIP;
					myOrder.entrySignalName = fromEntrySignal;

					managedOrderMap[signalName] = myOrder;
					log("ManagedOrders: Submit New Order {0}", myOrder);
				}
			}

			if (myOrder != null)
			{
				// Stamped on every call, whether the order is new or reused. CancelExpiredOrders
				// uses it to expire day orders from earlier bars.
				myOrder.entryBarIndex = this.CurrentBarArray[actualBIP];
			}

			return myOrder;
		}

		/// <summary>
		/// Cancels a working or accepted order. Cancelling an entry also cancels every order linked
		/// to it by FromEntrySignal, recursively. The wrapper is removed from the map whatever its
		/// state.
		/// </summary>
		private void ManagedCancelOrder(IOrder order)
		{
			FinalOrder myOrder = (FinalOrder)order;

			if (myOrder.ntOrder.OrderState == OrderState.Working || myOrder.ntOrder.OrderState == OrderState.Accepted)
			{
				log("ManagedOrders: Cancel Order {0}", myOrder);
				base.CancelOrder(myOrder.ntOrder);

				// cancelling an entry order also cancels its stop and target orders
				if (order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.SellShort)
				{
					List<FinalOrder> list = new List<FinalOrder>();
					foreach (FinalOrder mItem in this.managedOrderMap.Values)
					{
						if (mItem.FromEntrySignal == myOrder.Name)
						{
							list.Add(mItem);
						}
					}

					foreach (FinalOrder mItem in list)
					{
						log("ManagedOrders: Cancel Stop/Target Order {0}", mItem);
						this.ManagedCancelOrder(mItem);
					}
				}
			}
			else
			{
				log("Ignore ManagedCancelOrder, order already {0} {1}", myOrder.ntOrder.OrderState, order);
			}
			this.managedOrderMap.Remove(myOrder.Name);
		}

		/// <summary>
		/// Removes day orders of this series that are still working, unfilled and from an earlier
		/// bar. It also removes filled orders that are fully covered, and cancelled orders.
		/// </summary>
		private void CancelExpiredOrders()
		{
			if (this.managedOrders)
			{
				List<FinalOrder> delList = new List<FinalOrder>();
				foreach (FinalOrder order in this.managedOrderMap.Values)
				{
					OrderState state = order.OrderState;

					// expired: a working day order of this series from an earlier bar with nothing filled,
					// a filled order that is fully covered, or a cancelled order
					if ((!order.LiveUntilCancelled &&
						 order.entryBarsInProgress == this.BarsInProgress &&
						 order.entryBarIndex != CurrentBar && order.Filled == 0 &&
						 state == OrderState.Working) ||
						(state == OrderState.Filled && order.Filled - order.coveredQuantity == 0) ||
						state == OrderState.Cancelled)
					{
						delList.Add(order);
					}
				}

				foreach (FinalOrder order in delList)
				{
					log("ManagedOrders: Cancel Expired Order {0}", order);
					this.ManagedCancelOrder(order);
				}
			}
		}

		/// <summary>
		/// Shrinks exits that cover more than the entry's open quantity. Example: entry 3 filled
		/// and 1 covered leave 2 open, so an unfilled stop for 3 is resized to 2. When nothing is
		/// left open, the exits are cancelled.
		/// </summary>
		private void UpdateCoveringOrders(FinalOrder entryOrder)
		{
			List<FinalOrder> delList = new List<FinalOrder>();
			foreach (FinalOrder mItem in this.managedOrderMap.Values)
			{
				if (mItem.FromEntrySignal == entryOrder.Name && mItem.Quantity - mItem.Filled > entryOrder.Filled - entryOrder.coveredQuantity)
				{
					if (entryOrder.Filled - entryOrder.coveredQuantity == 0)
					{
						delList.Add(mItem);
					}
					else
					{
						log("ManagedOrders: Change Stop & Target quantity as Entry was partialy exited {0}", mItem);

						this.ManagedOrders(mItem.OrderAction == OrderAction.BuyToCover ? -1 : 1, true, mItem.entryBarsInProgress,
						 mItem.LiveUntilCancelled, entryOrder.Filled - entryOrder.coveredQuantity - mItem.Filled,
						 mItem.LimitPrice, mItem.StopPrice, mItem.Name, mItem.FromEntrySignal);
					}
				}
			}

			foreach (FinalOrder mItem in delList)
			{
				log("ManagedOrders: Cancel Stop & Target as Entry was closed {0}", mItem);
				this.ManagedCancelOrder(mItem);
			}
		}

		/// <summary>
		/// Credits a filled exit against its linked entry. Without a link, the credit goes to
		/// opposite entries in map order until it is used up. Example: a sell of 2 against a buy of
		/// 3 with none covered makes both covered 2. Entries credited by exits without an OCO group
		/// then get their covering orders resized.
		/// </summary>
		private void UpdateCoveredQuantity(FinalOrder exitOrder)
		{
			List<FinalOrder> delList = new List<FinalOrder>();
			if (exitOrder.OrderAction == OrderAction.BuyToCover || exitOrder.OrderAction == OrderAction.Sell)
			{
				int qnt = exitOrder.Filled - exitOrder.coveredQuantity;
				log("ManagedOrders: OnOrderUpdate Qnt: {0} {1}", qnt, exitOrder);

				if (qnt > 0)
				{
					int doneQnt;

					// If fromEntrySignal is known, us it!
					if (!String.IsNullOrEmpty(exitOrder.entrySignalName))
					{
						FinalOrder entryOrder;
						if (this.managedOrderMap.TryGetValue(exitOrder.entrySignalName, out entryOrder))
						{
							doneQnt = Math.Min(qnt, entryOrder.Filled - entryOrder.coveredQuantity);
							entryOrder.coveredQuantity += doneQnt;
							exitOrder.coveredQuantity += doneQnt;
							qnt -= doneQnt;
							log("ManagedOrders: Updated covered with {0} qnt {1} qnt left {2} {3}",
								exitOrder.entrySignalName, doneQnt, qnt, entryOrder);

							// If order doesn't have an oco id then attach it to the cover list
							if (String.IsNullOrEmpty(exitOrder.ocoGroupId))
							{
								delList.Add(entryOrder);
							}
						}
					}
					// match all signals that might covered
					else
					{
						foreach (FinalOrder entryOrder in this.managedOrderMap.Values)
						{
							if ((exitOrder.OrderAction == OrderAction.BuyToCover && entryOrder.OrderAction == OrderAction.SellShort) ||
								(exitOrder.OrderAction == OrderAction.Sell && entryOrder.OrderAction == OrderAction.Buy))
							{
								doneQnt = Math.Min(qnt, entryOrder.Filled - entryOrder.coveredQuantity);
								entryOrder.coveredQuantity += doneQnt;
								exitOrder.coveredQuantity += doneQnt;
								qnt -= doneQnt;
								log("ManagedOrders: Updated covered ALL with {0} qnt left {1} {2}", doneQnt, qnt, entryOrder);

								// If order doesn't have an oco id then attach it to the cover list
								if (String.IsNullOrEmpty(exitOrder.ocoGroupId))
								{
									delList.Add(entryOrder);
								}

								if (qnt == 0)
								{
									break;
								}
							}
						}
					}
				}

				if (qnt > 0)
				{
					log("ManagedOrders: Failed to Updated covered order left {0} {1}", qnt, exitOrder);
				}

				foreach (FinalOrder entryOrder in delList)
				{
					this.UpdateCoveringOrders(entryOrder);
				}
			}
		}

		/// <summary>
		/// Finds the wrapper of the raw order by reference and updates the covered quantities. It
		/// then re-enters OnOrderUpdate with the wrapper, which skips the managed redirect. Orders
		/// without a wrapper are ignored.
		/// </summary>
		private void HandleManagedOrderUpdate(IOrder order)
		{
			FinalOrder match = null;
			foreach (FinalOrder finalOrder in this.managedOrderMap.Values)
			{
				if (finalOrder.ntOrder == order)
				{
					match = finalOrder;
					break;
				}
			}

			if (match != null)
			{
				UpdateCoveredQuantity(match);
				OnOrderUpdate(match);
			}
		}

		/// <summary>
		/// By default (true) NT will handle submittion and cancelation
		/// set managed to false to process the order yourself
		/// </summary>
		protected bool Managed
		{
			// Switches NinjaTrader's Unmanaged mode along with the flag. Turning it on also turns
			// on managed stops and targets, but turning it off leaves managedStopAndTarget
			// unchanged.
			get
			{
				return this.managedOrders;
			}
			set
			{
				this.managedOrders = value;
				base.Unmanaged = this.managedOrders;

				if (this.managedOrders)
				{
					this.managedStopAndTarget = this.managedOrders;
				}

				log("ManagedOrders: Set = {0}", this.managedOrders);
			}
		}

		#endregion

		/// <summary>
		/// An empty hook, called at the end of ProcessBarUpdate when extraHookEnabled is set.
		/// </summary>
		internal void ExtraHook()
		{
		}

		/// <summary>
		/// Called before every non-simulated-trigger entry, with sign 1 for a long and -1 for a
		/// short. The empty body leaves the prices unchanged.
		/// </summary>
		private void AdjustEntryPrices(int sign, EEntryOrderType entryOrderType, ref double stopPrice, ref double limitPrice)
		{
		}

		/// <summary>
		/// Called by CheckBreakEven with a NaN entry price. The empty body leaves the stop
		/// unchanged.
		/// </summary>
		protected void ValidateStoplossPrice(int sign, double entryPrice, ref double stopLossPrice)
		{
		}

		/// <summary>
		/// An empty body, so the entry price is left unchanged.
		/// </summary>
		protected void ValidateEntryPrice(int sign, ref double entryPrice)
		{
		}
	}
}
