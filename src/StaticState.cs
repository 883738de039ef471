/*
 * Process-wide static slots, one per value kind, covering NinjaTrader data, chart, order and
 * TPO-chart types plus runtime handles. Nothing here initializes them, so each holds its type's
 * default until some code assigns it. Because they are static, every instance that touches them
 * shares the same values, with no locking.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Indicator;
using NinjaTrader.Strategy;

internal class StaticState
	{
		/// <summary>
		/// Stays null until assigned, so reading or indexing it before then throws
		/// NullReferenceException.
		/// </summary>
		internal static Dictionary<string, int> StringIndexes;

		/// <summary>
		/// Starts at DateTime.MinValue.
		/// </summary>
		internal static DateTime DateValue;

		internal static PeriodType PeriodKind;

		internal static MaximumBarsLookBack BarsLookBack;

		internal static ChartPattern PatternKind;

		internal static Color ColorValue;

		internal static PivotRange PivotRangeKind;

		internal static HLCCalculationMode HlcMode;

		internal static DeviationType DeviationKind;

		internal static PerformanceUnit PerformanceUnitKind;

		internal static decimal Tolerance;

		internal static UITypeEditorEditStyle EditorStyle;

		internal static MarketPosition CurrentPosition;

		internal static FinalStrategy.EEntryOrderType EntryOrderKind;

		internal static OrderAction LastOrderAction;

		internal static OrderState LastOrderState;

		internal static OrderType LastOrderType;

		internal static TimeInForce LastTimeInForce;

		internal static ErrorCode LastErrorCode;

		internal static PlotObjects.ClipMode ClipBehavior;

		internal static RectangleF ClipBounds;

		internal static TimeSpan SessionDuration;

		internal static TPOChart2.TPOChartSchema ChartSchema;

		internal static TPOChart2.ShowVolumeHistogramMode VolumeHistogramVisibility;

		internal static TPOChart2.CurrentProfileDisplayMode ProfileDisplayMode;

		internal static TPOChart2.ValueAreaDisplay ValueAreaDisplayKind;

		internal static TPOChart2.ShowTPOOpenPrice OpenPriceVisibility;

		/// <summary>
		/// Defaults to value 0, which is SessionType.Minute; likewise ValueAreaMethod starts as TPO
		/// and LetterColorScheme as EachLetterDifferentColor.
		/// </summary>
		internal static NinjaTrader.Indicator.SessionType SessionKind;

		internal static NinjaTrader.Indicator.ValueAreaCalculation ValueAreaMethod;

		internal static TPOChart2.VolumeHistogramColorMode VolumeColorMode;

		internal static NinjaTrader.Indicator.LettersColorSchema LetterColorScheme;

		internal static TPOChart2.ColoredBars BarColoring;

		internal static TPOChart2.MPDataType ProfileDataKind;

		internal static SettingOption Option;

		internal static IntPtr NativeHandle;

		internal static RuntimeTypeHandle TypeHandle;

		internal static RuntimeFieldHandle FieldHandle;
	}
