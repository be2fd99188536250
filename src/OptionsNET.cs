using System.ComponentModel;
using System.Threading;

namespace OptionsNet
{
    public sealed partial class OptionsNET : Component
    {
        // member variables for constants
        const int MethodThetaDiv = 23;
        const int MethodGammaDiv = 24;
        const string x2262cb510bff0c14 = "Unknown error in computing this method";
        const string ErrorCaption = "Error";
        const int MethodRhoDiv = 26;
        const int MethodPriceDiv = 20;
        const int MethodVega = 5;
        const string NoErrorText = "No error";
        const int MethodCode30 = 30;
        const string x57232dfe9e110a18 = "User interrupted method";
        const int MethodPrice = 0;
        const int MethodCode9 = 9;
        const int MethodPutPriceDiv = 21;
        const int MethodGamma = 4;
        const int MethodTheta = 3;
        const int MethodImpliedVolatilityDiv = 27;
        /// <summary>
        /// This is a fixed precision of one millionth.
        /// </summary>
        const double x8ad2147f700fd751 = 1E-06;
        const string NoErrorMessage = "No error";
        const int MethodImpliedVolatility = 7;
        const int MethodCode29 = 29;
        const int MethodImpliedVolatilityPut = 8;
        const int Mode1 = 1;
        const string InvalidInputText = "Invalid input parameter(s).";
        const int MethodPutPrice = 1;
        const int Mode0 = 0;
        const int MethodDelta = 2;
        const string xd1d4e70a8ed1c6a0 = "Error in computing Implied Volatility Skew";
        const string SingularMatrixText = "Matrix is singular.";
        const int MethodCode10 = 10;
        const int MethodDeltaDiv = 22;
        const int MethodImpliedVolatilityPutDiv = 28;
        const int MethodVegaDiv = 25;
        const int Mode3 = 3;
        const int MethodRho = 6;
        const int Mode2 = 2;

        // member variables
        private double[,] _matrix1;
        private double x01261acf61c1af30;
        private double[,] _matrix2;
        private double _value1;
        private double[,] _matrix3;
        private double[] x13aa2bfe28a87444;
        private double[] x1408243e3f65a6d9;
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
        private int x27c9cbdeff4fb450;
        private double[,] _matrix6;
        private double _value4;
        private bool _flag3;
        private int _count3;
        private double _value5;
        private ManualResetEvent _doneEvent;
        private Thread x3ad142f8986f25b2;
        private double _value6;
        private double[] x3e3c2aca56f7d1fe;
        private int _count4;
        private int _count5;
        private double[] _vector3;
        private bool _flag4;
        private double x4bbcd5fd30779fc1;
        private int _count6;
        private int _count7;
        private double _value7;
        private int _count8;
        private int x572b66695f736cba;
        private int _count9;
        private double[] _vector4;
        private bool _flag5;
        private double _value8;
        private double[,] _matrix7;
        private int _count10;
        private double x69e8a92a28d764ba;
        private double _value9;
        private double _value10;
        private int _count11;
        private double x71b62cd0179d9059;
        private int _count12;
        private int _count13;
        private double[,] _matrix8;
        private double[] x7433f5300f39691f;
        private double[] _vector5;
        private double _value11;
        private double[] _vector6;
        private double _value12;
        private double _value13;
        private int x8d3b65d028ff3f8d;
        private double _value14;
        private double _value15;
        private Mutex x92e17860dbaa55e3;
        private int x98cbbc511a56790f;
        private double[] _vector7;
        private double[] _vector8;
        private double xa3793e72634f162b;
        private int _count14;
        private double[] _vector9;
        private double _value16;
        private double[] _vector10;
        private double[,] _matrix9;
        private long _longValue1;
        private Container xb7dfc13308b54974;
        private double xbb86f2bfab73d171;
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
        private double[] xe8fdf5b81b12d103;
        private double[,] _matrix11;
        private short _shortValue;
        private double _value26;
        private long _longValue3;
        private int xf71dad5677518ff5;
        private string _text1;
        private double[,] _matrix12;
        private double x2fd6262477e10ed5 = 5.0;
        private int x3659c9a3b67226a6 = 20;
        private bool x4a7a2cc7bc4fc675;
        private bool x57bb5653c9edfb14;
        private bool x21a6f28c247b3949;
        private bool xbbe89b7ee4c5e73b;
        private int x4f3c8855c1af11c8;
        private double x282eefcbf8f6401b;
        private double x16d819009f0cd9a1;
        private double[] xaa40c31183a3e930 = new double[0];
        private double[] xbee15acf00def45c = new double[0];
        private bool x30144c178ca6f380;
        private bool x1970ffb30e871060;
        private double xa8126ffc17e71156;
        private double x8e8e529d4cc808b1;
        private double xd7e0c3acba74463b;
        private double x1d4b74a09a2f916d;
        private double x7f022e295702f372;
        private double x8659dd0b61784100;
        private double x380c2d9d24836ec4;
        private double x612767729053d29a;
        private double x3cf998dd43d82bc0;
        private double x86c0381f3849e6f1;
        private double xf395465b9f4e3494;
        private double xe22a81c4a446317e;
        private double xd84d5de2e7ded47d;
        private double xe492792abbd4df9b;
        private double x02c242311eb2a9fe;
        private double x6a6c596ac13dfe58;
        private double xd0f75071d9a6d666;
        private double[,] x003743b0ae799b7d;
        private double[] x22025a758ba39c42;
        private int x3fe07aa28d0c5e5c;
        private double[] x842db8d512b6fe41;
        private string xf8f703854555c387;
        private int x526703d92e955153;
        private double[] xa5234e8d25efb80e;
        private double[,] x19e080dfdeace618;
        private int x68ea388289705baa;
        private bool x5d0d3b150ff646ce;
        private int x596d730c6e1ae85b;
        private double[,] xe92741ebeb0dfe66;
        private double[,] xfcdddc6632c3dba6;
        private double[] xc2be7aef9e7ebe78;
        private double[] x5b9c0e99410e506f;

        public event DoneHandler Done;

        private int _state = 1;

        /// <summary>
        /// Skew requests run on a worker thread by default, and the skew methods wait for it before
        /// they return.
        /// </summary>
        private bool m_ThreadMode = true;

        private double _maxIterations = 100.0;

        private int x32a7d1a33cda7fac = 1;

        // last error
        private string x44309cddc50f860a = "No error";

        private bool _fixedPrecision = true;

        private int _volatilityNodes = 128;

        private int xe2fb6aad4d9bafcb = 300;

        private double _tolerance = 1E-30;

        public OptionsNET()
        {
            // The event starts unsignaled, so anything waiting on it blocks until a background run
            // marks itself done.
            _doneEvent = new ManualResetEvent(false);
        }

        // stops background thread.
        public void Abort()
        {
            // Join blocks the calling thread until the worker returns, so calling Abort from the
            // thread that handles Done or pumps the form can hold that thread until the worker
            // sees EndThread. The IsAlive test makes a second call, or a call when no skew was
            // started, do nothing.
            if (x3ad142f8986f25b2 != null && x3ad142f8986f25b2.IsAlive)
            {
                // EndThread must be set before Join; joining first would wait for the whole skew
                // run to finish instead of stopping it.
                EndThread = true;
                x3ad142f8986f25b2.Join();
            }
        }

        public void About()
        {
            System.Windows.Forms.MessageBox.Show(ProductVersion);
        }

        // Returns the Barone-Adesi and Whaley American call price.
        public double BAWCallPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate)
        {
            string _LastErrorMessage = "Error in BAWCallPrice:";
            double _PriceC = 0;
            double _PriceP = 0;
            // Code 0 asks for a price. The three zeros fill the call value, put value and
            // iteration slots, which pricing does not use.
            x6a79f38aa1e5f307(0, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, ModelType,
                ForeignRate, 0, 0, 0, ref _PriceC, ref _PriceP);

            return _PriceC;
        }

        public void BAWDelta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate, ref double CDelta, ref double PDelta)
        {
            string _LastErrorMessage = "Error in BAWDelta: ";
            // Code 2 (MethodDelta) fills both the call and the put delta in a single evaluation.
            x6a79f38aa1e5f307(2, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, ModelType,
                ForeignRate, 0, 0, 0, ref CDelta, ref PDelta);
        }

        public void BAWGamma(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate, ref double Gamma)
        {
            string _LastErrorMessage = "Error in BAWGamma: ";
            double _junk = 0;
            // Gamma is the same for the call and the put, so the second output goes to a discard
            // variable.
            x6a79f38aa1e5f307(4, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, ModelType,
                ForeignRate, 0, 0, 0, ref Gamma, ref _junk);
        }

        public double BAWImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignRate, double CallValue, int MaxIter)
        {
            string _LastErrorMessage = "Error in BAWImpliedVolatility: ";
            double _junk = 0;

            double _tempVol = 0;
            // The solver starts from a volatility of 0.1. The call market value takes the call
            // slot and the put slot stays 0.
            x6a79f38aa1e5f307(7, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, 0.1, DividendRate, ModelType,
                ForeignRate, CallValue, 0, MaxIter, ref _tempVol, ref _junk);
            return _tempVol;
        }

        public double BAWImpliedVolatilityPut(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignRate, double PutValue, int MaxIter)
        {
            string _LastErrorMessage = "Error in BAWImpliedVolatilityPut: ";
            double _junk = 0;

            double _tempVol = 0;
            // For the put, the market value goes in the second value slot and the call slot stays
            // 0, which is the reverse of the call version.
            x6a79f38aa1e5f307(8, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, 0.1, DividendRate, ModelType,
                ForeignRate, 0, PutValue, MaxIter, ref _tempVol, ref _junk);
            return _tempVol;
        }

        public void BAWImpliedVolatilitySkew(double StockPrice, ref double[] ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignRate, ref double[] CallValue, ref double[] PutValue, int MaxIter, ref double[] IVolatilityCall, ref double[] IVolatilityPut)
        {
            string _LastErrorMessage = "Error in BAWImpliedVolatilitySkew";
            // The interest rate is passed through this conversion once here, before it is stored
            // for the worker.
            InterestRate = xd31cebabd627a008(InterestRate);
            // The outputs are replaced with empty arrays first, so a caller never gets back arrays
            // from an earlier request.
            IVolatilityCall = new double[] {};
            IVolatilityPut = new double[] {};
            x27c9cbdeff4fb450 = 0;
            x71b62cd0179d9059 = StockPrice;
            x01261acf61c1af30 = TimeToMaturity;
            xa3793e72634f162b = DividendRate;
            xf71dad5677518ff5 = ModelType;
            x69e8a92a28d764ba = ForeignRate;
            x4bbcd5fd30779fc1 = InterestRate;
            // The caller's MaxIter replaces the default iteration limit of 300 for this request.
            xe2fb6aad4d9bafcb = MaxIter;
            x8d3b65d028ff3f8d = ExercisePrice.GetLength(0);
            // The input arrays are kept by reference, not copied. Changing them while a background
            // run is active changes what the worker reads.
            x13aa2bfe28a87444 = ExercisePrice;
            x7433f5300f39691f = CallValue;
            x1408243e3f65a6d9 = PutValue;
            // The result arrays are sized from the number of exercise prices. A null ExercisePrice
            // throws here, and an empty one yields two zero-length results.
            IVolatilityCall = new double[x8d3b65d028ff3f8d];
            IVolatilityPut = new double[x8d3b65d028ff3f8d];
            // The fields keep the same array objects that go back to the caller, so the worker
            // writes into the caller's arrays and needs no copy step afterwards.
            xe8fdf5b81b12d103 = IVolatilityCall;
            x3e3c2aca56f7d1fe = IVolatilityPut;

            // In thread mode the result arrays are only complete after the worker finishes.
            // Callers must not read them, or pass the same arrays to another skew call, before
            // Done is raised or Abort returns.
            if (m_ThreadMode)
            {
                x6dc6b19fb548c129();
                // Every field the worker reads is filled in above before the thread object is
                // built, so the thread sees a complete request.
                x3ad142f8986f25b2 = new Thread(x3b1863b2558a13e2);
                x0e4b398da3fc8816(_LastErrorMessage);
            }
            else
            {
                // Without thread mode the skew runs on the calling thread and the arrays are
                // complete when this method returns.
                x3b1863b2558a13e2();
            }
        }

        // Returns the Barone-Adesi and Whaley American put option price
        public double BAWPutPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate)
        {
            string _LastErrorMessage = "Error in BAWPutPrice: ";
            double _PriceC = 0;
            double _PriceP = 0;
            // Code 1 (MethodPutPrice) selects the put price.
            x6a79f38aa1e5f307(1, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, ModelType,
                ForeignRate, 0, 0, 0, ref _PriceC, ref _PriceP);
            return _PriceC;
        }

        public void BAWRho(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate, ref double CRho, ref double PRho)
        {
            string _LastErrorMessage = "Error in BAWRho: ";
            // Code 6 (MethodRho) returns both the call and the put rho.
            x6a79f38aa1e5f307(6, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, ModelType,
                ForeignRate, 0, 0, 0, ref CRho, ref PRho);
        }

        public void BAWTheta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate, ref double CTheta, ref double PTheta)
        {
            string _LastErrorMessage = "Error in BAWTheta: ";
            // Code 3 (MethodTheta) returns both the call and the put theta.
            x6a79f38aa1e5f307(3, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, ModelType,
                ForeignRate, 0, 0, 0, ref CTheta, ref PTheta);
        }

        public void BAWVega(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate, ref double Vega)
        {
            string _LastErrorMessage = "Error in BAWVega: ";
            double _junk = 0;
            // Vega is a single value, so the second output is discarded.
            x6a79f38aa1e5f307(5, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, ModelType,
                ForeignRate, 0, 0, 0, ref Vega, ref _junk);
        }

        /// <summary>
        /// The binomial routine has one long signature for every method code. Each wrapper binds
        /// only the outputs it needs and passes local variables for the rest.
        /// </summary>
        public void BinCallDelta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CDelta)
        {
            string _LastErrorMessage = "Error in BinCallDelta";
            double _junk = 0;
            double _junk1 = 0;
            double _junk2 = 0;
            double _junk3 = 0;
            double _junk4 = 0;
            double _junk5 = 0;
            bool _junk6 = false;
            double _junk8 = 0;
            bool _junk9 = false;
            double _junk11 = 0;
            double _junk12 = 0;
            double _junk13 = 0;
            // Empty dividend arrays stand for no discrete dividends in the variants that do not
            // take them.
            double[] _junk14 = new double[] {};
            double[] _junk15 = new double[] {};
            // This uses the same delta code as BinDelta but keeps only the call delta. The put
            // delta slot goes to a discard variable.
            x1a23d561c9ac116c(2, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, _junk14, _junk15, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref _junk1, ref _junk2, ref CDelta, ref _junk13, ref _junk3, ref _junk4,
                ref _junk5, _junk6, ref _junk8, _junk9, ref _junk11, ref _junk12, ref _junk);
        }

        public void BinCallDeltaDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CDelta)
        {
            string _LastErrorMessage = "Error in BinCallDeltaDiv";
            double _junk = 0;
            double _junk1 = 0;
            double _junk2 = 0;
            double _junk3 = 0;
            double _junk4 = 0;
            double _junk5 = 0;
            bool _junk6 = false;
            double _junk8 = 0;
            bool _junk9 = false;
            double _junk11 = 0;
            double _junk12 = 0;
            double _junk13 = 0;
            // The caller's dividend amounts and times go through unchanged. Code 22 selects the
            // delta that accounts for dividends.
            x1a23d561c9ac116c(MethodDeltaDiv, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, Dividends, DividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm,
                0.0, 0.0, 0, ref _junk1, ref _junk2, ref CDelta, ref _junk13, ref _junk3, ref _junk4,
                ref _junk5, _junk6, ref _junk8, _junk9, ref _junk11, ref _junk12, ref _junk);
        }

        public double BinCallImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, double CallValue, int MaxIter)
        {
            string _LastErrorMessage = "Error in BinCallImpliedVolatility";
            double _value = 0;
            double _junk1 = 0;
            double _junk2 = 0;
            double _junk3 = 0;
            double _junk4 = 0;
            double _junk5 = 0;
            double _junk6 = 0;
            double _junk7 = 0;
            bool _junk8 = false;
            double _junk10 = 0;
            bool _junk11 = false;
            double _junk13 = 0;
            double _junk14 = 0;
            // The implied volatility search is seeded with a volatility of 0.1. The result comes
            // back through the last reference argument, not through the volatility argument.
            double _tempVol = 0.1;
            double[] junk3 = new double[] {};
            double[] junk4 = new double[] {};
            x1a23d561c9ac116c(7, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, _tempVol, DividendRate, junk3, junk4, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm,
                CallValue, 0.0, MaxIter, ref _junk1, ref _junk2, ref _junk3, ref _junk4,
                ref _junk5, ref _junk6, ref _junk7, _junk8, ref _junk10, _junk11, ref _junk13, ref _junk14, ref _value);
            // This method and BinImpliedVolatility pass the same code and arguments, so both
            // return the same result.
            return _value;
        }

        public double BinCallImpliedVolatilityDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, double CallValue, int MaxIter)
        {
            string _LastErrorMessage = "Error in BinCallImpliedVolatilityDiv";
            double _value = 0;
            double _junk1 = 0;
            double _junk2 = 0;
            double _junk3 = 0;
            double _junk4 = 0;
            double _junk5 = 0;
            double _junk6 = 0;
            double _junk7 = 0;
            bool _junk8 = false;
            double _junk10 = 0;
            bool _junk11 = false;
            double _junk13 = 0;
            double _junk14 = 0;
            double _tempVol = 0.1;
            // Code 27 is the dividend variant of the call implied volatility (7 + 20).
            x1a23d561c9ac116c(MethodImpliedVolatilityDiv, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, _tempVol, DividendRate, Dividends, DividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm,
                CallValue, 0.0, MaxIter, ref _junk1, ref _junk2, ref _junk3, ref _junk4,
                ref _junk5, ref _junk6, ref _junk7, _junk8, ref _junk10, _junk11, ref _junk13, ref _junk14, ref _value);
            return _value;
        }

        // Compute the price of the Binomial American call.
        public void BinCallPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CPrice)
        {
            string _LastErrorMessage = "Error in BinCallPrice";
            double _junk1 = 0;
            double _junk2 = 0;
            double _junk3 = 0;
            double _junk4 = 0;
            double _junk5 = 0;
            double _junk6 = 0;
            bool _junk7 = false;
            double _junk9 = 0;
            bool _junk10 = false;
            double _junk12 = 0;
            double _junk13 = 0;
            double _junk14 = 0;
            double[] _junk15 = new double[] {};
            double[] _junk16 = new double[] {};
            // Code 0 writes the price into the first reference output, which is bound to CPrice.
            x1a23d561c9ac116c(0, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, _junk15, _junk16, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref CPrice, ref _junk14, ref _junk1, ref _junk2,
                ref _junk3, ref _junk4, ref _junk5, _junk7, ref _junk9, _junk10, ref _junk12, ref _junk13, ref _junk6);
        }

        // Compute the price of the Binomial Dividend-paying American call.
        public void BinCallPriceDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CPrice)
        {
            string _LastErrorMessage = "Error in BinCallPriceDiv";
            double _junk1 = 0;
            double _junk2 = 0;
            double _junk3 = 0;
            double _junk4 = 0;
            double _junk5 = 0;
            double _junk6 = 0;
            bool _junk7 = false;
            double _junk9 = 0;
            bool _junk10 = false;
            double _junk12 = 0;
            double _junk13 = 0;
            double _junk14 = 0;
            // Code 20 prices with the discrete dividends given by the two arrays.
            x1a23d561c9ac116c(MethodPriceDiv, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, Dividends, DividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref CPrice, ref _junk14, ref _junk1, ref _junk2,
                ref _junk3, ref _junk4, ref _junk5, _junk7, ref _junk9, _junk10, ref _junk12, ref _junk13, ref _junk6);
        }

        public void BinDelta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CDelta, ref double PDelta)
        {
            string _LastErrorMessage = "Error in BinDelta";
            double _junk = 0;
            double _junk1 = 0;
            double _junk2 = 0;
            double _junk3 = 0;
            double _junk4 = 0;
            double _junk5 = 0;
            bool _junk6 = false;
            double _junk8 = 0;
            bool _junk9 = false;
            double _junk11 = 0;
            double _junk12 = 0;
            double[] _junk13 = new double[] {};
            double[] _junk14 = new double[] {};
            // Code 2 fills the third and fourth reference outputs with the call and put deltas.
            x1a23d561c9ac116c(2, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, _junk13, _junk14, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref _junk1, ref _junk2, ref CDelta, ref PDelta, ref _junk3, ref _junk4,
                ref _junk5, _junk6, ref _junk8, _junk9, ref _junk11, ref _junk12, ref _junk);
        }

        public void BinDeltaDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CDelta, ref double PDelta)
        {
            string _LastErrorMessage = "Error in BinDeltaDiv";
            double _junk = 0;
            double _junk1 = 0;
            double _junk2 = 0;
            double _junk3 = 0;
            double _junk4 = 0;
            double _junk5 = 0;
            bool _junk6 = false;
            double _junk8 = 0;
            bool _junk9 = false;
            double _junk11 = 0;
            double _junk12 = 0;
            x1a23d561c9ac116c(MethodDeltaDiv, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, Dividends, DividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref _junk1, ref _junk2, ref CDelta, ref PDelta, ref _junk3, ref _junk4,
                ref _junk5, _junk6, ref _junk8, _junk9, ref _junk11, ref _junk12, ref _junk);
        }

        public void BinGamma(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double Gamma)
        {
            string _LastErrorMessage = "Error in BinGamma";
            double _junk = 0;
            double _junk1 = 0;
            double _junk2 = 0;
            double _junk3 = 0;
            double _junk4 = 0;
            double _junk5 = 0;
            double _junk6 = 0;
            bool _junk7 = false;
            double _junk9 = 0;
            bool _junk10 = false;
            double _junk12 = 0;
            double _junk13 = 0;
            double[] _junk14 = new double[] {};
            double[] _junk15 = new double[] {};
            // Gamma comes back in the seventh reference output. All other outputs are discarded.
            x1a23d561c9ac116c(4, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, _junk14, _junk15, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref _junk1, ref _junk2, ref _junk3, ref _junk4,
                ref _junk5, ref _junk6, ref Gamma, _junk7, ref _junk9, _junk10, ref _junk12, ref _junk13, ref _junk);
        }

        public void BinGammaDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double Gamma)
        {
            string _LastErrorMessage = "Error in BinGammaDiv";
            double _junk = 0;
            double _junk1 = 0;
            double _junk2 = 0;
            double _junk3 = 0;
            double _junk4 = 0;
            double _junk5 = 0;
            double _junk6 = 0;
            bool _junk7 = false;
            double _junk9 = 0;
            bool _junk10 = false;
            double _junk12 = 0;
            double _junk13 = 0;
            // Code 24 is gamma with discrete dividends (4 + 20).
            x1a23d561c9ac116c(MethodGammaDiv, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, Volatility, DividendRate, Dividends, DividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref _junk1, ref _junk2, ref _junk3, ref _junk4,
                ref _junk5, ref _junk6, ref Gamma, _junk7, ref _junk9, _junk10, ref _junk12, ref _junk13, ref _junk);
        }

        public double BinImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, double CallValue, int MaxIter)
        {
            string _LastErrorMessage = "Error in BinImpliedVolatility";
            double _value = 0;
            double _junk1 = 0;
            double _junk2 = 0;
            double _junk3 = 0;
            double _junk4 = 0;
            double _junk5 = 0;
            double _junk6 = 0;
            double _junk7 = 0;
            bool _junk8 = false;
            double _junk10 = 0;
            bool _junk11 = false;
            double _junk13 = 0;
            double _junk14 = 0;
            double _tempVol = 0.1;

            double[] junk3 = new double[] {};
            double[] junk4 = new double[] {};
            x1a23d561c9ac116c(7, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, _tempVol, DividendRate, junk3, junk4, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm,
                CallValue, 0.0, MaxIter, ref _junk1, ref _junk2, ref _junk3, ref _junk4,
                ref _junk5, ref _junk6, ref _junk7, _junk8, ref _junk10, _junk11, ref _junk13, ref _junk14, ref _value);
            return _value;
        }

        public double BinImpliedVolatilityDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, double CallValue, int MaxIter)
        {
            string _LastErrorMessage = "Error in BinImpliedVolatilityDiv";
            double _value = 0;
            double _junk1 = 0;
            double _junk2 = 0;
            double _junk3 = 0;
            double _junk4 = 0;
            double _junk5 = 0;
            double _junk6 = 0;
            double _junk7 = 0;
            bool _junk8 = false;
            double _junk10 = 0;
            bool _junk11 = false;
            double _junk13 = 0;
            double _junk14 = 0;
            double _tempVol = 0.1;
            x1a23d561c9ac116c(MethodImpliedVolatilityDiv, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, _tempVol, DividendRate, Dividends, DividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm,
                CallValue, 0.0, MaxIter, ref _junk1, ref _junk2, ref _junk3, ref _junk4,
                ref _junk5, ref _junk6, ref _junk7, _junk8, ref _junk10, _junk11, ref _junk13, ref _junk14, ref _value);
            return _value;
        }

        public double BinImpliedVolatilityPut(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, double PutValue, int MaxIter)
        {
            string _LastErrorMessage = "Error in BinImpliedVolatilityPut";
            double _value = 0;
            double _junk1 = 0;
            double _junk2 = 0;
            double _junk3 = 0;
            double _junk4 = 0;
            double _junk5 = 0;
            double _junk6 = 0;
            double _junk7 = 0;
            bool _junk8 = false;
            double _junk10 = 0;
            bool _junk11 = false;
            double _junk13 = 0;
            double _junk14 = 0;
            double _tempVol = 0.1;
            double[] junk3 = new double[] {};
            double[] junk4 = new double[] {};
            // The put market value takes the second value slot and the call slot is 0.0. Code 8
            // selects the put search.
            x1a23d561c9ac116c(8, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, _tempVol, DividendRate, junk3, junk4, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm,
                0.0, PutValue, MaxIter, ref _junk1, ref _junk2, ref _junk3, ref _junk4,
                ref _junk5, ref _junk6, ref _junk7, _junk8, ref _junk10, _junk11, ref _junk13, ref _junk14, ref _value);
            return _value;
        }

        public double BinImpliedVolatilityPutDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, double PutValue, int MaxIter)
        {
            string _LastErrorMessage = "Error in BinImpliedVolatilityPutDiv";
            double _value = 0;
            double _junk1 = 0;
            double _junk2 = 0;
            double _junk3 = 0;
            double _junk4 = 0;
            double _junk5 = 0;
            double _junk6 = 0;
            double _junk7 = 0;
            bool _junk8 = false;
            double _junk10 = 0;
            bool _junk11 = false;
            double _junk13 = 0;
            double _junk14 = 0;
            double _tempVol = 0.1;
            // Code 28 is the put implied volatility with dividends (8 + 20).
            x1a23d561c9ac116c(MethodImpliedVolatilityPutDiv, _LastErrorMessage, StockPrice, ExercisePrice, InterestRate,
                TimeToMaturity, _tempVol, DividendRate, Dividends, DividendTimes, ModelType,
                ForeignInterestRate, BinSteps, FlagEurAm,
                0.0, PutValue, MaxIter, ref _junk1, ref _junk2, ref _junk3, ref _junk4,
                ref _junk5, ref _junk6, ref _junk7, _junk8, ref _junk10, _junk11, ref _junk13, ref _junk14, ref _value);
            return _value;
        }

        public void BinImpliedVolatilitySkew(double StockPrice, ref double[] ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double[] CallValue, ref double[] PutValue, int MaxIter, ref double[] IVolatilityCall, ref double[] IVolatilityPut)
        {
            string _LastErrorMessage = "Error in BinImpliedVolatilitySkew";
            // The error number is cleared before the rate conversion, so the check below only
            // reflects this call.
            x27c9cbdeff4fb450 = 0;
            InterestRate = xd31cebabd627a008(InterestRate);
            IVolatilityCall = new double[] {};
            IVolatilityPut = new double[] {};
            // The checks run in order. The step and exercise-style check runs only if the rate
            // conversion gave no error.
            if (x27c9cbdeff4fb450 != 0)
            {
                //  Invalid input parameter(s)
                _LastErrorMessage += " Invalid input parameter(s).";
            }
            else
            {
                // BinSteps and FlagEurAm are checked before any state is stored, so a rejected
                // request leaves the previous skew fields as they were.
                x27c9cbdeff4fb450 = xd8a0fad86501d83c(_LastErrorMessage, BinSteps, FlagEurAm);
                if (x27c9cbdeff4fb450 != 0)
                {
                    // Invalid input parameter(s)
                    _LastErrorMessage += " Invalid input parameter(s).";
                }
            }

            // On any input error the method returns with empty result arrays and starts no worker.
            if (x27c9cbdeff4fb450 == 0)
            {
                _LastErrorMessage = "No Error";
                x27c9cbdeff4fb450 = 0;
                x71b62cd0179d9059 = StockPrice;
                x01261acf61c1af30 = TimeToMaturity;
                xa3793e72634f162b = DividendRate;
                x4bbcd5fd30779fc1 = InterestRate;
                xe2fb6aad4d9bafcb = MaxIter;
                x98cbbc511a56790f = BinSteps;
                x572b66695f736cba = FlagEurAm;
                xf71dad5677518ff5 = ModelType;
                xbb86f2bfab73d171 = ForeignInterestRate;
                // The binomial skew always sets the skew mode to Mode1 before its worker starts.
                x32a7d1a33cda7fac = Mode1;
                x8d3b65d028ff3f8d = ExercisePrice.GetLength(0);
                x13aa2bfe28a87444 = ExercisePrice;
                x7433f5300f39691f = CallValue;
                x1408243e3f65a6d9 = PutValue;
                IVolatilityCall = new double[x8d3b65d028ff3f8d];
                IVolatilityPut = new double[x8d3b65d028ff3f8d];
                xe8fdf5b81b12d103 = IVolatilityCall;
                x3e3c2aca56f7d1fe = IVolatilityPut;
                if (m_ThreadMode)
                {
                    x6dc6b19fb548c129();
                    // The binomial skew uses a different worker method than the approximation
                    // skew, but both read the same skew fields.
                    x3ad142f8986f25b2 = new Thread(xf1c30503e7775999);
                    // The worker is started and monitored by the shared helper, which also
                    // receives the message text for this request.
                    x0e4b398da3fc8816(_LastErrorMessage);
                }
                else
                {
                    xf1c30503e7775999();
                }
            }
        }
    } // CLASS 
} // Namespace
