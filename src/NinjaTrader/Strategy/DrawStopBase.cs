/*
 * Abstract base that declares per-bar, redraw, order-update, execution and exit-name callbacks for
 * subclasses to implement, and holds their shared display settings: flags for executions,
 * execution text, stop, target and entry lines, a signal size, and the pens.
 */
using System.Drawing;
using NinjaTrader.Cbi;
using NinjaTrader.Indicator;
namespace NinjaTrader.Strategy
{
	public abstract class DrawStopBase
	{
		/// <summary>
		/// Receives one bar's high and low, the current position and the bar number.
		/// </summary>
		internal abstract void ProcessBar(double high, double low, IPosition pos, int CurrentBar);

		internal abstract void Redraw(bool doClear);

		internal abstract void OnOrderUpdate(IOrder order);

		internal abstract void OnExecution(IExecution execution);

		internal abstract void SetExitName(string name);

		internal PlotObjects PlotObjects;

		internal bool ShowExecutions = true;

		internal bool ShowExecutionText = true;

		internal bool ShowStopLine = true;

		internal bool ShowTargetLine = true;

		internal bool ShowEntryLine = true;

		internal int SignalSize = 7;

		internal bool AddSignalName = true;

		internal Pen TargetPen = new Pen(Color.Blue, 2f);

		internal Pen StopPen = new Pen(Color.Black, 2f);

		internal Pen EntryPen = new Pen(Color.Green);

		internal Pen MarkerPen = new Pen(Color.Magenta, 2f);
	}
}
