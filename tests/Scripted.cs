using System;
using NinjaTrader.Strategy;

/// <summary>
/// A FinalStrategy whose set-up and bar rule a test gives. The strategy tests are nested in it, so
/// their rules reach FinalStrategy's protected members as a strategy of its own would.
/// </summary>
public partial class Scripted : FinalStrategy
{
	public Action<Scripted> Setup = s => { };
	public Action<Scripted> Rule = s => { };

	protected override void Initialize() { Setup(this); }

	protected override void OnBarUpdate()
	{
		Rule(this);
		ProcessBarUpdate();
	}
}
