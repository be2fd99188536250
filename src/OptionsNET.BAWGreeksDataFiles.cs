/*
 * Helpers for an option-pricing component: file and folder checks, reading and writing plain-text
 * vectors and matrices, closed-form and approximate option values, finite-difference and
 * binomial-tree sensitivities, and bisection for one implied volatility per strike. The pricing
 * routines build on one another. CalcGBSPut and CalcGBSGamma get d1, d2 and the cost of carry from
 * ComputeD1D2 and then use CumNorm or Z_PDF. CalcBAWPut adds a premium to the CalcGBSPut value,
 * and the BAW and BJE sensitivities re-price at shifted inputs and average the forward and
 * backward slopes. Several routines return -999 when volatility is near zero or a square root
 * would be negative. The worker methods bracket their work with BeginWorker and EndWorker, and
 * they turn any exception into _errorNumber and _lastErrorMessage.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace OptionsNet
{
    public sealed partial class OptionsNET : Component
    {
        /// <summary>
        /// Returns 0 when the file exists. Otherwise it sets _errorNumber to 3070 and throws
        /// OptionsNETException. The prefix argument is blanked before the message is built, so the
        /// message holds only the path and " does not exist.".
        /// </summary>
        private int CheckFile(string strErrorPrefix, string ZInfile)
        {
            int Check = 0;
            if (File.Exists(ZInfile))
            {
                return Check;
            }
            else
            {
                Check = 3070;
                _errorNumber = Check;
                strErrorPrefix = "";
                throw new OptionsNETException(strErrorPrefix + ZInfile + " does not exist.");
            }
        }

        /// <summary>
        /// Checks only the folder that would hold the output file, not the file itself. The path is
        /// made absolute first, so a relative name such as "out.txt" is checked against the current
        /// directory. A missing folder sets _errorNumber to 3070 and throws with the prefix, a
        /// space and the folder path.
        /// </summary>
        private int CheckFolder(string strErrorPrefix, string ZOutFile)
        {
            string ZFolder = Path.GetDirectoryName(Path.GetFullPath(ZOutFile));
            if (Directory.Exists(ZFolder))
            {
                return 0;
            }
            _errorNumber = 3070;
            throw new OptionsNETException(strErrorPrefix + " " + ZFolder + " does not exist.");
        }

        /// <summary>
        /// Loads _dataMatrix from _fileName with _itemCount and _delimiter on the worker. A
        /// ZenrilinUserException maps to error 9000 and any other exception to 7001. Both catch
        /// blocks swallow the exception, so EndWorker is reached whether the read succeeds or
        /// fails.
        /// </summary>
        private void ReadMatrixWorker()
        {
            BeginWorker();
            try
            {
                ReadMatrixFile(ref _dataMatrix, _itemCount, _fileName, _delimiter);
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
        /// Gamma with two time bases: calendar days set the discounting time, and trading days set
        /// the volatility time. For 91 calendar days over 365 and 63 trading days over 252, the
        /// carry discount uses 0.2493 years and the volatility term uses 0.25 years.
        /// ComputeD1D2SplitTimes fills d1, d2 and the cost of carry before they are used.
        /// </summary>
        private void CalcFR84Gamma(int iModelType, double dblStockPrice,
                                                    double dblExercisePrice, double dblRiskFree,
                                                    double dblCalDaysToMaturity, double dblCalDaysPerYear,
                                                    double dblTradingDaysToMaturity, double dblTradingDaysPerYear,
                                                    double dblDividendRate, double dblVolatility,
                                                    ref double GammaVal)
        {
            double dblCostOfCarry = 0;
            double d1 = 0;
            double d2 = 0;
            double dblRateTime = dblCalDaysToMaturity/dblCalDaysPerYear;
            double dblVolTime = dblTradingDaysToMaturity/dblTradingDaysPerYear;
            ComputeD1D2SplitTimes(iModelType, dblStockPrice, dblExercisePrice, dblRiskFree, dblCalDaysToMaturity,
                                dblCalDaysPerYear, dblTradingDaysToMaturity, dblTradingDaysPerYear, dblDividendRate,
                                dblVolatility, ref d1, ref d2, ref dblCostOfCarry);
            double dblCarryDiscount = Math.Exp((dblCostOfCarry - dblRiskFree)*dblRateTime);
            // This divides by the stock price, by dblVolatility and by the square root of dblVolTime, so
            // any of these at zero gives infinity or NaN.
            GammaVal = Z_PDF(d1)*dblCarryDiscount/(dblStockPrice*dblVolatility*Math.Sqrt(dblVolTime));
        }

        /// <summary>
        /// Remainder built from Math.Floor and then corrected for sign. For dMod(7, -3): n =
        /// floor(-2.33) = -3 and rem = 7 - 9 = -2, and the signs differ, so rem becomes -2 + 3 = 1.
        /// For dMod(-7, 3) the result is -1. A zero denominator returns 0 instead of NaN.
        /// </summary>
        private double dMod(double dblVal, double dblDenom)
        {
            if (dblDenom == 0)
            {
                return 0;
            }
            else
            {
                double n = Math.Floor(dblVal/dblDenom);
                double rem = dblVal - n*dblDenom;

                // If the signs of the arguments are different, subtract the denominator so that
                // the result takes the sign of the dividend.
                if (rem != 0 && !((dblVal < 0) == (dblDenom < 0)))
                {
                    rem -= dblDenom;
                }
                return rem;
            }
        }


        /// <summary>
        /// The order of the checks decides which message is reported when several inputs are bad.
        /// With a zero stock price and a zero volatility, only the stock-price message is thrown.
        /// </summary>
        private int tstInputs(string strErrorPrefix, double mStockPrice, double mExercisePrice, double mRiskFree,
                                         double mCalDaysToMaturity, double mCalDaysPerYear,
                                         double mTradingDaysToMaturity, double mTradingDaysPerYear,
                                         double mVolatility, double mDividendRate)
        {
            int ZError = 0;

            // Each check throws on the first bad input, so the method returns 0 or nothing at all.
            // A zero interest rate is accepted, and the dividend rate must lie in [0, 1].
            if (mStockPrice <= 0)
            {
                throw new OptionsNETException(strErrorPrefix + " Stock Price must be greater than 0.");
            }
            if (mExercisePrice <= 0)
            {
                throw new OptionsNETException(strErrorPrefix + " Exercise Price must be greater than 0.");
            }
            if (mRiskFree < 0)
            {
                throw new OptionsNETException(strErrorPrefix + " Interest Rate must be greater than than 0.");
            }
            if (mVolatility <= 0)
            {
                throw new OptionsNETException(strErrorPrefix + " Volatility must be greater than than 0.");
            }
            if (mDividendRate < 0)
            {
                throw new OptionsNETException(strErrorPrefix + " Dividend Rate cannot be less than 0.");
            }
            if (mDividendRate > 1)
            {
                throw new OptionsNETException(strErrorPrefix + " Dividend Rate cannot be greater than 1.");
            }
            if (mCalDaysToMaturity <= 0)
            {
                throw new OptionsNETException(strErrorPrefix + " CalDaysToMaturity must be greater than 0.");
            }
            if (mCalDaysPerYear <= 0)
            {
                throw new OptionsNETException(strErrorPrefix + " CalDaysPerYear must be greater than 0.");
            }
            if (mTradingDaysToMaturity <= 0)
            {
                throw new OptionsNETException(strErrorPrefix + " TradingDaysToMaturity must be greater than 0.");
            }
            if (mTradingDaysPerYear <= 0)
            {
                throw new OptionsNETException(strErrorPrefix + " TradingDaysPerYear must be greater than 0.");
            }

            return ZError;
        }

        /// <summary>
        /// Prices a call as a weighted sum of CalcGBSCall values. Each call uses model type 1 with
        /// zero foreign and dividend rates, and the terms differ only in volatility. A return of
        /// -999 signals that a variance term came out negative.
        /// </summary>
        private double CalcMJDCall(double dblStockPrice, double dblExercisePrice, double dblRiskFree,
                                      double dblTimeToMaturity, double dblVolatility, double dblJumpShare,
                                      double dblJumpIntensity)
        {
            // With a zero jump intensity every weight past i = 0 vanishes, so a single call at the
            // input volatility gives the same value. It also avoids dividing by the intensity below.
            if (dblJumpIntensity == 0d)
            {
                return CalcGBSCall(1, dblStockPrice, dblExercisePrice, dblRiskFree, 0, dblTimeToMaturity, 0,
                                 dblVolatility);
            }
            else
            {
                double dblZ, dblJumpVol;
                double dblVariance = dblVolatility*dblVolatility;
                double dblMeanJumps = dblJumpIntensity*dblTimeToMaturity;

                // A zero jump share or zero volatility forces dblJumpVol to 0. Then dblJumpVariance = 0
                // and every series term is priced at dblDiffusionVol, which equals |dblVolatility|.
                if (dblJumpShare == 0 || dblVolatility == 0)
                {
                    dblJumpVol = 0;
                }
                else
                {
                    // dblJumpVol squared gives back dblJumpShare * variance / intensity. A
                    // negative share or a negative intensity, but not both, makes this negative.
                    dblZ = dblJumpShare*dblVariance/dblJumpIntensity;

                    //Error Checking. The SQRT of z is imaginary since z < 0.
                    if (dblZ < 0)
                    {
                        return -999;
                    }

                    dblJumpVol = Math.Sqrt(dblZ);
                }

                double dblJumpVariance = dblJumpVol*dblJumpVol;
                // Since intensity times dblJumpVariance equals share times variance, this is
                // variance * (1 - share), so any share above 1 returns -999. For sigma 0.2, share
                // 0.25 and intensity 2: variance 0.04, jump variance 0.005, diffusion variance
                // 0.03.
                dblZ = dblVariance - dblJumpIntensity*dblJumpVariance;

                //Error Checking. The SQRT of z is imaginary since z < 0.
                if (dblZ < 0)
                {
                    return -999;
                }

                double dblDiffusionVol = Math.Sqrt(dblZ);
                double dblDiffusionVariance = dblDiffusionVol*dblDiffusionVol;
                double dblSum = 0;

                // Fifty-one terms, i = 0..50, of a series weighted by exp(-lambda*T)*(lambda*T)^i/i!. For
                // lambda*T = 1 the weights are 0.368, 0.368, 0.184 and so on, and the tenth is about
                // 1e-7.
                for (int i = 0; i <= 50; i++)
                {
                    // Term i adds i/T units of jump variance. With the numbers above and T = 1,
                    // term 0 uses sqrt(0.03) = 0.173 and term 1 uses sqrt(0.035) = 0.187.
                    double dblTermVol = Math.Sqrt(dblDiffusionVariance + dblJumpVariance*(i/dblTimeToMaturity));

                    dblZ = CalcGBSCall(1, dblStockPrice, dblExercisePrice, dblRiskFree, 0, dblTimeToMaturity, 0,
                                     dblTermVol);

                    dblSum = dblSum + Math.Exp(-dblMeanJumps)*Math.Pow(dblMeanJumps, i)/Z_FACTORIAL(i)*dblZ;
                }

                return dblSum;
            }
        }

        /// <summary>
        /// Creates the Container that the component keeps in components.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
        }

        /// <summary>
        /// Blocks the calling thread until the worker clears _threadBusy. Nothing in the loop body
        /// clears it, so the wait ends only when other code does. EndThread is tested once, before
        /// the loop, so setting it later does not stop the wait.
        /// </summary>
        private void WAIT_FOR_THREAD()
        {
            if (_workerThread != null)
            {
                if (!EndThread)
                {
                    if (_threadStarted)
                    {
                        // This polls every 5 ms and pumps Windows messages while it waits, so the
                        // UI thread stays responsive. It returns at once when there is no worker,
                        // when EndThread is set, or when _threadStarted is false.
                        while (_threadBusy)
                        {
                            Thread.Sleep(5);
                            Application.DoEvents();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The running maximum starts at 0, not at the first element. An empty array, or one such
        /// as {-3, -1} with no positive value, returns 0.
        /// </summary>
        private double Z_ARRAY_MAX(ref double[] zDataArray)
        {
            int iUpper = zDataArray.GetLength(0);
            double dblArrayMax = 0;

            for (int i = 0; i < iUpper; i++)
            {
                if (zDataArray[i] > dblArrayMax)
                {
                    dblArrayMax = zDataArray[i];
                }
            }
            return dblArrayMax;
        }

        /// <summary>
        /// Returns 0 for every input without examining the prefix or the sizes.
        /// </summary>
        private int CheckMatrixSize(string strErrorPrefix, long mRows, long mColumns)
        {
            return 0;
        }

        /// <summary>
        /// Theta from CalcBAWCall and CalcBAWPut re-priced at 1.01T and 0.99T. The forward and
        /// backward slopes are averaged, so for T = 0.5 the shifted times are 0.505 and 0.495 and
        /// both steps are 0.005. A zero T makes every step zero.
        /// </summary>
        private void CalcBAWTheta(double dblStockPrice, double dblExercisePrice, double dblRiskFree,
                                                    double dblTimeToMaturity, double dblDividendRate,
                                                    int iModelType, double dblForeignRate, double dblVolatility,
                                                    ref double CallThetaVal, ref double PutThetaVal)
        {
            double dblBaseValue = CalcBAWCall(dblStockPrice, dblExercisePrice, dblRiskFree,
                                                        dblTimeToMaturity, dblDividendRate, iModelType,
                                                        dblForeignRate, dblVolatility);

            double dblShiftedTime = 1.01*dblTimeToMaturity;

            double dblUpSlope = (CalcBAWCall(dblStockPrice, dblExercisePrice, dblRiskFree, dblShiftedTime,
                                                          dblDividendRate, iModelType, dblForeignRate,
                                                          dblVolatility) - dblBaseValue)/(dblShiftedTime - dblTimeToMaturity);

            dblShiftedTime = 0.99*dblTimeToMaturity;

            double dblShiftedValue = CalcBAWCall(dblStockPrice, dblExercisePrice, dblRiskFree, dblShiftedTime,
                                                         dblDividendRate, iModelType, dblForeignRate,
                                                         dblVolatility);

            double dblDownSlope = (dblBaseValue - dblShiftedValue)/(dblTimeToMaturity - dblShiftedTime);

            // The slope is with respect to time remaining. Negating it gives the value change as
            // time passes, when T shrinks.
            CallThetaVal = -1*(dblUpSlope + dblDownSlope)/2;

            dblBaseValue = CalcBAWPut(dblStockPrice, dblExercisePrice, dblRiskFree,
                                                       dblTimeToMaturity, dblDividendRate, iModelType,
                                                       dblForeignRate, dblVolatility);

            dblShiftedTime = 1.01*dblTimeToMaturity;

            dblShiftedValue = CalcBAWPut(dblStockPrice, dblExercisePrice, dblRiskFree, dblShiftedTime,
                                                        dblDividendRate, iModelType, dblForeignRate,
                                                        dblVolatility);

            // Written as (base - shifted)/(T - shifted), which equals the forward slope (shifted -
            // base)/(shifted - T) used for the call.
            dblUpSlope = (dblBaseValue - dblShiftedValue)/(dblTimeToMaturity - dblShiftedTime);

            dblShiftedTime = 0.99*dblTimeToMaturity;

            dblShiftedValue = CalcBAWPut(dblStockPrice, dblExercisePrice, dblRiskFree, dblShiftedTime,
                                                        dblDividendRate, iModelType, dblForeignRate,
                                                        dblVolatility);

            dblDownSlope = (dblBaseValue - dblShiftedValue)/(dblTimeToMaturity - dblShiftedTime);

            PutThetaVal = -1*(dblUpSlope + dblDownSlope)/2;
        }


        /// <summary>
        /// Call and put rho from CalcBJECall and CalcBJEPut at rates 0.1% above and below the base,
        /// with the forward and backward slopes averaged. Unlike theta, the average is not negated.
        /// The base values are also priced at the floored rate.
        /// </summary>
        private void CalcBJERho(double dblStockPrice, double dblExercisePrice, double dblRiskFree,
                                               double dblTimeToMaturity, double dblDividendRate,
                                               int iModelType, double dblForeignRate, double dblVolatility,
                                               ref double outputCallRho, ref double outputPutRho)
        {
            // The rate is floored at 1e-12 before being scaled by 1.001 and 0.999. At exactly
            // zero, dblShiftedRate - dblRiskFree would be 0 and both slopes would divide by zero. The floor
            // changes only this local copy.
            double dblMinRate = 0.000000000001;
            if (dblRiskFree < dblMinRate)
            {
                dblRiskFree = dblMinRate;
            }

            double dblBaseValue = CalcBJECall(dblStockPrice, dblExercisePrice, dblRiskFree,
                                                                dblTimeToMaturity, dblDividendRate,
                                                                iModelType, dblForeignRate, dblVolatility);

            double dblShiftedRate = 1.001*dblRiskFree;

            double dblUpValue = CalcBJECall(dblStockPrice, dblExercisePrice, dblShiftedRate,
                                                                 dblTimeToMaturity, dblDividendRate,
                                                                 iModelType, dblForeignRate, dblVolatility);

            // For a rate of 0.05 the shifted rates are 0.05005 and 0.04995, so each slope divides
            // by 0.00005.
            double dblUpSlope = (dblUpValue - dblBaseValue)/(dblShiftedRate - dblRiskFree);

            dblShiftedRate = 0.999*dblRiskFree;

            double dblShiftedValue = CalcBJECall(dblStockPrice, dblExercisePrice, dblShiftedRate,
                                                                 dblTimeToMaturity, dblDividendRate,
                                                                 iModelType, dblForeignRate, dblVolatility);

            double dblDownSlope = (dblBaseValue - dblShiftedValue)/(dblRiskFree - dblShiftedRate);


            outputCallRho = (dblUpSlope + dblDownSlope)/2;

            dblBaseValue = CalcBJEPut(dblStockPrice, dblExercisePrice, dblRiskFree,
                                                          dblTimeToMaturity, dblDividendRate, iModelType,
                                                          dblForeignRate, dblVolatility);

            dblShiftedRate = 1.001*dblRiskFree;

            dblShiftedValue = CalcBJEPut(dblStockPrice, dblExercisePrice, dblShiftedRate, dblTimeToMaturity,
                                                           dblDividendRate, iModelType, dblForeignRate,
                                                           dblVolatility);

            dblUpSlope = (dblBaseValue - dblShiftedValue)/(dblRiskFree - dblShiftedRate);

            dblShiftedRate = 0.999*dblRiskFree;

            dblShiftedValue = CalcBJEPut(dblStockPrice, dblExercisePrice, dblShiftedRate, dblTimeToMaturity,
                                                           dblDividendRate, iModelType, dblForeignRate,
                                                           dblVolatility);

            dblDownSlope = (dblBaseValue - dblShiftedValue)/(dblRiskFree - dblShiftedRate);

            outputPutRho = (dblUpSlope + dblDownSlope)/2;
        }

        /// <summary>
        /// European put value K*exp(-rT)*N(-d2) - S*exp((b - r)T)*N(-d1). The cost of carry b comes
        /// from ComputeD1D2 along with d1 and d2. When b equals r the stock leg is not discounted.
        /// </summary>
        private double CalcGBSPut(int iModelType, double dblStockPrice,
                                                          double dblExercisePrice, double dblRiskFree,
                                                          double dblForeignRate, double dblTimeToMaturity,
                                                          double dblDividendRate, double dblVolatility)
        {
            double dblCostOfCarry = 0;
            double d1 = 0;
            double d2 = 0;
            double dblNMinusD1 = 0;
            double dblNMinusD2 = 0;

            ComputeD1D2(iModelType, dblStockPrice, dblExercisePrice, dblRiskFree, dblForeignRate,
                       dblTimeToMaturity, dblDividendRate, dblVolatility, ref d1, ref d2, ref dblCostOfCarry);

            dblNMinusD1 = CumNorm(-d1);
            dblNMinusD2 = CumNorm(-d2);

            return dblExercisePrice*Math.Exp(-dblRiskFree*dblTimeToMaturity)*dblNMinusD2 -
                   dblStockPrice*Math.Exp((dblCostOfCarry - dblRiskFree)*dblTimeToMaturity)*dblNMinusD1;
        }

        /// <summary>
        /// Delta from prices at 1.01S and 0.99S around the base, averaging the two slopes for the
        /// call and then for the put. For S = 100 the shifted prices are 101 and 99, each 1 away.
        /// The early -999 return skips all repricing when volatility is below 1e-12.
        /// </summary>
        private void CalcBAWDelta(double dblStockPrice, double dblExercisePrice,
                                                   double dblRiskFree, double dblTimeToMaturity,
                                                   double dblDividendRate, int iModelType,
                                                   double dblForeignRate, double dblVolatility,
                                                   ref double outputCallDelta, ref double outputPutDelta)
        {
            double ZTiny = 0.000000000001;

            //Error Checking
            if (Math.Abs(dblVolatility) < ZTiny)
            {
                outputCallDelta = -999;
                outputPutDelta = -999;
                return;
            }

            double dblUpSlope, dblDownSlope;
            double dblBaseCall = CalcBAWCall(dblStockPrice, dblExercisePrice, dblRiskFree,
                                                            dblTimeToMaturity, dblDividendRate, iModelType,
                                                            dblForeignRate, dblVolatility);

            double dblShiftedPrice = 1.01*dblStockPrice;
            double dblShiftedValue = CalcBAWCall(dblShiftedPrice, dblExercisePrice, dblRiskFree, dblTimeToMaturity,
                                                        dblDividendRate, iModelType, dblForeignRate,
                                                        dblVolatility);

            // Both terms of this fraction have their signs flipped, so it equals (V(1.01S) -
            // V(S))/(0.01S).
            dblUpSlope = (dblBaseCall - dblShiftedValue)/(dblStockPrice - dblShiftedPrice);

            dblShiftedPrice = 0.99*dblStockPrice;
            dblShiftedValue = CalcBAWCall(dblShiftedPrice, dblExercisePrice, dblRiskFree, dblTimeToMaturity,
                                                 dblDividendRate, iModelType, dblForeignRate, dblVolatility);

            dblDownSlope = (dblBaseCall - dblShiftedValue)/(dblStockPrice - dblShiftedPrice);
            outputCallDelta = (dblUpSlope + dblDownSlope)/2;

            double dblBasePut = CalcBAWPut(dblStockPrice, dblExercisePrice, dblRiskFree,
                                                                    dblTimeToMaturity, dblDividendRate,
                                                                    iModelType, dblForeignRate,
                                                                    dblVolatility);

            dblShiftedPrice = 1.01 *dblStockPrice;

            dblShiftedValue = CalcBAWPut(dblShiftedPrice, dblExercisePrice, dblRiskFree, dblTimeToMaturity,
                                                       dblDividendRate, iModelType, dblForeignRate,
                                                       dblVolatility);

            dblUpSlope = (dblBasePut - dblShiftedValue)/(dblStockPrice - dblShiftedPrice);

            dblShiftedPrice = 0.99 *dblStockPrice;
            dblShiftedValue = CalcBAWPut(dblShiftedPrice, dblExercisePrice, dblRiskFree, dblTimeToMaturity,
                                                       dblDividendRate, iModelType, dblForeignRate,
                                                       dblVolatility);

            dblDownSlope = (dblBasePut - dblShiftedValue)/(dblStockPrice - dblShiftedPrice);
            outputPutDelta = (dblUpSlope + dblDownSlope)/2;
        }

        /// <summary>
        /// Values the put as the CalcGBSPut value plus a premium when the stock is above the
        /// critical price from CalcBAWCriticalPut. At or below that price it returns the exercise
        /// value. Volatility below 1e-12 returns -999 before any other work.
        /// </summary>
        private double CalcBAWPut(double dblStockPrice, double dblExercisePrice,
                                                          double dblRiskFree, double dblTimeToMaturity,
                                                          double dblDividendRate, int iModelType,
                                                          double dblForeignRate, double dblVolatility)
        {
            double ZTiny = 0.000000000001;

            //Error Checking
            if (Math.Abs(dblVolatility) < ZTiny)
            {
                return -999;
            }

            double dblCostOfCarry = CostOfCarry(iModelType, dblRiskFree, dblDividendRate, dblForeignRate);
            double dblVariance = dblVolatility*dblVolatility;
            double dblCriticalPrice = CalcBAWCriticalPut(dblExercisePrice, dblTimeToMaturity, dblRiskFree, dblDividendRate,
                                                   iModelType, dblForeignRate, dblVolatility, dblCostOfCarry);

            // For b = r = 0.05 and sigma = 0.2 this is 2.5. dblKFactor is 0.1/(0.04*0.04877) =
            // 51.3, and dblQ1 is 0.5*(-1.5 - sqrt(2.25 + 205.0)) = -7.95.
            double dblCarryRatio = 2*dblCostOfCarry/dblVariance;
            // A zero rate gives 0/0 here. Callers that may pass a zero rate floor it first, as
            // CalcBAWRho does.
            double dblKFactor = 2*dblRiskFree/(dblVariance*(1 - Math.Exp(-1*dblRiskFree*dblTimeToMaturity)));

            double dblD1 = (Math.Log(dblCriticalPrice/dblExercisePrice) + (dblCostOfCarry + dblVariance/2)*dblTimeToMaturity)/
                                 (dblVolatility*Math.Sqrt(dblTimeToMaturity));

            double dblNMinusOne = dblCarryRatio - 1;
            double dblNMinusOneSquared = dblNMinusOne*dblNMinusOne;

            // This takes the negative root of the quadratic in the exponent. It is negative
            // because dblKFactor > 0 whenever the rate and T are positive, and that makes
            // (S/S*)^exponent decay as S rises above the critical price.
            double dblQ1 = 0.5*(-1*dblNMinusOne - Math.Sqrt(dblNMinusOneSquared + 4*dblKFactor));

            // Premium coefficient, with d1 evaluated at the critical price. dblQ1 is negative, so
            // the leading minus makes dblA1 positive whenever the bracket 1 - exp((b - r)T)*N(-d1)
            // is positive.
            double dblA1 = -1*(dblCriticalPrice/dblQ1)*(1.0 - Math.Exp((dblCostOfCarry - dblRiskFree)*dblTimeToMaturity)*CumNorm(-dblD1));

            // If stockprice is greater than the critical price compute using Barone-Adesi and Whaley approximation.
            if (dblStockPrice > dblCriticalPrice)
            {
                double dblEuropeanPut = CalcGBSPut(iModelType, dblStockPrice,
                                                                       dblExercisePrice, dblRiskFree, dblForeignRate,
                                                                       dblTimeToMaturity, dblDividendRate,
                                                                       dblVolatility);
                return dblEuropeanPut + dblA1*Math.Pow(dblStockPrice/dblCriticalPrice, dblQ1);
            }

            // Reached when the stock price is at or below the critical price, including exact
            // equality. The put is then worth its immediate exercise value.
            return dblExercisePrice - dblStockPrice;
        }

        /// <summary>
        /// Normal distribution function from a fifth-degree polynomial in t = 1/(1 + 0.2316419y).
        /// Negative inputs are reflected through 1 - CumNorm(-y), so the recursion is at most one
        /// level deep.
        /// </summary>
        private double CumNorm(double dblY)
        {
            if (dblY < 0)
            {
                return (1 - CumNorm(-1*dblY));
            }

            double ZP = 0.2316419;
            double ZB1 = 0.31938153;
            double ZB2 = -0.356563782;
            double ZB3 = 1.781477937;
            double ZB4 = -1.821255978;
            double ZB5 = 1.330274429;

            // At dblY = 0, t is 1 and the five coefficients sum to about 1.2533. The result is
            // then 1 - 1.2533 * Z_PDF(0).
            double ZT = 1/(1 + ZP*dblY);
            double ZTPOW2 = ZT*ZT;
            double ZTPOW3 = ZT*ZTPOW2;
            double ZTPOW4 = ZTPOW3*ZT;
            double ZTPOW5 = ZTPOW4*ZT;

            return
                (1 - Z_PDF(dblY)*(ZB1*ZT + ZB2*ZTPOW2 + ZB3*ZTPOW3 + ZB4*ZTPOW4 + ZB5*ZTPOW5));
        }

        /// <summary>
        /// Fills dblArray with one number per line, in file order. Lines are trimmed, and empty
        /// lines and lines starting with '%' are skipped. The count parameter is not read. The
        /// caller must size the array beforehand, and more values than slots throw
        /// IndexOutOfRangeException.
        /// </summary>
        private void ReadVectorFile(ref double[] dblArray, long unusedItemCount, string ZInFile)
        {
            StreamReader InStream = null;
            string strRawLine;

            Stream InFile = new FileStream(ZInFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            InStream = new StreamReader(InFile);

            long iRow = 0;
            try
            {
                while ((strRawLine = InStream.ReadLine()) != null)
                {
                    string strLine = strRawLine.Trim();
                    if (strLine != null && strLine.CompareTo("") != 0 && strLine.Substring(0, 1).CompareTo("%") != 0)
                    {
                        dblArray[iRow] = Convert.ToDouble(strLine);
                        iRow = iRow + 1;
                    }
                }
            }
            finally
            {
                InStream.Close();
            }
        }

        /// <summary>
        /// Writes the matrix row by row as text. Each value is formatted with the current culture
        /// through string concatenation. A 2x2 matrix {1, 2; 3, 4} with delimiter 1 produces
        /// "1,2\n3,4\n".
        /// </summary>
        private void WriteDataFile(ref double[,] zMatrix, string ZOutFile, int iDelimiter)
        {
            StreamWriter OutStream = null;
            char chSeparator = ' ';

            long iRows = zMatrix.GetLength(0);
            long iColumns = zMatrix.GetLength(1);

            // FileMode.Create replaces any existing file of that name. FileShare.Read lets other
            // readers open it while it is being written.
            Stream OutFile = new FileStream(ZOutFile, FileMode.Create, FileAccess.Write, FileShare.Read);
            OutStream = new StreamWriter(OutFile);

            switch (iDelimiter)
            {
                case 0:
                    chSeparator = ' ';
                    break;
                case 1:
                    chSeparator = ',';
                    break;
                case 2:
                    chSeparator = '\t';
                    break;
                default:
                    chSeparator = ' ';
                    break;
            }

            for (long i = 0; i < iRows; i++)
            {
                for (long j = 0; j < iColumns; j++)
                {
                    // The separator goes only between values, and each row ends with '\n'. iDelimiter
                    // values 0 and 1 and 2 select space, comma and tab, and anything else falls
                    // back to space.
                    OutStream.Write(zMatrix[i, j] + (j < iColumns - 1 ? Convert.ToString(chSeparator) : ""));
                }
                OutStream.Write('\n');
            }
            OutStream.Close();
        }

        /// <summary>
        /// Writes the vector on one line with no trailing separator or newline. {1, 2, 3} with
        /// delimiter 1 produces "1,2,3". Delimiter 3 puts each value on its own line, and as with
        /// the matrix writer, any unknown delimiter gives a space.
        /// </summary>
        private void WriteDataFile(ref double[] zVector, string ZOutFile, int iDelimiter)
        {
            StreamWriter OutStream = null;
            char chSeparator = ' ';

            long iCount = zVector.GetLength(0);

            Stream OutFile = new FileStream(ZOutFile, FileMode.Create, FileAccess.Write, FileShare.Read);
            OutStream = new StreamWriter(OutFile);

            switch (iDelimiter)
            {
                case 0:
                    chSeparator = ' ';
                    break;
                case 1:
                    chSeparator = ',';
                    break;
                case 2:
                    chSeparator = '\t';
                    break;
                case 3:
                    chSeparator = '\n';
                    break;
                default:
                    chSeparator = ' ';
                    break;
            }

            for (long i = 0; i < iCount; i++)
            {
                OutStream.Write(zVector[i] + (i < iCount - 1 ? Convert.ToString(chSeparator) : ""));
            }
            OutStream.Close();
        }

        /// <summary>
        /// For each of the first ZCount strikes, this finds two volatilities by bisection over [0,
        /// _maxVolatility]. One makes the CalcGBSCall value match the call price and the other
        /// makes the CalcGBSPut value match the put price. ZCount must not exceed any array's
        /// length. The search stops when the bracket is no wider than Precision, when EndThread is
        /// set or when iMaxIterations is reached. Because it is a do-while, at least one step runs
        /// even when iMaxIterations is 0.
        /// </summary>
        private void SolveBLVolatilitySkew(double dblStockPrice, ref double[] dblExercisePrices, double dblRiskFree,
                                             double dblTimeToMaturity, double dblDividendRate,
                                             double[] dblCallPrices, double[] dblPutPrices, int iMaxIterations,
                                             double[] dblCallVols, double[] dblPutVols, long ZCount)
        {
            for (long i = 0; i < ZCount; i++)
            {
                double dblHigh = _maxVolatility;
                double dblLow = 0;
                int iIter = 0;
                double dblSigma;

                do
                {
                    // The model price rises with volatility, so a model price above the market
                    // price means the answer lies below the midpoint. A market price above the
                    // model price at _maxVolatility drives the result toward _maxVolatility.
                    dblSigma = (dblHigh + dblLow)/2;
                    if (CalcGBSCall(2, dblStockPrice, dblExercisePrices[i], dblRiskFree, 0, dblTimeToMaturity,
                                  dblDividendRate, dblSigma) > dblCallPrices[i])
                    {
                        dblHigh = (dblHigh + dblLow)/2;
                    }
                    else
                    {
                        dblLow = (dblHigh + dblLow)/2;
                    }
                    iIter++;
                } while (dblHigh - dblLow > Precision && !EndThread && iIter < iMaxIterations);

                // Each step halves the bracket. With _maxVolatility 1 and 20 steps, the final
                // width is 1/2^20, about 9.5e-7, and the midpoint is reported. Results below
                // Precision are set to 0.
                dblCallVols[i] = (dblHigh + dblLow)/2;
                if (dblCallVols[i] < Precision)
                {
                    dblCallVols[i] = 0;
                }

                // Resetting both bounds and the counter gives the put search its own full range
                // and iteration budget.
                dblHigh = _maxVolatility;
                dblLow = 0;
                iIter = 0;

                do
                {
                    dblSigma = (dblHigh + dblLow)/2;
                    // Puts are bisected against the CalcGBSPut value rather than the CalcGBSCall value
                    // used for calls, with model type 2 and a zero foreign rate in both loops.
                    if (CalcGBSPut(2, dblStockPrice, dblExercisePrices[i], dblRiskFree, 0,
                                                           dblTimeToMaturity, dblDividendRate, dblSigma) >
                        dblPutPrices[i])
                    {
                        dblHigh = (dblHigh + dblLow)/2;
                    }
                    else
                    {
                        dblLow = (dblHigh + dblLow)/2;
                    }
                    iIter++;
                } while (dblHigh - dblLow > Precision && !EndThread && iIter < iMaxIterations);

                dblPutVols[i] = (dblHigh + dblLow)/2;
                if (dblPutVols[i] < Precision)
                {
                    dblPutVols[i] = 0;
                }
            }
        }

        /// <summary>
        /// Prices the option on a binomial tree and derives delta, theta and gamma from nodes near
        /// the root. It then rebuilds the same tree at a shifted volatility for vega and at a
        /// shifted rate for rho, writing every result into fields. Gamma reads index 2 in both
        /// dimensions, so _binSteps must be at least 2. A smaller tree throws
        /// IndexOutOfRangeException, which the general catch turns into error 7001.
        /// </summary>
        private void ComputeTreeGreeks()
        {
            BeginWorker();
            // For T = 1, 100 steps and volatility 0.2: dt = 0.01, up = exp(0.02) = 1.0202 and down
            // = 1/up. Because up times down is 1, the tree recombines.
            double dblDeltaT = _timeToMaturity/_binSteps;
            double dblUp = Math.Exp(_volatility*Math.Sqrt(dblDeltaT));
            double dblDown = 1d/dblUp;
            double dblDown2 = dblDown*dblDown;
            double dblUp2 = dblUp*dblUp;
            int iNodes = _binSteps + 1;
            double[,] zCallTree = new double[iNodes, iNodes];
            double[,] zPutTree = new double[iNodes, iNodes];
            double[,] zStockTree = new double[iNodes, iNodes];
            try
            {
                // The three arrays are reused by each later BuildBinomialTree call. The prices are
                // copied to _callPrice and _putPrice, and theta and gamma read the tree, before
                // any rebuild overwrites them.
                BuildBinomialTree(zCallTree, zPutTree, zStockTree, _stockPrice, _exercisePrice,
                                     _interestRate, _timeToMaturity, _volatility, _dividendRate,
                                     _modelType, _foreignInterestRate, _binSteps, _flagEurAm);
                _callPrice = zCallTree[0, 0];
                _putPrice = zPutTree[0, 0];

                double ZTiny = 0.000000000001;
                if (Math.Abs(_volatility) < ZTiny)
                {
                    _callDelta = -999;
                    _putDelta = -999;
                }
                else
                {
                    ComputeTreeDelta(_binMethod, 0, _stockPrice, dblUp, dblDown, dblUp2, dblDown2,
                                    zCallTree, zPutTree, ref _callDelta, ref _putDelta);
                }

                // The gamma block pairs [2,2] with S*up^2, [1,2] with S and [0,2] with S*down^2.
                // Node [1,2] is therefore two steps later at the same stock price, and the change
                // from the root is divided by the 2*dt between them.
                double dblCallChange = zCallTree[1, 2] - zCallTree[0, 0];
                double dblPutChange = zPutTree[1, 2] - zPutTree[0, 0];
                double dblTwoDeltaT = 2*dblDeltaT;
                _callTheta = dblCallChange/dblTwoDeltaT;
                _putTheta = dblPutChange/dblTwoDeltaT;

                if (Math.Abs(_volatility) < ZTiny)
                {
                    _gamma = -999;
                }
                else
                {
                    // The difference of the upper and lower slopes is taken over half the spread
                    // between S*up^2 and S*down^2. For S = 100, up^2 = 1.0408 and down^2 = 0.9608,
                    // so the moves are 4.08 and 3.92 and the half spread is 4.0.
                    double dblSpread = _stockPrice*(dblUp2 - dblDown2);
                    double dblHalfSpread = 0.5*dblSpread;
                    double dblUpperDiff = zCallTree[2, 2] - zCallTree[1, 2];
                    double dblUpperMove = _stockPrice*(dblUp2 - 1);
                    double dblLowerDiff = zCallTree[1, 2] - zCallTree[0, 2];
                    double dblLowerMove = _stockPrice*(1 - dblDown2);
                    _gamma = (dblUpperDiff/dblUpperMove - dblLowerDiff/dblLowerMove)/dblHalfSpread;
                }

                if (_doVega)
                {
                    if (Math.Abs(_volatility) < ZTiny)
                    {
                        _vega = -999;
                    }
                    else
                    {
                        // Repricing at 1.01 times the volatility gives (new call - base
                        // call)/(0.01 * volatility). Only the call tree feeds vega.
                        double dblNewVolatility = _volatility*1.01;
                        double dblDiffVolatility = _volatility - dblNewVolatility;
                        BuildBinomialTree(zCallTree, zPutTree, zStockTree, _stockPrice, _exercisePrice,
                                             _interestRate, _timeToMaturity, dblNewVolatility,
                                             _dividendRate, _modelType, _foreignInterestRate,
                                             _binSteps, _flagEurAm);
                        _vega = (_callPrice - zCallTree[0, 0])/dblDiffVolatility;
                    }
                }
                else
                {
                    _vega = 0;
                }

                if (_doRho)
                {
                    // The 1e-12 floor is written into the _interestRate field itself, so it
                    // persists after this method returns, unlike the local floor in CalcBJERho.
                    if (_interestRate < ZTiny)
                    {
                        _interestRate = ZTiny;
                    }
                    // The rate is shifted up by 5%: 0.05 becomes 0.0525, and each rho divides the
                    // price change by that 0.0025 step.
                    double dblNewRate = _interestRate*1.05;
                    double dblDiffRate = _interestRate - dblNewRate;
                    BuildBinomialTree(zCallTree, zPutTree, zStockTree, _stockPrice, _exercisePrice,
                                         dblNewRate, _timeToMaturity, _volatility, _dividendRate,
                                         _modelType, _foreignInterestRate, _binSteps,
                                         _flagEurAm);
                    _callRho = (_callPrice - zCallTree[0, 0])/dblDiffRate;
                    _putRho = (_putPrice - zPutTree[0, 0])/dblDiffRate;
                }
                else
                {
                    _callRho = 0;
                    _putRho = 0;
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
            EndWorker();
        }

        /// <summary>
        /// Closed-form gamma pdf(d1)*exp((b - r)T)/(S*sigma*sqrt(T)), with d1 and b taken from
        /// ComputeD1D2. Volatility below 1e-12 gives -999 before d1 is computed.
        /// </summary>
        private void CalcGBSGamma(int iModelType, double dblStockPrice, double dblExercisePrice,
                                double dblRiskFree, double dblForeignRate, double dblTimeToMaturity,
                                double dblDividendRate, double dblVolatility, ref double GammaVal)
        {
            double dblCostOfCarry = 0;
            double d1 = 0;
            double d2 = 0;
            double ZTiny = 0.000000000001;

            //Error Checking
            if (Math.Abs(dblVolatility) < ZTiny)
            {
                GammaVal = -999;
                return;
            }

            ComputeD1D2(iModelType, dblStockPrice, dblExercisePrice, dblRiskFree, dblForeignRate,
                       dblTimeToMaturity, dblDividendRate, dblVolatility, ref d1, ref d2, ref dblCostOfCarry);
            GammaVal = Z_PDF(d1)*Math.Exp((dblCostOfCarry - dblRiskFree)*dblTimeToMaturity)/
                       (dblStockPrice*dblVolatility*Math.Sqrt(dblTimeToMaturity));
        }

        /// <summary>
        /// Intrinsic value of a call. For a strike of 100, a value of 105 gives 5, while 95 or
        /// exactly 100 gives 0.
        /// </summary>
        private double Z_MAX_PAYOFF(double dblValue, double dblStrike)
        {
            if (dblValue > dblStrike)
            {
                return dblValue - dblStrike;
            }
            return 0;
        }
    }
}
