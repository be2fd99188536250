using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.IO;

namespace OptionsNet {
	public sealed partial class OptionsNET : System.ComponentModel.Component
	{
		#region "Methods"

		/// <summary>
		/// Validates every input, copies it into fields the worker methods read, then runs the
		/// chosen calculation inline or on a new thread when m_ThreadMode is set. The result fields
		/// are copied back to the ref outputs only when validation passed.
		/// </summary>
		private void x1a23d561c9ac116c(int functionId, string errorText, double stockPrice, double exercisePrice, double interestRate, double timeToMaturity, double volatility, double dividendRate, double[] inputArray1, double[] inputArray2, int modelType, double foreignRate, int steps, int latticeOption, double auxValue1, double auxValue2, int maxIter, ref double callPrice, ref double putPrice, ref double callDelta, ref double putDelta, ref double callTheta, ref double putTheta, ref double gamma, bool computeVega, ref double vega, bool computeRho, ref double callRho, ref double putRho, ref double usedVolatility) {
			// Clears the outputs first so a rejected call never returns values from an earlier
			// run.
			x0b6757e6191d1d72(ref callPrice, ref putPrice, ref callDelta, ref putDelta, ref callTheta, ref putTheta, ref gamma, ref vega, ref callRho, ref putRho, ref usedVolatility);
			x27c9cbdeff4fb450 = x1b3259bcbeb93f52(errorText, stockPrice, exercisePrice, interestRate, timeToMaturity, volatility, dividendRate, modelType, foreignRate);
			if (x27c9cbdeff4fb450 == 0) {
				x27c9cbdeff4fb450 = xd8a0fad86501d83c(errorText, steps, latticeOption);
			}
			if (x27c9cbdeff4fb450 == 0 && inputArray1.Rank > 1) {
				x27c9cbdeff4fb450 = 4003;
				throw new OptionsNETException(errorText + " Input array must be 1-D.");
			}
			if (x27c9cbdeff4fb450 == 0 && inputArray2.Rank > 1) {
				x27c9cbdeff4fb450 = 4003;
				throw new OptionsNETException(errorText + " Input array must be 1-D.");
			}
			if (x27c9cbdeff4fb450 != 0) {
				errorText += " Invalid input parameter(s).";
			}
			if (x27c9cbdeff4fb450 == 0) {
				switch (functionId) {
				// Only these function ids take MaxIter, so the check is limited to them.
				case (7):
				case (8):
				case (27):
				case (28):
					if (maxIter < 1) {
						x27c9cbdeff4fb450 = 5066;
						throw new OptionsNETException(errorText + " MaxIter must be greater than 0.");
					}
					break;
				}
			}
			// The rate is transformed after validation, so the positivity check applies to the
			// value as the caller passed it.
			interestRate = xd31cebabd627a008(interestRate);
			if (x27c9cbdeff4fb450 == 0) {
				errorText = "No error";
				x27c9cbdeff4fb450 = 0;
				x71b62cd0179d9059 = stockPrice;
				x01261acf61c1af30 = timeToMaturity;
				xa3793e72634f162b = dividendRate;
				x4bbcd5fd30779fc1 = interestRate;
				xe2fb6aad4d9bafcb = maxIter;
				xaa40c31183a3e930 = inputArray1;
				xbee15acf00def45c = inputArray2;
				x30144c178ca6f380 = computeVega;
				x1970ffb30e871060 = computeRho;
				x16d819009f0cd9a1 = exercisePrice;
				x282eefcbf8f6401b = volatility;
				xbb86f2bfab73d171 = foreignRate;
				x98cbbc511a56790f = steps;
				x572b66695f736cba = latticeOption;
				xf71dad5677518ff5 = modelType;
				xa8126ffc17e71156 = auxValue1;
				x8e8e529d4cc808b1 = auxValue2;
				switch (functionId) {
				case 0:
				case 1:
				case 2:
				case 3:
				case 4:
				case 9:
					if (!m_ThreadMode) {
						x9ca35598fb310606();
					} else {
						x6dc6b19fb548c129();
						x3ad142f8986f25b2 = new System.Threading.Thread(new System.Threading.ThreadStart(x9ca35598fb310606));
						x0e4b398da3fc8816(errorText);
					}
					break;
				case 5:
					// Function 5 forces vega on whatever the caller requested. Function 6 below
					// does the same for rho, and 25 and 26 repeat this for the lattice path.
					x30144c178ca6f380 = true;
					if (!m_ThreadMode) {
						x9ca35598fb310606();
					} else {
						x6dc6b19fb548c129();
						x3ad142f8986f25b2 = new System.Threading.Thread(new System.Threading.ThreadStart(x9ca35598fb310606));
						x0e4b398da3fc8816(errorText);
					}
					break;
				case 6:
					x1970ffb30e871060 = true;
					if (!m_ThreadMode) {
						x9ca35598fb310606();
					} else {
						x6dc6b19fb548c129();
						x3ad142f8986f25b2 = new System.Threading.Thread(new System.Threading.ThreadStart(x9ca35598fb310606));
						x0e4b398da3fc8816(errorText);
					}
					break;
				case 7:
					if (!m_ThreadMode) {
						x5ae12e7bfc968556();
					} else {
						x6dc6b19fb548c129();
						x3ad142f8986f25b2 = new System.Threading.Thread(new System.Threading.ThreadStart(x5ae12e7bfc968556));
						x0e4b398da3fc8816(errorText);
					}
					break;
				case 8:
					if (!m_ThreadMode) {
						x014e181cbc588866();
					} else {
						x6dc6b19fb548c129();
						x3ad142f8986f25b2 = new System.Threading.Thread(new System.Threading.ThreadStart(x014e181cbc588866));
						x0e4b398da3fc8816(errorText);
					}
					break;
				case 10:
					if (!m_ThreadMode) {
						x9ca35598fb310606();
					} else {
						x6dc6b19fb548c129();
						x3ad142f8986f25b2 = new System.Threading.Thread(new System.Threading.ThreadStart(x9ca35598fb310606));
						x0e4b398da3fc8816(errorText);
					}
					break;
				case 20:
				case 21:
				case 22:
				case 23:
				case 24:
				case 29:
					if (!m_ThreadMode) {
						ComputeLatticeGreeks();
					} else {
						x6dc6b19fb548c129();
						x3ad142f8986f25b2 = new System.Threading.Thread(new System.Threading.ThreadStart(ComputeLatticeGreeks));
						x0e4b398da3fc8816(errorText);
					}
					break;
				case 25:
					x30144c178ca6f380 = true;
					if (!m_ThreadMode) {
						ComputeLatticeGreeks();
					} else {
						x6dc6b19fb548c129();
						x3ad142f8986f25b2 = new System.Threading.Thread(new System.Threading.ThreadStart(ComputeLatticeGreeks));
						x0e4b398da3fc8816(errorText);
					}
					break;
				case 26:
					x1970ffb30e871060 = true;
					if (!m_ThreadMode) {
						ComputeLatticeGreeks();
					} else {
						x6dc6b19fb548c129();
						x3ad142f8986f25b2 = new System.Threading.Thread(new System.Threading.ThreadStart(ComputeLatticeGreeks));
						x0e4b398da3fc8816(errorText);
					}
					break;
				case 27:
					if (!m_ThreadMode) {
						xeeb9aadfd38d1168();
					} else {
						x6dc6b19fb548c129();
						x3ad142f8986f25b2 = new System.Threading.Thread(new System.Threading.ThreadStart(xeeb9aadfd38d1168));
						x0e4b398da3fc8816(errorText);
					}
					break;
				case 28:
					if (!m_ThreadMode) {
						x18c938b96795621f();
					} else {
						x6dc6b19fb548c129();
						x3ad142f8986f25b2 = new System.Threading.Thread(new System.Threading.ThreadStart(x18c938b96795621f));
						x0e4b398da3fc8816(errorText);
					}
					break;
				case 30:
					if (!m_ThreadMode) {
						ComputeLatticeGreeks();
					} else {
						x6dc6b19fb548c129();
						x3ad142f8986f25b2 = new System.Threading.Thread(new System.Threading.ThreadStart(ComputeLatticeGreeks));
						x0e4b398da3fc8816(errorText);
					}
					break;
				// An unknown function id sets 6010 without throwing, but the result copy below
				// still runs.
				default:
					x27c9cbdeff4fb450 = 6010;
					errorText += " Invalid input parameter(s).";
					break;
				}
				// In thread mode these fields may still hold values from before the worker
				// finishes.
				callPrice = xd7e0c3acba74463b;
				putPrice = x1d4b74a09a2f916d;
				callDelta = x7f022e295702f372;
				putDelta = x8659dd0b61784100;
				callTheta = x380c2d9d24836ec4;
				putTheta = x612767729053d29a;
				gamma = x3cf998dd43d82bc0;
				vega = x86c0381f3849e6f1;
				callRho = xf395465b9f4e3494;
				putRho = xe22a81c4a446317e;
				usedVolatility = x282eefcbf8f6401b;
			}
		}

		/// <summary>
		/// Needs at least 3 prices, because the variance divides by count - 2. Trading days must be
		/// 1 to 367.
		/// </summary>
		private int CheckHist1(string errorText, ref double[] prices, int tradingDays) {
			int errorCode = 0;
			// The count is taken before the rank is checked, so the 1-D test runs only on arrays
			// that passed the size test.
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
		/// Throws unless both the row counts and the column counts match. The returned code is
		/// always 0.
		/// </summary>
		private int ValidateInputs(string errorText, long rows1, long rows2, long cols1, long cols2) {
			int errorCode = 0;
			if (!(rows1 == rows2)) {
				errorCode = 3031;
				x27c9cbdeff4fb450 = errorCode;
				if (x27c9cbdeff4fb450 == 0) {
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
				x27c9cbdeff4fb450 = errorCode;
				if (x27c9cbdeff4fb450 == 0) {
					errorText = "No Error ";
				} else {
					errorText = "";
				}
				throw new OptionsNETException(errorText + " Input arrays must be the same size.");
			}
		}

		/// <summary>
		/// Every failed check throws, so a normal return always yields 0. Dividend and foreign
		/// rates must lie in [0, 1], model type in [0, 3], and the rest must be strictly positive.
		/// </summary>
		private int x1b3259bcbeb93f52(string errorText, double stockPrice, double exercisePrice, double interestRate, double timeToMaturity, double volatility, double dividendRate, int modelType, double foreignRate) {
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

		/// <summary>
		/// Annualised standard deviation of log returns. With n prices there are n-1 returns, and
		/// dividing by n-2 gives the sample variance. If the thread is told to end early, the
		/// result stays -999.
		/// </summary>
		private void CalcExtraData(ref double[] prices, ref double volatility, int tradingDays) {
			double logReturn;
			double tolerance = .000000001;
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
			// A mean or variance within the tolerance of zero is snapped to exactly 0.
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
				variance = variance / (count - 2);
			}
			double standardDeviation = Math.Sqrt(variance);
			// Example: a daily standard deviation of 0.01 with 252 trading days gives about
			// 0.01*15.87 = 0.159.
			volatility = standardDeviation * Math.Sqrt(tradingDays);
		}

		/// <summary>
		/// Closed-form theta with cost of carry b: -S e^{(b-r)T} n(d1) sigma / (2 sqrt T), plus the
		/// carry term and the rate term, signed one way for calls and the other for puts.
		/// </summary>
		private void x1d061fe5848b7a4c(int modelType, double stockPrice, double exercisePrice, double interestRate, double foreignRate, double timeToMaturity, double dividendRate, double volatility, ref double callTheta, ref double putTheta) {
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
			x749c05d406ff7c88(modelType, stockPrice, exercisePrice, interestRate, foreignRate, timeToMaturity, dividendRate, volatility, ref d1, ref d2, ref costOfCarry);
			nd1 = x97d15d34570907b7(d1);
			nd2 = x97d15d34570907b7(d2);
			nMinusD1 = x97d15d34570907b7(-d1);
			nMinusD2 = x97d15d34570907b7(-d2);
			twoSqrtTime = 2 * Math.Sqrt(timeToMaturity);
			carryMinusRate = costOfCarry - interestRate;
			carryFactor = Math.Exp(carryMinusRate * timeToMaturity);
			densityD1 = Z_PDF(d1);
			commonTerm = -stockPrice * carryFactor * densityD1 * volatility / twoSqrtTime;
			callTerm1 = -carryMinusRate * stockPrice * Math.Exp(carryMinusRate * timeToMaturity) * nd1;
			callTerm2 = -interestRate * exercisePrice * Math.Exp(-interestRate * timeToMaturity) * nd2;
			putTerm1 = carryMinusRate * stockPrice * Math.Exp(carryMinusRate * timeToMaturity) * nMinusD1;
			putTerm2 = interestRate * exercisePrice * Math.Exp(-interestRate * timeToMaturity) * nMinusD2;
			callTheta = commonTerm + callTerm1 + callTerm2;
			putTheta = commonTerm + putTerm1 + putTerm2;
		}

		/// <summary>
		/// Matrix product shapes: the column count of the first operand must equal the row count of
		/// the second.
		/// </summary>
		private int ValidateMatrixSizes(string errorText, long cols1, long rows2) {
			int errorCode = 0;
			if (cols1 == rows2) {
				return errorCode;
			} else {
				errorCode = 3032;
				x27c9cbdeff4fb450 = errorCode;
				if (x27c9cbdeff4fb450 == 0) {
					errorText = "No Error ";
				} else {
					errorText = "";
				}
				throw new OptionsNETException(errorText + " Input arrays must be the correct size: Cols1==Rows2.");
			}
		}

		/// <summary>
		/// In-place quicksort on values[low..high] that applies every swap to indices too, so each
		/// index still marks its value's original position.
		/// </summary>
		private void SortWithIndex(long low, long high, ref double[] values, ref long[] indices) {
			long left = low;
			long right = high;
			double pivot = values[(int) ((low + high) / 2)];
			while (true) {
				xc5d21e9d4b2b1e62();
				while (values[(int) left] < pivot && left < high) {
					left = left + 1;
				}
				while (pivot < values[(int) right] && right > low) {
					right = right - 1;
				}
				// Equal pointers are advanced without a swap, which guarantees the loop ends.
				if (!(left > right)) {
					if (left < right) {
						xd22d269cae4d593f(ref values[(int) left], ref values[(int) right], ref indices[(int) left], ref indices[(int) right]);
					}
					left = left + 1;
					right = right - 1;
				}
				if (left > right) {
					break;
				}
			}
			if (low < right) {
				SortWithIndex(low, right, ref values, ref indices);
			}
			if (left < high) {
				SortWithIndex(left, high, ref values, ref indices);
			}
		}

		private void x227436f4598d0580(double[,] callTree, double[,] putTree, double[,] workTree, double stockPrice, double exercisePrice, double interestRate, double timeToMaturity, double volatility, double dividendRate, int modelType, double foreignRate, int stepCount, int steps, int latticeOption, ref double callPrice, ref double putPrice) {
			BUILD_BINOMIAL_TREES(callTree, putTree, workTree, stockPrice, exercisePrice, interestRate, timeToMaturity, volatility, dividendRate, modelType, foreignRate, stepCount, latticeOption);
			callPrice = callTree[0, 0];
			putPrice = putTree[0, 0];
		}

		/// <summary>
		/// Lanczos approximation of ln Gamma(x) for x &gt; 0, using six coefficients. The constant
		/// is sqrt(2*pi).
		/// </summary>
		private double x234747e7cbf634f6(double value) {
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
		/// Numeric-lattice Greeks: prices from the root node, delta and gamma from the second time
		/// row, theta from a node two steps on, vega and rho by re-running the lattice with bumped
		/// inputs. A zero volatility yields -999 sentinels instead of dividing by zero.
		/// </summary>
		private void ComputeLatticeGreeks() {
			xab73f87053762107();
			double timeStep = x01261acf61c1af30 / x98cbbc511a56790f;
			double up = Math.Exp(x282eefcbf8f6401b * Math.Sqrt(timeStep));
			double down = 1 / up;
			double downSquared = down * down;
			double upSquared = up * up;
			int arraySize = xaa40c31183a3e930.GetLength(0);
			int treeSize = x98cbbc511a56790f + 1;
			double[,] callTree = new double[treeSize, treeSize];
			double[,] putTree = new double[treeSize, treeSize];
			double[,] workTree = new double[treeSize, treeSize];
			try {
				x783950fa555602d0(callTree, putTree, workTree, x71b62cd0179d9059, x16d819009f0cd9a1, x4bbcd5fd30779fc1, x01261acf61c1af30, x282eefcbf8f6401b, xa3793e72634f162b, xf71dad5677518ff5, xbb86f2bfab73d171, x98cbbc511a56790f, x572b66695f736cba, xaa40c31183a3e930, xbee15acf00def45c, arraySize);
				xd7e0c3acba74463b = callTree[0, 0];
				x1d4b74a09a2f916d = putTree[0, 0];
				double dividendValue = x16a55b0378c4ddc0(xf71dad5677518ff5, x4bbcd5fd30779fc1, xaa40c31183a3e930, xbee15acf00def45c, arraySize);
				double tolerance = .000000000001;
				if (Math.Abs(x282eefcbf8f6401b) < tolerance) {
					x7f022e295702f372 = -999;
					x8659dd0b61784100 = -999;
				} else {
					xd91e82afb266dde3(x4f3c8855c1af11c8, dividendValue, x71b62cd0179d9059, up, down, upSquared, downSquared, callTree, putTree, ref x7f022e295702f372, ref x8659dd0b61784100);
				}
				// Node [1,2] sits two time steps ahead at the starting price (one up, one down),
				// so its change over 2*timeStep approximates theta. Example: 10 steps over 1 year
				// gives timeStep 0.1 and a divisor of 0.2.
				double callChange = callTree[1, 2] - (callTree[0, 0]);
				double putChange = putTree[1, 2] - putTree[0, 0];
				double twoSteps = 2 * timeStep;
				x380c2d9d24836ec4 = callChange / twoSteps;
				x612767729053d29a = putChange / twoSteps;
				if (Math.Abs(x282eefcbf8f6401b) < tolerance) {
					x3cf998dd43d82bc0 = -999;
				} else {
					// Gamma is the change in delta between the upper and lower node pairs of row
					// 2, divided by half the price range S*(u^2 - d^2), with the stock price net
					// of dividendValue.
					double priceSpread = (x71b62cd0179d9059 - dividendValue) * (upSquared - downSquared);
					double halfSpread = .5 * priceSpread;
					double upperChange = callTree[2, 2] - callTree[1, 2];
					double upperSpread = (x71b62cd0179d9059 - dividendValue) * (upSquared - 1);
					double lowerChange = callTree[1, 2] - callTree[0, 2];
					double lowerSpread = (x71b62cd0179d9059 - dividendValue) * (1 - downSquared);
					x3cf998dd43d82bc0 = ((upperChange / upperSpread) - (lowerChange / lowerSpread)) / halfSpread;
				}
				if (x30144c178ca6f380) {
					if (Math.Abs(x282eefcbf8f6401b) < tolerance) {
						x86c0381f3849e6f1 = -999;
					} else {
						// Vega uses a forward 1% bump, so the difference is negative. Example:
						// volatility 0.20 is bumped to 0.202, and the difference is -0.002.
						double bumpedVolatility = x282eefcbf8f6401b * 1.01;
						double volatilityDifference = x282eefcbf8f6401b - bumpedVolatility;
						// The lattice re-run overwrites callTree, so the base call price must
						// already be saved in the field set above before this call.
						x783950fa555602d0(callTree, putTree, workTree, x71b62cd0179d9059, x16d819009f0cd9a1, x4bbcd5fd30779fc1, x01261acf61c1af30, bumpedVolatility, xa3793e72634f162b, xf71dad5677518ff5, xbb86f2bfab73d171, x98cbbc511a56790f, x572b66695f736cba, xaa40c31183a3e930, xbee15acf00def45c, arraySize);
						x86c0381f3849e6f1 = (xd7e0c3acba74463b - callTree[0, 0]) / volatilityDifference;
					}
				} else {
					x86c0381f3849e6f1 = 0;
				}
				if (x1970ffb30e871060) {
					// A rate below the tolerance is raised to it so the 5% bump below never gives
					// a zero difference.
					if (x4bbcd5fd30779fc1 < tolerance) {
						x4bbcd5fd30779fc1 = tolerance;
					}
					double bumpedRate = x4bbcd5fd30779fc1 * 1.05;
					double rateDifference = x4bbcd5fd30779fc1 - bumpedRate;
					// Rho divides by a negative difference (rate - 1.05*rate). Example: rate 0.04
					// gives a difference of -0.002.
					x783950fa555602d0(callTree, putTree, workTree, x71b62cd0179d9059, x16d819009f0cd9a1, bumpedRate, x01261acf61c1af30, x282eefcbf8f6401b, xa3793e72634f162b, xf71dad5677518ff5, xbb86f2bfab73d171, x98cbbc511a56790f, x572b66695f736cba, xaa40c31183a3e930, xbee15acf00def45c, arraySize);
					double callRho = (xd7e0c3acba74463b - callTree[0, 0]) / rateDifference;
					double putRho = (x1d4b74a09a2f916d - putTree[0, 0]) / rateDifference;
					xf395465b9f4e3494 = callRho;
					xe22a81c4a446317e = putRho;
				} else {
					xf395465b9f4e3494 = 0;
					xe22a81c4a446317e = 0;
				}
			} catch (ZenrilinUserException) {
				x27c9cbdeff4fb450 = 9000;
				x44309cddc50f860a = x57232dfe9e110a18;
			} catch {
				x27c9cbdeff4fb450 = 7001;
				x44309cddc50f860a = x2262cb510bff0c14;
			}
			// The trees are dropped before the closing call, whether the lattice finished or an
			// exception was caught.
			callTree = new double[0, 0];
			putTree = new double[0, 0];
			workTree = new double[0, 0];
			callTree = null;
			putTree = null;
			workTree = null;
			x5fef72a8e39bbd07();
		}

		/// <summary>
		/// Counts the items after trimming, split on the chosen delimiter. An empty file gives 0.
		/// Types 0-4 pick space, comma, tab, CR or LF, and any other value falls back to LF.
		/// Adjacent delimiters produce empty items, and those are counted too, except for spaces.
		/// </summary>
		private int x26443b64b424887e(string fileName, int delimiterType) {
			StreamReader reader = null;
			int itemCount = 0;
			char delimiter = ',';
			// Opened with FileShare.Read so other readers can keep the file open. The reader is
			// not closed if ReadToEnd throws.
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
					string[] items = trimmed.Split(new[] { delimiter }, delimiter == ' ' ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
					itemCount = items.GetLength(0);
				}
			}
			reader.Close();
			return itemCount;
		}

		/// <summary>
		/// Bisection on volatility for each strike: a model price above the market price means the
		/// trial volatility was too high. Each search stops at the width limit, at maxIter, or when
		/// the thread is told to end. Results below the width limit are reported as 0.
		/// </summary>
		private void x28f2064e1d5bf5c8(double stockPrice, ref double[] exercisePrices, double interestRate, double timeToMaturity, double dividendRate, double foreignRate, double[] callPrices, double[] putPrices, int maxIter, double[] callVolatilities, double[] putVolatilities, long count) {
			// trialVolatility is reassigned before each use, so this starting value is never read.
			double trialVolatility = .00001;
			int computePut = 1;
			for (long i = 0; i < count; i++) {
				double upper = x2fd6262477e10ed5;
				double lower = 0;
				int iterations = 0;
				do {
					trialVolatility = (upper + lower) / 2;
					if (x83adca1a3776201d(stockPrice, exercisePrices[i], interestRate, timeToMaturity, trialVolatility, dividendRate, foreignRate) > callPrices[i]) {
						upper = (upper + lower) / 2;
					} else {
						lower = (upper + lower) / 2;
					}
					iterations = iterations + 1;
				} while (upper - lower > x8ad2147f700fd751 && !EndThread && iterations < maxIter);
				callVolatilities[i] = (upper + lower) / 2;
				if (callVolatilities[i] < x8ad2147f700fd751) {
					callVolatilities[i] = 0;
				}
				if (computePut == 1) {
					upper = x2fd6262477e10ed5;
					lower = 0;
					iterations = 0;
					do {
						trialVolatility = (upper + lower) / 2;
						if (x14987b7120fe0a14(stockPrice, exercisePrices[i], interestRate, timeToMaturity, trialVolatility, dividendRate, foreignRate) > putPrices[i]) {
							upper = (upper + lower) / 2;
						} else {
							lower = (upper + lower) / 2;
						}
						iterations = iterations + 1;
					} while (upper - lower > x8ad2147f700fd751 && !EndThread && iterations < maxIter);
					putVolatilities[i] = (upper + lower) / 2;
					if (putVolatilities[i] < x8ad2147f700fd751) {
						putVolatilities[i] = 0;
					}
				}
			}
		}
		#endregion
	}
}
