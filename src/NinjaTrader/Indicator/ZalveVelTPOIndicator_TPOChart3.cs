/*
 * Range-select variant of the TPO and volume profile chart: it inherits all behavior from
 * TPOChart2 and changes only the operating mode.
 */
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
using System.Windows.Forms;
using System.Media;

namespace NinjaTrader.Indicator
{
    /// <summary>
    /// TPO and Volume Profile Chart - Range Select
    /// </summary>
    [Description("TPO and Volume Profile Chart - Range Select")]
    public class ZalveVelTPOIndicator_TPOChart3 : TPOChart2
    {
        public ZalveVelTPOIndicator_TPOChart3()
        {
            // The base constructor has already run, so this assignment overrides any mode it
            // chose.
            operationMode = TPOChartOperationMode.RangeSelect;
        }
    }
}
