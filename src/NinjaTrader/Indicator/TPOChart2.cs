namespace NinjaTrader.Indicator
{
	#region Using declarations
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Threading;
	using System.Xml.Serialization;
	using System.Collections.Generic;
	using NinjaTrader.Cbi;
	using System.Xml.Schema;
	using NinjaTrader.Data;
	using NinjaTrader.Gui.Chart;
	using NinjaTrader.Gui.Design;
	using System.Windows.Forms;
	#endregion
	
    /// <summary>
    /// TPO and Volume Profile Chart
    /// </summary>
    [Description("TPO and Volume Profile Chart")]
    public class TPOChart2 : Indicator
    {
        /// <summary>
        /// Used as a general 10-pixel padding: ComputeLayout adds it to each profile's letter
        /// width, ShowMessage passes it as the message margin, and multiplied by 10 it extends the
        /// clip 100 pixels below the chart for session labels. ApplySchema also uses it as the
        /// default histogram width in bars.
        /// </summary>
        private const int marginTop = 10;
        /// <summary>
        /// Serves three roles: UpdateLayout caps rowHeight at 20 pixels and adds 20 pixels of gap
        /// after every profile when laying them out without bars, and the long-term schemas use it
        /// as a 20-bar histogram width.
        /// </summary>
        private const int minBlockHeight = 20;
        /// <summary>
        /// Assigned to Name in Initialize; ToString returns Name, so this text is what the
        /// indicator shows as its label.
        /// </summary>
        private const string IndicatorName = "Contoso TPO Indicator";
        /// <summary>
        /// Passed to IsLicenseValid2 in AllowToRun; OnBarUpdate does no profile work on a pass
        /// where that call returns false.
        /// </summary>
        private const string ProductName = "TPOIndicator";

        // -------------------------------------- Constructor
        public TPOChart2()
        {
            // The three virgin-line pens start dashed, while the per-session POC, VAH and VAL pens
            // keep the default solid style, so the two kinds of line stay distinguishable.
            VirginPocLines.DashStyle = DashStyle.Dash;
            VirginVahLines.DashStyle = DashStyle.Dash;
            VirginValLines.DashStyle = DashStyle.Dash;
        }

        /// <summary>
        /// Sets the indicator's fixed chart behaviour and adds exactly one secondary series, which
        /// becomes BarsArray[1]. OnBarUpdate, Plot and RebuildProfiles all read profile data from
        /// that series, so it must exist before the first update.
        /// </summary>
        protected override void Initialize()
        {
            // The single plot receives Close[0] on every primary update; it carries no profile
            // data.
            Add(new Plot(Color.Black, "bars"));
            
            Name = IndicatorName;
            // With CalculateOnBarClose false, primary updates arrive intra-bar in real time, which
            // the feeding code relies on to refeed the still-forming secondary bar.
            CalculateOnBarClose = false;
            Overlay = true;
            DisplayInDataBox = false;
            PlotsConfigurable = false;

            // MPDataType has three values and each branch adds a series of size 1, so one
            // secondary series is always added. Because Initialize reads mpDataType, a change made
            // by AdjustDataType only takes effect when Initialize next runs.
            if (mpDataType == TPOChart2.MPDataType.Min) Add(PeriodType.Minute, 1);
            else if (mpDataType == TPOChart2.MPDataType.Tick) Add(PeriodType.Tick, 1);
            else if (mpDataType == TPOChart2.MPDataType.Day) Add(PeriodType.Day, 1);
        }

        /// <summary>
        /// Updates from the primary series (BarsInProgress 0) do all profile work; updates from the
        /// secondary series only store its CurrentBar. Any exception is logged with a "Bar" tag and
        /// rethrown.
        /// </summary>
        protected override void OnBarUpdate()
        {
            try
            {
                // Set at the start of every call from either series and cleared only at the end of
                // a full primary pass. While it stays set, the next Plot call feeds the newest
                // secondary bar and replots the current session itself.
                bIgniteCalculations = true;
                if (BarsInProgress == 0)
                {
                    // Keeps the plot series aligned with the primary bars; profiles are drawn by
                    // Plot, not through this value.
                    Value.Set(Close[0]);
                    // Recorded before the early returns below, so UpdateLayout always anchors
                    // bar-less layouts at the newest primary bar.
                    current_bar_index = this.CurrentBar;
                    // secondaryCurrentBar is the secondary series' CurrentBar, and
                    // lastPassSecondaryBar copies it at the end of each full pass. A primary
                    // update therefore goes no further until the secondary index has changed
                    // since that pass. Both start at 0, so setup waits until the secondary series
                    // reaches bar 1. Value and current_bar_index above are still updated on every
                    // call.
                    if (lastPassSecondaryBar == secondaryCurrentBar)
                        return;

                    // When IsLicenseValid2 returns false the pass stops here, before
                    // lastPassSecondaryBar is updated, so the same check runs again on the next
                    // primary update.
                    if (!AllowToRun()) return;

                    // These two values are only filled on the first full pass and are used only by
                    // the TpoSessionManager constructor call.
                    TimeSpan rthStart = TimeSpan.Zero;
                    TimeSpan rthEnd = TimeSpan.Zero;

                    // sessionManager being null marks the first full pass; everything inside this
                    // block runs once per indicator instance.
                    if (sessionManager == null)
                    {
                        rthStart = this._rthStartTime;
                        rthEnd = this._rthEndTime;
                        // profileObjects is where each ProfilePlot registers itself and supplies
                        // bar-to-X and price-to-Y conversion. messageObjects holds only the "msg"
                        // text that ShowMessage adds and removes.
                        profileObjects = new PlotObjects(this, base.ChartControl);
                        messageObjects = new PlotObjects(this, base.ChartControl);

                        // Builds menu items, mouse hooks, the hover timer and the data box before
                        // any session exists; the handlers guard on sessionManager or on
                        // activeSession being set.
                        CreateContextMenu();

                        // The manager's row size is TickSize multiplied by PricesPerRow; with
                        // TickSize 0.25 and PricesPerRow 4, each row spans 1.0. Range-select mode
                        // and the Date session type both use Custom; otherwise sessionType is cast
                        // straight to SessionTypeInternal, so the two enums must share numeric
                        // values.
                        sessionManager = new TpoSessionManager(this, TickSize * PricesPerRow, useRTH, rthStart, rthEnd, TPOChars, TPOSize.ToString(), 
                            volumeBasedValueArea, (operationMode == TPOChartOperationMode.RangeSelect || sessionType == SessionType.Date) ? SessionTypeInternal.Custom : (SessionTypeInternal)sessionType, 
                            sessionValue, valueAreaSize, initialBalanceLength, openRangeLenght);
                        // The manager is given the primary series, while bar data arrives later
                        // through AddData calls from the secondary series.
                        sessionManager.SourceBars = BarsArray[0];
                        // With no template name set, the name is the instrument's full name
                        // followed by "-Default".
                        sessionManager.LoadTemplate(string.IsNullOrEmpty(saveCustomeSessions) ? String.Format("{0}-Default", Instrument.FullName) : saveCustomeSessions);

                        // For Date sessions the stored session ranges are replaced by one custom
                        // session starting at the configured start date.
                        if (sessionType == SessionType.Date)
                            CreateDateSession();

                        // For index instruments bUseCurrentVolume makes every feeding path pass 0
                        // as volume, in AddBarData, RebuildProfiles and GetLongTermBars alike.
                        if (this.BarsArray[0].Instrument.MasterInstrument.InstrumentType == InstrumentType.Index)
                        {
                            bUseCurrentVolume = true;
                        }

                        // The brushes come first: the history loader queued below paints with them.
                        CreateBrushes();

                        // Extra history is requested once, only when loadAdditionalBars is on and
                        // the sessions span more than a few days: Week, Month or Year, or Day and
                        // DaysBack with sessionValue above 3.
                        if (!_get_history && loadAdditionalBars && (sessionType == SessionType.Week || sessionType == SessionType.Month || sessionType == SessionType.Year || 
                            ((sessionType == SessionType.Day || sessionType == SessionType.DaysBack) && sessionValue > 3)))
                        {
                            // MaxValue blocks feeding in AddBarData (no bar time is later than it)
                            // and skips the plotting block below until GetLongTermBars replaces
                            // it.
                            _startDate = DateTime.MaxValue;
                            // history_days counts calendar days to load: Month with sessionValue 2
                            // gives 31 * 2 + 3 = 65 days, and DaysBack with 10 gives 13.
                            history_days = sessionValue;
                            if (sessionType == SessionType.Week) history_days = 7 * sessionValue;
                            if (sessionType == SessionType.Month) history_days = 31 * sessionValue;
                            if (sessionType == SessionType.Year) history_days = 366 * sessionValue;
                            history_days += 3;

                            log("Start load history");
                            _get_history = true;
                            // GetLongTermBars runs on a thread-pool thread and does its feeding
                            // inside lock (this), the same lock that Plot and GetMinMaxValues
                            // take.
                            ThreadPool.QueueUserWorkItem(new WaitCallback(GetLongTermBars));
                        }
                        else
                            _startDate = DateTime.MinValue;
                    }

                    // Passes the current primary bar index to the message layer on every full
                    // pass.
                    messageObjects.SetCurrentBar(CurrentBar);

                    Bars bars = this.BarsArray[1];
                    // Maps the primary bar's time to an index in the secondary series, so every
                    // secondary bar up to that moment can be fed.
                    int bar = bars.GetBar(Time[0]);
                    // Nothing is fed while either series is on bar 0. Feeding starts at secondary
                    // index 1 because lastFedSecondaryBar begins at 0.
                    if (bar > 0 && CurrentBar > 0)
                    {
                        // Feeds each secondary bar not yet fed, in order. A bar counts as closed
                        // when historical, when CalculateOnBarClose is set, or when it is not the
                        // newest. The open newest bar is fed with zero volume, and isLast marks
                        // only the final bar of the loop.
                        for (int i = lastFedSecondaryBar + 1; i <= bar; i++)
                        {
                            AddBarData(bars, Historical || CalculateOnBarClose || (i < bar),
                                i == bar, i);
                        }
                        // In real time lastFedSecondaryBar stays one behind the newest secondary
                        // bar, so that bar is fed again on the next update; bar 50 leaves
                        // lastFedSecondaryBar at 49.
                        // Historical bars move it to the bar itself. Math.Max keeps it from moving
                        // backwards.
                        lastFedSecondaryBar = Math.Max(lastFedSecondaryBar, bar - (Historical ? 0 : 1));
                    }

                    // Needs at least one session, and skips drawing while the history loader still
                    // holds _startDate at MaxValue.
                    if (sessionManager.TpoSessions.Count > 0 && _startDate != DateTime.MaxValue)
                    {
                        // On historical bars other than the last two, only sessions before the
                        // last one are plotted, each exactly once as lastPlottedSessionIndex advances.
                        // Starting from -1 with five sessions, indexes 0 to 3 are plotted and the
                        // last session stays open.
                        if (Historical && CurrentBar < Bars.Count - 2)
                        {
                            // Each session before the last is plotted once as
                            // lastPlottedSessionIndex walks forward, so history builds profiles
                            // without redrawing the open session on every bar.
                            while (lastPlottedSessionIndex < sessionManager.TpoSessions.Count - 2)
                            {
                                TpoSession nextSession = sessionManager.TpoSessions[lastPlottedSessionIndex + 1];
                                currentSession = nextSession;
                                UpdateProfilePlot(nextSession);
                                lastPlottedSessionIndex++;
                            }
                        }
                        else
                        {
                            // In real time and on the last two historical bars, the second-to-last
                            // session is replotted once whenever a new session appears. When the
                            // session count grows from 5 to 6, index 4 is plotted and
                            // lastPlottedSessionIndex becomes 4, after which only index 5 is
                            // replotted on each pass.
                            if (lastPlottedSessionIndex != sessionManager.TpoSessions.Count - 2 && sessionManager.TpoSessions.Count > 1)
                            {
                                TpoSession previousSession = sessionManager.TpoSessions[sessionManager.TpoSessions.Count - 2];
                                UpdateProfilePlot(previousSession);
                                lastPlottedSessionIndex = sessionManager.TpoSessions.Count - 2;
                            }

                            // The last session is the one still receiving data, so it is made
                            // current and replotted on every such pass.
                            TpoSession lastSession = sessionManager.TpoSessions[sessionManager.TpoSessions.Count - 1];
                            currentSession = lastSession;
                            UpdateProfilePlot(lastSession);
                        }
                    }
                    // Clearing both markers here means Plot does not refeed, and the next primary
                    // update waits for a new secondary bar.
                    bIgniteCalculations = false;
                    lastPassSecondaryBar = secondaryCurrentBar;
                    // Hiding is done by making bar and outline colors transparent on every pass,
                    // so the profiles occupy the space instead.
                    if (!showBars)
                    {
                        BarColor = Color.Transparent;
                        CandleOutlineColor = Color.Transparent;
                    }
                }
                else
                {
                    // Secondary updates only record their index; the primary path compares it with
                    // lastPassSecondaryBar, and Plot and RebuildProfiles use it as the newest
                    // secondary bar.
                    secondaryCurrentBar = this.CurrentBar;
                }
            }
            catch (Exception e)
            {
                // Uses a bare throw so the caller still sees the original stack trace after
                // logging.
                LogException("Bar", e);
                throw;
            }
        }

        /// <summary>
        /// Rebuilds the Date-mode custom session: it clears splits, ranges and custom sessions,
        /// finds the session that begins at or after the configured start date, and creates one
        /// custom session from there to five days past the current clock time.
        /// </summary>
        private void CreateDateSession()
        {
            sessionManager.CustomSplits = null;
            sessionManager.SessionRanges.Clear();
            sessionManager.ClearCustomSessions();

            // GetBar returns an absolute primary index, while Time[] takes bars ago, so the next
            // lines convert between them.
            int begin_bar = base.Bars.GetBar(_sessionStartDate);
            DateTime dateTime_begin;
            DateTime date2_end;
            // With CurrentBar 500 and begin_bar 320, Time[180] is the time of bar 320, which
            // GetNextBeginEnd turns into that trading session's begin and end.
            DateTime dt = Time[CurrentBar - begin_bar];
            Bars.Session.GetNextBeginEnd(dt, out dateTime_begin, out date2_end);
            // The range end is five days past the current clock time, given both as a bar index
            // through GetBar and as the end time below.
            int endBar = Bars.GetBar(DateTime.Now.AddDays(5));
            log("CreateCustomSession Date Range: {0} {1}", dateTime_begin,
                DateTime.Now.AddDays(5));

            sessionManager.CreateCustomSession(begin_bar, endBar, 
                dateTime_begin,
                DateTime.Now.AddDays(5));
        }

        /// <summary>
        /// Reads one secondary bar and forwards it to the manager with the current primary bar
        /// index. Only bars strictly newer than _startDate are passed, so bars already loaded by
        /// GetLongTermBars are not counted twice. Volume is 0 when bUseCurrentVolume is set or the
        /// bar is still open.
        /// </summary>
        private void AddBarData(Bars sourceBars, bool isClosed, bool isLast, int index)
        {
            IBar bar = sourceBars.Get(index);

            if (bar.Time > _startDate)
            {
                sessionManager.AddData(CurrentBar, index, bar.Time, bar.Open, bar.Low, bar.High, bar.Close, 
                    (bUseCurrentVolume || !isClosed) ? 0 : bar.Volume, false, isLast);
            }
        }

        /// <summary>
        /// Unhooks the two panel mouse handlers and removes the menu items when a chart exists.
        /// Exceptions are logged with the "OnTerminate" tag and rethrown.
        /// </summary>
        protected override void OnTermination()
        {
            try
            {
                if (ChartControl != null)
                {
                    ChartControl.ChartPanel.MouseDown -= ChartPanel_MouseDown;
                    ChartControl.ChartPanel.MouseMove -= ChartPanel_MouseMove;
                    RemoveMenuItems();
                }
            }
            catch (Exception e)
            {
                LogException("OnTerminate", e);
                throw e;
            }
        }

        /// <summary>
        /// Builds the context menu for the mode in use, hooks the panel mouse events, creates the
        /// hover timer and prepares the data box. With no chart or no context menu strip, none of
        /// these objects is created and only a log line is written.
        /// </summary>
        private void CreateContextMenu()
        {
            if (base.ChartControl != null && base.ChartControl.ContextMenuStrip != null)
            {
                if (enableContexMenu)
                {
                    // Range-select mode offers only plotting and removing a selected profile; the
                    // default mode offers the split and merge commands.
                    if (operationMode == TPOChartOperationMode.RangeSelect)
                    {
                        this.AddMenuItem(0, "Plot Profile", new EventHandler(this.PlotProfile));
                        this.AddMenuItem(1, "Remove Profile", new EventHandler(this.RemoveProfile));
                        this.AddMenuItem(2, "-", null);
                    }
                    else
                    {
                        // Items are added at positions 0, 2, 3, 4 and 5. The "-" entries have no
                        // handler, and Merge Session Right also gets the Ctrl+Shift+M shortcut.
                        this.AddMenuItem(0, "Split/Unsplit Letters", new EventHandler(this.SplitLetters));
                        this.AddMenuItem(2, "Split Session at Letter", new EventHandler(this.SplitSession));
                        this.AddMenuItem(3, "Merge Session Right", new EventHandler(this.MergeSessionRight), Keys.M | (Keys.Shift | Keys.Control));
                        this.AddMenuItem(4, "Remove Splitting and Merging", new EventHandler(this.RemoveSplitAndMerges));
                        this.AddMenuItem(5, "-", null);
                    }
                }
                // The mouse handlers serve both features: MouseDown records the clicked session
                // for the menu commands, and MouseMove drives the hover data box.
                if (enableContexMenu || databox_show)
                {
                    base.ChartControl.ChartPanel.MouseDown += this.ChartPanel_MouseDown;
                    base.ChartControl.ChartPanel.MouseMove += this.ChartPanel_MouseMove;
                }

                // The timer exists only when the data box is shown; ChartPanel_MouseMove and
                // TimerEventProcessor both check for that before using it.
                if (databox_show)
                {
                    // The 75 ms interval acts as a pause detector. ChartPanel_MouseMove restarts the
                    // timer, so the box refreshes only after the pointer rests that long.
                    hoverTimer = new System.Windows.Forms.Timer();
                    // Adds the event and the event handler for the method that will 
                    // process the timer event to the timer.
                    hoverTimer.Interval = 75;
                    // The timer stays off until the first mouse move; each tick runs realMouseMove
                    // once and switches the timer off again.
                    hoverTimer.Enabled = false;
                    hoverTimer.Tick += new EventHandler(TimerEventProcessor);
                }
                // The data box is created even when databox_show is off, but Plot draws it only
                // when that flag is set.
                destDataBox = new LegendPanel();
                destDataBox.labelFont = databox_TextFont;
                destDataBox.headerColor = databox_backColor;
                destDataBox.defaultColor = databox_textColor;

                // The first argument of each AddEntry is the key that realMouseMove passes to
                // UpdateEntry, so the two lists must use the same spelling.
                destDataBox.AddEntry("session", "Session");
                destDataBox.AddEntry("tpocount", "TPO Count");
                destDataBox.AddEntry("Rotation Factor", "Rotation Factor");
                destDataBox.AddEntry("Range", "Range");
                destDataBox.AddEntry("IB Range", "IB Range");
                destDataBox.AddEntry("volume", "Volume");
                destDataBox.AddEntry("High", "High");
                destDataBox.AddEntry("VA High", "VA High");
                destDataBox.AddEntry("POC", "POC");
                destDataBox.AddEntry("VA Low", "VA Low");
                destDataBox.AddEntry("Low", "Low");
                destDataBox.AddEntry("Volume @ Price", "Volume @ Price");
            }
            else
                log("this.ChartControl == null");
        }

        /// <summary>
        /// Flips AutoSplit on the session last clicked and redraws only that session. With
        /// AutoSplit on, AddTpoMark places each letter in its period's own column instead of
        /// stacking letters by level rank.
        /// </summary>
        public void SplitLetters(object sender, EventArgs e)
        {
            if (activeSession != null)
            {
                activeSession.AutoSplit = !activeSession.AutoSplit;
                this.UpdateProfilePlot(activeSession);
                this.InvalidatePanel();
            }
        }

        /// <summary>
        /// Needs both a letter and its session from the last click; after SplitAt, every profile is
        /// rebuilt, because session boundaries have changed.
        /// </summary>
        public void SplitSession(object sender, EventArgs e)
        {
            if (activePeriod != null && activeSession != null)
            {
                activeSession.SplitAt(activePeriod);
                this.ReloadChart();
            }
        }

        /// <summary>
        /// Merges the clicked session with the next one and then rebuilds every profile, because
        /// the session list changes.
        /// </summary>
        public void MergeSessionRight(object sender, EventArgs e)
        {
            if (activeSession != null)
            {
                activeSession.MergeWithNext();
                this.ReloadChart();
            }
        }

        /// <summary>
        /// Clears all splits and custom sessions, then queues a full rebuild through ReloadChart
        /// and calls LoadCustomSessions on the manager.
        /// </summary>
        public void RemoveSplitAndMerges(object sender, EventArgs e)
        {
            sessionManager.CustomSplits = null;
            sessionManager.ClearCustomSessions();
            this.ReloadChart();
            sessionManager.LoadCustomSessions();
        }

        /// <summary>
        /// startBar and endBar are absolute bar indexes. The start time is taken from the bar before
        /// startBar: with CurrentBarArray[0] 1000 and startBar 900, Times[0][101] is bar 899.
        /// </summary>
        private void CreateRangeSelectionProfile(int startBar, int endBar)
        {
            // Both times index bars ago: with CurrentBarArray[0] 1000 and endBar 950, Times[0][50]
            // is the time of bar 950, which becomes the end time.
            log("Range Select {0} {1} {2} {3}", startBar, endBar,
                Times[0][CurrentBarArray[0] - startBar + 1],
                Times[0][CurrentBarArray[0] - endBar]);
            // Any earlier selection or split is dropped first, so only the new range exists as a
            // custom session.
            sessionManager.CustomSplits = null;
            sessionManager.SessionRanges.Clear();
            sessionManager.ClearCustomSessions();

            sessionManager.CreateCustomSession(startBar, endBar,
                Times[0][CurrentBarArray[0] - startBar + 1],
                Times[0][CurrentBarArray[0] - endBar]);
            this.ReloadChart();
        }

        /// <summary>
        /// Arms range selection from the bar under the most recent mouse press;
        /// ChartPanel_MouseDown completes it on the next click and removes the prompt.
        /// </summary>
        private void PlotProfile(object sender, EventArgs e)
        {
            ShowMessage("Click on the chart to select profile end bar");
            isRangeSelect = true;
            rangeStartBar = clickBarIndex;
        }

        /// <summary>
        /// Drops the selected range and every custom session, then rebuilds the profiles without
        /// them.
        /// </summary>
        private void RemoveProfile(object sender, EventArgs e)
        {
            sessionManager.CustomSplits = null;
            sessionManager.SessionRanges.Clear();
            sessionManager.ClearCustomSessions();
            this.ReloadChart();
        }

        /// <summary>
        /// A null message removes the "msg" text; any other message is added under that tag as
        /// white text on blue near the top left, and the panel is repainted.
        /// </summary>
        private void ShowMessage(string message)
        {
            if (message == null)
            {
                messageObjects.RemoveByTag("msg");
            }
            else
            {
                messageObjects.AddAlignedText("msg", message, 2, 10d, Color.White,
                                    this.messageFont, StringAlignment.Near, StringAlignment.Near, StringAlignment.Far,
                                    Color.White, Color.Blue, marginTop);
                if (this.ChartControl != null)
                    this.ChartControl.ChartPanel.Invalidate();
            }
        }

        /// <summary>
        /// Converts a price to a whole tick count with Math.Round; with TickSize 0.25, a price of
        /// 4012.75 gives 16051. toPrice reverses it through RoundPrice, and profile rows and marks
        /// are stored in these tick units.
        /// </summary>
        protected int tick(double price)
        {
            return (int)Math.Round(price / TickSize);
        }

        protected double toPrice(int tick)
        {
            return RoundPrice(tick * TickSize);
        }

        /// <summary>
        /// Records what was clicked for the menu commands. The price from the Y position is snapped
        /// to the instrument tick, the bar from X is saved as clickBarIndex, and activeSession and
        /// activePeriod are cleared before FindSessionAt sets them again.
        /// </summary>
        private void ChartPanel_MouseDown(object sender, MouseEventArgs e)
        {
            double dPrice = base.Bars.Instrument.MasterInstrument.Round2TickSize(this.GetValueByY(e.Y));

            activePeriod = null;
            activeSession = null;
            clickBarIndex = this.GetBarIdxByX(e.X);
            // FindSessionAt can set activeSession even when it returns false, so the menu commands
            // may act on a session where no letter was hit.
            if (FindSessionAt(e.X, dPrice, ref activeSession, ref activePeriod))
            {
                string sLetter = "";
                if (activePeriod != null)
                    sLetter = activeSession.GetLabelCharacter(activePeriod);
                log("Found Click {0} {2}      [{1}]", 
                    activeSession.BarTime,
                    sLetter, dPrice);
            }
            // While a range selection is armed, this click ends it: the prompt is removed and the
            // profile spans rangeStartBar to this bar.
            if (isRangeSelect)
            {
                isRangeSelect = false;
                ShowMessage(null);

                CreateRangeSelectionProfile(rangeStartBar, clickBarIndex);
            }
        }

        /// <summary>
        /// Stores the pointer position and restarts the hover timer. Switching the timer off and on
        /// again resets its countdown, so the data box refreshes only after the pointer rests.
        /// Errors are logged but not rethrown.
        /// </summary>
        private void ChartPanel_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                mouseX = e.X;
                mouseY = e.Y;

                if (hoverTimer != null)
                {
                    hoverTimer.Enabled = false;
                    hoverTimer.Enabled = true;
                }
            }
            catch (Exception err)
            {
                LogException("Mouse", err);
            }
        }

        /// <summary>
        /// Inverts the chart's vertical mapping using the bounds and price range saved by the last
        /// Plot call. With bounds at Y 0 and height 400, y 100 is three quarters of the way up, so
        /// the result is minPrice plus three quarters of the MaxMinusMin span.
        /// </summary>
        public double GetValueByY(int y)
        {
            return (chartBounds.Y + chartBounds.Height - y) * ChartControl.MaxMinusMin(maxPrice, minPrice) / chartBounds.Height + minPrice;
        }

        private void InvalidatePanel()
        {
            base.ChartControl.ChartPanel.Invalidate();
        }

        /// <summary>
        /// Runs RebuildProfiles through TriggerCustomEvent with bars index 1, so Time, Open, High,
        /// Low, Close and Volume inside it read the secondary series.
        /// </summary>
        internal void ReloadChart()
        {
            base.TriggerCustomEvent(RebuildProfiles, 1, null);
        }

        /// <summary>
        /// Rebuilds every profile from scratch. It resets all sessions and clears plots, virgin
        /// lines and drawn objects, then replays secondary bars from oldest to newest. After that
        /// it recalculates and replots each session, so currentSession ends as the last one.
        /// </summary>
        internal void RebuildProfiles(object state)
        {
            log("Start reload {0} {1}", current_bar_index, secondaryCurrentBar);
            // Session objects are kept and only reset, so the manager's session list, and any
            // splits it holds, survive the rebuild.
            foreach (TpoSession session in sessionManager.TpoSessions)
                session.Reset();
            sessionManager.CurrentSession = null;
            profilePlots.Clear();
            virginLines.Clear();
            if (sessionType == SessionType.Date)
                this.CreateDateSession();
            this.profileObjects.ClearObjects();
            this.currentSession = null;
            // idx counts bars ago: secondaryCurrentBar - 1 is absolute bar 1 and 0 is the newest,
            // so bar 0 is skipped just as in OnBarUpdate.
            for (int idx = secondaryCurrentBar - 1; idx >= 0; --idx)
            {
                int primary_idx = this.BarsArray[0].GetBar(Time[idx]);
                DateTime dt = this.Time[idx];
                // For tick data, each bar time is moved 1 millisecond later before feeding.
                if (this.mpDataType == TPOChart2.MPDataType.Tick)
                    dt = dt.AddMilliseconds(1);
                // All bars are fed with isClosed semantics here: their full volume is used unless
                // bUseCurrentVolume is set, and none is flagged as last.
                this.sessionManager.AddData(primary_idx, idx, dt, this.Open[idx], this.Low[idx], this.High[idx], this.Close[idx], bUseCurrentVolume ? 0 : (int)this.Volume[idx], false, false);
            }
            foreach (TpoSession session in sessionManager.TpoSessions)
            {
                session.Calculate();
                this.UpdateProfilePlot(session);
                currentSession = session;
            }
            this.InvalidatePanel();
        }

        /// <summary>
        /// Runs once per pause in mouse movement. The timer is stopped first, so one rest gives one
        /// data-box update, and any exception from realMouseMove is discarded.
        /// </summary>
        public void TimerEventProcessor(object sender, EventArgs e)
        {
            hoverTimer.Enabled = false;
            try
            {
                this.realMouseMove();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills the data box for the session under the pointer. The session is used even when no
        /// letter was hit, because FindSessionAt sets it from the horizontal position alone.
        /// </summary>
        private void realMouseMove()
        {
            // The pointer price is snapped to the instrument tick, then to the manager's row grid
            // for the level lookup below.
            double dPrice = base.Bars.Instrument.MasterInstrument.Round2TickSize(GetValueByY(mouseY));
            TpoPeriod period = null;
            TpoSession session = null;
            FindSessionAt(mouseX, dPrice, ref session, ref period);
            if (session != null)
            {
                // Skips all work while the pointer stays on the same session and price, so resting
                // in place costs no repaint.
                if (hoverSession != session || dPrice != this.hoverPrice)
                {
                    hoverPrice = dPrice;
                    hoverSession = session;

                    // A price with no level gives null here, so the volume entry falls back to
                    // "N/A".
                    PriceLevel level = (PriceLevel)session.Levels[sessionManager.RoundToTick(dPrice)];

                    string sVolume = "N/A";
                    if (level != null)
                    {
                        sVolume = level.Volume.ToString();
                    }

                    destDataBox.UpdateEntry("session", session.Label);
                    // TPO count is shown with two counts after it in parentheses, taken from
                    // BelowCount and AboveCount in that order.
                    destDataBox.UpdateEntry("tpocount", String.Format("{0} ({1}/{2})", session.TotalTpoCount, session.BelowCount, session.AboveCount));
                    destDataBox.UpdateEntry("Rotation Factor", session.TrendScore.ToString());
                    destDataBox.UpdateEntry("Range", FormatPrice(session.PriceRange));
                    destDataBox.UpdateEntry("IB Range", FormatPrice(session.InitialHigh - session.InitialLow));
                    // Volumes of 10000 or more are shown in whole thousands, rounded down: 123456
                    // shows as "123k", while 9876 shows in full.
                    if (session.TotalVolume >= 10000)
                    {
                        int intVolume = (int)Math.Floor(session.TotalVolume / 1000.0d);
                        destDataBox.UpdateEntry("volume", intVolume.ToString("F0") + "k");
                    }
                    else
                        destDataBox.UpdateEntry("volume", session.TotalVolume.ToString("F0"));
                    destDataBox.UpdateEntry("High", FormatPrice(session.OverallHigh));
                    // As in UpdateProfilePlot's inside-value-area test, ValueAreaLow is used as
                    // the upper edge and ValueAreaHigh as the lower one, so the VA High entry
                    // reads ValueAreaLow.
                    destDataBox.UpdateEntry("VA High", FormatPrice(session.ValueAreaLow));
                    destDataBox.UpdateEntry("POC", FormatPrice(session.PointOfControl));
                    destDataBox.UpdateEntry("VA Low", FormatPrice(session.ValueAreaHigh));
                    destDataBox.UpdateEntry("Low", FormatPrice(session.OverallLow));
                    destDataBox.UpdateEntry("Volume @ Price", sVolume);
                    if (databox_show)
                        InvalidatePanel();
                }
            }
        }

        /// <summary>
        /// Returns the Name set in Initialize.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Runs on a thread-pool thread. It fetches 1-minute bars from history_days before Bars.To
        /// up to Bars.To, feeds them all and then plots the last session, under the lock that the
        /// chart's paint takes. _startDate is set last, to the newest loaded bar time, so afterwards
        /// AddBarData only feeds bars newer than the loaded history. Any exception sets it to
        /// MinValue instead, so the bars that follow are still fed.
        /// </summary>
        private void GetLongTermBars(Object myObject)
        {
            // Does nothing once the indicator is disposed, since the queued callback can start
            // after the chart has closed.
            if (!Disposed)
            {
                Bars bars = null;
                try
                {
                    log("Start Get long term history Bars:");

                    Instrument instrument = base.Bars.Instrument;

                    // History is always fetched as 1-minute last-price bars, whatever data type
                    // the secondary series uses.
                    Period period = new Period(PeriodType.Minute, 1, MarketDataType.Last);
                    DateTime time = this.Bars.To;
                    // The chart session template is cloned for the request, and the chart's split
                    // and dividend adjustment settings are reused.
                    bars = Bars.GetBars(instrument, period, time.AddDays(-history_days), this.Bars.To, (Session)this.Bars.Session.Clone(), Bars.SplitAdjust, Bars.DividendAdjust);
                    log("Got historical bars, {0} {1} {2}", bars.From, bars.To, bars.Count);

                    // Feeding and plotting run under the lock that Plot and GetMinMaxValues also
                    // take, so a paint never sees half-fed sessions from this thread.
                    lock (this)
                    {
                        DateTime barTime = DateTime.MinValue;
                        for (int BarN = 0; BarN < bars.Count; BarN++)
                        {
                            IBar bar = bars.Get(BarN);
                            barTime = bar.Time;
                            // Each loaded bar is mapped to its primary index by time; BarN is its
                            // index in the loaded set, and only the final bar is flagged as last.
                            sessionManager.AddData(BarsArray[0].GetBar(barTime), BarN, barTime, bar.Open, bar.Low, bar.High, bar.Close,
                                bUseCurrentVolume ? 0 : bar.Volume, false, BarN == bars.Count - 1);
                        }

                        // With no sessions after feeding, this indexing throws, and the catch
                        // below sets _startDate to MinValue so normal feeding resumes.
                        TpoSession session = sessionManager.TpoSessions[sessionManager.TpoSessions.Count - 1];
                        this.currentSession = session;
                        this.UpdateProfilePlot(session);
                        bars.Dispose();
                        log("historical bars Loaded, {0}", bars.From, bars.To, bars.Count);
                        // From here on, AddBarData feeds only secondary bars newer than the last
                        // loaded bar; when no bars came back, barTime is still MinValue, so every
                        // bar is fed.
                        _startDate = barTime;
                    }
                }
                catch (Exception ex)
                {
                    if (bars != null)
                        bars.Dispose();
                    // Failure re-enables normal feeding of every bar. The log lines that follow
                    // include debugValue, the last step marker written by UpdateLayout or
                    // DrawValueAreaLine.
                    _startDate = DateTime.MinValue;
                    if (!Disposed)
                    {
                        try
                        {
                            log("ERROR: {0} dbg={1} CurrentBar={2}", "GetHistory", debugValue, CurrentBar);
                            log("ERROR: {0}", ex.ToString());
                            log("ERROR: {0}", ex.StackTrace.ToString());
                        }
                        catch (Exception)
                        { }
                    }
                }
            }
        }

        /// <summary>
        /// Switches the data type when the session type changes: Month or Year moves minute data to
        /// daily, and leaving Month or Year moves daily back to minute. Tick data is never changed.
        /// Called from the sessionType setter only when the value actually changes.
        /// </summary>
        private void AdjustDataType(SessionType newSessionType)
        {
            if (this.mpDataType == MPDataType.Min && (newSessionType == SessionType.Month || newSessionType == SessionType.Year))
                this.mpDataType = MPDataType.Day;
            else if (this.mpDataType == MPDataType.Day && newSessionType != SessionType.Month && newSessionType != SessionType.Year)
                this.mpDataType = MPDataType.Min;
        }

        /// <summary>
        /// Applies a display preset: a baseline is set first, then each schema overrides part of
        /// it. Fields set through their properties run the setters, so assigning sessionType can
        /// also change mpDataType through AdjustDataType.
        /// </summary>
        private void ApplySchema(TPOChart2.TPOChartSchema newSchema)
        {
            log("SetSchema {0}", newSchema);
            // Baseline: letters shown without bars, a 10-bar histogram, one-day sessions of
            // 30-minute letters, IB-colored bars, bracket value areas, and the data box and menu
            // enabled.
            this.showBars = false;
            this.showTPO = true;
            this.currentProfileDisplayMode = CurrentProfileDisplayMode.Normal;
            this.showVolumeHistogram = ShowVolumeHistogramMode.Show;
            this.showPastProfiles = true;
            this.VolumeHistogramWidth = marginTop;
            this.sessionType = SessionType.Day;
            this.sessionValue = 1;
            this.TPOSize = 30;
            this.coloredBars = ColoredBars.IB;
            this.databox_show = true;
            this.enableContexMenu = true;
            this.valueAreaDisplay = ValueAreaDisplay.Bracket;
            this.volumeHistogramColorMode = VolumeHistogramColorMode.OneColor;
            // The TPOChart schema repeats baseline values, so it ends up exactly the baseline.
            if (newSchema == TPOChart2.TPOChartSchema.TPOChart)
            {
                this.currentProfileDisplayMode = CurrentProfileDisplayMode.Normal;
                this.showPastProfiles = true;
            }
            else if (newSchema == TPOChart2.TPOChartSchema.TPOChartWithBars)
            {
                this.showBars = true;
                this.showTPO = true;
                this.showVolumeHistogram = ShowVolumeHistogramMode.Show;
                this.currentProfileDisplayMode = CurrentProfileDisplayMode.Normal;
                this.showPastProfiles = true;
                this.valueAreaDisplay = ValueAreaDisplay.Bracket;
                this.volumeHistogramColorMode = VolumeHistogramColorMode.OneColor;
            }
            else if (newSchema == TPOChart2.TPOChartSchema.TPOChart2ndPanel)
            {
                // Second-panel preset: bars shown, histogram behind the letters, no data box or
                // menu, and sessionType Minute with sessionValue 30 and TPOSize 1.
                this.showBars = true;
                this.showTPO = true;
                this.showVolumeHistogram = ShowVolumeHistogramMode.BehindTpos;
                this.currentProfileDisplayMode = CurrentProfileDisplayMode.Normal;
                this.showPastProfiles = true;
                this.databox_show = false;
                this.enableContexMenu = false;
                this.valueAreaDisplay = ValueAreaDisplay.Bracket;
                this.volumeHistogramColorMode = VolumeHistogramColorMode.OneColor;
                this.sessionType = SessionType.Minute;
                this.sessionValue = 30;
                this.TPOSize = 1;
            }
            else if (newSchema == TPOChart2.TPOChartSchema.LongTermVolumeHistogram_Right)
            {
                // Both long-term presets hide the letters, pin the current session's histogram to
                // one chart edge, and use 30-day DaysBack sessions with a 20-bar gradient
                // histogram. Through the sessionType setter, a daily data type reverts to minute
                // here.
                this.showBars = true;
                this.showTPO = false;
                this.showVolumeHistogram = ShowVolumeHistogramMode.Show;
                this.currentProfileDisplayMode = CurrentProfileDisplayMode.Right;
                this.showPastProfiles = false;
                this.VolumeHistogramWidth = minBlockHeight;
                this.sessionType = SessionType.DaysBack;
                this.sessionValue = 30;
                this.databox_show = false;
                this.enableContexMenu = false;
                this.coloredBars = ColoredBars.None;
                this.valueAreaDisplay = ValueAreaDisplay.AcrossSession;
                this.volumeHistogramColorMode = VolumeHistogramColorMode.Gradient;
            }
            else if (newSchema == TPOChart2.TPOChartSchema.LongTermVolumeHistogram_Left)
            {
                this.showBars = true;
                this.showTPO = false;
                this.showVolumeHistogram = ShowVolumeHistogramMode.Show;
                this.currentProfileDisplayMode = CurrentProfileDisplayMode.Left;
                this.showPastProfiles = false;
                this.VolumeHistogramWidth = minBlockHeight;
                this.sessionType = SessionType.DaysBack;
                this.sessionValue = 30;
                this.databox_show = false;
                this.enableContexMenu = false;
                this.coloredBars = ColoredBars.None;
                this.valueAreaDisplay = ValueAreaDisplay.AcrossSession;
                this.volumeHistogramColorMode = VolumeHistogramColorMode.Gradient;
            }
            else if (newSchema == TPOChart2.TPOChartSchema.CurrentSessionTPO)
            {
                // Shows only the current session's letters, pinned to the right edge, with
                // value-area colored bars and no histogram.
                this.showBars = true;
                this.showTPO = true;
                this.showVolumeHistogram = ShowVolumeHistogramMode.Hide;
                this.currentProfileDisplayMode = CurrentProfileDisplayMode.Right;
                this.showPastProfiles = false;
                this.databox_show = false;
                this.enableContexMenu = false;
                this.coloredBars = ColoredBars.ValueArea;
                this.valueAreaDisplay = ValueAreaDisplay.AcrossSession;
                this.volumeHistogramColorMode = VolumeHistogramColorMode.OneColor;
            }
        }

        /// <summary>
        /// Builds every brush and pen from the color properties in effect at the time. It runs once
        /// on the first full pass, so the history loader queued afterwards already has brushes to
        /// paint with.
        /// </summary>
        private void CreateBrushes()
        {
            // The letter brush list comes from the manager based on the chosen schema;
            // UpdateProfilePlot picks brushes from it by label index modulo its length.
            letterBrushes = TpoSessionManager.CreateLetterBrushes(PLettersColorSchema, this.Text);
            ib150Brush = new SolidBrush(IBColors.IB150);
            ib200Brush = new SolidBrush(IBColors.IB200);
            ib300Brush = new SolidBrush(IBColors.IB300);
            ibBrush = new SolidBrush(IBColors.IBColor);
            openRangeBrush = new SolidBrush(IBColors.OpenRange);
            vaRangeBrush = new SolidBrush(VAColors.VARange);
            vaHighBrush = new SolidBrush(VAColors.HighRange);
            vaLowBrush = new SolidBrush(VAColors.LowRange);
            pocBrush = new SolidBrush(VAColors.POCRange);
            vaBracketBrush = new SolidBrush(VABracketColor);
            vaBracketPen = new Pen(this.VABracketColor, 2f);
            textPen = new Pen(this.Text, 2f);
            specialTextBrush = new SolidBrush(this.SpecialText);
            textBrush = new SolidBrush(this.Text);
            triangleBrush = new SolidBrush(Color.FromArgb(128, Color.Blue));
            textFormat.Alignment = StringAlignment.Near;
            // Uses the chart's background color, which ClearLabelArea paints over the label strip
            // below the chart.
            backgroundBrush = new SolidBrush(this.ChartControl.BackColor);
        }

        /// <summary>
        /// Maps a 0 to 1 ratio onto the two colors; Gradient histogram mode passes each level's
        /// share of the busiest level.
        /// </summary>
        private Color GetGradientColor(double ratio, Color minColor, Color maxColor)
        {
            return GradientColor(ratio, 0.0, 1.0, minColor, maxColor);
        }

        public Color GradientColor(double Value, double Min, double Max, Color MinColor, Color MaxColor)
        {
            return MixColor(Value, Min, Max, MinColor, MaxColor);
        }

        /// <summary>
        /// Blends each RGB channel linearly, and values outside Min to Max return the nearer
        /// endpoint color. With Min 0, Max 1, Value 0.25, C1 red 200 and C2 red 0, red becomes (200
        /// * 0.75 + 0 * 0.25) / 1 = 150. Each channel is clamped to 0 through 255.
        /// </summary>
        public Color MixColor(double Value, double Min, double Max, Color C1, Color C2)
        {
            Color mixedcolor;
            // The endpoint cases return C1 or C2 with their own alpha, while the blended result
            // below is built from RGB only and is therefore fully opaque.
            if (Value < Min)
            {
                mixedcolor = C1;
            }
            else if (Value > Max)
            {
                mixedcolor = C2;
            }
            else
            {
                double Diff = Max - Min;
                double ValueToC2 = (Max - Value);
                double ValueToC1 = (Value - Min);

                mixedcolor = Color.FromArgb(Math.Min(255, Math.Max(0, (int)((C1.R * ValueToC2 + C2.R * ValueToC1) / Diff))),
                    Math.Min(255, Math.Max(0, (int)((C1.G * ValueToC2 + C2.G * ValueToC1) / Diff))), Math.Min(255, Math.Max(0, (int)((C1.B * ValueToC2 + C2.B * ValueToC1) / Diff))));
            }

            return mixedcolor;
        }

        /// <summary>
        /// Finds the session and letter at a point. Only sessions with a plot are checked, and a
        /// session qualifies when x lies within its plotRect's horizontal span. The letter is found
        /// by rebuilding the column layout of every period covering the price. It returns true only
        /// when a letter column contains x.
        /// </summary>
        private bool FindSessionAt(int x, double price, ref TpoSession session, ref TpoPeriod period)
        {
            period = null;
            session = null;

            // Before the first full pass there are no sessions, so both outputs stay null.
            if (sessionManager == null)
                return false;

            foreach (TpoSession candidate in sessionManager.TpoSessions)
            {
                ProfilePlot plot = candidate.ChartPainter;

                if (plot == null)
                    continue;

                if (x < plot.plotRect.X || x > plot.plotRect.X + plot.plotRect.Width)
                    continue;

                // session is set before any letter test, so a later session whose span also
                // contains x replaces it, and it stays set even when the method returns false.
                session = candidate;
                int column = 0;
                
                double roundedPrice = sessionManager.RoundToTick(price);

                int intStart = profileObjects.ToXPosition(plot.startBarIndex);

                foreach (TpoPeriod candidatePeriod in candidate.Periods)
                {
                    // Columns mirror AddTpoMark: with AutoSplit a letter sits in its period's
                    // column, otherwise letters at a price are packed left in period order.
                    int periodIndex = candidate.GetPeriodIndex(candidatePeriod);

                    if (roundedPrice <= candidatePeriod.High && roundedPrice >= candidatePeriod.Low)
                    {
                        int columnIndex;
                        if (candidate.AutoSplit && !candidate.IsHidden)
                            columnIndex = periodIndex;
                        else
                            columnIndex = column;
                        // column counts only the periods covering this price. If periods B, D and
                        // F cover it and AutoSplit is off, they take columns 0, 1 and 2, and x
                        // inside column 1 selects D.
                        ++column;
                        // Column positions start at the X of the plot's start bar, the same origin
                        // ProfilePlot.Plot uses in its default orientation.
                        int columnX = intStart + columnIndex * this.columnWidth;
                        if (x >= columnX && x <= columnX + this.columnWidth)
                        {
                            period = candidatePeriod;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sizes rows, columns and fonts from the visible price range, then sets each profile's
        /// width and, when bars are hidden, its bar span. The values written to debugValue mark how
        /// far the method got, and GetLongTermBars logs that value on failure.
        /// </summary>
        private void UpdateLayout(System.Drawing.Rectangle bounds, double min, double max)
        {
            debugValue = 20d;
            // Negative because screen Y grows downward while prices grow upward.
            double pixelsPerPrice = -(bounds.Height / (max - min));
            debugValue = 20.1d;
            debugValue = 20.2d;
            debugValue = 20.3d;
            // Row height in pixels for one manager row: bounds height 400 over a range of 20 with
            // a row size of 0.5 gives 20 pixels per price and a rowHeight of 10.
            rowHeight = -(int)(sessionManager.TickSize * pixelsPerPrice);
            debugValue = 20.4d;
            debugValue = 20.5d;
            int scale = 1;
            // scale sizes the large letter font: 1 for rows of 12 pixels or more, 2 below 12, 3
            // below 6; it is chosen before the cap below.
            if (this.rowHeight < 12)
                scale = 2;
            if (this.rowHeight < 6)
                scale = 3;
            this.debugValue = 22.0d;
            int sizeReduction = 0;
            this.triangleSize = 0;
            // Rows are capped at 20 pixels, so letters stop growing when the chart is zoomed far
            // in.
            if (this.rowHeight >= minBlockHeight)
                this.rowHeight = minBlockHeight;
            // Columns are two pixels narrower than rows but never under 7; a 10-pixel row gives
            // 8-pixel columns.
            this.columnWidth = Math.Max(this.rowHeight - 2, 7);
            float fontSize = this.rowHeight;
            this.debugValue = 21d;
            // For a 10-pixel row: fontSize 9, sizeReduction 1, and triangleSize 2. The letter font
            // is then 8, the bold font 9, and the large font 10 * 2 - 3 = 17.
            if (this.rowHeight < 17)
                --fontSize;
            if (this.rowHeight >= 17)
            {
                sizeReduction = 3;
                this.triangleSize = 4;
            }
            else if (this.rowHeight >= 12)
            {
                sizeReduction = 2;
                this.triangleSize = 3;
            }
            else if (this.rowHeight >= 9)
            {
                this.triangleSize = 2;
                sizeReduction = 1;
            }
            this.debugValue = 23.0d;
            // Below 7 pixels, marks are drawn as filled blocks and the fonts are not rebuilt, so
            // the last letter fonts remain in place.
            this.drawBlocks = this.rowHeight < 7;
            if (!this.drawBlocks)
            {
                float largeSize = this.rowHeight * scale - 3;
                // The old fonts are disposed before being replaced, since a new set is built on
                // every paint that draws letters.
                if (this.letterFont != null)
                {
                    this.letterFont.Dispose();
                    this.boldLetterFont.Dispose();
                    this.largeLetterFont.Dispose();
                }
                this.letterFont = new Font("Courier New", fontSize - sizeReduction);
                this.boldLetterFont = new Font("Courier New", fontSize, FontStyle.Bold);
                this.largeLetterFont = new Font("Courier New", largeSize);
            }
            this.debugValue = 24.0d;
            this.fontScale = scale;
            // Converts VolumeHistogramWidth from bars to pixels as the X distance between bar 0
            // and that bar index.
            int histogramWidth = this.ChartControl.GetXByBarIdx(this.BarsArray[0], this.VolumeHistogramWidth) - this.ChartControl.GetXByBarIdx(this.BarsArray[0], 0);
            bool rangeChanged = false;
            this.debugValue = 25.0d;
            // Any session with a plot whose range changed forces the virgin lines to be recomputed
            // at the end of the method.
            foreach (TpoSession session in this.sessionManager.TpoSessions)
            {
                ProfilePlot pobj = session.ChartPainter;
                if (pobj != null)
                {
                    pobj.volumeWidth = histogramWidth;
                    rangeChanged = rangeChanged || session.RangeChanged;
                }
            }
            this.debugValue = 26.0d;
            int totalWidth = 0;
            // Each profile's width comes from its own column count; totalWidth adds a 20-pixel gap
            // after each one for the layout below.
            foreach (TpoSession session in this.sessionManager.TpoSessions)
            {
                ProfilePlot pobj = session.ChartPainter;
                if (pobj != null)
                {
                    pobj.profileWidthPixels = pobj.ComputeLayout();
                    totalWidth = totalWidth + (pobj.profileWidthPixels + minBlockHeight);
                }
            }
            this.debugValue = 27.0d;
            // Without bars, profiles are packed right to left so that the last one ends at
            // current_bar_index. With plot widths of 80 and 100, totalWidth is 220. At 0.1 bars
            // per pixel and lastBar 500, the first spans bars 478 to 488 and the second 488 to
            // 500, with truncation toward zero.
            if (!this.showBars)
            {
                int lastBar = this.current_bar_index;
                // Bars per pixel across the chart, used to turn the pixel widths above back into
                // bar spans.
                double barsPerPixel = (double)this.ChartControl.BarsPainted / bounds.Width;
                int offset = 0;
                foreach (TpoSession session in this.sessionManager.TpoSessions)
                {
                    ProfilePlot pobj = session.ChartPainter;
                    if (pobj != null)
                    {
                        this.debugValue = 29.0d;
                        pobj.startBarIndex = (int)(lastBar - (totalWidth - offset) * barsPerPixel);
                        offset = offset + (pobj.profileWidthPixels + minBlockHeight);
                        pobj.endBarIndex = (int)(lastBar - (totalWidth - offset) * barsPerPixel);
                        this.debugValue = 30.0d;
                    }
                }
            }
            this.debugValue = 31.0d;
            // Virgin lines are only recomputed when some session's range changed, and only when
            // they are enabled.
            if (rangeChanged && this.drawVirginLines)
                this.UpdateVirginLines();
            this.debugValue = 32.0d;
        }

        /// <summary>
        /// VpocLineEnd, VvahLineEnd and VvalLineEnd store where each session's VPOC, VVAH and
        /// VVAL lines end. The current session is skipped, and so are sessions without a plot. In
        /// range-select mode nothing is skipped, and AddVirginLine logs any session whose plot is
        /// null.
        /// </summary>
        private void UpdateVirginLines()
        {
            // Runs from UpdateLayout during Plot, so it sees the plots and the currentSession of
            // that paint.
            foreach (TpoSession session in sessionManager.TpoSessions)
            {
                bool skip = (session.ChartPainter == null || session == this.currentSession) && this.operationMode != TPOChart2.TPOChartOperationMode.RangeSelect;
                if (!skip)
                {
                    // The VAH line follows ValueAreaLow and the VAL line follows ValueAreaHigh,
                    // the same pairing as the data box and value-area lines. A stored end session
                    // is kept as it is.
                    session.VpocLineEnd = FindVirginLineEnd(session, "VPOC", session.PointOfControl, session.VpocLineEnd, this.VirginPocLines);
                    session.VvahLineEnd = FindVirginLineEnd(session, "VVAH", session.ValueAreaLow, session.VvahLineEnd, this.VirginVahLines);
                    session.VvalLineEnd = FindVirginLineEnd(session, "VVAL", session.ValueAreaHigh, session.VvalLineEnd, this.VirginValLines);
                    session.RangeChanged = false;
                }
            }
        }

        /// <summary>
        /// Returns the session where a line from session at price stops. A stored end is returned
        /// unchanged. Otherwise the first later session, in list order, whose price range includes
        /// the price becomes the end, and the line is added. With no such session the result stays
        /// null, and the search repeats on the next call.
        /// </summary>
        private TpoSession FindVirginLineEnd(TpoSession session, string prefix, double price, TpoSession endSession, Pen pen)
        {
            TpoSession result = endSession;
            if (endSession == null)
            {
                foreach (TpoSession candidate in this.sessionManager.TpoSessions)
                {
                    // A later session ends the line when its range covers the price: a POC at
                    // 100.5 passes a session trading 101 to 103 and ends at one trading 99 to 101.
                    if (candidate.BarTime > session.BarTime && candidate.HighestPrice >= price && candidate.LowestPrice <= price)
                    {
                        result = candidate;
                        break;
                    }
                }
                // The line is added again on each search, even while its end is still null, which
                // then draws it to the right edge of the chart.
                this.AddVirginLine(prefix, session, result, price, pen);
            }
            return result;
        }

        /// <summary>
        /// Adds or replaces one virgin line for a session. Sessions without a plot get a log entry
        /// instead, because a VirginLine needs a start plot.
        /// </summary>
        private void AddVirginLine(string prefix, TpoSession session, TpoSession endSession, double price, Pen pen)
        {
            // The key joins prefix, label and the session's hash code, so repeating the call for
            // the same session and prefix overwrites the earlier line.
            string key = prefix + session.Label + session.GetHashCode();
            if (session.ChartPainter == null)
            {
                log("Error adding V Line {0} {1} {2} {3}", key, price, session.Label, session.BarTime);
            }
            else
            {
                // A null end plot, meaning no end session or an end session with no plot, makes
                // VirginLine draw to the right edge.
                VirginLine pobj = new VirginLine(session.ChartPainter, endSession != null ? endSession.ChartPainter : null, price, pen);
                virginLines[key] = pobj;
            }
        }

        /// <summary>
        /// Turns a session into drawable data. The ProfilePlot is created once per session and
        /// reused, while its marks and volume bars are cleared and rebuilt on every call from the
        /// session's levels and periods. Sessions without a value area get no plot at all.
        /// </summary>
        private void UpdateProfilePlot(TpoSession session)
        {
            if (session.HasValueArea())
            {
                ProfilePlot dataPlotSession;
                // A new plot takes its bar span from the session; afterwards only UpdateLayout
                // moves startBarIndex and endBarIndex.
                if (!profilePlots.TryGetValue(session, out dataPlotSession))
                {
                    dataPlotSession = new ProfilePlot(this, session, session.Label + "[" + this.GetHashCode().ToString() + "]");
                    dataPlotSession.startBarIndex = session.StartBar;
                    dataPlotSession.endBarIndex = session.LastUpdateBar;
                    profilePlots[session] = dataPlotSession;
                }

                // The high and low are kept in ticks, for GetMinMaxValues and the plot's outline
                // rectangle.
                dataPlotSession.highTick = this.tick(session.OverallHigh);
                dataPlotSession.lowTick = this.tick(session.OverallLow);
                dataPlotSession.tpoMarks.Clear();
                dataPlotSession.volumeBars.Clear();
                
                long maxVolume = 0;

                // Ranks are reset before AddTpoMark counts marks per price again, and the largest
                // level volume is found for scaling.
                foreach (PriceLevel level in session.Levels.Values)
                {
                    level.Rank = 0;
                    maxVolume = Math.Max(level.Volume, maxVolume);
                }
                foreach (PriceLevel level in session.Levels.Values)
                {
                    // Each bar is sized relative to the busiest level: 1250 against a maximum of
                    // 5000 gives 0.25, a quarter of the histogram width.
                    double ratio = (double)level.Volume / maxVolume;
                    // Inside the value area means at or below ValueAreLow and at or above
                    // ValueAreaHigh, so ValueAreaLow acts as the upper edge here.
                    bool bIsInsideVA = level.Price <= session.ValueAreaLow && level.Price >= session.ValueAreaHigh;
                    Color color;
                    // OneColor always uses color 1, InsideOutsideVA splits by the test above, and
                    // Gradient blends from color 1 at zero volume to color 2 at the maximum.
                    if (volumeHistogramColorMode == VolumeHistogramColorMode.OneColor)
                        color = VolumeBarsColor1;
                    else if (volumeHistogramColorMode == VolumeHistogramColorMode.InsideOutsideVA)
                    {
                        if (bIsInsideVA)
                            color = VolumeBarsColor1;
                        else
                            color = VolumeBarsColor2;
                    }
                    else
                        color = this.GetGradientColor(ratio, this.VolumeBarsColor1, this.VolumeBarsColor2);
                    VolumeBar volumeBar = new VolumeBar(ratio, this.tick(level.Price), color);
                    dataPlotSession.volumeBars.Add(volumeBar);
                }
                // Tracks the highest column used so far, which later becomes the plot's width in
                // columns.
                int maxColumn = 0;

                foreach (TpoPeriod period in session.Periods)
                {
                    string sLetter = session.GetLabelCharacter(period);
                    int labelIndex = session.GetLabelIndex(period);
                    int periodIndex = session.GetPeriodIndex(period);
                    // Brushes cycle by label index: with 3 brushes, label index 4 uses brush 1.
                    SolidBrush solidBrush = this.letterBrushes[labelIndex % this.letterBrushes.Count];
                    
                    // For each price level
                    for (double price = period.Low; price <= period.High; price = session.NextTick(price))
                    {
                        // Each row of the period from low to high gets one mark. The row holding
                        // the period's open price is flagged so TpoMark can add a triangle there.
                        bool bOpen = sessionManager.RoundToTick(price) == sessionManager.RoundToTick(period.OpenPrice);
                        maxColumn = this.AddTpoMark(session, dataPlotSession, maxColumn, sLetter, periodIndex, solidBrush, price, bOpen);
                    }
                }
                // The "#" mark at session.LastClose goes in column maxColumn when auto-split,
                // otherwise next to the marks already at that price.
                maxColumn = this.AddTpoMark(session, dataPlotSession, maxColumn, "#", maxColumn, this.specialTextBrush, sessionManager.RoundToTick(session.LastClose), false);
                // ComputeLayout sizes the plot as (columnIndex + 1) columns.
                dataPlotSession.columnIndex = maxColumn;
            }
        }

        /// <summary>
        /// Adds one mark and returns the widest column seen. The column is the period index when
        /// split, and otherwise the count of marks already at that price in this rebuild. The first
        /// mark at the session's open price becomes "O" in the special brush.
        /// </summary>
        private int AddTpoMark(TpoSession session, ProfilePlot plot, int maxColumn, string letter, int periodIndex, SolidBrush letterBrush, double price, bool isOpen)
        {
            string text = letter;
            Brush brush = letterBrush;
            int tickRow = this.tick(price);
            PriceLevel level = (PriceLevel)session.Levels[price];
            int column;
            // A hidden session always uses rank packing, even when AutoSplit is on.
            if (session.AutoSplit && !session.IsHidden)
                column = periodIndex;
            else
                column = level.Rank;
            // Only column 0 at the open row is replaced. Without a split, letters A, B and C at
            // the open price draw as "O", B and C in columns 0, 1 and 2.
            if (sessionManager.RoundToTick(price) == sessionManager.RoundToTick(session.OpenPrice) && column == 0)
            {
                text = "O";
                brush = this.specialTextBrush;
            }
            // Rank is increased in both layouts, so after a rebuild it holds the number of marks
            // at that price; DrawValueAreaLine uses it to start lines past the letters.
            ++level.Rank;

            TpoMark mark = new TpoMark(column, tickRow, brush, text, isOpen);
            plot.tpoMarks.Add(mark);
            return Math.Max(maxColumn, column);
        }

        /// <summary>
        /// Widens the chart's price range to include each drawable profile's high and low. The
        /// current session counts only in Normal mode, so a profile pinned to an edge does not
        /// stretch the scale. Errors are logged but not rethrown.
        /// </summary>
        public override void GetMinMaxValues(ChartControl chartControl, ref double min, ref double max)
        {
            try
            {
                // Taken because GetLongTermBars can be changing plots on another thread.
                lock (this)
                {
                    foreach (ProfilePlot plot in profilePlots.Values)
                    {
                        // ShouldPlot already hides off-screen and invisible plots; the extra test
                        // leaves out the current session whenever it is not displayed in Normal
                        // mode.
                        if (plot.ShouldPlot() && ((plot.session != this.currentSession) || this.currentProfileDisplayMode == CurrentProfileDisplayMode.Normal))
                            plot.GetMinMaxValues(chartControl, ref min, ref max);
                    }
                }
            }
            catch (Exception e)
            {
                LogException("GetMinMax", e);
            }
        }

        /// <summary>
        /// Asks the chart to repaint, unless the indicator is disposed or has no chart.
        /// </summary>
        internal void RefreshChart()
        {
            if (!this.Disposed && this.ChartControl != null)
                this.ChartControl.Invalidate(true);
        }

        /// <summary>
        /// Paints everything in a fixed order. Any pending refeed comes first, then the saved view,
        /// layout, label strip, profiles, virgin lines, data box and messages. UpdateLayout must
        /// run before the plots, because they read the columnWidth, tpoWidth and bar spans it sets.
        /// </summary>
        public override void Plot(Graphics graphics, Rectangle bounds, double min, double max)
        {
            // The loader of long-term history feeds and plots under the same lock, from a pool thread.
            lock (this)
            {
                try
                {
                    // Before the first full primary pass there is nothing to draw.
                    if (sessionManager == null) return;

                    // When the last primary pass did not finish, or a secondary update came after
                    // it, the newest secondary bar is fed again as an open bar, with zero volume.
                    // The current session is then replotted before drawing.
                    if (bIgniteCalculations && this.currentSession != null)
                    {
                        Bars bars = this.BarsArray[1];
                        this.AddBarData(bars, false, true, secondaryCurrentBar);
                        this.UpdateProfilePlot(this.currentSession);
                        bIgniteCalculations = false;
                    }

                    // Saved for GetValueByY, which the mouse handlers call outside of painting.
                    minPrice = min;
                    maxPrice = max;
                    chartBounds = bounds;
                    UpdateLayout(bounds, min, max);
                    // Clears the label strip before profiles draw new labels into it.
                    ClearLabelArea(graphics, bounds);
                    foreach (ProfilePlot plot in profilePlots.Values)
                    {
                        if (plot.ShouldPlot())
                            plot.Plot(graphics, bounds, min, max);
                    }
                    foreach (VirginLine line in virginLines.Values)
                    {
                        // A line is skipped when it ends at or before the first painted bar or
                        // starts after the last one; an open-ended line only needs its start in
                        // view.
                        bool outOfView = (line.endPlot != null && profileObjects.barInfo.FirstBarIndexPainted >= line.endPlot.BarIdx) ||
                            profileObjects.barInfo.LastBarIndexPainted < line.startPlot.BarIdx;
                        if (!outOfView && line.startPlot.IsSessionVisible())
                        {
                            line.Draw(graphics, this, bounds);
                        }
                    }
                    // The data box and the message are drawn after the profiles, so they stay on
                    // top.
                    if (databox_show)
                        destDataBox.Draw(graphics, bounds);
                    messageObjects.Plot(graphics, bounds, min, max);
                }
                catch (Exception e)
                {
                    LogException("Plot", e);
                }
            }

            if (this.bIsFirstTickForMarket)
                this.bIsFirstTickForMarket = false;
        }

        /// <summary>
        /// Fills a 30-pixel strip just below the chart area with the background color when bars are
        /// hidden. That strip holds the session labels drawn by DrawLabel. The clip is widened by
        /// 100 pixels for this and then restored.
        /// </summary>
        private void ClearLabelArea(Graphics graphics, Rectangle bounds)
        {
            Region clip = graphics.Clip;
            graphics.SetClip(new System.Drawing.Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height + marginTop * 10));
            if (!showBars)
                graphics.FillRectangle(this.backgroundBrush, bounds.X, bounds.Y + bounds.Height + 1, bounds.Width, 30);
                
            graphics.SetClip(clip, CombineMode.Replace);
        }

        /// <summary>
        /// Returns the outcome of IsLicenseValid2 for ProductName; OnBarUpdate does no profile work
        /// when it is false.
        /// </summary>
        private bool AllowToRun()
        {
            return this.IsLicenseValid2("Contoso", ProductName, "support@contoso.example", "www.contoso.example", 1.0d);
        }

        /// <summary>
        /// Null until the first full primary pass; Plot, FindSessionAt and the feeding paths all
        /// use this one instance.
        /// </summary>
        [XmlIgnore]
        TpoSessionManager sessionManager;
        /// <summary>
        /// Registry of ProfilePlot objects and the source of the bar and price to pixel conversions
        /// used by every drawing type below.
        /// </summary>
        PlotObjects profileObjects;
        PlotObjects messageObjects;

        /// <summary>
        /// The session treated as current by the display modes. It is set by OnBarUpdate, the
        /// history loader and RebuildProfiles, and read by visibility, layout and virgin-line code.
        /// </summary>
        TpoSession currentSession;
        /// <summary>
        /// Days of history before Bars.To that GetLongTermBars requests.
        /// </summary>
        int history_days;
        /// <summary>
        /// Not serialized; it exists only when the data box is shown.
        /// </summary>
        [XmlIgnore]
        System.Windows.Forms.Timer hoverTimer;

        /// <summary>
        /// Last pointer position, read by realMouseMove when the hover timer fires.
        /// </summary>
        int mouseX = 0;
        int mouseY = 0;

        /// <summary>
        /// Bar index under the most recent mouse press, used as the start or end of a range
        /// selection.
        /// </summary>
        int clickBarIndex;
        /// <summary>
        /// Last session and price shown in the data box, used to skip redundant updates.
        /// </summary>
        TpoSession hoverSession;
        double hoverPrice;
        LegendPanel destDataBox;
        /// <summary>
        /// Brushes for letters, indexed by label index modulo the list length.
        /// </summary>
        List<SolidBrush> letterBrushes;

        /// <summary>
        /// Layout values rewritten by UpdateLayout on every paint and read by the nested drawing
        /// types.
        /// </summary>
        private int fontScale;
        private Font letterFont;
        private Font boldLetterFont;
        private Font largeLetterFont;
        /// <summary>
        /// Pixel height of one manager row, capped at 20.
        /// </summary>
        private int rowHeight;
        /// <summary>
        /// Pixel width of one letter column, at least 7.
        /// </summary>
        private int columnWidth;
        /// <summary>
        /// True when rows are under 7 pixels, so that marks are drawn as blocks instead of letters.
        /// </summary>
        private bool drawBlocks;
        /// <summary>
        /// Price range and bounds of the last paint, used by GetValueByY.
        /// </summary>
        internal double maxPrice;
        internal double minPrice;
        internal Rectangle chartBounds;
        private SolidBrush ib150Brush;
        private SolidBrush ib200Brush;
        private SolidBrush ib300Brush;
        private SolidBrush ibBrush;
        private SolidBrush openRangeBrush;
        private SolidBrush vaRangeBrush;
        private SolidBrush vaHighBrush;
        private SolidBrush vaLowBrush;
        private SolidBrush pocBrush;
        private SolidBrush vaBracketBrush;
        private Pen vaBracketPen;
        private Pen textPen;
        private SolidBrush specialTextBrush;
        private SolidBrush textBrush;
        private SolidBrush triangleBrush;
        private SolidBrush backgroundBrush;

        /// <summary>
        /// Newest primary bar index, recorded on every primary update.
        /// </summary>
        int current_bar_index = 0;

        /// <summary>
        /// Newest secondary bar index, recorded on every secondary update.
        /// </summary>
        int secondaryCurrentBar = 0;

        /// <summary>
        /// When true, every feed passes zero volume; it is set for index instruments.
        /// </summary>
        bool bUseCurrentVolume = false;

        /// <summary>
        /// Last secondary bar fed to the manager; feeding resumes one bar after it.
        /// </summary>
        int lastFedSecondaryBar = 0;

        /// <summary>
        /// Index of the last session plotted as complete; -1 means none yet.
        /// </summary>
        int lastPlottedSessionIndex = -1;

        /// <summary>
        /// Makes the long-term history load start at most once per instance.
        /// </summary>
        bool _get_history = false;

        /// <summary>
        /// Lower time bound for AddBarData. MinValue means feed every bar, MaxValue means a history
        /// load is pending, and any other value is the time of the last loaded history bar.
        /// </summary>
        DateTime _startDate = DateTime.MinValue;

        /// <summary>
        /// Set by every OnBarUpdate call and cleared after a full primary pass or a refeed in Plot.
        /// </summary>
        bool bIgniteCalculations = true;

        /// <summary>
        /// Secondary index at the end of the last full primary pass; a primary update does nothing
        /// more until the secondary index differs from it.
        /// </summary>
        int lastPassSecondaryBar = 0;

        /// <summary>
        /// True between choosing Plot Profile and the click that ends the range.
        /// </summary>
        bool isRangeSelect = false;
        /// <summary>
        /// First bar of the range being selected.
        /// </summary>
        int rangeStartBar = 0;
        /// <summary>
        /// Session and letter found by the last mouse press, used by the menu commands.
        /// </summary>
        TpoSession activeSession = null;
        TpoPeriod activePeriod = null;

        private Font messageFont = new Font("Verdana", 14f);
        private int triangleSize = 4;
        /// <summary>
        /// One brush shared by every VolumeBar, which changes its color before each fill.
        /// </summary>
        private SolidBrush volumeBrush = new SolidBrush(Color.Black);

        /// <summary>
        /// Virgin lines keyed by prefix, label and session hash code.
        /// </summary>
        Dictionary<String, VirginLine> virginLines = new Dictionary<string, VirginLine>();
        /// <summary>
        /// One plot per session, so repeated UpdateProfilePlot calls reuse the same object.
        /// </summary>
        Dictionary<TpoSession, ProfilePlot> profilePlots = new Dictionary<TpoSession, ProfilePlot>();

        private Font labelFont = new Font("Microsoft Sans Serif", 8.25f);
        private StringFormat textFormat = new StringFormat();
        private bool bIsFirstTickForMarket = true;
        /// <summary>
        /// Range-select mode changes the menu items and makes every session use a custom session
        /// type; it has no grid property here.
        /// </summary>
        protected TPOChartOperationMode operationMode = TPOChartOperationMode.Default;

        private TPOChartSchema _schema = TPOChartSchema.TPOChart;
        private bool _showBars = false;
        private bool _showTPO = true;
        private ShowVolumeHistogramMode _showVolumeHistogram = ShowVolumeHistogramMode.Show;
        private CurrentProfileDisplayMode _currentProfileDisplayMode = CurrentProfileDisplayMode.Normal;
        private bool _showPastProfiles = true;
        private ValueAreaDisplay _valueAreaDisplay = ValueAreaDisplay.Bracket;
        private bool _drawVirginLines = true;
        /// <summary>
        /// Number of ticks per profile row; the manager's row size is TickSize multiplied by this
        /// value.
        /// </summary>
        private int _pricesPerRow = 1;
        /// <summary>
        /// Histogram width in bars, turned into pixels by UpdateLayout.
        /// </summary>
        private int _volumeHistogramWidth = 10;
        private ShowTPOOpenPrice _showTPOOpenPrice = ShowTPOOpenPrice.Triangle;
        private bool _useRTH = false;
        private TimeSpan _rthStartTime = new TimeSpan(8, 30, 0);
        private TimeSpan _rthEndTime = new TimeSpan(15, 15, 0);
        private SessionType _sessionType = SessionType.Day;
        private int _sessionValue = 1;
        private DateTime _sessionStartDate = DateTime.Now.Date;
        private int _tpoSize = 30;
        private int _initialBalanceLength = 2;
        private int _openRangeLength = 2;
        private string _saveCustomSessions = "";
        private ValueAreaCalculation _valueAreaCalculation = ValueAreaCalculation.TPO;
        private double _valueAreaSize = 68d;
        private Color _textColor = Color.Black;
        private Color _specialTextColor = Color.Red;
        private VolumeHistogramColorMode _volumeHistogramColorMode = VolumeHistogramColorMode.OneColor;
        private Color _volumeBarsColor1 = Color.FromArgb(128, 174, 174, 255);
        private Color _volumeBarsColor2 = Color.FromArgb(128, 255, 128, 128);
        private LettersColorSchema _lettersColorSchema = LettersColorSchema.EachLetterDifferentColor;
        private Color _vaBracketColor = Color.FromArgb(255, 128, 255);
        private Pen _pocLines = new Pen(Color.Green, 2f);
        private Pen _vahLines = new Pen(Color.Red, 2f);
        private Pen _valLines = new Pen(Color.Blue, 2f);
        private Pen _virginPocLines = new Pen(Color.Green, 2f);
        private Pen _virginVahLines = new Pen(Color.Red, 2f);
        private Pen _virginValLines = new Pen(Color.Blue, 2f);
        private ColoredBars _coloredBars = ColoredBars.IB;
        private int _coloredBarsWidth = 2;
        private IBColorBag _ibColors = new IBColorBag();
        private VAColorBag _vaColors = new VAColorBag();
        private bool _databoxShow = true;
        private Font _databoxTextFont = new Font("Tahoma", 8f);
        private Color _databoxTextColor = Color.Black;
        private Color _databoxBackColor = Color.FromKnownColor(KnownColor.ControlLight);
        private bool _enableContextMenu = true;
        /// <summary>
        /// Letters handed to the manager for labelling periods.
        /// </summary>
        private string _tpoChars = "DEFGHIJKLMNPQRSTUVWXYZabcdefghijklmnopqrstuvwxyzABC";
        /// <summary>
        /// Read by Initialize to choose the secondary series.
        /// </summary>
        private MPDataType _mpDataType = MPDataType.Min;
        private bool _loadAdditionalBars = true;
        private string _version = "TPOChart version 4.0.9";

        #region Properties

        /// <summary>
        /// Changing the schema applies its preset before the new value is stored; setting the same
        /// schema again leaves the other options untouched. RefreshProperties.All makes the grid
        /// reload, so the preset values appear.
        /// </summary>
        [TypeConverter(typeof(Jcl.Util.EnumDescConverter))]
        [GridCategory("01: Display")]
        [RefreshProperties(RefreshProperties.All)]
        [Gui.Design.DisplayName("01: Display Schema")]
        [Description("Display Schema")]
        public TPOChartSchema schema
        {
            get { return _schema; }
            set
            {
                if (schema != value)
                    ApplySchema(value);
                _schema = value;
            }
        }

        /// <summary>
        /// Besides showing bars, this decides whether profiles are packed at the right edge, labels
        /// are drawn below the chart, and open triangles are shown.
        /// </summary>
        [Description("Show Bars")]
        [GridCategory("01: Display")]
        [Gui.Design.DisplayName("02: Show Bars")]
        public bool showBars
        {
            get { return _showBars; }
            set { _showBars = value; }
        }

        [Description("Show TPO")]
        [GridCategory("01: Display")]
        [Gui.Design.DisplayName("03: Show TPO")]
        public bool showTPO
        {
            get { return _showTPO; }
            set { _showTPO = value; }
        }

        [TypeConverter(typeof(Jcl.Util.EnumDescConverter))]
        [Description("Show Volume Histogram")]
        [GridCategory("01: Display")]
        [Gui.Design.DisplayName("04: Show Volume Histogram")]
        public ShowVolumeHistogramMode showVolumeHistogram
        {
            get { return _showVolumeHistogram; }
            set { _showVolumeHistogram = value; }
        }

        [Description("Current Session Profile")]
        [GridCategory("01: Display")]
        [Gui.Design.DisplayName("05: Current Session Profile")]
        public CurrentProfileDisplayMode currentProfileDisplayMode
        {
            get { return _currentProfileDisplayMode; }
            set { _currentProfileDisplayMode = value; }
        }

        [Description("Historical Session Profiles")]
        [GridCategory("01: Display")]
        [Gui.Design.DisplayName("06: Historical Session Profiles")]
        public bool showPastProfiles
        {
            get { return _showPastProfiles; }
            set { _showPastProfiles = value; }
        }

        [TypeConverter(typeof(Jcl.Util.EnumDescConverter))]
        [Description("Value Area/POC")]
        [GridCategory("01: Display")]
        [Gui.Design.DisplayName("07: Value Area/POC")]
        public ValueAreaDisplay valueAreaDisplay
        {
            get { return _valueAreaDisplay; }
            set { _valueAreaDisplay = value; }
        }

        [Description("Draw Virgin Lines")]
        [GridCategory("01: Display")]
        [Gui.Design.DisplayName("08: Draw Virgin Lines")]
        public bool drawVirginLines
        {
            get { return _drawVirginLines; }
            set { _drawVirginLines = value; }
        }

        /// <summary>
        /// Takes effect when the manager is created on the first full pass.
        /// </summary>
        [Description("Prices Per Row (Ticks)")]
        [GridCategory("02: Display Attributes")]
        [Gui.Design.DisplayName("09: Prices Per Row (Ticks)")]
        public int PricesPerRow
        {
            get { return _pricesPerRow; }
            set { _pricesPerRow = value; }
        }

        /// <summary>
        /// Measured in bars, not pixels.
        /// </summary>
        [Description("Volume Histogram Width (Bars)")]
        [GridCategory("02: Display Attributes")]
        [Gui.Design.DisplayName("10: Volume Histogram Width (Bars)")]
        public int VolumeHistogramWidth
        {
            get { return _volumeHistogramWidth; }
            set { _volumeHistogramWidth = value; }
        }

        [Description("Show TPO Open Price")]
        [GridCategory("02: Display Attributes")]
        [Gui.Design.DisplayName("11: Show TPO Open Price")]
        public ShowTPOOpenPrice showTPOOpenPrice
        {
            get { return _showTPOOpenPrice; }
            set { _showTPOOpenPrice = value; }
        }

        [Description("RTH: Use RTH Times")]
        [GridCategory("03: Sessions")]
        [Gui.Design.DisplayName("12: RTH: Use RTH Times")]
        public bool useRTH
        {
            get { return _useRTH; }
            set { _useRTH = value; }
        }

        /// <summary>
        /// Parsed with TimeSpan.Parse, so a value such as "08:30:00" is accepted and text that does
        /// not parse throws FormatException from the setter.
        /// </summary>
        [Description("RTH Begin Time")]
        [GridCategory("03: Sessions")]
        [Gui.Design.DisplayName("13: RTH Begin Time")]
        public string rthStartTime
        {
            get { return _rthStartTime.ToString(); }
            set { _rthStartTime = TimeSpan.Parse(value); }
        }

        [Description("RTH End Time")]
        [GridCategory("03: Sessions")]
        [Gui.Design.DisplayName("14: RTH End Time")]
        public string rthEndTime
        {
            get { return _rthEndTime.ToString(); }
            set { _rthEndTime = TimeSpan.Parse(value); }
        }

        /// <summary>
        /// A change first runs AdjustDataType, which can switch between minute and daily data
        /// before the new session type is stored.
        /// </summary>
        [Description("Session Type")]
        [GridCategory("03: Sessions")]
        [Gui.Design.DisplayName("15: Session Type")]
        [RefreshProperties(RefreshProperties.All)]
        public SessionType sessionType
        {
            get { return _sessionType; }
            set
            {
                if (sessionType != value)
                    AdjustDataType(value);
                _sessionType = value;
            }
        }

        [Description("Session Value")]
        [GridCategory("03: Sessions")]
        [Gui.Design.DisplayName("16: Session Value")]
        public int sessionValue
        {
            get { return _sessionValue; }
            set { _sessionValue = value; }
        }

        /// <summary>
        /// Exactly eight digits, year then month then day, parsed with the invariant culture; any
        /// other text throws FormatException from the setter.
        /// </summary>
        [Description("Start Date (format YYYYMMDD, Session Type=Date Mode)")]
        [GridCategory("03: Sessions")]
        [Gui.Design.DisplayName("17: Start Date (format YYYYMMDD, Session Type=Date Mode)")]
        public string sesssionStartDate
        {
            get { return _sessionStartDate.ToString("yyyyMMdd"); }
            set { _sessionStartDate = DateTime.ParseExact(value, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Passed to the manager as text when it is created.
        /// </summary>
        [Description("TPO Size (minutes)")]
        [GridCategory("03: Sessions")]
        [Gui.Design.DisplayName("18: TPO Size (minutes)")]
        public int TPOSize
        {
            get { return _tpoSize; }
            set { _tpoSize = value; }
        }

        [Description("Initial Balance Length (TPO)")]
        [GridCategory("03: Sessions")]
        [Gui.Design.DisplayName("19: Initial Balance Length (TPO)")]
        public int initialBalanceLength
        {
            get { return _initialBalanceLength; }
            set { _initialBalanceLength = value; }
        }

        [Description("Open Range Length (minutes)")]
        [GridCategory("03: Sessions")]
        [Gui.Design.DisplayName("20: Open Range Length (minutes)")]
        public int openRangeLenght
        {
            get { return _openRangeLength; }
            set { _openRangeLength = value; }
        }

        /// <summary>
        /// An empty name makes the manager load the template named after the instrument followed by
        /// "-Default".
        /// </summary>
        [Description("Will save split and meges under Documents\\NinjaTrader 7\\templates\\TPOChart")]
        [GridCategory("03: Sessions")]
        [Gui.Design.DisplayName("21: Sessions Split/Merge Template Name")]
        public string saveCustomeSessions
        {
            get { return _saveCustomSessions; }
            set { _saveCustomSessions = value; }
        }

        /// <summary>
        /// The selected calculation goes to the manager, which computes the value area and point of
        /// control.
        /// </summary>
        [Description("Volume: Value area and POC calculation is based on volume, TPO: Will use the traditional TPO based calculation, VWAP: The POC is based on the Volume weighted average")]
        [GridCategory("04: Value Area")]
        [Gui.Design.DisplayName("22: Calculation")]
        public ValueAreaCalculation volumeBasedValueArea
        {
            get { return _valueAreaCalculation; }
            set { _valueAreaCalculation = value; }
        }

        /// <summary>
        /// The percentage goes to the manager; the default is 68.
        /// </summary>
        [Description("Value Area Size (%)")]
        [GridCategory("04: Value Area")]
        [Gui.Design.DisplayName("23: Value Area Size (%)")]
        public double valueAreaSize
        {
            get { return _valueAreaSize; }
            set { _valueAreaSize = value; }
        }

        /// <summary>
        /// Color properties are XmlIgnore and persisted through their hidden string twins, which
        /// use SerializableColor for both conversion directions.
        /// </summary>
        [Description("Text")]
        [GridCategory("05: Colors")]
        [Gui.Design.DisplayName("24: Text")]
        [VisualizationOnly]
        [XmlIgnore]
        public Color Text
        {
            get { return _textColor; }
            set { _textColor = value; }
        }

        /// <summary>
        /// Hidden from the grid and used only for XML persistence of Text.
        /// </summary>
        [Browsable(false)]
        public string TextSerialize
        {
            get { return SerializableColor.ToString(Text); }
            set { Text = SerializableColor.FromString(value); }
        }

        [Description("Marker Letters")]
        [GridCategory("05: Colors")]
        [Gui.Design.DisplayName("25: Marker Letters")]
        [VisualizationOnly]
        [XmlIgnore]
        public Color SpecialText
        {
            get { return _specialTextColor; }
            set { _specialTextColor = value; }
        }

        [Browsable(false)]
        public string SpecialTextSerialize
        {
            get { return SerializableColor.ToString(SpecialText); }
            set { SpecialText = SerializableColor.FromString(value); }
        }

        [TypeConverter(typeof(Jcl.Util.EnumDescConverter))]
        [Description("Volume Bars Color Mode")]
        [GridCategory("05: Colors")]
        [Gui.Design.DisplayName("26: Volume Bars Color Mode")]
        public VolumeHistogramColorMode volumeHistogramColorMode
        {
            get { return _volumeHistogramColorMode; }
            set { _volumeHistogramColorMode = value; }
        }

        [Description("Volume Bars Color#1")]
        [GridCategory("05: Colors")]
        [Gui.Design.DisplayName("27: Volume Bars Color#1")]
        [VisualizationOnly]
        [XmlIgnore]
        public Color VolumeBarsColor1
        {
            get { return _volumeBarsColor1; }
            set { _volumeBarsColor1 = value; }
        }

        [Browsable(false)]
        public string VolumeBarsColor1Serialize
        {
            get { return SerializableColor.ToString(VolumeBarsColor1); }
            set { VolumeBarsColor1 = SerializableColor.FromString(value); }
        }

        [Description("Volume Bars Color#2")]
        [GridCategory("05: Colors")]
        [Gui.Design.DisplayName("28: Volume Bars Color#2")]
        [VisualizationOnly]
        [XmlIgnore]
        public Color VolumeBarsColor2
        {
            get { return _volumeBarsColor2; }
            set { _volumeBarsColor2 = value; }
        }

        [Browsable(false)]
        public string VolumeBarsColor2Serialize
        {
            get { return SerializableColor.ToString(VolumeBarsColor2); }
            set { VolumeBarsColor2 = SerializableColor.FromString(value); }
        }

        /// <summary>
        /// Chooses how CreateBrushes asks the manager to color letters.
        /// </summary>
        [Description("TPO Color Mode")]
        [GridCategory("05: Colors")]
        [Gui.Design.DisplayName("29: TPO Color Mode")]
        public LettersColorSchema PLettersColorSchema
        {
            get { return _lettersColorSchema; }
            set { _lettersColorSchema = value; }
        }

        [Description("Value Area Bracket Color")]
        [GridCategory("05: Colors")]
        [Gui.Design.DisplayName("30: Value Area Bracket Color")]
        [VisualizationOnly]
        [XmlIgnore]
        public Color VABracketColor
        {
            get { return _vaBracketColor; }
            set { _vaBracketColor = value; }
        }

        [Browsable(false)]
        public string VABracketColorSerialize
        {
            get { return SerializableColor.ToString(VABracketColor); }
            set { VABracketColor = SerializableColor.FromString(value); }
        }

        /// <summary>
        /// Pens are edited with PenEditor and stored through SerializablePen twins, because Pen is
        /// not XML serializable.
        /// </summary>
        [Description("POC Line")]
        [GridCategory("05: Colors")]
        [Gui.Design.DisplayName("31: POC Line")]
        [XmlIgnore]
        [VisualizationOnly]
        [Editor(typeof(PenEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(PenConverter))]
        public Pen POCLines
        {
            get { return _pocLines; }
            set { _pocLines = value; }
        }

        /// <summary>
        /// Hidden twin that persists POCLines.
        /// </summary>
        [Browsable(false)]
        public SerializablePen POCLinesSerialize
        {
            get { return SerializablePen.FromPen(POCLines); }
            set { POCLines = SerializablePen.ToPen(value); }
        }

        [Description("VAH Lines")]
        [GridCategory("05: Colors")]
        [Gui.Design.DisplayName("32: VAH Lines")]
        [XmlIgnore]
        [VisualizationOnly]
        [Editor(typeof(PenEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(PenConverter))]
        public Pen VAHLines
        {
            get { return _vahLines; }
            set { _vahLines = value; }
        }

        [Browsable(false)]
        public SerializablePen VAHLinesSerialize
        {
            get { return SerializablePen.FromPen(VAHLines); }
            set { VAHLines = SerializablePen.ToPen(value); }
        }

        [Description("VAL Lines")]
        [GridCategory("05: Colors")]
        [Gui.Design.DisplayName("33: VAL Lines")]
        [XmlIgnore]
        [VisualizationOnly]
        [Editor(typeof(PenEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(PenConverter))]
        public Pen VALLines
        {
            get { return _valLines; }
            set { _valLines = value; }
        }

        [Browsable(false)]
        public SerializablePen VALLinesSerialize
        {
            get { return SerializablePen.FromPen(VALLines); }
            set { VALLines = SerializablePen.ToPen(value); }
        }

        [Description("Virgin POC Line")]
        [GridCategory("05: Colors")]
        [Gui.Design.DisplayName("34: Virgin POC Line")]
        [XmlIgnore]
        [VisualizationOnly]
        [Editor(typeof(PenEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(PenConverter))]
        public Pen VirginPocLines
        {
            get { return _virginPocLines; }
            set { _virginPocLines = value; }
        }

        [Browsable(false)]
        public SerializablePen VPOCLinesSerialize
        {
            get { return SerializablePen.FromPen(VirginPocLines); }
            set { VirginPocLines = SerializablePen.ToPen(value); }
        }

        [Description("Virgin VAH Lines")]
        [GridCategory("05: Colors")]
        [Gui.Design.DisplayName("35: Virgin VAH Lines")]
        [XmlIgnore]
        [VisualizationOnly]
        [Editor(typeof(PenEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(PenConverter))]
        public Pen VirginVahLines
        {
            get { return _virginVahLines; }
            set { _virginVahLines = value; }
        }

        [Browsable(false)]
        public SerializablePen VVAHLinesSerialize
        {
            get { return SerializablePen.FromPen(VirginVahLines); }
            set { VirginVahLines = SerializablePen.ToPen(value); }
        }

        [Description("Virgin VAL Lines")]
        [GridCategory("05: Colors")]
        [Gui.Design.DisplayName("36: Virgin VAL Lines")]
        [XmlIgnore]
        [VisualizationOnly]
        [Editor(typeof(PenEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(PenConverter))]
        public Pen VirginValLines
        {
            get { return _virginValLines; }
            set { _virginValLines = value; }
        }

        [Browsable(false)]
        public SerializablePen VVALLinesSerialize
        {
            get { return SerializablePen.FromPen(VirginValLines); }
            set { VirginValLines = SerializablePen.ToPen(value); }
        }

        [Description("Colored Bars Paint Mode")]
        [GridCategory("06: Colored Bars")]
        [Gui.Design.DisplayName("37: Colored Bars Paint Mode")]
        public ColoredBars coloredBars
        {
            get { return _coloredBars; }
            set { _coloredBars = value; }
        }

        [Description("Width")]
        [GridCategory("06: Colored Bars")]
        [Gui.Design.DisplayName("38: Width")]
        public int coloredBarsWidth
        {
            get { return _coloredBarsWidth; }
            set { _coloredBarsWidth = value; }
        }

        /// <summary>
        /// ColorBagConverter makes the bag expandable in the grid, so each color is edited on its
        /// own row.
        /// </summary>
        [TypeConverter(typeof(TPOChart2.ColorBagConverter))]
        [Description("IB Colors")]
        [GridCategory("06: Colored Bars")]
        [Gui.Design.DisplayName("39: IB Colors")]
        public IBColorBag IBColors
        {
            get { return _ibColors; }
            set { _ibColors = value; }
        }

        [TypeConverter(typeof(TPOChart2.ColorBagConverter))]
        [Description("Value Area Colors")]
        [GridCategory("06: Colored Bars")]
        [Gui.Design.DisplayName("40: Value Area Colors")]
        public VAColorBag VAColors
        {
            get { return _vaColors; }
            set { _vaColors = value; }
        }

        /// <summary>
        /// Controls the hover data box, its timer and its drawing in Plot.
        /// </summary>
        [Description("Show")]
        [GridCategory("07: Data Box")]
        [Gui.Design.DisplayName("41: Show")]
        public bool databox_show
        {
            get { return _databoxShow; }
            set { _databoxShow = value; }
        }

        [Description("Font")]
        [GridCategory("07: Data Box")]
        [Gui.Design.DisplayName("42: Font")]
        [XmlIgnore]
        [VisualizationOnly]
        public Font databox_TextFont
        {
            get { return _databoxTextFont; }
            set { _databoxTextFont = value; }
        }

        [Browsable(false)]
        public SerializableFont databox_TextFontSerialize
        {
            get { return SerializableFont.FromFont(databox_TextFont); }
            set { databox_TextFont = SerializableFont.ToFont(value); }
        }

        [Description("Text Color")]
        [GridCategory("07: Data Box")]
        [Gui.Design.DisplayName("43: Text Color")]
        [XmlIgnore]
        [VisualizationOnly]
        public Color databox_textColor
        {
            get { return _databoxTextColor; }
            set { _databoxTextColor = value; }
        }

        [Browsable(false)]
        public string databox_textColorSerialize
        {
            get { return SerializableColor.ToString(databox_textColor); }
            set { databox_textColor = SerializableColor.FromString(value); }
        }

        [Description("Background Color")]
        [GridCategory("07: Data Box")]
        [Gui.Design.DisplayName("44: Background Color")]
        [XmlIgnore]
        [VisualizationOnly]
        public Color databox_backColor
        {
            get { return _databoxBackColor; }
            set { _databoxBackColor = value; }
        }

        [Browsable(false)]
        public string databox_backColorSerialize
        {
            get { return SerializableColor.ToString(databox_backColor); }
            set { databox_backColor = SerializableColor.FromString(value); }
        }

        /// <summary>
        /// Controls the menu items; the mouse hooks are still installed when the data box is shown.
        /// </summary>
        [Description("Enable Context Menu")]
        [GridCategory("08: Misc")]
        [Gui.Design.DisplayName("45: Enable Context Menu")]
        public bool enableContexMenu
        {
            get { return _enableContextMenu; }
            set { _enableContextMenu = value; }
        }

        /// <summary>
        /// Letters for periods in order; passed to the manager when it is created.
        /// </summary>
        [Description("TPO Chars")]
        [GridCategory("08: Misc")]
        [Gui.Design.DisplayName("46: TPO Chars")]
        public string TPOChars
        {
            get { return _tpoChars; }
            set { _tpoChars = value; }
        }

        /// <summary>
        /// Also changed by AdjustDataType when sessionType moves to or from Month and Year.
        /// </summary>
        [TypeConverter(typeof(Jcl.Util.EnumDescConverter))]
        [Description("Data Collection Type")]
        [GridCategory("08: Misc")]
        [Gui.Design.DisplayName("47: Data Collection Type")]
        public MPDataType mpDataType
        {
            get { return _mpDataType; }
            set { _mpDataType = value; }
        }

        /// <summary>
        /// Enables the extra history load for sessions spanning more than a few days.
        /// </summary>
        [Description("Load Additional Bars")]
        [GridCategory("08: Misc")]
        [Gui.Design.DisplayName("48: Load Additional Bars")]
        public bool loadAdditionalBars
        {
            get { return _loadAdditionalBars; }
            set { _loadAdditionalBars = value; }
        }

        [Description("Version")]
        [GridCategory("08: Misc")]
        [Gui.Design.DisplayName("49: Version")]
        public string version
        {
            get { return _version; }
            set { _version = value; }
        }

        #endregion

        /// <summary>
        /// Default offers split and merge commands; RangeSelect offers plotting a profile over
        /// chosen bars.
        /// </summary>
        public enum TPOChartOperationMode
        {
            Default = 0,
            RangeSelect = 1
        }

        /// <summary>
        /// Presets applied through ApplySchema; EnumDescConverter shows the Description text in the
        /// grid.
        /// </summary>
        public enum TPOChartSchema
        {
            [Description("TPOChart")]
            TPOChart,
            [Description("TPOChart on Normal Bars")]
            TPOChartWithBars,
            [Description("TPOChart on 2nd Panel")]
            TPOChart2ndPanel,
            [Description("30 days Volume Histogram at the Right")]
            LongTermVolumeHistogram_Right,
            [Description("30 days Volume Histogram at the Left")]
            LongTermVolumeHistogram_Left,
            [Description("Current Session TPO Only")]
            CurrentSessionTPO

        }

        /// <summary>
        /// Selects the secondary series size: 1 minute, 1 tick or 1 day.
        /// </summary>
        public enum MPDataType
        {
            [Description("Minute (Recommended)")]
            Min,
            [Description("Tick")]
            Tick,
            [Description("End of Day (Monthly/Yearly Profiles)")]
            Day
        }

        /// <summary>
        /// Show places the histogram beside the letters, BehindTpos overlaps them, and Hide skips
        /// volume bars.
        /// </summary>
        public enum ShowVolumeHistogramMode
        {
            [Description("Show Near TPOs")]
            Show,
            [Description("Show Behind TPOs")]
            BehindTpos,
            [Description("Disable")]
            Hide
        }

        /// <summary>
        /// Normal draws the current session at its own bars, Left and Right pin it to a chart edge,
        /// and Disabled hides it.
        /// </summary>
        public enum CurrentProfileDisplayMode
        {
            Normal,
            Left,
            Right,
            Disabled
        }

        /// <summary>
        /// Color rule for histogram bars, applied in UpdateProfilePlot.
        /// </summary>
        public enum VolumeHistogramColorMode
        {
            [Description("All Color#1")]
            OneColor,
            [Description("Inside VA Color#1, Outside Color#2")]
            InsideOutsideVA,
            [Description("Gradient between Color#1 and Color#2")]
            Gradient
        }

        /// <summary>
        /// Bracket draws a bar beside the letters, AcrossSession draws lines across the session,
        /// and Disabled draws neither.
        /// </summary>
        public enum ValueAreaDisplay
        {
            [Description("As Bracket")]
            Bracket,
            [Description("Lines")]
            AcrossSession,
            [Description("Disable")]
            Disabled
        }

        /// <summary>
        /// Triangle marks open rows with triangleSize; LargeTriangle doubles it.
        /// </summary>
        public enum ShowTPOOpenPrice
        {
            [Description("Disabled")]
            Disabled,
            [Description("Triangle")]
            Triangle,
            [Description("Large Triangle")]
            LargeTriangle
        }

        /// <summary>
        /// Colored bars beside profiles: off, initial-balance bands, or value-area bands.
        /// </summary>
        public enum ColoredBars
        {
            None,
            IB,
            ValueArea
        }

        /// <summary>
        /// Empty base class that lets ColorBagConverter treat both color bags alike.
        /// </summary>
        public class ColorBag 
        {
        }

        /// <summary>
        /// Colors for the initial-balance bands and the open range, turned into brushes by
        /// CreateBrushes.
        /// </summary>
        public class IBColorBag : TPOChart2.ColorBag
        {
            private Color ibColor = Color.Red;
            private Color ib150Color = Color.Yellow;
            private Color ib200Color = Color.PaleGreen;
            private Color ib300Color = Color.FromArgb(255, 198, 170);
            private Color openRangeColor = Color.Blue;

            [Description("IB (Initial Balance)")]
            [Gui.Design.DisplayName("01: IB (Initial Balance)")]
            [XmlIgnore]
            [VisualizationOnlyAttribute]
            [GridCategory("Display")]
            public Color IBColor
            {
                get { return this.ibColor; }
                set { this.ibColor = value; }
            }

            [Browsable(false)]
            public string IBColorSerialize
            {
                get { return SerializableColor.ToString(this.IBColor); }
                set { this.IBColor = SerializableColor.FromString(value); }
            }

            [Description("IB x 1.5")]
            [XmlIgnore]
            [Gui.Design.DisplayName("02: IB x 1.5")]
            [VisualizationOnlyAttribute]
            [GridCategory("Display")]
            public Color IB150
            {
                get { return this.ib150Color; }
                set { this.ib150Color = value; }
            }

            [Browsable(false)]
            public string IB150Serialize
            {
                get { return SerializableColor.ToString(this.IB150); }
                set { this.IB150 = SerializableColor.FromString(value); }
            }

            [Description("IB x 2")]
            [Gui.Design.DisplayName("03: IB x 2")]
            [XmlIgnore]
            [VisualizationOnlyAttribute]
            [GridCategory("Display")]
            public Color IB200
            {
                get { return this.ib200Color; }
                set { this.ib200Color = value; }
            }

            [Browsable(false)]
            public string IB200Serialize
            {
                get { return SerializableColor.ToString(this.IB200); }
                set { this.IB200 = SerializableColor.FromString(value); }
            }

            [Description("IB x 3")]
            [Gui.Design.DisplayName("04: IB x 3")]
            [XmlIgnore]
            [VisualizationOnlyAttribute]
            [GridCategory("Display")]
            public Color IB300
            {
                get { return this.ib300Color; }
                set { this.ib300Color = value; }
            }

            [Browsable(false)]
            public string IB300Serialize
            {
                get { return SerializableColor.ToString(this.IB300); }
                set { this.IB300 = SerializableColor.FromString(value); }
            }

            [Description("Open Range")]
            [Gui.Design.DisplayName("05: Open Range")]
            [XmlIgnore]
            [VisualizationOnlyAttribute]
            [GridCategory("Display")]
            public Color OpenRange
            {
                get { return this.openRangeColor; }
                set { this.openRangeColor = value; }
            }

            [Browsable(false)]
            public string OpenRangeSerialize
            {
                get { return SerializableColor.ToString(this.OpenRange); }
                set { this.OpenRange = SerializableColor.FromString(value); }
            }
        }

        /// <summary>
        /// Colors for the value-area bands and the point of control, turned into brushes by
        /// CreateBrushes.
        /// </summary>
        public class VAColorBag : TPOChart2.ColorBag
        {
            private Color vaRangeColor = Color.Yellow;
            private Color highRangeColor = Color.Red;
            private Color lowRangeColor = Color.Blue;
            private Color pocRangeColor = Color.Green;

            [Description("VA Range")]
            [Gui.Design.DisplayName("01: VA Range")]
            [XmlIgnore]
            [VisualizationOnlyAttribute]
            [GridCategory("Display")]
            public Color VARange
            {
                get { return this.vaRangeColor; }
                set { this.vaRangeColor = value; }
            }

            [Browsable(false)]
            public string VARangeSerialize
            {
                get { return SerializableColor.ToString(this.VARange); }
                set { this.VARange = SerializableColor.FromString(value); }
            }

            [Description("High")]
            [Gui.Design.DisplayName("02: High")]
            [XmlIgnore]
            [VisualizationOnlyAttribute]
            [GridCategory("Display")]
            public Color HighRange
            {
                get { return this.highRangeColor; }
                set { this.highRangeColor = value; }
            }

            [Browsable(false)]
            public string HighRangeSerialize
            {
                get { return SerializableColor.ToString(this.HighRange); }
                set { this.HighRange = SerializableColor.FromString(value); }
            }

            [Description("Low")]
            [Gui.Design.DisplayName("03: Low")]
            [XmlIgnore]
            [VisualizationOnlyAttribute]
            [GridCategory("Display")]
            public Color LowRange
            {
                get { return this.lowRangeColor; }
                set { this.lowRangeColor = value; }
            }

            [Browsable(false)]
            public string LowRangeSerialize
            {
                get { return SerializableColor.ToString(this.LowRange); }
                set { this.LowRange = SerializableColor.FromString(value); }
            }

            [Description("POC")]
            [Gui.Design.DisplayName("04: POC")]
            [XmlIgnore]
            [VisualizationOnlyAttribute]
            [GridCategory("Display")]
            public Color POCRange
            {
                get { return this.pocRangeColor; }
                set { this.pocRangeColor = value; }
            }

            [Browsable(false)]
            public string POCRangeSerialize
            {
                get { return SerializableColor.ToString(this.POCRange); }
                set { this.POCRange = SerializableColor.FromString(value); }
            }
        }

        /// <summary>
        /// Shows any ColorBag as the text "Expand To Edit" in the grid, while
        /// ExpandableObjectConverter lists the bag's colors beneath it.
        /// </summary>
        public class ColorBagConverter : ExpandableObjectConverter
        {
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                // Adds ColorBag as a conversion target on top of the base converter's targets.
                return destinationType == typeof(TPOChart2.ColorBag) || base.CanConvertTo(context, destinationType);
            }

            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, 
                object value, Type destinationType)
            {
                return destinationType == typeof(string) && value is TPOChart2.ColorBag 
                    ? "Expand To Edit" 
                    : base.ConvertTo(context, culture, value, destinationType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
            {
                return base.ConvertFrom(context, culture, value);
            }
        }

        /// <summary>
        /// Drawable form of one session, stored in profilePlots and registered with profileObjects.
        /// It holds the bar span, the tick range, the marks and the volume bars. UpdateLayout sizes
        /// it through ComputeLayout before Plot draws it, and Plot leaves plotRect for hit tests.
        /// </summary>
        internal class ProfilePlot : PlotObjects.IEndBarsObject, PlotObjects.IPO
        {
            TPOChart2 chart;
            internal TpoSession session;
            string tag;
            internal int startBarIndex;
            internal int endBarIndex;
            internal int highTick;
            internal int lowTick;
            internal int columnIndex;
            internal int volumeWidth;
            internal int profileWidthPixels;
            /// <summary>
            /// Pixel offset of the histogram from the letters and pixel width of the letter block,
            /// both set by ComputeLayout.
            /// </summary>
            int volumeOffset;
            int tpoWidth;
            /// <summary>
            /// Rectangle from the last paint, used by FindSessionAt for horizontal hit tests.
            /// </summary>
            internal System.Drawing.Rectangle plotRect;
            private bool isNew;
            int refreshBar = 0;

            /// <summary>
            /// Rebuilt by UpdateProfilePlot; rows are stored in ticks and turned into prices at
            /// draw time.
            /// </summary>
            internal List<TpoMark> tpoMarks = new List<TpoMark>();
            internal List<VolumeBar> volumeBars = new List<VolumeBar>();

            /// <summary>
            /// Links itself both ways: the session gets this plot as ChartPainter, and
            /// profileObjects registers it for bar and price conversions.
            /// </summary>
            internal ProfilePlot(TPOChart2 owner, TpoSession profileSession, string plotTag)
            {
                this.tag = plotTag;
                this.session = profileSession;
                this.chart = owner;
                profileSession.ChartPainter = this;
                owner.profileObjects.Register(this);
            }

            public bool IsNew
            {
                get
                {
                    return this.isNew;
                }
                set
                {
                    this.isNew = value;
                }
            }

            /// <summary>
            /// BarIdx and EndBars are the profile's first and last bar, used by ShouldPlot and by
            /// the virgin-line visibility test.
            /// </summary>
            public int BarIdx
            {
                get
                {
                    return this.startBarIndex;
                }
            }

            public int EndBars
            {
                get
                {
                    return this.endBarIndex;
                }
            }

            public string Tag
            {
                get
                {
                    return this.tag;
                }
            }

            public PlotObjects.ClipMode ClipMode
            {
                get
                {
                    return PlotObjects.ClipMode.ChartArea;
                }
            }

            public int RefreshBarNo
            {
                get
                {
                    return this.refreshBar;
                }
                set
                {
                    this.refreshBar = value;
                }
            }

            /// <summary>
            /// Widens the range to this profile's low and high, converted back from ticks.
            /// </summary>
            public void GetMinMaxValues(ChartControl chartControl, ref double min, ref double max)
            {
                min = Math.Min(this.chart.toPrice(this.lowTick), min);
                max = Math.Max(this.chart.toPrice(this.highTick), max);
            }

            /// <summary>
            /// The top edge of a price row lies half a row above its price, so a row for price p
            /// spans PriceToYOffset(p) to PriceToYOffset(p - row size).
            /// </summary>
            protected int PriceToYOffset(double price)
            {
                return this.chart.profileObjects.ToYPosition(price + this.chart.sessionManager.TickSize / 2.0);
            }

            /// <summary>
            /// Plain conversion without the half-row shift, used for lines drawn through a price.
            /// </summary>
            protected int PriceToY(double price)
            {
                return this.chart.profileObjects.ToYPosition(price);
            }

            protected int BarToX(int barIndex)
            {
                return this.chart.profileObjects.ToXPosition(barIndex);
            }

            /// <summary>
            /// Right edge of the letter block, one pixel wider when the value area is drawn as a
            /// bracket.
            /// </summary>
            internal int GetRightX(TPOChart2 owner)
            {
                int startX = owner.profileObjects.ToXPosition(this.startBarIndex);
                int rightX;
                if (owner.valueAreaDisplay == TPOChart2.ValueAreaDisplay.Bracket)
                    rightX = startX + this.tpoWidth + 1;
                else
                    rightX = startX + this.tpoWidth;
                return rightX;
            }

            /// <summary>
            /// Returns the profile's pixel width and sets the letter and histogram offsets. The
            /// letter width is (columnIndex + 1) * columnWidth + 10: columnIndex 5 with 8-pixel
            /// columns gives 58. A histogram beside the letters adds volumeWidth after that offset;
            /// one behind them, or one with letters hidden, only widens the total to volumeWidth.
            /// </summary>
            internal int ComputeLayout()
            {
                this.volumeOffset = 0;
                int width = (this.columnIndex + 1) * this.chart.columnWidth + TPOChart2.marginTop;
                this.tpoWidth = width;
                int total = width;
                // Hide with letters shown leaves the width at the letter block alone.
                if (this.chart.showVolumeHistogram == TPOChart2.ShowVolumeHistogramMode.Show && this.chart.showTPO)
                {
                    this.volumeOffset = width;
                    total = total + this.volumeWidth;
                }
                else if (this.chart.showVolumeHistogram == TPOChart2.ShowVolumeHistogramMode.BehindTpos || !this.chart.showTPO)
                    total = Math.Max(total, this.volumeWidth);
                return total;
            }

            /// <summary>
            /// The current session follows currentProfileDisplayMode, while all other sessions
            /// follow showPastProfiles.
            /// </summary>
            internal bool IsSessionVisible()
            {
                if (this.session == this.chart.currentSession)
                    return this.chart.currentProfileDisplayMode != TPOChart2.CurrentProfileDisplayMode.Disabled;
                return this.chart.showPastProfiles;
            }

            /// <summary>
            /// A visible profile is drawn when its bars overlap the painted bars. When off screen,
            /// only the current session in Left or Right mode is drawn, because those modes place
            /// it at a chart edge instead of at its bars.
            /// </summary>
            internal bool ShouldPlot()
            {
                return this.IsSessionVisible() && (this.chart.profileObjects.barInfo.FirstBarIndexPainted >= this.EndBars 
                    || this.chart.profileObjects.barInfo.LastBarIndexPainted < this.BarIdx 
                    ? this.session == this.chart.currentSession && this.chart.currentProfileDisplayMode != TPOChart2.CurrentProfileDisplayMode.Normal : true);
            }

            /// <summary>
            /// Draws one profile at its bars, left to right, unless it is the current session in
            /// Left or Right mode. Left moves it to the left chart edge. Right mirrors it from the
            /// right edge, with direction -1, so columns, histogram and colored bars grow leftward.
            /// </summary>
            public void Plot(Graphics graphics, System.Drawing.Rectangle bounds, double min, double max)
            {
                int startX = this.BarToX(this.startBarIndex);
                int bracketX = startX + this.tpoWidth;
                int tpoX = startX;
                int endX = this.BarToX(this.endBarIndex);
                int barX = tpoX;
                int direction = 1;
                int volumeX = startX + this.volumeOffset;
                int volumeDirection = 1;
                int barWidth = this.chart.coloredBarsWidth;
                // With no colored bars, barWidth is 0, so the edge-pinned layouts reserve no room
                // for them.
                if (this.chart.coloredBars == TPOChart2.ColoredBars.None)
                    barWidth = 0;
                if (this.session == this.chart.currentSession)
                {
                    if (this.chart.currentProfileDisplayMode == TPOChart2.CurrentProfileDisplayMode.Left)
                    {
                        tpoX = bounds.X + barWidth;
                        volumeX = tpoX + this.volumeOffset;
                        barX = tpoX;
                        endX = bounds.X + bounds.Width;
                        bracketX = tpoX + this.tpoWidth;
                    }
                    else if (this.chart.currentProfileDisplayMode == TPOChart2.CurrentProfileDisplayMode.Right)
                    {
                        // In Right mode column 0 begins columnWidth + 2 + barWidth - 1 pixels left
                        // of the chart's right edge, and later columns step further left.
                        tpoX = bounds.X + bounds.Width - this.chart.columnWidth - 2 - barWidth + 1;
                        volumeX = bounds.X + bounds.Width - 1 - this.volumeOffset - barWidth;
                        volumeDirection = -1;
                        direction = -1;
                        barX = bounds.X + bounds.Width - 1;
                        endX = bounds.X;
                        bracketX = bounds.X + bounds.Width - this.tpoWidth;
                    }
                }

                // plotRect spans from the top of the high row to the bottom of the low row.
                // FindSessionAt tests x against it.
                plotRect = new System.Drawing.Rectangle(startX, this.PriceToYOffset(this.chart.toPrice(this.highTick)),
                    endX - startX,
                    this.PriceToYOffset(this.chart.toPrice(this.lowTick) - this.chart.sessionManager.TickSize) - this.PriceToYOffset(this.chart.toPrice(this.highTick)));
                // Each volume bar fills its own row from the histogram origin, growing in
                // volumeDirection.
                if (this.chart.showVolumeHistogram != TPOChart2.ShowVolumeHistogramMode.Hide)
                {
                    foreach (VolumeBar volumeBar in this.volumeBars)
                    {
                        double price = this.chart.toPrice(volumeBar.volumeRow);
                        int y = this.PriceToYOffset(price);
                        // Row height in pixels is the distance from the row's top edge to the next
                        // row's top edge.
                        int height = this.PriceToYOffset(price - this.chart.sessionManager.TickSize) - y;
                        volumeBar.Draw(this.chart, graphics, volumeX, this.volumeWidth, y, height, volumeDirection);
                    }
                }
                if (this.chart.showTPO)
                {
                    foreach (TpoMark mark in this.tpoMarks)
                    {
                        double price = this.chart.toPrice(mark.tickRow);
                        // Columns step by columnWidth in the drawing direction: column 3 with
                        // 8-pixel columns sits 24 pixels from tpoX.
                        int x = tpoX + direction * mark.columnIndex * this.chart.columnWidth;
                        int y = this.PriceToYOffset(price);
                        int height = this.PriceToYOffset(price - this.chart.sessionManager.TickSize) - y;
                        mark.Draw(this.chart, graphics, x, y, height, direction);
                    }
                }
                // Wider bands are drawn first, so narrower ones paint over them: triple, double
                // and one-and-a-half extensions, then the initial balance itself.
                if (this.chart.coloredBars == TPOChart2.ColoredBars.IB)
                {
                    // A non-positive InitialHigh skips the initial-balance bands.
                    if (this.session.InitialHigh > 0.0)
                    {
                        FillColoredBar(graphics, barX, this.session.HighDoubleExtension(), this.session.LowDoubleExtension(), this.chart.ib300Brush);
                        FillColoredBar(graphics, barX, this.session.HighExtension(), this.session.LowExtension(), this.chart.ib200Brush);
                        FillColoredBar(graphics, barX, this.session.HighHalfExtension(), this.session.LowHalfExtension(), this.chart.ib150Brush);
                        FillColoredBar(graphics, barX, this.session.InitialHigh, this.session.InitialLow, this.chart.ibBrush);
                    }
                    // double.MinValue marks an open range that is not set, so nothing is drawn.
                    if (this.session.OpenRangeHigh != double.MinValue)
                        FillColoredBar(graphics, barX, this.session.OpenRangeHigh, this.session.OpenRangeLow, this.chart.openRangeBrush);
                }
                else if (this.chart.coloredBars == TPOChart2.ColoredBars.ValueArea)
                {
                    // Upper band from the overall high to ValueAreaLow and lower band from
                    // ValueAreaHigh to the overall low. Then the middle band is drawn, and the POC
                    // row is drawn last on top.
                    FillColoredBar(graphics, barX, this.session.OverallHigh, this.session.ValueAreaLow, this.chart.vaHighBrush);
                    FillColoredBar(graphics, barX, this.session.ValueAreaHigh, this.session.OverallLow, this.chart.vaLowBrush);
                    FillColoredBar(graphics, barX, this.session.ValueAreaLow, this.session.ValueAreaHigh, this.chart.vaRangeBrush);
                    FillColoredBar(graphics, barX, this.session.PointOfControl, this.session.PointOfControl, this.chart.pocBrush);
                }
                // The bracket needs the letters, because it is placed at the letter block's edge.
                if (this.chart.valueAreaDisplay == TPOChart2.ValueAreaDisplay.Bracket && this.chart.showTPO)
                    DrawBracket(graphics, tpoX, bracketX);
                // Lines run from the letters to the end of the session in the drawing direction.
                if (this.chart.valueAreaDisplay == TPOChart2.ValueAreaDisplay.AcrossSession)
                    this.DrawValueAreaLines(graphics, tpoX, endX, direction);
                // Labels are drawn only when bars are hidden, into the strip that ClearLabelArea
                // prepared.
                if (!this.chart.showBars)
                    this.DrawLabel(this.chart, graphics, bounds, startX, this.session.Label);
            }

            /// <summary>
            /// Writes the session label 3 pixels below the chart area, after widening the clip by
            /// 100 pixels so the text is not cut off.
            /// </summary>
            private void DrawLabel(TPOChart2 owner, Graphics graphics, System.Drawing.Rectangle bounds, int x, string label)
            {
                Region clip = graphics.Clip;
                graphics.SetClip(new System.Drawing.Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height + TPOChart2.marginTop * 10));
                graphics.DrawString(label, owner.labelFont, owner.textBrush, x, bounds.Y + bounds.Height + 3);
                graphics.SetClip(clip, CombineMode.Replace);
            }

            /// <summary>
            /// The VAH pen goes to ValueAreaLow and the VAL pen to ValueAreaHigh, matching the edge
            /// order used throughout.
            /// </summary>
            private void DrawValueAreaLines(Graphics graphics, int startX, int endX, int direction)
            {
                this.DrawValueAreaLine(graphics, this.session.ValueAreaLow, this.chart.VAHLines, startX, endX, direction);
                this.DrawValueAreaLine(graphics, this.session.ValueAreaHigh, this.chart.VALLines, startX, endX, direction);
                this.DrawValueAreaLine(graphics, this.session.PointOfControl, this.chart.POCLines, startX, endX, direction);
            }

            /// <summary>
            /// Draws one horizontal line at a price that starts past the letters at that row when
            /// letters are shown. With a level rank of 4 and 8-pixel columns, the line starts 34
            /// pixels from startX. In Right mode the start also moves one column back toward the
            /// chart edge. A failed draw is logged and the paint continues.
            /// </summary>
            private void DrawValueAreaLine(Graphics graphics, double price, Pen pen, int startX, int endX, int direction)
            {
                this.chart.debugValue = 33.0d;
                int offset = 0;
                // Rank is the mark count left by the last UpdateProfilePlot, so the line clears
                // every letter in the row.
                if (this.chart.showTPO)
                {
                    this.chart.debugValue = 33.1d;
                    double roundedPrice = this.chart.sessionManager.RoundToTick(price);
                    PriceLevel level = (PriceLevel)this.session.Levels[roundedPrice];
                    offset = (level.Rank * this.chart.columnWidth + 2) * direction;
                }
                this.chart.debugValue = 33.2d;
                int y = this.PriceToY(price) + 1;
                this.chart.debugValue = 33.3d;
                // For direction -1 the extra term adds one columnWidth; for direction 1 it adds
                // nothing.
                int x1 = startX + offset + (direction < 0 ? -1 : 0) * this.chart.columnWidth * direction;
                this.chart.debugValue = 34.0d;
                try
                {
                    graphics.DrawLine(pen, x1, y, endX, y);
                }
                catch (Exception e)
                {
                    this.chart.debugValue = 34.1d;
                    this.chart.LogException(string.Format("Faiule dto plot line {0} {1} {2} {3}", x1, y, endX, pen), e);
                    this.chart.debugValue = 35.0d;
                }
                this.chart.debugValue = 36.0d;
            }

            /// <summary>
            /// Draws the value-area bracket at bracketX. It is a bar from ValueAreaLow down to the
            /// row above the POC and from the row below the POC to ValueAreaHigh. It adds lines
            /// marking the value area's top and bottom edges, and a black box around the POC row.
            /// </summary>
            private void DrawBracket(Graphics graphics, int startX, int bracketX)
            {
                int shift = 0;
                // When the bracket lies left of the letters, as in Right mode, it moves right by
                // one colored-bar width.
                if (startX > bracketX)
                    shift = this.chart.coloredBarsWidth;
                // Ending one row above the POC and restarting one row below leaves the POC row for
                // the box drawn below.
                this.FillColoredBar(graphics, bracketX + shift, this.session.ValueAreaLow, this.session.PointOfControl + this.chart.sessionManager.TickSize, this.chart.vaBracketBrush);
                this.FillColoredBar(graphics, bracketX + shift, this.session.PointOfControl - this.chart.sessionManager.TickSize, this.session.ValueAreaHigh, this.chart.vaBracketBrush);
                // Top edge of the ValueAreaLow row and bottom edge of the ValueAreaHigh row, the
                // outer edges of the value area.
                int y1 = this.PriceToYOffset(this.session.ValueAreaLow);
                graphics.DrawLine(this.chart.vaBracketPen, startX, y1, bracketX, y1);
                int y2 = this.PriceToYOffset(this.session.ValueAreaHigh - this.chart.sessionManager.TickSize);
                graphics.DrawLine(this.chart.vaBracketPen, startX, y2, bracketX, y2);
                int pocTop = this.PriceToYOffset(this.session.PointOfControl);
                int pocBottom = this.PriceToYOffset(this.session.PointOfControl - this.chart.sessionManager.TickSize);
                // The pen is created per call and disposed after drawing.
                using (Pen pocPen = new Pen(Color.Black, 2f))
                {
                    graphics.DrawRectangle(pocPen, bracketX - this.chart.coloredBarsWidth - 1 + shift, pocTop, this.chart.coloredBarsWidth + 2, pocBottom - pocTop);
                }
            }

            /// <summary>
            /// Fills rows from highPrice down through lowPrice's row inclusive, in a strip
            /// coloredBarsWidth pixels wide that ends at x. With width 2 and x 100, it covers
            /// pixels 98 to 100.
            /// </summary>
            private void FillColoredBar(Graphics graphics, int x, double highPrice, double lowPrice, Brush brush)
            {
                int width = this.chart.coloredBarsWidth;
                int y = this.PriceToYOffset(highPrice);
                int yBottom = this.PriceToYOffset(lowPrice - this.chart.sessionManager.TickSize);
                graphics.FillRectangle(brush, x - width, y, width, yBottom - y);
            }
        }

        /// <summary>
        /// One histogram row: the volume ratio against the busiest level, the row in ticks, and the
        /// fill color.
        /// </summary>
        internal class VolumeBar
        {
            private Color color;

            internal int volumeRow;
            internal double volumeRatio;

            internal VolumeBar(double ratio, int row, Color barColor)
            {
                this.volumeRatio = ratio;
                this.volumeRow = row;
                this.color = barColor;
            }

            /// <summary>
            /// Fills a bar maxWidth * ratio pixels long from x, rightward for positive direction
            /// and leftward otherwise. It starts one pixel below the row top and is at least 1
            /// pixel high, so neighbouring rows stay apart.
            /// </summary>
            internal void Draw(TPOChart2 chart, Graphics graphics, int x, int maxWidth, int y, int height, int direction)
            {
                // The shared brush is recolored for each bar, so no brush is created per row.
                SolidBrush brush = chart.volumeBrush;
                brush.Color = this.color;
                if (direction > 0)
                    graphics.FillRectangle(brush, x, y + 1, (int)(maxWidth * this.volumeRatio), Math.Max(height - 1, 1));
                else
                    graphics.FillRectangle(brush, x - (int)(maxWidth * this.volumeRatio), y + 1, (int)(maxWidth * this.volumeRatio), Math.Max(height - 1, 1));
            }
        }

        /// <summary>
        /// One letter cell: column, row in ticks, brush, text, and whether it is the period's open
        /// row.
        /// </summary>
        internal class TpoMark
        {
            private Brush brush;
            private string text;
            private bool isOpen;

            internal int columnIndex;
            internal int tickRow;

            internal TpoMark(int column, int row, Brush markBrush, string markText, bool open)
            {
                this.columnIndex = column;
                this.tickRow = row;
                this.brush = markBrush;
                this.text = markText;
                this.isOpen = open;
            }

            /// <summary>
            /// Draws a block when rows are too small for text, otherwise the letter. An open row
            /// also gets a triangle, but only when drawing left to right with bars hidden and a
            /// non-zero triangle size.
            /// </summary>
            internal void Draw(TPOChart2 chart, Graphics graphics, int x, int y, int height, int direction)
            {
                if (chart.drawBlocks)
                {
                    graphics.FillRectangle(this.brush, x, y + 1, chart.columnWidth - 1, Math.Max(height - 1, 1));
                }
                else
                {
                    graphics.DrawString(this.text, chart.letterFont, this.brush, x, y);
                    // triangleSize is 0 for rows under 9 pixels, so small rows get no triangle.
                    if (this.isOpen && direction > 0 &&
                        (chart.showTPOOpenPrice == TPOChart2.ShowTPOOpenPrice.Triangle || chart.showTPOOpenPrice == TPOChart2.ShowTPOOpenPrice.LargeTriangle) && !chart.showBars && chart.triangleSize > 0)
                    {
                        int size = chart.triangleSize;
                        if (chart.showTPOOpenPrice == TPOChart2.ShowTPOOpenPrice.LargeTriangle)
                            size = size * 2;
                        // The triangle points right, with its tip at x + size: with triangleSize 3
                        // in large mode, size becomes 6 and the triangle is 12 pixels tall.
                        Point[] points = new Point[3] { new Point(x, y), new Point(x + size, y + size),
			      new Point(x, y + size * 2) };
                        graphics.FillPolygon(chart.triangleBrush, points);
                    }
                }
            }
        }

        /// <summary>
        /// A horizontal line at a session's price from the end of that session's plot to the start
        /// of the end session's plot, or to the chart's right edge when there is no end plot.
        /// </summary>
        internal class VirginLine
        {

            internal TPOChart2.ProfilePlot startPlot;
            internal TPOChart2.ProfilePlot endPlot;
            internal double linePrice;
            internal Pen linePen;

            internal VirginLine(TPOChart2.ProfilePlot fromPlot, TPOChart2.ProfilePlot toPlot, double price, Pen pen)
            {
                // A start plot is required, because Draw and the visibility test in Plot read its
                // bar span.
                if (fromPlot == null)
                    throw new Exception("Invalid new line from == null");
                this.startPlot = fromPlot;
                this.endPlot = toPlot;
                this.linePrice = price;
                this.linePen = pen;
            }

            /// <summary>
            /// Converts bar indexes to X through profileObjects and the price to Y. The Y is
            /// shifted down by one pixel, matching the value-area lines.
            /// </summary>
            internal void Draw(Graphics graphics, TPOChart2 chart, System.Drawing.Rectangle bounds)
            {
                int startX = chart.profileObjects.ToXPosition(this.startPlot.EndBars);
                int endX;
                if (this.endPlot == null)
                    endX = bounds.X + bounds.Width;
                else
                    endX = chart.profileObjects.ToXPosition(this.endPlot.BarIdx);
                int y = chart.profileObjects.ToYPosition(this.linePrice) + 1;
                graphics.DrawLine(linePen, startX, y, endX, y);
            }
        }
    }
}
