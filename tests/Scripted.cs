using System;
using System.Linq;
using NinjaTrader.Strategy;

/// <summary>
/// A FinalStrategy whose set-up and bar rule a test gives. The strategy tests are nested in it, so
/// their rules reach FinalStrategy's protected members as a strategy of its own would.
/// </summary>
public partial class Scripted : FinalStrategy
{
	public Action<Scripted> Setup = s => { };
	public Action<Scripted> Rule = s => { };
	public Action<Scripted> After = s => { };

	public readonly System.Collections.Generic.List<NinjaTrader.Cbi.IExecution> Executions = new System.Collections.Generic.List<NinjaTrader.Cbi.IExecution>();
	public readonly System.Collections.Generic.List<NinjaTrader.Cbi.IOrder> Updates = new System.Collections.Generic.List<NinjaTrader.Cbi.IOrder>();
	public Func<Scripted, System.Windows.Forms.ToolStripItem[]> Buttons = s => null;
	public Func<Scripted, DrawStopBase> DrawStop = s => new DrawStops(s.canvas.activePlotObjects);

	/// <summary>Each instance's own hash code, so each names a canvas of its own (Mono's repeat for objects made one after another).</summary>
	static int instances;
	readonly int instance = System.Threading.Interlocked.Increment(ref instances);

	public override int GetHashCode() { return instance; }

	protected override void Initialize() { Setup(this); }

	public override System.Windows.Forms.ToolStripItem[] AddButtons() { return Buttons(this); }

	protected override DrawStopBase CreateDrawStop() { return DrawStop(this); }

	protected override void OnOrderUpdate(NinjaTrader.Cbi.IOrder order)
	{
		Updates.Add(order);
		base.OnOrderUpdate(order);
	}

	protected override void OnExecution(NinjaTrader.Cbi.IExecution execution)
	{
		Executions.Add(execution);
		base.OnExecution(execution);
	}

	protected override void OnBarUpdate()
	{
		Rule(this);
		ProcessBarUpdate();
		After(this);
	}

	/// <summary>Minute bars from closes: each opens at the close before, a tick beyond both at its high and low.</summary>
	public static System.Collections.Generic.List<NinjaTrader.Data.Bar> Closes(params double[] closes)
	{
		var bars = new System.Collections.Generic.List<double[]>();
		double open = closes[0];
		foreach (double close in closes)
		{
			bars.Add(new[] { open, Math.Max(open, close) + 0.25, Math.Min(open, close) - 0.25, close, 100 });
			open = close;
		}
		return Charts.Minutes(new DateTime(2026, 12, 1, 9, 30, 0), bars.ToArray());
	}

	public static Scripted Run(System.Collections.Generic.List<NinjaTrader.Data.Bar> bars, Action<Scripted> setup, Action<Scripted> rule)
	{
		return Charts.Run<Scripted>(bars, null, s => { s.Setup = setup ?? s.Setup; s.Rule = rule; });
	}

	/// <summary>The strategy's executions as "name quantity@price".</summary>
	public string Fills()
	{
		return string.Join(" ", Executions.Select(e => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}@{2}", e.Name, e.Quantity, e.Price)));
	}
}
