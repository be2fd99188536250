using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace OptionsNet
{
    public sealed partial class OptionsNET : Component
    {
        private int CheckFile(string xstrZError, string ZInfile)
        {
            int Check;
            Check = 0;
            if (File.Exists(ZInfile))
            {
                return Check;
            }
            else
            {
                Check = 3070;
                _errorNumber = Check;
                xstrZError = "";
                // The status code is set before throwing, so callers that catch still see 3070.
                // Only the path appears in the message because the prefix is cleared first.
                throw new OptionsNETException(xstrZError + ZInfile + " does not exist.");
            }
        }

        private int CheckFolder(string xstrZError, string ZOutFile)
        {
            string ZFolder = Path.GetDirectoryName(Path.GetFullPath(ZOutFile));
            if (Directory.Exists(ZFolder))
            {
                return 0;
            }
            _errorNumber = 3070;
            throw new OptionsNETException(xstrZError + " " + ZFolder + " does not exist.");
        }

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

        private void CalcFR84Gamma(int ZPutCallFlag_local, double dblStockPrice,
                                                    double dblExercisePrice, double dblRiskFree,
                                                    double dblCarryCost, double dblTimeToMaturity,
                                                    double dblVolatility, double dblVegaSigma,
                                                    double dblDividendRate, double dblDividendTime,
                                                    ref double GammaVal)
        {
            double ZDelta1 = 0;
            double d1 = 0;
            double d2 = 0;
            double n1 = dblCarryCost/dblTimeToMaturity;
            double n2 = dblVolatility/dblVegaSigma;
            ComputeD1D2SplitTimes(ZPutCallFlag_local, dblStockPrice, dblExercisePrice, dblRiskFree, dblCarryCost,
                                dblTimeToMaturity, dblVolatility, dblVegaSigma, dblDividendRate, dblDividendTime,
                                ref d1, ref d2, ref ZDelta1);
            double mul = Math.Exp((ZDelta1 - dblRiskFree)*n1);
            // This divides by the stock price, by dblDividendTime and by the square root of n2, so
            // any of these at zero gives infinity or NaN.
            GammaVal = Z_PDF(d1)*mul/(dblStockPrice*dblDividendTime*Math.Sqrt(n2));
        }

        private double dMod(double dblVal, double dblDenom)
        {
            // A zero denominator returns 0 rather than NaN or a division error, so callers cannot
            // tell it apart from an exact multiple.
            if (dblDenom == 0)
            {
                return 0;
            }
            else
            {
                // Math.Floor rounds toward negative infinity, so this remainder first takes the
                // sign of the denominator. For example, dMod(-7, 3) gives n = -3 and rem = -7 + 9
                // = 2. The step below then turns it into -1.
                double n = Math.Floor(dblVal/dblDenom);
                double rem = dblVal - n*dblDenom;

                // If the signs of the arguments are different, subtract the denominator so that
                // the result takes the sign of the dividend.
                if (rem != 0 && !((dblVal < 0) == (dblDenom < 0)))
                {
                    // Shifting by one denominator keeps the value congruent and gives it the sign
                    // of dblVal. Continuing the example, 2 - 3 = -1, the same as C#'s -7 % 3. When
                    // the remainder is zero it is left alone, so exact multiples return 0 for
                    // either sign.
                    rem -= dblDenom;
                }
                return rem;
            }
        }


        private int tstInputs(string ZSubWord, double mStockPrice, double mExercisePrice, double mRiskFree,
                                         double mCalDaysToMaturity, double mCalDaysPerYear,
                                         double mTradingDaysToMaturity, double mTradingDaysPerYear,
                                         double mVolatility, double mCarryCost)
        {
            int ZError = 0;

            // Each check throws on the first bad input, so the method returns 0 or nothing at all.
            // A zero interest rate is accepted, and the carry cost must lie in [0, 1].
            if (mStockPrice <= 0)
            {
                throw new OptionsNETException(ZSubWord + " Stock Price must be greater than 0.");
            }
            if (mExercisePrice <= 0)
            {
                throw new OptionsNETException(ZSubWord + " Exercise Price must be greater than 0.");
            }
            if (mRiskFree < 0)
            {
                throw new OptionsNETException(ZSubWord + " Interest Rate must be greater than than 0.");
            }
            if (mVolatility <= 0)
            {
                throw new OptionsNETException(ZSubWord + " Volatility must be greater than than 0.");
            }
            if (mCarryCost < 0)
            {
                throw new OptionsNETException(ZSubWord + " Dividend Rate cannot be less than 0.");
            }
            if (mCarryCost > 1)
            {
                throw new OptionsNETException(ZSubWord + " Dividend Rate cannot be greater than 1.");
            }
            if (mCalDaysToMaturity <= 0)
            {
                throw new OptionsNETException(ZSubWord + " CalDaysToMaturity must be greater than 0.");
            }
            if (mCalDaysPerYear <= 0)
            {
                throw new OptionsNETException(ZSubWord + " CalDaysPerYear must be greater than 0.");
            }
            if (mTradingDaysToMaturity <= 0)
            {
                throw new OptionsNETException(ZSubWord + " TradingDaysToMaturity must be greater than 0.");
            }
            if (mTradingDaysPerYear <= 0)
            {
                throw new OptionsNETException(ZSubWord + " TradingDaysPerYear must be greater than 0.");
            }

            return ZError;
        }

        private double CalcMJDCall(double dblStockPrice, double dblExercisePrice, double dblRiskFree,
                                      double dblTimeToMaturity, double dblVolatility, double mCarryCost,
                                      double rho)
        {
            // With rho exactly zero every weight past i = 0 vanishes, so a single call at the
            // input volatility gives the same value. It also avoids dividing by rho below.
            if (rho == 0d)
            {
                return CalcGBSCall(1, dblStockPrice, dblExercisePrice, dblRiskFree, 0, dblTimeToMaturity, 0,
                                 dblVolatility);
            }
            else
            {
                double dblZ, dblH;
                double dblOne = dblVolatility*dblVolatility;
                double dblTwo = rho*dblTimeToMaturity;

                // A zero carry cost or zero volatility forces dblH to 0. Then dblI = 0 and every
                // series term is priced at dblJ, which equals |dblVolatility|.
                if (mCarryCost == 0 || dblVolatility == 0)
                {
                    dblH = 0;
                }
                else
                {
                    dblZ = mCarryCost*dblOne/rho;

                    //Error Checking. The SQRT of z is imaginary since z < 0.
                    if (dblZ < 0)
                    {
                        // -999 is the in-band failure marker used throughout this class. Callers
                        // must test for it, because it is also a finite double.
                        return -999;
                    }

                    dblH = Math.Sqrt(dblZ);
                }

                double dblI = dblH*dblH;
                dblZ = dblOne - rho*dblI;

                //Error Checking. The SQRT of z is imaginary since z < 0.
                if (dblZ < 0)
                {
                    return -999;
                }

                double dblJ = Math.Sqrt(dblZ);
                double dblK = dblJ*dblJ;
                double dblSum = 0;

                // Fifty-one terms, i = 0..50, of a series weighted by exp(-rho*T)*(rho*T)^i/i!. For
                // rho*T = 1 the weights are 0.368, 0.368, 0.184 and so on, and the tenth is about
                // 1e-7.
                for (int i = 0; i <= 50; i++)
                {
                    // i/dblTimeToMaturity is a double division only because dblTimeToMaturity is a
                    // double. A zero time gives infinity for every i >= 1.
                    double dblN = Math.Sqrt(dblK + dblI*(i/dblTimeToMaturity));

                    dblZ = CalcGBSCall(1, dblStockPrice, dblExercisePrice, dblRiskFree, 0, dblTimeToMaturity, 0,
                                     dblN);

                    dblSum = dblSum + Math.Exp(-dblTwo)*Math.Pow(dblTwo, i)/Z_FACTORIAL(i)*dblZ;
                }

                return dblSum;
            }
        }

        private void InitializeComponent()
        {
            components = new Container();
        }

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
                        // when EndThread is set, or when the flag at 214 is false.
                        while (_threadBusy)
                        {
                            Thread.Sleep(5);
                            Application.DoEvents();
                        }
                    }
                }
            }
        }

        private double Z_ARRAY_MAX(ref double[] zDataArray)
        {
            int iUpper = zDataArray.GetLength(0);
            // The maximum starts at 0, so an empty array or one with only negative values returns
            // 0.
            double dblArrayMax = 0;

            for (int i = 0; i < iUpper; i++)
            {
                if (zDataArray[i] > dblArrayMax)
                {
                    dblArrayMax = zDataArray[i];
                }
            }
            return (dblArrayMax);
        }

        private int CheckMatrixSize(string ZSubWord, long mOptions1, long mOptions2)
        {
            return 0;
        }

        private void CalcBAWTheta(double dblStockPrice, double dblExercisePrice, double dblRiskFree,
                                                    double dblTimeToMaturity, double dblDividendRate,
                                                    int ZPutCallFlag_local, double dblCarryCost, double dblVolatility,
                                                    ref double AmericanDeltaVal, ref double AmericanVegaVal)
        {
            double mTemp = CalcBAWCall(dblStockPrice, dblExercisePrice, dblRiskFree,
                                                        dblTimeToMaturity, dblDividendRate, ZPutCallFlag_local,
                                                        dblCarryCost, dblVolatility);

            // Each sensitivity here is a central difference averaged from two one-sided slopes at
            // plus and minus 1% of the input. For T = 0.5 the steps go to 0.505 and 0.495, each
            // 0.005 wide. The -1 sign turns a derivative in maturity into one in elapsed time.
            double dblTimeUp = 1.01*dblTimeToMaturity;

            double mTemp3 = (CalcBAWCall(dblStockPrice, dblExercisePrice, dblRiskFree, dblTimeUp,
                                                          dblDividendRate, ZPutCallFlag_local, dblCarryCost,
                                                          dblVolatility) - mTemp)/(dblTimeUp - dblTimeToMaturity);

            dblTimeUp = 0.99*dblTimeToMaturity;

            double mTemp4 = CalcBAWCall(dblStockPrice, dblExercisePrice, dblRiskFree, dblTimeUp,
                                                         dblDividendRate, ZPutCallFlag_local, dblCarryCost,
                                                         dblVolatility);

            // The denominator is dblTimeToMaturity minus the 0.99 value, so it is positive. The
            // forward slope above divides by the 1.01 value minus dblTimeToMaturity, which is also
            // positive, so both slopes share the same orientation.
            double mTemp5 = (mTemp - mTemp4)/(dblTimeToMaturity - dblTimeUp);

            AmericanDeltaVal = -1*(mTemp3 + mTemp5)/2;

            mTemp = CalcBAWPut(dblStockPrice, dblExercisePrice, dblRiskFree,
                                                       dblTimeToMaturity, dblDividendRate, ZPutCallFlag_local,
                                                       dblCarryCost, dblVolatility);

            dblTimeUp = 1.01*dblTimeToMaturity;

            mTemp4 = CalcBAWPut(dblStockPrice, dblExercisePrice, dblRiskFree, dblTimeUp,
                                                        dblDividendRate, ZPutCallFlag_local, dblCarryCost,
                                                        dblVolatility);

            // Here both slopes are written as (base - shifted)/(base - shifted). The sign flip
            // cancels, and the result is still the forward slope.
            mTemp3 = (mTemp - mTemp4)/(dblTimeToMaturity - dblTimeUp);

            dblTimeUp = 0.99*dblTimeToMaturity;

            mTemp4 = CalcBAWPut(dblStockPrice, dblExercisePrice, dblRiskFree, dblTimeUp,
                                                        dblDividendRate, ZPutCallFlag_local, dblCarryCost,
                                                        dblVolatility);

            mTemp5 = (mTemp - mTemp4)/(dblTimeToMaturity - dblTimeUp);

            AmericanVegaVal = -1*(mTemp3 + mTemp5)/2;
        }


        private void CalcBJERho(double dblStockPrice, double dblExercisePrice, double dblRiskFree,
                                               double dblTimeToMaturity, double dblDividendRate,
                                               int ZPutCallFlag_local, double dblCarryCost, double dblVolatility,
                                               ref double outputDelta, ref double outputVega)
        {
            // The rate is floored at 1e-12 before being scaled by 1.001 and 0.999. At exactly
            // zero, mXup - dblRiskFree would be 0 and both slopes would divide by zero. The floor
            // changes only this local copy.
            double tinySpot = 0.000000000001;
            if (dblRiskFree < tinySpot)
            {
                dblRiskFree = tinySpot;
            }

            double mTemp = CalcBJECall(dblStockPrice, dblExercisePrice, dblRiskFree,
                                                                dblTimeToMaturity, dblDividendRate,
                                                                ZPutCallFlag_local, dblCarryCost, dblVolatility);

            double mXup = 1.001*dblRiskFree;

            double mTemp2 = CalcBJECall(dblStockPrice, dblExercisePrice, mXup,
                                                                 dblTimeToMaturity, dblDividendRate,
                                                                 ZPutCallFlag_local, dblCarryCost, dblVolatility);

            double mTemp3 = (mTemp2 - mTemp)/(mXup - dblRiskFree);

            mXup = 0.999*dblRiskFree;

            double mTemp4 = CalcBJECall(dblStockPrice, dblExercisePrice, mXup,
                                                                 dblTimeToMaturity, dblDividendRate,
                                                                 ZPutCallFlag_local, dblCarryCost, dblVolatility);

            double mTemp5 = (mTemp - mTemp4)/(dblRiskFree - mXup);


            // The result is the average of the forward and backward slopes against the rate, with
            // steps of 0.1% of the rate. For r = 0.05 the shifted rates are 0.05005 and 0.04995.
            outputDelta = (mTemp3 + mTemp5)/2;

            mTemp = CalcBJEPut(dblStockPrice, dblExercisePrice, dblRiskFree,
                                                          dblTimeToMaturity, dblDividendRate, ZPutCallFlag_local,
                                                          dblCarryCost, dblVolatility);

            mXup = 1.001*dblRiskFree;

            mTemp4 = CalcBJEPut(dblStockPrice, dblExercisePrice, mXup, dblTimeToMaturity,
                                                           dblDividendRate, ZPutCallFlag_local, dblCarryCost,
                                                           dblVolatility);

            // Both slopes use (base - shifted)/(base - shifted), so each keeps the orientation of
            // a normal slope even though the 1.001 step sits on the other side of dblRiskFree.
            mTemp3 = (mTemp - mTemp4)/(dblRiskFree - mXup);

            mXup = 0.999*dblRiskFree;

            mTemp4 = CalcBJEPut(dblStockPrice, dblExercisePrice, mXup, dblTimeToMaturity,
                                                           dblDividendRate, ZPutCallFlag_local, dblCarryCost,
                                                           dblVolatility);

            mTemp5 = (mTemp - mTemp4)/(dblRiskFree - mXup);

            outputVega = (mTemp3 + mTemp5)/2;
        }

        private double CalcGBSPut(int ZPutCallFlag_local, double dblStockPrice,
                                                          double dblExercisePrice, double dblRiskFree,
                                                          double dblCarryCost, double dblTimeToMaturity,
                                                          double dblDividendRate, double dblVolatility)
        {
            double dblCostOfCarry = 0;
            double d1 = 0;
            double d2 = 0;
            double dblTempVal1 = 0;
            double dblTempVal2 = 0;

            ComputeD1D2(ZPutCallFlag_local, dblStockPrice, dblExercisePrice, dblRiskFree, dblCarryCost,
                       dblTimeToMaturity, dblDividendRate, dblVolatility, ref d1, ref d2, ref dblCostOfCarry);

            dblTempVal1 = CumNorm(-d1);
            dblTempVal2 = CumNorm(-d2);

            return dblExercisePrice*Math.Exp(-dblRiskFree*dblTimeToMaturity)*dblTempVal2 -
                   dblStockPrice*Math.Exp((dblCostOfCarry - dblRiskFree)*dblTimeToMaturity)*dblTempVal1;
        }

        private void CalcBAWDelta(double dblStockPrice, double dblExercisePrice,
                                                   double dblRiskFree, double dblTimeToMaturity,
                                                   double dblDividendRate, int ZPutCallFlag_local,
                                                   double dblCarryCost, double dblVolatility,
                                                   ref double outputA1, ref double outputA2)
        {
            double ZTiny = 0.000000000001;

            //Error Checking
            if (Math.Abs(dblVolatility) < ZTiny)
            {
                outputA1 = -999;
                outputA2 = -999;
                return;
            }

            double tempVal1, tempVal2;
            double dblSStar1 = CalcBAWCall(dblStockPrice, dblExercisePrice, dblRiskFree,
                                                            dblTimeToMaturity, dblDividendRate, ZPutCallFlag_local,
                                                            dblCarryCost, dblVolatility);

            // The slopes against the stock price use plus and minus 1% of the spot. For S = 100
            // that means 101 and 99, so each one-sided denominator is -1 and +1 and the average is
            // a central difference.
            double Up = 1.01*dblStockPrice;
            double mTemp = CalcBAWCall(Up, dblExercisePrice, dblRiskFree, dblTimeToMaturity,
                                                        dblDividendRate, ZPutCallFlag_local, dblCarryCost,
                                                        dblVolatility);

            tempVal1 = (dblSStar1 - mTemp)/(dblStockPrice - Up);

            Up = 0.99*dblStockPrice;
            mTemp = CalcBAWCall(Up, dblExercisePrice, dblRiskFree, dblTimeToMaturity,
                                                 dblDividendRate, ZPutCallFlag_local, dblCarryCost, dblVolatility);

            tempVal2 = (dblSStar1 - mTemp)/(dblStockPrice - Up);
            outputA1 = (tempVal1 + tempVal2)/2;

            double dblTempVal1 = CalcBAWPut(dblStockPrice, dblExercisePrice, dblRiskFree,
                                                                    dblTimeToMaturity, dblDividendRate,
                                                                    ZPutCallFlag_local, dblCarryCost,
                                                                    dblVolatility);

            Up = 1.01 *dblStockPrice;

            mTemp = CalcBAWPut(Up, dblExercisePrice, dblRiskFree, dblTimeToMaturity,
                                                       dblDividendRate, ZPutCallFlag_local, dblCarryCost,
                                                       dblVolatility);

            tempVal1 = (dblTempVal1 - mTemp)/(dblStockPrice - Up);

            Up = 0.99 *dblStockPrice;
            mTemp = CalcBAWPut(Up, dblExercisePrice, dblRiskFree, dblTimeToMaturity,
                                                       dblDividendRate, ZPutCallFlag_local, dblCarryCost,
                                                       dblVolatility);

            tempVal2 = (dblTempVal1 - mTemp)/(dblStockPrice - Up);
            outputA2 = (tempVal1 + tempVal2)/2;
        }

        private double CalcBAWPut(double dblStockPrice, double dblExercisePrice,
                                                          double dblRiskFree, double dblTimeToMaturity,
                                                          double dblDividendRate, int ZPutCallFlag_local,
                                                          double dblCarryCost, double dblVolatility)
        {
            double ZTiny = 0.000000000001;

            //Error Checking
            if (Math.Abs(dblVolatility) < ZTiny)
            {
                return -999;
            }

            double dblTempVal1 = CostOfCarry(ZPutCallFlag_local, dblRiskFree, dblDividendRate, dblCarryCost);
            double temp = dblVolatility*dblVolatility;
            double temp2 = CalcBAWCriticalPut(dblExercisePrice, dblTimeToMaturity, dblRiskFree, dblDividendRate,
                                                   ZPutCallFlag_local, dblCarryCost, dblVolatility, dblTempVal1);

            double triplet = 2*dblTempVal1/temp;
            // A zero rate gives 0/0 here. Callers that may pass a zero rate floor it first, as
            // CalcBJERho does.
            double doublet = 2*dblRiskFree/(temp*(1 - Math.Exp(-1*dblRiskFree*dblTimeToMaturity)));

            double tripletloop = (Math.Log(temp2/dblExercisePrice) + (dblTempVal1 + temp/2)*dblTimeToMaturity)/
                                 (dblVolatility*Math.Sqrt(dblTimeToMaturity));

            double singlet = triplet - 1;
            double singletpow2 = singlet*singlet;

            // This takes the negative root of the quadratic in the exponent. It is negative
            // because doublet > 0 whenever the rate and T are positive, and that makes
            // (S/S*)^exponent decay as S rises above the critical price.
            double sqrtPlusMinus = 0.5*(-1*singlet - Math.Sqrt(singletpow2 + 4*doublet));

            double resultTo2 = -1*(temp2/sqrtPlusMinus)*(1.0 - Math.Exp((dblTempVal1 - dblRiskFree)*dblTimeToMaturity)*CumNorm(-tripletloop));

            // If stockprice is greater than the critical price compute using Barone-Adesi and Whaley approximation.
            if (dblStockPrice > temp2)
            {
                double mZCritTemp = CalcGBSPut(ZPutCallFlag_local, dblStockPrice,
                                                                       dblExercisePrice, dblRiskFree, dblCarryCost,
                                                                       dblTimeToMaturity, dblDividendRate,
                                                                       dblVolatility);
                return mZCritTemp + resultTo2*Math.Pow(dblStockPrice/temp2, sqrtPlusMinus);
            }

            // At or below the critical price the value is the immediate exercise amount K - S,
            // with no early-exercise premium. For S = 90 and K = 100 it returns 10.
            return dblExercisePrice - dblStockPrice;
        }

        private double CumNorm(double dblY)
        {
            // The polynomial below holds only for dblY >= 0. Negative inputs use the symmetry
            // N(-y) = 1 - N(y), so the recursion always goes exactly one level deep.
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

            // ZT lies in (0, 1] for dblY >= 0, so the powers shrink and the series stays bounded.
            // At dblY = 0, ZT = 1 and the five coefficients sum to about 1.2533. With Z_PDF(0)
            // near 0.3989 the product is about 0.5, giving N(0) of about 0.5.
            double ZT = 1/(1 + ZP*dblY);
            double ZTPOW2 = ZT*ZT;
            double ZTPOW3 = ZT*ZTPOW2;
            double ZTPOW4 = ZTPOW3*ZT;
            double ZTPOW5 = ZTPOW4*ZT;

            return
                (1 - Z_PDF(dblY)*(ZB1*ZT + ZB2*ZTPOW2 + ZB3*ZTPOW3 + ZB4*ZTPOW4 + ZB5*ZTPOW5));
        }

        private void ReadVectorFile(ref double[] dblArray, long ZTrees, string ZInFile)
        {
            StreamReader InStream = null;
            string InSt;

            Stream InFile = new FileStream(ZInFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            InStream = new StreamReader(InFile);

            long iRow = 0;
            try
            {
                while ((InSt = InStream.ReadLine()) != null)
                {
                    string L = InSt.Trim();
                    // Blank lines and lines starting with '%' are skipped, so they do not use up array
                    // slots. The array must hold at least as many numeric lines as the file has, or
                    // the index goes out of range.
                    if (L != null && L.CompareTo("") != 0 && L.Substring(0, 1).CompareTo("%") != 0)
                    {
                        dblArray[iRow] = Convert.ToDouble(L.Trim());
                        iRow = iRow + 1;
                    }
                }
            }
            finally
            {
                InStream.Close();
            }
        }

        private void WriteDataFile(ref double[,] zList, string ZOutFile, int ZTab)
        {
            StreamWriter OutStream = null;
            char ZTabLocChar = ' ';

            long I = zList.GetLength(0);
            long J = zList.GetLength(1);

            Stream OutFile = new FileStream(ZOutFile, FileMode.Create, FileAccess.Write, FileShare.Read);
            OutStream = new StreamWriter(OutFile);

            switch (ZTab)
            {
                case 0:
                    ZTabLocChar = ' ';
                    break;
                case 1:
                    ZTabLocChar = ',';
                    break;
                case 2:
                    ZTabLocChar = '\t';
                    break;
                default:
                    ZTabLocChar = ' ';
                    break;
            }

            for (long i = 0; i < I; i++)
            {
                for (long j = 0; j < J; j++)
                {
                    // The separator goes only between values, and each row ends with '\n'. ZTab
                    // values 0 and 1 and 2 select space, comma and tab, and anything else falls
                    // back to space.
                    OutStream.Write(zList[i, j] + (j < J - 1 ? Convert.ToString(ZTabLocChar) : ""));
                }
                OutStream.Write('\n');
            }
            OutStream.Close();
        }

        private void WriteDataFile(ref double[] zModelResults, string ZOutFile, int ZTab)
        {
            StreamWriter OutStream = null;
            char ZTabLocChar = ' ';

            long I = zModelResults.GetLength(0);

            Stream OutFile = new FileStream(ZOutFile, FileMode.Create, FileAccess.Write, FileShare.Read);
            OutStream = new StreamWriter(OutFile);

            switch (ZTab)
            {
                case 0:
                    ZTabLocChar = ' ';
                    break;
                case 1:
                    ZTabLocChar = ',';
                    break;
                case 2:
                    ZTabLocChar = '\t';
                    break;
                case 3:
                    // Only the one-dimensional writer accepts 3, which writes one value per line.
                    ZTabLocChar = '\n';
                    break;
                default:
                    ZTabLocChar = ' ';
                    break;
            }

            for (long i = 0; i < I; i++)
            {
                OutStream.Write(zModelResults[i] + (i < I - 1 ? Convert.ToString(ZTabLocChar) : ""));
            }
            OutStream.Close();
        }

        private void SolveBLVolatilitySkew(double dblStockPrice, ref double[] dblExercisePrices, double dblRiskFree,
                                             double dblTimeToMaturity, double dblDividendRate,
                                             double[] dblCallPrices, double[] dblPutPrices, int iMaxIterations,
                                             double[] dblCallVols, double[] dblPutVols, long ZCount)
        {
            for (long i = 0; i < ZCount; i++)
            {
                // This bisects between zero and the upper bound for each strike. It relies on the
                // model price rising with sigma: a price above the market price pulls the upper
                // end down, and otherwise the lower end moves up.
                double dblHigh = _maxVolatility;
                double dblLow = 0;
                int iIter = 0;
                double dblSigma;

                do
                {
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

                // The midpoint of the final bracket is taken as the result. Anything below the
                // tolerance is reported as 0, which covers market prices that fall below the model
                // price at near-zero volatility.
                dblCallVols[i] = (dblHigh + dblLow)/2;
                if (dblCallVols[i] < Precision)
                {
                    dblCallVols[i] = 0;
                }

                // The bracket and counter are reset so the put search does not start from the
                // call's result.
                dblHigh = _maxVolatility;
                dblLow = 0;
                iIter = 0;

                do
                {
                    dblSigma = (dblHigh + dblLow)/2;
                    // Puts are bisected against the CalcGBSPut value rather than the CalcGBSCall value
                    // used for calls, with flag 2 and a zero carry cost in both loops.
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

        private void ComputeTreeGreeks()
        {
            BeginWorker();
            // The time step is maturity divided by the step count, and the tree has steps + 1
            // nodes per side. For T = 1 with 100 steps, dt = 0.01.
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
                BuildBinomialTree(zCallTree, zPutTree, zStockTree, _stockPrice, _exercisePrice,
                                     _interestRate, _timeToMaturity, _volatility, _dividendRate,
                                     _modelType, _foreignInterestRate, _binSteps, _flagEurAm);
                // The base root values are saved here before the vega and rho rebuilds below.
                // Those rebuilds overwrite the same three arrays in place, so this read must come
                // first.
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

                // Node [1,2] two steps in lies at the same stock price as the root, because the up
                // and down moves cancel. Dividing by 2*dt turns the difference into a rate per
                // unit of time.
                double dblCallTheta = zCallTree[1, 2] - zCallTree[0, 0];
                double dblPutTheta = zPutTree[1, 2] - zPutTree[0, 0];
                double dblTwoDeltaT = 2*dblDeltaT;
                _callTheta = dblCallTheta/dblTwoDeltaT;
                _putTheta = dblPutTheta/dblTwoDeltaT;

                if (Math.Abs(_volatility) < ZTiny)
                {
                    _gamma = -999;
                }
                else
                {
                    // Gamma here is the change between the upper and lower step-two slopes,
                    // divided by half the price spread between the outer step-two nodes. For S =
                    // 100 and u^2 = 1.1, d^2 = 0.909, the half spread is about 9.55.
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
                        // Vega bumps volatility by 1% and divides by (base - bumped), which is
                        // negative. The difference of base minus bumped price over that
                        // denominator is therefore a forward slope.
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
                    // A rate below 1e-12 is floored and written back to the field itself, so later
                    // reads of that field see the floored value. The floor gives the 5% bump a
                    // nonzero width.
                    if (_interestRate < ZTiny)
                    {
                        _interestRate = ZTiny;
                    }
                    double dblNewRate = _interestRate*1.05;
                    double dblDiffRate = _interestRate - dblNewRate;
                    BuildBinomialTree(zCallTree, zPutTree, zStockTree, _stockPrice, _exercisePrice,
                                         dblNewRate, _timeToMaturity, _volatility, _dividendRate,
                                         _modelType, _foreignInterestRate, _binSteps,
                                         _flagEurAm);
                    // Both rho values reuse the root prices saved before any rebuild. Call and put
                    // come from the same rebuilt tree.
                    double dblCallRho = (_callPrice - zCallTree[0, 0])/dblDiffRate;
                    double dblPutRho = (_putPrice - zPutTree[0, 0])/dblDiffRate;
                    _callRho = dblCallRho;
                    _putRho = dblPutRho;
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

        private void CalcGBSGamma(int ZPutCallFlag_local, double dblStockPrice, double dblExercisePrice,
                                double dblRiskFree, double dblCarryCost, double dblTimeToMaturity,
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

            ComputeD1D2(ZPutCallFlag_local, dblStockPrice, dblExercisePrice, dblRiskFree, dblCarryCost,
                       dblTimeToMaturity, dblDividendRate, dblVolatility, ref d1, ref d2, ref dblCostOfCarry);
            GammaVal = Z_PDF(d1)*Math.Exp((dblCostOfCarry - dblRiskFree)*dblTimeToMaturity)/
                       (dblStockPrice*dblVolatility*Math.Sqrt(dblTimeToMaturity));
        }

        private double Z_MAX_PAYOFF(double dblValue, double dblStrike)
        {
            // Equal values return 0, and the result is never negative.
            if (dblValue > dblStrike)
            {
                return dblValue - dblStrike;
            }
            return 0;
        }
    }
}
