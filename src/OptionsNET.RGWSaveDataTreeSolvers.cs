/*
 * Prices options and their sensitivities, solves for implied volatility by bisection, and writes
 * arrays to files. The RGW methods pass an operation code and their inputs to RGWCore and receive
 * the result through a ref argument. The SaveData overloads validate their input, store the array,
 * file name and delimiter in fields, then run a worker that reads those fields, either inline or
 * on a thread through RunWorker. Workers are bracketed by BeginWorker and EndWorker and report
 * failures through _errorNumber and _lastErrorMessage instead of throwing. The bisection loops
 * also stop once EndThread is set.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace OptionsNet {
    public sealed partial class OptionsNET : Component {
        // Methods
        public double RGWCallPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double Dividend, double DividendTime) {
            string errorPrefix = "Error in RGWCallPrice:";
            double CallValue = 0;
            // Operation code 0 makes RGWCore write the call price into CallValue. The two trailing
            // zeros fill the target-price and iteration slots, which in this file only the
            // implied-volatility call (code 7) fills with caller values.
            this.RGWCore(0, errorPrefix, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, Dividend, DividendTime, 0, 0, ref CallValue);
            return CallValue;
        }

        /// <summary>
        /// Uses operation code 2, and the delta comes back through CDelta rather than a return
        /// value.
        /// </summary>
        public void RGWDelta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double Dividend, double DividendTime, ref double CDelta) {
            string errorPrefix = "Error in RGWDelta: ";
            this.RGWCore(2, errorPrefix, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, Dividend, DividendTime, 0, 0, ref CDelta);
        }

        /// <summary>
        /// Uses operation code 4, and the result is written into Gamma.
        /// </summary>
        public void RGWGamma(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double Dividend, double DividendTime, ref double Gamma) {
            string errorPrefix = "Error in RGWGamma: ";
            this.RGWCore(4, errorPrefix, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, Dividend, DividendTime, 0, 0, ref Gamma);
        }

        /// <summary>
        /// A fixed 0.1 fills the volatility slot, while the caller's CallValue and MaxIter fill the
        /// target and iteration slots. The volatility RGWCore produces is read back from the local
        /// and returned.
        /// </summary>
        public double RGWImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Dividend, double DividendTime, double CallValue, int MaxIter) {
            string errorPrefix = "Error in RGWImpliedVolatility: ";
            double volatility = 0;
            this.RGWCore(7, errorPrefix, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, 0.1, Dividend, DividendTime, CallValue, MaxIter, ref volatility);
            return volatility;
        }

        /// <summary>
        /// Uses operation code 6, and the result is written into CRho.
        /// </summary>
        public void RGWRho(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double Dividend, double DividendTime, ref double CRho) {
            string errorPrefix = "Error in RGWRho: ";
            this.RGWCore(6, errorPrefix, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, Dividend, DividendTime, 0, 0, ref CRho);
        }

        /// <summary>
        /// Uses operation code 3, and the result is written into CTheta.
        /// </summary>
        public void RGWTheta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double Dividend, double DividendTime, ref double CTheta) {
            string errorPrefix = "Error in RGWTheta: ";
            this.RGWCore(3, errorPrefix, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, Dividend, DividendTime, 0, 0, ref CTheta);
        }

        /// <summary>
        /// Uses operation code 5, and the result is written into Vega.
        /// </summary>
        public void RGWVega(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double Dividend, double DividendTime, ref double Vega) {
            string errorPrefix = "Error in RGWVega: ";
            this.RGWCore(5, errorPrefix, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, Dividend, DividendTime, 0, 0, ref Vega);
        }

        /// <summary>
        /// Every check runs before any field is assigned, so input that fails a check throws
        /// OptionsNETException and leaves the previous _fileName, _delimiter and _dataVector
        /// untouched. An empty array fails CheckPositiveSize with code 3030.
        /// </summary>
        public void SaveData(ref double[] X, string FileName) {
            string errorPrefix = "Error in SaveData:";
            long Rows = X.GetLength(0);
            this.CheckPositiveSize(errorPrefix, Rows, "M");
            this.CheckVectorSize(errorPrefix, Rows);
            int delimiter = 3;
            this.CheckFolder(errorPrefix, FileName);
            this.CheckSaveDelimiter(errorPrefix, FileName, delimiter, 3);
            // These fields are the only channel to SaveVectorWorker, so they must be set before
            // the worker runs or starts on its thread.
            this._fileName = FileName;
            this._delimiter = delimiter;
            this._dataVector = X;
            // In thread mode the worker runs on its own thread, and Done fires when it ends.
            if (this.m_ThreadMode) {
                this.InitWorker();
                this._workerThread = new Thread(this.SaveVectorWorker);
                this.RunWorker(errorPrefix);
            } else {
                this.SaveVectorWorker();
            }
        }

        /// <summary>
        /// The matrix overload without a delimiter argument stores delimiter 0, while the vector
        /// overload without one stores 3. Both dimensions must be positive.
        /// </summary>
        public void SaveData(ref double[,] X, string FileName) {
            string errorPrefix = "Error in SaveData:";
            long RowCount = X.GetLength(0);
            long ColCount = X.GetLength(1);
            this.CheckPositiveSize(errorPrefix, RowCount, "M");
            this.CheckPositiveSize(errorPrefix, ColCount, "N");
            this.CheckMatrixSize(errorPrefix, RowCount, ColCount);
            int delimiter = 0;
            this.CheckSaveDelimiter(errorPrefix, FileName, delimiter, 3);
            this._fileName = FileName;
            this._delimiter = delimiter;
            this._dataMatrix = X;
            if (this.m_ThreadMode) {
                this.InitWorker();
                this._workerThread = new Thread(this.SaveMatrixWorker);
                this.RunWorker(errorPrefix);
            } else {
                this.SaveMatrixWorker();
            }
        }

        /// <summary>
        /// The caller's delimiter is passed to CheckSaveDelimiter before it is stored for
        /// SaveMatrixWorker.
        /// </summary>
        public void SaveData(ref double[,] X, string FileName, int Delimiter) {
            string errorPrefix = "Error in SaveData:";
            long RowCount = X.GetLength(0);
            long ColCount = X.GetLength(1);
            this.CheckPositiveSize(errorPrefix, RowCount, "M");
            this.CheckPositiveSize(errorPrefix, ColCount, "N");
            this.CheckMatrixSize(errorPrefix, RowCount, ColCount);
            this.CheckSaveDelimiter(errorPrefix, FileName, Delimiter, 3);
            this._fileName = FileName;
            this._delimiter = Delimiter;
            this._dataMatrix = X;
            if (this.m_ThreadMode) {
                this.InitWorker();
                this._workerThread = new Thread(this.SaveMatrixWorker);
                this.RunWorker(errorPrefix);
            } else {
                this.SaveMatrixWorker();
            }
        }

        /// <summary>
        /// Same sequence as the default vector overload, except that the caller's delimiter is
        /// validated and stored instead of 3.
        /// </summary>
        public void SaveData(ref double[] X, string FileName, int Delimiter) {
            string errorPrefix = "Error in SaveData:";
            long Rows = X.GetLength(0);
            this.CheckPositiveSize(errorPrefix, Rows, "M");
            this.CheckVectorSize(errorPrefix, Rows);
            this.CheckFolder(errorPrefix, FileName);
            this.CheckSaveDelimiter(errorPrefix, FileName, Delimiter, 3);
            this._fileName = FileName;
            this._delimiter = Delimiter;
            this._dataVector = X;
            if (this.m_ThreadMode) {
                this.InitWorker();
                this._workerThread = new Thread(this.SaveVectorWorker);
                this.RunWorker(errorPrefix);
            } else {
                this.SaveVectorWorker();
            }
        }

        // Methods
        private void CalcBJEGamma(double stockPrice, double exercisePrice, double interestRate, double timeToMaturity, double dividendRate, int modelType, double foreignRate, double volatility, ref double gamma) {
            // Any volatility whose magnitude is below 1e-12 returns the sentinel -999 instead of a
            // difference quotient.
            double tolerance = 0.000000000001;
            if (Math.Abs(volatility) < tolerance) {
                gamma = -999;
            } else {
                double price = this.CalcBJECall(stockPrice, exercisePrice, interestRate, timeToMaturity, dividendRate, modelType, foreignRate, volatility);
                double upStock = 1.01 * stockPrice;
                double upPrice = this.CalcBJECall(upStock, exercisePrice, interestRate, timeToMaturity, dividendRate, modelType, foreignRate, volatility);
                double downStock = 0.99 * stockPrice;
                double downPrice = this.CalcBJECall(downStock, exercisePrice, interestRate, timeToMaturity, dividendRate, modelType, foreignRate, volatility);
                // This is a central second difference over plus and minus 1% of the spot. For S =
                // 100, upStock = 101 and downStock = 99, so the denominator is 1 and gamma =
                // C(101) - 2*C(100) + C(99).
                double denominator = (upStock - stockPrice) * (stockPrice - downStock);
                gamma = ((upPrice - (2 * price)) + downPrice) / denominator;
            }
        }

        /// <summary>
        /// Bisects volatility on [0, _maxVolatility] until the lattice put price matches
        /// _putMarketValue. A put price above the market value means the trial volatility is too
        /// high, so the upper bound drops to the midpoint. For example, with _maxVolatility = 2 the
        /// first trial is 1.0; if that put is too rich, the bracket becomes [0, 1] and the next
        /// trial is 0.5. The loop stops when the width reaches Precision, when EndThread is set, or
        /// after _maxIter trials. After an exception, _volatility keeps the last trial midpoint.
        /// </summary>
        private void SolveBinPutVolatility() {
            this.BeginWorker();
            int iterations = 0;
            double volatility = 0.00001;
            double callPrice = 0;
            double putPrice = 0;
            // The lattices are sized for the full _binSteps, so they also fit the coarser 20-step
            // pass.
            int size = this._binSteps + 1;
            double[,] callValues = new double[size, size];
            double[,] putValues = new double[size, size];
            double[,] stockTree = new double[size, size];
            try {
                double width;
                int steps;
                double upper = this._maxVolatility;
                double lower = 0;
                // Large trees start on a 20-step lattice to cut the cost of early trials.
                if (this._binSteps > 50) {
                    steps = 20;
                } else {
                    steps = this._binSteps;
                }
                do {
                    this._volatility = (upper + lower) / 2;
                    this.ComputeLatticePrices(callValues, putValues, stockTree, this._stockPrice, this._exercisePrice, this._interestRate, this._timeToMaturity, this._volatility, this._dividendRate, this._modelType, this._foreignInterestRate, steps, steps, this._flagEurAm, ref callPrice, ref putPrice);
                    if (Math.Abs(putPrice) > this._putMarketValue) {
                        upper = (upper + lower) / 2;
                    } else {
                        lower = (upper + lower) / 2;
                    }
                    width = upper - lower;
                    // The switch to the full step count happens once the bracket is narrower than
                    // 0.05. Because the width only shrinks, the fine lattice stays in use from
                    // then on.
                    if (this._binSteps > 50 && width < 0.05) {
                        steps = this._binSteps;
                    }
                    iterations++;
                } while (width > Precision && !this.EndThread && iterations < this._maxIter);
                volatility = (upper + lower) / 2;
                // A result below Precision is reported as exactly 0.
                if (volatility < Precision) {
                    volatility = 0;
                }
                this._volatility = volatility;
            } catch (ZenrilinUserException) {
                this._errorNumber = 9000;
                this._lastErrorMessage = UserInterruptedText;
            } catch (Exception) {
                this._errorNumber = 7001;
                this._lastErrorMessage = UnknownErrorText;
            }
            // The lattices are released before EndWorker signals completion.
            callValues = new double[0, 0];
            putValues = new double[0, 0];
            stockTree = new double[0, 0];
            callValues = null;
            putValues = null;
            stockTree = null;
            this.EndWorker();
        }

        /// <summary>
        /// Fills a recombining binomial tree and rolls option values back to [0, 0].
        /// stockTree[node, step] holds the price after node up-moves within step moves. All three
        /// arrays must be at least (steps+1) by (steps+1). If EndThread is set the method returns
        /// early and leaves the arrays partly filled.
        /// </summary>
        private void BuildBinomialTree(double[,] callValues, double[,] putValues, double[,] stockTree, double stockPrice, double exercisePrice, double interestRate, double timeToMaturity, double volatility, double dividendRate, int modelType, double foreignRate, int steps, int exerciseStyle) {
            int step = 0;
            int node = 0;
            double carry = this.CostOfCarry(modelType, interestRate, dividendRate, foreignRate);
            double dt = timeToMaturity / steps;
            double discount = Math.Exp(-interestRate * dt);
            // up is e^(volatility*sqrt(dt)) and down is its reciprocal. For volatility 0.2 and dt
            // 0.25, up is about 1.10517 and down about 0.90484. probability is the risk-neutral up
            // weight under the carry rate returned by CostOfCarry.
            double up = Math.Exp(volatility * Math.Sqrt(dt));
            double down = 1 / up;
            double probability = (Math.Exp(carry * dt) - down) / (up - down);
            stockTree[0, 0] = stockPrice;
            step = 1;
            while (step <= steps) {
                if (this.EndThread) {
                    return;
                }
                node = step;
                // The loop walks node downward from step to 1, with each cell taking one up-move
                // from the diagonal predecessor in the previous column. The all-down node 0 is
                // filled separately afterwards.
                while (node >= 1) {
                    stockTree[node, step] = up * stockTree[node - 1, step - 1];
                    node--;
                }
                stockTree[0, step] = down * stockTree[0, step - 1];
                step++;
            }
            node = 0;
            while (node <= steps) {
                if (this.EndThread) {
                    return;
                }
                // At expiry each node holds only the intrinsic put and call value.
                putValues[node, steps] = Math.Max(exercisePrice - stockTree[node, steps], 0);
                callValues[node, steps] = Math.Max(stockTree[node, steps] - exercisePrice, 0);
                node++;
            }
            // With style 0, each rolled-back value is floored at immediate exercise. Any other
            // style uses only the discounted expectation.
            if (exerciseStyle == 0) {
                step = steps;
                while (step >= 1) {
                    if (this.EndThread) {
                        return;
                    }
                    node = 0;
                    while (node < steps) {
                        putValues[node, step - 1] = Math.Max(((probability * putValues[node + 1, step]) + ((1 - probability) * putValues[node, step])) * discount, Math.Max(exercisePrice - stockTree[node, step - 1], 0));
                        callValues[node, step - 1] = Math.Max(((probability * callValues[node + 1, step]) + ((1 - probability) * callValues[node, step])) * discount, Math.Max(stockTree[node, step - 1] - exercisePrice, 0));
                        node++;
                    }
                    step--;
                }
            } else {
                step = steps;
                while (step >= 1) {
                    if (this.EndThread) {
                        return;
                    }
                    node = 0;
                    while (node < steps) {
                        putValues[node, step - 1] = ((probability * putValues[node + 1, step]) + ((1 - probability) * putValues[node, step])) * discount;
                        callValues[node, step - 1] = ((probability * callValues[node + 1, step]) + ((1 - probability) * callValues[node, step])) * discount;
                        node++;
                    }
                    step--;
                }
            }
        }

        /// <summary>
        /// Copies column columnIndex of matrix into column. column must have at least as many
        /// entries as matrix has rows. CheckInterrupt runs before every element, so a cancellation
        /// can stop the copy partway through.
        /// </summary>
        private void CopyColumn(ref double[,] matrix, ref double[] column, long columnIndex) {
            long rowCount = matrix.GetLength(0);
            for (long row = 0; row < rowCount; row++) {
                this.CheckInterrupt();
                column[row] = matrix[row, columnIndex];
            }
        }

        /// <summary>
        /// The row count comes from the caller rather than from matrix, so only the first rowCount
        /// rows are copied.
        /// </summary>
        private void CopyColumn(ref double[,] matrix, ref double[] column, long rowCount, long columnCount, long columnIndex) {
            for (long row = 0; row < rowCount; row++) {
                this.CheckInterrupt();
                column[row] = matrix[row, columnIndex];
            }
        }

        /// <summary>
        /// Returns 0 when the dimensions match. Otherwise it stores code 3033 in _errorNumber and
        /// throws.
        /// </summary>
        private int CheckSquare(string errorPrefix, long rowCount, long columnCount) {
            int errorCode = 0;
            if (columnCount == rowCount) {
                return errorCode;
            }
            errorCode = 3033;
            this._errorNumber = errorCode;
            // _errorNumber was just set to 3033, so the else branch always runs and the message
            // carries no caller prefix.
            if (this._errorNumber == 0) {
                errorPrefix = "No Error ";
            } else {
                errorPrefix = "";
            }
            throw new OptionsNETException(errorPrefix + " Input array must be square.");
        }

        /// <summary>
        /// Reads _itemCount values from _fileName into _dataVector, so both fields must be set
        /// before the worker runs. Any failure becomes error 9000 or 7001 instead of an exception.
        /// </summary>
        private void ReadVectorWorker() {
            this.BeginWorker();
            try {
                this.ReadVectorFile(ref this._dataVector, this._itemCount, this._fileName);
            } catch (ZenrilinUserException) {
                this._errorNumber = 9000;
                this._lastErrorMessage = UserInterruptedText;
            } catch (Exception) {
                this._errorNumber = 7001;
                this._lastErrorMessage = UnknownErrorText;
            }
            this.EndWorker();
        }

        /// <summary>
        /// Zero and negative sizes both fail with code 3030. The thrown message starts with
        /// arrayName, for example "M" for the row count.
        /// </summary>
        private int CheckPositiveSize(string errorPrefix, long size, string arrayName) {
            int errorCode = 0;
            if (size > 0) {
                return errorCode;
            }
            errorCode = 3030;
            this._errorNumber = errorCode;
            if (this._errorNumber == 0) {
                errorPrefix = "No Error ";
            } else {
                errorPrefix = "";
            }
            throw new OptionsNETException(errorPrefix + arrayName + " Array size must be greater than zero.");
        }

        /// <summary>
        /// Writes _dataMatrix to _fileName with _delimiter. Both catch blocks swallow the
        /// exception, so EndWorker runs after success and after failure alike.
        /// </summary>
        private void SaveMatrixWorker() {
            this.BeginWorker();
            try {
                this.WriteDataFile(ref this._dataMatrix, this._fileName, this._delimiter);
            } catch (ZenrilinUserException) {
                this._errorNumber = 9000;
                this._lastErrorMessage = UserInterruptedText;
            } catch (Exception) {
                this._errorNumber = 7001;
                this._lastErrorMessage = UnknownErrorText;
            }
            this.EndWorker();
        }

        /// <summary>
        /// Sets all eleven outputs to -999, the same sentinel this file's pricing helpers return
        /// for an unusable result.
        /// </summary>
        private void ResetOutputs(ref double value1, ref double value2, ref double value3, ref double value4, ref double value5, ref double value6, ref double value7, ref double value8, ref double value9, ref double value10, ref double value11) {
            value1 = -999;
            value2 = -999;
            value3 = -999;
            value4 = -999;
            value5 = -999;
            value6 = -999;
            value7 = -999;
            value8 = -999;
            value9 = -999;
            value10 = -999;
            value11 = -999;
        }

        /// <summary>
        /// StartAndWait receives message by reference, so Done is raised with whatever text it
        /// leaves there, along with the current _errorNumber.
        /// </summary>
        private void RunWorker(string message) {
            this.StartAndWait(ref message);
            DoneEventArgs e = new DoneEventArgs(message, this._errorNumber);
            // Exceptions thrown while raising Done are swallowed, so a failing handler cannot
            // escape from SaveData.
            try {
                this.Done(this, e);
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Clears _errorNumber before solving so that an earlier failure is not reported again. A
        /// failure other than a user interruption maps to 6016 with SkewErrorText, not the usual
        /// 7001.
        /// </summary>
        private void GKImpliedVolatilitySkewThd() {
            this.BeginWorker();
            this._errorNumber = 0;
            try {
                this.SolveGKVolatilitySkew(this._stockPrice, ref this._exercisePrices, this._interestRate, this._timeToMaturity, this._foreignRate, this._callValues, this._putValues, this._maxIter, this._callVolatilities, this._putVolatilities, this._itemCount);
            } catch (ZenrilinUserException) {
                this._errorNumber = 9000;
                this._lastErrorMessage = UserInterruptedText;
            } catch (Exception) {
                this._errorNumber = 6016;
                this._lastErrorMessage = SkewErrorText;
            }
            this.EndWorker();
        }

        /// <summary>
        /// For each of strikeCount strikes, bisects a call volatility and, when solvePuts is 1, a
        /// put volatility, rebuilding the dividend tree for every trial. Each solve starts from a
        /// fresh bracket [0, _maxVolatility] and a zero iteration count. The strike, target and
        /// result arrays must all hold strikeCount entries. Once EndThread is set, each remaining
        /// solve runs a single trial and stores the midpoint of the halved bracket.
        /// </summary>
        private void SolveBinVolatilitySkewDiv(double[,] callValues, double[,] putValues, double[,] stockTree, double stockPrice, double[] strikes, double interestRate, double timeToMaturity, double dividendRate, double[] dividendAmounts, double[] dividendTimes, int modelType, double foreignRate, int steps, int unusedSteps, int exerciseStyle, double[] callTargets, double[] putTargets, int maxIterations, double[] callVolatilities, double[] putVolatilities, int solvePuts, long strikeCount) {
            int iterations = 0;
            double callPrice = 0;
            double putPrice = 0;
            double volatility = 0.00001;
            int dividendCount = dividendAmounts.GetLength(0);
            for (int index = 0; index < strikeCount; index++) {
                double upper = this._maxVolatility;
                double lower = 0;
                iterations = 0;
                do {
                    volatility = (upper + lower) / 2;
                    this.BuildTree(callValues, putValues, stockTree, stockPrice, strikes[index], interestRate, timeToMaturity, volatility, dividendRate, modelType, foreignRate, steps, exerciseStyle, dividendAmounts, dividendTimes, dividendCount);
                    callPrice = callValues[0, 0];
                    // A call price above the target means the trial volatility is too high, so the
                    // bracket's upper half is discarded.
                    if (Math.Abs(callPrice) > callTargets[index]) {
                        upper = (upper + lower) / 2;
                    } else {
                        lower = (upper + lower) / 2;
                    }
                    iterations++;
                } while (upper - lower > Precision && !this.EndThread && iterations < maxIterations);
                callVolatilities[index] = (upper + lower) / 2;
                // Results below Precision are stored as 0, matching the single-option solvers.
                if (callVolatilities[index] < Precision) {
                    callVolatilities[index] = 0;
                }
                if (solvePuts == 1) {
                    upper = this._maxVolatility;
                    lower = 0;
                    iterations = 0;
                    do {
                        // This loop counts before the trial rather than after, which gives the
                        // same maximum number of trials as the call loop.
                        iterations++;
                        volatility = (upper + lower) / 2;
                        this.BuildTree(callValues, putValues, stockTree, stockPrice, strikes[index], interestRate, timeToMaturity, volatility, dividendRate, modelType, foreignRate, steps, exerciseStyle, dividendAmounts, dividendTimes, dividendCount);
                        putPrice = putValues[0, 0];
                        if (Math.Abs(putPrice) > putTargets[index]) {
                            upper = (upper + lower) / 2;
                        } else {
                            lower = (upper + lower) / 2;
                        }
                    } while (upper - lower > Precision && !this.EndThread && iterations < maxIterations);
                    putVolatilities[index] = (upper + lower) / 2;
                    if (putVolatilities[index] < Precision) {
                        putVolatilities[index] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Each theta averages a forward and a backward difference in maturity over plus and minus
        /// 1% of maturity, then negates the average so the result measures value lost as time
        /// passes. For T = 1 the steps are 1.01 and 0.99, each 0.01 away. A maturity of 0 makes
        /// both steps zero, so the divisions yield NaN or infinity.
        /// </summary>
        private void CalcBJETheta(double stockPrice, double exercisePrice, double interestRate, double timeToMaturity, double dividendRate, int modelType, double foreignRate, double volatility, ref double callTheta, ref double putTheta) {
            double price = this.CalcBJECall(stockPrice, exercisePrice, interestRate, timeToMaturity, dividendRate, modelType, foreignRate, volatility);
            double shiftedTime = 1.01 * timeToMaturity;
            double forwardSlope = (this.CalcBJECall(stockPrice, exercisePrice, interestRate, shiftedTime, dividendRate, modelType, foreignRate, volatility) - price) / (shiftedTime - timeToMaturity);
            shiftedTime = 0.99 * timeToMaturity;
            double shiftedPrice = this.CalcBJECall(stockPrice, exercisePrice, interestRate, shiftedTime, dividendRate, modelType, foreignRate, volatility);
            double backwardSlope = (price - shiftedPrice) / (timeToMaturity - shiftedTime);
            callTheta = -((forwardSlope + backwardSlope) / 2);
            // The put is handled exactly like the call, using CalcBJEPut.
            price = this.CalcBJEPut(stockPrice, exercisePrice, interestRate, timeToMaturity, dividendRate, modelType, foreignRate, volatility);
            shiftedTime = 1.01 * timeToMaturity;
            forwardSlope = (this.CalcBJEPut(stockPrice, exercisePrice, interestRate, shiftedTime, dividendRate, modelType, foreignRate, volatility) - price) / (shiftedTime - timeToMaturity);
            shiftedTime = 0.99 * timeToMaturity;
            shiftedPrice = this.CalcBJEPut(stockPrice, exercisePrice, interestRate, shiftedTime, dividendRate, modelType, foreignRate, volatility);
            backwardSlope = (price - shiftedPrice) / (timeToMaturity - shiftedTime);
            putTheta = -((forwardSlope + backwardSlope) / 2);
        }

        private double CalcMJDPut(double stockPrice, double exercisePrice, double interestRate, double timeToMaturity, double volatility, double jumpShare, double jumpIntensity) {
            // With no jumps the price reduces to the plain analytic put with the full volatility.
            if (jumpIntensity == 0) {
                return this.CalcGBSPut(1, stockPrice, exercisePrice, interestRate, 0, timeToMaturity, 0, volatility);
            }
            // The total variance is split into a jump part and a diffusion part. For volatility
            // 0.2, jumpShare 0.25 and jumpIntensity 2: variance = 0.04, jumpVariance = 0.25*0.04/2
            // = 0.005, and the diffusion variance = 0.04 - 2*0.005 = 0.03.
            double variance = volatility * volatility;
            double expectedJumps = jumpIntensity * timeToMaturity;
            double jumpVolatility = 0;
            double radicand;
            if ((jumpShare == 0) || (volatility == 0)) {
                jumpVolatility = 0;
            } else {
                radicand = (jumpShare * variance) / jumpIntensity;
                // A negative radicand gives the sentinel -999 instead of a NaN from Math.Sqrt.
                if (radicand < 0) {
                    return -999;
                }
                jumpVolatility = Math.Sqrt(radicand);
            }
            double jumpVariance = jumpVolatility * jumpVolatility;
            radicand = variance - (jumpIntensity * jumpVariance);
            if (radicand < 0) {
                return -999;
            }
            double diffusionVolatility = Math.Sqrt(radicand);
            double diffusionVariance = diffusionVolatility * diffusionVolatility;
            double price = 0;
            // The Poisson sum is cut off at 50 jumps. Each term weights the price using variance
            // diffusion + n*jumpVariance/T by e^-lambdaT (lambdaT)^n / n!.
            for (int jumps = 0; jumps <= 50; jumps++) {
                // jumps is promoted to double here, so jumps / timeToMaturity is not integer
                // division.
                double adjustedVolatility = Math.Sqrt(diffusionVariance + (jumpVariance * (jumps / timeToMaturity)));
                double branchPrice = this.CalcGBSPut(1, stockPrice, exercisePrice, interestRate, 0, timeToMaturity, 0, adjustedVolatility);
                price += ((Math.Exp(-expectedJumps) * Math.Pow(expectedJumps, jumps)) / this.Z_FACTORIAL(jumps)) * branchPrice;
            }
            return price;
        }

        /// <summary>
        /// Sums each dividend amount discounted at e^(-interestRate*time). For example, 2 paid at
        /// 0.5 with rate 0.04 contributes 2*e^-0.02, about 1.9604. dividendCount must not exceed
        /// either array's length, and a count of 0 or less returns 0.
        /// </summary>
        private double PresentValueOfDividends(int modelType, double interestRate, double[] dividendAmounts, double[] dividendTimes, long dividendCount) {
            double presentValue = 0;
            // Only model type 1 discounts the listed cash dividends. Every other type returns
            // 0.
            if (modelType == 1) {
                for (long index = dividendCount - 1; index >= 0; index--) {
                    presentValue += dividendAmounts[index] * Math.Exp(-interestRate * dividendTimes[index]);
                }
            }
            return presentValue;
        }

        /// <summary>
        /// Works like SolveBinPutVolatility, except that every trial prices on the full _binSteps
        /// dividend tree with no coarse first pass. The put value is read from the tree root
        /// putValues[0, 0]. The loop stops on width, EndThread or _maxIter, exactly as in
        /// SolveBinPutVolatility.
        /// </summary>
        private void SolveBinPutVolatilityDiv() {
            this.BeginWorker();
            int iterations = 0;
            double volatility = 0.00001;
            // The dividend count comes from _dividends, so _dividendTimes must be at least as
            // long.
            int dividendCount = this._dividends.GetLength(0);
            int size = this._binSteps + 1;
            double[,] callValues = new double[size, size];
            double[,] putValues = new double[size, size];
            double[,] stockTree = new double[size, size];
            try {
                double width;
                double upper = this._maxVolatility;
                double lower = 0;
                do {
                    this._volatility = (upper + lower) / 2;
                    this.BuildTree(callValues, putValues, stockTree, this._stockPrice, this._exercisePrice, this._interestRate, this._timeToMaturity, this._volatility, this._dividendRate, this._modelType, this._foreignInterestRate, this._binSteps, this._flagEurAm, this._dividends, this._dividendTimes, dividendCount);
                    double putValue = putValues[0, 0];
                    if (Math.Abs(putValue) > this._putMarketValue) {
                        upper = (upper + lower) / 2;
                    } else {
                        lower = (upper + lower) / 2;
                    }
                    width = upper - lower;
                    iterations++;
                } while (width > Precision && !this.EndThread && iterations < this._maxIter);
                volatility = (upper + lower) / 2;
                // A volatility below Precision is stored as 0, and any exception maps to code 9000
                // or 7001 as in SolveBinPutVolatility.
                if (volatility < Precision) {
                    volatility = 0;
                }
                this._volatility = volatility;
            } catch (ZenrilinUserException) {
                this._errorNumber = 9000;
                this._lastErrorMessage = UserInterruptedText;
            } catch (Exception) {
                this._errorNumber = 7001;
                this._lastErrorMessage = UnknownErrorText;
            }
            // The lattices are released before EndWorker signals completion, on the success path
            // and after a caught exception alike.
            callValues = new double[0, 0];
            putValues = new double[0, 0];
            stockTree = new double[0, 0];
            callValues = null;
            putValues = null;
            stockTree = null;
            this.EndWorker();
        }
    }
}
