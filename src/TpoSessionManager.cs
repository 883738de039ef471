/*
 * Groups incoming price bars into time-bounded TpoSession objects and gives them shared settings
 * plus helpers for prices, ticks and times. AddData is the entry point. It reuses the session that
 * holds a bar's time, or it derives session bounds from fixed times or from the bar series'
 * trading hours. It then keys those bounds with GetSessionKey and caches a SessionRange whose
 * split offsets GetTpoStart uses to map a time to its period. Custom splits read by LoadTemplate
 * cut sessions in two, and PendingSplitStart/End carry the cut-off remainder from one
 * ApplyCustomSplits call to the next. SourceBars must be set before AddData when fixed session
 * times are off, and LoadTemplate sets the TemplatePath that LoadCustomSessions writes to.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using NinjaTrader.Data;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Indicator;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Xml;

class TpoSessionManager
{
    /// <summary>
    /// One cached session window together with the cumulative period offsets for that window's own
    /// length.
    /// </summary>
    internal class SessionRange
    {
        /// <summary>
        /// Keys are cumulative minutes from Begin to the end of each period; values are the
        /// zero-based period index.
        /// </summary>
        internal SortedList<TimeSpan, int> Offsets;
        internal DateTime Begin;
        internal DateTime End;
        internal int Id;

        /// <summary>
        /// The offsets are built for end minus begin, not for a full day, so the last key reaches
        /// or passes the window's length.
        /// </summary>
        internal SessionRange(DateTime begin, DateTime end, Indicator host, string splits, int id)
        {
            SortedList<TimeSpan, int> offsets;
            TimeSpan length = end.Subtract(begin);
            TpoSessionManager.ParseSessionSplits(begin.TimeOfDay, length, splits, out offsets);
            this.Offsets = offsets;
            this.Begin = begin;
            this.End = end;
            this.Id = id;
        }

        /// <summary>
        /// Ignores its argument: every time inside the window maps to the same Begin.
        /// </summary>
        internal DateTime GetStart(DateTime time)
        {
            return this.Begin;
        }

        /// <summary>
        /// Both bounds are inclusive, so an instant equal to one range's End also matches a range
        /// that begins at that instant.
        /// </summary>
        internal bool Contains(DateTime time)
        {
            bool contains = false;
            if (this.Begin <= time && this.End >= time)
            {
                contains = true;
            }
            return contains;
        }

        public override string ToString()
        {
            return string.Format("[Session: {0} {1}]", this.Begin, this.End);
        }
    }

    internal int InitialBalancePeriods;

    internal Indicator Host;

    internal double DebugStage = 0.0;

    internal TpoSessionManager(Indicator host, double tickSize, bool useFixedSessionTimes, TimeSpan sessionStartTime, TimeSpan sessionEndTime, string tpoChars, string splitDefinition, ValueAreaCalculation valueAreaMode, SessionTypeInternal sessionType, int sessionLength, double valueAreaPercent, int initialBalancePeriods, int openRangeMinutes)
    {
        this.TpoSessions = new List<TpoSession>();
        this.InitialBalancePeriods = initialBalancePeriods;
        this.OpenRangeMinutes = openRangeMinutes;
        this.Host = host;
        this.TickSize = tickSize;
        this.UseFixedSessionTimes = useFixedSessionTimes;
        this.SessionStartTime = sessionStartTime;
        this.SessionEndTime = sessionEndTime;
        this.SplitDefinition = splitDefinition;
        this.TpoChars = tpoChars;
        SortedList<TimeSpan, int> offsets;
        TimeSpan fullDay = new TimeSpan(24, 0, 0);
        TpoSessionManager.ParseSessionSplits(sessionStartTime, fullDay, splitDefinition, out offsets);
        this.SessionOffsets = offsets;
        this.ValueAreaMode = valueAreaMode;
        this.SessionType = sessionType;
        // Clamped to at least 1 because the Minute branches divide by SessionLength.
        this.SessionLength = Math.Max(1, sessionLength);
        this.ValueAreaPercent = valueAreaPercent;
    }

    /// <summary>
    /// Linear scan in insertion order; the first range whose inclusive bounds hold the time wins,
    /// and null means no cached range covers it.
    /// </summary>
    private TpoSessionManager.SessionRange FindSessionRange(DateTime time)
    {
        List<TpoSessionManager.SessionRange>.Enumerator enumerator = this.SessionRanges.GetEnumerator();
        TpoSessionManager.SessionRange result;
        try
        {
            while (enumerator.MoveNext())
            {
                TpoSessionManager.SessionRange current = enumerator.Current;
                if (current.Contains(time))
                {
                    result = current;
                    return result;
                }
            }
        }
        finally
        {
            enumerator.Dispose();
        }
        result = null;
        return result;
    }

    /// <summary>
    /// Finds the period that holds the given time. It returns the first offset key where Begin plus
    /// the key is at or after the time, and reports the previous key as the period start. Example
    /// with 30-minute splits: at Begin+45 the key 30 fails and key 60 passes, so the result is
    /// Begin+30 with periodLength 30 and periodIndex 1. A time exactly on Begin+30 stays in period
    /// 0.
    /// </summary>
    internal DateTime GetTpoStart(DateTime time, out TimeSpan periodLength, out int periodIndex)
    {
        TpoSessionManager.SessionRange range = this.FindSessionRange(time);
        if (range == null)
        {
            throw new Exception(string.Format("GetTPOStart, Session not found {0}", time));
        }
        DateTime start = range.GetStart(time);
        TimeSpan previous = TimeSpan.Zero;
        periodIndex = 0;
        using (IEnumerator<TimeSpan> enumerator = range.Offsets.Keys.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                TimeSpan current = enumerator.Current;
                if (start.Add(current) >= time)
                {
                    periodLength = current.Subtract(previous);
                    return start.Add(previous);
                }
                previous = current;
                periodIndex++;
            }
        }
        // Reached only when no offset key gets as far as the requested time.
        throw new Exception(string.Format("GetTPOStart Failed to find {0} {1} Session:{2} startTime {3}", new object[]
		{
			time,
			time.DayOfWeek,
			range,
			start
		}));
    }

    /// <summary>
    /// Turns comma-separated minute counts into cumulative offsets. The last step repeats until the
    /// total reaches length. Example: "60,30" over 240 minutes gives keys 60, 90, 120, 150, 180,
    /// 210 and 240 with indexes 0 to 6. A step that repeats an existing offset, such as a zero,
    /// makes SortedList.Add throw ArgumentException. The start argument is returned unchanged.
    /// </summary>
    internal static TimeSpan ParseSessionSplits(TimeSpan start, TimeSpan length, string splits, out SortedList<TimeSpan, int> offsets)
    {
        TimeSpan offset = TimeSpan.Zero;
        offsets = new SortedList<TimeSpan, int>();
        string[] array = splits.Split(new char[]
		{
			','
		});
        int index = 0;
        TimeSpan step = TimeSpan.Zero;
		string[] parts = array;
		for (int i = 0; i < parts.Length; i++)
		{
			string value = parts[i];
			step = new TimeSpan(0, Convert.ToInt32(value), 0);
			offset = offset.Add(step);
			offsets.Add(offset, index);
			index++;
            // Splits that go past the session length are dropped once the running total covers it.
            if (offset >= length)
            {
                break;
            }
		}
		// Fills the rest of the session with copies of the last step.
		while (offset < length)
		{
			offset = offset.Add(step);
			offsets.Add(offset, index);
			index++;
		}
		return start;
    }

    /// <summary>
    /// Registers an explicit window with id 0 and a session whose RangeChanged flag is set so that
    /// it is treated as changed.
    /// </summary>
    internal void CreateCustomSession(int startBar, int endBar, DateTime begin, DateTime end)
    {
        this.Log("CreateCustomSession {0} {1}", new object[]
		{
			begin,
			end
		});
        TpoSessionManager.SessionRange item = new TpoSessionManager.SessionRange(begin, end, this.Host, this.SplitDefinition, 0);
        this.SessionRanges.Add(item);
        TpoSession session = new TpoSession(this, startBar, begin, begin, end, begin, 0);
        session.RangeChanged = true;
        this.TpoSessions.Add(session);
    }

    /// <summary>
    /// Empties only the session list; ranges already in SessionRanges remain and are still matched
    /// by FindSessionRange.
    /// </summary>
    internal void ClearCustomSessions()
    {
        this.TpoSessions.Clear();
    }

    /// <summary>
    /// Routes one bar into a session. It creates the session if needed, pushes the bar's values
    /// into it, and records it as CurrentSession.
    /// </summary>
    internal void AddData(int barIndex, int seriesIndex, DateTime time, double open, double low, double high, double close, long volume, bool updateFlag, bool recalculate)
    {
        this.DebugStage = 10.1;
        TpoSession session = this.CurrentSession;
        this.DebugStage = 10.5;
        bool found = false;
        // The current session is tried first with both bounds inclusive, before the full list is
        // scanned.
        bool inCurrent = session != null && time >= session.SessionStart && time <= session.SessionEnd;
        if (inCurrent)
        {
            found = true;
            this.DebugStage = 10.6;
        }
        else
        {
            this.DebugStage = 10.7;
            List<TpoSession>.Enumerator enumerator = this.TpoSessions.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    TpoSession candidate = enumerator.Current;
                    // Unlike the current-session test, this scan excludes a time equal to a
                    // session's start.
                    if (time > candidate.SessionStart && time <= candidate.SessionEnd)
                    {
                        this.Log("Start fill session: {0} {1} {2} {3}", new object[]
						{
							candidate.Label,
							candidate.SessionStart,
							candidate.SessionEnd,
							candidate
						});
                        session = candidate;
                        found = true;
                        break;
                    }
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            this.DebugStage = 10.8;
        }

        // With the Custom session type, a bar outside every existing session is ignored; all other
        // types go on to build a session.
        bool process = found || !(this.SessionType == SessionTypeInternal.Custom);
        if (process)
        {
            // Passing PendingSplitEnd means the bar falls in the remainder of a session that was
            // cut by a custom split.
            bool needsSession = !found || time > this.PendingSplitEnd;
            if (needsSession)
            {
                this.DebugStage = 10.9;
                DateTime date = default(DateTime);
                DateTime begin = default(DateTime);
                DateTime end = default(DateTime);
                // Fixed times are laid on the bar's calendar date. An end at or before the start
                // means the session crosses midnight. Example: start 18:00, end 17:00, bar at
                // 10:00 on day D gives D-1 18:00 to D 17:00. A bar at 17:30 on D gives the same
                // window after the shift back, so it lands after the end and is dropped.
                if (this.UseFixedSessionTimes)
                {
                    this.DebugStage = 10.11;
                    date = time.Date;
                    begin = date.Add(this.SessionStartTime);
                    date = time.Date;
                    end = date.Add(this.SessionEndTime);
                    bool endBeforeBegin = end <= begin;
                    if (endBeforeBegin)
                    {
                        end = end.AddDays(1.0);
                    }
                    bool beforeBegin = time < begin;
                    if (beforeBegin)
                    {
                        begin = begin.AddDays(-1.0);
                        end = end.AddDays(-1.0);
                    }
                    bool afterEnd = time > end;
                    if (afterEnd)
                    {
                        return;
                    }
                    this.DebugStage = 10.12;
                }
                else
                {
                    this.DebugStage = 10.13;
                    // Asks the series' trading-hours session for bounds. If the returned end is
                    // already before the bar, it asks again from that end to reach the next
                    // session.
                    this.SourceBars.Session.GetNextBeginEnd(time, out begin, out end);
                    bool endPassed = end < time;
                    if (endPassed)
                    {
                        DateTime fakeTime = end;
                        this.SourceBars.Session.GetNextBeginEnd(fakeTime, out begin, out end);
                        this.Log("GetNextBeginEnd error, try to search the next wesssion, Time {0} fake Time {1} Session Begin {2} End {3}", new object[]
						{
							time,
							fakeTime,
							begin,
							end
						});
                    }
                }
                this.DebugStage = 10.15;
                DateTime sessionKey = this.GetSessionKey(time, begin, end);
                // The previous session is recalculated once before a new range and session replace
                // it.
                bool newKey = session == null || session.BarTime != sessionKey || sessionKey < this.PendingSplitEnd;
                if (newKey)
                {
                    if (session != null)
                    {
                        session.Recalculate();
                    }
                    // A session already found for the bar keeps its bounds; only a missing one is
                    // created, trimmed by custom splits, and appended.
                    TpoSessionManager.SessionRange range = this.GetOrCreateSessionRange(barIndex, time, begin, end, sessionKey);
                    if (!found)
                    {
                        session = new TpoSession(this, barIndex, sessionKey, range.Begin, range.End, time, range.Id);
                        this.Log("{3} {4} Add session Data: {0} {1} {2}", new object[]
						{
							session.Label,
							session.SessionStart,
							session.SessionEnd,
							time,
							barIndex
						});
                        this.ApplyCustomSplits(session);
                        this.TpoSessions.Add(session);
                    }
                }
            }
            this.DebugStage = 10.16;
            this.Log("DBG: {0} -> ID:{1}       Start:{2}       Close:{3} {4} Volume {5} Total {6}", new object[]
			{
				time,
				session.BarTime,
				session.SessionStart,
				session.SessionEnd,
				barIndex,
				volume,
				session.TotalVolume
			});
            // Runs after any session creation, so session is the one that receives this bar. The
            // recalculation is optional, and the returned session becomes the fast path for the
            // next call.
            session.UpdateData(barIndex, seriesIndex, time, open, low, high, close, volume, updateFlag);
            if (recalculate)
            {
                session.Recalculate();
            }
            this.CurrentSession = session;
            this.DebugStage = 10.18;
        }
    }

    /// <summary>
    /// Week, Month and Year sessions are labelled by date only, for example "03/02/24"; shorter
    /// sessions also show the start time, for example "03/02 18:00".
    /// </summary>
    internal string FormatSessionLabel(TpoSession session)
    {
        string result;
        if (this.SessionType == SessionTypeInternal.Week || this.SessionType == SessionTypeInternal.Month || this.SessionType == SessionTypeInternal.Year)
        {
            result = session.SessionStart.ToString("MM/dd/yy");
        }
        else
        {
            result = session.SessionStart.ToString("MM/dd HH:mm");
        }
        return result;
    }

    /// <summary>
    /// Trims a new session against the loaded custom splits. A split that covers the session start
    /// ends the session at the split's end, and the untouched tail is parked in
    /// PendingSplitStart/End. AddData then starts another session once a bar passes
    /// PendingSplitEnd, and this method moves that session's start to PendingSplitStart. Example:
    /// session 18:00 to 17:00 with split 18:00 to 02:00 first becomes 18:00 to 02:00, and the next
    /// session becomes 02:00 to 17:00.
    /// </summary>
    private void ApplyCustomSplits(TpoSession session)
    {
        // Reset on every call, so a remainder only survives if a split in this call sets it again.
        this.PendingSplitEnd = DateTime.MaxValue;
        bool noSplits = this.CustomSplits == null;
        if (!noSplits)
        {
            bool pendingStart = session.SessionBegin < this.PendingSplitStart && this.PendingSplitStart != DateTime.MaxValue;
            if (pendingStart)
            {
                session.SessionBegin = this.PendingSplitStart;
                session.SessionStart = this.PendingSplitStart;
                session.Label = this.FormatSessionLabel(session);
                this.Log("Adjust session start time {0}", new object[]
				{
					session.SessionStart
				});
                this.PendingSplitStart = DateTime.MaxValue;
            }
            foreach (CustomSessionSplit current in this.CustomSplits)
            {
                // Strict comparisons: a split that only touches the session at an endpoint does
                // not count as an overlap.
                bool overlaps = current.Begin < session.SessionEnd && current.End > session.SessionStart;
                if (overlaps)
                {
                    this.Log("Found overlap sessions Custom {0} Session {1} {2}", new object[]
					{
						current,
						session.SessionStart,
						session.SessionEnd
					});
                    bool startsBefore = current.Begin <= session.SessionStart;
                    if (startsBefore)
                    {
                        this.Log("Set session End time to {0}", new object[]
						{
							current.End
						});
                        this.PendingSplitStart = current.End;
                        this.PendingSplitEnd = session.SessionEnd;
                        session.SessionEnd = current.End;
                        session.WasSplit = true;
                    }
                    else
                    {
                        // A split that starts inside the session ends it there and cancels any
                        // pending remainder.
                        bool startsInside = current.Begin > session.SessionStart && current.Begin < session.SessionEnd;
                        if (startsInside)
                        {
                            this.Log("Set session End time to {0}", new object[]
							{
								current.Begin
							});
                            session.SessionEnd = current.Begin;
                            session.WasSplit = true;
                            this.PendingSplitStart = DateTime.MaxValue;
                            this.PendingSplitEnd = DateTime.MaxValue;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the cached range for a session key or builds one. The lookup probes one millisecond
    /// after the key so that a key equal to a previous range's inclusive End picks the range that
    /// starts there. For a new range, TpoSession.AdjustSessionBounds may change the bounds through
    /// its ref arguments and supplies the range id.
    /// </summary>
    private TpoSessionManager.SessionRange GetOrCreateSessionRange(int barIndex, DateTime time, DateTime begin, DateTime end, DateTime sessionKey)
    {
        TpoSessionManager.SessionRange range = this.FindSessionRange(sessionKey.AddMilliseconds(1.0));
        if (range == null)
        {
            DateTime rangeBegin = begin;
            DateTime rangeStart = begin;
            DateTime rangeEnd = end;
            int id = TpoSession.AdjustSessionBounds(this, time, ref rangeBegin, ref rangeStart, ref rangeEnd);
            range = new TpoSessionManager.SessionRange(rangeBegin, rangeEnd, this.Host, this.SplitDefinition, id);
            this.SessionRanges.Add(range);
        }
        return range;
    }

    /// <summary>
    /// Convert.ToInt32 rounds halves to even, so price 100.125 with tick 0.25 (400.5) gives 400. A
    /// zero TickSize yields an infinite or NaN quotient, which Convert.ToInt32 rejects with
    /// OverflowException.
    /// </summary>
    internal int PriceToTickIndex(double price)
    {
        return Convert.ToInt32(price / this.TickSize);
    }

    /// <summary>
    /// Rounds the magnitude to whole ticks and then restores the sign, so negative prices round
    /// symmetrically. Example: -100.13 with tick 0.25 gives 400.52, rounded to 401, times 0.25 is
    /// 100.25, so the result is -100.25. The rounding to 7 decimals removes floating-point residue
    /// from the multiplication.
    /// </summary>
    internal double RoundToTick(double price)
    {
        double tickSize = this.TickSize;
        double result;
        if (tickSize == 0.0)
        {
            result = price;
        }
        else
        {
            int sign = (price < 0.0) ? -1 : 1;
            result = sign * Math.Round(Math.Round(Math.Abs(price) / tickSize, 0) * tickSize, 7);
        }
        return result;
    }

    internal DateTime GetSessionStart(DateTime time)
    {
        // A time at or before the start time of day belongs to the previous day's session.
        DateTime start = (time.TimeOfDay <= this.SessionStartTime) ? time.Date.AddDays(-1.0) : time.Date;
        int periods = 0;
        // For Minute sessions, counts whole SessionLength blocks since the session start. A time
        // exactly on a block boundary belongs to the earlier block. Example: start 09:30, length
        // 30, time 10:30 gives 2 blocks, reduced to 1, so 10:00. At 10:31 the result is 10:30.
        if (this.SessionType == SessionTypeInternal.Minute)
        {
            TimeSpan elapsed = time.Subtract(start.Add(this.SessionStartTime));
            periods = (int)Math.Floor(elapsed.TotalMinutes / this.SessionLength);
            bool onBoundary = periods > 0 && periods * this.SessionLength == elapsed.TotalMinutes;
            if (onBoundary)
            {
                periods--;
            }
        }
        start = start.AddMinutes(periods * this.SessionLength);
        start = start.Add(this.SessionStartTime);
        if (this.SessionType == SessionTypeInternal.Week)
        {
            while (start.DayOfWeek != DayOfWeek.Sunday)
            {
                start = start.AddDays(-1.0);
            }
        }
        if (this.SessionType == SessionTypeInternal.Month)
        {
            // Month keeps the time of day of the computed start, while Year below drops it to
            // midnight.
            start = new DateTime(start.Year, start.Month, 1, start.Hour, start.Minute, start.Second);
        }
        if (this.SessionType == SessionTypeInternal.Year)
        {
            start = new DateTime(start.Year, 1, 1);
        }
        return start;
    }

    /// <summary>
    /// Produces the value that identifies a session. For day-like types it is the session begin,
    /// and for Minute it is begin plus whole blocks, with the same boundary rule as
    /// GetSessionStart. Week, Month and Year fold the key to Sunday, the first of the month or the
    /// first of the year, each at midnight.
    /// </summary>
    internal DateTime GetSessionKey(DateTime time, DateTime begin, DateTime end)
    {
        DateTime key = begin;
        int periods = 0;
        if (this.SessionType == SessionTypeInternal.Minute)
        {
            TimeSpan elapsed = time.Subtract(key);
            periods = (int)Math.Floor(elapsed.TotalMinutes / this.SessionLength);
            bool onBoundary = periods > 0 && periods * this.SessionLength == elapsed.TotalMinutes;
            if (onBoundary)
            {
                periods--;
            }
        }
        key = key.AddMinutes(periods * this.SessionLength);
        if (this.SessionType == SessionTypeInternal.Week)
        {
            key = TpoSessionManager.GetWeekStart(key, DayOfWeek.Sunday);
            // The returned week number is discarded; only the key from GetWeekStart is used.
            this.GetIsoWeekNumber(key);
        }
        if (this.SessionType == SessionTypeInternal.Month)
        {
            key = new DateTime(key.Year, key.Month, 1, 0, 0, 0);
        }
        if (this.SessionType == SessionTypeInternal.Year)
        {
            key = new DateTime(key.Year, 1, 1, 0, 0, 0);
        }
        return key;
    }

    /// <summary>
    /// Steps back to the latest firstDay on or before the time and truncates to midnight. Example:
    /// a Wednesday with Sunday as firstDay gives diff 3, so the result is the Sunday three days
    /// earlier.
    /// </summary>
    public static DateTime GetWeekStart(DateTime time, DayOfWeek firstDay)
    {
        int diff = time.DayOfWeek - firstDay;
        bool negative = diff < 0;
        if (negative)
        {
            diff += 7;
        }
        return time.AddDays(-1 * diff).Date;
    }

    /// <summary>
    /// ISO 8601 week number with Monday as 1 and Sunday as 7. Days before the first Sunday form a
    /// partial week, which counts as week 1 only if it holds four or more days, meaning it contains
    /// Thursday. Example: Jan 1 on a Thursday gives daysInFirstWeek 4, and ceil(-3/7) is 0, so week
    /// 1. Monday Jan 5 then gives 1 + 1, which is 2.
    /// </summary>
    private int GetIsoWeekNumber(DateTime time)
    {
        bool longYear = false;
        int dayOfYear = time.DayOfYear;
        int firstDay = (int)new DateTime(time.Year, 1, 1).DayOfWeek;
        int lastDay = (int)new DateTime(time.Year, 12, 31).DayOfWeek;
        bool firstIsSunday = firstDay == 0;
        if (firstIsSunday)
        {
            firstDay = 7;
        }
        bool lastIsSunday = lastDay == 0;
        if (lastIsSunday)
        {
            lastDay = 7;
        }
        int daysInFirstWeek = 8 - firstDay;
        // A year has 53 ISO weeks when Jan 1 or Dec 31 falls on a Thursday.
        bool hasWeek53 = firstDay == 4 || lastDay == 4;
        if (hasWeek53)
        {
            longYear = true;
        }
        int weeks = (int)Math.Ceiling((float)(dayOfYear - daysInFirstWeek) / 7f);
        int week = weeks;
        bool firstWeekCounts = daysInFirstWeek >= 4;
        if (firstWeekCounts)
        {
            week++;
        }
        // Late-December days in a 52-week year belong to week 1 of the next year.
        bool beyondYear = week > 52 && !longYear;
        if (beyondYear)
        {
            week = 1;
        }
        // Early-January days before week 1 take the last week of the previous year by recursing on
        // its Dec 31.
        bool inPreviousYear = week == 0;
        if (inPreviousYear)
        {
            week = this.GetIsoWeekNumber(new DateTime(time.Year - 1, 12, 31));
        }
        return week;
    }

    /// <summary>
    /// Inverse of PriceToTickIndex, without the rounding that RoundToTick applies.
    /// </summary>
    internal double TickIndexToPrice(int tickIndex)
    {
        return tickIndex * this.TickSize;
    }

    /// <summary>
    /// Returns a new list of brushes on every call: 13 distinct colours for per-letter colouring,
    /// the single given colour for one shared colour, or otherwise 16 fixed colours in runs. Each
    /// SolidBrush is disposable.
    /// </summary>
    internal static List<SolidBrush> CreateLetterBrushes(LettersColorSchema schema, Color color)
    {
        List<SolidBrush> brushes = new List<SolidBrush>();
        bool eachDifferent = schema == LettersColorSchema.EachLetterDifferentColor;
        if (eachDifferent)
        {
            brushes.Add(new SolidBrush(Color.Black));
            brushes.Add(new SolidBrush(Color.FromArgb(0, 138, 138)));
            brushes.Add(new SolidBrush(Color.DarkRed));
            brushes.Add(new SolidBrush(Color.DarkBlue));
            brushes.Add(new SolidBrush(Color.FromArgb(240, 120, 0)));
            brushes.Add(new SolidBrush(Color.FromArgb(128, 0, 128)));
            brushes.Add(new SolidBrush(Color.FromArgb(184, 134, 11)));
            brushes.Add(new SolidBrush(Color.FromArgb(105, 105, 105)));
            brushes.Add(new SolidBrush(Color.Red));
            brushes.Add(new SolidBrush(Color.FromArgb(128, 128, 0)));
            brushes.Add(new SolidBrush(Color.Blue));
            brushes.Add(new SolidBrush(Color.Brown));
            brushes.Add(new SolidBrush(Color.FromArgb(0, 149, 0)));
        }
        else
        {
            bool allSame = schema == LettersColorSchema.AllLettersSameColor;
            if (allSame)
            {
                brushes.Add(new SolidBrush(color));
            }
            else
            {
                brushes.Add(new SolidBrush(Color.Blue));
                brushes.Add(new SolidBrush(Color.Blue));
                brushes.Add(new SolidBrush(Color.Blue));
                brushes.Add(new SolidBrush(Color.Blue));
                brushes.Add(new SolidBrush(Color.Blue));
                brushes.Add(new SolidBrush(Color.Red));
                brushes.Add(new SolidBrush(Color.Red));
                brushes.Add(new SolidBrush(Color.Red));
                brushes.Add(new SolidBrush(Color.Purple));
                brushes.Add(new SolidBrush(Color.Green));
                brushes.Add(new SolidBrush(Color.Green));
                brushes.Add(new SolidBrush(Color.Green));
                brushes.Add(new SolidBrush(Color.Green));
                brushes.Add(new SolidBrush(Color.Green));
                brushes.Add(new SolidBrush(Color.Orange));
                brushes.Add(new SolidBrush(Color.Orange));
            }
        }
        return brushes;
    }

    /// <summary>
    /// Writes the current split sessions to TemplatePath and reads nothing. It does nothing until
    /// LoadTemplate has set a path.
    /// </summary>
    internal void LoadCustomSessions()
    {
        if (!string.IsNullOrEmpty(this.TemplatePath))
        {
            this.SaveCustomSessions(this.TemplatePath);
        }
    }

    /// <summary>
    /// Collects only sessions marked WasSplit and overwrites the file, even when that list is
    /// empty. Write errors go to the host's exception log and are not rethrown.
    /// </summary>
    private void SaveCustomSessions(string path)
    {
        List<CustomSessionSplit> list = new List<CustomSessionSplit>();
        foreach (TpoSession current in this.TpoSessions)
        {
            if (current.WasSplit)
            {
                list.Add(new CustomSessionSplit(current.Label, current.SessionBegin, current.SessionEnd));
                this.Log("Custom Sessions: {0} {1} {2}", new object[]
				{
					current.Label,
					current.SessionBegin,
					current.SessionEnd
				});
            }
        }
        StreamWriter streamWriter = null;
        try
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<CustomSessionSplit>));
            streamWriter = new StreamWriter(path, false);
            xmlSerializer.Serialize(streamWriter, list);
        }
        catch (Exception ex)
        {
            this.Host.LogException("Serialize", ex);
        }
        finally
        {
            if (streamWriter != null)
            {
                streamWriter.Close();
            }
        }
    }

    /// <summary>
    /// Replaces CustomSplits only when the file exists and deserializes; if deserializing fails,
    /// the previous CustomSplits stays and the exception is discarded.
    /// </summary>
    private void ReadCustomSessions(string path)
    {
        FileStream fileStream = null;
        try
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<CustomSessionSplit>));
            FileInfo fileInfo = new FileInfo(path);
            if (fileInfo.Exists)
            {
                fileStream = fileInfo.OpenRead();
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTD processing is prohibited and no resolver is set, so the reader does not
                // fetch external entities.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                XmlReader reader = XmlReader.Create(fileStream, settings);
                List<CustomSessionSplit> list = (List<CustomSessionSplit>)xmlSerializer.Deserialize(reader);
                this.CustomSplits = list;
                foreach (CustomSessionSplit current in list)
                {
                    this.Log("Load custom session: {0}", new object[]
					{
						current
					});
                }
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            if (fileStream != null)
            {
                fileStream.Close();
            }
        }
    }

    /// <summary>
    /// The file name combines the template name, session type and session length, so each session
    /// configuration has its own split file. The directory is created first.
    /// </summary>
    internal void LoadTemplate(string name)
    {
        DirectoryInfo directoryInfo = new DirectoryInfo(Core.UserDataDir + string.Format("templates\\TPOChart", new object[0]));
        if (!directoryInfo.Exists)
        {
            directoryInfo.Create();
        }
        this.TemplatePath = Core.UserDataDir + string.Format("templates\\TPOChart\\{0} {1} {2}.xml", new object[]
		{
			name,
			this.SessionType,
			this.SessionLength
		});
        this.ReadCustomSessions(this.TemplatePath);
    }

    public void Log(string format, params object[] args)
    {
        this.Host.log(format, args);
    }

    /// <summary>
    /// Not read or written anywhere in this class.
    /// </summary>
    internal DateTime DaysBackAnchor = DateTime.MinValue;

    /// <summary>
    /// Searched linearly by FindSessionRange; ranges are only added and never removed here.
    /// </summary>
    internal List<TpoSessionManager.SessionRange> SessionRanges = new List<TpoSessionManager.SessionRange>();

    /// <summary>
    /// Required by AddData when UseFixedSessionTimes is false.
    /// </summary>
    internal Bars SourceBars = null;

    internal string TpoChars;

    private string SplitDefinition;

    internal string TemplatePath = "";

    internal bool UseFixedSessionTimes;

    /// <summary>
    /// Split offsets for a full 24 hours from the session start time, built once in the
    /// constructor.
    /// </summary>
    internal SortedList<TimeSpan, int> SessionOffsets;

    internal ValueAreaCalculation ValueAreaMode;

    internal SessionTypeInternal SessionType;

    internal int SessionLength;

    internal TimeSpan SessionStartTime;

    internal TimeSpan SessionEndTime;

    internal double ValueAreaPercent;

    internal int OpenRangeMinutes;

    internal List<TpoSession> TpoSessions;

    internal double TickSize;

    /// <summary>
    /// Null means no custom splits are applied; it is set by ReadCustomSessions.
    /// </summary>
    internal List<CustomSessionSplit> CustomSplits = null;

    internal DateTime ReferenceTime;

    /// <summary>
    /// The last session that received a bar; AddData checks it before scanning TpoSessions.
    /// </summary>
    internal TpoSession CurrentSession = null;

    /// <summary>
    /// Start of the remainder left by a split that covered a session's start; MaxValue means none
    /// is pending.
    /// </summary>
    private DateTime PendingSplitStart = DateTime.MaxValue;

    /// <summary>
    /// Original end of that remainder. Bars after it make AddData build a new session; MaxValue
    /// means no remainder is pending.
    /// </summary>
    private DateTime PendingSplitEnd = DateTime.MaxValue;
}
