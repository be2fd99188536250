/*
 * Prices options on binomial lattices and supplies input checks and numeric helpers for this part
 * of the OptionsNET component. BinCore validates the inputs and copies them into the component's
 * fields. It then runs the chosen pricing or implied-volatility routine, either inline or on a
 * worker thread, and copies the results that routine left in fields into its ref outputs.
 * ComputeLatticeGreeks is one such routine: it builds dividend-adjusted call and put trees, reads
 * price, theta and gamma from the first two steps, and rebuilds the trees with a bumped volatility
 * or rate for vega and rho. The other members check array shapes and model ranges, estimate
 * historical volatility, compute generalized Black-Scholes theta, sort with index tracking, count
 * file items and solve implied volatilities by bisection.
 */
using System;
using System.IO;

namespace OptionsNet {
	public sealed partial class OptionsNET : System.ComponentModel.Component
	{
		#region "Methods"

		private void BinCore(int functionId, string errorText, double stockPrice, double exercisePrice, double interestRate, double timeToMaturity, double volatility, double dividendRate, double[] dividends, double[] dividendTimes, int modelType, double foreignRate, int steps, int latticeOption, double callMarketValue, double putMarketValue, int maxIter, ref double callPrice, ref double putPrice, ref double callDelta, ref double putDelta, ref double callTheta, ref double putTheta, ref double gamma, bool computeVega, ref double vega, bool computeRho, ref double callRho, ref double putRho, ref double usedVolatility) {
			// Runs before any check, so whatever ResetOutputs sets is already in place when a
			// check below throws.
			ResetOutputs(ref callPrice, ref putPrice, ref callDelta, ref putDelta, ref callTheta, ref putTheta, ref gamma, ref vega, ref callRho, ref putRho, ref usedVolatility);
			// CheckModelInputs either throws or returns 0, so a nonzero _errorNumber at the next
			// test can only come from ValidateBinoParam.
			_errorNumber = CheckModelInputs(errorText, stockPrice, exercisePrice, interestRate, timeToMaturity, volatility, dividendRate, modelType, foreignRate);
			if (_errorNumber == 0) {
				_errorNumber = ValidateBinoParam(errorText, steps, latticeOption);
			}
			// Rank checks on the dividend arrays; a failure records 4003 before throwing.
			if (_errorNumber == 0 && dividends.Rank > 1) {
				_errorNumber = 4003;
				throw new OptionsNETException(errorText + " Input array must be 1-D.");
			}
			if (_errorNumber == 0 && dividendTimes.Rank > 1) {
				_errorNumber = 4003;
				throw new OptionsNETException(errorText + " Input array must be 1-D.");
			}
			if (_errorNumber != 0) {
				errorText += " Invalid input parameter(s).";
			}
			// Only the four implied-volatility ids need an iteration limit, and it must be at
			// least 1.
			if (_errorNumber == 0) {
				switch (functionId) {
				case MethodImpliedVolatility:
				case MethodImpliedVolatilityPut:
				case MethodImpliedVolatilityDiv:
				case MethodImpliedVolatilityPutDiv:
					if (maxIter < 1) {
						_errorNumber = 5066;
						throw new OptionsNETException(errorText + " MaxIter must be greater than 0.");
					}
					break;
				}
			}
			// Applied after the checks, so the rate stored below is the EnsureNonZero result
			// rather than the caller's value.
			interestRate = EnsureNonZero(interestRate);
			// The inputs are copied into fields because the routines below take no parameters and
			// read these fields, including when they run on _workerThread.
			if (_errorNumber == 0) {
				errorText = NoErrorText;
				_errorNumber = 0;
				_stockPrice = stockPrice;
				_timeToMaturity = timeToMaturity;
				_dividendRate = dividendRate;
				_interestRate = interestRate;
				_maxIter = maxIter;
				_dividends = dividends;
				_dividendTimes = dividendTimes;
				_doVega = computeVega;
				_doRho = computeRho;
				_exercisePrice = exercisePrice;
				_volatility = volatility;
				_foreignInterestRate = foreignRate;
				_binSteps = steps;
				_flagEurAm = latticeOption;
				_modelType = modelType;
				_callMarketValue = callMarketValue;
				_putMarketValue = putMarketValue;
				// Each case picks one parameterless routine. With m_ThreadMode set it is wrapped
				// in a thread created after InitWorker and handed to RunWorker; otherwise it runs
				// on the calling thread.
				switch (functionId) {
				// The price and Greek ids without Div go to ComputeTreeGreeks, and their Div
				// counterparts go to ComputeLatticeGreeks, which also uses the dividend arrays.
				case MethodPrice:
				case MethodPutPrice:
				case MethodDelta:
				case MethodTheta:
				case MethodGamma:
				case MethodPrices:
					if (!m_ThreadMode) {
						ComputeTreeGreeks();
					} else {
						InitWorker();
						_workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(ComputeTreeGreeks));
						RunWorker(errorText);
					}
					break;
				// The vega and rho ids force their flag on, so the value is computed even when the
				// caller passed false.
				case MethodVega:
					_doVega = true;
					if (!m_ThreadMode) {
						ComputeTreeGreeks();
					} else {
						InitWorker();
						_workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(ComputeTreeGreeks));
						RunWorker(errorText);
					}
					break;
				case MethodRho:
					_doRho = true;
					if (!m_ThreadMode) {
						ComputeTreeGreeks();
					} else {
						InitWorker();
						_workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(ComputeTreeGreeks));
						RunWorker(errorText);
					}
					break;
				case MethodImpliedVolatility:
					if (!m_ThreadMode) {
						SolveBinCallVolatility();
					} else {
						InitWorker();
						_workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(SolveBinCallVolatility));
						RunWorker(errorText);
					}
					break;
				case MethodImpliedVolatilityPut:
					if (!m_ThreadMode) {
						SolveBinPutVolatility();
					} else {
						InitWorker();
						_workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(SolveBinPutVolatility));
						RunWorker(errorText);
					}
					break;
				case MethodPriceGreeks:
					if (!m_ThreadMode) {
						ComputeTreeGreeks();
					} else {
						InitWorker();
						_workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(ComputeTreeGreeks));
						RunWorker(errorText);
					}
					break;
				case MethodPriceDiv:
				case MethodPutPriceDiv:
				case MethodDeltaDiv:
				case MethodThetaDiv:
				case MethodGammaDiv:
				case MethodPricesDiv:
					if (!m_ThreadMode) {
						ComputeLatticeGreeks();
					} else {
						InitWorker();
						_workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(ComputeLatticeGreeks));
						RunWorker(errorText);
					}
					break;
				case MethodVegaDiv:
					_doVega = true;
					if (!m_ThreadMode) {
						ComputeLatticeGreeks();
					} else {
						InitWorker();
						_workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(ComputeLatticeGreeks));
						RunWorker(errorText);
					}
					break;
				case MethodRhoDiv:
					_doRho = true;
					if (!m_ThreadMode) {
						ComputeLatticeGreeks();
					} else {
						InitWorker();
						_workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(ComputeLatticeGreeks));
						RunWorker(errorText);
					}
					break;
				case MethodImpliedVolatilityDiv:
					if (!m_ThreadMode) {
						SolveBinCallVolatilityDiv();
					} else {
						InitWorker();
						_workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(SolveBinCallVolatilityDiv));
						RunWorker(errorText);
					}
					break;
				case MethodImpliedVolatilityPutDiv:
					if (!m_ThreadMode) {
						SolveBinPutVolatilityDiv();
					} else {
						InitWorker();
						_workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(SolveBinPutVolatilityDiv));
						RunWorker(errorText);
					}
					break;
				case MethodPriceGreeksDiv:
					if (!m_ThreadMode) {
						ComputeLatticeGreeks();
					} else {
						InitWorker();
						_workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(ComputeLatticeGreeks));
						RunWorker(errorText);
					}
					break;
				// An unknown id records 6010 but does not throw, and the copy below still runs
				// with whatever the fields hold.
				default:
					_errorNumber = 6010;
					errorText += " Invalid input parameter(s).";
					break;
				}
				// Copies results back from the fields. usedVolatility reports _volatility as it
				// stands after the routine, so a routine that changes it passes the new value out.
				callPrice = _callPrice;
				putPrice = _putPrice;
				callDelta = _callDelta;
				putDelta = _putDelta;
				callTheta = _callTheta;
				putTheta = _putTheta;
				gamma = _gamma;
				vega = _vega;
				callRho = _callRho;
				putRho = _putRho;
				usedVolatility = _volatility;
			}
		}

		/// <summary>
		/// Checks a price series before a historical-volatility estimate: at least 3 entries,
		/// tradingDays in 1..367 and a 1-D array. Each failure throws, so the method only ever
		/// returns 0.
		/// </summary>
		private int CheckHist1(string errorText, ref double[] prices, int tradingDays) {
			int errorCode = 0;
			if (prices.GetLength(0) < 3) {
				errorCode = 5070;
				throw new OptionsNETException(errorText + " Invalid input data array.");
			}
			if (tradingDays < 1 || tradingDays > 367) {
				errorCode = 3053;
				throw new OptionsNETException(errorText + " Invalid number of trading days.");
			}
			if (prices.Rank > 1) {
				errorCode = 3054;
				throw new OptionsNETException(errorText + " Input array must be 1-D (" + prices.Rank + "-d array detected).");
			}
			return errorCode;
		}

		/// <summary>
		/// Requires two arrays to have equal row counts and equal column counts; a mismatch records
		/// 3031 in _errorNumber and throws.
		/// </summary>
		private int ValidateInputs(string errorText, long rows1, long rows2, long cols1, long cols2) {
			int errorCode = 0;
			if (!(rows1 == rows2)) {
				errorCode = 3031;
				_errorNumber = errorCode;
				// _errorNumber was just set to a nonzero value, so the message prefix is empty and
				// the caller's errorText does not appear.
				if (_errorNumber == 0) {
					errorText = "No Error ";
				} else {
					errorText = "";
				}
				throw new OptionsNETException(errorText + " Input arrays must be the same size.");
			}
			if (cols1 == cols2) {
				return errorCode;
			} else {
				errorCode = 3031;
				_errorNumber = errorCode;
				if (_errorNumber == 0) {
					errorText = "No Error ";
				} else {
					errorText = "";
				}
				throw new OptionsNETException(errorText + " Input arrays must be the same size.");
			}
		}

		/// <summary>
		/// Range checks for the model inputs. Prices, rate, time and volatility must be positive,
		/// the dividend and foreign rates must lie in 0..1 and modelType in 0..3. The first failure
		/// throws, so any return means 0.
		/// </summary>
		private int CheckModelInputs(string errorText, double stockPrice, double exercisePrice, double interestRate, double timeToMaturity, double volatility, double dividendRate, int modelType, double foreignRate) {
			int errorCode = 0;
			if (stockPrice <= 0) {
				errorCode = 6010;
				throw new OptionsNETException(errorText + " Stock Price must be greater than 0.");
			}
			if (exercisePrice <= 0) {
				errorCode = 6010;
				throw new OptionsNETException(errorText + " Exercise Price must be greater than 0.");
			}
			if (interestRate <= 0) {
				errorCode = 6010;
				throw new OptionsNETException(errorText + " Interest Rate must be greater than than 0.");
			}
			if (timeToMaturity <= 0) {
				errorCode = 6010;
				throw new OptionsNETException(errorText + " Time To Maturity must be greater than than 0.");
			}
			if (volatility <= 0) {
				errorCode = 6010;
				throw new OptionsNETException(errorText + " Volatility must be greater than than 0.");
			}
			if (dividendRate < 0) {
				errorCode = 6010;
				throw new OptionsNETException(errorText + " Dividend Rate cannot be less than 0.");
			}
			if (dividendRate > 1) {
				errorCode = 6010;
				throw new OptionsNETException(errorText + " Dividend Rate cannot be greater than 1.");
			}
			if (modelType < 0) {
				errorCode = 6010;
				throw new OptionsNETException(errorText + " Model Type cannot be less than 0.");
			}
			if (modelType > 3) {
				errorCode = 6010;
				throw new OptionsNETException(errorText + " Model Type cannot be greater than 3.");
			}
			if (foreignRate < 0) {
				errorCode = 6010;
				throw new OptionsNETException(errorText + "  Foreign Interest Rate cannot be less than 0.");
			}
			if (foreignRate > 1) {
				errorCode = 6010;
				throw new OptionsNETException(errorText + "  Foreign Interest Rate cannot be greater than 1.");
			}
			return errorCode;
		}

		private void ComputeHistoricalVolatility(ref double[] prices, ref double volatility, int tradingDays) {
			double logReturn;
			double tolerance = .000000001;
			// -999 is what the caller sees if EndThread stops either loop early. Prices must be
			// positive for Math.Log.
			volatility = -999;
			int count = prices.GetLength(0);
			double mean = 0;
			int returnCount = 0;
			for (int i = 1; i < count; i++) {
				if (EndThread) {
					return;
				}
				logReturn = (Math.Log(prices[i]) - (Math.Log(prices[i - 1])));
				mean = mean + logReturn;
				returnCount = returnCount + 1;
			}
			// This is the mean of the count-1 log returns; a sum near zero is snapped to 0.
			if (Math.Abs(mean) < tolerance) {
				mean = 0;
			} else {
				mean = mean / (returnCount);
			}
			double variance = 0;
			for (int i = 1; i < count; i++) {
				if (EndThread) {
					return;
				}
				logReturn = (Math.Log(prices[i]) - Math.Log(prices[i - 1]) - mean);
				variance = variance + (logReturn * logReturn);
			}
			if (Math.Abs(variance) < tolerance) {
				variance = 0;
			} else {
				// Dividing by count-2, one less than the number of returns, gives the sample
				// variance. For example, prices 100, 110, 121 give two returns of ln 1.1, the mean
				// equals both, the variance is 0 and so is the volatility.
				variance = variance / (count - 2);
			}
			double standardDeviation = Math.Sqrt(variance);
			// Annualises the per-period deviation by the square root of tradingDays.
			volatility = standardDeviation * Math.Sqrt(tradingDays);
		}

		/// <summary>
		/// Generalized Black-Scholes theta for a call and a put, with the cost of carry b taken
		/// from ComputeD1D2 for the given modelType.
		/// </summary>
		private void CalcGBSTheta(int modelType, double stockPrice, double exercisePrice, double interestRate, double foreignRate, double timeToMaturity, double dividendRate, double volatility, ref double callTheta, ref double putTheta) {
			double costOfCarry = 0;
			double d1 = 0;
			double d2 = 0;
			double nd1 = 0;
			double nd2 = 0;
			double nMinusD1 = 0;
			double nMinusD2 = 0;
			double commonTerm = 0;
			double callTerm1 = 0;
			double callTerm2 = 0;
			double putTerm1 = 0;
			double putTerm2 = 0;
			double densityD1 = 0;
			double carryFactor = 0;
			double twoSqrtTime = 0;
			double carryMinusRate = 0;
			ComputeD1D2(modelType, stockPrice, exercisePrice, interestRate, foreignRate, timeToMaturity, dividendRate, volatility, ref d1, ref d2, ref costOfCarry);
			nd1 = CumNorm(d1);
			nd2 = CumNorm(d2);
			nMinusD1 = CumNorm(-d1);
			nMinusD2 = CumNorm(-d2);
			twoSqrtTime = 2 * Math.Sqrt(timeToMaturity);
			carryMinusRate = costOfCarry - interestRate;
			carryFactor = Math.Exp(carryMinusRate * timeToMaturity);
			densityD1 = Z_PDF(d1);
			// Shared decay term -S·e^((b-r)T)·n(d1)·σ/(2√T), which appears in both the call and
			// the put theta.
			commonTerm = -stockPrice * carryFactor * densityD1 * volatility / twoSqrtTime;
			// Carry and discount terms. When b equals r, carryMinusRate is 0, the stock term
			// vanishes and only the strike term remains.
			callTerm1 = -carryMinusRate * stockPrice * Math.Exp(carryMinusRate * timeToMaturity) * nd1;
			callTerm2 = -interestRate * exercisePrice * Math.Exp(-interestRate * timeToMaturity) * nd2;
			putTerm1 = carryMinusRate * stockPrice * Math.Exp(carryMinusRate * timeToMaturity) * nMinusD1;
			putTerm2 = interestRate * exercisePrice * Math.Exp(-interestRate * timeToMaturity) * nMinusD2;
			callTheta = commonTerm + callTerm1 + callTerm2;
			putTheta = commonTerm + putTerm1 + putTerm2;
		}

		/// <summary>
		/// Requires cols1 to equal rows2, the shape rule for multiplying two matrices; otherwise it
		/// records 3032 and throws.
		/// </summary>
		private int ValidateMatrixSizes(string errorText, long cols1, long rows2) {
			int errorCode = 0;
			if (cols1 == rows2) {
				return errorCode;
			} else {
				errorCode = 3032;
				_errorNumber = errorCode;
				if (_errorNumber == 0) {
					errorText = "No Error ";
				} else {
					errorText = "";
				}
				throw new OptionsNETException(errorText + " Input arrays must be the correct size: Cols1==Rows2.");
			}
		}

		/// <summary>
		/// Quicksort of values over the inclusive range low..high, with the middle element as
		/// pivot. Each swap also swaps indices, so indices ends up giving each sorted entry's
		/// earlier position. Example: values {3,1,2} with indices {0,1,2} become {1,2,3} with
		/// indices {1,2,0}.
		/// </summary>
		private void SortAscending(long low, long high, ref double[] values, ref long[] indices) {
			long left = low;
			long right = high;
			double pivot = values[(int) ((low + high) / 2)];
			while (true) {
				CheckInterrupt();
				// The bound tests keep left and right inside low..high while scanning past entries
				// already on the correct side of the pivot.
				while (values[(int) left] < pivot && left < high) {
					left = left + 1;
				}
				while (pivot < values[(int) right] && right > low) {
					right = right - 1;
				}
				// Equal positions are not swapped but still step past each other, which ends the
				// partition loop.
				if (!(left > right)) {
					if (left < right) {
						Swap(ref values[(int) left], ref values[(int) right], ref indices[(int) left], ref indices[(int) right]);
					}
					left = left + 1;
					right = right - 1;
				}
				if (left > right) {
					break;
				}
			}
			// Recurses into both sides. The long positions are cast to int, so they must fit in an
			// int.
			if (low < right) {
				SortAscending(low, right, ref values, ref indices);
			}
			if (left < high) {
				SortAscending(left, high, ref values, ref indices);
			}
		}

		/// <summary>
		/// Fills the three arrays in place through BuildBinomialTree, then reads the root node
		/// [0,0] of the call and put trees.
		/// </summary>
		private void ComputeLatticePrices(double[,] callTree, double[,] putTree, double[,] workTree, double stockPrice, double exercisePrice, double interestRate, double timeToMaturity, double volatility, double dividendRate, int modelType, double foreignRate, int stepCount, int unusedSteps, int latticeOption, ref double callPrice, ref double putPrice) {
			BuildBinomialTree(callTree, putTree, workTree, stockPrice, exercisePrice, interestRate, timeToMaturity, volatility, dividendRate, modelType, foreignRate, stepCount, latticeOption);
			callPrice = callTree[0, 0];
			putPrice = putTree[0, 0];
		}

		/// <summary>
		/// Builds a series from six fixed coefficients. temp = (x+5.5) - (x+0.5)·ln(x+5.5), the
		/// series adds each coefficient divided by x+1 through x+6, and the result is -temp +
		/// ln(constant·series/x). value must be positive, because the logarithm and the final
		/// division fail at 0 or below.
		/// </summary>
		private double LogGamma(double value) {
			double temp;
			double[] coefficients = new double[] {76.18009172947146, -86.50532032941678, 24.01409824083091, -1.231739572450155, .001208650973866179, -.000005395239384953};
			temp = value + 5.5;
			temp = temp - ((value + .5) * Math.Log(temp));
			double series = 1.000000000190015;
			double denominator = value;
			for (int i = 0; i <= 5; i++) {
				denominator = denominator + 1;
				series = series + (coefficients[i] / denominator);
			}
			return (-temp + (Math.Log(2.5066282746310007 * series / value)));
		}

		/// <summary>
		/// Dividend-aware lattice routine started by BinCore. It reads its inputs from fields and
		/// writes prices, deltas, thetas, gamma, vega and rho back to fields.
		/// </summary>
		private void ComputeLatticeGreeks() {
			BeginWorker();
			// Node spacing is up = e^(σ√Δt) and down = 1/up, so one up and one down move return to
			// the starting price. Example: T = 1, 100 steps and σ = 0.2 give Δt = 0.01 and up ≈
			// 1.0202.
			double timeStep = _timeToMaturity / _binSteps;
			double up = Math.Exp(_volatility * Math.Sqrt(timeStep));
			double down = 1 / up;
			double downSquared = down * down;
			double upSquared = up * up;
			int dividendCount = _dividends.GetLength(0);
			// The arrays are square with steps+1 entries per side. The code below reads nodes at
			// step 2, so a tree of fewer than two steps throws and lands in the general catch.
			int treeSize = _binSteps + 1;
			double[,] callTree = new double[treeSize, treeSize];
			double[,] putTree = new double[treeSize, treeSize];
			double[,] workTree = new double[treeSize, treeSize];
			try {
				BuildTree(callTree, putTree, workTree, _stockPrice, _exercisePrice, _interestRate, _timeToMaturity, _volatility, _dividendRate, _modelType, _foreignInterestRate, _binSteps, _flagEurAm, _dividends, _dividendTimes, dividendCount);
				_callPrice = callTree[0, 0];
				_putPrice = putTree[0, 0];
				// The gamma spreads below use the stock price less this present value of the
				// dividends.
				double dividendValue = PresentValueOfDividends(_modelType, _interestRate, _dividends, _dividendTimes, dividendCount);
				double tolerance = .000000000001;
				if (Math.Abs(_volatility) < tolerance) {
					_callDelta = -999;
					_putDelta = -999;
				} else {
					ComputeTreeDelta(_binMethod, dividendValue, _stockPrice, up, down, upSquared, downSquared, callTree, putTree, ref _callDelta, ref _putDelta);
				}
				// Node [1,2] is one up and one down after two steps, the same price as the root,
				// so the change over 2Δt estimates theta.
				double callChange = callTree[1, 2] - (callTree[0, 0]);
				double putChange = putTree[1, 2] - putTree[0, 0];
				double twoSteps = 2 * timeStep;
				_callTheta = callChange / twoSteps;
				_putTheta = putChange / twoSteps;
				if (Math.Abs(_volatility) < tolerance) {
					_gamma = -999;
				} else {
					// Gamma is the difference between the upper and lower slopes at step 2,
					// divided by half the price range between the top and bottom nodes.
					double priceSpread = (_stockPrice - dividendValue) * (upSquared - downSquared);
					double halfSpread = .5 * priceSpread;
					double upperChange = callTree[2, 2] - callTree[1, 2];
					double upperSpread = (_stockPrice - dividendValue) * (upSquared - 1);
					double lowerChange = callTree[1, 2] - callTree[0, 2];
					double lowerSpread = (_stockPrice - dividendValue) * (1 - downSquared);
					_gamma = ((upperChange / upperSpread) - (lowerChange / lowerSpread)) / halfSpread;
				}
				// Vega and rho rebuild into the same arrays, so every read of the base tree has to
				// happen before these blocks.
				if (_doVega) {
					if (Math.Abs(_volatility) < tolerance) {
						_vega = -999;
					} else {
						// Forward difference with a 1% volatility bump. Example: σ = 0.2 bumped to
						// 0.202, with the call rising from 10 to 10.08, gives vega = -0.08 /
						// -0.002 = 40.
						double bumpedVolatility = _volatility * 1.01;
						double volatilityDifference = _volatility - bumpedVolatility;
						BuildTree(callTree, putTree, workTree, _stockPrice, _exercisePrice, _interestRate, _timeToMaturity, bumpedVolatility, _dividendRate, _modelType, _foreignInterestRate, _binSteps, _flagEurAm, _dividends, _dividendTimes, dividendCount);
						_vega = (_callPrice - callTree[0, 0]) / volatilityDifference;
					}
				} else {
					_vega = 0;
				}
				if (_doRho) {
					// Floors the stored rate so that a 5% relative bump still moves it. This
					// changes _interestRate for anything that reads the field later.
					if (_interestRate < tolerance) {
						_interestRate = tolerance;
					}
					// Rho uses a 5% relative rate bump against the base prices saved before this
					// rebuild.
					double bumpedRate = _interestRate * 1.05;
					double rateDifference = _interestRate - bumpedRate;
					BuildTree(callTree, putTree, workTree, _stockPrice, _exercisePrice, bumpedRate, _timeToMaturity, _volatility, _dividendRate, _modelType, _foreignInterestRate, _binSteps, _flagEurAm, _dividends, _dividendTimes, dividendCount);
					_callRho = (_callPrice - callTree[0, 0]) / rateDifference;
					_putRho = (_putPrice - putTree[0, 0]) / rateDifference;
				} else {
					_callRho = 0;
					_putRho = 0;
				}
			} catch (ZenrilinUserException) {
				_errorNumber = 9000;
				_lastErrorMessage = UserInterruptedText;
			} catch {
				_errorNumber = 7001;
				_lastErrorMessage = UnknownErrorText;
			}
			callTree = new double[0, 0];
			putTree = new double[0, 0];
			workTree = new double[0, 0];
			callTree = null;
			putTree = null;
			workTree = null;
			EndWorker();
		}

		/// <summary>
		/// Counts the items after trimming, split on the chosen delimiter. An empty file gives 0.
		/// Types 0-4 pick space, comma, tab, CR or LF, and any other value falls back to LF.
		/// Adjacent delimiters produce empty items, and those are counted too, except for spaces.
		/// </summary>
		private int CountDelimitedItems(string fileName, int delimiterType) {
			StreamReader reader = null;
			int itemCount = 0;
			char delimiter = ',';
			// Opens the file read-only while allowing other readers; a missing file throws here.
			Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			reader = new StreamReader(stream);
			switch (delimiterType) {
			case 0:
				delimiter = ' ';
				break;
			case 1:
				delimiter = ',';
				break;
			case 2:
				delimiter = '\t';
				break;
			case 3:
				delimiter = '\r';
				break;
			case 4:
				delimiter = '\n';
				break;
			default:
				delimiter = '\n';
				break;
			}
			string content = reader.ReadToEnd();
			if (content != null) {
				string trimmed = content.Trim();
				if (trimmed != null && trimmed.CompareTo("") != 0) {
					// For example, "a,,b" split on commas gives 3 items, while "a  b" split on
					// spaces gives 2.
					string[] items = trimmed.Split(new[] { delimiter }, delimiter == ' ' ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
					itemCount = items.GetLength(0);
				}
			}
			// Closing the reader also closes the underlying FileStream.
			reader.Close();
			return itemCount;
		}

		/// <summary>
		/// For each of the first count strikes, finds by bisection on 0.._maxVolatility the
		/// volatilities at which CalcMJDCall and CalcMJDPut match the given call and put prices.
		/// </summary>
		private void SolveMJDVolatilitySkew(double stockPrice, ref double[] exercisePrices, double interestRate, double timeToMaturity, double jumpShare, double jumpIntensity, double[] callPrices, double[] putPrices, int maxIter, double[] callVolatilities, double[] putVolatilities, long count) {
			double trialVolatility = .00001;
			int computePut = 1;
			for (long i = 0; i < count; i++) {
				double upper = _maxVolatility;
				double lower = 0;
				int iterations = 0;
				do {
					// If the model price at the midpoint is above the market price, the volatility
					// is too high and the upper bound drops. This relies on the price rising with
					// volatility.
					trialVolatility = (upper + lower) / 2;
					if (CalcMJDCall(stockPrice, exercisePrices[i], interestRate, timeToMaturity, trialVolatility, jumpShare, jumpIntensity) > callPrices[i]) {
						upper = (upper + lower) / 2;
					} else {
						lower = (upper + lower) / 2;
					}
					iterations = iterations + 1;
				} while (upper - lower > Precision && !EndThread && iterations < maxIter);
				callVolatilities[i] = (upper + lower) / 2;
				// Results below Precision are reported as 0, as happens when the market price is
				// at or below the model price near zero volatility.
				if (callVolatilities[i] < Precision) {
					callVolatilities[i] = 0;
				}
				// computePut stays 1, so the put search runs for every strike with a fresh bracket
				// and iteration counter.
				if (computePut == 1) {
					upper = _maxVolatility;
					lower = 0;
					iterations = 0;
					do {
						trialVolatility = (upper + lower) / 2;
						if (CalcMJDPut(stockPrice, exercisePrices[i], interestRate, timeToMaturity, trialVolatility, jumpShare, jumpIntensity) > putPrices[i]) {
							upper = (upper + lower) / 2;
						} else {
							lower = (upper + lower) / 2;
						}
						iterations = iterations + 1;
					} while (upper - lower > Precision && !EndThread && iterations < maxIter);
					putVolatilities[i] = (upper + lower) / 2;
					if (putVolatilities[i] < Precision) {
						putVolatilities[i] = 0;
					}
				}
			}
		}
		#endregion
	}
}
