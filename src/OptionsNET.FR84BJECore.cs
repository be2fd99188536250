/*
 * Prices options, computes their sensitivities and backs out implied volatilities for two model
 * families, chosen by an integer method code in FR84Core and BJECore. Each core validates inputs,
 * runs one pricing or bisection routine, writes results through two ref outputs that stay at -999
 * on failure, and then raises Done with the message and the _errorNumber field. The skew thread
 * entry points wrap a per-strike bisection solver between BeginWorker and EndWorker; the solver
 * reads and writes shared fields set before the run and stops early when EndThread is set. Smaller
 * helpers difference tree grids, take vega and a bumped-rate rho, check arguments, swap array
 * entries, and load a delimited text matrix.
 */
#region Using Directives 
using System;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;
#endregion

namespace OptionsNet
{
    /// <summary>
    /// This is the Option.NET File, allowing C# to interface with the Zenrilin Pricing Library. 
    /// </summary>

    public sealed partial class OptionsNET : System.ComponentModel.Component
    {

        #region Overhead Functions

        /// <summary>
        /// Finite-difference kernel. binMethod selects which grid slice is differenced: 0 takes
        /// column 1 between rows 0 and 1, anything else takes column 2 between rows 0 and 2. Both
        /// results share the same divisor so they stay on one scale.
        /// </summary>
        private void ComputeTreeDelta(int binMethod, double dividendValue, double stockPrice, double up, double down, double upSquared, double downSquared, double[,] callTree, double[,] putTree, ref double callDelta, ref double putDelta)
        {
            // Stays a double, so a zero spread (stock equal to dividendValue, or up equal to down)
            // gives infinity or NaN rather than an exception.
            double priceSpread;

            if (binMethod == 0)
            {
                // For example, stock 100, no dividend, up 1.1 and down 0.9 give a spread of 100 ×
                // 0.2 = 20; a call grid change of 4 then yields a delta of 0.2.
                priceSpread = (stockPrice - dividendValue) * (up - down);
                callDelta = (callTree[1, 1] - callTree[0, 1]) / priceSpread;
                putDelta = (putTree[1, 1] - putTree[0, 1]) / priceSpread;
            }
            else
            {
                // The two-step slice uses up² − down², which matches the wider price gap between
                // the nodes being compared.
                priceSpread = (stockPrice - dividendValue) * (upSquared - downSquared);
                callDelta = (callTree[2, 2] - callTree[0, 2]) / priceSpread;
                putDelta = (putTree[2, 2] - putTree[0, 2]) / priceSpread;
            }
        }
        /// <summary>
        /// Method codes: 0 call, 1 put, 2 delta, 3 theta, 4 gamma, 5 vega, 6 rho, 7 implied
        /// volatility from a call price, 8 implied volatility from a put price. Delta, theta and
        /// rho fill both outputs; the others fill only returnValue1.
        /// </summary>
        private void FR84Core(int Method, string ErrMess, double Stock, double Strike, double Rate, double CalDaysToMaturity, double CalDaysPerYear, double TradingDaysToMaturity, double TradingDaysPerYear, double Vol, double DividendRate, double CallVal, double PutVal, int MaxIter, ref double returnValue1, ref double returnValue2)
        {
            DoneEventArgs e;
            double volhigh = _maxVolatility; // max allowable volatility
            double vollow = 0; // minimum allowable volatility
            // -999 is the failure sentinel; it stays in place whenever validation fails or the
            // method code is unknown.
            returnValue1 = -999;
            returnValue2 = -999;


            // A nonzero code skips the whole switch but still reaches the Done event below.
            _errorNumber = tstInputs(ErrMess, Stock, Strike, Rate, CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, Vol, DividendRate);
            if (_errorNumber != 0) ErrMess += " Invalid input parameter(s).";

            // Runs before the validity check, so Rate is adjusted even on a failed call; only the
            // adjusted value reaches the pricing routines.
            Rate = EnsureNonZero(Rate);
            if (_errorNumber == 0)
            {
                // ErrMess is a value parameter, so this text reaches listeners only through
                // DoneEventArgs, not through the caller's variable.
                ErrMess = "No error";
                switch (Method)
                {
                    case 0:
                        // The leading 1 is passed the same way to every FR84 routine in this
                        // switch.
                        returnValue1 = CalcFR84Call(1, Stock, Strike, Rate, CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, DividendRate, Vol);
                        break;
                    case 1:
                        returnValue1 = CalcFR84Put(1, Stock, Strike, Rate, CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, DividendRate, Vol);
                        break;
                    case 2:
                        CalcFR84Delta(1, Stock, Strike, Rate, CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, DividendRate, Vol, ref returnValue1, ref returnValue2);
                        break;
                    case 3:
                        CalcFR84Theta(1, Stock, Strike, Rate, CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, DividendRate, Vol, ref returnValue1, ref returnValue2);
                        break;
                    case 4:
                        CalcFR84Gamma(1, Stock, Strike, Rate, CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, DividendRate, Vol, ref returnValue1);
                        break;
                    case 5:
                        CalcFR84Vega(1, Stock, Strike, Rate, CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, DividendRate, Vol, ref returnValue1);
                        break;
                    case 6:
                        CalcFR84Rho(1, Stock, Strike, Rate, CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, DividendRate, Vol, ref returnValue1, ref returnValue2);
                        break;
                    case 7:
                        // Bisection on [0, volhigh]. A model value above the target means the
                        // trial volatility is too high, so the upper bound drops; otherwise the
                        // lower bound rises. This relies on the value increasing with volatility.
                        // The interval halves on each pass. For example, with an upper bound of 5,
                        // 23 passes bring the width to about 6e-7, below Precision. The loop also
                        // stops early when EndThread is set or after MaxIter passes, so a
                        // cancelled run returns the midpoint reached so far.
                        int callIterations = 0;
                        do
                        {
                            // Trace with a target of 10: if the midpoint prices at 30, the high
                            // bound moves down to that midpoint; if it prices at 6, the low bound
                            // moves up instead.
                            Vol = (vollow + volhigh) / 2;
                            if (Math.Abs(CalcFR84Call(1, Stock, Strike, Rate, CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, DividendRate, Vol)) > CallVal)
                            {
                                volhigh = (vollow + volhigh) / 2;
                            }
                            else
                            {
                                vollow = (vollow + volhigh) / 2;
                            }
                            callIterations++;
                        }
                        while (volhigh - vollow > Precision & !EndThread && callIterations < MaxIter);

                        // The reported value is the centre of the last interval, not the last
                        // trial volatility.
                        Vol = (vollow + volhigh) / 2;

                        // A midpoint within Precision of the lower bound is reported as exactly
                        // zero, so a target at or below the zero-volatility value gives 0 rather
                        // than a tiny residue.
                        if (Vol < Precision)
                        {
                            Vol = 0;
                        }

                        returnValue1 = Vol;
                        break;
                    case 8:
                        // Same bisection as case 7, but the put value is compared directly with
                        // PutVal.
                        int putIterations = 0;
                        do
                        {
                            Vol = (vollow + volhigh) / 2;
                            if (CalcFR84Put(1, Stock, Strike, Rate, CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, DividendRate, Vol) > PutVal)
                            {
                                volhigh = (vollow + volhigh) / 2;
                            }
                            else
                            {
                                vollow = (vollow + volhigh) / 2;
                            }
                            putIterations++;
                        }
                        while (volhigh - vollow > Precision & !EndThread && putIterations < MaxIter);

                        Vol = (vollow + volhigh) / 2;

                        if (Vol < Precision)
                        {
                            Vol = 0;
                        }

                        returnValue1 = Vol;
                        break;
                    default:
                        // Overwrites the zero code so listeners see 6010 for an unknown method.
                        _errorNumber = 6010;
                        ErrMess = ErrMess + " Invalid input parameter(s).";
                        returnValue1 = -999;
                        returnValue2 = -999;
                        break;
                }
            }

            // Raised on every path, success or failure, after the outputs are set.
            e = new DoneEventArgs(ErrMess, _errorNumber);
            try
            {
                // Invoking Done with no subscribers throws NullReferenceException; that and any
                // handler exception are swallowed by the empty catch.
                Done(this, e);
            }
            catch { }
        }
        /// <summary>
        /// Returns 0 when every check passes; each failed check throws OptionsNETException with
        /// ErrMess as the message prefix. Checks run in order: fewer than 3 rows, a day count
        /// outside 1 to 367, then rank.
        /// </summary>
        private int CheckHist(string ErrMess, ref double[,] data, int days)
        {
            int ret = 0;
            if (data.GetLength(0) < 3)
            {
                ret = 5070;
                throw new OptionsNETException(ErrMess + " Invalid input data array.");
            }
            if (days < 1 || days > 367)
            {
                ret = 3053;
                throw new OptionsNETException(ErrMess + " Invalid number of trading days.");
            }
            if (data.Rank > 2)
            {
                ret = 3055;
                throw new OptionsNETException(ErrMess + " Input array must be 2-D (" + data.Rank + "-d array detected).");
            }
            return ret;
        }
        /// <summary>
        /// Skew runs share one pattern: BeginWorker before the run and EndWorker after it.
        /// EndWorker runs whether or not the launcher threw. A user interruption maps to code
        /// 9000; any other exception maps to 6016 with the skew error text.
        /// </summary>
        private void FR84ImpliedVolatilitySkewThd()
        {
            // BeginWorker comes before any solver work, and EndWorker is the last step whether the
            // solver finished or threw.
            BeginWorker();
            // Cleared so an earlier run's code does not remain after a successful skew run.
            _errorNumber = 0;
            try
            {
                // All arguments are shared fields set before the run; the volatility arrays are
                // filled in place, so callers read results from _callVolatilities and
                // _putVolatilities after EndWorker.
                SolveFR84VolatilitySkew(_stockPrice, ref _exercisePrices, _interestRate, _calDaysToMaturity, _calDaysPerYear, _tradingDaysToMaturity, _tradingDaysPerYear, _dividendRate, _callValues, _putValues, _maxIter, _callVolatilities, _putVolatilities, _itemCount);
            }
            catch (ZenrilinUserException) { _errorNumber = 9000; _lastErrorMessage = UserInterruptedText; }
            catch { _errorNumber = 6016; _lastErrorMessage = SkewErrorText; }
            EndWorker();
        }
        /// <summary>
        /// Outputs -999 when |Vol| is below 1e-12, so d1 and d2 are never requested at zero
        /// volatility. Otherwise the result is S·√T·φ(d1)·e^((carry−r)T), with carry and d1 taken
        /// from ComputeD1D2.
        /// </summary>
        private void CalcGBSVega(int ModelType, double Stock, double Strike, double Rate, double ForeignRate, double TTime, double DividendYield, double Vol, ref double retVal)
        {
            // carry, d1 and d2 are filled in by ComputeD1D2; the zero starts only satisfy definite
            // assignment.
            double carry = 0;
            double d1 = 0;
            double d2 = 0;
            double minVolatility = 1E-12;

            if (Math.Abs(Vol) < minVolatility)
            {
                retVal = -999;
            }
            else
            {
                ComputeD1D2(ModelType, Stock, Strike, Rate, ForeignRate, TTime, DividendYield, Vol, ref d1, ref d2, ref carry);

                // For example, Stock 100, TTime 1, d1 = 0 (φ = 0.3989) and carry equal to Rate
                // give 100 × 1 × 0.3989 × e⁰ ≈ 39.89.
                retVal = Stock * Math.Sqrt(TTime) * Z_PDF(d1) * Math.Exp((carry - Rate) * TTime);
            }
        }
        /// <summary>
        /// Same worker pattern as the FR84 skew thread, but times by _timeToMaturity alone and
        /// passes _modelType and _foreignRate to SolveBJEVolatilitySkew.
        /// </summary>
        private void BJEImpliedVolatilitySkewThd()
        {
            BeginWorker();
            _errorNumber = 0;
            try
            {
                SolveBJEVolatilitySkew(_stockPrice, ref _exercisePrices, _interestRate, _timeToMaturity, _dividendRate, _modelType, _foreignRate, _callValues, _putValues, _maxIter, _callVolatilities, _putVolatilities, _itemCount);
            }
            catch (ZenrilinUserException) { _errorNumber = 9000; _lastErrorMessage = UserInterruptedText; }
            catch { _errorNumber = 6016; _lastErrorMessage = SkewErrorText; }
            EndWorker();
        }
        /// <summary>
        /// Fills a caller-sized array: row counts up from 0 for each data line, and each row reads
        /// exactly columnCount values, so a short line or too many lines raises an index exception.
        /// </summary>
        private void ReadMatrixFile(ref double[,] data, long columnCount, string filepath, int delimittertype)
        {
            StreamReader iReadStream = null;
            System.IO.Stream iStream = new FileStream(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            iReadStream = new StreamReader(iStream);

            string aLine;

            // Codes: 0 space, 1 comma, 2 tab; any other code falls back to comma.
            char delimiter = ',';
            switch (delimittertype)
            {
                case 0:
                    delimiter = ' ';
                    break;
                case 1:
                    delimiter = ',';
                    break;
                case 2:
                    delimiter = '\t';
                    break;
                default:
                    delimiter = ',';
                    break;
            }

            long row = 0;
            try
            {
                // The finally block closes the reader, which also closes the underlying
                // FileStream, even when parsing throws.
                while ((aLine = iReadStream.ReadLine()) != null)
                {
                    string trimmed = aLine.Trim();
                    // Blank lines and lines whose first non-blank character is % are skipped and
                    // do not advance row.
                    if (trimmed != null && trimmed.CompareTo("") != 0 && trimmed.Substring(0, 1).CompareTo("%") != 0)
                    {
                        string[] vals = trimmed.Split(new[] { delimiter }, delimiter == ' ' ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
                        for (long col = 0; col < columnCount; ++col)
                        {
                            data[row, col] = Convert.ToDouble(vals[col].Trim());
                        }
                        row++;
                    }
                }
            }
            finally
            {
                iReadStream.Close();
            }
        }

        /// <summary>
        /// Sets _errorNumber to 3034 before throwing for order ≤ 0, so the code survives the
        /// exception; any positive order returns 0.
        /// </summary>
        private int sortOrderchk(string ErrMess, long order, string ErrString)
        {
            int ret = 0;
            if (order <= 0)
            {
                ret = 3034;
                _errorNumber = ret;
                throw new OptionsNETException(ErrString + " Order must be greater than zero.");
            }
            return ret;
        }
        /// <summary>
        /// Exchanges an element across two arrays: ary[posIndex] takes inputArray[negIndex] and
        /// receives the old value in return. With ary = {1,2}, inputArray = {3,4}, posIndex 0 and
        /// negIndex 1, ary becomes {4,2} and inputArray {3,1}; passing one array twice gives an
        /// ordinary in-place swap.
        /// </summary>
        static void sortSwapAtIndex(ref double[] ary, ref double[] inputArray, long posIndex, long negIndex)
        {
            double oldValue = ary[posIndex];
            ary[posIndex] = inputArray[negIndex];
            inputArray[negIndex] = oldValue;
        }

        /// <summary>
        /// Same flow as FR84Core, but validation and pricing take ModelType and ForeignRate in place of
        /// the day counts, and TTime as the only time.
        /// </summary>
        private void BJECore(int Method, string ErrMess, double Stock, double Strike, double Rate, double TTime, double Vol, double DividendRate, int ModelType, double ForeignRate, double CallVal, double PutVal, int MaxIter, ref double returnValue1, ref double returnValue2)
        {
            DoneEventArgs e;
            double volhigh = _maxVolatility; // max allowable volatility
            double vollow = 0; // minimum allowable volatility
            returnValue1 = -999;
            returnValue2 = -999;

            // CheckModelInputs takes the place of tstInputs; a nonzero result skips pricing but
            // still raises Done.
            _errorNumber = CheckModelInputs(ErrMess, Stock, Strike, Rate, TTime, Vol, DividendRate, ModelType, ForeignRate);
            if (_errorNumber != 0) ErrMess += " Invalid input parameter(s).";

            Rate = EnsureNonZero(Rate);
            if (_errorNumber == 0)
            {
                ErrMess = "No error";
                switch (Method)
                {
                    case 0:
                        // Unlike the FR84 routines, the BJE routines take no leading 1 and receive
                        // ModelType and ForeignRate instead.
                        returnValue1 = CalcBJECall(Stock, Strike, Rate, TTime, DividendRate, ModelType, ForeignRate, Vol);
                        break;
                    case 1:
                        returnValue1 = CalcBJEPut(Stock, Strike, Rate, TTime, DividendRate, ModelType, ForeignRate, Vol);
                        break;
                    case 2:
                        CalcBJEDelta(Stock, Strike, Rate, TTime, DividendRate, ModelType, ForeignRate, Vol, ref returnValue1, ref returnValue2);
                        break;
                    case 3:
                        CalcBJETheta(Stock, Strike, Rate, TTime, DividendRate, ModelType, ForeignRate, Vol, ref returnValue1, ref returnValue2);
                        break;
                    case 4:
                        CalcBJEGamma(Stock, Strike, Rate, TTime, DividendRate, ModelType, ForeignRate, Vol, ref returnValue1);
                        break;
                    case 5:
                        CalcBJEVega(Stock, Strike, Rate, TTime, DividendRate, ModelType, ForeignRate, Vol, ref returnValue1);
                        break;
                    case 6:
                        CalcBJERho(Stock, Strike, Rate, TTime, DividendRate, ModelType, ForeignRate, Vol, ref returnValue1, ref returnValue2);
                        break;
                    case 7:
                        // Same bisection as FR84Core case 7, now pricing through CalcBJECall.
                        int callIterations = 0;
                        do
                        {
                            Vol = (vollow + volhigh) / 2;
                            if (Math.Abs(CalcBJECall(Stock, Strike, Rate, TTime, DividendRate, ModelType, ForeignRate, Vol)) > CallVal)
                            {
                                volhigh = (vollow + volhigh) / 2;
                            }
                            else
                            {
                                vollow = (vollow + volhigh) / 2;
                            }
                            callIterations++;
                        }
                        while (volhigh - vollow > Precision & !EndThread && callIterations < MaxIter);

                        Vol = (vollow + volhigh) / 2;

                        if (Vol < Precision)
                        {
                            Vol = 0;
                        }

                        returnValue1 = Vol;
                        break;
                    case 8:
                        int putIterations = 0;
                        do
                        {
                            Vol = (vollow + volhigh) / 2;
                            if (CalcBJEPut(Stock, Strike, Rate, TTime, DividendRate, ModelType, ForeignRate, Vol) > PutVal)
                            {
                                volhigh = (vollow + volhigh) / 2;
                            }
                            else
                            {
                                vollow = (vollow + volhigh) / 2;
                            }
                            putIterations++;
                        }
                        while (volhigh - vollow > Precision & !EndThread && putIterations < MaxIter);

                        Vol = (vollow + volhigh) / 2;

                        if (Vol < Precision)
                        {
                            Vol = 0;
                        }

                        returnValue1 = Vol;
                        break;
                    default:
                        _errorNumber = 6010;
                        ErrMess = ErrMess + " Invalid input parameter(s).";
                        returnValue1 = -999;
                        returnValue2 = -999;
                        break;
                }
            }

            e = new DoneEventArgs(ErrMess, _errorNumber);
            try
            {
                // As in FR84Core, a missing subscriber or a throwing handler is absorbed by the
                // empty catch.
                Done(this, e);
            }
            catch { }
        }

        /// <summary>
        /// Builds the skew row by row. Each strike exercisePrices[row] gets its own bisection with fresh
        /// bounds: the call is solved against callPrices[row] and the put against putPrices[row].
        /// Results below Precision become 0. The iteration cap comes from the shared field, not from
        /// the maxiter argument.
        /// </summary>
        private void SolveBJEVolatilitySkew(double stock, ref double[] exercisePrices, double rate, double ttime, double dividendRate, int modelType, double foreignRate, double[] callPrices, double[] putPrices, int maxiter, double[] callVolatilities, double[] putVolatilities, long numRows)
        {
            // Only holds the trial midpoint; each row's result is taken from the final bounds, not
            // from this variable.
            double volatility = 1E-5;
            // Stays 1, so each row solves both a call and a put volatility.
            int putflag = 1;
            for (long row = 0; row < numRows; row++)
            {
                // Bounds reset for each row, so one strike's result never narrows the next
                // strike's search.
                double volhigh = _maxVolatility; // max allowable volatility
                double vollow = 0; // minimum allowable volatility

                int iterations = 0;
                do
                {
                    volatility = (volhigh + vollow) / 2;
                    if (CalcBJECall(stock, exercisePrices[row], rate, ttime, dividendRate, modelType, foreignRate, volatility) > callPrices[row])
                    {
                        volhigh = (volhigh + vollow) / 2;
                    }
                    else
                    {
                        vollow = (volhigh + vollow) / 2;
                    }
                    iterations++;
                }
                while (volhigh - vollow > Precision & !EndThread && iterations < _maxIter);

                // Written as each row finishes, so a run stopped through EndThread leaves earlier
                // rows fully solved and the current row at a partial midpoint.
                callVolatilities[row] = (volhigh + vollow) / 2;
                if (callVolatilities[row] < Precision) callVolatilities[row] = 0;

                if (putflag == 1)
                {
                    // The put search restarts from the full range rather than from the call
                    // result.
                    volhigh = _maxVolatility; // max allowable volatility
                    vollow = 0; // minimum allowable volatility
                    iterations = 0;
                    do
                    {
                        volatility = (volhigh + vollow) / 2;
                        if (CalcBJEPut(stock, exercisePrices[row], rate, ttime, dividendRate, modelType, foreignRate, volatility) > putPrices[row])
                        {
                            volhigh = (volhigh + vollow) / 2;
                        }
                        else
                        {
                            vollow = (volhigh + vollow) / 2;
                        }
                        iterations++;
                    }
                    while (volhigh - vollow > Precision & !EndThread && iterations < _maxIter);
                    putVolatilities[row] = (volhigh + vollow) / 2;
                    if (putVolatilities[row] < Precision) putVolatilities[row] = 0;
                }
            }
        }
        /// <summary>
        /// Same skew procedure priced with CalcGBSCall and CalcGBSPut, with the second rate-like
        /// argument fixed at 0. Here the counter rises before each evaluation, and the cap is the
        /// maxiter argument.
        /// </summary>
        private void SolveBSVolatilitySkew(double stock, ref double[] exercisePrices, double rate, double ttime, double dividendRate, ref double[] callPrices, ref double[] putPrices, int maxiter, ref double[] callVolatilities, ref double[] putVolatilities, long numRows)
        {
            // Declared outside the loop but reset to 0 for each row and each put search, so the
            // cap applies per bisection.
            long iterations = 0;
            double volatility = 1E-5;
            int putflag = 1;
            for (long row = 0; row < numRows; row++)
            {
                double volhigh = _maxVolatility; // max allowable volatility
                double vollow = 0; // minimum allowable volatility
                iterations = 0;
                do
                {
                    // Incrementing first means the loop stops after maxiter evaluations; the BJE
                    // solver counts after the evaluation, which caps it at the same count.
                    iterations++;
                    volatility = (volhigh + vollow) / 2;
                    // The 0 in the fifth position is the rate-like argument that the BJE skew path
                    // supplies as foreignRate.
                    if (CalcGBSCall(1, stock, exercisePrices[row], rate, 0, ttime, dividendRate, volatility) > callPrices[row])
                    {
                        volhigh = (volhigh + vollow) / 2;
                    }
                    else
                    {
                        vollow = (volhigh + vollow) / 2;
                    }
                }
                while (volhigh - vollow > Precision & !EndThread && iterations < maxiter);

                callVolatilities[row] = (volhigh + vollow) / 2;
                if (callVolatilities[row] < Precision) callVolatilities[row] = 0;

                if (putflag == 1)
                {
                    // Fresh bounds keep the put search independent of the call result for the same
                    // strike.
                    volhigh = _maxVolatility; // max allowable volatility
                    vollow = 0; // minimum allowable volatility
                    iterations = 0;
                    do
                    {
                        iterations++;
                        volatility = (volhigh + vollow) / 2;
                        if (CalcGBSPut(1, stock, exercisePrices[row], rate, 0, ttime, dividendRate, volatility) > putPrices[row])
                        {
                            volhigh = (volhigh + vollow) / 2;
                        }
                        else
                        {
                            vollow = (volhigh + vollow) / 2;
                        }
                    }
                    while (volhigh - vollow > Precision & !EndThread && iterations < maxiter);
                    // Results below Precision are zeroed, so a put price at or under its
                    // zero-volatility value reports 0.
                    putVolatilities[row] = (volhigh + vollow) / 2;
                    if (putVolatilities[row] < Precision) putVolatilities[row] = 0;
                }
            }
        }

        /// <summary>
        /// Estimates rho by averaging a forward and a backward slope from ±0.1% relative rate
        /// bumps, for the call and then for the put. With Rate 0.05 the bumped rates are 0.05005
        /// and 0.04995, each 0.00005 away. Rates below 1e-12 are raised to 1e-12 first so the
        /// relative bump is never zero.
        /// </summary>
        private void CalcMJDRho(double Stock, double Strike, double Rate, double TTime, double Vol, double JumpShare, double JumpIntensity, ref double callRho, ref double putRho)
            {
                double minRate = 1E-12;
                if (Rate < minRate)
                {
                    Rate = minRate;
                }
                double baseVal = CalcMJDCall(Stock, Strike, Rate, TTime, Vol, JumpShare, JumpIntensity);
                double shifted = 1.001 * Rate;
                double upSlope = (CalcMJDCall(Stock, Strike, shifted, TTime, Vol, JumpShare, JumpIntensity) - baseVal) / (shifted - Rate);
                shifted = .999 * Rate;
                double shiftedVal = CalcMJDCall(Stock, Strike, shifted, TTime, Vol, JumpShare, JumpIntensity);
                double downSlope = (baseVal - shiftedVal) / (Rate - shifted);
                callRho = (upSlope + downSlope) / 2;

                baseVal = CalcMJDPut(Stock, Strike, Rate, TTime, Vol, JumpShare, JumpIntensity);
                shifted = 1.001 * Rate;
                shiftedVal = CalcMJDPut(Stock, Strike, shifted, TTime, Vol, JumpShare, JumpIntensity);
                // (base − up value)/(Rate − up rate) equals the forward slope used for the call,
                // with sign flipped on both parts.
                upSlope = (baseVal - shiftedVal) / (Rate - shifted);
                shifted = .999 * Rate;
                shiftedVal = CalcMJDPut(Stock, Strike, shifted, TTime, Vol, JumpShare, JumpIntensity);
                downSlope = (baseVal - shiftedVal) / (Rate - shifted);
                putRho = (upSlope + downSlope) / 2;
            }
        /// <summary>
        /// Passes the shared arrays by ref to SolveBSVolatilitySkew, so the solver fills the same
        /// arrays that callers read after EndWorker.
        /// </summary>
        private void BSImpliedVolatilitySkewThd()
        {
            BeginWorker();
            _errorNumber = 0;
            try
            {
                SolveBSVolatilitySkew(_stockPrice, ref _exercisePrices, _interestRate, _timeToMaturity, _dividendRate, ref _callValues, ref _putValues, _maxIter, ref _callVolatilities, ref _putVolatilities, _itemCount);
            }
            catch (ZenrilinUserException) { _errorNumber = 9000; _lastErrorMessage = UserInterruptedText; }
            catch { _errorNumber = 6016; _lastErrorMessage = SkewErrorText; }
            EndWorker();
        }


        #endregion
    }
}
