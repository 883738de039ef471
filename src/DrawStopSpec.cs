/*
 * Holds the data for one drawn stop entry (price, direction, bar, tag and a generated label) and
 * wraps a NinjaTrader indicator so callers get its bar index and price series only after the
 * indicator has been updated. Logging and trace calls are passed straight through to the wrapped
 * indicator.
 */
using System.Drawing;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using System.Xml.Serialization;

internal class DrawStopSpec
{
    internal Color Color;

    internal int BarIndex;

    internal string Tag = "";

    internal string Label;

    /// <summary>
    /// NaN marks a price that has not been set yet; the constructor always overwrites it.
    /// </summary>
    internal double Price = double.NaN;

    internal bool IsLong = true;

    internal bool IsExecuted = false;

    internal DrawStopSpec(int index, string tag, double price, bool isLong, int barIndex)
    {
        this.Tag = tag;
        this.Price = price;
        this.IsLong = isLong;
        this.BarIndex = barIndex;
        // The label is built from the caller's index, so index 3 gives "DrawStopEntry3".
        this.Label = "DrawStopEntry" + index.ToString();
    }
	
}


internal class IndicatorProxy

{

	internal NinjaTrader.Indicator.Indicator indicator;

	

	internal NinjaTrader.Data.Bars CurrentBars ()

	{

		return this.indicator.Bars;
		
	}

	internal IndicatorProxy(NinjaTrader.Indicator.Indicator indicator)

	{

		this.indicator = indicator;

	}

	internal int CurrentBarIndex ()

	{

		// Update runs before each read here and in the series getters, so the bar index and series
		// reflect the latest processed bar.
		this.indicator.Update();
		return this.indicator.CurrentBar;

	}

	public NinjaTrader.Data.IDataSeries LowSeries ()

	{
		this.indicator.Update();
		return this.indicator.Low;
	}

	public NinjaTrader.Data.IDataSeries HighSeries ()

	{
		this.indicator.Update();
		return this.indicator.High;
	}

	public NinjaTrader.Data.IDataSeries CloseSeries ()

	{
		this.indicator.Update();
		return this.indicator.Close;
	}

	public NinjaTrader.Data.IDataSeries OpenSeries ()

	{
		this.indicator.Update();
		return this.indicator.Open;
	}

	public NinjaTrader.Data.IDataSeries TypicalSeries ()

	{
		this.indicator.Update();
		return this.indicator.Typical;
	}

	public NinjaTrader.Data.IDataSeries VolumeSeries ()

	{
		this.indicator.Update();
		return this.indicator.Volume;
	}
    public void WriteLog(string format, params object[] args)
    {
        this.indicator.log(format, args);
    }
    protected void CarryForward(DataSeries series)
    {
        // The first bar has no bar one back to copy from, so bar 0 is left unset.
        if (this.CurrentBarIndex() > 0)
        {
            // Writes the previous bar's value into the current bar.
            series.Set(series[1]);
        }
    }
    public bool TraceValues(double first, double second)
    {
        this.indicator.tsdbg(first, second);
        // Always returns true.
        return true;


    }
}
