using System;
using System.ComponentModel;
using System.Threading;

namespace OptionsNet {
    public sealed partial class OptionsNET : Component {
        // Methods
        public double RGWCallPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double Dividend, double DividendTime) {
            string errorPrefix = "Error in RGWCallPrice:";
            double CallValue = 0;
            this.xb97cc3b796abf677(0, errorPrefix, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, Dividend, DividendTime, 0, 0, ref CallValue);
            return CallValue;
        }

        public void RGWDelta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double Dividend, double DividendTime, ref double CDelta) {
            string errorPrefix = "Error in RGWDelta: ";
            this.xb97cc3b796abf677(2, errorPrefix, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, Dividend, DividendTime, 0, 0, ref CDelta);
        }

        public void RGWGamma(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double Dividend, double DividendTime, ref double Gamma) {
            string errorPrefix = "Error in RGWGamma: ";
            this.xb97cc3b796abf677(4, errorPrefix, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, Dividend, DividendTime, 0, 0, ref Gamma);
        }

        public double RGWImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Dividend, double DividendTime, double CallValue, int MaxIter) {
            string errorPrefix = "Error in RGWImpliedVolatility: ";
            double volatility = 0;
            this.xb97cc3b796abf677(7, errorPrefix, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, 0.1, Dividend, DividendTime, CallValue, MaxIter, ref volatility);
            return volatility;
        }

        public void RGWRho(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double Dividend, double DividendTime, ref double CRho) {
            string errorPrefix = "Error in RGWRho: ";
            this.xb97cc3b796abf677(6, errorPrefix, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, Dividend, DividendTime, 0, 0, ref CRho);
        }

        public void RGWTheta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double Dividend, double DividendTime, ref double CTheta) {
            string errorPrefix = "Error in RGWTheta: ";
            this.xb97cc3b796abf677(3, errorPrefix, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, Dividend, DividendTime, 0, 0, ref CTheta);
        }

        public void RGWVega(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double Dividend, double DividendTime, ref double Vega) {
            string errorPrefix = "Error in RGWVega: ";
            this.xb97cc3b796abf677(5, errorPrefix, StockPrice, ExercisePrice, InterestRate, TimeToMaturity, Volatility, Dividend, DividendTime, 0, 0, ref Vega);
        }

        public void SaveData(ref double[] X, string FileName) {
            string OutputDatFile = "Error in SaveData:";
            long Rows = X.GetLength(0);
            // Sizes are checked before any state is stored, so a rejected call leaves the last
            // saved file name, delimiter and data untouched.
            this.CheckPositiveSize(OutputDatFile, Rows, "M");
            this.x57ad6f3e6720bc5a(OutputDatFile, Rows);
            int delimiter = 3;
            this.x7c8a4e5d14cefab4(OutputDatFile, FileName);
            this.xf2018d008e3ab3ea(OutputDatFile, FileName, delimiter, 3);
            this.xf8f703854555c387 = FileName;
            this.x526703d92e955153 = delimiter;
            this.xa5234e8d25efb80e = X;
            // In thread mode the worker runs on its own thread, and Done fires when it ends.
            if (this.m_ThreadMode) {
                this.x6dc6b19fb548c129();
                this.x3ad142f8986f25b2 = new Thread(this.x4e6c04c59d9fc1fe);
                this.x0e4b398da3fc8816(OutputDatFile);
            } else {
                this.x4e6c04c59d9fc1fe();
            }
        }

        public void SaveData(ref double[,] X, string FileName) {
            string OutputDatFile = "Error in SaveData:";
            long RowCount = X.GetLength(0);
            long ColCount = X.GetLength(1);
            this.CheckPositiveSize(OutputDatFile, RowCount, "M");
            this.CheckPositiveSize(OutputDatFile, ColCount, "N");
            this.x8b704bfec96e32ff(OutputDatFile, RowCount, ColCount);
            int delimiter = 0;
            this.xf2018d008e3ab3ea(OutputDatFile, FileName, delimiter, 3);
            this.xf8f703854555c387 = FileName;
            this.x526703d92e955153 = delimiter;
            this.x19e080dfdeace618 = X;
            if (this.m_ThreadMode) {
                this.x6dc6b19fb548c129();
                this.x3ad142f8986f25b2 = new Thread(this.SaveMatrixWorker);
                this.x0e4b398da3fc8816(OutputDatFile);
            } else {
                this.SaveMatrixWorker();
            }
        }

        public void SaveData(ref double[,] X, string FileName, int Delimiter) {
            string OutputDatFile = "Error in SaveData:";
            long RowCount = X.GetLength(0);
            long ColCount = X.GetLength(1);
            this.CheckPositiveSize(OutputDatFile, RowCount, "M");
            this.CheckPositiveSize(OutputDatFile, ColCount, "N");
            this.x8b704bfec96e32ff(OutputDatFile, RowCount, ColCount);
            this.xf2018d008e3ab3ea(OutputDatFile, FileName, Delimiter, 3);
            this.xf8f703854555c387 = FileName;
            this.x526703d92e955153 = Delimiter;
            this.x19e080dfdeace618 = X;
            if (this.m_ThreadMode) {
                this.x6dc6b19fb548c129();
                this.x3ad142f8986f25b2 = new Thread(this.SaveMatrixWorker);
                this.x0e4b398da3fc8816(OutputDatFile);
            } else {
                this.SaveMatrixWorker();
            }
        }

        public void SaveData(ref double[] X, string FileName, int Delimiter) {
            string OutputDatFile = "Error in SaveData:";
            long Rows = X.GetLength(0);
            this.CheckPositiveSize(OutputDatFile, Rows, "M");
            this.x57ad6f3e6720bc5a(OutputDatFile, Rows);
            this.x7c8a4e5d14cefab4(OutputDatFile, FileName);
            this.xf2018d008e3ab3ea(OutputDatFile, FileName, Delimiter, 3);
            this.xf8f703854555c387 = FileName;
            this.x526703d92e955153 = Delimiter;
            this.xa5234e8d25efb80e = X;
            if (this.m_ThreadMode) {
                this.x6dc6b19fb548c129();
                this.x3ad142f8986f25b2 = new Thread(this.x4e6c04c59d9fc1fe);
                this.x0e4b398da3fc8816(OutputDatFile);
            } else {
                this.x4e6c04c59d9fc1fe();
            }
        }

        // Methods
        private void callBS_IVNT(double stockPrice, double exercisePrice, double interestRate, double timeToMaturity, double dividend, int dividendType, double dividendTime, double volatility, ref double gamma) {
            // Volatility within 1e-12 of zero yields the -999 sentinel instead of a gamma, since
            // the price curve in stock has no usable curvature there.
            double tolerance = 0.000000000001;
            if (Math.Abs(volatility) < tolerance) {
                gamma = -999;
            } else {
                double price = this.xb3d396d620d3c03a(stockPrice, exercisePrice, interestRate, timeToMaturity, dividend, dividendType, dividendTime, volatility);
                // Central second difference with symmetric 1% shifts. For stockPrice 100: up 101,
                // down 99, denominator (101-100)*(100-99) = 1, so gamma = upPrice - 2*price +
                // downPrice.
                double upStock = 1.01 * stockPrice;
                double upPrice = this.xb3d396d620d3c03a(upStock, exercisePrice, interestRate, timeToMaturity, dividend, dividendType, dividendTime, volatility);
                double downStock = 0.99 * stockPrice;
                double downPrice = this.xb3d396d620d3c03a(downStock, exercisePrice, interestRate, timeToMaturity, dividend, dividendType, dividendTime, volatility);
                // The product of the two shift widths equals h squared only because the shifts are
                // symmetric; changing one factor without the other skews the estimate.
                double denominator = (upStock - stockPrice) * (stockPrice - downStock);
                gamma = ((upPrice - (2 * price)) + downPrice) / denominator;
            }
        }

        private void x014e181cbc588866() {
            this.xab73f87053762107();
            int iterations = 0;
            double volatility = 0.00001;
            double firstResult = 0;
            double secondResult = 0;
            int size = this.x98cbbc511a56790f + 1;
            double[,] callValues = new double[size, size];
            double[,] putValues = new double[size, size];
            double[,] stockTree = new double[size, size];
            try {
                double width;
                int steps;
                double upper = this.x2fd6262477e10ed5;
                double lower = 0;
                // Above 50 steps the bisection starts on a coarse 20-step tree and switches to the
                // full step count once the bracket narrows below 0.05, so early halvings stay
                // cheap.
                if (this.x98cbbc511a56790f > 50) {
                    steps = 20;
                } else {
                    steps = this.x98cbbc511a56790f;
                }
                do {
                    this.x282eefcbf8f6401b = (upper + lower) / 2;
                    this.x227436f4598d0580(callValues, putValues, stockTree, this.x71b62cd0179d9059, this.x16d819009f0cd9a1, this.x4bbcd5fd30779fc1, this.x01261acf61c1af30, this.x282eefcbf8f6401b, this.xa3793e72634f162b, this.xf71dad5677518ff5, this.xbb86f2bfab73d171, steps, steps, this.x572b66695f736cba, ref firstResult, ref secondResult);
                    // Bisection on volatility needs the model value to rise with volatility: a
                    // value above the target means the midpoint is too high, so the upper bound
                    // drops to it.
                    if (Math.Abs(secondResult) > this.x8e8e529d4cc808b1) {
                        upper = (upper + lower) / 2;
                    } else {
                        lower = (upper + lower) / 2;
                    }
                    width = upper - lower;
                    if (this.x98cbbc511a56790f > 50 && width < 0.05) {
                        steps = this.x98cbbc511a56790f;
                    }
                    iterations++;
                } while (((width > 0.000001) && !this.EndThread) && (iterations < this.xe2fb6aad4d9bafcb));
                volatility = (upper + lower) / 2;
                // Results below the bracket tolerance are reported as zero.
                if (volatility < 0.000001) {
                    volatility = 0;
                }
                this.x282eefcbf8f6401b = volatility;
            } catch (ZenrilinUserException) {
                this.x27c9cbdeff4fb450 = 0x2328;
                this.x44309cddc50f860a = "User interrupted method";
            } catch (Exception) {
                this.x27c9cbdeff4fb450 = 0x1b59;
                this.x44309cddc50f860a = "Unknown error in computing this method";
            }
            // The tree buffers are dropped before completion so the large arrays are not held
            // while the completion event runs.
            callValues = new double[0, 0];
            putValues = new double[0, 0];
            stockTree = new double[0, 0];
            callValues = null;
            putValues = null;
            stockTree = null;
            this.x5fef72a8e39bbd07();
        }

        private void BUILD_BINOMIAL_TREES(double[,] callValues, double[,] putValues, double[,] stockTree, double stockPrice, double exercisePrice, double interestRate, double timeToMaturity, double volatility, double dividend, int dividendType, double dividendTime, int steps, int exerciseStyle) {
            int step = 0;
            int node = 0;
            double carry = this.x44ae6d62f0a9c901(dividendType, interestRate, dividend, dividendTime);
            // Cox-Ross-Rubinstein tree: up = exp(vol*sqrt(dt)), down = 1/up, and the risk-neutral
            // probability uses the carry rate. For vol 0.2 and dt 0.01, up is about 1.0202.
            double dt = timeToMaturity / steps;
            double discount = Math.Exp(-interestRate * dt);
            double up = Math.Exp(volatility * Math.Sqrt(dt));
            double down = 1 / up;
            // The probability stays within [0,1] only while down <= exp(carry*dt) <= up. Large
            // carry or tiny volatility breaks this and gives values outside that range.
            double probability = (Math.Exp(carry * dt) - down) / (up - down);
            stockTree[0, 0] = stockPrice;
            step = 1;
            // Node index counts up-moves. Node 0 of each step is the all-down path, and every
            // higher node is one up-move from the node below it at the previous step.
            while (step <= steps) {
                // Each stage checks EndThread and returns early, leaving the arrays partly filled,
                // so callers must also test EndThread before using the result.
                if (this.EndThread) {
                    return;
                }
                node = step;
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
                // Terminal payoffs fill every node 0..steps of the last column. The arrays must be
                // at least (steps+1) square.
                putValues[node, steps] = Math.Max(exercisePrice - stockTree[node, steps], 0);
                callValues[node, steps] = Math.Max(stockTree[node, steps] - exercisePrice, 0);
                node++;
            }
            // Style 0 compares each continuation value with immediate exercise, which is American
            // exercise. Any other value discounts only, which is European exercise.
            if (exerciseStyle == 0) {
                step = steps;
                while (step >= 1) {
                    if (this.EndThread) {
                        return;
                    }
                    node = 0;
                    // The roll-back loops over node < steps at every step, so nodes beyond the
                    // step index are also filled. Only [0,0] is read as the price.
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

        private void CopyColumn(ref double[,] matrix, ref double[] column, long columnIndex) {
            long rowCount = matrix.GetLength(0);
            for (long row = 0; row < rowCount; row++) {
                this.xc5d21e9d4b2b1e62();
                column[row] = matrix[row, columnIndex];
            }
        }

        private void x03d23fb93d94ffee(ref double[,] matrix, ref double[] column, long rowCount, long columnCount, long columnIndex) {
            for (long row = 0; row < rowCount; row++) {
                this.xc5d21e9d4b2b1e62();
                column[row] = matrix[row, columnIndex];
            }
        }

        /// <summary>
        /// Throws on mismatch after storing error code 3033. A square input returns 0.
        /// </summary>
        private int CheckSquare(string errorPrefix, long rowCount, long columnCount) {
            int errorCode = 0;
            if (columnCount == rowCount) {
                return errorCode;
            }
            errorCode = 3033;
            this.x27c9cbdeff4fb450 = errorCode;
            if (this.x27c9cbdeff4fb450 == 0) {
                errorPrefix = "No Error ";
            } else {
                errorPrefix = "";
            }
            throw new OptionsNETException(errorPrefix + " Input array must be square.");
        }

        private void LoadData1ThdY() {
            this.xab73f87053762107();
            try {
                this.x9c6d317d60b6885a(ref this.xa5234e8d25efb80e, this.x8d3b65d028ff3f8d, this.xf8f703854555c387);
            } catch (ZenrilinUserException) {
                this.x27c9cbdeff4fb450 = 0x2328;
                this.x44309cddc50f860a = "User interrupted method";
            } catch (Exception) {
                this.x27c9cbdeff4fb450 = 0x1b59;
                this.x44309cddc50f860a = "Unknown error in computing this method";
            }
            this.x5fef72a8e39bbd07();
        }

        /// <summary>
        /// Throws after storing error code 3030 when size is zero or negative. The message names
        /// the array given in arrayName.
        /// </summary>
        private int CheckPositiveSize(string errorPrefix, long size, string arrayName) {
            int errorCode = 0;
            if (size > 0) {
                return errorCode;
            }
            errorCode = 3030;
            this.x27c9cbdeff4fb450 = errorCode;
            if (this.x27c9cbdeff4fb450 == 0) {
                errorPrefix = "No Error ";
            } else {
                errorPrefix = "";
            }
            throw new OptionsNETException(errorPrefix + arrayName + " Array size must be greater than zero.");
        }

        private void SaveMatrixWorker() {
            this.xab73f87053762107();
            try {
                this.x9a5485e33e22f772(ref this.x19e080dfdeace618, this.xf8f703854555c387, this.x526703d92e955153);
            } catch (ZenrilinUserException) {
                this.x27c9cbdeff4fb450 = 0x2328;
                this.x44309cddc50f860a = "User interrupted method";
            } catch (Exception) {
                this.x27c9cbdeff4fb450 = 0x1b59;
                this.x44309cddc50f860a = "Unknown error in computing this method";
            }
            this.x5fef72a8e39bbd07();
        }

        /// <summary>
        /// -999 is the sentinel used across this class for outputs that could not be computed.
        /// </summary>
        private void x0b6757e6191d1d72(ref double value1, ref double value2, ref double value3, ref double value4, ref double value5, ref double value6, ref double value7, ref double value8, ref double value9, ref double value10, ref double value11) {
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
        /// Exceptions thrown by event handlers are swallowed, so a handler failure never reaches
        /// the caller or the worker thread.
        /// </summary>
        private void x0e4b398da3fc8816(string message) {
            this.ExitThd(ref message);
            DoneEventArgs e = new DoneEventArgs(message, this.x27c9cbdeff4fb450);
            try {
                this.Done(this, e);
            } catch (Exception) {
            }
        }

        private void GKImpliedVolatilitySkewThd() {
            this.xab73f87053762107();
            this.x27c9cbdeff4fb450 = 0;
            try {
                this.xc2bf0d039ea7707e(this.x71b62cd0179d9059, ref this.x13aa2bfe28a87444, this.x4bbcd5fd30779fc1, this.x01261acf61c1af30, this.x69e8a92a28d764ba, this.x7433f5300f39691f, this.x1408243e3f65a6d9, this.xe2fb6aad4d9bafcb, this.xe8fdf5b81b12d103, this.x3e3c2aca56f7d1fe, this.x8d3b65d028ff3f8d);
            } catch (ZenrilinUserException) {
                this.x27c9cbdeff4fb450 = 0x2328;
                this.x44309cddc50f860a = "User interrupted method";
            } catch (Exception) {
                this.x27c9cbdeff4fb450 = 6016;
                this.x44309cddc50f860a = "Error in computing Implied Volatility Skew";
            }
            this.x5fef72a8e39bbd07();
        }

        private void x11d6de705436e60b(double[,] callValues, double[,] putValues, double[,] stockTree, double stockPrice, double[] strikes, double interestRate, double timeToMaturity, double dividend, double[] dividendAmounts, double[] dividendTimes, int dividendType, double dividendTime, int steps, int secondarySteps, int exerciseStyle, double[] callTargets, double[] putTargets, int maxIterations, double[] callVolatilities, double[] putVolatilities, int solvePuts, long strikeCount) {
            int iterations = 0;
            double callPrice = 0;
            double putPrice = 0;
            double volatility = 0.00001;
            int dividendCount = dividendAmounts.GetLength(0);
            for (int index = 0; index < strikeCount; index++) {
                double upper = this.x2fd6262477e10ed5;
                double lower = 0;
                iterations = 0;
                do {
                    volatility = (upper + lower) / 2;
                    this.x783950fa555602d0(callValues, putValues, stockTree, stockPrice, strikes[index], interestRate, timeToMaturity, volatility, dividend, dividendType, dividendTime, steps, exerciseStyle, dividendAmounts, dividendTimes, dividendCount);
                    callPrice = callValues[0, 0];
                    // The bracket for each strike restarts at 0 to the shared upper bound, and the
                    // call and put solves are independent. The put solve runs only when solvePuts
                    // is 1.
                    if (Math.Abs(callPrice) > callTargets[index]) {
                        upper = (upper + lower) / 2;
                    } else {
                        lower = (upper + lower) / 2;
                    }
                    iterations++;
                } while ((((upper - lower) > 0.000001) && !this.EndThread) && (iterations < maxIterations));
                callVolatilities[index] = (upper + lower) / 2;
                if (callVolatilities[index] < 0.000001) {
                    callVolatilities[index] = 0;
                }
                if (solvePuts == 1) {
                    upper = this.x2fd6262477e10ed5;
                    lower = 0;
                    iterations = 0;
                    do {
                        iterations++;
                        volatility = (upper + lower) / 2;
                        this.x783950fa555602d0(callValues, putValues, stockTree, stockPrice, strikes[index], interestRate, timeToMaturity, volatility, dividend, dividendType, dividendTime, steps, exerciseStyle, dividendAmounts, dividendTimes, dividendCount);
                        putPrice = putValues[0, 0];
                        if (Math.Abs(putPrice) > putTargets[index]) {
                            upper = (upper + lower) / 2;
                        } else {
                            lower = (upper + lower) / 2;
                        }
                    } while ((((upper - lower) > 0.000001) && !this.EndThread) && (iterations < maxIterations));
                    putVolatilities[index] = (upper + lower) / 2;
                    if (putVolatilities[index] < 0.000001) {
                        putVolatilities[index] = 0;
                    }
                }
            }
        }

        private void callIVol_FdNT(double stockPrice, double exercisePrice, double interestRate, double timeToMaturity, double dividend, int dividendType, double dividendTime, double volatility, ref double callTheta, ref double putTheta) {
            double price = this.xb3d396d620d3c03a(stockPrice, exercisePrice, interestRate, timeToMaturity, dividend, dividendType, dividendTime, volatility);
            // Theta is the negated average of a forward and a backward slope in time, each over a
            // 1% change in maturity. For T = 0.5 the steps are 0.505 and 0.495, both 0.005 wide.
            double shiftedTime = 1.01 * timeToMaturity;
            double forwardSlope = (this.xb3d396d620d3c03a(stockPrice, exercisePrice, interestRate, shiftedTime, dividend, dividendType, dividendTime, volatility) - price) / (shiftedTime - timeToMaturity);
            shiftedTime = 0.99 * timeToMaturity;
            double shiftedPrice = this.xb3d396d620d3c03a(stockPrice, exercisePrice, interestRate, shiftedTime, dividend, dividendType, dividendTime, volatility);
            double backwardSlope = (price - shiftedPrice) / (timeToMaturity - shiftedTime);
            // The sign flips because the slope is taken in time to maturity, while theta measures
            // value lost as calendar time passes.
            callTheta = -((forwardSlope + backwardSlope) / 2);
            // The put theta repeats the call steps with the other pricer, reusing price and
            // shiftedTime, so each must be reassigned before use.
            price = this.xfbc7c0cc35644687(stockPrice, exercisePrice, interestRate, timeToMaturity, dividend, dividendType, dividendTime, volatility);
            shiftedTime = 1.01 * timeToMaturity;
            forwardSlope = (this.xfbc7c0cc35644687(stockPrice, exercisePrice, interestRate, shiftedTime, dividend, dividendType, dividendTime, volatility) - price) / (shiftedTime - timeToMaturity);
            shiftedTime = 0.99 * timeToMaturity;
            shiftedPrice = this.xfbc7c0cc35644687(stockPrice, exercisePrice, interestRate, shiftedTime, dividend, dividendType, dividendTime, volatility);
            backwardSlope = (price - shiftedPrice) / (timeToMaturity - shiftedTime);
            putTheta = -((forwardSlope + backwardSlope) / 2);
        }

        private double x14987b7120fe0a14(double stockPrice, double exercisePrice, double interestRate, double timeToMaturity, double volatility, double jumpShare, double jumpIntensity) {
            // With no jumps the price reduces to the plain analytic call with the full volatility.
            if (jumpIntensity == 0) {
                return this.x93beb3719edc90c2(1, stockPrice, exercisePrice, interestRate, 0, timeToMaturity, 0, volatility);
            }
            double variance = volatility * volatility;
            double expectedJumps = jumpIntensity * timeToMaturity;
            double jumpVolatility = 0;
            double radicand;
            if ((jumpShare == 0) || (volatility == 0)) {
                jumpVolatility = 0;
            } else {
                // The jump share splits total variance: jump variance per event is
                // jumpShare*variance/intensity, and the diffusion keeps variance -
                // intensity*jumpVariance. A negative remainder returns -999.
                radicand = (jumpShare * variance) / jumpIntensity;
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
                double adjustedVolatility = Math.Sqrt(diffusionVariance + (jumpVariance * (jumps / timeToMaturity)));
                double branchPrice = this.x93beb3719edc90c2(1, stockPrice, exercisePrice, interestRate, 0, timeToMaturity, 0, adjustedVolatility);
                price += ((Math.Exp(-expectedJumps) * Math.Pow(expectedJumps, jumps)) / this.Z_FACTORIAL(jumps)) * branchPrice;
            }
            return price;
        }

        private double x16a55b0378c4ddc0(int dividendType, double interestRate, double[] dividendAmounts, double[] dividendTimes, long dividendCount) {
            double presentValue = 0;
            // Only dividend type 1 discounts the listed cash dividends. Every other type returns
            // 0.
            if (dividendType == 1) {
                for (long index = dividendCount - 1; index >= 0; index--) {
                    presentValue += dividendAmounts[index] * Math.Exp(-interestRate * dividendTimes[index]);
                }
            }
            return presentValue;
        }

        private void x18c938b96795621f() {
            this.xab73f87053762107();
            int iterations = 0;
            double volatility = 0.00001;
            int dividendCount = this.xaa40c31183a3e930.GetLength(0);
            int size = this.x98cbbc511a56790f + 1;
            double[,] callValues = new double[size, size];
            double[,] putValues = new double[size, size];
            double[,] stockTree = new double[size, size];
            try {
                double width;
                double upper = this.x2fd6262477e10ed5;
                double lower = 0;
                do {
                    this.x282eefcbf8f6401b = (upper + lower) / 2;
                    this.x783950fa555602d0(callValues, putValues, stockTree, this.x71b62cd0179d9059, this.x16d819009f0cd9a1, this.x4bbcd5fd30779fc1, this.x01261acf61c1af30, this.x282eefcbf8f6401b, this.xa3793e72634f162b, this.xf71dad5677518ff5, this.xbb86f2bfab73d171, this.x98cbbc511a56790f, this.x572b66695f736cba, this.xaa40c31183a3e930, this.xbee15acf00def45c, dividendCount);
                    // This bisection compares the put value at the tree root with the target.
                    double putValue = putValues[0, 0];
                    if (Math.Abs(putValue) > this.x8e8e529d4cc808b1) {
                        upper = (upper + lower) / 2;
                    } else {
                        lower = (upper + lower) / 2;
                    }
                    width = upper - lower;
                    iterations++;
                } while (((width > 0.000001) && !this.EndThread) && (iterations < this.xe2fb6aad4d9bafcb));
                volatility = (upper + lower) / 2;
                if (volatility < 0.000001) {
                    volatility = 0;
                }
                this.x282eefcbf8f6401b = volatility;
            } catch (ZenrilinUserException) {
                this.x27c9cbdeff4fb450 = 0x2328;
                this.x44309cddc50f860a = "User interrupted method";
            } catch (Exception) {
                this.x27c9cbdeff4fb450 = 0x1b59;
                this.x44309cddc50f860a = "Unknown error in computing this method";
            }
            callValues = new double[0, 0];
            putValues = new double[0, 0];
            stockTree = new double[0, 0];
            callValues = null;
            putValues = null;
            stockTree = null;
            this.x5fef72a8e39bbd07();
        }
    }
}
