/*
 * Pricing and support routines for the partial OptionsNET component. The closed-form American call
 * (mAmericanCall, mBSAmericanCallApprox, mPhi), the critical stock price searches
 * (CalcBAWCriticalCall and CalcBAWCriticalPut) and the finite-difference Greeks (CalcMJDGamma,
 * CalcBAWRho) all reprice through generalized Black-Scholes or other pricing helpers.
 * SolveBinVolatilitySkew bisects volatility against lattice prices for each strike. The worker
 * helpers share state through fields such as _errorNumber, _lastErrorMessage and EndThread:
 * BeginWorker resets that state, a worker records failures in it, and StartAndWait runs the thread
 * and turns the error number into the caller's message.
 */
using System;

namespace OptionsNet
{
	public sealed partial class OptionsNET : System.ComponentModel.Component
	{
		#region Methods

		/// <summary>
		/// Estimates gamma with a central second difference after bumping the stock price 1% each
		/// way. For SPrice 100 this prices at 101, 100 and 99, and the divisor DeltaS is 1 * 1 = 1.
		/// </summary>
		private void CalcMJDGamma(double SPrice, double X, double r, double T, double v, double GammaJ, double JumpIntensity, ref double Gamma)
		{
			double BaseValue = CalcMJDCall(SPrice, X, r, T, v, GammaJ, JumpIntensity);
			double UpPrice = (1.0 + 0.01) * SPrice;
			double UpValue = CalcMJDCall(UpPrice, X, r, T, v, GammaJ, JumpIntensity);
			double DownPrice = (1.0 - 0.01) * SPrice;
			double DownValue = CalcMJDCall(DownPrice, X, r, T, v, GammaJ, JumpIntensity);
			// Both bump widths equal 0.01 * SPrice, so DeltaS is (0.01 * SPrice)^2, the squared
			// step of the central difference.
			double DeltaS = (UpPrice - SPrice) * (SPrice - DownPrice);
			Gamma = (UpValue - 2 * BaseValue + DownValue)
				/ DeltaS;
		}

		/// <summary>
		/// European call under the generalized Black-Scholes form. ComputeD1D2 fills d1, d2 and the
		/// carry rate for the given ModelType, and the spot term is discounted at exp((carry - r) *
		/// T).
		/// </summary>
		private double CalcGBSCall(int ModelType, double SPrice, double X, double r, double ForeignRate,
			double T, double Yield, double v)
		{
			double CarryRate = 0;
			double d1 = 0;
			double d2 = 0;
			double Nd1 = 0;
			double Nd2 = 0;
			ComputeD1D2(ModelType, SPrice, X, r, ForeignRate,
				T, Yield, v, ref d1, ref d2, ref CarryRate);
			Nd1 = CumNorm(d1);
			Nd2 = CumNorm(d2);
			return SPrice * Math.Exp((CarryRate - r) * T)
				* Nd1 - X * Math.Exp(-r * T) * Nd2;
		}

		/// <summary>
		/// Validates pricing inputs in a fixed order, so only the first failing check is reported,
		/// with Message prefixed to the text. Any failure throws, so the method returns 0 only when
		/// every check passes. Dividend must lie within [0, 1] and volatility may be zero.
		/// </summary>
		private int CheckInputs(string Message, double SPrice, double X, double r,
			double T, double v, double Dividend)
		{
			int ErrorCode = 0;
			if (SPrice <= 0)
			{
				ErrorCode = 6010;
				throw new OptionsNETException(Message
					+ @" Stock Price must be greater than 0.");
			}
			if (X <= 0)
			{
				ErrorCode = 6010;
				throw new OptionsNETException(Message
					+ @" Exercise Price must be greater than 0.");
			}
			if (r < 0)
			{
				ErrorCode = 6010;
				throw new OptionsNETException(Message
					+ @" Interest Rate must be greater than 0.");
			}
			if (T <= 0)
			{
				ErrorCode = 6010;
				throw new OptionsNETException(Message
					+ @" Time To Maturity must be greater than 0.");
			}
			if (v < 0)
			{
				ErrorCode = 6010;
				throw new OptionsNETException(Message
					+ @" Volatility must be greater than or equal to 0.");
			}
			if (Dividend < 0)
			{
				ErrorCode = 6010;
				throw new OptionsNETException(Message
					+ @" Dividend Rate cannot be less than 0.");
			}
			if (Dividend > 1)
			{
				ErrorCode = 6010;
				throw new OptionsNETException(Message
					+ @" Dividend Rate cannot be greater than 1.");
			}
			return ErrorCode;
		}

		private double mPhi(double SPrice, double T, double Gamma, double H, double I,
			double r, double b, double v)
		{
			double vSquare = v * v;
			double Lambda = (-r + Gamma * b + 0.5 * Gamma * (Gamma - 1) * vSquare) * T;
			double d = -(Math.Log(SPrice / H) + (b + (Gamma - 0.5) * vSquare) * T) / (v * Math.Sqrt(T));
			double Kappa = 2 * b / vSquare + (2 * Gamma - 1);
			return Math.Exp(Lambda) * Math.Pow(SPrice, Gamma)
				* (CumNorm(d) - Math.Pow(I / SPrice, Kappa)
				* CumNorm(d - 2 * Math.Log(I / SPrice) / (v * Math.Sqrt(T))));
		}

		/// <summary>
		/// Starts _workerThread and blocks until it finishes. In blocking mode it pumps messages
		/// while it waits; otherwise it joins the thread. EndThread is cleared after the wait so a
		/// cancel request does not carry over into the next run.
		/// </summary>
		private void StartAndWait(ref string Message)
		{
			this._workerThread.Start();
			if (this._blockingMode)
			{
				this.WaitWithMessagePump();
			}
			else
			{
				this._workerThread.Join();
			}
			if (this.EndThread) this.EndThread = false;
			// Error code 0 replaces Message with "No Error". Any other code appends the stored
			// message.
			if (this._errorNumber == 0)
			{
				Message = @"No Error";
			}
			else
			{
				Message = Message + this._lastErrorMessage;
			}
		}

		/// <summary>
		/// Bivariate normal cumulative probability. The base case (X, Y and Rho all at or below
		/// zero) is a 5-by-5 weighted double sum over the Weight and Node tables. Every other sign
		/// pattern is reduced to that case by the reflection identities below, or split into two
		/// calls with Y = 0.
		/// </summary>
		private double CumBivariateNormal(double X, double Y, double Rho)
		{
			var Weight = new double[5];
			var Node = new double[5];
			double Pi = 3.141592653589793;
			double Result = 0;
			Weight[0] = 0.24840615;
			Weight[1] = 0.39233107;
			Weight[2] = 0.21141819;
			Weight[3] = 0.03324666;
			Weight[4] = 0.00082485334;
			Node[0] = 0.10024215;
			Node[1] = 0.48281397;
			Node[2] = 1.0609498;
			Node[3] = 1.7797294;
			Node[4] = 2.6697604;
			double OneMinusRhoSquare = 1 - Rho * Rho, Scale = Math.Sqrt(2 * OneMinusRhoSquare);
			// InverseRoot is used only in the X * Y * Rho > 0 branch, where it rescales the two
			// split correlations.
			double ScaledX = X / Scale, ScaledY = Y / Scale, InverseRoot = 1 / Math.Sqrt(X * X - 2 * Rho * X * Y + Y * Y);
			if ((X <= 0) && (Y <= 0) && (Rho <= 0))
			{
				double Sum = 0;
				for (int I = 0; I < 5; I++)
					for (int J = 0; J < 5; J++)
						Sum = Sum + Weight[I] * Weight[J] * Math.Exp(ScaledX * (2 * Node[I] - ScaledX) + ScaledY * (2 * Node[J] - ScaledY) + 2 * Rho * (Node[I] - ScaledX) * (Node[J] - ScaledY));
				return Sum * Math.Sqrt(OneMinusRhoSquare) / Pi;
			}
			if ((X <= 0) && (Y >= 0) && (Rho >= 0))
				return CumNorm(X)
					- CumBivariateNormal(X, -Y, -Rho);
			if ((X >= 0) && (Y <= 0) && (Rho >= 0))
				return CumNorm(Y) - CumBivariateNormal(-X, Y, -Rho);
			if ((X >= 0) && (Y >= 0) && (Rho <= 0))
				return CumNorm(X)
					+ CumNorm(Y) - 1 + CumBivariateNormal(-X, -Y, Rho);
			// Reached when none of the four sign patterns matched, for example X and Y both
			// positive with Rho positive. Each half is then evaluated with its second limit at
			// zero. If the product is not positive, Result stays 0.
			if (X * Y * Rho > 0)
			{
				double Rho1 = (Rho * X - Y) * Sign(X) * InverseRoot;
				double Rho2 = (Rho * Y - X) * Sign(Y) * InverseRoot;
				double SignTerm = 0.25 * (1 - Sign(X) * Sign(Y));
				Result = CumBivariateNormal(X, 0, Rho1) + CumBivariateNormal(Y, 0, Rho2)
					- SignTerm;
			}
			return Result;
		}

		/// <summary>
		/// Finds one volatility per strike by bisection and stores the call and put answers in
		/// CallVolatilities and PutVolatilities, indexed by strike. The upper bound starts
		/// from a field and the lower bound from zero.
		/// </summary>
		private void SolveBinVolatilitySkew(double[,] CallTree, double[,] PutTree, double[,] WorkTree, double SPrice, double[] X,
			double r, double T, double Yield, int ModelType, double ForeignRate, int StepCount, int Steps,
			int ExerciseStyle, double[] CallPrices, double[] PutPrices, int MaxIter, double[] CallVolatilities, double[] PutVolatilities,
			int iDoPut, long StrikeCount)
		{
			// Volatility's initial value is overwritten on the first bisection step. The three
			// trees are reused as workspace by every ComputeLatticePrices call.
			int Iterations = 0;
			double CallPrice = 0;
			double PutPrice = 0;
			double Volatility = 0.00001;
			// X, CallPrices and CallVolatilities are read or written at every Index below
			// StrikeCount, as are PutPrices and PutVolatilities when iDoPut is 1, so those arrays
			// need at least StrikeCount entries.
			for (int Index = 0; Index < StrikeCount; Index++)
			{
				double Upper = this._maxVolatility;
				double Lower = 0;
				Iterations = 0;
				do
				{
					Volatility = (Upper + Lower) / 2;
					ComputeLatticePrices(CallTree, PutTree, WorkTree, SPrice, X[Index], r, T, Volatility, Yield, ModelType,
						ForeignRate, StepCount, Steps, ExerciseStyle, ref CallPrice, ref PutPrice);
					// When the absolute output is still above that strike's CallPrices, the trial is
					// treated as too high and becomes the new upper bound. Otherwise it becomes
					// the new lower bound.
					if (System.Math.Abs(CallPrice) > CallPrices[Index]) Upper = (Upper + Lower) / 2;
					else Lower = (Upper + Lower) / 2;
					Iterations++;
				} while (Upper - Lower > Precision && !this.EndThread
					&& Iterations < MaxIter);
				CallVolatilities[Index] = (Upper + Lower) / 2;
				// Answers within Precision of zero are snapped to exactly 0.
				if (CallVolatilities[Index] < Precision) CallVolatilities[Index] = 0;
				// The put search runs only when iDoPut is 1. It repeats the call bisection but
				// tests PutPrice against PutPrices.
				if (iDoPut == 1)
				{
					Upper = this._maxVolatility;
					Lower = 0;
					Iterations = 0;
					do
					{
						Volatility = (Upper + Lower) / 2;
						ComputeLatticePrices(CallTree, PutTree, WorkTree, SPrice, X[Index], r, T, Volatility, Yield, ModelType,
							ForeignRate, StepCount, Steps, ExerciseStyle, ref CallPrice, ref PutPrice);
						if (System.Math.Abs(PutPrice) > PutPrices[Index])
							Upper = (Upper + Lower) / 2;
						else Lower = (Upper + Lower) / 2;
						Iterations++;
					} while (Upper - Lower > Precision && !this.EndThread
						&& Iterations < MaxIter);
					PutVolatilities[Index] = (Upper + Lower) / 2;
					if (PutVolatilities[Index] < Precision) PutVolatilities[Index] = 0;
				}
			}
		}

		/// <summary>
		/// Does nothing unless thread mode is on. Otherwise it acquires _mutex, which this method
		/// does not release, marks the thread as started and busy, and clears the cancel flag and
		/// error number before the work begins.
		/// </summary>
		private void BeginWorker()
		{
			if (this.m_ThreadMode)
			{
				this._mutex.WaitOne();
				this._threadStarted = true;
				this._endThread = false;
				this._threadBusy = true;
				this._errorNumber = 0;
			}
		}

		/// <summary>
		/// Solves for the critical stock price Si at which immediate put exercise (X - Si) equals
		/// the European put plus the early-exercise term. su is the boundary for infinite maturity
		/// from the negative root q1u, and h1 blends it with X to form the starting guess.
		/// </summary>
		private double CalcBAWCriticalPut(double X, double T, double r, double Yield, int ModelType,
			double ForeignRate, double v, double b)
		{
			double vSquare = v * v;
			double N = 2 * b / vSquare;
			double M = 2 * r / vSquare;
			double NMinusOne = N - 1;
			double NMinusOneSquare = NMinusOne * NMinusOne;
			double q1u = 0.5 * (-NMinusOne - Math.Sqrt(NMinusOneSquare + 4 * M));
			double su = X / (1 - 1 / q1u);
			double h1 = (b * T - 2 * v * Math.Sqrt(T)) * X / (X - su);
			double Si = su + (X - su) * Math.Exp(h1);
			double K = 2 * r / (vSquare * (1 - Math.Exp(-r * T)));
			double d1 = (Math.Log(Si / X) + (b + vSquare / 2) * T) / (v * Math.Sqrt(T));
			double Q1 = 0.5 * (-NMinusOne - Math.Sqrt(NMinusOneSquare + 4 * K));
			double LHS = X - Si;
			double RHS = CalcGBSPut(ModelType, Si, X, r, ForeignRate, T, Yield, v)
				- (1 - Math.Exp((b - r) * T) * CumNorm(-d1)) * Si / Q1;
			// bi is the slope of RHS with respect to Si; it makes each update below a Newton step
			// on LHS - RHS.
			double bi = -Math.Exp((b - r) * T) * CumNorm(-d1) * (1 - 1 / Q1)
				- (1 + Math.Exp((b - r) * T) * Z_PDF(-d1) / (v * Math.Sqrt(T))) / Q1;
			// Convergence is measured relative to the strike. The loop has no iteration cap and
			// ends only when the mismatch is within Precision.
			while (Math.Abs(LHS - RHS) / X > Precision)
			{
				Si = (X - RHS + bi * Si) / (1 + bi);
				d1 = (Math.Log(Si / X) + (b + vSquare / 2) * T) / (v * Math.Sqrt(T));
				LHS = X - Si;
				RHS = CalcGBSPut(ModelType, Si, X, r, ForeignRate, T, Yield, v)
					- (1 - Math.Exp((b - r) * T) * CumNorm(-d1)) * Si / Q1;
				bi = -Math.Exp((b - r) * T) * CumNorm(-d1) * (1 - 1 / Q1)
					- (1 + Math.Exp((b - r) * T) * Z_PDF(-d1) / (v * Math.Sqrt(T))) / Q1;
			}
			return Si;
		}

		/// <summary>
		/// Call counterpart of CalcBAWCriticalPut. It uses the positive root q2u in place of
		/// q1u and the mirrored update for Si.
		/// </summary>
		private double CalcBAWCriticalCall(double X, double T, double r, double Yield, int ModelType,
			double ForeignRate, double v, double b)
		{
			double vSquare = v * v;
			double N = 2 * b / vSquare;
			double NMinusOne = N - 1;
			double NMinusOneSquare = NMinusOne * NMinusOne;
			double M = 2 * r / vSquare;
			// q2u is the positive root, so su lies above X, and h2 pulls the initial guess Si
			// between X and su.
			double q2u = 0.5 * (-NMinusOne + Math.Sqrt(NMinusOneSquare + 4 * M));
			double su = X / (1 - 1 / q2u);
			double h2 = -(b * T + 2 * v * Math.Sqrt(T)) * X / (su - X);
			double Si = X + (su - X) * (1 - Math.Exp(h2));
			double K = 2 * r / (vSquare * (1 - Math.Exp(-r * T)));
			double d1 = (Math.Log(Si / X) + (b + vSquare / 2) * T) / (v * Math.Sqrt(T));
			double Q2 = 0.5 * (-NMinusOne + Math.Sqrt(NMinusOneSquare + 4 * K));
			double LHS = Si - X;
			double RHS = CalcGBSCall(ModelType, Si, X, r, ForeignRate, T, Yield, v)
				+ (1 - Math.Exp((b - r) * T) * CumNorm(d1)) * Si / Q2;
			double bi = Math.Exp((b - r) * T) * CumNorm(d1) * (1 - 1 / Q2)
				+ (1 - Math.Exp((b - r) * T) * Z_PDF(d1) / (v * Math.Sqrt(T))) / Q2;
			// Same stopping rule as the put version: the mismatch relative to X must fall within
			// Precision, with no iteration cap.
			while (Math.Abs(LHS - RHS) / X > Precision)
			{
				Si = (X + RHS - bi * Si) / (1 - bi);
				d1 = (Math.Log(Si / X) + (b + vSquare / 2) * T) / (v * Math.Sqrt(T));
				LHS = Si - X;
				RHS = CalcGBSCall(ModelType, Si, X, r, ForeignRate, T, Yield, v)
					+ (1 - Math.Exp((b - r) * T) * CumNorm(d1)) * Si / Q2;
				bi = Math.Exp((b - r) * T) * CumNorm(d1) * (1 - 1 / Q2)
					+ (1 - Math.Exp((b - r) * T) * Z_PDF(d1) / (v * Math.Sqrt(T))) / Q2;
			}
			return Si;
		}

		/// <summary>
		/// A Delimiter equal to MaxDelimiter passes. Only a larger value sets error 3072 and throws.
		/// </summary>
		private int CheckSaveDelimiter(string Message, string FileName, int Delimiter, int MaxDelimiter)
		{
			int ErrorCode = 0;
			if (Delimiter <= MaxDelimiter)
			{
				return ErrorCode;
			}
			ErrorCode = 3072;
			// _errorNumber is set before the throw, so code that reads it after catching the
			// exception sees 3072.
			this._errorNumber = ErrorCode;
			if (this._errorNumber == 0)
			{
				Message = @"No Error ";
			}
			else
			{
				Message = "";
			}
			throw new OptionsNETException(Message
				+ @" Invalid delimiter value used to read file: " + FileName + ".");
		}

		/// <summary>
		/// When the carry rate b is at least r, the American call is priced with CalcGBSCall.
		/// Otherwise the closed-form approximation is used.
		/// </summary>
		private double mAmericanCall(double SPrice, double X, double r, double T, double Yield,
			int ModelType, double ForeignRate, double v, double b)
		{
			if (b >= r)
				return CalcGBSCall(ModelType, SPrice, X, r, ForeignRate, T, Yield, v);
			return mBSAmericanCallApprox(SPrice, X, r, T, Yield, v, b);
		}

		private double CalcBJECall(double SPrice, double X, double r, double T, double Yield,
			int ModelType, double ForeignRate, double v)
		{
			// The carry rate b comes from CostOfCarry for the model type, and that choice decides
			// whether mAmericanCall uses the European price or the approximation.
			double b = CostOfCarry(ModelType, r, Yield, ForeignRate);
			return mAmericanCall(SPrice, X, r, T, Yield, ModelType, ForeignRate, v, b);
		}

		/// <summary>
		/// ZenrilinUserException must be caught before Exception so it maps to 9000 rather than 7001.
		/// </summary>
		private void CountDelimitedVectorWorker()
		{
			// Failures are stored in _errorNumber and _lastErrorMessage instead of being rethrown,
			// so EndWorker is reached on every path and StartAndWait later reports the stored
			// message.
			BeginWorker();
			try
			{
				this._itemCount = CountDelimitedItems(this._fileName, this._delimiter);
			}
			catch (ZenrilinUserException)
			{
				this._errorNumber = 9000;
				this._lastErrorMessage = UserInterruptedText;
			}
			catch (Exception)
			{
				this._errorNumber = 7001;
				this._lastErrorMessage = UnknownErrorText;
			}
			this.EndWorker();
		}

		private double mBSAmericanCallApprox(double SPrice, double X, double r, double T, double Yield,
			double v, double b)
		{
			double B0;
			double vSquare = v * v;
			double CarryRatio = b / vSquare;
			double HalfTerm = 0.5 - CarryRatio;
			double Beta = HalfTerm + Math.Sqrt(HalfTerm * HalfTerm + 2 * r / vSquare);
			// BInfinity is the exercise boundary for infinite maturity. Beta is above 1 when r is
			// positive, so BInfinity lies above X.
			double BInfinity = Beta / (Beta - 1) * X;
			// With r at zero the formula r / (r - b) * X is not evaluated; it would be 0/0 when b
			// is also 0.
			if (r == 0)
				B0 = X;
			else
				B0 = Math.Max(X, r / (r - b) * X);
			double ht = -(b * T + 2 * v * Math.Sqrt(T)) * B0 / (BInfinity - B0);
			double I = B0 + (BInfinity - B0) * (1 - Math.Exp(ht));
			// Alpha makes Alpha * I^Beta equal I - X, so the value matches intrinsic value at the
			// boundary.
			double Alpha = (I - X) * Math.Pow(I, -Beta);
			if (SPrice >= I)
				return SPrice - X;
			return Alpha * Math.Pow(SPrice, Beta)
				- Alpha * mPhi(SPrice, T, Beta, I, I, r, b, v)
				+ mPhi(SPrice, T, 1, I, I, r, b, v)
				- mPhi(SPrice, T, 1, X, I, r, b, v)
				- X * mPhi(SPrice, T, 0, I, I, r, b, v)
				+ X * mPhi(SPrice, T, 0, X, I, r, b, v);
		}

		/// <summary>
		/// Truncates toward zero, so -2.7 gives -2 and 2.7 gives 2.
		/// </summary>
		private double mFix(double Number)
		{
			if (Number < 0)
				return -Math.Floor(-Number);
			return Math.Floor(Number);
		}

		/// <summary>
		/// Rho for each option type is the average of the two one-sided slopes from rate bumps of
		/// +1% and -1%. For r = 0.05 the bumped rates are 0.0505 and 0.0495, so the divisors are
		/// -0.0005 and 0.0005.
		/// </summary>
		private void CalcBAWRho(double SPrice, double X, double r, double T, double Yield, int ModelType,
			double ForeignRate, double v, ref double CallRho, ref double PutRho)
		{
			double MinRate = 1e-12;
			// Raising r to 1e-12 keeps the bumps from collapsing onto r, which would make both
			// divisors zero.
			if (r < MinRate) r = MinRate;
			double BaseValue = CalcBAWCall(SPrice, X, r, T, Yield, ModelType, ForeignRate, v);
			double NewRate = 1.01 * r;
			double NewValue = CalcBAWCall(SPrice, X, NewRate, T, Yield, ModelType, ForeignRate, v);
			double UpSlope = (BaseValue - NewValue) / (r - NewRate);
			NewRate = 0.99 * r;
			NewValue = CalcBAWCall(SPrice, X, NewRate, T, Yield, ModelType, ForeignRate, v);
			double DownSlope = (BaseValue - NewValue) / (r - NewRate);
			CallRho = (UpSlope + DownSlope) / 2;
			BaseValue = CalcBAWPut(SPrice, X, r, T, Yield, ModelType, ForeignRate, v);
			NewRate = 1.01 * r;
			NewValue = CalcBAWPut(SPrice, X, NewRate, T, Yield, ModelType, ForeignRate, v);
			UpSlope = (BaseValue - NewValue) / (r - NewRate);
			NewRate = 0.99 * r;
			NewValue = CalcBAWPut(SPrice, X, NewRate, T, Yield, ModelType, ForeignRate, v);
			DownSlope = (BaseValue - NewValue) / (r - NewRate);
			PutRho = (UpSlope + DownSlope) / 2;
		}
		#endregion
	}
}
