using System.Drawing;
using NinjaTrader.Cbi;
using NinjaTrader.Indicator;
namespace NinjaTrader.Strategy
{
	/// <summary>
	/// Base for strategy helpers that draw stop, entry and target levels on a chart, driven by bar,
	/// order and execution updates.
	/// </summary>
	public abstract class DrawStopBase
	{
		/// <summary>
		/// CurrentBar is passed in explicitly, along with the bar's high and low and the current
		/// position.
		/// </summary>
		internal abstract void ProcessBar(double high, double low, IPosition pos, int CurrentBar);

		internal abstract void ClearDrawings(bool doClear);

		internal abstract void OnOrderUpdate(IOrder order);

		internal abstract void OnExecution(IExecution execution);

		internal abstract void RemoveDrawing(string name);

		internal PlotObjects PlotObjects;

		internal bool IsVisible = true;

		internal bool IsActive = true;

		internal bool ShowLines = true;

		internal bool ShowPrices = true;

		internal bool ShowLevels = true;

		internal int LabelOffset = 7;

		internal bool AutoAdjust = true;

		internal Pen StopPen = new Pen(Color.Blue, 2f);

		internal Pen EntryPen = new Pen(Color.Black, 2f);

		internal Pen TargetPen = new Pen(Color.Green);

		internal Pen MarkerPen = new Pen(Color.Magenta, 2f);
	}
}
