/*
 * Exposes one read-write Bars property, Bars2, to callers.
 */
using NinjaTrader.Data;

internal interface IBarsHolder
	{
		Bars Bars2
		{
			get;
			set;
		}
	}
