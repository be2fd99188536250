/*
 * Exposes the component's public pricing, Greek and implied-volatility entry points for binomial
 * trees (with and without discrete dividends), the BJE and BL model families, and part of the BS
 * family. Nearly every method is a thin wrapper around one of four core routines: BinCore,
 * BJECore, BLCore or BSCore. Each wrapper picks an operation code and an error-message prefix,
 * fills the core's long argument list with zeros, empty dividend arrays or throwaway locals for
 * the outputs it does not expose, and passes back only the results it names. The three skew
 * methods work differently: they copy their inputs into shared instance fields and then run a
 * parameterless worker method, either on a new thread or directly on the caller's thread,
 * depending on m_ThreadMode. Those fields belong to the instance, so each skew call overwrites
 * whatever an earlier call stored.
 */
using System.Windows.Forms;
namespace OptionsNet {
   public sealed partial class OptionsNET : System.ComponentModel.Component {
      /// <summary>
      /// Solves call and put implied volatilities for a whole strip of strikes on the
      /// dividend-aware binomial tree. Validation runs first, and the inputs are stored and the
      /// worker run only if validation passes. On invalid input nothing is stored and no worker
      /// runs. In that case the caller gets back the zero-length arrays assigned at the start, in
      /// place of whatever arrays it passed in.
      /// </summary>
      public void BinImpliedVolatilitySkewDiv(double StockPrice, ref double[] ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, ref double[] Dividends, ref double[] DividendTimes,  int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double[] CallValue, ref double[] PutValue, int MaxIter, ref double[] IVolatilityCall, ref double[] IVolatilityPut) {
         // On failure a suffix is appended to this message prefix. On success it is replaced by
         // "No Error", which is the text handed to RunWorker in thread mode.
         var text = "Error in BinImpliedVolatilitySkewDiv";
         _errorNumber = 0;
         // The rate is replaced before validation, so CheckModelInputs and everything stored later
         // see the adjusted value rather than the raw argument.
         InterestRate=EnsureNonZero(InterestRate);
         // Both outputs are reset to empty arrays first, so a failed validation leaves the caller
         // with length-0 arrays and not its own earlier ones. After a successful check they are
         // replaced by arrays sized to the strike count.
         IVolatilityCall = new double[0];
         IVolatilityPut = new double[0];
         // CheckModelInputs takes a volatility, but this method is solving for one, so a fixed 0.1
         // fills that slot for the check only. It is never stored or passed to the worker.
         var placeholderVolatility = 0.1;
         // Only the first strike goes through this check, and the remaining strikes are not
         // validated here. ExercisePrice must hold at least one element, because indexing [0] on
         // an empty array throws IndexOutOfRangeException before any error code is set.
         _errorNumber=CheckModelInputs(text, StockPrice, ExercisePrice[0], InterestRate, TimeToMaturity, placeholderVolatility, DividendRate, ModelType, ForeignInterestRate);
         if (_errorNumber != 0)
            text+=" Invalid input parameter(s).";
         else {
            // Tree parameters are checked only when the model inputs passed. _errorNumber
            // therefore holds the code of the first check that failed, and a later check never
            // overwrites an earlier failure.
            _errorNumber=ValidateBinoParam(text, BinSteps, FlagEurAm);
            if (_errorNumber != 0)
               text+=" Invalid input parameter(s).";
         }

         if (_errorNumber == 0) {
            // From here on the inputs are known to be valid. The message becomes "No Error", and
            // _errorNumber is set to 0 again even though it already is.
            text="No Error";
            _errorNumber=0;
            // The worker method takes no arguments, so these instance fields are the only way the
            // inputs reach it. Calling any skew method again on the same instance replaces them.
            _stockPrice=StockPrice;
            _timeToMaturity=TimeToMaturity;
            _dividendRate=DividendRate;
            _interestRate=InterestRate;
            _maxIter=MaxIter;
            _binSteps=BinSteps;
            _flagEurAm=FlagEurAm;
            _modelType=ModelType;
            _foreignInterestRate=ForeignInterestRate;
            // _skewMode is set on this binomial path only. The BJE and BL skew methods below leave
            // it untouched.
            _skewMode=Mode1;
            // _itemCount is the number of strikes and sizes both output arrays. The lengths of
            // CallValue, PutValue, Dividends and DividendTimes are not compared with it here.
            _itemCount=ExercisePrice.GetLength(0);
            // Assigning an array stores a reference, not a copy, so the worker reads the caller's
            // own strike, price and dividend arrays. If the caller changes them during a threaded
            // run, the worker sees the changes.
            _exercisePrices=ExercisePrice;
            _callValues=CallValue;
            _putValues=PutValue;
            _dividends=Dividends;
            _dividendTimes=DividendTimes;
            IVolatilityCall = new double[_itemCount];
            IVolatilityPut = new double[_itemCount];
            // These fields point at the same arrays just handed back through the ref parameters,
            // so whatever the worker writes into _callVolatilities and _putVolatilities appears in
            // the caller's IVolatilityCall and IVolatilityPut. With three strikes, for example,
            // both have length 3, and slot i belongs to ExercisePrice[i].
            _callVolatilities=IVolatilityCall;
            _putVolatilities=IVolatilityPut;
            // In thread mode the order is: InitWorker, then a new thread for the worker is stored
            // in _workerThread, then RunWorker receives the message text. Otherwise the worker
            // runs synchronously on the caller's thread, so the output arrays are filled by the
            // time this method returns.
            if (m_ThreadMode) {
               InitWorker();
               _workerThread=new System.Threading.Thread(BinImpliedVolatilitySkewDivThd);
               RunWorker(text);
            }
            else
               BinImpliedVolatilitySkewDivThd();
         }
      }
      /// <summary>
      /// Returns both call and put prices from one tree run. Every Greek and implied-volatility
      /// output is bound to a local and thrown away.
      /// </summary>
      public void BinPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CPrice, ref double PPrice) {
         var text = "Error in BinPrice";
         var unusedVolatility = 0.0;
         var unusedCallDelta = 0.0;
         var unusedPutDelta = 0.0;
         var unusedCallTheta = 0.0;
         var unusedPutTheta = 0.0;
         var unusedGamma = 0.0;
         var doVega = false;
         var unusedVega = 0.0;
         var doRho = false;
         var unusedCallRho = 0.0;
         var unusedPutRho = 0.0;
         // Fresh zero-length arrays stand for "no discrete dividends". This is all that separates
         // the non-dividend wrappers from their Div twins, apart from the method constant.
         var noDividends = new double[0];
         var noDividendTimes = new double[0];
         // The trailing 0.0, 0.0, 0 fill the call-value, put-value and iteration-count slots. The
         // implied-volatility wrappers put a market price and MaxIter in these slots, and for
         // pricing they stay zero.
         BinCore(MethodPrices, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, noDividends, noDividendTimes, ModelType, ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref CPrice, ref PPrice,  ref unusedCallDelta, ref unusedPutDelta, ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
      }
      /// <summary>
      /// Same as BinPrice except that the caller's Dividends and DividendTimes arrays are passed
      /// through by reference and MethodPricesDiv selects the dividend-aware mode.
      /// </summary>
      public void BinPriceDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CPrice, ref double PPrice) {
         var text = "Error in BinPriceDiv";
         var unusedVolatility = 0.0;
         var unusedCallDelta = 0.0;
         var unusedPutDelta = 0.0;
         var unusedCallTheta = 0.0;
         var unusedPutTheta = 0.0;
         var unusedGamma = 0.0;
         var doVega = false;
         var unusedVega = 0.0;
         var doRho = false;
         var unusedCallRho = 0.0;
         var unusedPutRho = 0.0;
         BinCore(MethodPricesDiv, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, Dividends, DividendTimes, ModelType, ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref CPrice, ref PPrice, ref unusedCallDelta, ref unusedPutDelta, ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
      }
      /// <summary>
      /// Full Greek set in one call. Unlike the single-Greek wrappers, which hard-code the flags,
      /// this one forwards the caller's DoVega and DoRho unchanged to BinCore.
      /// </summary>
      public void BinPriceGreeks(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CPrice, ref double PPrice, ref double CDelta, ref double PDelta, ref double CTheta, ref double PTheta, ref double Gamma, bool DoVega, ref double Vega, bool DoRho, ref double CRho, ref double PRho) {
         var text = "Error in BinPriceGreeks";
         var unusedVolatility = 0.0;
         var noDividends = new double[0];
         var noDividendTimes = new double[0];
         BinCore(MethodPriceGreeks, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, noDividends, noDividendTimes, ModelType, ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref CPrice, ref PPrice, ref CDelta, ref PDelta, ref CTheta, ref PTheta, ref Gamma, DoVega, ref Vega, DoRho, ref CRho, ref PRho, ref unusedVolatility);
      }
      /// <summary>
      /// Dividend-aware version of BinPriceGreeks. Only the implied-volatility slot gets a
      /// throwaway local, because every other output is exposed to the caller.
      /// </summary>
      public void BinPriceGreeksDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CPrice, ref double PPrice, ref double CDelta, ref double PDelta, ref double CTheta, ref double PTheta, ref double Gamma, bool DoVega, ref double Vega, bool DoRho, ref double CRho, ref double PRho) {
         var text = "Error in BinPriceGreeksDiv";
         var unusedVolatility = 0.0;
         BinCore(MethodPriceGreeksDiv, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, Dividends, DividendTimes, ModelType, ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref CPrice, ref PPrice, ref CDelta, ref PDelta, ref CTheta, ref PTheta, ref Gamma, DoVega, ref Vega, DoRho, ref CRho, ref PRho, ref unusedVolatility);
      }
      /// <summary>
      /// PDelta is bound to the put-delta slot of BinCore. The call delta, the prices and the other
      /// Greeks go to locals and are discarded.
      /// </summary>
      public void BinPutDelta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double PDelta) {
         var text = "Error in BinPutDelta";
         var unusedVolatility = 0.0;
         var unusedCallPrice = 0.0;
         var unusedPutPrice = 0.0;
         var unusedCallTheta = 0.0;
         var unusedPutTheta = 0.0;
         var unusedGamma = 0.0;
         var doVega = false;
         var unusedVega = 0.0;
         var doRho = false;
         var unusedCallRho = 0.0;
         var unusedPutRho = 0.0;
         var unusedCallDelta = 0.0;
         var noDividends = new double[0];
         var noDividendTimes = new double[0];
         BinCore(MethodDelta, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, noDividends, noDividendTimes, ModelType, ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref PDelta, ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
      }
      /// <summary>
      /// Dividend-aware put delta. It differs from BinPutDelta only in passing the caller's
      /// dividend arrays and using MethodDeltaDiv.
      /// </summary>
      public void BinPutDeltaDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double PDelta) {
         var text = "Error in BinPutDeltaDiv";
         var unusedVolatility = 0.0;
         var unusedCallPrice = 0.0;
         var unusedPutPrice = 0.0;
         var unusedCallTheta = 0.0;
         var unusedPutTheta = 0.0;
         var unusedGamma = 0.0;
         var doVega = false;
         var unusedVega = 0.0;
         var doRho = false;
         var unusedCallRho = 0.0;
         var unusedPutRho = 0.0;
         var unusedCallDelta = 0.0;
         BinCore(MethodDeltaDiv, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, Dividends, DividendTimes, ModelType, ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref PDelta, ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
      }
      /// <summary>
      /// Solves the put implied volatility on a binomial tree without discrete dividends. The
      /// result comes back through BinCore's last ref parameter, which no pricing wrapper exposes.
      /// </summary>
      public double BinPutImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, double PutValue, int MaxIter) {
         var text = "Error in BinPutImpliedVolatility";
         // This starts at 0.0, so 0.0 is what the method returns if BinCore never writes to it.
         var impliedVolatility = 0.0;
         var unusedCallPrice = 0.0;
         var unusedPutPrice = 0.0;
         var unusedCallDelta = 0.0;
         var unusedPutDelta = 0.0;
         var unusedCallTheta = 0.0;
         var unusedPutTheta = 0.0;
         var unusedGamma = 0.0;
         var doVega = false;
         var unusedVega = 0.0;
         var doRho = false;
         var unusedCallRho = 0.0;
         var unusedPutRho = 0.0;
         // The 0.1 goes into the volatility slot as the starting point for the search, which is
         // why the method takes no Volatility parameter.
         var startVolatility = 0.1;
         var noDividends = new double[0];
         var noDividendTimes = new double[0];
         // PutValue goes into the second market-value slot and MaxIter into the iteration slot.
         // The call-value slot stays 0.0 because only the put is being matched.
         BinCore(MethodImpliedVolatilityPut, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, startVolatility, DividendRate, noDividends, noDividendTimes, ModelType, ForeignInterestRate, BinSteps, FlagEurAm, 0.0, PutValue, MaxIter, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta, ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref impliedVolatility);
         return impliedVolatility;
      }
      /// <summary>
      /// Dividend-aware version of BinPutImpliedVolatility. It uses the same 0.1 start and slot
      /// layout but passes the caller's dividend arrays and MethodImpliedVolatilityPutDiv.
      /// </summary>
      public double BinPutImpliedVolatilityDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, double PutValue, int MaxIter) {
         var text = "Error in BinPutImpliedVolatilityDiv";
         var impliedVolatility = 0.0;
         var unusedCallPrice = 0.0;
         var unusedPutPrice = 0.0;
         var unusedCallDelta = 0.0;
         var unusedPutDelta = 0.0;
         var unusedCallTheta = 0.0;
         var unusedPutTheta = 0.0;
         var unusedGamma = 0.0;
         var doVega = false;
         var unusedVega = 0.0;
         var doRho = false;
         var unusedCallRho = 0.0;
         var unusedPutRho = 0.0;
         var startVolatility = 0.1;
         BinCore(MethodImpliedVolatilityPutDiv, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, startVolatility, DividendRate, Dividends, DividendTimes, ModelType, ForeignInterestRate, BinSteps, FlagEurAm, 0.0, PutValue, MaxIter, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta, ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref impliedVolatility);
         return impliedVolatility;
      }
      /// <summary>
      /// Returns only the put price. The call price goes to a local, and MethodPutPrice is passed
      /// in place of MethodPrices.
      /// </summary>
      public void BinPutPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignInterestRate,  int BinSteps, int FlagEurAm, ref double PPrice) {
         var text = "Error in BinPutPrice";
         var unusedVolatility = 0.0;
         var unusedCallDelta = 0.0;
         var unusedPutDelta = 0.0;
         var unusedCallTheta = 0.0;
         var unusedPutTheta = 0.0;
         var unusedGamma = 0.0;
         var doVega = false;
         var unusedVega = 0.0;
         var doRho = false;
         var unusedCallRho = 0.0;
         var unusedPutRho = 0.0;
         var unusedCallPrice = 0.0;
         var noDividends = new double[0];
         var noDividendTimes = new double[0];
         BinCore(MethodPutPrice, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, noDividends, noDividendTimes, ModelType, ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref unusedCallPrice, ref PPrice, ref unusedCallDelta, ref unusedPutDelta, ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
      }
      /// <summary>
      /// Dividend-aware put price. The caller's dividend arrays are forwarded by reference.
      /// </summary>
      public void BinPutPriceDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double PPrice) {
         var text = "Error in BinPutPriceDiv";
         var unusedVolatility = 0.0;
         var unusedCallDelta = 0.0;
         var unusedPutDelta = 0.0;
         var unusedCallTheta = 0.0;
         var unusedPutTheta = 0.0;
         var unusedGamma = 0.0;
         var doVega = false;
         var unusedVega = 0.0;
         var doRho = false;
         var unusedCallRho = 0.0;
         var unusedPutRho = 0.0;
         var unusedCallPrice = 0.0;
         BinCore(MethodPutPriceDiv, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, Dividends, DividendTimes, ModelType, ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref unusedCallPrice, ref PPrice, ref unusedCallDelta, ref unusedPutDelta, ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
      }
      /// <summary>
      /// Returns call and put rho from the non-dividend tree. Only CRho and PRho are bound to
      /// caller variables.
      /// </summary>
      public void BinRho(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CRho, ref double PRho) {
         var text = "Error in BinRho";
         var unusedVolatility = 0.0;
         var unusedCallPrice = 0.0;
         var unusedPutPrice = 0.0;
         var unusedCallDelta = 0.0;
         var unusedPutDelta = 0.0;
         var unusedCallTheta = 0.0;
         var unusedPutTheta = 0.0;
         var unusedGamma = 0.0;
         var doVega = false;
         var unusedVega = 0.0;
         // The rho flag is set here, though code 6 turns rho on whatever this flag says.
         var doRho = true;
         var noDividends = new double[0];
         var noDividendTimes = new double[0];
         BinCore(MethodRho, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, noDividends, noDividendTimes, ModelType, ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta, ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref CRho, ref PRho, ref unusedVolatility);
      }
      /// <summary>
      /// Dividend-aware rho. It sets the rho flag to true, as BinRho does, and passes MethodRhoDiv.
      /// </summary>
      public void BinRhoDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CRho, ref double PRho) {
         var text = "Error in BinRhoDiv";
         var unusedVolatility = 0.0;
         var unusedCallPrice = 0.0;
         var unusedPutPrice = 0.0;
         var unusedCallDelta = 0.0;
         var unusedPutDelta = 0.0;
         var unusedCallTheta = 0.0;
         var unusedPutTheta = 0.0;
         var unusedGamma = 0.0;
         var doVega = false;
         var unusedVega = 0.0;
         var doRho = true;
         BinCore(MethodRhoDiv, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, Dividends, DividendTimes, ModelType, ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta, ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref CRho, ref PRho, ref unusedVolatility);
      }
      /// <summary>
      /// Returns call and put theta. Both Greek flags are false, and the price and other Greek
      /// outputs are discarded.
      /// </summary>
      public void BinTheta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CTheta, ref double PTheta) {
         var text = "Error in BinTheta";
         var unusedVolatility = 0.0;
         var unusedCallPrice = 0.0;
         var unusedPutPrice = 0.0;
         var unusedCallDelta = 0.0;
         var unusedPutDelta = 0.0;
         var unusedGamma = 0.0;
         var doVega = false;
         var unusedVega = 0.0;
         var doRho = false;
         var unusedCallRho = 0.0;
         var unusedPutRho = 0.0;
         var noDividends = new double[0];
         var noDividendTimes = new double[0];
         BinCore(MethodTheta, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, noDividends, noDividendTimes, ModelType, ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta, ref CTheta, ref PTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
      }
      /// <summary>
      /// Dividend-aware theta, with the caller's dividend arrays forwarded unchanged.
      /// </summary>
      public void BinThetaDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double[] Dividends, ref double[] DividendTimes,  int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double CTheta, ref double PTheta) {
         var text = "Error in BinThetaDiv";
         var unusedVolatility = 0.0;
         var unusedCallPrice = 0.0;
         var unusedPutPrice = 0.0;
         var unusedCallDelta = 0.0;
         var unusedPutDelta = 0.0;
         var unusedGamma = 0.0;
         var doVega = false;
         var unusedVega = 0.0;
         var doRho = false;
         var unusedCallRho = 0.0;
         var unusedPutRho = 0.0;
         BinCore(MethodThetaDiv, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, Dividends, DividendTimes, ModelType, ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta, ref CTheta, ref PTheta, ref unusedGamma, doVega, ref unusedVega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
      }
      /// <summary>
      /// Returns vega, which has a single value and no call/put pair. This is the only non-dividend
      /// single-Greek wrapper that passes true for the vega flag.
      /// </summary>
      public void BinVega(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double Vega) {
         var text = "Error in BinVega";
         var unusedVolatility = 0.0;
         var unusedCallPrice = 0.0;
         var unusedPutPrice = 0.0;
         var unusedCallDelta = 0.0;
         var unusedPutDelta = 0.0;
         var unusedCallTheta = 0.0;
         var unusedPutTheta = 0.0;
         var unusedGamma = 0.0;
         var doVega = true;
         var doRho = false;
         var unusedCallRho = 0.0;
         var unusedPutRho = 0.0;
         var noDividends = new double[0];
         var noDividendTimes = new double[0];
         BinCore(MethodVega, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, noDividends, noDividendTimes, ModelType, ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta, ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref Vega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
      }
      /// <summary>
      /// Dividend-aware vega. Its flags match BinVega: vega true, rho false.
      /// </summary>
      public void BinVegaDiv(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double[] Dividends, ref double[] DividendTimes, int ModelType, double ForeignInterestRate, int BinSteps, int FlagEurAm, ref double Vega) {
         var text = "Error in BinVegaDiv";
         var unusedVolatility = 0.0;
         var unusedCallPrice = 0.0;
         var unusedPutPrice = 0.0;
         var unusedCallDelta = 0.0;
         var unusedPutDelta = 0.0;
         var unusedCallTheta = 0.0;
         var unusedPutTheta = 0.0;
         var unusedGamma = 0.0;
         var doVega = true;
         var doRho = false;
         var unusedCallRho = 0.0;
         var unusedPutRho = 0.0;
         BinCore(MethodVegaDiv, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, Dividends, DividendTimes, ModelType, ForeignInterestRate, BinSteps, FlagEurAm, 0.0, 0.0, 0, ref unusedCallPrice, ref unusedPutPrice, ref unusedCallDelta, ref unusedPutDelta, ref unusedCallTheta, ref unusedPutTheta, ref unusedGamma, doVega, ref Vega, doRho, ref unusedCallRho, ref unusedPutRho, ref unusedVolatility);
      }
      /// <summary>
      /// The integer codes these BJE wrappers pass to BJECore are 0 call price, 1 put price, 2
      /// delta, 3 theta, 4 gamma, 5 vega, 6 rho, 7 call implied volatility and 8 put implied
      /// volatility. The BL and BS wrappers below pass the same numbers for the same results.
      /// </summary>
      public double BJECallPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate) {
         var text = "Error in BJECallPrice:";
         var unused = 0.0;
         var callPrice = 0.0;
         // The first ref slot receives the call price. The second is a throwaway, because the
         // call-price mode exposes one value.
         BJECore(0, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, ModelType, ForeignRate, 0.0, 0.0, 0, ref callPrice, ref unused);
         return callPrice;
      }
      /// <summary>
      /// Delta, theta and rho fill both ref slots, call first and put second, so the caller's
      /// variables are bound directly with no locals.
      /// </summary>
      public void BJEDelta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate, ref double CDelta, ref double PDelta) {
         var text = "Error in BJEDelta: ";
         BJECore(2, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, ModelType, ForeignRate, 0.0, 0.0, 0, ref CDelta, ref PDelta);
      }
      /// <summary>
      /// Gamma has one value, which lands in the first ref slot. The second slot gets a throwaway.
      /// </summary>
      public void BJEGamma(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate, ref double Gamma) {
         var text = "Error in BJEGamma: ";
         var unused = 0.0;
         BJECore(4, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, ModelType, ForeignRate, 0.0, 0.0, 0, ref Gamma, ref unused);
      }
      /// <summary>
      /// As in the binomial wrappers, a literal 0.1 fills the volatility slot as the start.
      /// CallValue goes in the call slot, the put slot stays 0.0, and the solved volatility is read
      /// back from the first ref slot.
      /// </summary>
      public double BJEImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignRate, double CallValue, int MaxIter) {
         var text = "Error in BJEImpliedVolatility: ";
         var unused = 0.0;
         var impliedVolatility = 0.0;
         BJECore(7, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, 0.1, DividendRate, ModelType, ForeignRate, CallValue, 0.0, MaxIter, ref impliedVolatility, ref unused);
         return impliedVolatility;
      }
      /// <summary>
      /// Mirror of BJEImpliedVolatility for puts. PutValue goes in the put slot and 0.0 in the call
      /// slot, and the answer again comes back in the first ref slot.
      /// </summary>
      public double BJEImpliedVolatilityPut(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignRate, double PutValue, int MaxIter) {
         var text = "Error in BJEImpliedVolatilityPut: ";
         var unused = 0.0;
         var impliedVolatility = 0.0;
         BJECore(8, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, 0.1, DividendRate, ModelType, ForeignRate, 0.0, PutValue, MaxIter, ref impliedVolatility, ref unused);
         return impliedVolatility;
      }
      /// <summary>
      /// Skew for the BJE model. Unlike the binomial version, it runs no input validation and goes
      /// straight to storing fields and running the worker, with _errorNumber cleared to 0 first.
      /// </summary>
      public void BJEImpliedVolatilitySkew(double StockPrice, ref double[] ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, int ModelType, double ForeignRate, ref double[] CallValue, ref double[] PutValue, int MaxIter, ref double[] IVolatilityCall, ref double[] IVolatilityPut) {
         var text = "Error in BJEImpliedVolatilitySkew";
         // The output arrays are emptied before the rate is used, so no earlier arrays from the
         // caller survive. They are then replaced by arrays sized to the strike count.
         InterestRate=EnsureNonZero(InterestRate);
         IVolatilityCall = new double[0];
         IVolatilityPut = new double[0];
         _errorNumber = 0;
         _stockPrice = StockPrice;
         _timeToMaturity = TimeToMaturity;
         _dividendRate = DividendRate;
         _modelType = ModelType;
         // The foreign rate is stored in _foreignRate, not in the _foreignInterestRate field that
         // the binomial skew path sets. No tree-step, exercise-style or dividend-array fields are
         // written on this path.
         _foreignRate = ForeignRate;
         _interestRate = InterestRate;
         _maxIter = MaxIter;
         // This must come before the output arrays are allocated, because _itemCount sizes them.
         // An empty ExercisePrice gives _itemCount 0 and two empty output arrays.
         _itemCount = ExercisePrice.GetLength(0);
         _exercisePrices = ExercisePrice;
         _callValues = CallValue;
         _putValues = PutValue;
         IVolatilityCall = new double[_itemCount];
         IVolatilityPut = new double[_itemCount];
         // Aliasing the ref outputs means the worker's writes reach the caller's arrays, in the
         // same way as in the binomial skew method.
         _callVolatilities = IVolatilityCall;
         _putVolatilities = IVolatilityPut;
         // This uses the same three-step thread sequence as the binomial skew method, with the BJE
         // worker. Without thread mode the worker runs inline before the method returns.
         if (m_ThreadMode) {
            InitWorker();
            _workerThread = new System.Threading.Thread(BJEImpliedVolatilitySkewThd);
            RunWorker(text);
         }
         else
            BJEImpliedVolatilitySkewThd();
      }
      public double BJEPutPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate) {
         var text = "Error in BJEPutPrice: ";
         var unused = 0.0;
         var putPrice = 0.0;
         BJECore(1, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, ModelType, ForeignRate, 0.0, 0.0, 0, ref putPrice, ref unused);
         return putPrice;
      }
      public void BJERho(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate, ref double CRho, ref double PRho) {
         var text = "Error in BJERho: ";
         BJECore(6, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, ModelType, ForeignRate, 0.0, 0.0, 0, ref CRho, ref PRho);
      }
      public void BJETheta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate, ref double CTheta, ref double PTheta) {
         var text = "Error in BJETheta: ";
         BJECore(3, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, ModelType, ForeignRate, 0.0, 0.0, 0, ref CTheta, ref PTheta);
      }
      public void BJEVega(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, int ModelType, double ForeignRate, ref double Vega) {
         var text = "Error in BJEVega: ";
         var unused = 0.0;
         BJECore(5, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, ModelType, ForeignRate, 0.0, 0.0, 0, ref Vega, ref unused);
      }
      /// <summary>
      /// The BL wrappers always pass 0.0 in the argument after Volatility, followed by the
      /// call-value, put-value and iteration slots. This one fills none of them.
      /// </summary>
      public double BLCallPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility) {
         var text = "Error in BLCallPrice:";
         var unused = 0.0;
         var callPrice = 0.0;
         // The call price comes back in the first ref slot, and the second slot is a throwaway.
         BLCore(0, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, 0.0, 0.0, 0.0, 0, ref callPrice, ref unused);
         return callPrice;
      }
      /// <summary>
      /// Delta fills both ref slots, so CDelta and PDelta are bound directly.
      /// </summary>
      public void BLDelta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, ref double CDelta, ref double PDelta) {
         var text = "Error in BLDelta: ";
         BLCore(2, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, 0.0, 0.0, 0.0, 0, ref CDelta, ref PDelta);
      }
      /// <summary>
      /// Gamma comes back in the first ref slot only.
      /// </summary>
      public void BLGamma(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, ref double Gamma) {
         var text = "Error in BLGamma: ";
         var unused = 0.0;
         BLCore(4, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, 0.0, 0.0, 0.0, 0, ref Gamma, ref unused);
      }
      /// <summary>
      /// Starts the search at a literal 0.1. CallValue goes in the call-value slot and MaxIter in
      /// the iteration slot, and the solved volatility returns in the first ref slot.
      /// </summary>
      public double BLImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double CallValue, int MaxIter) {
         var text = "Error in BLImpliedVolatility: ";
         var unused = 0.0;
         var impliedVolatility = 0.0;
         BLCore(7, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, 0.1, 0.0, CallValue, 0.0, MaxIter, ref impliedVolatility, ref unused);
         return impliedVolatility;
      }
      /// <summary>
      /// Put counterpart of BLImpliedVolatility. PutValue goes in the put-value slot and the
      /// call-value slot stays 0.0.
      /// </summary>
      public double BLImpliedVolatilityPut(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double PutValue, int MaxIter) {
         var text = "Error in BLImpliedVolatilityPut: ";
         var unused = 0.0;
         var impliedVolatility = 0.0;
         BLCore(8, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, 0.1, 0.0, 0.0, PutValue, MaxIter, ref impliedVolatility, ref unused);
         return impliedVolatility;
      }
      /// <summary>
      /// Skew for the BL model. Like the BJE version it skips validation, but it stores only spot,
      /// maturity, rate, iteration limit, strikes, prices and outputs. Dividend, model-type and
      /// foreign-rate fields keep whatever an earlier call left in them.
      /// </summary>
      public void BLImpliedVolatilitySkew(double StockPrice, ref double[] ExercisePrice, double InterestRate, double TimeToMaturity, ref double[] CallValue, ref double[] PutValue, int MaxIter, ref double[] IVolatilityCall, ref double[] IVolatilityPut) {
         var text = "Error in BLImpliedVolatilitySkew";
         InterestRate=EnsureNonZero(InterestRate);
         IVolatilityCall = new double[0];
         IVolatilityPut = new double[0];
         _errorNumber = 0;
         _stockPrice = StockPrice;
         _timeToMaturity = TimeToMaturity;
         _interestRate = InterestRate;
         _maxIter = MaxIter;
         // The strike count sizes both output arrays. CallValue and PutValue are stored by
         // reference with no length check against it.
         _itemCount = ExercisePrice.GetLength(0);
         _exercisePrices = ExercisePrice;
         _callValues = CallValue;
         _putValues = PutValue;
         IVolatilityCall = new double[_itemCount];
         IVolatilityPut = new double[_itemCount];
         _callVolatilities = IVolatilityCall;
         _putVolatilities = IVolatilityPut;
         // This uses the same thread-or-inline choice as the other skew methods, with the BL
         // worker.
         if (m_ThreadMode) {
            InitWorker();
            _workerThread = new System.Threading.Thread(BLImpliedVolatilitySkewThd);
            RunWorker(text);
         }
         else
            BLImpliedVolatilitySkewThd();
      }
      /// <summary>
      /// The put price comes back in the first ref slot under code 1.
      /// </summary>
      public double BLPutPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility) {
         var text = "Error in BLPutPrice: ";
         var unused = 0.0;
         var putPrice = 0.0;
         BLCore(1, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, 0.0, 0.0, 0.0, 0, ref putPrice, ref unused);
         return putPrice;
      }
      /// <summary>
      /// Rho fills both ref slots, call then put.
      /// </summary>
      public void BLRho(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, ref double CRho, ref double PRho) {
         var text = "Error in BLRho: ";
         BLCore(6, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, 0.0, 0.0, 0.0, 0, ref CRho, ref PRho);
      }
      /// <summary>
      /// Theta fills both ref slots, call then put.
      /// </summary>
      public void BLTheta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, ref double CTheta, ref double PTheta) {
         var text = "Error in BLTheta: ";
         BLCore(3, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, 0.0, 0.0, 0.0, 0, ref CTheta, ref PTheta);
      }
      /// <summary>
      /// Vega comes back in the first ref slot, and the second is a throwaway.
      /// </summary>
      public void BLVega(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, ref double Vega) {
         var text = "Error in BLVega: ";
         var unused = 0.0;
         BLCore(5, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, 0.0, 0.0, 0.0, 0, ref Vega, ref unused);
      }
      /// <summary>
      /// BS call price under code 0, with DividendRate passed straight through. The market-value
      /// and iteration slots are 0.0 and 0.
      /// </summary>
      public double BSCallPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate) {
         var text = "Error in BSCallPrice:";
         var unused = 0.0;
         var callPrice = 0.0;
         BSCore(0, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, 0.0, 0.0, 0, ref callPrice, ref unused);
         return callPrice;
      }
      /// <summary>
      /// This overload still passes code 0 but puts marketValue in the call-value slot and 100 in
      /// the iteration slot. Its return value is whatever BSCore writes to the first ref slot.
      /// </summary>
      public double BSCallPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate,double marketValue) {
         var text = "Error in BSCallPrice:";
         var unused = 0.0;
         var callPrice = 0.0;
         BSCore(0, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, marketValue, 0.0, 100, ref callPrice, ref unused);
         return callPrice;
      }

      /// <summary>
      /// BS delta under code 2, with call and put deltas written straight into the caller's
      /// variables.
      /// </summary>
      public void BSDelta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double CDelta, ref double PDelta) {
         var text = "Error in BSDelta: ";
         BSCore(2, text, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, DividendRate, 0.0, 0.0, 0, ref CDelta, ref PDelta);
      }
   }
}
