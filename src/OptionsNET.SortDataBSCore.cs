/*
 * Sorts and ranks vectors and matrices, finds implied volatility by bisection on tree prices and
 * on CalcGBSCall and CalcGBSPut results, and computes rho, reporting outcomes through error fields
 * and a completion event. The public SortData overloads check sizes, allocate the output arrays
 * and store inputs and outputs in instance fields. They then run a parameterless worker, either
 * directly or on a new thread when ThreadMode is set. Each worker runs between BeginWorker and
 * EndWorker and turns exceptions into an error number and message rather than rethrowing them.
 * BSCore picks a calculation by method code and always finishes by raising Done with the error
 * text and number.
 */
using System;

namespace OptionsNet {
    #region Options.NET

    public sealed partial class OptionsNET: System.ComponentModel.Component {
        private static readonly object threadLock = new object();
        private delegate void ThreadDelegate();

        /// <summary>
        /// Plain accessor over _binMethod; the value is stored as given, with no range check.
        /// </summary>
        public int BinMethod {
            get {
                return _binMethod;
            }
            set {
                _binMethod = value;
            }
        }

        /// <summary>
        /// Ranks each column of a matrix using sort order 0. The outputs are new arrays, and each
        /// one is also kept in a field so that the worker fills the same arrays the caller receives
        /// through the ref parameters.
        /// </summary>
        public void SortData(ref double[,] source, ref double[,] sortedValues, ref double[,] sortedRanks) {

            // These overloads fix the order at 0, which gives the same result as calling the
            // four-argument overload with 0.
            int sortOrder = 0;

            string errorPrefix = "Error in Sort:";

            // The row and column counts are held as long, and the elements are later indexed with
            // long values too.
            long rowCount = source.GetLength(0);
            long columnCount = source.GetLength(1);

            // The size checks run before any field is assigned, so a rejected input leaves the
            // previously stored arrays in place.
            CheckPositiveSize(errorPrefix, rowCount, "M");
            CheckPositiveSize(errorPrefix, columnCount, "N");

            CheckMatrixSize(errorPrefix, rowCount, columnCount);

            // The worker methods take no parameters, as a thread entry point requires, so every
            // input and output has to reach them through these fields before either branch below
            // runs.
            _dataMatrix = source;
            _sortOrder = sortOrder;


            // Any arrays the caller passed in as sortedValues or sortedRanks are replaced, not
            // filled. Their contents are ignored.
            sortedValues = new double[rowCount, columnCount];
            sortedRanks = new double[rowCount, columnCount];

            // Arrays are reference types, so anything the worker writes into _sortedMatrix and
            // _rankMatrix appears in sortedValues and sortedRanks.
            _sortedMatrix = sortedValues;
            _rankMatrix = sortedRanks;

            // The thread object is built only after InitWorker and is passed to RunWorker, which
            // receives the error prefix. Without thread mode the worker runs on the caller's
            // thread before SortData returns.
            if (m_ThreadMode == true) {
                InitWorker();
                _workerThread = new System.Threading.Thread(SortMatrixWorker);
                RunWorker(errorPrefix);
            } else {
                SortMatrixWorker();
            }
        }
        /// <summary>
        /// Vector form of the order-0 sort. It has one size dimension, so only the row count is
        /// validated.
        /// </summary>
        public void SortData(ref double[] source, ref double[] sortedValues, ref double[] sortedRanks) {

            int sortOrder = 0;

            string errorPrefix = "Error in Sort:";

            // GetLength(0) of a one-dimensional array is its element count. For example, a
            // 5-element source gives a rowCount of 5.
            long rowCount = source.GetLength(0);

            CheckPositiveSize(errorPrefix, rowCount, "M");
            CheckVectorSize(errorPrefix, rowCount);

            _dataVector = source;
            _sortOrder = sortOrder;


            sortedValues = new double[rowCount];
            sortedRanks = new double[rowCount];

            // Stored for SortVectorWorker, which passes these same fields by ref to RankData.
            _sortedVector = sortedValues;
            _rankVector = sortedRanks;

            if (m_ThreadMode == true) {
                InitWorker();
                _workerThread = new System.Threading.Thread(SortVectorWorker);
                RunWorker(errorPrefix);
            } else {
                SortVectorWorker();
            }
        }

        /// <summary>
        /// Same flow as the order-0 matrix overload, except the caller's sortOrder is stored in
        /// _sortOrder and handed to the worker unchanged.
        /// </summary>
        public void SortData(ref double[,] source, ref double[,] sortedValues, ref double[,] sortedRanks, int sortOrder) {

            string errorPrefix = "Error in Sort:";

            long rowCount = source.GetLength(0);
            long columnCount = source.GetLength(1);

            CheckPositiveSize(errorPrefix, rowCount, "M");
            CheckPositiveSize(errorPrefix, columnCount, "N");

            CheckMatrixSize(errorPrefix, rowCount, columnCount);
            _dataMatrix = source;
            _sortOrder = sortOrder;

            sortedValues = new double[rowCount, columnCount];
            sortedRanks = new double[rowCount, columnCount];

            _sortedMatrix = sortedValues;
            _rankMatrix = sortedRanks;

            if (m_ThreadMode == true) {
                InitWorker();
                _workerThread = new System.Threading.Thread(SortMatrixWorker);
                RunWorker(errorPrefix);
            } else {
                SortMatrixWorker();
            }
        }

        /// <summary>
        /// Vector form with an explicit sort order. The flow is identical to the order-0 vector
        /// overload apart from where _sortOrder comes from.
        /// </summary>
        public void SortData(ref double[] source, ref double[] sortedValues, ref double[] sortedRanks, int sortOrder) {

            string errorPrefix = "Error in Sort:";

            long rowCount = source.GetLength(0);

            CheckPositiveSize(errorPrefix, rowCount, "M");
            CheckVectorSize(errorPrefix, rowCount);

            _dataVector = source;
            _sortOrder = sortOrder;


            sortedValues = new double[rowCount];
            sortedRanks = new double[rowCount];

            _sortedVector = sortedValues;
            _rankVector = sortedRanks;

            if (m_ThreadMode == true) {
                InitWorker();
                _workerThread = new System.Threading.Thread(SortVectorWorker);
                RunWorker(errorPrefix);
            } else {
                SortVectorWorker();
            }
        }
        /// <summary>
        /// Bisection for volatility on a tree model. Each pass prices the tree at the midpoint of
        /// [lower, upper] and keeps the half in which |callTree[0,0]| sits on the same side of the target
        /// as before. The loop stops when the bracket is at most 1e-6 wide, when EndThread is set,
        /// or at the iteration cap. For example, a starting upper bound of 5 needs 23 halvings,
        /// because 5 / 2^23 is about 5.96e-7.
        /// </summary>
        private void SolveBinCallVolatilityDiv() {

            // All later state, including the catch paths, runs after BeginWorker, and EndWorker is
            // reached on every path because both catch blocks absorb their exceptions.
            BeginWorker();

            int iterationCount = 0;
            // The number of rows in _dividends is passed to BuildTree as the length of the
            // dividend schedule.
            int scheduleLength = _dividends.GetLength(0);

            // A tree with N steps has N+1 levels. For example, 100 steps allocates three 101 by
            // 101 arrays.
            int treeDimension = _binSteps + 1;

            double[,] callTree, putTree, stockTree;
            callTree = new double[treeDimension, treeDimension];
            putTree = new double[treeDimension, treeDimension];
            stockTree = new double[treeDimension, treeDimension];

            try {

                double interval;
                double upper = _maxVolatility;
                double lower = 0.0D;

                // Bin American with Greek delta as termination criteria
                do {
                    // The midpoint is written to _volatility on every pass, so a thread
                    // interrupted inside BuildTree leaves the last trial value in the field.
                    _volatility = (upper + lower) / 2.0D;

                    BuildTree(

                    callTree, putTree, stockTree, _stockPrice, _exercisePrice, _interestRate, _timeToMaturity, _volatility, _dividendRate, _modelType,

                    _foreignInterestRate, _binSteps, _flagEurAm, _dividends, _dividendTimes, scheduleLength);

                    // Only the root node is compared with the target. The rest of the tree is
                    // working storage for BuildTree.
                    double treeValue = callTree[0, 0];

                    if (System.Math.Abs(treeValue) > _callMarketValue) {
                        upper = (upper + lower) / 2.0D;
                    } else {
                        lower = (upper + lower) / 2.0D;
                    }

                    interval = upper - lower;

                    iterationCount = iterationCount + 1;

                } while (!(interval <= Precision || EndThread || iterationCount >= _maxIter));

                // The reported volatility is the midpoint of the final bracket, not the last trial
                // value priced.
                _volatility = (upper + lower) / 2.0D;

                if (_volatility < Precision) {
                    // IV is likely between -0.000001 and 0.000001
                    _volatility = 0.0D;
                }

            } catch (ZenrilinUserException) {
                // An interruption and any other failure are both recorded in the error fields. The
                // volatility keeps whatever value was last written.
                _errorNumber = 9000;
                _lastErrorMessage = UserInterruptedText;
            } catch (System.Exception) {
                _errorNumber = 7001;
                _lastErrorMessage = UnknownErrorText;
            }

            // The arrays are released before EndWorker on both the success path and the error
            // path.
            callTree = new double[0, 0];
            putTree = new double[0, 0];
            stockTree = new double[0, 0];
            callTree = null;
            putTree = null;
            stockTree = null;

            EndWorker();
        }

        /// <summary>
        /// Even when SortData calls this directly, exceptions stop here and show up only as
        /// _errorNumber and _lastErrorMessage, never as a throw to SortData's caller.
        /// </summary>
        private void SortVectorWorker() {
            BeginWorker();
            try {
                RankData(ref _dataVector, ref _sortedVector, ref _rankVector, _sortOrder);
            } catch (ZenrilinUserException) {
                _errorNumber = 9000;
                _lastErrorMessage = UserInterruptedText;
            } catch (System.Exception) {
                _errorNumber = 7001;
                _lastErrorMessage = UnknownErrorText;
            }
            EndWorker();
        }
        /// <summary>
        /// The three tree arrays are allocated once, sized by _binSteps, and passed into
        /// SolveBinVolatilitySkew, which fills _callVolatilities and _putVolatilities from the
        /// stored call and put values.
        /// </summary>
        private void BinImpliedVolatilitySkewThd() {

            BeginWorker();

            // Clearing the error first keeps a code from an earlier run from being reported for
            // this one.
            _errorNumber = 0;
            int treeDimension = _binSteps + 1;

            double[,] callTree = new double[treeDimension, treeDimension];
            double[,] putTree = new double[treeDimension, treeDimension];
            double[,] stockTree = new double[treeDimension, treeDimension];

            try {
                SolveBinVolatilitySkew(

                callTree, putTree, stockTree, _stockPrice, _exercisePrices, _interestRate, _timeToMaturity, _dividendRate,

                _modelType, _foreignInterestRate, _binSteps, _binSteps, _flagEurAm, _callValues, _putValues,

                _maxIter, _callVolatilities, _putVolatilities, _skewMode, _itemCount);
            } catch (ZenrilinUserException) {
                _errorNumber = 9000;
                _lastErrorMessage = UserInterruptedText;
            } catch (System.Exception) {
                // Any failure other than an interruption is reported as skew error 6016, not the
                // generic 7001 used by the sort and bisection workers.
                _errorNumber = 6016;
                _lastErrorMessage = SkewErrorText;
            }

            EndWorker();
        }
        /// <summary>
        /// Runs the jump-diffusion skew solver using fields set before the call. _exercisePrices is
        /// passed by ref, so the solver can replace the array held in the field.
        /// </summary>
        private void MJDImpliedVolatilitySkewThd() {

            BeginWorker();

            _errorNumber = 0;

            try {
                // The result arrays _callVolatilities and _putVolatilities are passed as
                // references, so the solver writes into the arrays held in the fields.
                SolveMJDVolatilitySkew(_stockPrice, ref _exercisePrices, _interestRate, _timeToMaturity, _gamma, _jumpIntensity, _callValues,
                _putValues, _maxIter, _callVolatilities, _putVolatilities, _itemCount);
            } catch (ZenrilinUserException) {
                _errorNumber = 9000;
                _lastErrorMessage = UserInterruptedText;
            } catch (System.Exception) {
                _errorNumber = 6016;
                _lastErrorMessage = SkewErrorText;
            }
            
            EndWorker();
        }

        /// <summary>
        /// Stores the flag only. Nothing shown here reads _blockingMode.
        /// </summary>
        public bool BlockingMode {
            get {
                return _blockingMode;
            }
            set {
                _blockingMode = value;
            }
        }

        /// <summary>
        /// Checked by the bisection loop in SolveBinCallVolatilityDiv at the end of each pass, so
        /// setting it ends the search after the current tree build.
        /// </summary>
        private bool EndThread {
            get {
                return _endThread;
            }
            set {
                _endThread = value;
            }
        }

        /// <summary>
        /// Read by every SortData overload to choose between a worker thread and a direct call.
        /// </summary>
        public bool ThreadMode {
            get {
                return m_ThreadMode;
            }
            set {
                m_ThreadMode = value;
            }
        }

        public string ProductVersion {
            get {
                System.Reflection.AssemblyTitleAttribute titleAttribute;
                object[] attributes;

                // The executing assembly must carry an AssemblyTitleAttribute, because element 0
                // is read without a length check. The result is the title, " Ver. " and whatever
                // GetFileVersion returns.
                attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), true);
                titleAttribute = ((System.Reflection.AssemblyTitleAttribute)(attributes[0]));
                return titleAttribute.Title.ToString() + " Ver. " + GetFileVersion(System.Reflection.Assembly.GetExecutingAssembly());
            }
        }
        /// <summary>
        /// Delimiter values up to 2 pass and return 0. Any larger value stores code 3072 in
        /// _errorNumber and throws OptionsNETException.
        /// </summary>
        private int CheckLoadDelimiter(string errorStr, string fileName, int delimiter) {
            const string invalidDelimiterMessage = "Invalid delimiter value used to read file: ";

            const int invalidDelimiterCode = 3072;

            int result = 0;
            // check whether delimiter is invalid
            if (delimiter > 2) {
                // code for invalid delimiter
                _errorNumber = invalidDelimiterCode;

                // _errorNumber was set to 3072 just above, so this test takes the else branch and
                // the incoming errorStr is replaced by an empty prefix.
                if (_errorNumber == 0) {
                    errorStr = "No Error ";
                } else {
                    errorStr = "";
                }

                // For a file named prices.txt the message reads " Invalid delimiter value used to
                // read file: prices.txt.", starting with the separator space.
                throw new OptionsNETException(errorStr + " " + invalidDelimiterMessage + fileName + ".");
            }

            return result;
        }

        /// <summary>
        /// Method 0 to 6 selects a direct pricing or sensitivity model. Method 7 bisects on the
        /// first model's absolute output against callPrice, and method 8 bisects on the second
        /// model's signed output against putPrice. Any other value returns code 6010.
        /// </summary>
        private void BSCore(int method,
        string errorStr,
        double underlyingPrice, double strikePrice, double interestRate, double timeToExpiry, double volatility, double yieldRate, double callPrice,
        double putPrice,
        int unusedMaxIter, ref double result, ref double secondResult) {

            // Common calling function for the implied volatility calculation.
            // Catches invalid inputs before being sent down the correct pipeline based on the method argument.

            DoneEventArgs doneArgs;


            // The bracket for methods 7 and 8 always starts at [0, _maxVolatility], so a
            // volatility above _maxVolatility cannot be returned.
            double upper = _maxVolatility;
            double lower = 0.0D;

            // -999 is the sentinel left in both outputs whenever validation fails or the method
            // code is unknown. Methods that set only result leave secondResult at -999.
            result = -999.0D;
            secondResult = -999.0D;

            // The supplied volatility is validated even for methods 7 and 8, which overwrite it
            // during the search.
            _errorNumber = CheckInputs(errorStr, underlyingPrice, strikePrice, interestRate, timeToExpiry, volatility, yieldRate);

            if (_errorNumber != 0) {
                // errorStr is a by-value string, so these edits reach only the Done event
                // arguments and never the caller.
                errorStr = errorStr + " Invalid input parameter(s).";
            }

            if (_errorNumber == 0) {
                errorStr = "No error";

                switch (method) {
                    case 0:
                        // Methods 0 to 6 all pass 1 as the first argument and 0 as the fifth, so a
                        // foreign rate never enters the closed-form results.
                        result = CalcGBSCall(1, underlyingPrice, strikePrice, interestRate, 0, timeToExpiry, yieldRate,
                        volatility);
                        break;
                    case 1:

                        result = CalcGBSPut(1, underlyingPrice, strikePrice, interestRate, 0, timeToExpiry, yieldRate,
                        volatility);

                        break;
                    case 2:

                        CalcGBSDelta(1, underlyingPrice, strikePrice, interestRate, 0, timeToExpiry, yieldRate, volatility,
                        ref result, ref secondResult);

                        break;
                    case 3:

                        CalcGBSTheta(1, underlyingPrice, strikePrice, interestRate, 0, timeToExpiry, yieldRate, volatility,
                        ref result, ref secondResult);
                        break;
                    case 4:

                        CalcGBSGamma(1, underlyingPrice, strikePrice, interestRate, 0, timeToExpiry, yieldRate, volatility, ref result);
                        break;
                    case 5:

                        CalcGBSVega(1, underlyingPrice, strikePrice, interestRate, 0, timeToExpiry, yieldRate, volatility,
                        ref result);

                        break;
                    case 6:

                        ComputeRho(1, underlyingPrice, strikePrice, interestRate, 0, timeToExpiry, yieldRate, volatility,
                        ref result, ref secondResult);

                        break;
                    case 7:

                        // There is no iteration cap and no EndThread check here. The number of
                        // passes depends only on the ratio of _maxVolatility to Precision, about
                        // log2(_maxVolatility / Precision) halvings, whatever the prices are.
                        do {
                            volatility = ((upper + lower)) / (2.0D);
                            // A price above the target moves the upper bound down to the midpoint,
                            // and an equal or lower price moves the lower bound up.
                            if (System.Math.Abs(CalcGBSCall(1, underlyingPrice, strikePrice, interestRate, 0, timeToExpiry, yieldRate, volatility)) > callPrice) {
                                upper = ((upper + lower)) / (2.0D);
                            } else {
                                lower = ((upper + lower)) / (2.0D);
                            }

                        } while ((upper - lower) > Precision);
                        volatility = ((upper + lower)) / (2.0D);

                        // A result that has converged to within Precision of zero is reported as
                        // exactly 0.
                        if (volatility < Precision) {
                            volatility = 0.0D;
                        }
                        result = volatility;

                        break;
                    case 8:

                        do {

                            volatility = ((upper + lower)) / (2.0D);
                            // Unlike method 7, the put price is compared signed, without Math.Abs.
                            if (CalcGBSPut(1, underlyingPrice, strikePrice, interestRate, 0, timeToExpiry, yieldRate, volatility) > putPrice) {
                                upper = ((upper + lower)) / (2.0D);
                            } else {
                                lower = ((upper + lower)) / (2.0D);
                            }

                        } while ((upper - lower) > Precision);
                        volatility = ((upper + lower)) / (2.0D);

                        if (volatility < Precision) {
                            volatility = 0.0D;
                        }
                        result = volatility;
                        break;
                    default:

                        // An unknown method code is reported through the Done event as 6010
                        // instead of being thrown.
                        _errorNumber = 6010;
                        errorStr = errorStr + " Invalid input parameter(s).";
                        result = -999.0D;
                        secondResult = -999.0D;

                        break;
                }
            }
            // Done is raised once per call on every path, including a validation failure, and
            // carries the final errorStr and _errorNumber.
            doneArgs = new DoneEventArgs(errorStr, _errorNumber);
            try {
                // If no handler is attached, Done is null and Invoke throws. That exception, and
                // any exception thrown by a handler, is absorbed by the empty catch, so BSCore
                // still returns normally.
                Done.Invoke(this, doneArgs);
            } catch (System.Exception) {
                // DONT THROW ERRORS IN THIS SECTION OF CODE
            }

        }

        /// <summary>
        /// Prices an American put through the call approximation. A volatility whose magnitude is
        /// below 1e-12 returns the -999 sentinel without calling it.
        /// </summary>
        private double CalcBJEPut(double underlyingPrice, double strikePrice, double interestRate, double timeToExpiry, double yieldRate, int modelType,
                double foreignRate, double volatility) {
            const double minimumVolatility = 1e-12;

            double carry;

            if (System.Math.Abs(volatility) < minimumVolatility) {
                // Unknown problem
                return -999;
            }

            // Approx
            carry = CostOfCarry(modelType, interestRate, yieldRate, foreignRate);

            // Underlying and strike swap places, the rate becomes interestRate minus carry, and
            // the carry becomes its negative, which is the put-call transformation for American
            // options. For example, a rate of 0.05 and a carry of 0.02 call the approximation with
            // a rate of 0.03 and a carry of -0.02.
            return mBSAmericanCallApprox(strikePrice, underlyingPrice, interestRate - carry,
            timeToExpiry, yieldRate, volatility, -carry);
        }
        /// <summary>
        /// Rate sensitivity. The rate is floored at 1e-12 before use, so a zero or negative rate is
        /// priced as 1e-12. For Black-76 (modelType 2) the results use both d terms. Otherwise
        /// only the d2 term is used.
        /// </summary>
        private void ComputeRho(int modelType, double underlyingPrice, double strikePrice, double interestRate, double foreignRate, double timeToExpiry,
        double yieldRate, double volatility, ref double callRho, ref double putRho) {
            double d2 = 0;
            double nd1;
            double nMinusD1;
            double d1 = 0;
            double nd2;
            double nMinusD2;
            double callPrice;
            double putPrice;
            double unusedCarry = 0;
            double eps = 1E-12;

            // The floor changes the discount factors as well as the d terms. A rate of -0.01 is
            // priced as 1e-12.
            if (interestRate < eps)
                interestRate = eps;

            // ComputeD1D2 also returns a carry value through its last argument, and this method
            // does not use it.
            ComputeD1D2(modelType, underlyingPrice, strikePrice, interestRate, foreignRate, timeToExpiry, yieldRate, volatility, ref d1, ref d2, ref unusedCarry);
            nd2 = CumNorm(d2);
            nMinusD2 = CumNorm(-d2);

            if (modelType == 2) {
                nd1 = CumNorm(d1);
                nMinusD1 = CumNorm(-d1);

                // In this branch each rho is minus the time multiplied by the discounted option
                // price. For T = 0.5 and a call price of 4, callRho is -2.
                callPrice = underlyingPrice * System.Math.Exp(-interestRate * timeToExpiry) * nd1 - strikePrice * System.Math.Exp(-interestRate * timeToExpiry) * nd2;
                putPrice = strikePrice * System.Math.Exp(-interestRate * timeToExpiry) * nMinusD2 - underlyingPrice * System.Math.Exp(-interestRate * timeToExpiry) * nMinusD1;
                callRho = -timeToExpiry * callPrice;
                putRho = -timeToExpiry * putPrice;
            } else {

                // For K = 100, T = 1, r = 0.05 and N(d2) = 0.5, callRho is 100 × 1 × 0.9512 × 0.5
                // ≈ 47.56. With N(-d2) = 0.5, putRho is -47.56. BSCore passes modelType 1, so it
                // always takes this branch.
                callRho = strikePrice * timeToExpiry * System.Math.Exp(-interestRate * timeToExpiry) * nd2;
                putRho = -strikePrice * timeToExpiry * System.Math.Exp(-interestRate * timeToExpiry) * nMinusD2;
            }
        }
        /// <summary>
        /// Same calculation as ComputeRho, but the time comes from separate day counts. Only the
        /// calendar time calendarTime scales and discounts the result. For example, 30 / 365
        /// gives 0.0822.
        /// </summary>
        private void CalcFR84Rho(int modelType, double underlyingPrice, double strikePrice, double interestRate, double calDays, double calDaysPerYear,
        double tradingDays, double tradingDaysPerYear, double yieldRate, double volatility, ref double callRho, ref double putRho) {

            double d2 = 0;
            double nd1;
            double d1 = 0;
            double nd2;
            double callPrice;
            double nMinusD2;
            double putPrice;
            double unusedCarry = 0;
            double eps = 1E-12;

            if (interestRate < eps)
                interestRate = eps;

            // This is plain double division, so a calDaysPerYear of zero produces infinity or NaN
            // rather than an exception.
            double calendarTime = calDays / calDaysPerYear;
            // tradingTime is calculated but not used in the formulas below. The trading day count
            // affects the result only through the call that computes d1 and d2.
            double tradingTime = tradingDays / tradingDaysPerYear;
            // All four day counts and year lengths are passed on, so the d terms may depend on
            // both the calendar and the trading time.
            ComputeD1D2SplitTimes(modelType, underlyingPrice, strikePrice, interestRate, calDays, calDaysPerYear, tradingDays, tradingDaysPerYear, yieldRate, volatility, ref d1, ref d2, ref unusedCarry);
            nd2 = CumNorm(d2);
            nMinusD2 = CumNorm(-d2);

            if (modelType == 2) {
                nd1 = CumNorm(d1);
                double nMinusD1 = CumNorm(-d1);

                // In this branch the Black-76 price is again scaled by minus the time. For
                // example, a calendarTime of 0.0822 and a call price of 2 give a callRho of about
                // -0.164.
                callPrice = underlyingPrice * System.Math.Exp(-interestRate * calendarTime) * nd1 - strikePrice * System.Math.Exp(-interestRate * calendarTime) * nd2;
                putPrice = strikePrice * System.Math.Exp(
                            -interestRate * calendarTime) * nMinusD2
                        - underlyingPrice * System.Math.Exp(-interestRate * calendarTime) * nMinusD1;
                callRho = -calendarTime * callPrice;
                putRho = -calendarTime * putPrice;
            } else {

                callRho = strikePrice * calendarTime * System.Math.Exp(-interestRate * calendarTime) * nd2;
                putRho = -strikePrice * calendarTime * System.Math.Exp(-interestRate * calendarTime) * nMinusD2;
            }

        }

        /// <summary>
        /// Sorts each column on its own. The two buffers are allocated once with rowCount elements
        /// and reused for every column, so each column overwrites the previous one's values and
        /// ranks.
        /// </summary>
        private void RankData(ref double[,] source, ref double[,] sortedValues, ref double[,] sortedRanks, int sortOrder) {

            long rowCount = source.GetLength(0);
            long columnCount = source.GetLength(1);

            double[] columnValues = new double[rowCount];
            long[] columnRanks = new long[rowCount];

            for (long column = 0L; column <= columnCount - 1; column++) {
                // Checked once per column, so an interruption ends the ranking between columns,
                // with earlier columns already written.
                CheckInterrupt();
                CopyColumn(ref source, ref columnValues, rowCount, columnCount, column);
                SortWithIndex(ref columnValues, ref columnRanks, rowCount, sortOrder);
                SetMatrixColumn(ref columnValues, ref sortedValues, rowCount, columnCount, column);
                long row = 0L;
                while (row < rowCount) {
                    // The ranks produced as long by SortWithIndex are stored as double in the
                    // output matrix.
                    sortedRanks[row, column] = columnRanks[row];
                    row = row + 1;
                }
            }
        }



        /// <summary>
        /// sortedValues is filled from source after SortWithIndex, so the sorted order is read back
        /// from source itself, the array given to SortData.
        /// </summary>
        private void RankData(ref double[] source, ref double[] sortedValues, ref double[] sortedRanks, int sortOrder) {

            long index;
            long rowCount = source.GetLength(0);
            long[] ranks = new long[rowCount];

            // ranks is created with one slot per element, and SortWithIndex fills it alongside the
            // reordering.
            SortWithIndex(ref source, ref ranks, rowCount, sortOrder);

            for (index = 0L; index <= rowCount - 1; index++) {
                // The interrupt check runs once per element in both copy loops, so an interruption
                // can leave either output partly filled.
                CheckInterrupt();
                sortedValues[index] = source[index];
            }

            for (index = 0L; index <= rowCount - 1; index++) {
                CheckInterrupt();
                sortedRanks[index] = ranks[index];
            }

        }

        /// <summary>
        /// Same per-column ranking as the first matrix overload, but the caller supplies the
        /// buffers and counts. columnValues and columnRanks must hold at least rowCount elements,
        /// and sortOrder arrives as short.
        /// </summary>
        private void RankData(ref double[,] source, ref double[,] sortedValues,

        ref double[,] sortedRanks, ref double[] columnValues, ref long[] columnRanks, long rowCount,
        long columnCount, short sortOrder) {

            // the number of rows and columns of the input matrix
            // was determined in the calling procedure
            for (long column = 0L; column <= columnCount - 1; column++) {
                // collect the corresponding values in each column
                CheckInterrupt();
                CopyColumn(ref source, ref columnValues, rowCount, columnCount, column);
                // now find the incremented ranking values in each row for the current column
                SortWithIndex(ref columnValues, ref columnRanks, rowCount, sortOrder);
                // store values into a temp variable
                SetMatrixColumn(ref columnValues, ref sortedValues, rowCount, columnCount, column);
                long row = 0L;

                // make the ranking value the result
                while (row < rowCount) {
                    sortedRanks[row, column] = columnRanks[row];
                    // increment
                    row = row + 1;
                }
            }
        }
    }
    #endregion
}

namespace OptionsNet {
    #region DoneEventArgs

    /// <summary>
    /// Event payload for Done. Both fields are readonly and set once by the constructor from the
    /// message and code.
    /// </summary>
    public sealed class DoneEventArgs: System.EventArgs {
        public readonly int ErrorCode;
        public readonly string Message;

        public DoneEventArgs(string Message, int ErrorCode) {
            this.Message = Message;
            this.ErrorCode = ErrorCode;
        }
    }
    #endregion
    #region OptionsNETException
    /// <summary>
    /// Thrown for rejected input such as an invalid delimiter. It carries only the message text.
    /// </summary>
    public sealed class OptionsNETException: System.ApplicationException {
        public OptionsNETException(string Message): base(Message) {
        }

    }
    #endregion
    #region ZenrilinUserException

    /// <summary>
    /// The worker methods catch this type separately and map it to error 9000 with the
    /// user-interrupted text.
    /// </summary>
    internal sealed class ZenrilinUserException: System.ApplicationException {

        public ZenrilinUserException() {
        }

        public ZenrilinUserException(String str): base(str) {
        }

        /// <summary>
        /// Returns only the message, without the type name or stack trace that the base ToString
        /// adds.
        /// </summary>
        public override string ToString() {
            return Message;
        }
    }
    #endregion
    #region DoneHandler
    /// <summary>
    /// Handler shape for the completion notification. The first parameter is the raising component,
    /// which BSCore passes as this.
    /// </summary>
    public delegate void DoneHandler(object OptionsNET, DoneEventArgs DoneInformation);
    #endregion
}
