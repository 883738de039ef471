/*
 * Lets a chart refresh an indicator, read its plots and color, and forward clicks.
 */
using NinjaTrader.Indicator;
using System.Drawing;

internal interface IChartIndicator
	{
		PlotObjects PlotObject
		{
			get;
		}

		void Refresh();

		void ClearMouseClicks();

		void SetMouseClick(int barNo, double price);

		void ButtonOp(string op);

		Color GetPlotColor();
	}
