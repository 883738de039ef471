using System.Drawing;

namespace NinjaTrader.Indicator
{
    #region Using declarations
    using System.ComponentModel;
    using System.Xml.Serialization;
    using NinjaTrader.Data;
    using NinjaTrader.Gui.Chart;
	#endregion
	
	/// <summary>
    /// The Accumulation/Distribution (AD) study attempts to quantify the amount of volume flowing into or out of an instrument by identifying the position of the close of the period in relation to that period's high/low range.  
	/// 
	/// The result is a running cumulative indicator found to precede price movements.  Divergence between price and the AD line can identify possible turning points, and a slope change in this line can verify price trend.  Traders look for the AD to confirm price movements, verifying that the trend has an adequate amount of volume feeding it.  A rising price should accompany a rising AD line.  A falling price should accompany a falling AD line.
	/// 
	/// This study also looks for divergence between the AD line and price.  It then tries to spot trend changes in the underlying instrument's price.  A bullish crossover signals that accumulation is growing and buying pressure is increasing.  For bearish crossovers, the opposite is true. 
    /// </summary>
    [Description("The Accumulation/Distribution (AD) study attempts to quantify the amount of volume flowing into or out of an instrument by identifying the position of the close of the period in relation to that period's high/low range.")]
    public class ADL : Indicator
    {
        /// <summary>
        /// Only one plot is added, so Values[0] in the AD property below refers to this line.
        /// Adding plots before it would shift that index.
        /// </summary>
        protected override void Initialize()
        {
			Add(new Plot(Color.Green, PlotStyle.Line, "AD"));
        }

        protected override void OnBarUpdate()
        {			
			// This is a running sum that starts at zero on the first bar. Each later bar adds ((C
			// - L) - (H - C)) / (H - L) times volume. A bar with no range adds zero, so the
			// division never sees zero. For example, H 10, L 8, C 9.5 and V 1000 add (1.5 - 0.5) /
			// 2 * 1000 = 500.
			AD.Set(( CurrentBar == 0 ? 0.0 : AD[1] ) + ( High[0] != Low[0] ? ( Close[0] - Low[0] - ( High[0] - Close[0] ) ) / ( High[0] - Low[0] ) * Volume[0] : 0.0 ));
		}
		
		[Browsable(false)]
		[XmlIgnore]
		public DataSeries AD
		{
			get { return Values[0]; }
		}
    }
}
