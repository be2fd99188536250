using System;
using System.ComponentModel;

namespace OptionsNet
{
    public sealed partial class OptionsNET : Component
    {
        /// <summary>
        /// Values an American call on an asset paying one known cash dividend before expiry
        /// with the Roll-Geske-Whaley model.
        /// </summary>
        /// <param name="assetPrice">Price of the asset underlying the option</param>
        /// <param name="exercisePrice">Exercise price of the option</param>
        /// <param name="riskFreeRate">Continuously compounding rate of interest</param>
        /// <param name="timeToMaturity">Time remaining for the option to expire</param>
        /// <param name="dividend">Cash dividend paid before expiry</param>
        /// <param name="timeToDividend">Time until the dividend is paid</param>
        /// <param name="volatility">The instantaneous standard deviation in the return of the underlying</param>
        /// <returns>Value of the call option</returns>
        private double CalcRGWCall(double assetPrice, double exercisePrice, double riskFreeRate, double timeToMaturity, double dividend, double timeToDividend, double volatility)
        {
            // Doubling the trial price stops once it reaches this cap; past it the
            // dividend-adjusted European value is returned instead.
            double upperLimit = 1e+08;
            // Bisection stops once the exercise condition is met within this amount, or the price
            // bracket is narrower than it.
            double tolerance = 0.00001;
            // Asset price less the present value of the dividend, discounted from the dividend
            // date. For example, price 100, dividend 2, rate 0.05 and 0.25 years to the dividend
            // give about 100 - 2 * 0.98758 = 98.025.
            var adjustedPrice = assetPrice - dividend * Math.Exp(-riskFreeRate * timeToDividend);
            var remainingTime = timeToMaturity - timeToDividend;
            // This is the drift of d1 with no cash flow yield, r + sigma^2 / 2.
            var drift = riskFreeRate + volatility * volatility / 2d;
            var volatilityToMaturity = volatility * Math.Sqrt(timeToMaturity);
            var volatilityToDividend = volatility * Math.Sqrt(timeToDividend);
            // If the dividend is no larger than the interest earned on the exercise price after
            // the dividend date, exercising just before the dividend never pays. The call is then
            // valued as European on the adjusted price over the full term.
            if (dividend <= exercisePrice * (1d - Math.Exp(-riskFreeRate * remainingTime)))
            {
                return CalcGBSCall(1, adjustedPrice, exercisePrice, riskFreeRate, 0d, timeToMaturity, 0d, volatility);
            }
            else
            {
                // The call left after the dividend date is valued over the remaining time.
                // Exercise pays when the asset price is high enough that this value falls below S
                // - X + D.
                var callValue = CalcGBSCall(1, assetPrice, exercisePrice, riskFreeRate, 0d, remainingTime, 0d, volatility);
                var upperPrice = assetPrice;
                // While c(S) - S - D + X is positive, exercise does not yet pay at S. Doubling S
                // brackets the critical price from above.
                while (callValue - upperPrice - dividend + exercisePrice > 0d && upperPrice < upperLimit)
                {
                    upperPrice *= 2d;
                    callValue = CalcGBSCall(1, upperPrice, exercisePrice, riskFreeRate, 0d, remainingTime, 0d, volatility);
                }
                // If no crossing was found below the cap, the European value on the adjusted price
                // is used.
                if (upperPrice > upperLimit)
                {
                    return CalcGBSCall(1, adjustedPrice, exercisePrice, riskFreeRate, 0d, timeToMaturity, 0d, volatility);
                }
                else
                {
                    // The root lies in [0, upperPrice]. The last doubling step either crossed zero
                    // or this is the first trial at assetPrice.
                    var lowerPrice = 0d;
                    var criticalPrice = 0.5 * upperPrice;
                    callValue = CalcGBSCall(1, criticalPrice, exercisePrice, riskFreeRate, 0d, remainingTime, 0d, volatility);
                    // Each step halves the bracket. The loop ends on a small residual or a narrow
                    // bracket, whichever comes first.
                    while (Math.Abs(callValue - criticalPrice - dividend + exercisePrice) > tolerance && upperPrice - lowerPrice > tolerance)
                    {
                        // A negative residual means exercise pays at criticalPrice, so the root
                        // lies below it.
                        if (callValue - criticalPrice - dividend + exercisePrice < 0d)
                        {
                            upperPrice = criticalPrice;
                        }
                        else
                        {
                            lowerPrice = criticalPrice;
                        }
                        criticalPrice = 0.5 * (upperPrice + lowerPrice);
                        callValue = CalcGBSCall(1, criticalPrice, exercisePrice, riskFreeRate, 0d, remainingTime, 0d, volatility);
                    }
                    // These d1 and d2 use the adjusted price to expiry; the dividend-date pair
                    // below uses the critical price.
                    var d1ToMaturity = (Math.Log(adjustedPrice / exercisePrice) + drift * timeToMaturity) / volatilityToMaturity;
                    var d2ToMaturity = d1ToMaturity - volatilityToMaturity;
                    var d1ToDividend = (Math.Log(adjustedPrice / criticalPrice) + drift * timeToDividend) / volatilityToDividend;
                    var d2ToDividend = d1ToDividend - volatilityToDividend;
                    // The correlation -sqrt(t / T) links the two exercise dates. For example, t =
                    // 0.25 and T = 1 give -0.5. The terms combine the value of early exercise at
                    // the dividend date with the value of holding to expiry.
                    return adjustedPrice * CumNorm(d1ToDividend) + adjustedPrice * CumBivariateNormal(d1ToMaturity, -d1ToDividend, -Math.Sqrt(timeToDividend / timeToMaturity)) - exercisePrice * Math.Exp(-riskFreeRate * timeToMaturity) * CumBivariateNormal(d2ToMaturity, -d2ToDividend, -Math.Sqrt(timeToDividend / timeToMaturity)) - (exercisePrice - dividend) * Math.Exp(-riskFreeRate * timeToDividend) * CumNorm(d2ToDividend);
                }
            }
        }

        /// <summary>
        /// Computes, by central differences in the time to maturity, the theta of the
        /// Merton jump-diffusion call and put values.
        /// </summary>
        /// <param name="assetPrice">Price of the asset underlying the option</param>
        /// <param name="exercisePrice">Exercise price of the option</param>
        /// <param name="riskFreeRate">Continuously compounding rate of interest</param>
        /// <param name="timeToMaturity">Time remaining for the option to expire</param>
        /// <param name="volatility">The instantaneous standard deviation in the return of the underlying</param>
        /// <param name="jumpShare">Share of the total variance that comes from jumps (gamma)</param>
        /// <param name="jumpIntensity">Expected number of jumps per year (lambda)</param>
        /// <param name="callTheta">Computed theta of the call</param>
        /// <param name="putTheta">Computed theta of the put</param>
        private void CalcMJDTheta(double assetPrice, double exercisePrice, double riskFreeRate, double timeToMaturity, double volatility, double jumpShare, double jumpIntensity, ref double callTheta, ref double putTheta)
        {
            // Theta is the negative of the time derivative. Each one-sided slope uses a 1%
            // relative step in the time to maturity.
            var baseValue = CalcMJDCall(assetPrice, exercisePrice, riskFreeRate, timeToMaturity, volatility, jumpShare, jumpIntensity);
            // The step scales with the time to maturity. For example, T = 0.5 gives steps of 0.005
            // either way. T must be nonzero, or both steps are zero and the quotients are NaN.
            var shiftedTime = 1.01 * timeToMaturity;
            var upSlope = (CalcMJDCall(assetPrice, exercisePrice, riskFreeRate, shiftedTime, volatility, jumpShare, jumpIntensity) - baseValue) / (shiftedTime - timeToMaturity);
            shiftedTime = 0.99 * timeToMaturity;
            var shiftedValue = CalcMJDCall(assetPrice, exercisePrice, riskFreeRate, shiftedTime, volatility, jumpShare, jumpIntensity);
            var downSlope = (baseValue - shiftedValue) / (timeToMaturity - shiftedTime);
            // Averaging the forward and backward slopes gives the central difference. Its sign is
            // flipped so that theta measures value lost as time passes.
            callTheta = -(upSlope + downSlope) / 2d;
            // The same 1% central difference is taken on the put value, reusing the local
            // variables.
            baseValue = CalcMJDPut(assetPrice, exercisePrice, riskFreeRate, timeToMaturity, volatility, jumpShare, jumpIntensity);
            shiftedTime = 1.01 * timeToMaturity;
            upSlope = (CalcMJDPut(assetPrice, exercisePrice, riskFreeRate, shiftedTime, volatility, jumpShare, jumpIntensity) - baseValue) / (shiftedTime - timeToMaturity);
            shiftedTime = 0.99 * timeToMaturity;
            shiftedValue = CalcMJDPut(assetPrice, exercisePrice, riskFreeRate, shiftedTime, volatility, jumpShare, jumpIntensity);
            downSlope = (baseValue - shiftedValue) / (timeToMaturity - shiftedTime);
            putTheta = -(upSlope + downSlope) / 2d;
        }

        /// <summary>
        /// Computes the vega of the call value by central differences in the volatility.
        /// </summary>
        /// <param name="assetPrice">Price of the asset underlying the option</param>
        /// <param name="exercisePrice">Exercise price of the option</param>
        /// <param name="riskFreeRate">Continuously compounding rate of interest</param>
        /// <param name="timeToMaturity">Time remaining for the option to expire</param>
        /// <param name="volatility">The instantaneous standard deviation in the return of the underlying</param>
        /// <param name="jumpShare">Share of the total variance that comes from jumps (gamma)</param>
        /// <param name="jumpIntensity">Expected number of jumps per year (lambda)</param>
        /// <param name="vega">Computed vega</param>
        private void CalcMJDVega(double assetPrice, double exercisePrice, double riskFreeRate, double timeToMaturity, double volatility, double jumpShare, double jumpIntensity, ref double vega)
        {
            // Vega uses 1% relative steps in volatility on each side. A volatility of zero makes
            // both denominators zero.
            var baseValue = CalcMJDCall(assetPrice, exercisePrice, riskFreeRate, timeToMaturity, volatility, jumpShare, jumpIntensity);
            var shiftedVolatility = 1.01 * volatility;
            var shiftedValue = CalcMJDCall(assetPrice, exercisePrice, riskFreeRate, timeToMaturity, shiftedVolatility, jumpShare, jumpIntensity);
            // The numerator and denominator are both negated, so this is still the forward slope.
            var upSlope = (baseValue - shiftedValue) / (volatility - shiftedVolatility);
            shiftedVolatility = 0.99 * volatility;
            shiftedValue = CalcMJDCall(assetPrice, exercisePrice, riskFreeRate, timeToMaturity, shiftedVolatility, jumpShare, jumpIntensity);
            var downSlope = (baseValue - shiftedValue) / (volatility - shiftedVolatility);
            // This is the mean of the forward and backward slopes. No sign flip is applied, unlike
            // theta.
            vega = (upSlope + downSlope) / 2d;
        }

        /// <summary>
        /// Taking the mutex and releasing it at once blocks until any current holder lets go,
        /// without keeping it.
        /// </summary>
        private void WaitForLock()
        {
            _mutex.WaitOne();
            _mutex.ReleaseMutex();
        }

        /// <summary>
        /// The length comes from source, so result must be at least as long. Entries beyond that
        /// length are left unchanged.
        /// </summary>
        private void ScaleArray(ref double[] result, ref double[] source, double factor)
        {
            var length = source.GetLength(0);
            for (int index = 0; index < length; index++)
            {
                // Called once per element, before each write.
                CheckInterrupt();
                result[index] = factor * source[index];
            }
        }

        /// <summary>
        /// Runs the implied volatility skew computation on the current inputs and records any error.
        /// </summary>
        private void BAWImpliedVolatilitySkewThd()
        {
            // The error code is cleared before the run so that a successful run reports 0.
            BeginWorker();
            _errorNumber = 0;
            try
            {
                SolveBAWVolatilitySkew(_stockPrice, ref _exercisePrices, _interestRate, _timeToMaturity, _dividendRate, _modelType, _foreignRate, _callValues, _putValues, _maxIter, _callVolatilities, _putVolatilities, _itemCount);
            }
            catch (ZenrilinUserException)
            {
                _errorNumber = 9000;
                _lastErrorMessage = UserInterruptedText;
            }
            catch
            {
                _errorNumber = 6016;
                _lastErrorMessage = SkewErrorText;
            }
            // Runs on both the success and the error paths.
            EndWorker();
        }

        /// <summary>
        /// Runs the implied volatility skew surface computation on the current inputs and records any error.
        /// </summary>
        private void BinImpliedVolatilitySkewDivThd()
        {
            BeginWorker();
            _errorNumber = 0;
            // The grids have one more row and column than the step count, one for each node
            // including both ends.
            int size = _binSteps + 1;
            var callTree = new double[size, size];
            var putTree = new double[size, size];
            var stockTree = new double[size, size];
            try
            {
                SolveBinVolatilitySkewDiv(callTree, putTree, stockTree, _stockPrice, _exercisePrices, _interestRate, _timeToMaturity, _dividendRate, _dividends, _dividendTimes, _modelType, _foreignInterestRate, _binSteps, _binSteps, _flagEurAm, _callValues, _putValues, _maxIter, _callVolatilities, _putVolatilities, _skewMode, _itemCount);
            }
            catch (ZenrilinUserException)
            {
                _errorNumber = 9000;
                _lastErrorMessage = UserInterruptedText;
            }
            catch
            {
                _errorNumber = 6016;
                _lastErrorMessage = SkewErrorText;
            }
            EndWorker();
        }

        /// <summary>
        /// Computes the annualized historical volatility of every column of the stored price matrix.
        /// </summary>
        private void HistoricalVolatilityWorker()
        {
            // Any exception is swallowed here. No error code or message is recorded, and the error
            // code is not cleared first.
            BeginWorker();
            try
            {
                HistoricalVolatility(ref _priceMatrix, ref _volatilities, _tradingDays);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Throws, with error code 3035, only when there are more than two columns and more than
        /// one row. A single row with many columns passes. Otherwise it returns 0.
        /// </summary>
        private int CheckVectorCount(string message, long rowCount, long columnCount)
        {
            var errorCode = 0;
            if (columnCount > 2L && rowCount > 1L)
            {
                errorCode = 3035;
                _errorNumber = errorCode;
                throw new OptionsNETException(message + " No more than 2 vectors (columns) of data can be input.");
            }
            return errorCode;
        }

        /// <summary>
        /// Returns the cost of carry of the underlying for the selected market.
        /// </summary>
        /// <param name="Mode">0 for a stock without dividends, 1 for a stock or index paying a continuous dividend yield, 2 for a futures contract, 3 for a currency</param>
        /// <param name="RiskFreeRate">Continuously compounding rate of interest</param>
        /// <param name="DividendYield">Continuous dividend yield of the underlying (Mode 1)</param>
        /// <param name="ForeignRiskFreeRate">Risk free interest rate of the foreign currency (Mode 3)</param>
        /// <returns>Cost of carry of the underlying</returns>
        private double CostOfCarry(int Mode, double RiskFreeRate, double DividendYield, double ForeignRiskFreeRate)
        {
            // Any mode outside 0 to 3 falls through to the foreign exchange branch and gets a
            // carry of 0.
            var carryCost = 0d;
            if (Mode == 0)
            {
                return RiskFreeRate;
            }
            else if (Mode == 1)
            {
                return RiskFreeRate - DividendYield;
            }
            else if (Mode == 2)
            {
                // A futures contract has zero cost of carry.
                return 0d;
            }
            else
            {
                //Foreign Exchange
                if (Mode == 3)
                {
                    // For a currency, the carry is the domestic rate less the foreign rate.
                    carryCost = RiskFreeRate - ForeignRiskFreeRate;
                }
                return carryCost;
            }
        }

        /// <summary>
        /// Computes the vega of the generalized option model by central differences in the volatility.
        /// Returns -999 when the volatility is practically zero.
        /// </summary>
        /// <param name="assetPrice">Price of the asset underlying the option</param>
        /// <param name="exercisePrice">Exercise price of the option</param>
        /// <param name="riskFreeRate">Continuously compounding rate of interest</param>
        /// <param name="timeToMaturity">Time remaining for the option to expire</param>
        /// <param name="dividendYield">Continuous dividend yield of the underlying</param>
        /// <param name="modelType">Market whose cost of carry is used</param>
        /// <param name="foreignRate">Risk free interest rate of the foreign currency</param>
        /// <param name="volatility">The instantaneous standard deviation in the return of the underlying</param>
        /// <param name="vega">Computed vega</param>
        private void CalcBAWVega(double assetPrice, double exercisePrice, double riskFreeRate, double timeToMaturity, double dividendYield, int modelType, double foreignRate, double volatility, ref double vega)
        {
            // Below this magnitude the value is treated as zero volatility, and -999 is returned
            // as a marker instead of a derivative.
            var minimumVolatility = 0.000000000001;
            if (Math.Abs(volatility) < minimumVolatility)
            {
                vega = -999;
            }
            else
            {
                var baseValue = CalcBAWCall(assetPrice, exercisePrice, riskFreeRate, timeToMaturity, dividendYield, modelType, foreignRate, volatility);
                var shiftedVolatility = 1.01 * volatility;
                var shiftedValue = CalcBAWCall(assetPrice, exercisePrice, riskFreeRate, timeToMaturity, dividendYield, modelType, foreignRate, shiftedVolatility);
                // The numerator and denominator are both negated, so this is the forward slope
                // over a 1% step.
                var upSlope = (baseValue - shiftedValue) / (volatility - shiftedVolatility);
                shiftedVolatility = 0.99 * volatility;
                shiftedValue = CalcBAWCall(assetPrice, exercisePrice, riskFreeRate, timeToMaturity, dividendYield, modelType, foreignRate, shiftedVolatility);
                var downSlope = (baseValue - shiftedValue) / (volatility - shiftedVolatility);
                vega = (upSlope + downSlope) / 2d;
            }
        }

        private double IntrinsicPutValue(double assetPrice, double exercisePrice)
        {
            if (assetPrice < exercisePrice)
            {
                return exercisePrice - assetPrice;
            }
            else
                return 0d;
        }

        /// <summary>
        /// Computes the gamma of the generalized option model by central differences in the asset price.
        /// Returns -999 when the volatility is practically zero.
        /// </summary>
        /// <param name="assetPrice">Price of the asset underlying the option</param>
        /// <param name="exercisePrice">Exercise price of the option</param>
        /// <param name="riskFreeRate">Continuously compounding rate of interest</param>
        /// <param name="timeToMaturity">Time remaining for the option to expire</param>
        /// <param name="dividendYield">Continuous dividend yield of the underlying</param>
        /// <param name="modelType">Market whose cost of carry is used</param>
        /// <param name="foreignRate">Risk free interest rate of the foreign currency</param>
        /// <param name="volatility">The instantaneous standard deviation in the return of the underlying</param>
        /// <param name="gamma">Computed gamma</param>
        private void CalcBAWGamma(double assetPrice, double exercisePrice, double riskFreeRate, double timeToMaturity, double dividendYield, int modelType, double foreignRate, double volatility, ref double gamma)
        {
            var minimumVolatility = 0.000000000001;
            if (Math.Abs(volatility) < minimumVolatility)
            {
                gamma = -999;
            }
            else
            {
                var baseValue = CalcBAWCall(assetPrice, exercisePrice, riskFreeRate, timeToMaturity, dividendYield, modelType, foreignRate, volatility);
                // Price steps are 1% of the asset price each side. An asset price of zero makes
                // stepProduct zero.
                var upperPrice = 1.01 * assetPrice;
                var upperValue = CalcBAWCall(upperPrice, exercisePrice, riskFreeRate, timeToMaturity, dividendYield, modelType, foreignRate, volatility);
                var lowerPrice = 0.99 * assetPrice;
                var lowerValue = CalcBAWCall(lowerPrice, exercisePrice, riskFreeRate, timeToMaturity, dividendYield, modelType, foreignRate, volatility);
                // With equal steps h = 0.01 * S this is h^2. For example, S = 100 gives h = 1 and
                // a divisor of 1.
                var stepProduct = (upperPrice - assetPrice) * (assetPrice - lowerPrice);
                // Second central difference: (V(S+h) - 2V(S) + V(S-h)) / h^2.
                gamma = (upperValue - 2d * baseValue + lowerValue) / stepProduct;
            }
        }

        /// <summary>
        /// This is a recursive quicksort that leaves values in descending order. Each swap moves
        /// the matching entry of indices too, so indices records where each sorted value came from.
        /// </summary>
        private void SortDescending(long first, long last, ref double[] values, ref long[] indices)
        {
            var left = first;
            var right = last;
            // The sum is cast to Int32 before halving. first + last must fit in an int.
            double pivot = values[(Int32)(first + last) / 2];
            do
            {
                CheckInterrupt();
                // Scans stop on values equal to the pivot from either side. Equal keys are then
                // swapped, which keeps the partition balanced when there are many duplicates.
                while (values[left] > pivot && left < last)
                {
                    left++;
                }
                while (pivot > values[right] && right > first)
                {
                    right--;
                }
                // When the pointers meet on the same element it is not swapped, but both pointers
                // still step past it.
                if (!(left > right))
                {
                    if (left < right)
                    {
                        Swap(ref values[left], ref values[right], ref indices[left], ref indices[right]);
                    }
                    left++;
                    right--;
                }
            }
            while (!(left > right));
            // Each side is sorted only if it holds more than one element.
            if (first < right)
            {
                SortDescending(first, right, ref values, ref indices);
            }
            if (left < last)
            {
                SortDescending(left, last, ref values, ref indices);
            }
        }

        /// <summary>
        /// Returns 0 when the sizes match. Otherwise it records error code 3031 and throws.
        /// </summary>
        private int CheckSameSize(string message, long size, long expectedSize)
        {
            var errorCode = 0;
            if (size == expectedSize)
            {
                return errorCode;
            }
            else
            {
                errorCode = 3031;
                _errorNumber = errorCode;
                if (_errorNumber == 0)
                {
                    message = "No Error ";
                }
                else
                {
                    message = "";
                }
                throw new OptionsNETException(message + " Input arrays must be the same size.");
            }
        }

        /// <summary>
        /// Runs the data series computation on the stored array and records any error.
        /// </summary>
        private void SaveVectorWorker()
        {
            BeginWorker();
            try
            {
                // Exceptions of this type record code 9000. Any other exception records 7001.
                WriteDataFile(ref _dataVector, _fileName, _delimiter);
            }
            catch (ZenrilinUserException)
            {
                _errorNumber = 9000;
                _lastErrorMessage = UserInterruptedText;
            }
            catch
            {
                _errorNumber = 7001;
                _lastErrorMessage = UnknownErrorText;
            }
            EndWorker();
        }

        /// <summary>
        /// Solves, by bisection, the volatilities at which two pricing functions match the
        /// given target prices for every element of the input array.
        /// Results below 1e-06 are set to zero.
        /// </summary>
        private void SolveFR84VolatilitySkew(double stockPrice, ref double[] exercisePrices, double interestRate, double calDaysToMaturity, double calDaysPerYear, double tradingDaysToMaturity, double tradingDaysPerYear, double dividendRate, double[] callPrices, double[] putPrices, int iterationLimit, double[] callVolatilities, double[] putVolatilities, long count)
        {
            // Each element runs its own bisection between 0 and the stored upper bound. The price
            // must rise with volatility for the halving rule to hold.
            double volatility = 0;
            var solvePut = 1;
            for (var index = 0L; index < count; index++)
            {
                var upper = _maxVolatility;
                var lower = 0d;
                var iterations = 0;
                do
                {
                    // Each pass halves the bracket. For example, a starting width of 2 reaches
                    // 1e-6 after 21 passes, unless iterationLimit or EndThread stops it sooner.
                    volatility = (upper + lower) / 2;
                    // A model price above the target means the volatility is too high, so the
                    // upper bound moves down.
                    if (CalcFR84Call(1, stockPrice, exercisePrices[index], interestRate, calDaysToMaturity, calDaysPerYear, tradingDaysToMaturity, tradingDaysPerYear, dividendRate, volatility) > callPrices[index])
                    {
                        upper = (upper + lower) / 2;
                    }
                    else
                    {
                        lower = (upper + lower) / 2;
                    }
                    iterations = iterations + 1;
                }
                while (upper - lower > Precision && !EndThread && iterations < iterationLimit);
                // The result is the midpoint of the final bracket. If the loop stopped early this
                // is the best estimate so far, not a converged value.
                volatility = (upper + lower) / 2;
                // Results that end up within the tolerance of zero are reported as exactly zero.
                if (volatility < Precision)
                {
                    volatility = 0d;
                }
                callVolatilities[index] = volatility;
                // The second target is solved by the same bisection, using the other pricing
                // function and its own targets.
                if (solvePut == 1)
                {
                    upper = _maxVolatility;
                    lower = 0d;
                    iterations = 0;
                    do
                    {
                        volatility = (upper + lower) / 2;
                        if (CalcFR84Put(1, stockPrice, exercisePrices[index], interestRate, calDaysToMaturity, calDaysPerYear, tradingDaysToMaturity, tradingDaysPerYear, dividendRate, volatility) > putPrices[index])
                        {
                            upper = (upper + lower) / 2;
                        }
                        else
                        {
                            lower = (upper + lower) / 2;
                        }
                        iterations = iterations + 1;
                    }
                    while (upper - lower > Precision && !EndThread && iterations < iterationLimit);
                    volatility = (upper + lower) / 2;
                    if (volatility < Precision)
                    {
                        volatility = 0d;
                    }
                    putVolatilities[index] = volatility;
                }
            }
        }

        /// <summary>
        /// The length comes from source, so destination must be at least as long.
        /// </summary>
        private void CopyArray(ref double[] source, ref double[] destination)
        {
            var length = source.GetLength(0);
            for (int index = 0; index < length; index++)
            {
                destination[index] = source[index];
            }
        }

        /// <summary>
        /// Computes the theta of the Roll-Geske-Whaley value by central differences in the time to maturity.
        /// </summary>
        /// <param name="assetPrice">Price of the asset underlying the option</param>
        /// <param name="exercisePrice">Exercise price of the option</param>
        /// <param name="riskFreeRate">Continuously compounding rate of interest</param>
        /// <param name="timeToMaturity">Time remaining for the option to expire</param>
        /// <param name="dividend">Cash dividend paid before expiry</param>
        /// <param name="timeToDividend">Time until the dividend is paid</param>
        /// <param name="volatility">The instantaneous standard deviation in the return of the underlying</param>
        /// <param name="theta">Computed theta</param>
        private void CalcRGWTheta(double assetPrice, double exercisePrice, double riskFreeRate, double timeToMaturity, double dividend, double timeToDividend, double volatility, ref double theta)
        {
            // Uses 1% relative steps in the time to maturity. Both shifted times keep the same
            // dividend date, so timeToDividend should stay below 0.99 * timeToMaturity.
            var baseValue = CalcRGWCall(assetPrice, exercisePrice, riskFreeRate, timeToMaturity, dividend, timeToDividend, volatility);
            var shiftedTime = 1.01 * timeToMaturity;
            var upSlope = (CalcRGWCall(assetPrice, exercisePrice, riskFreeRate, shiftedTime, dividend, timeToDividend, volatility) - baseValue) / (shiftedTime - timeToMaturity);
            shiftedTime = 0.99 * timeToMaturity;
            var shiftedValue = CalcRGWCall(assetPrice, exercisePrice, riskFreeRate, shiftedTime, dividend, timeToDividend, volatility);
            var downSlope = (baseValue - shiftedValue) / (timeToMaturity - shiftedTime);
            // Negated central difference, so a value that decays with time gives positive theta.
            theta = -(upSlope + downSlope) / 2d;
        }

        private void SetMatrixColumn(ref double[] column, ref double[,] matrix, long rowCount, long columnCount, long columnIndex)
        {
            long row = 0;
            // Copies rowCount entries into column columnIndex. Both column and the matrix must
            // have at least rowCount rows.
            while (row < rowCount)
            {
                matrix[row, columnIndex] = column[row];
                row++;
            }
        }


        private int CheckRows(string message, long rowCount)
        {
            return 0;
        }


        private void Swap(ref double first, ref double second)
        {
            var temporary = first;
            first = second;
            second = temporary;
        }

        /// <summary>
        /// Each column is one price series and row 0 is the oldest. Returns are log price ratios of
        /// consecutive rows. Every price must be positive, or Math.Log gives NaN or infinity.
        /// </summary>
        private void HistoricalVolatility(ref double[,] prices, ref double[] volatilities, int periodsPerYear)
        {
            var tolerance = 0.000000001;
            var rowCount = prices.GetLength(0);
            var columnCount = prices.GetLength(1);
            for (Int32 column = 0; column < columnCount; column++)
            {
                double meanReturn = 0;
                var row = 1;
                while (row < rowCount)
                {
                    // Stopping mid-way leaves this and later columns of volatilities unchanged.
                    if (EndThread)
                    {
                        return;
                    }
                    meanReturn = meanReturn + (Math.Log(prices[row, column]) - Math.Log(prices[row - 1, column]));
                    row = row + 1;
                }
                // A near-zero sum is snapped to 0. Otherwise it is averaged over the rowCount - 1
                // returns.
                if (Math.Abs(meanReturn) < tolerance)
                {
                    meanReturn = 0;
                }
                else
                {
                    meanReturn = meanReturn / (rowCount - 1);
                }
                double sumOfSquares = 0;
                row = 1;
                while (row < rowCount)
                {
                    if (EndThread)
                    {
                        return;
                    }
                    var deviation = Math.Log(prices[row, column]) - Math.Log(prices[row - 1, column]) - meanReturn;
                    sumOfSquares = sumOfSquares + deviation * deviation;
                    row = row + 1;
                }
                // With one return, its deviation from the mean is zero, so the snap to zero avoids
                // dividing by rowCount - 2 = 0.
                if (Math.Abs(sumOfSquares) < tolerance)
                {
                    sumOfSquares = 0;
                }
                else
                {
                    // The sample variance divides by the number of returns less one, which is
                    // rowCount - 2.
                    sumOfSquares = sumOfSquares / (rowCount - 2);
                }
                double periodVolatility = Math.Sqrt(sumOfSquares);
                // Scaled by the square root of the periods per year. For example, a daily standard
                // deviation of 0.01 with 252 periods gives about 0.1587.
                volatilities[column] = periodVolatility * Math.Sqrt(periodsPerYear);
            }
        }


        /// <summary>
        /// Computes, by central differences in the asset price, the delta of the Merton
        /// jump-diffusion call and put values.
        /// </summary>
        /// <param name="assetPrice">Price of the asset underlying the option</param>
        /// <param name="exercisePrice">Exercise price of the option</param>
        /// <param name="riskFreeRate">Continuously compounding rate of interest</param>
        /// <param name="timeToMaturity">Time remaining for the option to expire</param>
        /// <param name="volatility">The instantaneous standard deviation in the return of the underlying</param>
        /// <param name="jumpShare">Share of the total variance that comes from jumps (gamma)</param>
        /// <param name="jumpIntensity">Expected number of jumps per year (lambda)</param>
        /// <param name="callDelta">Computed delta of the call</param>
        /// <param name="putDelta">Computed delta of the put</param>

        private void CalcMJDDelta(double assetPrice, double exercisePrice, double riskFreeRate, double timeToMaturity, double volatility, double jumpShare, double jumpIntensity, ref double callDelta, ref double putDelta)
        {
            // Delta uses 1% relative steps in the asset price on each side. An asset price of zero
            // makes the denominators zero.
            var baseValue = CalcMJDCall(assetPrice, exercisePrice, riskFreeRate, timeToMaturity, volatility, jumpShare, jumpIntensity);
            var shiftedPrice = 1.01 * assetPrice;
            var shiftedValue = CalcMJDCall(shiftedPrice, exercisePrice, riskFreeRate, timeToMaturity, volatility, jumpShare, jumpIntensity);
            // The numerator and denominator are both negated, so this is the forward slope.
            var upSlope = (baseValue - shiftedValue) / (assetPrice - shiftedPrice);
            shiftedPrice = 0.99 * assetPrice;
            shiftedValue = CalcMJDCall(shiftedPrice, exercisePrice, riskFreeRate, timeToMaturity, volatility, jumpShare, jumpIntensity);
            var downSlope = (baseValue - shiftedValue) / (assetPrice - shiftedPrice);
            callDelta = (upSlope + downSlope) / 2d;
            // The same central difference in price is taken on the put value.
            baseValue = CalcMJDPut(assetPrice, exercisePrice, riskFreeRate, timeToMaturity, volatility, jumpShare, jumpIntensity);
            shiftedPrice = 1.01 * assetPrice;
            shiftedValue = CalcMJDPut(shiftedPrice, exercisePrice, riskFreeRate, timeToMaturity, volatility, jumpShare, jumpIntensity);
            upSlope = (baseValue - shiftedValue) / (assetPrice - shiftedPrice);
            shiftedPrice = 0.99 * assetPrice;
            shiftedValue = CalcMJDPut(shiftedPrice, exercisePrice, riskFreeRate, timeToMaturity, volatility, jumpShare, jumpIntensity);
            downSlope = (baseValue - shiftedValue) / (assetPrice - shiftedPrice);
            putDelta = (upSlope + downSlope) / 2d;
        }

        /// <summary>
        /// Solves the volatility of the stored inputs by bisection on the model's call price
        /// and stores the result; records any error.
        /// </summary>
        private void SolveBinCallVolatility()
        {
            BeginWorker();
            var iterationCount = 0;
            var callPrice = 0d;
            var putPrice = 0d;
            // The grids hold one node more than the step count in each dimension.
            int size = _binSteps + 1;
            var callTree = new double[size, size];
            var putTree = new double[size, size];
            var stockTree = new double[size, size];
            try
            {
                //Solve for volatility with the bisection method.
                double gap;
                int steps;
                double upper = _maxVolatility;
                double lower = 0d;
                // Above 50 steps, the search begins on a coarser grid and switches to the full
                // count once the bracket narrows below 0.05.
                if (_binSteps > 50)
                {
                    steps = _coarseSteps;
                }
                else
                {
                    steps = _binSteps;
                }
                do
                {
                    // The trial volatility is written to the field before each model call, so the
                    // model reads it.
                    _volatility = (upper + lower) / 2;
                    ComputeLatticePrices(callTree, putTree, stockTree, _stockPrice, _exercisePrice, _interestRate, _timeToMaturity, _volatility, _dividendRate, _modelType, _foreignInterestRate, steps, steps, _flagEurAm, ref callPrice, ref putPrice);
                    // A model call price above the market value moves the upper bound down;
                    // otherwise the lower bound moves up. This assumes the price rises with
                    // volatility.
                    if (Math.Abs(callPrice) > _callMarketValue)
                    {
                        upper = (upper + lower) / 2;
                    }
                    else
                    {
                        lower = (upper + lower) / 2;
                    }
                    gap = upper - lower;
                    if (_binSteps > 50 && gap < 0.05)
                    {
                        steps = _binSteps;
                    }
                    iterationCount = iterationCount + 1;
                    // Stops on a narrow bracket, on the iteration limit, or when EndThread is set.
                }
                while (gap > Precision && !EndThread && iterationCount < _maxIter);
                _volatility = (upper + lower) / 2;
                // A result below the bracket tolerance is reported as zero.
                if (_volatility < Precision)
                {
                    _volatility = 0d;
                }
            }
            catch (ZenrilinUserException)
            {
                _errorNumber = 9000;
                _lastErrorMessage = UserInterruptedText;
            }
            catch
            {
                _errorNumber = 7001;
                _lastErrorMessage = UnknownErrorText;
            }
            // Runs after both the success and the error paths.
            callTree = new double[0, 0];
            putTree = new double[0, 0];
            stockTree = new double[0, 0];
            callTree = null;
            putTree = null;
            stockTree = null;
            EndWorker();
        }

        /// <summary>
        /// Reads a delimited data file and counts its data rows and the number of values on the
        /// first data row. Blank lines and lines starting with % are skipped.
        ///  </summary>
        ///  <param name="rowCount"> Output number of rows. </param>
        ///  <param name="columnCount"> Output number of columns. </param>
        ///   <param name="fileName">Input string of the exact name of the data file.</param>
        ///   <param name="delimiterFlag">0 = Space, 1 = Comma, 2 = Tab. </param>
        /// <returns>False when a data row holds a different number of values than the first one.</returns>
        private bool CountMatrixRowsColumns(ref int rowCount, ref int columnCount, string fileName, int delimiterFlag)
        {
            System.IO.StreamReader infile = default(System.IO.StreamReader);
            int firstValueCount = 0;

            int lineValueCount = 0;

            string line;
            string linetrim;
            char delchar = ' ';

            bool sameCounts = true;
            bool stopSearch = false;
            // The file is opened read-only but shares read access, so other readers may hold it
            // open at the same time.
            infile = new System.IO.StreamReader(new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read));
            switch (delimiterFlag)
            {
                case 0:
                    delchar = ' ';
                    break;
                case 1:
                    delchar = ',';
                    break;
                case 2:
                    delchar = '\t';
                    break;
                // Any unknown delimiter flag is treated as a comma.
                default:
                    delchar = ',';
                    break;
            }
            int linecount = 0;
            // This first loop looks for the first data line. Its field count becomes the reference
            // column count.
            while (!stopSearch)
            {
                line = infile.ReadLine();
                if (line != null)
                {
                    linetrim = line.Trim();
                    // The empty check comes first, so Substring(0, 1) always has a character to
                    // read.
                    if (linetrim != null && linetrim.CompareTo("") != 0 && linetrim.Substring(0, 1).CompareTo("%") != 0)
                    {
                        // Empty fields are kept, except with a space delimiter, where a run of
                        // spaces separates two columns.
                        firstValueCount = linetrim.Split(new[] { delchar }, delchar == ' ' ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None).GetLength(0);
                        linecount = linecount + 1;
                        stopSearch = true;
                    }
                }
                else
                {
                    stopSearch = true;
                }
            }
            // Every later data line is counted. A field count that differs from the first line
            // sets the result to false, but counting goes on.
            while ((line = infile.ReadLine()) != null)
            {
                linetrim = line.Trim();
                if (linetrim != null && linetrim.CompareTo("") != 0 && linetrim.Substring(0, 1).CompareTo("%") != 0)
                {
                    lineValueCount = linetrim.Split(new[] { delchar }, delchar == ' ' ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None).GetLength(0);
                    if (firstValueCount != lineValueCount)
                        sameCounts = false;
                    linecount = linecount + 1;
                }
            }
            infile.Close();
            // A file with no data lines gives 0 rows and 0 columns and returns true.
            rowCount = linecount;
            columnCount = firstValueCount;
            return sameCounts;
        }

    }

}
