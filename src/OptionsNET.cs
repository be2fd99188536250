/*
 * Prices American and European options and their sensitivities through two engines: a Barone-Adesi
 * and Whaley approximation reached through BAWCore and a binomial tree reached through BinCore.
 * Each single-value public method only picks a numeric method code and an error prefix, fills the
 * inputs it does not use with zeros, empty arrays or false flags, and binds the caller's ref
 * argument or return value to the matching output slot of the core routine. The two skew methods
 * take arrays of exercise prices instead. They copy every input into instance fields and then run
 * a parameterless worker method, either on a new thread or directly, depending on m_ThreadMode.
 * Because those fields and the worker thread belong to the instance, one object holds one skew job
 * at a time, and Abort is the way to stop a running worker.
 */
using System.ComponentModel;
using System.Threading;

namespace OptionsNet
{
    public sealed partial class OptionsNET : Component
    {
        // member variables for constants
        const int MethodThetaDiv = 23;
        /// <summary>
        /// Method codes select what the core routines compute. Each dividend variant is its base
        /// code plus 20: MethodPrice 0 becomes MethodPriceDiv 20, and MethodImpliedVolatilityPut 8
        /// becomes MethodImpliedVolatilityPutDiv 28. Base codes therefore run from 0 to 10 and
        /// dividend codes from 20 to 30, and a new pair has to keep that offset.
        /// </summary>
        const int MethodGammaDiv = 24;
        const string UnknownErrorText = "Unknown error in computing this method";
        const string ErrorCaption = "Error";
        const int MethodRhoDiv = 26;
        const int MethodPriceDiv = 20;
        const int MethodVega = 5;
        /// <summary>
        /// NoErrorText and NoErrorMessage hold the same text, and it is also the starting value of
        /// _lastErrorMessage.
        /// </summary>
        const string NoErrorText = "No error";
        const int MethodPriceGreeksDiv = 30;
        const string UserInterruptedText = "User interrupted method";
        /// <summary>
        /// The BAW wrappers pass bare literals rather than these names: 0 price, 1 put price, 2
        /// delta, 3 theta, 4 gamma, 5 vega, 6 rho, and 7 and 8 for implied volatility from a call
        /// or a put value. Renumbering a constant here therefore changes the binomial wrappers but
        /// not the BAW ones.
        /// </summary>
        const int MethodPrice = 0;
        const int MethodPrices = 9;
        const int MethodPutPriceDiv = 21;
        const int MethodGamma = 4;
        const int MethodTheta = 3;
        const int MethodImpliedVolatilityDiv = 27;
        const double Precision = 1E-06;
        const string NoErrorMessage = "No error";
        const int MethodImpliedVolatility = 7;
        const int MethodPricesDiv = 29;
        const int MethodImpliedVolatilityPut = 8;
        /// <summary>
        /// Of the four mode values, Mode1 is the one BinImpliedVolatilitySkew writes into
        /// _skewMode.
        /// </summary>
        const int Mode1 = 1;
        const string InvalidInputText = "Invalid input parameter(s).";
        const int MethodPutPrice = 1;
        const int Mode0 = 0;
        const int MethodDelta = 2;
        const string SkewErrorText = "Error in computing Implied Volatility Skew";
        const string SingularMatrixText = "Matrix is singular.";
        const int MethodPriceGreeks = 10;
        const int MethodDeltaDiv = 22;
        const int MethodImpliedVolatilityPutDiv = 28;
        const int MethodVegaDiv = 25;
        const int Mode3 = 3;
        const int MethodRho = 6;
        const int Mode2 = 2;

        // member variables
        private double[,] _matrix1;
        /// <summary>
        /// These fields hold the inputs of the current skew job. The skew methods copy their
        /// parameters here because the worker entry methods they run take no arguments and read
        /// everything from instance state.
        /// </summary>
        private double _timeToMaturity;
        private double[,] _matrix2;
        private double _value1;
        private double[,] _matrix3;
        /// <summary>
        /// _exercisePrices, _callValues and _putValues refer to the caller's own arrays, not to
        /// copies, since arrays are reference types. If the caller changes those arrays while a
        /// threaded skew run is working, the run reads the changed values.
        /// </summary>
        private double[] _exercisePrices;
        private double[] _putValues;
        private double _value2;
        private bool _flag1;
        private int _count1;
        private double[,] _matrix4;
        private double _value3;
        private double[,] _matrix5;
        private int _count2;
        private double[] _vector1;
        private bool _flag2;
        private double[] _vector2;
        /// <summary>
        /// Zero means no error. BinImpliedVolatilitySkew resets it to 0, then stores the result of
        /// ValidateBinoParam in it, and only starts the skew run while it is still 0.
        /// </summary>
        private int _errorNumber;
        private double[,] _matrix6;
        private double _value4;
        private bool _flag3;
        private int _count3;
        private double _value5;
        private ManualResetEvent _doneEvent;
        /// <summary>
        /// This is the thread created by the last threaded skew call. Abort tests it for null and
        /// IsAlive before joining, so calling Abort before any skew run, or after a run has ended,
        /// returns at once.
        /// </summary>
        private Thread _workerThread;
        private double _value6;
        private double[] _putVolatilities;
        private int _count4;
        private int _count5;
        private double[] _vector3;
        private bool _flag4;
        private double _interestRate;
        private int _count6;
        private int _count7;
        private double _value7;
        private int _count8;
        private int _flagEurAm;
        private int _count9;
        private double[] _vector4;
        private bool _flag5;
        private double _value8;
        private double[,] _matrix7;
        private int _count10;
        /// <summary>
        /// BAWImpliedVolatilitySkew stores its foreign rate here. BinImpliedVolatilitySkew writes
        /// the separate field _foreignInterestRate instead, so each worker has to read the field
        /// its own entry method filled.
        /// </summary>
        private double _foreignRate;
        private double _value9;
        private double _value10;
        private int _count11;
        private double _stockPrice;
        private int _count12;
        private int _count13;
        private double[,] _matrix8;
        private double[] _callValues;
        private double[] _vector5;
        private double _value11;
        private double[] _vector6;
        private double _value12;
        private double _value13;
        private int _itemCount;
        private double _value14;
        private double _value15;
        private Mutex _mutex;
        private int _binSteps;
        private double[] _vector7;
        private double[] _vector8;
        private double _dividendRate;
        private int _count14;
        private double[] _vector9;
        private double _value16;
        private double[] _vector10;
        private double[,] _matrix9;
        private long _longValue1;
        private Container components;
        private double _foreignInterestRate;
        private bool _flag6;
        private double _value17;
        private double[] _vector11;
        private double[] _vector12;
        private double[,] _matrix10;
        private double _value18;
        private double _value19;
        private double _value20;
        private double _value21;
        private double _value22;
        private double _value23;
        private long _longValue2;
        private double _value24;
        private double _value25;
        /// <summary>
        /// _callVolatilities and _putVolatilities are the same arrays that go back to the caller
        /// through IVolatilityCall and IVolatilityPut. Anything the worker writes into them lands
        /// directly in the caller's results.
        /// </summary>
        private double[] _callVolatilities;
        private double[,] _matrix11;
        private short _shortValue;
        private double _value26;
        private long _longValue3;
        private int _modelType;
        private string _text1;
        private double[,] _matrix12;
        /// <summary>
        /// _maxVolatility starts at 5.0 and _coarseSteps at 20 until they are assigned.
        /// </summary>
        private double _maxVolatility = 5.0;
        private int _coarseSteps = 20;
        private bool _endThread;
        private bool _blockingMode;
        private bool _threadStarted;
        private bool _threadBusy;
        private int _binMethod;
        private double _volatility;
        private double _exercisePrice;
        /// <summary>
        /// Both start as empty arrays rather than null, so any code that reads their length before
        /// a dividend schedule is set sees 0 entries instead of throwing.
        /// </summary>
        private double[] _dividends = new double[0];
        private double[] _dividendTimes = new double[0];
        private bool _doVega;
        private bool _doRho;
        private double _callMarketValue;
        private double _putMarketValue;
        private double _callPrice;
        private double _putPrice;
        private double _callDelta;
        private double _putDelta;
        private double _callTheta;
        private double _putTheta;
        private double _gamma;
        private double _vega;
        private double _callRho;
        private double _putRho;
        private double _calDaysToMaturity;
        private double _calDaysPerYear;
        private double _tradingDaysToMaturity;
        private double _tradingDaysPerYear;
        private double _jumpIntensity;
        private double[,] _priceMatrix;
        private double[] _volatilities;
        private int _tradingDays;
        private double[] _priceVector;
        private string _fileName;
        private int _delimiter;
        private double[] _dataVector;
        private double[,] _dataMatrix;
        private int _rowCount;
        private bool _rowsConsistent;
        private int _sortOrder;
        private double[,] _sortedMatrix;
        private double[,] _rankMatrix;
        private double[] _sortedVector;
        private double[] _rankVector;

        public event DoneHandler Done;

        private int _state = 1;

        /// <summary>
        /// Skew requests run on a worker thread by default, and the skew methods wait for it before
        /// they return.
        /// </summary>
        private bool m_ThreadMode = true;

        /// <summary>
        /// _maxIterations is a double that starts at 100.0. It is a separate field from the integer
        /// _maxIter below, which the skew methods overwrite.
        /// </summary>
        private double _maxIterations = 100.0;

        /// <summary>
        /// The starting value 1 equals Mode1. BinImpliedVolatilitySkew sets it to Mode1 again on
        /// each call that passes validation, while BAWImpliedVolatilitySkew leaves it as it is.
        /// </summary>
        private int _skewMode = 1;

        // last error
        private string _lastErrorMessage = "No error";

        private bool _fixedPrecision = true;

        private int _volatilityNodes = 128;

        /// <summary>
        /// _maxIter starts at 300. The caller's MaxIter replaces it on every BAW skew call and on
        /// every binomial skew call that passes validation.
        /// </summary>
        private int _maxIter = 300;

        private double _tolerance = 1E-30;

        public OptionsNET()
        {
            // The event starts unsignaled. As a ManualResetEvent, once Set it stays signaled for
            // every waiter until Reset is called.
            _doneEvent = new ManualResetEvent(false);
        }

        // stops background thread.
        public void Abort()
        {
            // Setting EndThread does not end the thread by itself; Join blocks the calling thread
            // until the worker method returns. Abort must not be called from the worker thread,
            // because Join would then wait on its own thread.
            if (_workerThread != null && _workerThread.IsAlive)
            {
                EndThread = true;
                _workerThread.Join();
            }
        }

        public void About()
        {
            // Shows ProductVersion in a modal Windows Forms message box, so the call blocks until
            // the user closes the box.
            System.Windows.Forms.MessageBox.Show(ProductVersion);
        }

        // Returns the Barone-Adesi and Whaley American call price.
        public double BAWCallPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate)
        {
            string errorPrefix = "Error in BAWCallPrice:";
            double callPrice = 0;
            double unused = 0;
            // Code 0 asks BAWCore for the call price in the first output slot. Both market values
            // and the iteration count are 0 because no volatility search is made, and the second
            // slot goes to a throwaway local.
            BAWCore(0, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, ModelType,
                ForeignRate, 0, 0, 0, ref callPrice, ref unused);

            return callPrice;
        }

        public void BAWDelta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate, ref double CDelta, ref double PDelta)
        {
            string errorPrefix = "Error in BAWDelta: ";
            // Code 2 fills both slots, with the call delta written into CDelta and the put delta
            // into PDelta.
            BAWCore(2, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, ModelType,
                ForeignRate, 0, 0, 0, ref CDelta, ref PDelta);
        }

        public void BAWGamma(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate, ref double Gamma)
        {
            string errorPrefix = "Error in BAWGamma: ";
            double unused = 0;
            // Code 4 returns a single gamma in the first slot and discards the second slot.
            BAWCore(4, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, ModelType,
                ForeignRate, 0, 0, 0, ref Gamma, ref unused);
        }

        public double BAWImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignRate, double CallValue, int MaxIter)
        {
            string errorPrefix = "Error in BAWImpliedVolatility: ";
            double unused = 0;

            double impliedVolatility = 0;
            // Code 7 searches for the volatility that matches CallValue. The 0.1 sits in the
            // volatility position as the starting value, the put value slot is 0, and MaxIter is
            // forwarded as the iteration argument.
            BAWCore(7, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, 0.1, DividendRate, ModelType,
                ForeignRate, CallValue, 0, MaxIter, ref impliedVolatility, ref unused);
            return impliedVolatility;
        }

        public double BAWImpliedVolatilityPut(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignRate, double PutValue, int MaxIter)
        {
            string errorPrefix = "Error in BAWImpliedVolatilityPut: ";
            double unused = 0;

            double impliedVolatility = 0;
            // Mirror of the call version: code 8, 0 in the call value slot, PutValue in the next
            // slot, and the same 0.1 starting volatility.
            BAWCore(8, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, 0.1, DividendRate, ModelType,
                ForeignRate, 0, PutValue, MaxIter, ref impliedVolatility, ref unused);
            return impliedVolatility;
        }

        public void BAWImpliedVolatilitySkew(double StockPrice, ref double[] ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignRate, ref double[] CallValue, ref double[] PutValue, int MaxIter, ref double[] IVolatilityCall, ref double[] IVolatilityPut)
        {
            string message = "Error in BAWImpliedVolatilitySkew";
            // The value returned by EnsureNonZero, not the raw argument, is what gets stored in
            // _interestRate below.
            InterestRate = EnsureNonZero(InterestRate);
            // Both outputs are reset to empty arrays first and replaced with full-length arrays
            // further down. If ExercisePrice is null, GetLength throws in between and the caller
            // is left holding the empty arrays.
            IVolatilityCall = new double[] {};
            IVolatilityPut = new double[] {};
            _errorNumber = 0;
            _stockPrice = StockPrice;
            _timeToMaturity = TimeToMaturity;
            _dividendRate = DividendRate;
            _modelType = ModelType;
            _foreignRate = ForeignRate;
            _interestRate = InterestRate;
            _maxIter = MaxIter;
            // The exercise price array alone fixes the count. With 5 strikes, both output arrays
            // get 5 elements, whatever the lengths of CallValue and PutValue.
            _itemCount = ExercisePrice.GetLength(0);
            _exercisePrices = ExercisePrice;
            _callValues = CallValue;
            _putValues = PutValue;
            IVolatilityCall = new double[_itemCount];
            IVolatilityPut = new double[_itemCount];
            _callVolatilities = IVolatilityCall;
            _putVolatilities = IVolatilityPut;

            // In thread mode the new thread is stored in _workerThread before RunWorker is called,
            // and Abort later joins that same field. Otherwise the same worker method runs on the
            // caller's thread, and this method returns when the worker has finished.
            if (m_ThreadMode)
            {
                InitWorker();
                _workerThread = new Thread(BAWImpliedVolatilitySkewThd);
                RunWorker(message);
            }
            else
            {
                BAWImpliedVolatilitySkewThd();
            }
        }

        // Returns the Barone-Adesi and Whaley American put option price
        public double BAWPutPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate)
        {
            string errorPrefix = "Error in BAWPutPrice: ";
            double putPrice = 0;
            double unused = 0;
            // Code 1 returns the put price through the first slot, with the same layout as
            // BAWCallPrice.
            BAWCore(1, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, ModelType,
                ForeignRate, 0, 0, 0, ref putPrice, ref unused);
            return putPrice;
        }

        public void BAWRho(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate, ref double CRho, ref double PRho)
        {
            string errorPrefix = "Error in BAWRho: ";
            // Code 6 writes the call rho into CRho and the put rho into PRho.
            BAWCore(6, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, ModelType,
                ForeignRate, 0, 0, 0, ref CRho, ref PRho);
        }

        public void BAWTheta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate, ref double CTheta, ref double PTheta)
        {
            string errorPrefix = "Error in BAWTheta: ";
            // Code 3 writes the call theta into CTheta and the put theta into PTheta.
            BAWCore(3, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, ModelType,
                ForeignRate, 0, 0, 0, ref CTheta, ref PTheta);
        }

        public void BAWVega(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate, ref double Vega)
        {
            string errorPrefix = "Error in BAWVega: ";
            double unused = 0;
            // Code 5 returns a single vega in the first slot and discards the second.
            BAWCore(5, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, ModelType,
                ForeignRate, 0, 0, 0, ref Vega, ref unused);
        }

        public void BinCallDelta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CDelta)
        {
            string errorPrefix = "Error in BinCallDelta";
            double unusedVolatility = 0;
            double unusedCallPrice = 0;
            double unusedPutPrice = 0;
            double unusedCallTheta = 0;
            double unusedPutTheta = 0;
            double unusedGamma = 0;
            // Each binomial wrapper passes false for both the vega and the rho flag.
            bool doVega = false;
            double unusedVega = 0;
            bool doRho = false;
            double unusedCallRho = 0;
            double unusedPutRho = 0;
            double unusedPutDelta = 0;
            // Empty arrays are passed as the discrete dividend schedule. The Div wrappers pass the
            // caller's Dividends and DividendTimes in the same position instead.
            double[] noDividends = new double[] {};
            double[] noDividendTimes = new double[] {};
            // BinCore takes a ref for every output, so each value this method does not return
            // lands in a throwaway local. Only the call delta reaches the caller; the put delta
            // from the same MethodDelta request is dropped. BinDelta makes the identical request
            // and returns both values.
            BinCore(MethodDelta, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, noDividends, noDividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref unusedCallPrice, ref unusedPutPrice, ref CDelta, ref unusedPutDelta, ref unusedCallTheta, ref unusedPutTheta,
                ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
        }

        public void BinCallDeltaDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CDelta)
        {
            string errorPrefix = "Error in BinCallDeltaDiv";
            double unusedVolatility = 0;
            double unusedCallPrice = 0;
            double unusedPutPrice = 0;
            double unusedCallTheta = 0;
            double unusedPutTheta = 0;
            double unusedGamma = 0;
            bool doVega = false;
            double unusedVega = 0;
            bool doRho = false;
            double unusedCallRho = 0;
            double unusedPutRho = 0;
            double unusedPutDelta = 0;
            // This is the same request as BinCallDelta under the dividend code MethodDeltaDiv
            // (22), with the caller's dividend arrays passed straight through.
            BinCore(MethodDeltaDiv, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, Dividends, DividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm,
                0.0, 0.0, 0, ref unusedCallPrice, ref unusedPutPrice, ref CDelta, ref unusedPutDelta, ref unusedCallTheta, ref unusedPutTheta,
                ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
        }

        public double BinCallImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, double CallValue, int MaxIter)
        {
            string errorPrefix = "Error in BinCallImpliedVolatility";
            double impliedVolatility = 0;
            double unusedCallPrice = 0;
            double unusedPutPrice = 0;
            double unusedCallDelta = 0;
            double unusedPutDelta = 0;
            double unusedCallTheta = 0;
            double unusedPutTheta = 0;
            double unusedGamma = 0;
            bool doVega = false;
            double unusedVega = 0;
            bool doRho = false;
            double unusedCallRho = 0;
            double unusedPutRho = 0;
            // 0.1 is the starting volatility handed to the search. CallValue fills the call market
            // value slot, 0.0 fills the put slot, and MaxIter is forwarded as the iteration
            // argument.
            double startVolatility = 0.1;
            double[] noDividends = new double[] {};
            double[] noDividendTimes = new double[] {};
            // This request is identical to the one in BinImpliedVolatility, so the two public
            // names give the same result for the same inputs.
            BinCore(MethodImpliedVolatility, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, startVolatility, DividendRate, noDividends, noDividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm,
                CallValue, 0.0, MaxIter, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta,
                ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref impliedVolatility);
            return impliedVolatility;
        }

        public double BinCallImpliedVolatilityDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, double CallValue, int MaxIter)
        {
            string errorPrefix = "Error in BinCallImpliedVolatilityDiv";
            double impliedVolatility = 0;
            double unusedCallPrice = 0;
            double unusedPutPrice = 0;
            double unusedCallDelta = 0;
            double unusedPutDelta = 0;
            double unusedCallTheta = 0;
            double unusedPutTheta = 0;
            double unusedGamma = 0;
            bool doVega = false;
            double unusedVega = 0;
            bool doRho = false;
            double unusedCallRho = 0;
            double unusedPutRho = 0;
            double startVolatility = 0.1;
            // MethodImpliedVolatilityDiv (27) with the caller's dividend arrays; it matches
            // BinImpliedVolatilityDiv argument for argument.
            BinCore(MethodImpliedVolatilityDiv, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, startVolatility, DividendRate, Dividends, DividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm,
                CallValue, 0.0, MaxIter, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta,
                ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref impliedVolatility);
            return impliedVolatility;
        }

        // Compute the price of the Binomial American call.
        public void BinCallPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CPrice)
        {
            string errorPrefix = "Error in BinCallPrice";
            double unusedCallDelta = 0;
            double unusedPutDelta = 0;
            double unusedCallTheta = 0;
            double unusedPutTheta = 0;
            double unusedGamma = 0;
            double unusedVolatility = 0;
            bool doVega = false;
            double unusedVega = 0;
            bool doRho = false;
            double unusedCallRho = 0;
            double unusedPutRho = 0;
            double unusedPutPrice = 0;
            double[] noDividends = new double[] {};
            double[] noDividendTimes = new double[] {};
            // MethodPrice (0) with an empty dividend schedule writes the call price into CPrice.
            // The put price produced by the same request is discarded.
            BinCore(MethodPrice, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, noDividends, noDividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref CPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta,
                ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
        }

        // Compute the price of the Binomial Dividend-paying American call.
        public void BinCallPriceDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CPrice)
        {
            string errorPrefix = "Error in BinCallPriceDiv";
            double unusedCallDelta = 0;
            double unusedPutDelta = 0;
            double unusedCallTheta = 0;
            double unusedPutTheta = 0;
            double unusedGamma = 0;
            double unusedVolatility = 0;
            bool doVega = false;
            double unusedVega = 0;
            bool doRho = false;
            double unusedCallRho = 0;
            double unusedPutRho = 0;
            double unusedPutPrice = 0;
            // MethodPriceDiv (20) uses the caller's dividend arrays, and only the call price is
            // returned.
            BinCore(MethodPriceDiv, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, Dividends, DividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref CPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta,
                ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
        }

        public void BinDelta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CDelta, ref double PDelta)
        {
            string errorPrefix = "Error in BinDelta";
            double unusedVolatility = 0;
            double unusedCallPrice = 0;
            double unusedPutPrice = 0;
            double unusedCallTheta = 0;
            double unusedPutTheta = 0;
            double unusedGamma = 0;
            bool doVega = false;
            double unusedVega = 0;
            bool doRho = false;
            double unusedCallRho = 0;
            double unusedPutRho = 0;
            double[] noDividends = new double[] {};
            double[] noDividendTimes = new double[] {};
            // The same MethodDelta request as BinCallDelta, but CDelta and PDelta are both bound
            // to the caller.
            BinCore(MethodDelta, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, noDividends, noDividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref unusedCallPrice, ref unusedPutPrice, ref CDelta, ref PDelta, ref unusedCallTheta, ref unusedPutTheta,
                ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
        }

        public void BinDeltaDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CDelta, ref double PDelta)
        {
            string errorPrefix = "Error in BinDeltaDiv";
            double unusedVolatility = 0;
            double unusedCallPrice = 0;
            double unusedPutPrice = 0;
            double unusedCallTheta = 0;
            double unusedPutTheta = 0;
            double unusedGamma = 0;
            bool doVega = false;
            double unusedVega = 0;
            bool doRho = false;
            double unusedCallRho = 0;
            double unusedPutRho = 0;
            // MethodDeltaDiv (22) returns both deltas and passes the caller's dividend schedule
            // through.
            BinCore(MethodDeltaDiv, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, Dividends, DividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref unusedCallPrice, ref unusedPutPrice, ref CDelta, ref PDelta, ref unusedCallTheta, ref unusedPutTheta,
                ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
        }

        public void BinGamma(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double Gamma)
        {
            string errorPrefix = "Error in BinGamma";
            double unusedVolatility = 0;
            double unusedCallPrice = 0;
            double unusedPutPrice = 0;
            double unusedCallDelta = 0;
            double unusedPutDelta = 0;
            double unusedCallTheta = 0;
            double unusedPutTheta = 0;
            bool doVega = false;
            double unusedVega = 0;
            bool doRho = false;
            double unusedCallRho = 0;
            double unusedPutRho = 0;
            double[] noDividends = new double[] {};
            double[] noDividendTimes = new double[] {};
            // MethodGamma (4) binds the caller's Gamma to the single gamma slot; every other
            // output is discarded.
            BinCore(MethodGamma, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, noDividends, noDividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta,
                ref unusedCallTheta, ref unusedPutTheta, ref Gamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
        }

        public void BinGammaDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double Gamma)
        {
            string errorPrefix = "Error in BinGammaDiv";
            double unusedVolatility = 0;
            double unusedCallPrice = 0;
            double unusedPutPrice = 0;
            double unusedCallDelta = 0;
            double unusedPutDelta = 0;
            double unusedCallTheta = 0;
            double unusedPutTheta = 0;
            bool doVega = false;
            double unusedVega = 0;
            bool doRho = false;
            double unusedCallRho = 0;
            double unusedPutRho = 0;
            // MethodGammaDiv (24) works like BinGamma but uses the caller's dividend arrays.
            BinCore(MethodGammaDiv, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, Dividends, DividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta,
                ref unusedCallTheta, ref unusedPutTheta, ref Gamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
        }

        public double BinImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, double CallValue, int MaxIter)
        {
            string errorPrefix = "Error in BinImpliedVolatility";
            double impliedVolatility = 0;
            double unusedCallPrice = 0;
            double unusedPutPrice = 0;
            double unusedCallDelta = 0;
            double unusedPutDelta = 0;
            double unusedCallTheta = 0;
            double unusedPutTheta = 0;
            double unusedGamma = 0;
            bool doVega = false;
            double unusedVega = 0;
            bool doRho = false;
            double unusedCallRho = 0;
            double unusedPutRho = 0;
            double startVolatility = 0.1;

            double[] noDividends = new double[] {};
            double[] noDividendTimes = new double[] {};
            // The request matches BinCallImpliedVolatility exactly, including the 0.1 starting
            // volatility and the 0.0 put value.
            BinCore(MethodImpliedVolatility, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, startVolatility, DividendRate, noDividends, noDividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm,
                CallValue, 0.0, MaxIter, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta,
                ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref impliedVolatility);
            return impliedVolatility;
        }

        public double BinImpliedVolatilityDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, double CallValue, int MaxIter)
        {
            string errorPrefix = "Error in BinImpliedVolatilityDiv";
            double impliedVolatility = 0;
            double unusedCallPrice = 0;
            double unusedPutPrice = 0;
            double unusedCallDelta = 0;
            double unusedPutDelta = 0;
            double unusedCallTheta = 0;
            double unusedPutTheta = 0;
            double unusedGamma = 0;
            bool doVega = false;
            double unusedVega = 0;
            bool doRho = false;
            double unusedCallRho = 0;
            double unusedPutRho = 0;
            double startVolatility = 0.1;
            // MethodImpliedVolatilityDiv (27) with the caller's dividends matches
            // BinCallImpliedVolatilityDiv.
            BinCore(MethodImpliedVolatilityDiv, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, startVolatility, DividendRate, Dividends, DividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm,
                CallValue, 0.0, MaxIter, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta,
                ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref impliedVolatility);
            return impliedVolatility;
        }

        public double BinImpliedVolatilityPut(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, double PutValue, int MaxIter)
        {
            string errorPrefix = "Error in BinImpliedVolatilityPut";
            double impliedVolatility = 0;
            double unusedCallPrice = 0;
            double unusedPutPrice = 0;
            double unusedCallDelta = 0;
            double unusedPutDelta = 0;
            double unusedCallTheta = 0;
            double unusedPutTheta = 0;
            double unusedGamma = 0;
            bool doVega = false;
            double unusedVega = 0;
            bool doRho = false;
            double unusedCallRho = 0;
            double unusedPutRho = 0;
            double startVolatility = 0.1;
            double[] noDividends = new double[] {};
            double[] noDividendTimes = new double[] {};
            // MethodImpliedVolatilityPut (8) swaps the market value slots: 0.0 for the call and
            // PutValue for the put.
            BinCore(MethodImpliedVolatilityPut, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, startVolatility, DividendRate, noDividends, noDividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm,
                0.0, PutValue, MaxIter, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta,
                ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref impliedVolatility);
            return impliedVolatility;
        }

        public double BinImpliedVolatilityPutDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, double PutValue, int MaxIter)
        {
            string errorPrefix = "Error in BinImpliedVolatilityPutDiv";
            double impliedVolatility = 0;
            double unusedCallPrice = 0;
            double unusedPutPrice = 0;
            double unusedCallDelta = 0;
            double unusedPutDelta = 0;
            double unusedCallTheta = 0;
            double unusedPutTheta = 0;
            double unusedGamma = 0;
            bool doVega = false;
            double unusedVega = 0;
            bool doRho = false;
            double unusedCallRho = 0;
            double unusedPutRho = 0;
            double startVolatility = 0.1;
            // MethodImpliedVolatilityPutDiv (28) is the put search with the caller's dividend
            // arrays.
            BinCore(MethodImpliedVolatilityPutDiv, errorPrefix, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, startVolatility, DividendRate, Dividends, DividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm,
                0.0, PutValue, MaxIter, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta,
                ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref impliedVolatility);
            return impliedVolatility;
        }

        public void BinImpliedVolatilitySkew(double StockPrice, ref double[] ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double[] CallValue, ref double[] PutValue, int MaxIter, ref double[] IVolatilityCall, ref double[] IVolatilityPut)
        {
            string message = "Error in BinImpliedVolatilitySkew";
            // Zeroed first so that a nonzero value at the check below cannot be left over from an
            // earlier call on this instance.
            _errorNumber = 0;
            InterestRate = EnsureNonZero(InterestRate);
            // Outputs become empty arrays before any check. They stay empty when validation fails,
            // because the full-length arrays are only created in the success branch.
            IVolatilityCall = new double[] {};
            IVolatilityPut = new double[] {};
            if (_errorNumber != 0)
            {
                //  Invalid input parameter(s)
                message += " Invalid input parameter(s).";
            }
            else
            {
                // ValidateBinoParam is reached only when the rate step left _errorNumber at 0. It
                // checks BinSteps and FlagEurAm, and its return value becomes the error number.
                _errorNumber = ValidateBinoParam(message, BinSteps, FlagEurAm);
                if (_errorNumber != 0)
                {
                    // Invalid input parameter(s)
                    message += " Invalid input parameter(s).";
                }
            }

            // When any check fails, nothing is copied into the fields and no worker runs. The
            // method simply returns with the empty output arrays.
            if (_errorNumber == 0)
            {
                // Once validation passes, this text replaces the error message, and it is the
                // message handed to RunWorker.
                message = "No Error";
                _errorNumber = 0;
                _stockPrice = StockPrice;
                _timeToMaturity = TimeToMaturity;
                _dividendRate = DividendRate;
                _interestRate = InterestRate;
                _maxIter = MaxIter;
                _binSteps = BinSteps;
                _flagEurAm = FlagEurAm;
                _modelType = ModelType;
                // The foreign rate goes into _foreignInterestRate, and the skew mode is set to
                // Mode1. The BAW skew method writes neither of these fields.
                _foreignInterestRate = ForeignInterestRate;
                _skewMode = Mode1;
                // As in the BAW skew, the strike count sets the output length: 3 exercise prices
                // give two 3-element result arrays that the worker fills in place.
                _itemCount = ExercisePrice.GetLength(0);
                _exercisePrices = ExercisePrice;
                _callValues = CallValue;
                _putValues = PutValue;
                IVolatilityCall = new double[_itemCount];
                IVolatilityPut = new double[_itemCount];
                _callVolatilities = IVolatilityCall;
                _putVolatilities = IVolatilityPut;
                // In thread mode the thread is assigned to _workerThread before RunWorker is
                // called, so Abort can find and join it. Otherwise the worker method runs directly
                // on the caller's thread.
                if (m_ThreadMode)
                {
                    InitWorker();
                    _workerThread = new Thread(BinImpliedVolatilitySkewThd);
                    RunWorker(message);
                }
                else
                {
                    BinImpliedVolatilitySkewThd();
                }
            }
        }
    } // CLASS 
} // Namespace
