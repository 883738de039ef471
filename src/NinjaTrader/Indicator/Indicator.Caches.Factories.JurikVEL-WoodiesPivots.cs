/*
 * Finds or builds child indicators for a host indicator, so that asking twice for the same
 * indicator type, parameters and input series returns one shared object instead of computing the
 * series again. A static constructor creates one shared instance per indicator type. Each factory
 * method first passes its arguments through that instance's properties while holding a lock on it,
 * so later comparisons use the values as the property stores them. It then scans the host's own
 * array of children for a match and, when none is found, builds and configures a new child,
 * appends it to that array and to the host's Indicators collection, and returns it. Only the
 * JurikVEL, WoodiesCCI and WoodiesPivots factories appear here, and they follow that same
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace NinjaTrader.Indicator
{
    #region Using declarations
    using NinjaTrader.Data;
    #endregion

    public abstract partial class Indicator : IndicatorBase
    {
        /// <summary>
        /// Each array holds the children of one type that this host has already built. It starts
        /// null and is replaced by a copy one element longer each time a factory method adds a
        /// child, so a lookup is a linear scan in creation order.
        /// </summary>
        private ADL[] adlInstances;
        private ADX[] adxInstances;
        private ADXR[] adxrInstances;
        private APZ[] apzInstances;
        private Aroon[] aroonInstances;
        private AroonOscillator[] aroonOscillatorInstances;
        private ATR[] atrInstances;
        private BarTimer[] barTimerInstances;
        private Bollinger[] bollingerInstances;
        private BOP[] bopInstances;
        private BuySellPressure[] buySellPressureInstances;
        private BuySellVolume[] buySellVolumeInstances;
        private CandleStickPattern[] candleStickPatternInstances;
        private CCI[] cciInstances;
        private ChaikinMoneyFlow[] chaikinMoneyFlowInstances;
        private ChaikinOscillator[] chaikinOscillatorInstances;
        private ChaikinVolatility[] chaikinVolatilityInstances;
        private CMO[] cmoInstances;
        private ConstantLines[] constantLinesInstances;
        private CurrentDayOHL[] currentDayOhlInstances;
        private CustomPlotSample[] customPlotSampleInstances;
        private Darvas[] darvasInstances;
        private DEMA[] demaInstances;
        private DM[] dmInstances;
        private DMI[] dmiInstances;
        private DMIndex[] dmIndexInstances;
        private DonchianChannel[] donchianChannelInstances;
        private DoubleStochastics[] doubleStochasticsInstances;
        private MAEnvelopes[] maEnvelopesInstances;
        private MAMA[] mamaInstances;
        private MAX[] maxInstances;
        private MFI[] mfiInstances;
        private MIN[] minInstances;
        private Momentum[] momentumInstances;
        private NBarsDown[] nBarsDownInstances;
        private NBarsUp[] nBarsUpInstances;
        private OBV[] obvInstances;
        private ParabolicSAR[] parabolicSarInstances;
        private PFE[] pfeInstances;
        private Pivots[] pivotsInstances;
        private PPO[] ppoInstances;
        private PriceAlert[] priceAlertInstances;
        private PriceOscillator[] priceOscillatorInstances;
        private PriorDayOHLC[] priorDayOhlcInstances;
        private Range[] rangeInstances;
        private RangeCounter[] rangeCounterInstances;
        private RegressionChannel[] regressionChannelInstances;
        private RIND[] rindInstances;
        private ROC[] rocInstances;
        private RSI[] rsiInstances;
        private RSquared[] rSquaredInstances;
        private RSS[] rssInstances;
        private RVI[] rviInstances;
        private SMA[] smaInstances;
        private StdDev[] stdDevInstances;
        /// <summary>
        /// From here the arrays carry a Cache suffix, but they are declared the same way as the
        /// Instances arrays above.
        /// </summary>
        private StdError[] stdErrorCache;
        private Stochastics[] stochasticsCache;
        private StochasticsFast[] stochasticsFastCache;
        private StochRSI[] stochRsiCache;
        private SUM[] sumCache;
        private Swing[] swingCache;
        private T3[] t3Cache;
        private TEMA[] temaCache;
        private TickCounter[] tickCounterCache;
        private TMA[] tmaCache;
        private TRIX[] trixCache;
        private TSF[] tsfCache;
        private TSI[] tsiCache;
        private UltimateOscillator[] ultimateOscillatorCache;
        private VMA[] vmaInstances;
        private VOL[] volInstances;
        private VOLMA[] volmaInstances;
        private VolumeCounter[] volumeCounterInstances;
        private VolumeOscillator[] volumeOscillatorInstances;
        private VolumeProfile[] volumeProfileInstances;
        private VolumeUpDown[] volumeUpDownInstances;
        private VolumeZones[] volumeZonesInstances;
        private VROC[] vrocInstances;
        private VWMA[] vwmaInstances;
        private WilliamsR[] williamsRInstances;
        private WMA[] wmaInstances;
        private ZigZag[] zigZagInstances;
        private ZLEMA[] zlemaInstances;
        private CanvasIndicator[] canvasIndicatorInstances;
        private Final.Logger logger;
        internal double debugValue;
        private bool isBusy;
        private MethodInfo cachedMethodInfo;
        private object cachedObject;
        private PropertyInfo sourceProperty;
        private PropertyInfo targetProperty;
        private string debugFilePrefix = "C:\\LORVEVEX\\";
        private Dictionary<double, double> debugWrittenValues = new Dictionary<double, double>();
        private Dictionary<double, Dictionary<DateTime, double>> debugSeries = new Dictionary<double, Dictionary<DateTime, double>>();
        private bool isUpdating;
        private bool isDirty;
        private string lastLicenseMessage = "";
        private bool isEnabled = true;
        /// <summary>
        /// These are the arrays that the factory methods below search and extend. Unlike the shared
        /// instances, they belong to one host and are read and written without a lock.
        /// </summary>
        private JurikDMX[] jurikDmxInstances;
        private JurikJMA[] jurikJmaInstances;
        private JurikRSX[] jurikRsxInstances;
        private JurikVEL[] jurikVelInstances;
        private WoodiesCCI[] woodiesCciInstances;
        private WoodiesPivots[] woodiesPivotsInstances;

        /// <summary>
        /// Runs once, before the first use of Indicator, and creates one instance per indicator
        /// type. Those instances are shared by every host, which is why each factory method locks
        /// the one it writes parameters into.
        /// </summary>
        static Indicator()
        {
            adlShared = new ADL();
            adxShared = new ADX();
            adxrShared = new ADXR();
            apzShared = new APZ();
            aroonShared = new Aroon();
            aroonOscillatorShared = new AroonOscillator();
            atrShared = new ATR();
            barTimerShared = new BarTimer();
            bollingerShared = new Bollinger();
            bopShared = new BOP();
            buySellPressureShared = new BuySellPressure();
            buySellVolumeShared = new BuySellVolume();
            candleStickPatternShared = new CandleStickPattern();
            // The Prototype, Template and Probe names that start here are assigned one new
            // instance each, in the same way as the Shared ones.
            cciPrototype = new CCI();
            chaikinMoneyFlowPrototype = new ChaikinMoneyFlow();
            chaikinOscillatorPrototype = new ChaikinOscillator();
            chaikinVolatilityPrototype = new ChaikinVolatility();
            cmoPrototype = new CMO();
            constantLinesPrototype = new ConstantLines();
            currentDayOHLShared = new CurrentDayOHL();
            customPlotSamplePrototype = new CustomPlotSample();
            darvasPrototype = new Darvas();
            demaShared = new DEMA();
            dmPrototype = new DM();
            dmiPrototype = new DMI();
            dmIndexPrototype = new DMIndex();
            donchianChannelPrototype = new DonchianChannel();
            doubleStochasticsPrototype = new DoubleStochastics();
            easeOfMovementShared = new EaseOfMovement();
            emaShared = new EMA();
            fisherTransformShared = new FisherTransform();
            foscShared = new FOSC();
            heikenAshiShared = new HeikenAshi();
            hmaShared = new HMA();
            kamaShared = new KAMA();
            keltnerChannelShared = new KeltnerChannel();
            keyReversalDownShared = new KeyReversalDown();
            keyReversalUpShared = new KeyReversalUp();
            linRegShared = new LinReg();
            linRegInterceptShared = new LinRegIntercept();
            linRegSlopeShared = new LinRegSlope();
            macdShared = new MACD();
            maEnvelopesShared = new MAEnvelopes();
            mamaShared = new MAMA();
            maxShared = new MAX();
            mfiShared = new MFI();
            minShared = new MIN();
            momentumShared = new Momentum();
            nBarsDownTemplate = new NBarsDown();
            nBarsUpTemplate = new NBarsUp();
            obvShared = new OBV();
            parabolicSarShared = new ParabolicSAR();
            pfeShared = new PFE();
            pivotsShared = new Pivots();
            ppoProbe = new PPO();
            priceAlertProbe = new PriceAlert();
            priceOscillatorProbe = new PriceOscillator();
            priorDayOhlcProbe = new PriorDayOHLC();
            rangeProbe = new Range();
            rangeCounterProbe = new RangeCounter();
            regressionChannelProbe = new RegressionChannel();
            rindProbe = new RIND();
            rocProbe = new ROC();
            rsiProbe = new RSI();
            rSquaredProbe = new RSquared();
            rssProbe = new RSS();
            rviProbe = new RVI();
            smaProbe = new SMA();
            stdDevProbe = new StdDev();
            stdErrorShared = new StdError();
            stochasticsShared = new Stochastics();
            stochasticsFastShared = new StochasticsFast();
            stochRsiShared = new StochRSI();
            sumShared = new SUM();
            swingShared = new Swing();
            t3Shared = new T3();
            temaShared = new TEMA();
            tickCounterShared = new TickCounter();
            tmaShared = new TMA();
            trixShared = new TRIX();
            tsfShared = new TSF();
            tsiShared = new TSI();
            ultimateOscillatorShared = new UltimateOscillator();
            vmaShared = new VMA();
            volShared = new VOL();
            volmaShared = new VOLMA();
            volumeCounterShared = new VolumeCounter();
            volumeOscillatorShared = new VolumeOscillator();
            volumeProfileShared = new VolumeProfile();
            volumeUpDownShared = new VolumeUpDown();
            volumeZonesShared = new VolumeZones();
            vrocShared = new VROC();
            vwmaShared = new VWMA();
            williamsRShared = new WilliamsR();
            wmaShared = new WMA();
            zigZagShared = new ZigZag();
            zlemaShared = new ZLEMA();
            canvasIndicatorShared = new CanvasIndicator();
            // Trace starts off and the data log gets its lock. License state starts out invalid,
            // with no check method or target bound.
            LogToTrace = false;
            LicenseStatusMessage = "NinjaTrader";
            DataLogLock = "lock";
            IsLicenseValid = false;
            LicenseCheckMethod = null;
            LicenseCheckTarget = null;
            licenseUserName = "";
            // These shared instances are the scratch objects that JurikVEL, GetWoodiesCciForInput
            // and WoodiesPivots lock and write their arguments into before they search.
            jurikDmxShared = new JurikDMX();
            jurikJmaShared = new JurikJMA();
            jurikRsxShared = new JurikRSX();
            jurikVelShared = new JurikVEL();
            woodiesCciShared = new WoodiesCCI();
            woodiesPivotsShared = new WoodiesPivots();
        }

        /// <summary>
        /// Returns the host's JurikVEL child for this input and depth, creating it on the first
        /// request. A second call with an equal depth and an input that passes EqualsInput returns
        /// the same object.
        /// </summary>
        public JurikVEL JurikVEL(IDataSeries input, int depth)
        {
            // The shared instance is static and visible to every host, so the lock keeps a write
            // from one thread from landing between another thread's write and its read-back.
            lock (jurikVelShared)
            {
                // Writing the argument and then reading it back makes depth equal to whatever the
                // Depth property holds after assignment. The comparison below then matches the
                // value a child stores when given the same argument.
                jurikVelShared.Depth = depth;
                depth = jurikVelShared.Depth;
            }

            // Both the depth and the input must match. The first matching entry wins, and a null
            // array (no child built yet) goes straight to creation.
            if (jurikVelInstances != null)
                for (int idx = 0; idx < jurikVelInstances.Length; idx++)
                    if (jurikVelInstances[idx].Depth == depth && jurikVelInstances[idx].EqualsInput(input))
                        return jurikVelInstances[idx];

            // SetUp runs before CalculateOnBarClose, Input and Depth are assigned. The child
            // inherits the host's CalculateOnBarClose setting.
            JurikVEL indicator = new JurikVEL();
            indicator.SetUp();
            indicator.CalculateOnBarClose = CalculateOnBarClose;
            indicator.Input = input;
            indicator.Depth = depth;

            // Grows the array by exactly one slot. With three cached children, tmp has length 4,
            // indexes 0 to 2 are copied and the new child goes to index 3. A null array gives a
            // one-element array.
            JurikVEL[] tmp = new JurikVEL[jurikVelInstances == null ? 1 : jurikVelInstances.Length + 1];
            if (jurikVelInstances != null)
                jurikVelInstances.CopyTo(tmp, 0);
            tmp[tmp.Length - 1] = indicator;
            jurikVelInstances = tmp;
            // Adding the child to the host's Indicators collection as well as to the type's array
            // keeps the two in step. Each child added here is also in that collection.
            Indicators.Add(indicator);
            return indicator;
        }

        /// <summary>
        /// Uses the host's own Input as the data series. All other work is passed through to
        /// GetWoodiesCciForInput.
        /// </summary>
        public WoodiesCCI GetWoodiesCci(int chopIndicatorWidth, int neutralBars, int period, int periodEma, int periodLinReg, int periodTurbo, int sideWinderLimit0, int sideWinderLimit1, int sideWinderWidth)
        {
            return GetWoodiesCciForInput(Input, chopIndicatorWidth, neutralBars, period, periodEma, periodLinReg, periodTurbo, sideWinderLimit0, sideWinderLimit1, sideWinderWidth);
        }

        /// <summary>
        /// Same find-or-create sequence as JurikVEL, but with nine integer parameters. Each one
        /// goes through the shared instance, and each one takes part in the match.
        /// </summary>
        public WoodiesCCI GetWoodiesCciForInput(IDataSeries input, int chopIndicatorWidth, int neutralBars, int period, int periodEma, int periodLinReg, int periodTurbo, int sideWinderLimit0, int sideWinderLimit1, int sideWinderWidth)
        {
            // All nine write/read-back pairs happen under one lock. Every argument is then taken
            // from a shared instance that no other thread was changing at the same moment.
            lock (woodiesCciShared)
            {
                woodiesCciShared.ChopIndicatorWidth = chopIndicatorWidth;
                chopIndicatorWidth = woodiesCciShared.ChopIndicatorWidth;
                woodiesCciShared.NeutralBars = neutralBars;
                neutralBars = woodiesCciShared.NeutralBars;
                woodiesCciShared.Period = period;
                period = woodiesCciShared.Period;
                woodiesCciShared.PeriodEma = periodEma;
                periodEma = woodiesCciShared.PeriodEma;
                woodiesCciShared.PeriodLinReg = periodLinReg;
                periodLinReg = woodiesCciShared.PeriodLinReg;
                woodiesCciShared.PeriodTurbo = periodTurbo;
                periodTurbo = woodiesCciShared.PeriodTurbo;
                woodiesCciShared.SideWinderLimit0 = sideWinderLimit0;
                sideWinderLimit0 = woodiesCciShared.SideWinderLimit0;
                woodiesCciShared.SideWinderLimit1 = sideWinderLimit1;
                sideWinderLimit1 = woodiesCciShared.SideWinderLimit1;
                woodiesCciShared.SideWinderWidth = sideWinderWidth;
                sideWinderWidth = woodiesCciShared.SideWinderWidth;
            }

            if (woodiesCciInstances != null)
                for (int idx = 0; idx < woodiesCciInstances.Length; idx++)
                {
                    // A cached child is returned only when all nine parameters are equal and
                    // EqualsInput accepts the input. A difference in any one of them, for example
                    // a Period of 14 against a stored 20, skips that entry.
                    WoodiesCCI cached = woodiesCciInstances[idx];
                    if (cached.ChopIndicatorWidth == chopIndicatorWidth
                        && cached.NeutralBars == neutralBars
                        && cached.Period == period
                        && cached.PeriodEma == periodEma
                        && cached.PeriodLinReg == periodLinReg
                        && cached.PeriodTurbo == periodTurbo
                        && cached.SideWinderLimit0 == sideWinderLimit0
                        && cached.SideWinderLimit1 == sideWinderLimit1
                        && cached.SideWinderWidth == sideWinderWidth
                        && cached.EqualsInput(input))
                        return cached;
                }

            // As in JurikVEL, SetUp is called before the input and parameters are assigned. The
            // child copies the host's CalculateOnBarClose setting.
            WoodiesCCI indicator = new WoodiesCCI();
            indicator.SetUp();
            indicator.CalculateOnBarClose = CalculateOnBarClose;
            indicator.Input = input;
            indicator.ChopIndicatorWidth = chopIndicatorWidth;
            indicator.NeutralBars = neutralBars;
            indicator.Period = period;
            indicator.PeriodEma = periodEma;
            indicator.PeriodLinReg = periodLinReg;
            indicator.PeriodTurbo = periodTurbo;
            indicator.SideWinderLimit0 = sideWinderLimit0;
            indicator.SideWinderLimit1 = sideWinderLimit1;
            indicator.SideWinderWidth = sideWinderWidth;

            // Same one-slot growth as in JurikVEL, with the new child always placed at the last
            // index.
            WoodiesCCI[] tmp = new WoodiesCCI[woodiesCciInstances == null ? 1 : woodiesCciInstances.Length + 1];
            if (woodiesCciInstances != null)
                woodiesCciInstances.CopyTo(tmp, 0);
            tmp[tmp.Length - 1] = indicator;
            woodiesCciInstances = tmp;
            // The child is registered with the host only on this creation path. A cache hit above
            // returns the existing child without touching Indicators again.
            Indicators.Add(indicator);
            return indicator;
        }

        /// <summary>
        /// Uses the host's Input as the data series and hands off to the overload that takes an
        /// explicit input.
        /// </summary>
        public WoodiesPivots WoodiesPivots(HLCCalculationMode priorDayHLC, int width)
        {
            return WoodiesPivots(Input, priorDayHLC, width);
        }

        /// <summary>
        /// Finds or builds a WoodiesPivots child keyed on the prior-day HLC mode, the width and the
        /// input series.
        /// </summary>
        public WoodiesPivots WoodiesPivots(IDataSeries input, HLCCalculationMode priorDayHLC, int width)
        {
            // The HLC mode and the width are normalized through the shared instance under its
            // lock, just as in the other factories.
            lock (woodiesPivotsShared)
            {
                woodiesPivotsShared.PriorDayHLC = priorDayHLC;
                priorDayHLC = woodiesPivotsShared.PriorDayHLC;
                woodiesPivotsShared.Width = width;
                width = woodiesPivotsShared.Width;
            }

            // A match needs an equal PriorDayHLC, an equal Width and an input accepted by
            // EqualsInput. The first such entry in the array is returned.
            if (woodiesPivotsInstances != null)
                for (int idx = 0; idx < woodiesPivotsInstances.Length; idx++)
                    if (woodiesPivotsInstances[idx].PriorDayHLC == priorDayHLC && woodiesPivotsInstances[idx].Width == width && woodiesPivotsInstances[idx].EqualsInput(input))
                        return woodiesPivotsInstances[idx];

            // Here BarsRequired is copied from the host, and SetUp runs only after the input and
            // both parameters are set. This order differs from JurikVEL and GetWoodiesCciForInput,
            // which call SetUp first.
            WoodiesPivots indicator = new WoodiesPivots();
            indicator.BarsRequired = BarsRequired;
            indicator.CalculateOnBarClose = CalculateOnBarClose;
            indicator.Input = input;
            indicator.PriorDayHLC = priorDayHLC;
            indicator.Width = width;
            indicator.SetUp();

            // Same one-slot copy-and-replace growth, appending the new child as the last element.
            WoodiesPivots[] tmp = new WoodiesPivots[woodiesPivotsInstances == null ? 1 : woodiesPivotsInstances.Length + 1];
            if (woodiesPivotsInstances != null)
                woodiesPivotsInstances.CopyTo(tmp, 0);
            tmp[tmp.Length - 1] = indicator;
            woodiesPivotsInstances = tmp;
            // The new child joins the host's Indicators collection before it is returned, so it is
            // found in the array by later calls with the same arguments.
            Indicators.Add(indicator);
            return indicator;
        }
    }
}
