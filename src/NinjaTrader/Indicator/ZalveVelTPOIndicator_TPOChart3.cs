using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Xml.Serialization;
using IndCOM;
using NinjaTrader.Cbi;
using NinjaTrader.Indicator;
using NinjaTrader.Data;
using NinjaTrader.Strategy;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.Tools;
using NinjaTrader.Based;
using NinjaTrader.FloatingWindows;
using NinjaTrader.Vendor;
using NinjaTrader.NinjaScript;
using System.Windows.Forms;
using System.Media;
using NinjaTrader.Gui.Chart.Prototype;

namespace NinjaTrader.Indicator
{
    /// <summary>
    /// TPO and Volume Profile Chart - Range Select
    /// </summary>
    [Description("TPO and Volume Profile Chart - Range Select")]
    public class ZalveVelTPOIndicator_TPOChart3 : TPOChart2
    {
    }
}
