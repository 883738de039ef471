// Stand-in for the trading-chart host's strategy runtime (NinjaTrader.Strategy). Written from how
// the project calls it; not the host's code.
namespace NinjaTrader.Strategy
{
	/// <summary>Base of every strategy.</summary>
	public abstract class StrategyBase : NinjaTrader.Indicator.NinjaScriptBase
	{
	}
}
