/*
 * Prices options and computes their sensitivities with the Barone-Adesi-Whaley call approximation
 * and the generalized Black-Scholes formulas, and runs matrix and file routines as background
 * workers. BAWCore and MJDCore are the two dispatchers: they validate inputs, compute a result for
 * a method code from 0 to 8, and report through the Done event. Codes 0 to 6 give prices and
 * Greeks, and codes 7 and 8 find an implied volatility by bisection. Each worker method calls
 * BeginWorker, runs one routine, and turns exceptions into values in _errorNumber and
 * _lastErrorMessage before calling EndWorker. The bisection loops stop early when EndThread is
 * set, and row copies poll CheckInterrupt.
 */
using System;
using System.IO;
using System.Threading;

namespace OptionsNet {
	public sealed partial class OptionsNET : System.ComponentModel.Component {
		/// <summary>
		/// Worker entry. A ZenrilinUserException maps to 9000 and any other failure to 7001.
		/// Whatever the outcome, the mutex is released afterwards.
		/// </summary>
		private void SortMatrixWorker() {
			BeginWorker();
			try {
				// The data, sorted and rank matrices are passed by reference, so RankData can
				// replace any of the three fields.
				RankData(ref _dataMatrix, ref _sortedMatrix, ref _rankMatrix, _sortOrder);
			}
			catch (ZenrilinUserException) {
				_errorNumber = 9000;
				_lastErrorMessage = OptionsNET.UserInterruptedText;
			}
			catch {
				_errorNumber = 7001;
				_lastErrorMessage = OptionsNET.UnknownErrorText;
			}
			EndWorker();
		}
		/// <summary>
		/// Only in thread mode does this clear the busy flag and release _mutex. The flag is
		/// cleared before the release, so a thread that next acquires the mutex sees the worker as
		/// idle.
		/// </summary>
		private void EndWorker() {
			if (m_ThreadMode) {
				_threadBusy = false;
				_mutex.ReleaseMutex();
			}
		}
		/// <summary>
		/// Call delta is e^((b-r)T)·N(d1) and put delta is the same factor times N(d1)-1. For
		/// example, with b equal to r the factor is 1, so N(d1)=0.6 gives a call delta of 0.6 and a
		/// put delta of -0.4.
		/// </summary>
		private void CalcGBSDelta(int modelType, double spot, double strike, double rate, double foreignRate, double time, double dividendYield, double volatility, ref double callDelta, ref double putDelta) {
			double carry = 0;
			double d1 = 0;
			double d2 = 0;
			double nd1 = 0;
			double epsilon = 1e-012;
			// σ√T is a divisor inside ComputeD1D2, so a volatility within 1e-12 of zero returns
			// the sentinel -999 for both deltas instead.
			if (Math.Abs(volatility) < epsilon) {
				callDelta = -999.0;
				putDelta = -999.0;
				return;
			}
			ComputeD1D2(modelType, spot, strike, rate, foreignRate, time, dividendYield, volatility, ref d1, ref d2, ref carry);
			nd1 = CumNorm(d1);
			callDelta = Math.Exp((carry - rate) * time) * nd1;
			putDelta = Math.Exp((carry - rate) * time) * (nd1 - 1);
		}
		/// <summary>
		/// This uses the same delta formulas as CalcGBSDelta, but d1 comes from the split-time
		/// routine. The carry discount uses only days/daysPerYear, so the second day count affects
		/// only d1. No near-zero volatility guard is applied here.
		/// </summary>
		private void CalcFR84Delta(int modelType, double spot, double strike, double rate, double days, double daysPerYear, double secondDays, double secondDaysPerYear, double dividendYield, double volatility, ref double callDelta, ref double putDelta) {
			double carry = 0;
			double d1 = 0;
			double d2 = 0;
			double time = days / daysPerYear;
			ComputeD1D2SplitTimes(modelType, spot, strike, rate, days, daysPerYear, secondDays, secondDaysPerYear, dividendYield, volatility, ref d1, ref d2, ref carry);
			double nd1 = CumNorm(d1);
			double carryDiscount = Math.Exp((carry - rate) * time);
			callDelta = carryDiscount * nd1;
			putDelta = carryDiscount * (nd1 - 1);
		}
		/// <summary>
		/// The put is K·e^(-rT)·N(-d2) − S·e^((b-r)T)·N(-d1), with T taken from the first day
		/// count.
		/// </summary>
		private double CalcFR84Put(int modelType, double spot, double strike, double rate, double days, double daysPerYear, double secondDays, double secondDaysPerYear, double dividendYield, double volatility) {
			double carry = 0;
			double d1 = 0;
			double d2 = 0;
			double time = days / daysPerYear;
			ComputeD1D2SplitTimes(modelType, spot, strike, rate, days, daysPerYear, secondDays, secondDaysPerYear, dividendYield, volatility, ref d1, ref d2, ref carry);
			double nMinusD1 = CumNorm(-d1);
			double nMinusD2 = CumNorm(-d2);
			return strike * Math.Exp(-rate * time) * nMinusD2 - spot * Math.Exp((carry - rate) * time) * nMinusD1;
		}
		/// <summary>
		/// Returns 0 when the rows are consistent; otherwise it sets _errorNumber to 3071 and
		/// throws. The incoming message is overwritten, and because _errorNumber was just set to a
		/// nonzero value, the thrown text begins with an empty prefix.
		/// </summary>
		private int CheckRowsConsistent(string message, string fileName, bool rowsConsistent) {
			int errorCode = 0;
			if (rowsConsistent) {
				return errorCode;
			}
			errorCode = 3071;
			_errorNumber = errorCode;
			if (_errorNumber == 0) {
				message = "No Error ";
			}
			else {
				message = "";
			}
			throw new OptionsNETException(message + " Rows are not all the same size in file: " + fileName + ".");
		}
		private void BLImpliedVolatilitySkewThd() {
			BeginWorker();
			// The error number is reset before solving, so a leftover code from an earlier call
			// cannot be reported. A failure here maps to 6016 rather than 7001.
			_errorNumber = 0;
			try {
				SolveBLVolatilitySkew(_stockPrice, ref _exercisePrices, _interestRate, _timeToMaturity, 0.0, _callValues, _putValues, _maxIter, _callVolatilities, _putVolatilities, _itemCount);
			}
			catch (ZenrilinUserException) {
				_errorNumber = 9000;
				_lastErrorMessage = OptionsNET.UserInterruptedText;
			}
			catch {
				_errorNumber = 6016;
				_lastErrorMessage = OptionsNET.SkewErrorText;
			}
			EndWorker();
		}
		/// <summary>
		/// When carry b is at least r, the European GBS value is returned. Otherwise a critical
		/// spot S* is found and the early-exercise premium A2·(S/S*)^q2 is added below S*, while at
		/// or above S* the value is intrinsic S−K. For example, r=0.1, b=0.05, σ=0.2 and T=1 give
		/// N−1=1.5 and K≈52.54, so q2≈0.5·(−1.5+√212.4)≈6.54.
		/// </summary>
		private double CalcBAWCall(double spot, double strike, double rate, double time, double dividendYield, int modelType, double foreignRate, double volatility) {
			double carry = CostOfCarry(modelType, rate, dividendYield, foreignRate);
			var variance = volatility * volatility;
			if (carry >= rate) {
				return CalcGBSCall(modelType, spot, strike, rate, foreignRate, time, dividendYield, volatility);
			}
			double criticalPrice = CalcBAWCriticalCall(strike, time, rate, dividendYield, modelType, foreignRate, volatility, carry);
			double carryRatio = 2.0 * carry / variance;
			double nMinusOne = carryRatio - 1;
			double nMinusOneSquared = nMinusOne * nMinusOne;
			// The kFactor divides by 1−e^(−rT), which is zero when r is zero; BAWCore passes the
			// rate through EnsureNonZero before calling here.
			double kFactor = 2.0 * rate / (variance * (1.0 - Math.Exp(-rate * time)));
			double d1 = (Math.Log(criticalPrice / strike) + (carry + variance / 2) * time) / (volatility * Math.Sqrt(time));
			double q2 = 0.5 * (-nMinusOne + Math.Sqrt(nMinusOneSquared + 4.0 * kFactor));
			double a2 = criticalPrice / q2 * (1.0 - Math.Exp((carry - rate) * time) * CumNorm(d1));
			if (spot < criticalPrice) {
				return CalcGBSCall(modelType, spot, strike, rate, foreignRate, time, dividendYield, volatility) + a2 * Math.Pow(spot / criticalPrice, q2);
			}
			return spot - strike;
		}
		/// <summary>
		/// Counts lines that are non-blank after trimming and do not start with '%'. The first loop
		/// stops at the first such line and counts it, and the second counts the rest. For example,
		/// the lines "%hdr", "", "1,2" and " 3,4 " give 2, and an empty file gives 0.
		/// </summary>
		private int CountDataLines(string path) {
			StreamReader reader = null;
			string line;
			string trimmed;
			bool done = false;
			Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			reader = new StreamReader(stream);
			int count = 0;
			while (!done) {
				line = reader.ReadLine();
				if (line == null) {
					done = true;
				}
				else {
					trimmed = line.Trim();
					if (trimmed != null) {
						if (trimmed.CompareTo("") != 0 && trimmed.Substring(0, 1).CompareTo("%") != 0) {
							count++;
							done = true;
						}
					}
				}
			}
			while ((line = reader.ReadLine()) != null) {
				trimmed = line.Trim();
				if (trimmed != null) {
					if (trimmed.CompareTo("") != 0 && trimmed.Substring(0, 1).CompareTo("%") != 0) {
						count++;
					}
				}
			}
			reader.Close();
			return count;
		}
		/// <summary>
		/// Sets the first rows×columns cells to zero. Indices past the array's bounds throw
		/// IndexOutOfRangeException, so the caller must pass sizes no larger than the matrix.
		/// </summary>
		private void ZeroMatrix(ref double[,] matrix, long rows, long columns) {
			var column = 0L;
			long row;
			for (row = 0; row < rows; row++) {
				column = 0L;
				while (column < columns) {
					matrix[row, column] = 0;
					column++;
				}
			}
		}
		/// <summary>
		/// Method codes are 0 for call, 1 for put, 2 for delta, 3 for theta, 4 for gamma, 5 for
		/// vega, 6 for rho, and 7 and 8 for call and put implied volatility. Both results start at
		/// -999, so invalid input or an unknown code leaves that sentinel in place. Done is raised
		/// in every case, and only its message and error number distinguish success.
		/// </summary>
		private void BAWCore(int method, string message, double spot, double strike, double rate, double time, double volatility, double dividendYield, int modelType, double foreignRate, double targetCallPrice, double targetPutPrice, int maxIterations, ref double result, ref double secondResult) {
			DoneEventArgs args;
			double upper = _maxVolatility;
			double lower = 0.0;
			result = -999.0;
			secondResult = -999.0;
			_errorNumber = CheckModelInputs(message, spot, strike, rate, time, volatility, dividendYield, modelType, foreignRate);
			if (_errorNumber != 0) {
				message += " Invalid input parameter(s).";
			}
			// The rate is adjusted before dispatch because CalcBAWCall divides by 1−e^(−rT).
			rate = EnsureNonZero(rate);
			if (_errorNumber == 0) {
				message = OptionsNET.NoErrorText;
				int iterations;
				switch (method) {
				case 0:
					result = CalcBAWCall(spot, strike, rate, time, dividendYield, modelType, foreignRate, volatility);
					break;
					
				case 1:
					result = CalcBAWPut(spot, strike, rate, time, dividendYield, modelType, foreignRate, volatility);
					break;
					
				case 2:
					CalcBAWDelta(spot, strike, rate, time, dividendYield, modelType, foreignRate, volatility, ref result, ref secondResult);
					break;
					
				case 3:
					CalcBAWTheta(spot, strike, rate, time, dividendYield, modelType, foreignRate, volatility, ref result, ref secondResult);
					break;
					
				case 4:
					CalcBAWGamma(spot, strike, rate, time, dividendYield, modelType, foreignRate, volatility, ref result);
					break;
					
				case 5:
					CalcBAWVega(spot, strike, rate, time, dividendYield, modelType, foreignRate, volatility, ref result);
					break;
					
				case 6:
					CalcBAWRho(spot, strike, rate, time, dividendYield, modelType, foreignRate, volatility, ref result, ref secondResult);
					break;
					
				// Bisection runs on [0, _maxVolatility]: a model price above the target means the
				// trial volatility is too high, so the upper bound drops to the midpoint. For
				// example, bounds 0 and 2 try 1 first, then 0.5 or 1.5.
				case 7:
					iterations = 0;
					do {
						volatility = (upper + lower) / 2.0;
						if (Math.Abs(CalcBAWCall(spot, strike, rate, time, dividendYield, modelType, foreignRate, volatility)) > targetCallPrice) {
							upper = (upper + lower) / 2.0;
						}
						else {
							lower = (upper + lower) / 2.0;
						}
						iterations++;
					} while (upper - lower > Precision && volatility > 0.005 && !EndThread && iterations < maxIterations);
					volatility = (upper + lower) / 2.0;
					if (volatility < Precision) {
						volatility = 0.0;
					}
					result = volatility;
					break;
					
				case 8:
					iterations = 0;
					do {
						volatility = (upper + lower) / 2.0;
						if (CalcBAWPut(spot, strike, rate, time, dividendYield, modelType, foreignRate, volatility) > targetPutPrice) {
							upper = (upper + lower) / 2.0;
						}
						else {
							lower = (upper + lower) / 2.0;
						}
						iterations++;
					} while (upper - lower > Precision && volatility > 0.005 && !EndThread && iterations < maxIterations);
					volatility = (upper + lower) / 2.0;
					if (volatility < Precision) {
						volatility = 0.0;
					}
					result = volatility;
					break;
					
				default:
					_errorNumber = 6010;
					message += " Invalid input parameter(s).";
					result = -999.0;
					secondResult = -999.0;
					break;
				}
			}
			args = new DoneEventArgs(message, _errorNumber);
			try {
				// The empty catch keeps a throwing handler, or an unsubscribed Done raising
				// NullReferenceException, from escaping to the caller.
				Done(this, args);
			}
			catch {
			}
		}
		/// <summary>
		/// Creates the mutex unowned, so the first BeginWorker can acquire it.
		/// </summary>
		private void InitWorker() {
			_threadStarted = false;
			_mutex = new Mutex(false);
		}
		/// <summary>
		/// This works like BAWCore, but inputs are checked with a zero dividend. A gammaJ above 1
		/// sets 6013 and throws before Done is raised, so callers see an exception rather than an
		/// event for that case.
		/// </summary>
		private void MJDCore(int method, string message, double spot, double strike, double rate, double time, double volatility, double gammaJ, double jumpIntensity, double targetCallPrice, double targetPutPrice, int maxIterations, ref double result, ref double secondResult) {
			DoneEventArgs args;
			double upper = _maxVolatility;
			double lower = 0.0;
			result = -999.0;
			secondResult = -999.0;
			double noDividend = 0;
			_errorNumber = CheckInputs(message, spot, strike, rate, time, volatility, noDividend);
			if (gammaJ > 1) {
				_errorNumber = 6013;
				throw new OptionsNETException(message + " GammaJ cannot be greater than 1.");
			}
			rate = EnsureNonZero(rate);
			if (_errorNumber != 0) {
				message += " Invalid input parameter(s).";
			}
			if (_errorNumber == 0) {
				message = OptionsNET.NoErrorText;
				int iterations;
				switch (method) {
				case 0:
					result = CalcMJDCall(spot, strike, rate, time, volatility, gammaJ, jumpIntensity);
					break;
					
				case 1:
					result = CalcMJDPut(spot, strike, rate, time, volatility, gammaJ, jumpIntensity);
					break;
					
				case 2:
					CalcMJDDelta(spot, strike, rate, time, volatility, gammaJ, jumpIntensity, ref result, ref secondResult);
					break;
					
				case 3:
					CalcMJDTheta(spot, strike, rate, time, volatility, gammaJ, jumpIntensity, ref result, ref secondResult);
					break;
					
				case 4:
					CalcMJDGamma(spot, strike, rate, time, volatility, gammaJ, jumpIntensity, ref result);
					break;
					
				case 5:
					CalcMJDVega(spot, strike, rate, time, volatility, gammaJ, jumpIntensity, ref result);
					break;
					
				case 6:
					CalcMJDRho(spot, strike, rate, time, volatility, gammaJ, jumpIntensity, ref result, ref secondResult);
					break;
					
				case 7:
					iterations = 0;
					do {
						volatility = (upper + lower) / 2.0;
						if (Math.Abs(CalcMJDCall(spot, strike, rate, time, volatility, gammaJ, jumpIntensity)) > targetCallPrice) {
							upper = (upper + lower) / 2.0;
						}
						else {
							lower = (upper + lower) / 2.0;
						}
						iterations++;
					} while (upper - lower > Precision && !EndThread && iterations < maxIterations);
					volatility = (upper + lower) / 2.0;
					if (volatility < Precision) {
						volatility = 0.0;
					}
					result = volatility;
					break;
					
				case 8:
					iterations = 0;
					do {
						volatility = (upper + lower) / 2.0;
						if (CalcMJDPut(spot, strike, rate, time, volatility, gammaJ, jumpIntensity) > targetPutPrice) {
							upper = (upper + lower) / 2.0;
						}
						else {
							lower = (upper + lower) / 2.0;
						}
						iterations++;
					} while (upper - lower > Precision && !EndThread && iterations < maxIterations);
					volatility = (upper + lower) / 2.0;
					if (volatility < Precision) {
						volatility = 0.0;
					}
					result = volatility;
					break;
					
				default:
					_errorNumber = 6010;
					message += " Invalid input parameter(s).";
					result = -999.0;
					secondResult = -999.0;
					break;
				}
			}
			args = new DoneEventArgs(message, _errorNumber);
			try {
				Done(this, args);
			}
			catch {
			}
		}
		/// <summary>
		/// Copies row rowIndex across all of the matrix's columns into target, which needs at least
		/// that many entries. CheckInterrupt is polled once per element.
		/// </summary>
		private void CopyRow(ref double[,] matrix, ref double[] target, long rowIndex) {
			long columns = matrix.GetLength(1);
			for(var i = 0L; i < columns; i++) {
				CheckInterrupt();
				target[i] = matrix[rowIndex, i];
			}
		}
		/// <summary>
		/// This overload ignores rows and uses the columns it is given instead of the matrix width.
		/// </summary>
		private void CopyRow(ref double[,] matrix, ref double[] target, long rows, long columns, long rowIndex) {
			for(var i = 0L; i < columns; i++) {
				CheckInterrupt();
				target[i] = matrix[rowIndex, i];
			}
		}
		private void ReadDelimitedVectorWorker() {
			BeginWorker();
			try {
				// On success, _errorNumber is left at whatever value it had on entry.
				ReadDelimitedFile(ref _dataVector, _itemCount, _fileName, _delimiter);
			}
			catch (ZenrilinUserException) {
				_errorNumber = 9000;
				_lastErrorMessage = OptionsNET.UserInterruptedText;
			}
			catch {
				_errorNumber = 7001;
				_lastErrorMessage = OptionsNET.UnknownErrorText;
			}
			EndWorker();
		}
		/// <summary>
		/// d1 = (ln(S/K) + (b+σ²/2)T)/(σ√T) and d2 = d1 − σ√T. For example, S=K=100, b=0.05, σ=0.2
		/// and T=1 give d1=0.07/0.2=0.35 and d2=0.15.
		/// </summary>
		private void ComputeD1D2(int modelType, double spot, double strike, double rate, double foreignRate, double time, double dividendYield, double volatility, ref double d1, ref double d2, ref double carry) {
			double logRatio;
			double minimumStrike = 0.00001;
			carry = CostOfCarry(modelType, rate, dividendYield, foreignRate);
			// A strike below 1e-5 would make ln(S/K) very large or infinite, so the log ratio is
			// fixed at 1.0.
			if (strike < minimumStrike) {
				logRatio = 1.0;
			}
			else {
				logRatio = Math.Log(spot / strike);
			}
			var numerator = logRatio + (carry + 0.5 * volatility * volatility) * time;
			var volSqrtTime = volatility * Math.Sqrt(time);
			d1 = numerator / volSqrtTime;
			d2 = d1 - volSqrtTime;
		}
		/// <summary>
		/// Returns ln(n!) as LogGamma(n+1), and returns 0 for any n of 1 or less, including
		/// negative values.
		/// </summary>
		private double LogFactorial(int n) {
			var cache = new double[101];
			if(n <= 1) {
				return 0;
			}
			if(n > 100) {
				return LogGamma(n + 1.0);
			}
			if (cache[n] <= 0 && cache[n] >= 0) {
				cache[n] = LogGamma(n + 1.0);
			}
			return cache[n];
		}
		/// <summary>
		/// Model type 1 builds the tree with discrete dividend amounts and times. Every other type
		/// uses the plain binomial tree, which takes no dividend arrays.
		/// </summary>
		private void BuildTree(double[,] callTree, double[,] putTree, double[,] stockTree, double spot, double strike, double rate, double time, double volatility, double dividendYield, int modelType, double foreignRate, int timeSteps, int exerciseStyle, double[] dividendAmounts, double[] dividendTimes, long dividendCount) {
			if (modelType == 1) {
				BuildDividendTree(callTree, putTree, stockTree, spot, strike, rate, time, volatility, dividendYield, modelType, foreignRate, timeSteps, exerciseStyle, dividendAmounts, dividendTimes, dividendCount);
			}
			else {
				BuildBinomialTree(callTree, putTree, stockTree, spot, strike, rate, time, volatility, dividendYield, modelType, foreignRate, timeSteps, exerciseStyle);
			}
		}
		/// <summary>
		/// For each of the count strikes, this bisects the call implied volatility and then the put
		/// one, writing them into the output arrays at the same index. Bounds are reset for each
		/// strike. The iteration cap comes from _maxIter, not from the maxIterations parameter.
		/// </summary>
		private void SolveBAWVolatilitySkew(double spot, ref double[] strikes, double rate, double time, double dividendYield, int modelType, double foreignRate, double[] callPrices, double[] putPrices, int maxIterations, double[] callVolatilities, double[] putVolatilities, long count) {
			var volatility = 0.00001;
			var computePut = 1;
			for (var index = 0L; index < count; index++) {
				var upper = _maxVolatility;
				var lower = 0.0;
				var iterations = 0;
				do {
					volatility = (upper + lower) / 2.0;
					if (CalcBAWCall(spot, strikes[index], rate, time, dividendYield, modelType, foreignRate, volatility) > callPrices[index]) {
						upper = (upper + lower) / 2.0;
					}
					else {
						lower = (upper + lower) / 2.0;
					}
					iterations++;
				} while (upper - lower > Precision && volatility > 0.005 && !EndThread && iterations < _maxIter);
				callVolatilities[index] = (upper + lower) / 2.0;
				if (callVolatilities[index] < Precision) {
					callVolatilities[index] = 0.0;
				}
				if (computePut == 1) {
					upper = _maxVolatility;
					lower = 0.0;
					iterations = 0;
					do {
						volatility = (upper + lower) / 2.0;
						if (CalcBAWPut(spot, strikes[index], rate, time, dividendYield, modelType, foreignRate, volatility) > putPrices[index]) {
							upper = (upper + lower) / 2.0;
						}
						else {
							lower = (upper + lower) / 2.0;
						}
						iterations++;
					} while (upper - lower > Precision && volatility > 0.005 && !EndThread && iterations < _maxIter);
					putVolatilities[index] = (upper + lower) / 2.0;
					if (putVolatilities[index] < Precision) {
						putVolatilities[index] = 0.0;
					}
				}
			}
		}
		private void CountMatrixWorker() {
			BeginWorker();
			try {
				// If counting throws, _rowsConsistent keeps its previous value, while _rowCount
				// and _itemCount may already have been updated through their references.
				_rowsConsistent = CountMatrixRowsColumns(ref _rowCount, ref _itemCount, _fileName, _delimiter);
			}
			catch (ZenrilinUserException) {
				_errorNumber = 9000;
				_lastErrorMessage = OptionsNET.UserInterruptedText;
			}
			catch {
				_errorNumber = 7001;
				_lastErrorMessage = OptionsNET.UnknownErrorText;
			}
			EndWorker();
		}
	}
}
