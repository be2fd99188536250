using System.ComponentModel;

namespace OptionsNet
{
    /// <summary>
    /// A class that wraps methods that calculate theoretical option values.
    /// By calculating your own theoretical option values, you can compare
    /// them to quotes from your data provider and determine which options
    /// are mispriced.
    /// </summary>
    public sealed partial class OptionsNET : Component
    {
        #region OptionsNet Interface
        /// <summary>
        /// Computes Black-76 option values and sensitivities (model type 2, cost of carry 0).
        /// </summary>
        /// <param name="optionType">Selects the computation, 0 through 8.  Types 7 and 8
        /// solve for the implied volatility of the call and the put market price.</param>
        /// <param name="message">The message passed on to the Done event.</param>
        /// <param name="s">The price of the underlying asset.</param>
        /// <param name="x">The exercise price of the option.</param>
        /// <param name="r">The annualized risk-free interest rate.</param>
        /// <param name="t">The time to expiration, expressed in years.</param>
        /// <param name="v">The annualized volatility of returns of the underlying asset.</param>
        /// <param name="q">The annualized continuously compounded yield of the underlying asset.</param>
        /// <param name="callMarketPrice">The traded call market price, used by option type 7.</param>
        /// <param name="putMarketPrice">The traded put market price, used by option type 8.</param>
        /// <param name="iterationLimit">The maximum number of bisection steps.</param>
        /// <param name="result">The computed value, or -999 on error.</param>
        /// <param name="secondResult">The second computed value, or -999 on error.</param>
        private void BLCore(int optionType, string message, double s, double x,
            double r, double t, double v, double q, double callMarketPrice, double putMarketPrice,
            int iterationLimit, ref double result, ref double secondResult)
        {
            DoneEventArgs args;
            double volHigh = _maxVolatility;
            double volLow = 0;
            result = -999;
            secondResult = -999;
            _errorNumber = CheckInputs(message, s, x, r, t, v, q);
            if (_errorNumber != 0)
                message += " Invalid input parameter(s).";
            // The rate is transformed only after validation has run on the raw value, so the
            // validation code sees the rate exactly as the caller passed it.
            r = EnsureNonZero(r);

            // On a validation failure no computation runs, result and secondResult stay -999, and
            // the Done event still fires, carrying the error code.
            if (_errorNumber == 0)
            {
                // A valid input replaces the caller's message entirely, and the text appended
                // above is dropped.
                message = "No error";
                int count;
                switch (optionType)
                {
                    case 0:
                        result = CalcGBSCall(2, s, x, r, 0, t, q, v);
                        break;
                    case 1:
                        result = CalcGBSPut(2, s, x, r, 0, t, q, v);
                        break;
                    case 2:
                        CalcGBSDelta(2, s, x, r, 0, t, q, v, ref result, ref secondResult);
                        break;
                    case 3:
                        CalcGBSTheta(2, s, x, r, 0, t, q, v, ref result, ref secondResult);
                        break;
                    case 4:
                        CalcGBSGamma(2, s, x, r, 0, t, q, v, ref result);
                        break;
                    case 5:
                        CalcGBSVega(2, s, x, r, 0, t, q, v, ref result);
                        break;
                    case 6:
                        ComputeRho(2, s, x, r, 0, t, q, v, ref result, ref secondResult);
                        break;
                    case 7:
                        count = 0;
                        // The search starts on the range from zero to the upper volatility bound
                        // and halves it each step, stopping when the range is narrower than the
                        // tolerance, when EndThread is set, or after iterationLimit steps,
                        // whichever comes first.
                        do
                        {
                            v = (volHigh + volLow) / 2;
                            // Bisection assumes the model value rises with volatility: a value
                            // above the market price means the true volatility lies in the lower
                            // half, so the upper bound moves down.
                            if (System.Math.Abs(CalcGBSCall(2, s, x, r, 0, t, q, v)) > callMarketPrice)
                                volHigh = (volHigh + volLow) / 2;
                            else
                                volLow = (volHigh + volLow) / 2;
                            count++;

                        } while (((volHigh - volLow) > Precision) && (!EndThread)
                            && (count < iterationLimit));
                        // The answer is the midpoint of the final bracket. If the market price is
                        // above the model value even at the upper bound, the search only raises
                        // the lower bound, so the result ends just under that bound and is not
                        // reported as an error.
                        v = (volHigh + volLow) / 2;
                        // A midpoint below the tolerance cannot be told apart from zero, so it is
                        // reported as exactly zero.
                        if (v < Precision)
                            v = 0;
                        result = v; break;
                    case 8:
                        count = 0;
                        do
                        {
                            v = (volHigh + volLow) / 2;
                            // Unlike the call search, the put value is compared without Math.Abs.
                            if (CalcGBSPut(2, s, x, r, 0, t, q, v) > putMarketPrice)
                                volHigh = (volHigh + volLow) / 2;
                            else
                                volLow = (volHigh + volLow) / 2;
                            count++;

                        } while (((volHigh - volLow) > Precision) && (!EndThread) && (count < iterationLimit));
                        v = (volHigh + volLow) / 2;
                        if (v < Precision)
                            v = 0;
                        result = v; break;
                    // Types outside 0 through 8 take code 6010 and keep -999 in both outputs, so
                    // callers can tell an unknown type from a computed value.
                    default:
                        _errorNumber = 6010;
                        message += " Invalid input parameter(s).";
                        result = -999;
                        secondResult = -999;
                        break;
                }
            }
            args = new DoneEventArgs(message, _errorNumber);
            // Any exception thrown by a Done handler is swallowed, so a failing subscriber cannot
            // disturb the caller.
            try
            {
                Done(this, args);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills the index array with 0..count-1 and sorts the values together with it.
        /// </summary>
        private void SortWithIndex(ref double[] values, ref long[] index, long count, int sortOrder)
        {
            // The index starts as the identity permutation. After the paired sort, index[k] gives
            // the original position of values[k].
            for (long i = 0; i < count; i++)
                index[i] = i;
            // Any nonzero sortOrder selects the first sort routine, and zero selects the second.
            // Both sort the range 0 to count-1 inclusive.
            if (sortOrder != 0)
                SortDescending(0, count - 1, ref values, ref index);
            else
                SortAscending(0, count - 1, ref values, ref index);
        }

        /// <summary>
        /// Computes American option values and sensitivities for an asset paying a discrete dividend.
        /// </summary>
        /// <param name="optionType">Selects the computation: 0, 2 through 6, or 7 for implied volatility.</param>
        /// <param name="message">The message passed on to the Done event.</param>
        /// <param name="s">The price of the underlying asset.</param>
        /// <param name="x">The exercise price of the option.</param>
        /// <param name="r">The annualized risk-free interest rate.</param>
        /// <param name="t">The time to expiration, expressed in years.</param>
        /// <param name="v">The annualized volatility of returns of the underlying asset.</param>
        /// <param name="dividend">The amount of the discrete dividend.</param>
        /// <param name="dividendTime">The time to the dividend, expressed in years.</param>
        /// <param name="marketPrice">The traded option market price, used by option type 7.</param>
        /// <param name="iterationLimit">The maximum number of bisection steps.</param>
        /// <param name="result">The computed value, or -999 on error.</param>
        private void RGWCore(int optionType, string message, double s, double x,
            double r, double t, double v, double dividend, double dividendTime, double marketPrice,
            int iterationLimit, ref double result)
        {
            DoneEventArgs args;
            double volHigh = _maxVolatility;
            double volLow = 0;
            result = -999;
            // The dividend model has no continuous yield, so validation is passed zero for it.
            _errorNumber = CheckInputs(message, s, x, r, t, v, 0);
            // Unlike other invalid input, a negative dividend or dividend time throws before any
            // Done event fires. The error code is still set first, so it can be read after the
            // catch.
            if (dividend < 0)
            {
                _errorNumber = 6014;
                throw new OptionsNETException(message + " Dividend cannot be less than 0.");
            }
            if (dividendTime < 0)
            {
                _errorNumber = 6015;
                throw new OptionsNETException(message + " DividendTime cannot be less than 0.");
            }
            if (_errorNumber != 0)
                message += " Invalid input parameter(s).";
            r = EnsureNonZero(r);

            if (_errorNumber == 0)
            {
                message = "No error";
                // Type 1 has no case here and falls to the default error 6010.
                switch (optionType)
                {
                    case 0:
                        result = CalcRGWCall(s, x, r, t, dividend, dividendTime, v);
                        break;
                    case 2:
                        DiscreteDividendDelta(s, x, r, t, dividend, dividendTime, v, ref result);
                        break;
                    case 3:
                        CalcRGWTheta(s, x, r, t, dividend, dividendTime, v, ref result);
                        break;
                    case 4:
                        CalcRGWGamma(s, x, r, t, dividend, dividendTime, v, ref result);
                        break;
                    case 5:
                        DiscreteDividendVega(s, x, r, t, dividend, dividendTime, v, ref result);
                        break;
                    case 6:
                        CalcRGWRho(s, x, r, t, dividend, dividendTime, v, ref result);
                        break;
                    case 7:
                        int count = 0;
                        do
                        {
                            v = (volHigh + volLow) / 2;
                            if (System.Math.Abs(CalcRGWCall(s, x, r, t, dividend, dividendTime, v)) > marketPrice)
                                volHigh = (volHigh + volLow) / 2;
                            else
                                volLow = (volHigh + volLow) / 2;
                            count++;

                        } while (((volHigh - volLow) > Precision) && (!EndThread) && (count < iterationLimit));
                        v = (volHigh + volLow) / 2;
                        if (v < Precision)
                            v = 0;
                        result = v; break;
                    default:
                        _errorNumber = 6010;
                        message += " Invalid input parameter(s).";
                        result = -999;
                        break;
                }
            }
            args = new DoneEventArgs(message, _errorNumber);
            try
            {
                Done(this, args);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Generalized Black-Scholes value with separate interest and volatility time fractions.
        /// </summary>
        private double CalcFR84Call(int modelType, double s, double x, double r,
            double rateDays, double rateDaysPerYear, double volDays, double volDaysPerYear,
            double q, double v)
        {
            double carry = 0;
            double d1 = 0;
            double d2 = 0;
            // The discount time uses interest days, while volatility uses its own day count inside
            // ComputeD1D2SplitTimes. For example, 30 of 365 gives a rate time of about 0.0822.
            double rateTime = rateDays / rateDaysPerYear;
            ComputeD1D2SplitTimes(modelType, s, x, r, rateDays, rateDaysPerYear, volDays, volDaysPerYear, q, v,
                ref d1, ref d2, ref carry);
            double nd1 = CumNorm(d1);
            double nd2 = CumNorm(d2);
            // The carry minus r term discounts the underlying. With carry equal to r the factor is
            // 1, and with carry equal to zero it is e^(-r*T), so one formula covers several model
            // types.
            return s * System.Math.Exp((carry - r) * rateTime) * nd1 - x * System.Math.Exp(-r * rateTime) * nd2;
        }

        /// <summary>
        /// Delta of the discrete dividend value, averaged over a 1% move up and down in the underlying.
        /// </summary>
        private void DiscreteDividendDelta(double s, double x, double r, double t,
            double dividend, double dividendTime, double v, ref double delta)
        {
            double value = CalcRGWCall(s, x, r, t, dividend, dividendTime, v);
            // When s is zero both differences divide by zero.
            double bumped = 1.01 * s;
            double bumpedValue = CalcRGWCall(bumped, x, r, t, dividend, dividendTime, v);
            // Both bumps divide by (s - bumped), which is -0.01*s and +0.01*s. With s = 100, for
            // example, the moves are to 101 and 99, and averaging them gives a central difference.
            double upDelta = (value - bumpedValue) / (s - bumped);
            bumped = 0.99 * s;
            bumpedValue = CalcRGWCall(bumped, x, r, t, dividend, dividendTime, v);
            double downDelta = (value - bumpedValue) / (s - bumped);
            delta = (upDelta + downDelta) / 2;
        }

        /// <summary>
        /// Vega of the discrete dividend value, averaged over a 1% move up and down in the volatility.
        /// </summary>
        private void DiscreteDividendVega(double s, double x, double r, double t,
            double dividend, double dividendTime, double v, ref double vega)
        {
            double value = CalcRGWCall(s, x, r, t, dividend, dividendTime, v);
            // When v is zero both differences divide by zero, unlike CalcBJEDelta, which returns
            // -999 in that case.
            double bumped = 1.01 * v;
            double bumpedValue = CalcRGWCall(s, x, r, t, dividend, dividendTime, bumped);
            double upVega = (value - bumpedValue) / (v - bumped);
            bumped = 0.99 * v;
            bumpedValue = CalcRGWCall(s, x, r, t, dividend, dividendTime, bumped);
            double downVega = (value - bumpedValue) / (v - bumped);
            vega = (upVega + downVega) / 2;
        }

        /// <summary>
        /// Binomial coefficient n over k, rounded to the nearest integer.
        /// </summary>
        private double BinomialCoefficient(int n, int k)
        {
            // The coefficient is found as exp(f(n) - f(k) - f(n-k)) and then rounded by adding 0.5
            // and taking the floor, which removes the floating error from exp. For example, a raw
            // 9.9999999 becomes 10.
            return System.Math.Floor(0.5 + System.Math.Exp(LogFactorial(n) - LogFactorial(k) - LogFactorial(n - k)));
        }

        private void CountVectorWorker()
        {
            BeginWorker();
            try
            {
                // A ZenrilinUserException maps to code 9000 and any other failure to 7001. Each sets
                // its own message before the final step, which runs on both the success and the
                // failure paths.
                _itemCount = CountDataLines(_fileName);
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
        /// Computes d1, d2 and the cost of carry for the given model type.
        /// </summary>
        private void ComputeD1D2SplitTimes(int modelType, double s, double x, double r,
            double rateDays, double rateDaysPerYear, double volDays, double volDaysPerYear,
            double q, double v, ref double d1, ref double d2, ref double carry)
        {
            double logMoneyness;
            double tolerance = 0.00001;
            // Model types above 3 leave carry at the value passed in by reference, and
            // CalcFR84Call passes 0.
            if (modelType == 0)
                carry = r;
            else if (modelType == 1)
                carry = r - q;
            else if (modelType == 2)
                carry = 0;
            else if (modelType == 3)
                carry = r - q;
            double volTime = volDays / volDaysPerYear;
            double rateTime = rateDays / rateDaysPerYear;
            // A strike below 1e-5 skips Log(s/x), which would divide by nearly zero, and uses a
            // fixed log-moneyness of 1 instead.
            if (x < tolerance)
                logMoneyness = 1;
            else
                logMoneyness = System.Math.Log(s / x);
            double numerator = logMoneyness + carry * rateTime + 0.5 * v * v * volTime;
            // A volatility or volatility time of zero makes this zero, so d1 divides by zero and
            // gives infinity or NaN.
            double volSqrtTime = v * System.Math.Sqrt(volTime);
            d1 = numerator / volSqrtTime;
            d2 = d1 - volSqrtTime;
        }

        /// <summary>
        /// Solves by bisection for the implied volatilities of calls and puts at each strike.
        /// </summary>
        private void SolveGKVolatilitySkew(double s, ref double[] strikes, double r, double t, double foreignRate,
            double[] callPrices, double[] putPrices, int iterationLimit,
            double[] callVols, double[] putVols, long count)
        {
            double vol;
            // computePuts is never cleared, so put volatilities are always solved, and putVols
            // must have at least count entries.
            bool computePuts = true;
            for (long i = 0; i < count; i++)
            {
                // Each strike restarts the bracket and step count, so one strike hitting
                // iterationLimit does not affect the next.
                double volHigh = _maxVolatility;
                double volLow = 0;
                int steps = 0;
                do
                {
                    vol = (volHigh + volLow) / 2;
                    if (CalcGBSCall(3, s, strikes[i], r, foreignRate, t, 0, vol) > callPrices[i])
                        volHigh = (volHigh + volLow) / 2;
                    else
                        volLow = (volHigh + volLow) / 2;
                    steps++;
                } while (((volHigh - volLow) > Precision) && (!EndThread) && (steps < iterationLimit));
                // The results go into the caller's callVols and putVols arrays. Both must hold at
                // least count entries, as must strikes and the price arrays.
                callVols[i] = (volHigh + volLow) / 2;
                if (callVols[i] < Precision)
                    callVols[i] = 0;
                if (computePuts)
                {
                    volHigh = _maxVolatility;
                    volLow = 0;
                    steps = 0;
                    do
                    {
                        vol = (volHigh + volLow) / 2;
                        if (CalcGBSPut(3, s, strikes[i], r, foreignRate, t, 0, vol) > putPrices[i])
                            volHigh = (volHigh + volLow) / 2;
                        else
                            volLow = (volHigh + volLow) / 2;
                        steps++;
                    } while (((volHigh - volLow) > Precision) && (!EndThread) && (steps < iterationLimit));
                    putVols[i] = (volHigh + volLow) / 2;
                    if (putVols[i] < Precision)
                        putVols[i] = 0;
                }
            }
        }

        /// <summary>
        /// Call and put deltas, averaged over a 1% move up and down in the underlying.
        /// Both are -999 when the volatility is zero.
        /// </summary>
        private void CalcBJEDelta(double s, double x, double r, double t, double q,
            int modelType, double foreignRate, double v, ref double callDelta, ref double putDelta)
        {
            double tolerance = 1e-12;
            // A volatility within 1e-12 of zero reports -999 for both deltas and skips the pricing
            // calls entirely.
            if (System.Math.Abs(v) < tolerance)
            {
                callDelta = -999;
                putDelta = -999;
            }
            else
            {
                double value = CalcBJECall(s, x, r, t, q, modelType, foreignRate, v);
                double bumped = 1.01 * s;
                double bumpedValue = CalcBJECall(bumped, x, r, t, q, modelType, foreignRate, v);
                double upDelta = (value - bumpedValue) / (s - bumped);
                bumped = 0.99 * s;
                bumpedValue = CalcBJECall(bumped, x, r, t, q, modelType, foreignRate, v);
                double downDelta = (value - bumpedValue) / (s - bumped);
                callDelta = (upDelta + downDelta) / 2;
                // The put delta repeats the same 1% central difference on the put routine,
                // using identical model type and foreign rate arguments.
                value = CalcBJEPut(s, x, r, t, q, modelType, foreignRate, v);
                bumped = 1.01 * s;
                bumpedValue = CalcBJEPut(bumped, x, r, t, q, modelType, foreignRate, v);
                upDelta = (value - bumpedValue) / (s - bumped);
                bumped = 0.99 * s;
                bumpedValue = CalcBJEPut(bumped, x, r, t, q, modelType, foreignRate, v);
                downDelta = (value - bumpedValue) / (s - bumped);
                putDelta = (upDelta + downDelta) / 2;
            }
        }

        private int CheckVectorSize(string message, long size)
        {
            // Always returns 0, so every size passes.
            return 0;
        }
        #endregion
    }
}
