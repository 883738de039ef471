#region Using declarations
using System;
using System.Threading;
using NinjaTrader.Data;
using NinjaTrader.Indicator;
using System.Collections.Generic;
#endregion
namespace NinjaTrader.Indicator
{
	public abstract partial class Indicator : IndicatorBase
	{
#region Variables
internal const string LicensedMachineId = "6B3A2A05548B9E16888825B9FAE39442";

/// <summary>
/// Each shared instance is the lock for its type's factory. For types with parameters, it also
/// receives each requested value so the value can be read back in stored form. Each type has its
/// own lock, so different indicator types can be created at the same time.
/// </summary>
private static ADL adlShared;

private static ADX adxShared;

private static ADXR adxrShared;

private static APZ apzShared;

private static Aroon aroonShared;

private static AroonOscillator aroonOscillatorShared;

private static ATR atrShared;

private static BarTimer barTimerShared;

private static Bollinger bollingerShared;

private static BOP bopShared;

private static BuySellPressure buySellPressureShared;

private static BuySellVolume buySellVolumeShared;

private static CandleStickPattern candleStickPatternShared;

private static CCI cciPrototype;

private static ChaikinMoneyFlow chaikinMoneyFlowPrototype;

private static ChaikinOscillator chaikinOscillatorPrototype;

private static ChaikinVolatility chaikinVolatilityPrototype;

private static CMO cmoPrototype;

private static ConstantLines constantLinesPrototype;

private static CurrentDayOHL currentDayOHLShared;

private static CustomPlotSample customPlotSamplePrototype;

private static Darvas darvasPrototype;

private static DEMA demaShared;

private static DM dmPrototype;

private static DMI dmiPrototype;

private static DMIndex dmIndexPrototype;

private static DonchianChannel donchianChannelPrototype;

private static DoubleStochastics doubleStochasticsPrototype;

private static MAEnvelopes maEnvelopesShared;

private static MAMA mamaShared;

private static MAX maxShared;

private static MFI mfiShared;

private static MIN minShared;

private static Momentum momentumShared;

private static NBarsDown nBarsDownTemplate;

private static NBarsUp nBarsUpTemplate;

private static OBV obvShared;

private static ParabolicSAR parabolicSarShared;

private static PFE pfeShared;

private static Pivots pivotsShared;

private static PPO ppoProbe;

private static PriceAlert priceAlertProbe;

private static PriceOscillator priceOscillatorProbe;

private static PriorDayOHLC priorDayOhlcProbe;

private static Range rangeProbe;

private static RangeCounter rangeCounterProbe;

private static RegressionChannel regressionChannelProbe;

private static RIND rindProbe;

private static ROC rocProbe;

private static RSI rsiProbe;

private static RSquared rSquaredProbe;

private static RSS rssProbe;

private static RVI rviProbe;

private static SMA smaProbe;

private static StdDev stdDevProbe;

private static StdError stdErrorShared;

private static Stochastics stochasticsShared;

private static StochasticsFast stochasticsFastShared;

private static StochRSI stochRsiShared;

private static SUM sumShared;

private static Swing swingShared;

private static T3 t3Shared;

private static TEMA temaShared;

private static TickCounter tickCounterShared;

private static TMA tmaShared;

private static TRIX trixShared;

private static TSF tsfShared;

private static TSI tsiShared;

private static UltimateOscillator ultimateOscillatorShared;

private static VMA vmaShared;

private static VOL volShared;

private static VOLMA volmaShared;

private static VolumeCounter volumeCounterShared;

private static VolumeOscillator volumeOscillatorShared;

private static VolumeProfile volumeProfileShared;

private static VolumeUpDown volumeUpDownShared;

private static VolumeZones volumeZonesShared;

private static VROC vrocShared;

private static VWMA vwmaShared;

private static WilliamsR williamsRShared;

private static WMA wmaShared;

private static ZigZag zigZagShared;

private static ZLEMA zlemaShared;

private static CanvasIndicator canvasIndicatorShared;

internal static bool LogToTrace = false;

internal static string LicenseStatusMessage;

private static string DataLogLock;

private static bool IsLicenseValid = false;

private static System.Reflection.MethodInfo LicenseCheckMethod = null;

private static object LicenseCheckTarget = null;

private static System.Reflection.PropertyInfo LicenseNameProperty = null;

private static System.Reflection.PropertyInfo LicenseExpiryProperty = null;

public static string licenseUserName = null;

private static JurikDMX jurikDmxShared;

private static JurikJMA jurikJmaShared;

private static JurikRSX jurikRsxShared;

private static JurikVEL jurikVelShared;

private static WoodiesCCI woodiesCciShared;

private static WoodiesPivots woodiesPivotsShared;
		#endregion

		#region Public methods
/// <summary>
/// Parameterless overloads run on the caller's own Input. The result is cached under that series
/// like any explicit input.
/// </summary>
public ADL ADL()
{
return ADL(base.Input);
}

public ADL ADL(IDataSeries input)
{
// num is reused by both scans and holds no state between them.
int num;
// Lock-free fast path. The cache array is only ever replaced, never changed in place, so it can be
// read without holding the lock. A miss here is not final, because another thread may be adding
// the same instance right now.
if (adlInstances != null)
{
for (num = 0; num < adlInstances.Length; num++)
{
if (adlInstances[num].EqualsInput(input))
{
return adlInstances[num];
}
}
}
// Second lookup, done under a lock on this type's shared instance. Two threads that both missed
// the lock-free scan above would otherwise each build and register an instance for the same input.
// Monitor.Enter throws if adlShared is null, so it must be assigned before the first call.
Monitor.Enter(adlShared);
try
{
// There are no parameters to normalise here. The lock only serialises the rescan and the append.
if (adlInstances != null)
{
for (num = 0; num < adlInstances.Length; num++)
{
if (adlInstances[num].EqualsInput(input))
{
return adlInstances[num];
}
}
}
ADL ADL = new ADL();
// The child inherits the caller's bar requirements, close-of-bar mode and lookback limits. These
// settings are not part of the cache match. Callers with different settings who ask for the same
// input and parameters all get whichever instance was created first.
ADL.BarsRequired = base.BarsRequired;
ADL.CalculateOnBarClose = base.CalculateOnBarClose;
ADL.ForceMaximumBarsLookBack256 = base.ForceMaximumBarsLookBack256;
ADL.MaximumBarsLookBack = base.MaximumBarsLookBack;
ADL.Input = input;
// The instance is registered with the caller and set up before it is published into the cache, so
// a cached instance has always been through SetUp. If SetUp throws, the instance stays in
// Indicators but is not cached, and the next call builds another one.
base.Indicators.Add(ADL);
// SetUp runs while the type's lock is held. Other callers asking for this indicator type wait
// until it finishes, even when their input differs.
ADL.SetUp();
// The cache grows copy-on-write. A fresh array one slot longer is filled first and then published
// with a single reference assignment. The unlocked scans therefore see either the old array or the
// complete new one, never a half-filled slot. Each addition copies every earlier entry, so
// building n instances costs n(n+1)/2 element copies.
ADL[] array = new ADL[(adlInstances != null) ? (adlInstances.Length + 1) : 1];
if (adlInstances != null)
{
adlInstances.CopyTo(array, 0);
}
// The new instance always goes at the end. Existing entries keep their positions, and earlier
// matches keep winning the scan.
array[array.Length - 1] = ADL;
// Publishing must stay the last write. Assigning the array before the new slot is filled would let
// an unlocked reader hit a null entry.
adlInstances = array;
return ADL;
}
finally
{
// The finally block releases the lock on every path: the early return from the rescan, the normal
// return, and an exception from construction or SetUp.
Monitor.Exit(adlShared);
}
}

public ADX ADX(int period)
{
return ADX(base.Input, period);
}

public ADX ADX(IDataSeries input, int period)
{
int num;
if (adxInstances != null)
{
for (num = 0; num < adxInstances.Length; num++)
{
if (adxInstances[num].Period == period && adxInstances[num].EqualsInput(input))
{
return adxInstances[num];
}
}
}
Monitor.Enter(adxShared);
try
{
// The requested period is written into the shared instance and read back. The rescan and the new
// instance then use the period as the property stores it, not as it was passed. The lock stops
// other callers from overwriting the shared value in between.
adxShared.Period = period;
period = adxShared.Period;
if (adxInstances != null)
{
for (num = 0; num < adxInstances.Length; num++)
{
if (adxInstances[num].Period == period && adxInstances[num].EqualsInput(input))
{
return adxInstances[num];
}
}
}
ADX ADX = new ADX();
ADX.BarsRequired = base.BarsRequired;
ADX.CalculateOnBarClose = base.CalculateOnBarClose;
ADX.ForceMaximumBarsLookBack256 = base.ForceMaximumBarsLookBack256;
ADX.MaximumBarsLookBack = base.MaximumBarsLookBack;
ADX.Input = input;
ADX.Period = period;
base.Indicators.Add(ADX);
ADX.SetUp();
// When the cache is still null, the first instance starts a one-element array.
ADX[] array = new ADX[(adxInstances != null) ? (adxInstances.Length + 1) : 1];
if (adxInstances != null)
{
adxInstances.CopyTo(array, 0);
}
array[array.Length - 1] = ADX;
adxInstances = array;
return ADX;
}
finally
{
Monitor.Exit(adxShared);
}
}

public ADXR ADXR(int interval, int period)
{
return ADXR(base.Input, interval, period);
}

public ADXR ADXR(IDataSeries input, int interval, int period)
{
int num;
if (adxrInstances != null)
{
for (num = 0; num < adxrInstances.Length; num++)
{
if (adxrInstances[num].Interval == interval && adxrInstances[num].Period == period && adxrInstances[num].EqualsInput(input))
{
return adxrInstances[num];
}
}
}
Monitor.Enter(adxrShared);
try
{
// Both parameters are normalised through the shared instance in turn. The rescan compares against
// the stored forms of both values.
adxrShared.Interval = interval;
interval = adxrShared.Interval;
adxrShared.Period = period;
period = adxrShared.Period;
if (adxrInstances != null)
{
for (num = 0; num < adxrInstances.Length; num++)
{
if (adxrInstances[num].Interval == interval && adxrInstances[num].Period == period && adxrInstances[num].EqualsInput(input))
{
return adxrInstances[num];
}
}
}
ADXR ADXR = new ADXR();
ADXR.BarsRequired = base.BarsRequired;
ADXR.CalculateOnBarClose = base.CalculateOnBarClose;
ADXR.ForceMaximumBarsLookBack256 = base.ForceMaximumBarsLookBack256;
ADXR.MaximumBarsLookBack = base.MaximumBarsLookBack;
ADXR.Input = input;
ADXR.Interval = interval;
ADXR.Period = period;
base.Indicators.Add(ADXR);
ADXR.SetUp();
ADXR[] array = new ADXR[(adxrInstances != null) ? (adxrInstances.Length + 1) : 1];
if (adxrInstances != null)
{
adxrInstances.CopyTo(array, 0);
}
array[array.Length - 1] = ADXR;
adxrInstances = array;
return ADXR;
}
finally
{
Monitor.Exit(adxrShared);
}
}

public APZ APZ(double bandPct, int period)
{
return APZ(base.Input, bandPct, period);
}

public APZ APZ(IDataSeries input, double bandPct, int period)
{
int num;
if (apzInstances != null)
{
for (num = 0; num < apzInstances.Length; num++)
{
// The tolerance is double.Epsilon, the smallest positive double, so this is effectively exact
// equality. For example, 0.1 + 0.2 and 0.3 differ by about 5.6e-17, so they produce two separate
// instances.
if (Math.Abs(apzInstances[num].BandPct - bandPct) <= double.Epsilon && apzInstances[num].Period == period && apzInstances[num].EqualsInput(input))
{
return apzInstances[num];
}
}
}
Monitor.Enter(apzShared);
try
{
// BandPct goes through the same round trip as the integers, so the double compared below is the
// stored value.
apzShared.BandPct = bandPct;
bandPct = apzShared.BandPct;
apzShared.Period = period;
period = apzShared.Period;
if (apzInstances != null)
{
for (num = 0; num < apzInstances.Length; num++)
{
if (Math.Abs(apzInstances[num].BandPct - bandPct) <= double.Epsilon && apzInstances[num].Period == period && apzInstances[num].EqualsInput(input))
{
return apzInstances[num];
}
}
}
APZ APZ = new APZ();
APZ.BarsRequired = base.BarsRequired;
APZ.CalculateOnBarClose = base.CalculateOnBarClose;
APZ.ForceMaximumBarsLookBack256 = base.ForceMaximumBarsLookBack256;
APZ.MaximumBarsLookBack = base.MaximumBarsLookBack;
APZ.Input = input;
APZ.BandPct = bandPct;
APZ.Period = period;
base.Indicators.Add(APZ);
APZ.SetUp();
APZ[] array = new APZ[(apzInstances != null) ? (apzInstances.Length + 1) : 1];
if (apzInstances != null)
{
apzInstances.CopyTo(array, 0);
}
array[array.Length - 1] = APZ;
apzInstances = array;
return APZ;
}
finally
{
Monitor.Exit(apzShared);
}
}

public Aroon Aroon(int period)
{
return Aroon(base.Input, period);
}

public Aroon Aroon(IDataSeries input, int period)
{
int num;
if (aroonInstances != null)
{
for (num = 0; num < aroonInstances.Length; num++)
{
if (aroonInstances[num].Period == period && aroonInstances[num].EqualsInput(input))
{
return aroonInstances[num];
}
}
}
Monitor.Enter(aroonShared);
try
{
aroonShared.Period = period;
period = aroonShared.Period;
if (aroonInstances != null)
{
for (num = 0; num < aroonInstances.Length; num++)
{
if (aroonInstances[num].Period == period && aroonInstances[num].EqualsInput(input))
{
return aroonInstances[num];
}
}
}
Aroon Aroon = new Aroon();
Aroon.BarsRequired = base.BarsRequired;
Aroon.CalculateOnBarClose = base.CalculateOnBarClose;
Aroon.ForceMaximumBarsLookBack256 = base.ForceMaximumBarsLookBack256;
Aroon.MaximumBarsLookBack = base.MaximumBarsLookBack;
Aroon.Input = input;
Aroon.Period = period;
base.Indicators.Add(Aroon);
Aroon.SetUp();
Aroon[] array = new Aroon[(aroonInstances != null) ? (aroonInstances.Length + 1) : 1];
if (aroonInstances != null)
{
aroonInstances.CopyTo(array, 0);
}
array[array.Length - 1] = Aroon;
aroonInstances = array;
return Aroon;
}
finally
{
Monitor.Exit(aroonShared);
}
}

public AroonOscillator AroonOscillator(int period)
{
return AroonOscillator(base.Input, period);
}

public AroonOscillator AroonOscillator(IDataSeries input, int period)
{
int num;
if (aroonOscillatorInstances != null)
{
for (num = 0; num < aroonOscillatorInstances.Length; num++)
{
if (aroonOscillatorInstances[num].Period == period && aroonOscillatorInstances[num].EqualsInput(input))
{
return aroonOscillatorInstances[num];
}
}
}
Monitor.Enter(aroonOscillatorShared);
try
{
aroonOscillatorShared.Period = period;
period = aroonOscillatorShared.Period;
if (aroonOscillatorInstances != null)
{
for (num = 0; num < aroonOscillatorInstances.Length; num++)
{
if (aroonOscillatorInstances[num].Period == period && aroonOscillatorInstances[num].EqualsInput(input))
{
return aroonOscillatorInstances[num];
}
}
}
AroonOscillator AroonOscillator = new AroonOscillator();
AroonOscillator.BarsRequired = base.BarsRequired;
AroonOscillator.CalculateOnBarClose = base.CalculateOnBarClose;
AroonOscillator.ForceMaximumBarsLookBack256 = base.ForceMaximumBarsLookBack256;
AroonOscillator.MaximumBarsLookBack = base.MaximumBarsLookBack;
AroonOscillator.Input = input;
AroonOscillator.Period = period;
base.Indicators.Add(AroonOscillator);
AroonOscillator.SetUp();
AroonOscillator[] array = new AroonOscillator[(aroonOscillatorInstances != null) ? (aroonOscillatorInstances.Length + 1) : 1];
if (aroonOscillatorInstances != null)
{
aroonOscillatorInstances.CopyTo(array, 0);
}
array[array.Length - 1] = AroonOscillator;
aroonOscillatorInstances = array;
return AroonOscillator;
}
finally
{
Monitor.Exit(aroonOscillatorShared);
}
}

public ATR ATR(int period)
{
return ATR(base.Input, period);
}

public ATR ATR(IDataSeries input, int period)
{
int num;
if (atrInstances != null)
{
for (num = 0; num < atrInstances.Length; num++)
{
if (atrInstances[num].Period == period && atrInstances[num].EqualsInput(input))
{
return atrInstances[num];
}
}
}
Monitor.Enter(atrShared);
try
{
atrShared.Period = period;
period = atrShared.Period;
if (atrInstances != null)
{
for (num = 0; num < atrInstances.Length; num++)
{
if (atrInstances[num].Period == period && atrInstances[num].EqualsInput(input))
{
return atrInstances[num];
}
}
}
ATR ATR = new ATR();
ATR.BarsRequired = base.BarsRequired;
ATR.CalculateOnBarClose = base.CalculateOnBarClose;
ATR.ForceMaximumBarsLookBack256 = base.ForceMaximumBarsLookBack256;
ATR.MaximumBarsLookBack = base.MaximumBarsLookBack;
ATR.Input = input;
ATR.Period = period;
base.Indicators.Add(ATR);
ATR.SetUp();
ATR[] array = new ATR[(atrInstances != null) ? (atrInstances.Length + 1) : 1];
if (atrInstances != null)
{
atrInstances.CopyTo(array, 0);
}
array[array.Length - 1] = ATR;
atrInstances = array;
return ATR;
}
finally
{
Monitor.Exit(atrShared);
}
}

public BarTimer BarTimer()
{
return BarTimer(base.Input);
}

public BarTimer BarTimer(IDataSeries input)
{
int num;
if (barTimerInstances != null)
{
for (num = 0; num < barTimerInstances.Length; num++)
{
if (barTimerInstances[num].EqualsInput(input))
{
return barTimerInstances[num];
}
}
}
Monitor.Enter(barTimerShared);
try
{
if (barTimerInstances != null)
{
for (num = 0; num < barTimerInstances.Length; num++)
{
if (barTimerInstances[num].EqualsInput(input))
{
return barTimerInstances[num];
}
}
}
BarTimer BarTimer = new BarTimer();
BarTimer.BarsRequired = base.BarsRequired;
BarTimer.CalculateOnBarClose = base.CalculateOnBarClose;
BarTimer.ForceMaximumBarsLookBack256 = base.ForceMaximumBarsLookBack256;
BarTimer.MaximumBarsLookBack = base.MaximumBarsLookBack;
BarTimer.Input = input;
base.Indicators.Add(BarTimer);
BarTimer.SetUp();
BarTimer[] array = new BarTimer[(barTimerInstances != null) ? (barTimerInstances.Length + 1) : 1];
if (barTimerInstances != null)
{
barTimerInstances.CopyTo(array, 0);
}
array[array.Length - 1] = BarTimer;
barTimerInstances = array;
return BarTimer;
}
finally
{
Monitor.Exit(barTimerShared);
}
}

public Bollinger Bollinger(double numStdDev, int period)
{
return Bollinger(base.Input, numStdDev, period);
}

public Bollinger Bollinger(IDataSeries input, double numStdDev, int period)
{
int num;
if (bollingerInstances != null)
{
for (num = 0; num < bollingerInstances.Length; num++)
{
if (Math.Abs(bollingerInstances[num].NumStdDev - numStdDev) <= double.Epsilon && bollingerInstances[num].Period == period && bollingerInstances[num].EqualsInput(input))
{
return bollingerInstances[num];
}
}
}
Monitor.Enter(bollingerShared);
try
{
// NumStdDev is read back before the comparison, so the double.Epsilon test runs on the stored
// value rather than on the argument.
bollingerShared.NumStdDev = numStdDev;
numStdDev = bollingerShared.NumStdDev;
bollingerShared.Period = period;
period = bollingerShared.Period;
if (bollingerInstances != null)
{
for (num = 0; num < bollingerInstances.Length; num++)
{
if (Math.Abs(bollingerInstances[num].NumStdDev - numStdDev) <= double.Epsilon && bollingerInstances[num].Period == period && bollingerInstances[num].EqualsInput(input))
{
return bollingerInstances[num];
}
}
}
Bollinger Bollinger = new Bollinger();
Bollinger.BarsRequired = base.BarsRequired;
Bollinger.CalculateOnBarClose = base.CalculateOnBarClose;
Bollinger.ForceMaximumBarsLookBack256 = base.ForceMaximumBarsLookBack256;
Bollinger.MaximumBarsLookBack = base.MaximumBarsLookBack;
Bollinger.Input = input;
Bollinger.NumStdDev = numStdDev;
Bollinger.Period = period;
base.Indicators.Add(Bollinger);
Bollinger.SetUp();
Bollinger[] array = new Bollinger[(bollingerInstances != null) ? (bollingerInstances.Length + 1) : 1];
if (bollingerInstances != null)
{
bollingerInstances.CopyTo(array, 0);
}
array[array.Length - 1] = Bollinger;
bollingerInstances = array;
return Bollinger;
}
finally
{
Monitor.Exit(bollingerShared);
}
}

public BOP BOP(int smooth)
{
return BOP(base.Input, smooth);
}

public BOP BOP(IDataSeries input, int smooth)
{
int num;
if (bopInstances != null)
{
for (num = 0; num < bopInstances.Length; num++)
{
if (bopInstances[num].Smooth == smooth && bopInstances[num].EqualsInput(input))
{
return bopInstances[num];
}
}
}
Monitor.Enter(bopShared);
try
{
bopShared.Smooth = smooth;
smooth = bopShared.Smooth;
if (bopInstances != null)
{
for (num = 0; num < bopInstances.Length; num++)
{
if (bopInstances[num].Smooth == smooth && bopInstances[num].EqualsInput(input))
{
return bopInstances[num];
}
}
}
BOP BOP = new BOP();
BOP.BarsRequired = base.BarsRequired;
BOP.CalculateOnBarClose = base.CalculateOnBarClose;
BOP.ForceMaximumBarsLookBack256 = base.ForceMaximumBarsLookBack256;
BOP.MaximumBarsLookBack = base.MaximumBarsLookBack;
BOP.Input = input;
BOP.Smooth = smooth;
base.Indicators.Add(BOP);
BOP.SetUp();
BOP[] array = new BOP[(bopInstances != null) ? (bopInstances.Length + 1) : 1];
if (bopInstances != null)
{
bopInstances.CopyTo(array, 0);
}
array[array.Length - 1] = BOP;
bopInstances = array;
return BOP;
}
finally
{
Monitor.Exit(bopShared);
}
}

public BuySellPressure BuySellPressure()
{
return BuySellPressure(base.Input);
}

public BuySellPressure BuySellPressure(IDataSeries input)
{
int num;
if (buySellPressureInstances != null)
{
for (num = 0; num < buySellPressureInstances.Length; num++)
{
if (buySellPressureInstances[num].EqualsInput(input))
{
return buySellPressureInstances[num];
}
}
}
Monitor.Enter(buySellPressureShared);
try
{
if (buySellPressureInstances != null)
{
for (num = 0; num < buySellPressureInstances.Length; num++)
{
if (buySellPressureInstances[num].EqualsInput(input))
{
return buySellPressureInstances[num];
}
}
}
BuySellPressure BuySellPressure = new BuySellPressure();
BuySellPressure.BarsRequired = base.BarsRequired;
BuySellPressure.CalculateOnBarClose = base.CalculateOnBarClose;
BuySellPressure.ForceMaximumBarsLookBack256 = base.ForceMaximumBarsLookBack256;
BuySellPressure.MaximumBarsLookBack = base.MaximumBarsLookBack;
BuySellPressure.Input = input;
base.Indicators.Add(BuySellPressure);
BuySellPressure.SetUp();
BuySellPressure[] array = new BuySellPressure[(buySellPressureInstances != null) ? (buySellPressureInstances.Length + 1) : 1];
if (buySellPressureInstances != null)
{
buySellPressureInstances.CopyTo(array, 0);
}
array[array.Length - 1] = BuySellPressure;
buySellPressureInstances = array;
return BuySellPressure;
}
finally
{
Monitor.Exit(buySellPressureShared);
}
}

public BuySellVolume BuySellVolume()
{
return BuySellVolume(base.Input);
}

public BuySellVolume BuySellVolume(IDataSeries input)
{
int num;
if (buySellVolumeInstances != null)
{
for (num = 0; num < buySellVolumeInstances.Length; num++)
{
if (buySellVolumeInstances[num].EqualsInput(input))
{
return buySellVolumeInstances[num];
}
}
}
Monitor.Enter(buySellVolumeShared);
try
{
if (buySellVolumeInstances != null)
{
for (num = 0; num < buySellVolumeInstances.Length; num++)
{
if (buySellVolumeInstances[num].EqualsInput(input))
{
return buySellVolumeInstances[num];
}
}
}
BuySellVolume BuySellVolume = new BuySellVolume();
BuySellVolume.BarsRequired = base.BarsRequired;
BuySellVolume.CalculateOnBarClose = base.CalculateOnBarClose;
BuySellVolume.ForceMaximumBarsLookBack256 = base.ForceMaximumBarsLookBack256;
BuySellVolume.MaximumBarsLookBack = base.MaximumBarsLookBack;
BuySellVolume.Input = input;
base.Indicators.Add(BuySellVolume);
BuySellVolume.SetUp();
BuySellVolume[] array = new BuySellVolume[(buySellVolumeInstances != null) ? (buySellVolumeInstances.Length + 1) : 1];
if (buySellVolumeInstances != null)
{
buySellVolumeInstances.CopyTo(array, 0);
}
array[array.Length - 1] = BuySellVolume;
buySellVolumeInstances = array;
return BuySellVolume;
}
finally
{
Monitor.Exit(buySellVolumeShared);
}
}

public CandleStickPattern CandleStickPattern(ChartPattern pattern, int trendStrength)
{
return CandleStickPattern(base.Input, pattern, trendStrength);
}

public CandleStickPattern CandleStickPattern(IDataSeries input, ChartPattern pattern, int trendStrength)
{
int num;
if (candleStickPatternInstances != null)
{
for (num = 0; num < candleStickPatternInstances.Length; num++)
{
// An instance matches only if the pattern, the trend strength and the input series all agree. Any
// difference creates a new instance.
if (candleStickPatternInstances[num].Pattern == pattern && candleStickPatternInstances[num].TrendStrength == trendStrength && candleStickPatternInstances[num].EqualsInput(input))
{
return candleStickPatternInstances[num];
}
}
}
Monitor.Enter(candleStickPatternShared);
try
{
// The enum pattern is normalised the same way as the integer, and both must match along with the
// input to reuse an instance.
candleStickPatternShared.Pattern = pattern;
pattern = candleStickPatternShared.Pattern;
candleStickPatternShared.TrendStrength = trendStrength;
trendStrength = candleStickPatternShared.TrendStrength;
if (candleStickPatternInstances != null)
{
for (num = 0; num < candleStickPatternInstances.Length; num++)
{
if (candleStickPatternInstances[num].Pattern == pattern && candleStickPatternInstances[num].TrendStrength == trendStrength && candleStickPatternInstances[num].EqualsInput(input))
{
return candleStickPatternInstances[num];
}
}
}
CandleStickPattern CandleStickPattern = new CandleStickPattern();
CandleStickPattern.BarsRequired = base.BarsRequired;
CandleStickPattern.CalculateOnBarClose = base.CalculateOnBarClose;
CandleStickPattern.ForceMaximumBarsLookBack256 = base.ForceMaximumBarsLookBack256;
CandleStickPattern.MaximumBarsLookBack = base.MaximumBarsLookBack;
CandleStickPattern.Input = input;
CandleStickPattern.Pattern = pattern;
CandleStickPattern.TrendStrength = trendStrength;
base.Indicators.Add(CandleStickPattern);
CandleStickPattern.SetUp();
CandleStickPattern[] array = new CandleStickPattern[(candleStickPatternInstances != null) ? (candleStickPatternInstances.Length + 1) : 1];
if (candleStickPatternInstances != null)
{
candleStickPatternInstances.CopyTo(array, 0);
}
array[array.Length - 1] = CandleStickPattern;
candleStickPatternInstances = array;
return CandleStickPattern;
}
finally
{
Monitor.Exit(candleStickPatternShared);
}
}

/// <summary>
/// Runs on the caller's Input, so repeated calls with the same period reuse one instance.
/// </summary>
public CCI CCI(int period)
{
return CCI(base.Input, period);
}
		#endregion
	}
}
