#region Using declarations
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.Design;
#endregion

// This namespace holds all fill type dlls in this folder and is required. Do not change it.
namespace NinjaTrader.Strategy
{
	/// <summary>
	/// Contains order fill implementation
	/// </summary>
	[NinjaTrader.Gui.Design.DisplayName("Default")]
	public class DefaultFillType : FillType
	{
		/// <summary>
		/// Prices within this distance of each other count as equal in every trigger and fill test
		/// below.
		/// </summary>
		private const double doubleTolerance	= .00000001;

		/// <summary>
		/// Sets FillPrice only when the order fills on the next bar. If no condition matches,
		/// FillPrice is left as it was.
		/// </summary>
		public override void Fill(Order order)
		{
			if (order.OrderType == OrderType.Market)
			{
				if (order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover)
				{
					// Open plus slippage, capped at the bar's high. For example, open 100,
					// slippage 0.5 and high 100.25 fill at 100.25.
					FillPrice = Math.Min(NextHigh, NextOpen + SlippagePoints); // simulate slippage for market order, buy higher and cover higher
				}
				else
				{
					FillPrice = Math.Max(NextLow, NextOpen - SlippagePoints); // simulate slippage for market order, sell loner and short lower
				}
			}
			
			else if (order.OrderType == OrderType.Limit)
			{
				double currentLow				= NextLow;
				double currentHigh				= NextHigh;
				
				// determine if we will fill at all first - use tolerance check since prices may have precision artifacts (2350.60 vs. 2350.600000001)
				if(((order.OrderAction == OrderAction.Buy) && (order.LimitPrice > (currentLow + doubleTolerance)))
					|| ((order.OrderAction == OrderAction.BuyToCover) && (order.LimitPrice > (currentLow + doubleTolerance)))
					|| ((order.OrderAction == OrderAction.Sell) && (order.LimitPrice < (currentHigh - doubleTolerance)))
					|| ((order.OrderAction == OrderAction.SellShort) && (order.LimitPrice < (currentHigh - doubleTolerance))))
				{
					// Price must trade through the limit by more than the tolerance. A buy limit
					// equal to the low does not fill. The fill is always at the limit price, never
					// better.
					FillPrice = order.LimitPrice;
				}
			}
			
			else if (order.OrderType == OrderType.Stop)
			{
				// Stops trigger on a touch (<= / >=), unlike limits, which need price to go
				// through.
				double currentLow		= NextLow;
				double currentHigh		= NextHigh;
				double currentOpen		= NextOpen;
				
				// determine if we will fill at all first - use tolerance check since prices may have precision artifacts (2350.60 vs. 2350.600000001)
				if(((order.OrderAction == OrderAction.Buy) && (order.StopPrice <= (currentHigh + doubleTolerance)))
					|| ((order.OrderAction == OrderAction.BuyToCover) && (order.StopPrice <= (currentHigh + doubleTolerance)))
					|| ((order.OrderAction == OrderAction.Sell) && (order.StopPrice >= (currentLow - doubleTolerance)))
					|| ((order.OrderAction == OrderAction.SellShort) && (order.StopPrice >= (currentLow - doubleTolerance))))
				{
					if (order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover)
					{
						// A buy stop below the open means the bar gapped past it, so the fill
						// starts from the open. For example, stop 100, open 101, slippage 0.25 and
						// high 102 fill at 101.25.
						FillPrice = order.StopPrice < currentOpen - doubleTolerance ?
							Math.Min(currentHigh, currentOpen + SlippagePoints) : // gap, use open
							Math.Min(currentHigh, order.StopPrice + SlippagePoints); // use stop for no gap or buy stop, but make sure within candle range (i.e., exclude gaps)
					}
					else
					{
						// This mirrors the buy side: a sell stop above the open fills from the
						// open minus slippage, floored at the low.
						FillPrice = order.StopPrice > currentOpen + doubleTolerance ?
							Math.Max(currentLow, currentOpen - SlippagePoints) : // gap, use open
							Math.Max(currentLow, order.StopPrice - SlippagePoints); // use stop for no gap or buy stop, but make sure within candle range (i.e., exclude gaps)
					}
				}
			}

			else if (order.OrderType == OrderType.StopLimit)
			{
				// StopTriggered is stored on the order and never cleared here. Once it is set,
				// later bars fill on the limit test alone, without touching the stop again.
				double currentLow		= NextLow;
				double currentHigh		= NextHigh;
				
				// first determine if the stop order was triggered on this tick
				if(order.StopTriggered
					|| ((order.OrderAction == OrderAction.Buy) && (order.StopPrice <= (currentHigh + doubleTolerance)))
					|| ((order.OrderAction == OrderAction.BuyToCover) && (order.StopPrice <= (currentHigh + doubleTolerance)))
					|| ((order.OrderAction == OrderAction.Sell) && (order.StopPrice >= (currentLow - doubleTolerance)))
					|| ((order.OrderAction == OrderAction.SellShort) && (order.StopPrice >= (currentLow - doubleTolerance))))
				{
					// stop was triggered, now have the possibility of filling a stop limit order
					order.StopTriggered		= true;
				}
				// now determine a fill
				if(order.StopTriggered
					&& (((order.OrderAction == OrderAction.Buy) && (order.LimitPrice > (currentLow + doubleTolerance)))
					|| ((order.OrderAction == OrderAction.BuyToCover) && (order.LimitPrice > (currentLow + doubleTolerance)))
					|| ((order.OrderAction == OrderAction.Sell) && (order.LimitPrice < (currentHigh - doubleTolerance)))
					|| ((order.OrderAction == OrderAction.SellShort) && (order.LimitPrice < (currentHigh - doubleTolerance)))))
				{
					// note use of stopTriggerd check, for fill we always need the stop to trigger first
					FillPrice = order.LimitPrice;
				}
			}
		}
	}
}
