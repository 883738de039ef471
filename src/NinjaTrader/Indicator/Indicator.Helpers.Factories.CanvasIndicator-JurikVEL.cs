namespace NinjaTrader.Indicator
{
    #region Using declarations
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Globalization;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using NinjaTrader.Cbi;
    using NinjaTrader.Data;
    using NinjaTrader.Gui.Chart;
    using Final;
    #endregion

    public abstract partial class Indicator : IndicatorBase
    {
        /// <summary>
        /// Returns a canvas indicator for the given input and id. An indicator with the same id
        /// and the same input is reused instead of creating a new one.
        /// </summary>
        public CanvasIndicator CanvasIndicator(IDataSeries input, long iD)
        {
            if (this.canvasIndicatorInstances != null)
            {
                for (int i = 0; i < this.canvasIndicatorInstances.Length; i++)
                {
                    if (this.canvasIndicatorInstances[i].ID == iD && this.canvasIndicatorInstances[i].EqualsInput(input))
                    {
                        return this.canvasIndicatorInstances[i];
                    }
                }
            }

            lock (Indicator.canvasIndicatorShared)
            {
                Indicator.canvasIndicatorShared.ID = iD;
                iD = Indicator.canvasIndicatorShared.ID;

                if (canvasIndicatorInstances != null)
                {
                    for (int i = 0; i < this.canvasIndicatorInstances.Length; i++)
                    {
                        if (this.canvasIndicatorInstances[i].ID == iD && this.canvasIndicatorInstances[i].EqualsInput(input))
                        {
                            return this.canvasIndicatorInstances[i];
                        }
                    }
                }

                CanvasIndicator newCanvasIndicator = new CanvasIndicator();

                // Set the properties of the indicator
                newCanvasIndicator.BarsRequired = BarsRequired;
                newCanvasIndicator.CalculateOnBarClose = CalculateOnBarClose;
                newCanvasIndicator.ForceMaximumBarsLookBack256 = ForceMaximumBarsLookBack256;
                newCanvasIndicator.MaximumBarsLookBack = MaximumBarsLookBack;
                newCanvasIndicator.Input = input;
                // Important ID!
                newCanvasIndicator.ID = iD;

                // Add the indicator to the base indicator collection
                Indicators.Add(newCanvasIndicator);
                // initialize stuff
                newCanvasIndicator.SetUp();

                // add newcanvasindicator to array
                CanvasIndicator[] tmp = new CanvasIndicator[this.canvasIndicatorInstances == null ? 1 : this.canvasIndicatorInstances.Length + 1];
                if (this.canvasIndicatorInstances != null)
                {
                    this.canvasIndicatorInstances.CopyTo(tmp, 0);
                }
                tmp[tmp.Length - 1] = newCanvasIndicator;
                this.canvasIndicatorInstances = tmp;
                // Return the indicator reference to the user
                return newCanvasIndicator;
            }
        }

        [XmlIgnore()]
        [Browsable(false)]
        public bool EnableTrace
        {
            get { return LogToTrace; }

            set
            {
                LogToTrace = value;
                if (logger != null)
                {
                    logger.logToTrace = value;
                }
            }
        }

        /// <summary>
        /// writes all the data of this bar in an csv format
        /// TimeStep;open,high,low,close,vol;
        /// </summary>
        internal void WriteBarDataLog()
        {
            lock (DataLogLock)
            {
                using (StreamWriter log = new StreamWriter(Core.UserDataDir + @"\log\ntDataLog.txt", (CurrentBar > 0)))
                {
                    log.WriteLine(String.Format("{0};{1};{2};{3};{4};{5}",
                        Time[0].ToString("yyyy.MM.dd HH:mm:ss"),
                        Open[0],
                        High[0],
                        Low[0],
                        Close[0],
                        Volume[0]));
                }
            }
        }

        internal static void WriteDataLog(string name, string value)
        {
            lock (DataLogLock)
            {
                using (StreamWriter streamWriter = new StreamWriter(Core.UserDataDir + "\\log\\ntDataLog.txt", true))
                {
                    streamWriter.WriteLine(string.Format("{0};{1};{2}", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"), name, value));
                }
            }
        }

        public void log(string msg, params object[] args)
        {
            if (logger == null)
            {
                logger = new Logger(GetType().Name, "IND", "IND");
                logger.logToTrace = LogToTrace;
            }
            string message = String.Format(msg, args);
            logger.LogMessage("INFO", message);
        }

        public void error(string msg, params object[] args)
        {
            if (logger == null)
            {
                logger = new Logger(GetType().Name, "IND", "IND");
                logger.logToTrace = LogToTrace;
            }

            // get caller info
            StackTrace st = new StackTrace(1);
            StackFrame sf = st.GetFrame(0);                        
            string managementContext = sf.GetMethod().DeclaringType.FullName + "." + sf.GetMethod().Name;
            logger.Context = managementContext;
            string message = String.Format(msg, args);
            logger.LogMessage("ERR", message);
        }

        public void LogException(string msg, Exception ex)
        {
            try
            {
                log("ERROR: {0} dbg={1} CurrentBar={2}", msg, debugValue, CurrentBar);
                log("ERROR: {0}", ex.ToString());
                log("ERROR: {0}", ex.StackTrace.ToString());

                // Send to NinjaTrader View
                Log(String.Format("ERROR: {0} dbg={1}", msg, debugValue), LogLevel.Error);
                Log(String.Format("ERROR: {0}", ex.ToString()), LogLevel.Error);
                Log(String.Format("ERROR: {0}", ex.StackTrace.ToString()), LogLevel.Error);
            }
            catch (Exception)
            {
            }
        }

        public static void msglog(string module, string msg, params object[] args)
        {
            Logger.log(module, LogToTrace, msg, args);
        }

        public void write_tsdbg(double id, double value)
        {
            string fileName = string.Format(this.debugFilePrefix + "ind_data.DEBUG{0:F2}.txt", id);
            bool append = this.debugWrittenValues.ContainsKey(id);
            if (!append)
            {
                this.debugWrittenValues.Add(id, id);
            }
            using (StreamWriter streamWriter = new StreamWriter(fileName, append))
                streamWriter.WriteLine("{0},{1}", this.Time[0].ToString("yyyy.MM.dd HH:mm:ss"), value);
        }

        public bool tsdbg(double id, double value)
        {
            Dictionary<DateTime, double> dictionary;
            if (!this.debugSeries.ContainsKey(id))
            {
                string fileName = string.Format(this.debugFilePrefix + "ind_data.DEBUG{0:F2}.txt", id);
                FileInfo fileInfo = new FileInfo(fileName);
                if (fileInfo.Exists)
                {
                    dictionary = this.readDebugSeries(fileInfo.FullName);
                }
                else
                {
                    this.log("TradeStation Debug file not found DEBUG{0:F2}", id);
                    dictionary = new Dictionary<DateTime, double>();
                }
                this.debugSeries.Add(id, dictionary);
            }
            else
                dictionary = this.debugSeries[id];
            if (dictionary.ContainsKey(this.Time[0]) && Math.Abs(dictionary[this.Time[0]] - value) > 0.000001)
                Indicator.msglog(string.Format("DEBUG{0:F2}", id), "{0} cb {1}    {2:F6} != {3:F6}", this.Time[0], this.CurrentBar, dictionary[this.Time[0]], value);
            return true;
        }
        public DateTime ParseLogDate(string val)
        {
            DateTime dateTime = new DateTime(0L);
            if (val.IndexOf('/') > 0)
            {
                string[] strArray = val.Split(' ');
                dateTime = DateTime.ParseExact(strArray[0], "MM/dd/yyyy", CultureInfo.InvariantCulture);
                int result = Convert.ToInt32(strArray[1]);
                dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, result / 100, result % 100, 0);
                return dateTime;
            }
            if (val.IndexOf('.') > 0)
            {
                if (val.Length == 16)
                    dateTime = DateTime.ParseExact(val, "yyyy.MM.dd HH:mm", CultureInfo.InvariantCulture);
                else
                    dateTime = DateTime.ParseExact(val, "yyyy.MM.dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            else if (val.Length > 11)
                dateTime = DateTime.ParseExact(val, "yyyyMMdd HHmm", CultureInfo.InvariantCulture);
            else
                dateTime = DateTime.ParseExact(val, "yyyyMMdd mm", CultureInfo.InvariantCulture);
            return dateTime;
        }
        public Dictionary<DateTime, double> readDebugSeries(string fileName)
        {
            Dictionary<DateTime, double> dictionary = new Dictionary<DateTime, double>();
            using (StreamReader streamReader = new StreamReader(fileName))
            {
                while (streamReader.Peek() >= 0L)
                {
                    string str = streamReader.ReadLine();
                    string[] strArray = str.Split(',');
                    if (!(strArray[0] == "invalid time"))
                    {
                        DateTime key = this.ParseLogDate(strArray[0]);
                        double num = Convert.ToDouble(strArray[1]);
                        if (dictionary.ContainsKey(key))
                        {
                            if (num != dictionary[key])
                                throw new Exception("Duplicate values with different value");
                        }
                        else
                            dictionary.Add(key, num);
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Returns a price that is rounded to the instrument's TickSize
        /// </summary>
        public double RoundPrice(double price)
        {
            return Bars.Instrument.MasterInstrument.Round2TickSize(price);
        }

        /// <summary>
        /// copy the last value to the new value and use it as a "staircase"
        /// created to reduce the clutter by the checks
        /// </summary>
        protected void DragSeries(DataSeries series)
        {
            if (CurrentBar > 0)
                series.Set(series[1]);
        }
        /// <summary>
        /// copy the last value to the new value and use it as a "staircase"
        /// created to reduce the clutter by the checks
        /// </summary>
        protected void DragSeries(BoolSeries series)
        {
            if (CurrentBar > 0)
                series.Set(series[1]);
        } 

        protected int GetBarIdxByX(int x)
        {
            int barIdx = 0;
            try
            {
                Type t = ChartControl.GetType();
                MethodInfo m = t.GetMethod("GetBarIdxByXNonEquidistant", BindingFlags.NonPublic | BindingFlags.Instance);
                if (m == null)
                {
                    log("Failed to get MethodInfo");
                }
                else
                {
                    barIdx = (int)m.Invoke(ChartControl, new object[] { BarsArray[0], x });
                    if (barIdx == -1)
                    {
                        barIdx = 0;
                    }
                }
            }
            catch (Exception e)
            {
                LogException("GetBarIdxByX", e);
                log("GetBarIdxByX: Eat exception, {0} {1}\r\n{2}", GetType().Name, e.Message, e.StackTrace);
            }

            return barIdx;
        }

        /// <summary>
        /// Formats a price using the instrument's standard price format
        /// </summary>
        public string FormatPrice(double price)
        {
            return Bars.Instrument.MasterInstrument.FormatPrice(price);
        }

        /// <summary>
        /// This function return true for actual LE time in contrary to the time in form TimeOfDay, because 17:15 &lt; 17:15:13 is true
        /// Use this instead of time0.TimeOfDay &lt;= time
        /// </summary>
        protected bool TimeLE(TimeSpan time)
        {
            if(CalculateOnBarClose || Historical)
                return Time[0].TimeOfDay < time;
            else
                return Time[1].TimeOfDay < time;
        }

        /// <summary>
        /// This function return true for actual LE time in contrary to the time in form TimeOfDay, because 17:15 &lt; 17:15:13 is true
        /// Use this instead of time2.TimeOfDay &lt;= time
        /// </summary>
        protected bool TimeLE(int barsAgo, TimeSpan time)
        {
            if (CalculateOnBarClose || Historical)
                return Time[barsAgo].TimeOfDay < time;
            else
                return Time[barsAgo+1].TimeOfDay < time;
        }

        /// <summary>
        /// This function return true for actual GT time in contrary to the time in form TimeOfDay, because 17:15:13 &gt; 17:13 is true
        /// Use this instead of time0.TimeOfDay &gt; time
        /// </summary>
        protected bool TimeGT(TimeSpan time)
        {
            return Time[0].TimeOfDay > time;
        }

        /// <summary>
        /// This function return true for actual GE time in contrary to the time in form TimeOfDay, because 17:15:13 &gt;= 17:13 is true
        /// Use this instead of time0.TimeOfDay &gt;= time
        /// </summary>
        protected bool TimeGE(TimeSpan time)
        {
            if (CalculateOnBarClose || Historical)
                return Time[0].TimeOfDay >= time;
            else
                return (Time[1].TimeOfDay == time && FirstTickOfBar) || Time[1].TimeOfDay > time;
        }

        /// <summary>
        /// Checks the passed in time is between the begin and end time passed.
        /// </summary>
        /// <param name="startTime">format "HH:mm:ss.fffffff", "Time" and "HH:mm:ss":
        /// FFFFFFF is a fraction of second expressed in 7 digits. </param>
        /// <param name="endTime">format "HH:mm:ss.fffffff", "Time" and "HH:mm:ss" works too.
        /// FFFFFFF is a fraction of second expressed in 7 digits.</param>
        public bool CanTrade(TimeSpan startTime, TimeSpan endTime)
        {    
            // Allow if equal times are passed in.
            if(startTime == endTime)
                return true;

            //regular hours: e.g. from 8:00-16:00
            if(endTime>startTime && TimeGE(startTime) && TimeLE(endTime)) 
                return true;

            //overnight hours: e.g. from 18:00-00:01 ...> 18:00-23:59:59,9999999, 0:00 - 00:01
            if (endTime < startTime && (TimeGE(startTime) || TimeLE(endTime)))
                return true;

            return false;
        }

        /// <summary>
        /// Returns whether current time is Begin-End.
        /// </summary>
        protected bool PauseTime(TimeSpan begin, TimeSpan end)
        {
            if(begin == end)
                return false;

            // Current time within session range
            bool bPause = (end > begin && Time[0].TimeOfDay > begin && Time[0].TimeOfDay <= end) || (end < begin && (Time[0].TimeOfDay > begin || Time[0].TimeOfDay <= end));
            return bPause; 

        }

        /// <summary>
        /// Checks the machine id and the machine name, so that deciding whether
        /// the machine is local is done in the base class 
        /// </summary>
        /// <returns></returns>
        protected static bool LocalMachine()
        {
            if (Cbi.License.MachineId == LicensedMachineId && System.Environment.MachineName == "TIGER")
                return true;

            return false;
        }

        /// <summary>
        /// Use this function when you want to compare to price values.  This function will take into account the minimum tick so that you are 
        /// able to safely compare values such as Close[0] == SessionHigh[0].  Without the Compare function you might get false because you 
        /// have very small differences in the precision of the variable based on the size of the variables being dealt with.
        /// </summary>
        protected int Compare(double price1, double price2)
        {
            return Bars.Instrument.MasterInstrument.Compare(price1, price2);
        }

        /// <summary>
        /// Will remove all menu items of the indicator
        /// </summary>
        protected void RemoveMenuItems()
        {
            // The ContextMenu only exists if we're rendering on the screen
            if (ChartControl != null && ChartControl.ContextMenuStrip != null)
            {
                string itemName = "FINAL:" + GetType().Name;

                // remove any old references from a context menu this object may have used previously
                List<ToolStripItem> menuItemsToRemove = new List<ToolStripItem>();
                foreach (ToolStripItem item in ChartControl.ContextMenuStrip.Items)
                {
                    if (item.Name.StartsWith(itemName))
                        menuItemsToRemove.Add(item);
                }

                // Remove the actual items now so we don't disturb enumeration above
                foreach (ToolStripItem itemToRemove in menuItemsToRemove)
                {
                    ToolStripItem item = itemToRemove;
                    ChartControl.ContextMenuStrip.Items.Remove(item);
                }
            }
        }

        /// <summary>
        /// Convenience function for easily adding menu items
        /// </summary>
        /// <param name="id"></param>
        /// <param name="text"></param>
        /// <param name="eventHandler"></param>
        /// <param name="shortcut"></param>
        protected ToolStripItem AddMenuItem(int id, string text, EventHandler eventHandler, Keys shortcut)
        {
            ToolStripItem item = null;
            if (ChartControl != null && ChartControl.ContextMenuStrip != null)
            {
                string itemName = "FINAL:" + GetType().Name + id.ToString();
                if (text != "-")
                {
                    item = new ToolStripMenuItem(text, null, eventHandler, itemName) { ShortcutKeys = shortcut };
                }
                else
                {
                    item = new ToolStripSeparator();
                    item.Name = itemName;
                }
                ChartControl.ContextMenuStrip.Items.Insert(id, item);
            }
            return item;
        }
        /// <summary>
        /// Convenience function for easily adding menu items
        /// </summary>
        /// <param name="id"></param>
        /// <param name="text"></param>
        /// <param name="eventHandler"></param>
        protected ToolStripItem AddMenuItem(int id, string text, EventHandler eventHandler)
        {
            return AddMenuItem(id, text, eventHandler, Keys.None);
        }

        protected PeriodType PeriodTypeId(string timeFrame)
        {
            if (timeFrame.Length > 0)
            {
                char c = timeFrame[timeFrame.Length - 1];

                c = Char.ToUpper(c);
                if (c == 'M')
                    return PeriodType.Minute;

                if (c == 'T')
                    return PeriodType.Tick;

                if (c == 'V')
                    return PeriodType.Volume;

                if (c == 'S')
                    return PeriodType.Second;

                if (c == 'D')
                    return PeriodType.Day;

                if (c == 'W')
                    return PeriodType.Week;

                if (c == 'R')
                    return PeriodType.Range;
            }
            return PeriodType.Minute;
        }

        protected int PeriodTypeValue(string timeFrame)
        {
            if (timeFrame.Length > 0)
            {
                char c = timeFrame[timeFrame.Length - 1];

                if (Char.IsDigit(c))
                    return Convert.ToInt32(timeFrame);

                if (timeFrame.Length <= 1)
                    return 1;
                else
                    return Convert.ToInt32(timeFrame.Substring(0, timeFrame.Length - 1));
            }
            return 1;
        }

        public string validatePeriod(string timeFrame)
        {
            try
            {
                char c = timeFrame[timeFrame.Length - 1];

                c = Char.ToUpper(c);
                if (c == 'S' || c == 'T' || c == 'W' || c == 'D' || c == 'M' || c == 'T' || c == 'V' || c == 'R' || Char.IsDigit(c))
                    if (PeriodTypeValue(timeFrame) > 0)
                        return timeFrame.ToUpper();
            }
            catch (Exception)
            {
            }

            return "";
        }

        internal bool IsLicenseValid2(string product, string instrument, string period, string licenseKey, double version)
        {
            return true;
        }

        internal bool IsLicenseValidWithDetails(string product, string instrument, string period, string licenseKey, double version, out string message, out string detail)
        {
            message = null;
            detail = null;
            return true;
        }

        internal static void InitializeKeyStore(string name)
        {
            if (LicenseClient.Instance == null)
            {
                string sEndpointInfo = "xxx";
                try
                {
                    sEndpointInfo = Environment.MachineName + ":" + Cbi.License.MachineId;
                }
                catch (Exception ex)
                {
                    Logger.LogException("License", "GetMachinName", ex);
                }

                LicenseClient.Instance = new LicenseClient(Core.UserDataDir+"templates\\keystore.xml", sEndpointInfo);
            }
        }

        protected void LicenseReloadChart(object sender, EventArgs e)
        {
            if (ChartControl != null)
            {
                foreach (ToolStripItem tsi in ChartControl.ContextMenuStrip.Items)
                {
                    if (tsi.Text == "Reload NinjaScript")
                    {
                        log("Going to refresh chart");
                        tsi.PerformClick();
                        break;
                    }
                }
            }
        }               

        /// <summary>
        /// Checks a comma separated list of period and instrument types, each optionally prefixed
        /// with + or -, against the given instrument type, period type and period value.
        /// </summary>
        internal bool MatchesInstrumentPeriodFilter(string license, string period, InstrumentType instrumentType, PeriodType periodType, int periodValue) 
        {
            bool ret = true;

            string[] licenses = license.Split(',');

            bool bothMode = true;
            bool definedPeriodType = false;
            bool definedInstrumentType = false;
            bool positivPart = false;
            bool periodMatched = false;
            bool instrumentMatched = false;

            foreach (string currentLicense in licenses)
            {
                string mode = currentLicense.Trim().ToUpper();
                if (mode.Length == 0)
                    continue;

                bool attitude = true; // +

                if (mode.StartsWith("-"))
                {
                    mode = mode.Substring(1);
                    attitude = false;
                }
                else if (mode.StartsWith("+"))
                    mode = mode.Substring(1);

                if (attitude)
                    positivPart = true;

                UpdatePeriodMatch(ref bothMode, ref definedPeriodType, ref periodMatched, mode, PeriodType.Day, periodType, attitude);
                UpdatePeriodMatch(ref bothMode, ref definedPeriodType, ref periodMatched, mode, PeriodType.Minute, periodType, attitude);
                UpdatePeriodMatch(ref bothMode, ref definedPeriodType, ref periodMatched, mode, PeriodType.Month, periodType, attitude);
                UpdatePeriodMatch(ref bothMode, ref definedPeriodType, ref periodMatched, mode, PeriodType.Range, periodType, attitude);
                UpdatePeriodMatch(ref bothMode, ref definedPeriodType, ref periodMatched, mode, PeriodType.Renko, periodType, attitude);
                UpdatePeriodMatch(ref bothMode, ref definedPeriodType, ref periodMatched, mode, PeriodType.Second, periodType, attitude);
                UpdatePeriodMatch(ref bothMode, ref definedPeriodType, ref periodMatched, mode, PeriodType.Tick, periodType, attitude);
                UpdatePeriodMatch(ref bothMode, ref definedPeriodType, ref periodMatched, mode, PeriodType.Volume, periodType, attitude);
                UpdatePeriodMatch(ref bothMode, ref definedPeriodType, ref periodMatched, mode, PeriodType.Week, periodType, attitude);
                UpdateInstrumentMatch(ref bothMode, ref definedInstrumentType, ref instrumentMatched, mode, InstrumentType.Option, instrumentType, attitude);
                UpdateInstrumentMatch(ref bothMode, ref definedInstrumentType, ref instrumentMatched, mode, InstrumentType.Future, instrumentType, attitude);
                UpdateInstrumentMatch(ref bothMode, ref definedInstrumentType, ref instrumentMatched, mode, InstrumentType.Index, instrumentType, attitude);
                UpdateInstrumentMatch(ref bothMode, ref definedInstrumentType, ref instrumentMatched, mode, InstrumentType.Currency, instrumentType, attitude);
                UpdateInstrumentMatch(ref bothMode, ref definedInstrumentType, ref instrumentMatched, mode, InstrumentType.Stock, instrumentType, attitude);

                if (mode.StartsWith(period))
                {
                    // match period type and value
                    bool ok = true;
                    mode = mode.Substring(period.Length).Trim();
                    if (mode.Length > 0)
                    {
                        PeriodType pt = PeriodTypeId(mode);
                        int pv = PeriodTypeValue(mode);
                        ok = (periodType == pt && periodValue == pv);
                    }
                    if (ok)
                    {
                        // Exact match
                        return attitude;
                    }
                }

                if (bothMode == false)
                {
                    // Not allowed
                    ret = false;
                    break;
                }
            }

            if (periodMatched && !definedPeriodType)
            {
                ret = true;
            } else if (definedPeriodType && !periodMatched) {
                ret = false;
            } else if (periodMatched) {
                ret = true;
            } else if (definedInstrumentType && !instrumentMatched) {
                ret = false;
            } else if (instrumentMatched) {
                ret = true;
            } else if (positivPart) {
                ret = false;
            } 

            return ret;
        }

        protected bool CheckLicenseLimit(string msg)
        {
            bool instrLicenseOkay = isEnabled;
            if (!String.IsNullOrEmpty(msg) && lastLicenseMessage != msg)
            {
                string sMsg = msg;
                sMsg = sMsg.Trim();
                sMsg = sMsg.Replace(" ", "");
                sMsg = sMsg.ToLower();
                string[] items = sMsg.Split(';');
                string sInstrument = this.Instrument.MasterInstrument.Name.ToLower();
                foreach (string aItem in items)
                {
                    if (aItem.StartsWith("symbol="))
                    {
                        string sInstruments = aItem.Replace("symbol=", "");
                        string[] instruments = sInstruments.Split(',');
                        bool found = false;
                        foreach (string aInstrument in instruments)
                        {
                            if (sInstrument == aInstrument)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            string s = String.Format("ERROR: Strategy {0} License Violation Error: License Limit Symbol = [{1}], Strategy Symbol = [{2}]",
                                Name, sInstruments, sInstrument);

                            log("{0}", s);
                            Log(s, LogLevel.Error);

                            instrLicenseOkay = false;
                            break;
                        }
                    }
                }

                log("Check License Limit: [{0}] -> {1}", msg, instrLicenseOkay);
                isEnabled = instrLicenseOkay;
                lastLicenseMessage = msg; 
            }
            return instrLicenseOkay;
        }

        /// <summary>
        /// Searches the type name in the mode string to set the flags for daily, minute, monthly, range, ..., etc.
        /// </summary>
        private void UpdatePeriodMatch(ref bool allowed, ref bool defined, ref bool matched, string mode, PeriodType candidate, PeriodType current, bool positive)
        {
            if (mode.Contains(candidate.ToString().ToUpper()))
            {
                if (candidate == current)
                {
                    if (!positive)
                        allowed = false;
                    else
                        matched = true;
                }
                if (positive)
                    defined = true;
            }
        }

        private void UpdateInstrumentMatch(ref bool allowed, ref bool defined, ref bool matched, string mode, InstrumentType candidate, InstrumentType current, bool positive)
        {
            if (mode.Contains(candidate.ToString().ToUpper()))
            {
                if (candidate == current)
                {
                    if (!positive)
                        allowed = false;
                    else
                        matched = true;
                }
                if (positive)
                    defined = true;
            }
        }


        /// <summary>
        /// There will be no more input given for the indicator.
        /// </summary>
        /// <param name="smoothing"></param>
        /// <returns></returns>
        public JurikDMX JurikDMX(int smoothing)
        {
            return this.JurikDMX(base.Input, smoothing);
        }

        public JurikDMX JurikDMX(IDataSeries input, int smoothing)
        {
            lock (Indicator.jurikDmxShared)
            {
                Indicator.jurikDmxShared.Smoothing = smoothing;
                smoothing = Indicator.jurikDmxShared.Smoothing;
            }
            if (jurikDmxInstances != null)
            {
                for (int i = 0; i < this.jurikDmxInstances.Length; i++)
                {
                    if (this.jurikDmxInstances[i].Smoothing == smoothing && this.jurikDmxInstances[i].EqualsInput(input))
                    {
                        return this.jurikDmxInstances[i];
                    }
                }
            }
            JurikDMX indicator = new JurikDMX();
            indicator.SetUp();
            indicator.CalculateOnBarClose = this.CalculateOnBarClose;
            indicator.Input = input;
            indicator.Smoothing = smoothing;
            JurikDMX[] array = new JurikDMX[(this.jurikDmxInstances == null) ? 1 : (this.jurikDmxInstances.Length + 1)];
            if (this.jurikDmxInstances != null)
            {
                this.jurikDmxInstances.CopyTo(array, 0);
            }
            array[array.Length - 1] = indicator;
            this.jurikDmxInstances = array;
            base.Indicators.Add(indicator);
            return indicator;
        }

        /// <summary>
        /// There will be no more input given for the indicator.
        /// </summary>
        public JurikJMA JurikJMA(double phase, double smoothing)
        {
            return this.JurikJMA(base.Input, phase, smoothing);
        }

        public JurikJMA JurikJMA(IDataSeries input, double phase, double smoothing)
        {
            lock (Indicator.jurikJmaShared)
            {
                Indicator.jurikJmaShared.Phase = phase;
                phase = Indicator.jurikJmaShared.Phase;
                Indicator.jurikJmaShared.Smoothing = smoothing;
                smoothing = Indicator.jurikJmaShared.Smoothing;
            }
            if (this.jurikJmaInstances != null)
            {
                for (int i = 0; i < this.jurikJmaInstances.Length; i++)
                {
                    if (Math.Abs(this.jurikJmaInstances[i].Phase - phase) <= double.Epsilon && Math.Abs(this.jurikJmaInstances[i].Smoothing - smoothing) <= double.Epsilon && this.jurikJmaInstances[i].EqualsInput(input))
                        return this.jurikJmaInstances[i];
                }
            }
            JurikJMA indicator = new JurikJMA();
            indicator.SetUp();
            indicator.CalculateOnBarClose = this.CalculateOnBarClose;
            indicator.Input = input;
            indicator.Phase = phase;
            indicator.Smoothing = smoothing;
            JurikJMA[] array = new JurikJMA[this.jurikJmaInstances == null ? 1 : this.jurikJmaInstances.Length + 1];
            if (this.jurikJmaInstances != null)
                this.jurikJmaInstances.CopyTo(array, 0);
            array[array.Length - 1] = indicator;
            this.jurikJmaInstances = array;
            this.Indicators.Add(indicator);
            return indicator;
        }

        /// <summary>
        /// There will be no more input given for the indicator.
        /// </summary>
        public JurikRSX JurikRSX(double smooth)
        {
            return this.JurikRSX(base.Input, smooth);
        }

        public JurikRSX JurikRSX(IDataSeries input, double smooth)
        {
            lock (Indicator.jurikRsxShared)
            {
                Indicator.jurikRsxShared.Smooth = smooth;
                smooth = Indicator.jurikRsxShared.Smooth;
            }
            if (this.jurikRsxInstances != null)
            {
                for (int i = 0; i < this.jurikRsxInstances.Length; i++)
                {
                    if (Math.Abs(this.jurikRsxInstances[i].Smooth - smooth) <= double.Epsilon && this.jurikRsxInstances[i].EqualsInput(input))
                        return this.jurikRsxInstances[i];
                }
            }
            JurikRSX indicator = new JurikRSX();
            indicator.SetUp();
            indicator.CalculateOnBarClose = this.CalculateOnBarClose;
            indicator.Input = input;
            indicator.Smooth = smooth;
            JurikRSX[] array = new JurikRSX[this.jurikRsxInstances == null ? 1 : this.jurikRsxInstances.Length + 1];
            if (this.jurikRsxInstances != null)
                this.jurikRsxInstances.CopyTo(array, 0);
            array[array.Length - 1] = indicator;
            this.jurikRsxInstances = array;
            this.Indicators.Add(indicator);
            return indicator;
        }

        /// <summary>
        /// There will be no more input given for the indicator.
        /// </summary>
        public JurikVEL JurikVEL(int depth)
        {
            return this.JurikVEL(base.Input, depth);
        }
    }
}
