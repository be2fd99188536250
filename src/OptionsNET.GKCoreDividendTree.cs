/*
 * Prices options and their sensitivities for a component that also runs work on a background
 * thread. BuildDividendTree builds a stock lattice that allows for cash dividends, then rolls call
 * and put values back from maturity. GKCore checks its inputs and picks one calculation by pricing
 * type: a price, a Greek, or a bisection search for implied volatility. It then raises Done with
 * the message and error code. The validation helpers throw OptionsNETException on bad input. Long
 * loops poll EndThread and return early on a cancel, which leaves their outputs partly filled.
 */
using System; //For Math, Convert
using System.ComponentModel; //For Component
using System.IO; //For file routines
using System.Windows.Forms; //For DoEvents 
using System.Threading; //To run some tasks in background


namespace OptionsNet
{

	public sealed partial class OptionsNET : Component
	{
		private void BuildDividendTree(double[,] Vcall, double[,] Vput, double[,] Vstock, double Price, double Strike, double IntRate, double TimeToMat, double Volatility, double Div, int ModelType, double ForeignRate, int BinSteps, int FlagEurAm, double[] DivAmt, double[] DivDate, long nDividends)
		{
			long I = 0;
			long Y = 0;
			long m = 0;
			double StepTime = 0;
			double PrevStepTime = 0;

			double Discount = 0;
			double UpFactor = 0;
			double DownFactor = 0;
			double ProbUp = 0;
			double RemainingDivs = 0;

			double Drift = 0;
			double Dt = 0;
			double UnusedDivValue = 0;
			double SumDiv = 0;

			// The cost of carry sets only the drift used in ProbUp, while the per-step discount
			// always uses IntRate.
			Drift = CostOfCarry(ModelType, IntRate, Div, ForeignRate);

			// BinSteps must be positive; ValidateBinoParam rejects values outside 1..5000.
			Dt = TimeToMat / BinSteps;

			// Per-step discount, for example r 0.05 and dt 0.01 gives e^-0.0005 ≈ 0.9995.
			Discount = Math.Exp(-IntRate * Dt);
			// The up factor u = e^(sigma*sqrt(dt)) and down factor 1/u keep the tree recombining.
			// Example: sigma 0.2, 100 steps over 1 year gives dt 0.01, u = e^0.02 ≈ 1.0202, d ≈
			// 0.9802.
			UpFactor = Math.Exp(Volatility * Math.Sqrt(Dt));
			DownFactor = 1 / UpFactor;
			// Risk-neutral up-move probability from the drift: (e^(Drift*Dt) - d) / (u - d). It
			// stays within 0..1 only while e^(Drift*Dt) lies between DownFactor and UpFactor, so a large
			// drift against a small volatility or few steps gives negative weights.
			ProbUp = (Math.Exp(Drift * Dt) - DownFactor) / (UpFactor - DownFactor);

			// build the lattice of relative stock moves
			Vstock[0, 0] = 1;
			I = 1;
			while (I <= BinSteps) {

				if (EndThread) {
					return;
				}

				Y = I;
				while (Y >= 1) {
					Vstock[Y, I] = UpFactor * Vstock[Y - 1, I - 1];
					Y -= 1;
				}
				Vstock[0, I] = DownFactor * Vstock[0, I - 1];
				I += 1;
			}

			SumDiv = 0;
        // Present value of all cash dividends is taken out of the spot before the multipliers are
        // applied. StepTime is still 0 here, so every dividend with a non-negative date is counted.
        if (ModelType == 1) 
        {
            // Loop direction does not matter here, because each dividend adds its own discounted
            // amount.
            for (m = nDividends - 1; m>=0; m--)
            {
                if (EndThread) {
                    return;
                }

                if (StepTime <= DivDate[m])
                {
                    SumDiv += DivAmt[m] * Math.Exp(-IntRate * DivDate[m]);
                }
            }
        }

			// The second pass turns relative moves into prices as (Price − SumDiv)·multiplier +
			// RemainingDivs. Example: Price 100, one dividend of 2 at t 0.5 and r 0.05 give SumDiv
			// ≈ 1.951. At t 0.25, RemainingDivs ≈ 1.975, so the middle node is ≈ 100.02. After the
			// dividend date only the multiplied part remains.
			I = 0;

			while (I <= BinSteps) {

				if (EndThread) {
					return;
				}

				// StepTime holds the time of step I; PrevStepTime holds the time of the step before,
				// or the same time at step 0.
				StepTime = I * Dt;

				if (I > 0) {
					PrevStepTime = (I - 1) * Dt;
				} else {
					PrevStepTime = StepTime;
				}

				UnusedDivValue = 0;
        // RemainingDivs adds back the dividends still to be paid after this step, discounted to the step's
        // time, so the tree works on the dividend-free part of the price. UnusedDivValue is computed the
        // same way but is not used below.
        if (ModelType == 1) 
        {
            for (m = nDividends-1; m>=0; m--)
            {
                if (EndThread) {
                    return;
                }

                if (StepTime <= DivDate[m])
                {
                    UnusedDivValue += DivAmt[m] * Math.Exp(-IntRate * (DivDate[m] - PrevStepTime));
                }
            }

            // The sum is reset at each step. When ModelType is not 1, both dividend sums stay 0
            // and the nodes are Price times the multiplier.
            RemainingDivs = 0;

            for (m = nDividends-1; m>=0; m--) 
            {
                if (EndThread) {
                    return;
                }

                // A dividend dated exactly at the step time still counts, because the test uses
                // <=.
                if (StepTime <= DivDate[m])
                {
                    RemainingDivs += DivAmt[m] * Math.Exp(-IntRate * (DivDate[m] - StepTime));
                }
            }

        }


				// set stock prices at step i
				Y = 0;
				for (; Y <= I; Y++) {
					if (EndThread) {
						return;
					}
					// This scaling must run once per node, after the relative lattice is complete.
					// Running it again would multiply prices that are already absolute.
					Vstock[Y, I] = (Price - SumDiv) * Vstock[Y, I];
					Vstock[Y, I] = Vstock[Y, I] +  RemainingDivs;
				}

				I += 1;
			}

			// option values at maturity
			Y = 0;
			// At maturity each node holds only intrinsic value.
			while (Y <= BinSteps) {
				if (EndThread) {
					return;
				}
				Vput[Y, BinSteps] = Math.Max(Strike - Vstock[Y, BinSteps], 0);
				Vcall[Y, BinSteps] = Math.Max(Vstock[Y, BinSteps] - Strike, 0);

				Y += 1;
			}



			if (FlagEurAm == 0)
            {
                //CASE OF AMERICAN OPTION

                // loop over all nodes to find American put and call value
            	I = BinSteps ;
				for (; I >= 1 ; I--) {

					if (EndThread) {
						return;
					}


					Y = 0;
					// Y runs to BinSteps-1 at every step, which reads row Y+1 up to BinSteps. Only
					// rows 0..I-1 of column I-1 are lattice nodes.
					while (Y < BinSteps  ) {
						// Early exercise keeps the larger of the discounted expectation and
						// immediate exercise. Example: continuation 3.2 and intrinsic 4 gives 4.
						Vput[Y, I - 1] = Math.Max((ProbUp * Vput[Y + 1, I] + (1 - ProbUp) * Vput[Y, I]) * Discount, Math.Max(Strike - Vstock[Y, I - 1], 0));
						Vcall[Y, I - 1] = Math.Max((ProbUp * Vcall[Y + 1, I] + (1 - ProbUp) * Vcall[Y, I]) * Discount, Math.Max(Vstock[Y, I - 1] - Strike, 0));
						Y += 1;
					}
				}

            }
            else
            {
                //CASE OF EUROPEAN OPTION                 
            	// loop over all nodes to find EURO put and call value
            	I = BinSteps ;
				for (; I >= 1; I--) {

					if (EndThread) {
						return;
					}


					Y = 0;
					while (Y < BinSteps  ) {
						// The European roll-back is the same discounted expectation, with no
						// exercise test.
						Vput[Y, I - 1] = (ProbUp * Vput[Y + 1, I] + (1 - ProbUp) * Vput[Y, I]) * Discount;
						Vcall[Y, I - 1] = (ProbUp * Vcall[Y + 1, I] + (1 - ProbUp) * Vcall[Y, I]) * Discount;
						Y += 1;
					}
				}

            }

		}

		/// <summary>
		/// Multiplies value·(value−1)·…·1 as a double, so 4 gives 24. Negative input skips the loop
		/// and returns 1, and results above 170! overflow to infinity.
		/// </summary>
		private double Z_FACTORIAL(int value)
		{
			if (value == 0)
			{
				return 1;
			}
			else if (value == 1)
			{
				return 1;
			}
			else if (value == 2)
			{
				return 2;
			}
			else
			{
				double product = 1;
				for (int i = 0; i < value; i++)
				{
					product = product * (value - i);
				}
				return product;
			}
		}

		/// <summary>
		/// Clears the cancel flag before throwing, so the request is used up and a later call does
		/// not throw again.
		/// </summary>
		private void CheckInterrupt()
		{
			if (_endThread)
			{
				_endThread = false;
				throw new ZenrilinUserException();
			}
		}

		/// <summary>
		/// Central second difference with ±1% price bumps. The denominator is (0.01·P)², which is 1
		/// for P 100. A Price of 0 makes it 0.
		/// </summary>
		private void CalcRGWGamma(double Price, double Strike, double IntRate, double TimeToMat, double div, double DivTime, double Volatility, ref double gamma)
		{
			double BasePrice = CalcRGWCall(Price, Strike, IntRate, TimeToMat, div, DivTime, Volatility);
			double PriceUp = 1.01 * Price;
			double CallUp = CalcRGWCall(PriceUp, Strike, IntRate, TimeToMat, div, DivTime, Volatility);
			double PriceDown = 0.99 * Price;
			double CallDown = CalcRGWCall(PriceDown, Strike, IntRate, TimeToMat, div, DivTime, Volatility);
			double dS2 = (PriceUp - Price) * (Price - PriceDown);
			gamma = (CallUp - 2 * BasePrice + CallDown) / dS2;
		}

		/// <summary>
		/// Closed-form theta that uses calendar time T for discounting and carry, but trading time
		/// TVol in the volatility decay term. Each result is the shared decay term plus a carry
		/// term and a rate term. The carry term's sign differs between call and put.
		/// </summary>
		private void CalcFR84Theta(int ModelType, double Price, double Strike, double IntRate, double DaysToMat, double DaysPerYear, double TradingDaysToMat, double TradingDaysPerYear, double Div, double Volatility, ref double CallTheta, ref double PutTheta)
		{
			double CostOfCarry = 0;
			double d1 = 0;
			double d2 = 0;
			double T = DaysToMat / DaysPerYear;
			double TVol = TradingDaysToMat / TradingDaysPerYear;
			ComputeD1D2SplitTimes(ModelType, Price, Strike, IntRate, DaysToMat, DaysPerYear, TradingDaysToMat, TradingDaysPerYear, Div, Volatility, ref d1, ref d2, ref CostOfCarry);
			double Nd1 = CumNorm(d1);
			double Nd2 = CumNorm(d2);
			double NMinusD1 = CumNorm(-d1);
			double NMinusD2 = CumNorm(-d2);
			double TwoSqrtT = 2 * Math.Sqrt(TVol);
			double CarryMinusRate = CostOfCarry - IntRate;
			double CarryFactor = Math.Exp(CarryMinusRate * T);
			double Pdf = Z_PDF(d1);
			double TimeDecay = -Price * CarryFactor * Pdf * Volatility / TwoSqrtT;
			double CallCarry = -CarryMinusRate * Price * Math.Exp(CarryMinusRate * T) * Nd1;
			double CallRate = -IntRate * Strike * Math.Exp(-IntRate * T) * Nd2;
			double PutCarry = CarryMinusRate * Price * Math.Exp(CarryMinusRate * T) * NMinusD1;
			double PutRate = IntRate * Strike * Math.Exp(-IntRate * T) * NMinusD2;
			CallTheta = TimeDecay + CallCarry + CallRate;
			PutTheta = TimeDecay + PutCarry + PutRate;
		}

		private void CalcRGWRho(double Price, double Strike, double IntRate, double TimeToMat, double div, double DivTime, double Volatility, ref double rho)
		{
			// The rate floor keeps the 1% bumps from collapsing to zero width at a zero rate,
			// which would divide by zero.
			double Tol = 0.000000000001;
			if (IntRate < Tol)
			{
				IntRate = Tol;
			}
			double BasePrice = CalcRGWCall(Price, Strike, IntRate, TimeToMat, div, DivTime, Volatility);

			double NewRate = 1.01 * IntRate;
			double BumpedPrice = CalcRGWCall(Price, Strike, NewRate, TimeToMat, div, DivTime, Volatility);
			// Averages two one-sided slopes. For r 0.05 the bumps are 0.0505 and 0.0495.
			double RhoUp = (BasePrice - BumpedPrice) / (IntRate - NewRate);

			NewRate = 0.99 * IntRate;
			BumpedPrice = CalcRGWCall(Price, Strike, NewRate, TimeToMat, div, DivTime, Volatility);
			double RhoDown = (BasePrice - BumpedPrice) / (IntRate - NewRate);

			rho = (RhoUp + RhoDown) / 2;
		}

		/// <summary>
		/// The empty catch keeps any exception from escaping the worker thread.
		/// </summary>
		private void HistoricalVolatility1Worker()
		{
			BeginWorker();
			try {
				ComputeHistoricalVolatility(ref _priceVector, ref _volatility, _tradingDays);
			}
			catch {
			}
		}

		/// <summary>
		/// A near-zero volatility returns the sentinel −999. Otherwise vega is the averaged slope
		/// over ±1% bumps, so volatility 0.2 is repriced at 0.202 and 0.198.
		/// </summary>
		private void CalcBJEVega(double Price, double Strike, double IntRate, double TimeToMat, double div, int ModelType, double ForeignRate, double Volatility, ref double vega)
		{
			double Tol = 0.000000000001;
			if (Math.Abs(Volatility) < Tol)
			{
				vega = -999;
			}
			else
			{
				double BasePrice = CalcBJECall(Price, Strike, IntRate, TimeToMat, div, ModelType, ForeignRate, Volatility);

				double NewVol = 1.01 * Volatility;
				double BumpedPrice = CalcBJECall(Price, Strike, IntRate, TimeToMat, div, ModelType, ForeignRate, NewVol);
				double VegaUp = (BasePrice - BumpedPrice) / (Volatility - NewVol);

				NewVol = 0.99 * Volatility;
				BumpedPrice = CalcBJECall(Price, Strike, IntRate, TimeToMat, div, ModelType, ForeignRate, NewVol);
				double VegaDown = (BasePrice - BumpedPrice) / (Volatility - NewVol);

				vega = (VegaUp + VegaDown) / 2;
			}
		}

		/// <summary>
		/// Zero and NaN both return 0, because neither comparison holds.
		/// </summary>
		private double Sign(double value)
		{
			if (value > 0)
			{
				return 1;
			}
			else if (value < 0)
			{
				return -1;
			}
			else
				return 0;
		}

		private void ReadDelimitedFile(ref double[] values, long count, string fileName, int DelimiterSelection)
		{
			StreamReader reader = null;
			char delimChar = ' ';
			Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);

			reader = new StreamReader(stream);
			switch (DelimiterSelection) {
				case 0:
					delimChar = ' ';
					//Space
					break;
				case 1:
					delimChar = ',';
					//Comma
					break;
				case 2:
					delimChar = '\t';
					//tab
					break;
				case 3:
					// For CRLF text, splitting on CR leaves LF on each token and splitting on LF
					// leaves CR. The Trim call below strips either one.
					delimChar = '\r';
					//13 space (Carriage Return)
					break;
				case 4:
					delimChar = '\n';
					//10 space (Line Feed)
					break;
				default:
					delimChar = '\n';
					break;
			}
			try {
				string strStreamData = reader.ReadToEnd().Trim();
				if ((strStreamData != null) && strStreamData.CompareTo("") != 0) {
					string[] strMultiStrings = strStreamData.Split(new[] { delimChar }, delimChar == ' ' ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);

					for (long i = 0; i < count; i++) {
						values[i] = Convert.ToDouble(strMultiStrings[i].Trim());
					}
				}
			} finally {
				reader.Close();
			}
		}

		/// <summary>
		/// Copies p into ret starting at offset t, so ret needs at least p.Length + t elements.
		/// </summary>
		private void setArrays(ref double[] p, ref double[] ret, int t)
		{
			long arrLen = p.GetLength(0);
			for (long i = 0; i < arrLen; i++) {
				ret[i + t] = p[i];
			}
		}

		/// <summary>
		/// Result and SecondResult start at −999 and keep that value unless a case sets them.
		/// ErrorCheck throws on bad input, so an invalid call propagates an exception and Done is
		/// not raised. Types 0–6 give call, put, delta, theta, gamma, vega and rho. Types 7 and 8
		/// search for implied volatility.
		/// </summary>
		private void GKCore(int OptPricingType, string Message, double StockPrice, double StrikePrice, double InterestRate, double TimeToMaturity, double Volatility, double ForeignInterestRate, double CallPrice, double PutPrice, int MaxIterations, ref double Result, ref double SecondResult)
		{
			DoneEventArgs objMessage = null;
            double Hi = _maxVolatility;
            double Lo = 0;
			double TrialVol = 0;
			int i = 0;

			Result = -999;
			SecondResult = -999;
			_errorNumber = ErrorCheck(Message, StockPrice, StrikePrice, InterestRate, TimeToMaturity, Volatility, ForeignInterestRate);
			if (_errorNumber != 0) {
				Message = Message + " Invalid input parameter(s).";
			}
			// A zero rate is nudged to 1e-8 before any pricing.
			InterestRate = EnsureNonZero(InterestRate);
			if (_errorNumber == 0) {
				Message = NoErrorText;

				switch (OptPricingType)
				{
					case 0:
						Result = CalcGBSCall(3, StockPrice, StrikePrice, InterestRate, ForeignInterestRate, TimeToMaturity, 0, Volatility);
						break;
					case 1:
						Result = CalcGBSPut(3, StockPrice, StrikePrice, InterestRate, ForeignInterestRate, TimeToMaturity, 0, Volatility);
						break;
					case 2:
						CalcGBSDelta(3, StockPrice, StrikePrice, InterestRate, ForeignInterestRate, TimeToMaturity, 0, Volatility, ref Result, ref SecondResult);
						break;
					case 3:
						CalcGBSTheta(3, StockPrice, StrikePrice, InterestRate, ForeignInterestRate, TimeToMaturity, 0, Volatility, ref Result, ref SecondResult);
						break;
					case 4:
						CalcGBSGamma(3, StockPrice, StrikePrice, InterestRate, ForeignInterestRate, TimeToMaturity, 0, Volatility, ref Result);
						break;
					case 5:
						CalcGBSVega(3, StockPrice, StrikePrice, InterestRate, ForeignInterestRate, TimeToMaturity, 0, Volatility, ref Result);
						break;
					case 6:
						ComputeRho(3, StockPrice, StrikePrice, InterestRate, ForeignInterestRate, TimeToMaturity, 0, Volatility, ref Result, ref SecondResult);
						break;
					case 7: //Implied Volatility from the call price
						i = 0;
						// Bisection between 0 and _maxVolatility assumes the price rises with
						// volatility. Example with bounds 0 and 2: the first trial is 1, and if
						// that price is above target the upper bound becomes 1 and the next trial
						// is 0.5. The search stops on width ≤ Precision, on cancel, or at
						// MaxIterations.
						do {
							TrialVol = (Hi + Lo) / 2;
							if (Math.Abs(CalcGBSCall(3, StockPrice, StrikePrice, InterestRate, ForeignInterestRate, TimeToMaturity, 0, TrialVol)) > CallPrice)
							{
								Hi = (Hi + Lo) / 2;
							}
							else
							{
								Lo = (Hi + Lo) / 2;
							}

							i += 1;
						} while (Hi - Lo > Precision && !EndThread && i < MaxIterations);
						TrialVol = (Hi + Lo) / 2;
						// A result smaller than Precision is reported as exactly 0.
						if (TrialVol < Precision)
						{
							TrialVol = 0;
						}
						Result = TrialVol;
						break;
					case 8: //Implied Volatility from the put price
						i = 0;
						do
						{
							TrialVol = (Hi + Lo) / 2;
							if (CalcGBSPut(3, StockPrice, StrikePrice, InterestRate, ForeignInterestRate, TimeToMaturity, 0, TrialVol) > PutPrice)
							{
								Hi = (Hi + Lo) / 2;
							}
							else
							{
								Lo = (Hi + Lo) / 2;
							}

							i += 1;
						} while (Hi - Lo > Precision && !EndThread && i < MaxIterations);
						TrialVol = (Hi + Lo) / 2;
						if (TrialVol < Precision)
						{
							TrialVol = 0;
						}
						Result = TrialVol;
						break;
						default:
						_errorNumber = 6010;
						Message = Message + " Invalid input parameter(s).";
						Result = -999;
						SecondResult = -999;
						break;
				}

			}
			// Done is raised for every type, including the default case, and any exception from a
			// handler is swallowed.
			objMessage = new DoneEventArgs(Message, _errorNumber);
			try {
				Done(this, objMessage);
			}
			catch {
			}
		}

		/// <summary>
		/// Swaps a value together with its paired index so the two stay aligned.
		/// </summary>
		private void Swap(ref double x, ref double y, ref long xi, ref long yi)
		{
			double temp = x;
			x = y;
			y = temp;

			long ti = xi;
			xi = yi;
			yi = ti;
		}

		/// <summary>
		/// Pushes magnitudes below 1e-8 out to ±1e-8 and keeps the sign. Zero becomes +1e-8, −1e-9
		/// becomes −1e-8, and larger values pass through unchanged.
		/// </summary>
		private double EnsureNonZero(double x)
		{
			const double eps = 0.00000001;

			if (x < 0) {
				if (x > -eps) {
					return -eps;
				} else {
					return x;
				}
			} else if (x < eps) {
				return eps;
			} else {
				return x;
			}
		}

		/// <summary>
		/// Checks run in order and the first failure throws, so a normal return is always 0. A zero
		/// interest rate is allowed, while the foreign rate must lie in 0..1.
		/// </summary>
		private int ErrorCheck(string Message, double StockPrice, double StrikePrice, double InterestRate, double TimeToMaturity, double Volatility, double ForeignInterestRate)
		{
			int retErr = 0;
			if (StockPrice <= 0)
			{
				retErr = 6010;
				throw new OptionsNETException(Message + " Stock Price must be greater than 0.");
			}
			if (StrikePrice <= 0)
			{
				retErr = 6010;
				throw new OptionsNETException(Message + " Exercise Price must be greater than 0.");
			}
			if (InterestRate < 0)
			{
				retErr = 6010;
				throw new OptionsNETException(Message + " Interest Rate must be greater than than 0.");
			}
			if (TimeToMaturity <= 0)
			{
				retErr = 6010;
				throw new OptionsNETException(Message + " Time To Maturity must be greater than than 0.");
			}
			if (Volatility <= 0)
			{
				retErr = 6010;
				throw new OptionsNETException(Message + " Volatility must be greater than than 0.");
			}
			if (ForeignInterestRate < 0)
			{
				retErr = 6010;
				throw new OptionsNETException(Message + "  Foreign Interest Rate cannot be less than 0.");
			}
			if (ForeignInterestRate > 1)
			{
				retErr = 6010;
				throw new OptionsNETException(Message + "  Foreign Interest Rate cannot be greater than 1.");
			}
			return retErr;
		}

		/// <summary>
		/// Vega is S·√TVol·φ(d1)·e^((b−r)T), using trading time under the root and calendar time in
		/// the carry factor. It is per unit of volatility.
		/// </summary>
		private void CalcFR84Vega(int ModelType, double Price, double Strike, double IntRate, double DaysToMat, double DaysPerYear, double TradingDaysToMat, double TradingDaysPerYear, double Div, double Volatility, ref double vega)
		{
			double CostOfCarry = 0;
			double d1 = 0;
			double d2 = 0;
			double T = DaysToMat / DaysPerYear;
			double TVol = TradingDaysToMat / TradingDaysPerYear;
			ComputeD1D2SplitTimes(ModelType, Price, Strike, IntRate, DaysToMat, DaysPerYear, TradingDaysToMat, TradingDaysPerYear, Div, Volatility, ref d1, ref d2, ref CostOfCarry);
			double CarryFactor = Math.Exp((CostOfCarry - IntRate) * T);
			vega = Price * Math.Sqrt(TVol) * Z_PDF(d1) * CarryFactor;
		}

		private int ExtraDataCheck(string Message, long nDataPoints, long MaxLags)
		{
			int retErr = 0;

			// A valid count returns 0. Otherwise code 3078 is stored and an exception is thrown.
			if (nDataPoints >= MaxLags)
			{
				return retErr;
			}
			else
			{
				retErr = 3078;
				_errorNumber = retErr;
				if (_errorNumber == 0) {
					Message = "No Error ";
				} else {
					Message = "";
				}

				throw new OptionsNETException(Message + " MaxLags must not be greater than the number of data points.");
			}
		}

		/// <summary>
		/// Waits in 5 ms slices for _doneEvent and pumps UI messages between waits. It exits when
		/// the event is set or the worker thread ends. DoEvents can run other handlers during the
		/// wait.
		/// </summary>
		private void WaitWithMessagePump()
		{
			if (_workerThread != null)
			{
				if (_workerThread.IsAlive)
				{
					while (_workerThread.IsAlive)
					{
						ManualResetEvent[] tmpResetEvent = { _doneEvent };
						if (WaitHandle.WaitAll(tmpResetEvent, 5, true))
						{
							break; //break if event raised
						}

						//otherwise check for events and stay in the busy wait loop
						Application.DoEvents();
					}
				}
			}
		}

		private double Z_PDF(double x)
		{
			// Standard normal density, where the constant is 1/√(2π), so φ(0) ≈ 0.3989.
			return 0.398942280401433 * Math.Exp(-x * x * 0.5);
		}

		private string GetFileVersion(System.Reflection.Assembly assembly)
		{
			Version version = assembly.GetName().Version;
			return (version.Major.ToString() + "." + version.Minor.ToString());
		}

		/// <summary>
		/// Accepts BinSteps from 1 to 5000 and FlagEurAm of 0 or 1. Anything else throws, so a
		/// normal return is always 0.
		/// </summary>
		private int ValidateBinoParam(string Message, int BinSteps, int FlagEurAm)
		{
			int retErr = 0;
			if (!(BinSteps > 0))
			{
				retErr = 6010;
				throw new OptionsNETException(Message + " BinSteps must be greater than than 0.");
			}
			if (BinSteps > 5000)
			{
				retErr = 6010;
				throw new OptionsNETException(Message + " BinSteps cannot be greater than 5000.");
			}
			if (FlagEurAm < 0 | FlagEurAm > 1)
			{
				retErr = 6010;
				throw new OptionsNETException(Message + " FlagEurAm must be set to either 0 or 1.");
			}
			return retErr;
		}
	}

}
