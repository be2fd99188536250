using System;
using System.Threading;

namespace OptionsNet
{
	/// <summary>
	/// Contains methods for calculating options prices and implied volatilities under different 
	/// option pricing models.
	/// 
	/// Option pricing models supported:
	/// - Garman-Kohlhagen for pricing FX options
	/// 
	/// Greeks calculated:
	/// Delta, Gamma, Theta, Vega and Rho
	/// </summary>
	public sealed partial class OptionsNET : System.ComponentModel.Component
	{
		#region New Rountine
		/// <summary>
		/// The Black-Scholes gamma formular.
		/// </summary>
		/// <param name="StockPrice"> NYSE composite price index
		/// <param name="ExercisePrice">Option price on which option will be natured
		/// <param name="InterestRate">The current rate of US Treasure Bill
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years)
		/// <param name="Volatility">The historical volatility
		/// <param name="DividendRate">The Dividend Rate
		/// <returns>Gamma
		public void BSGamma(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double Gamma)
		{
			string p_Error = "Error in BSGamma: ";
			double Dummy = 0.0;
			// Mode 4 gives a single gamma shared by calls and puts, so the second output slot is
			// an unused dummy.
			BSCore(4, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, DividendRate, 0, 0, 0, ref Gamma, ref Dummy);
		}

		/// <summary>
		/// The Black-Scholes implied volatility formular.
		/// </summary>
		/// <param name="StockPrice"> NYSE composite price index
		/// <param name="ExercisePrice">Option price on which option will be natured
		/// <param name="InterestRate">The current rate of US Treasure Bill
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years)
		/// <param name="DividendRate">The Dividend Rate
		/// <param name="CallValue">The Call premium
		/// <param name="MaxIter">The Maximum number of search iterations
		/// <returns>The estimated volatility
		/// <example>BSImpliedVolatility(290.189,305,0.006628674,0.280821918,0.0,12.6,500)</example>
		public double BSImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, 
			double CallValue, int MaxIter)
		{
			// This text prefixes any error raised by the core for this call.
			string p_Error = "Error in BSImpliedVolatility: ";
			double Dummy = 0;
			double BSImplVol = 0;
			//
			// Set the volatility to a default value.
			double Volatility = 0.10;
			// Mode 7 takes the call premium in the call slot, and BSCore ignores MaxIter. The
			// result stays a fraction, not a percentage.
			BSCore(7, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, DividendRate, CallValue, 0, MaxIter, ref BSImplVol, ref Dummy);
			// The search always ends inside its range, so no -1.0 sentinel comes back. Invalid
			// input throws before the search starts.
			return BSImplVol;
		}

		/// <summary>
		/// The Black-Scholes implied volatility formular.
		/// </summary>
		/// <param name="StockPrice"> NYSE composite price index
		/// <param name="ExercisePrice">Option price on which option will be natured
		/// <param name="InterestRate">The current rate of US Treasure Bill
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years)
		/// <param name="DividendRate">The Dividend Rate
		/// <param name="PutValue">The Put premium
		/// <param name="MaxIter">The Maximum number of search iterations
		/// <returns>The estimated volatility
		public double BSImpliedVolatilityPut(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double DividendRate, 
			double PutValue, int MaxIter)
		{
			string p_Error = "Error in BSImpliedVolatilityPut: ";
			double Dummy = 0;
			double PutImplVol = 0;
			//
			// Set the volatility to a default value.
			double Volatility = 0.10;
			// Mode 8 is the put search, so the premium goes in the put slot and the call slot
			// stays zero.
			BSCore(8, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, DividendRate, 0, PutValue, MaxIter, ref PutImplVol, ref Dummy);
			// Invalid input throws, so the value returned is always a volatility from the search.
			return PutImplVol;
		}

		///<summary>Standard version of BuyBlackScholesImpliedVol which calculates central price.
		public double BuyImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, 
			double TimeToMaturity, double Volatility, double DividendRate, 
			double BidPrice, int MaxIter, int IsCE)
		{
			string p_Error = "Error in BuyImpliedVolatility: ";
			double Dummy = 0.0, BSImplVol = 0.0;
			double CallLeg, PutLeg;
			// The call and put are priced at the caller's Volatility only to derive the second leg
			// below. They do not seed the implied-volatility search.
			double call = BSCallPrice(StockPrice,ExercisePrice,InterestRate,TimeToMaturity,Volatility,DividendRate);
			double put = BSPutPrice(StockPrice,ExercisePrice,InterestRate,TimeToMaturity,Volatility,DividendRate);
			// Any nonzero IsCE takes this branch, because Convert.ToBoolean treats every nonzero
			// int as true. The bid is used as the call leg and the put leg is derived by put-call
			// shifting. For example, with a bid of 5.0 and a model put of 2.0, the put leg is
			// 7.0.
			if (Convert.ToBoolean(IsCE))
			{			
				CallLeg = BidPrice;
				// A model put of exactly zero switches to the call-based shift, so the derived leg
				// is built from the model call instead.
				if (put != 0) 
					{PutLeg = BidPrice + put;}
				else
				{PutLeg = BidPrice - call;}
			}
			else						
			{				
				// This is the non-CE side, reached only when IsCE is zero. The bid becomes the
				// put leg and the call leg is derived from it.
				PutLeg = BidPrice;
				if (put != 0) 
				{CallLeg = BidPrice + call - put;}
				else
				{CallLeg = BidPrice + call;}		
			}
			//call method parameter valuse assignment			
			double PlaceholderVolatility = 0.10;
			// Mode 7 searches for a volatility that reproduces the call value passed in. The
			// 0.10 only has to pass the input check, since the search bisects the whole
			// volatility range.
			BSCore(7, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, PlaceholderVolatility, DividendRate, CallLeg, 0, MaxIter, ref BSImplVol, ref Dummy);
			// The core returns volatility as a fraction, and this method scales it by 100. A
			// fractional 0.25 is returned as 25.0, so callers get percentage points, unlike
			// BSImpliedVolatility.
			return BSImplVol*100;
		}

		///<summary>Standard version of SellBlackScholeImpliedVol which calculates central price.
		public double SellImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, 
			double TimeToMaturity, double Volatility, double DividendRate, 
			double OfferPrice, int MaxIter, int IsCE)
		{
			string p_Error = "Error in SellImpliedVolatility: ";
			double Dummy = 0.0, BSImplVol = 0.0;
			double CallLeg, PutLeg;
			// These prices, taken at the caller's Volatility, only feed the leg derivation. The
			// search itself bisects the whole volatility range, and the 0.10 below only passes
			// the input check.
			double call = BSCallPrice(StockPrice,ExercisePrice,InterestRate,TimeToMaturity,Volatility,DividendRate);
			double put = BSPutPrice(StockPrice,ExercisePrice,InterestRate,TimeToMaturity,Volatility,DividendRate);
			// Any nonzero IsCE counts as true here.
			if (Convert.ToBoolean(IsCE))
			{
				// With an offer of 4.0, a model put of 1.5 and a model call of 2.5, the put leg becomes 3.0.
				CallLeg = OfferPrice;
				if (put != 0)
					{PutLeg = OfferPrice + put - call;}
				else
					{PutLeg = OfferPrice - call;}
			}
			else
			{
				PutLeg = OfferPrice;
				if (put != 0)
				{CallLeg = OfferPrice - put;}
				else
				{CallLeg = OfferPrice + call;}
			}
			//call method parameter valuse assignment			
			double PlaceholderVolatility = 0.10;
			// Mode 8 searches against the put value slot, and the put leg is what gets
			// passed into that slot.
			BSCore(8, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, PlaceholderVolatility, DividendRate, 0, PutLeg, MaxIter, ref BSImplVol, ref Dummy);
			// The result is scaled to percentage points, like the buy side. A fraction of 0.18
			// comes back as 18.0.
			return BSImplVol*100; 
		}
		
		/// <summary>
		/// Routes a last traded price to the buy or the sell search depending on IsCE. The result
		/// is in percentage points, scaled by 100 in both branches.
		/// </summary>
		public double LTPImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, 
			double TimeToMaturity, double Volatility, double DividendRate, 
			double LTP, int MaxIter, int IsCE)
		{
			// Nonzero IsCE goes to the buy path and zero goes to the sell path. The buy call passes 1
			// and the sell call passes IsCE on as their own IsCE argument.
			if (Convert.ToBoolean(IsCE))
			{return BuyImpliedVolatility(StockPrice, ExercisePrice, InterestRate, TimeToMaturity, 
				Volatility, DividendRate, LTP, MaxIter, 1);}
			else
			{return SellImpliedVolatility(StockPrice, ExercisePrice, InterestRate, TimeToMaturity, 
				 Volatility, DividendRate, LTP, MaxIter, IsCE);} 
			
		}


		/// <summary>
		/// The Black-Scholes implied volatility skew formular.
		/// The function searches for the implied volatility at the specified options using the supplied call and put value for each option.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The exercise prices of options to be searched over.</param>
		/// <param name="InterestRate">The current rate of the constant T-Bill (r).</param>
		/// <param name="TimeToMaturity">The time to maturity of the options (in unit of years).  This function assumes times are measured in time to years.</param>
		/// <param name="DividendRate">The continuous dividend rate on the index.</param>
		/// <param name="CallValue">The option call value.</param>
		/// <param name="PutValue">The option put value.</param>
		/// <param name="MaxIter">The Maximum number of search iterations.</param>
		/// <param name="IVolatilityCall">The estimated volatility for the calls.</param>
		/// <param name="IVolatilityPut">The estimated volatility for the puts.</param>
		/// <example>double[] X, Y, Z, QAreCallVol, QAreVolPuts;
		///X = new double[5] {281.2894, 286.7733, 297.5139, 308.8796, 319.7331};
		///Y = new double[5] {230.5, 151.3, 52, 10.9, 0.5};
		///Z = new double[5] {0.3, 0.5, 5.1, 17.8, 29.5};
		///BSImpliedVolatilitySkew(306.0302,X,0.06628674,0.03607306,0,Y,Z,500,QAreCallVol,QAreVolPuts);
		///The price and call/put pairs were taken from SP500 options of May 5, 2000.</example>
		///<remarks>
		///The calculated implied volatility is expressed as a percentage.
		///If an error occurs during processing an arithmetic exception will be thrown.  Trap this exception in your code.
		///</remarks>
		public void BSImpliedVolatilitySkew(double StockPrice, ref double[] ExercisePrice, double InterestRate, 
			double TimeToMaturity, double DividendRate, ref double[] CallValue, ref double[] PutValue, int MaxIter,
			ref double[] IVolatilityCall, ref double[] IVolatilityPut)
		{
			// This text prefixes error messages raised during the skew run.
			string p_Error = "Error in BSImpliedVolatilitySkew";

			//
			// Initialize the returned arrays.
			IVolatilityCall = new double[0];
			IVolatilityPut  = new double[0];
			// Clears the shared status value before a new run, so the outcome of an earlier call
			// cannot leak into this one.
			_errorNumber = 0;
			//
			// Assign the client variables to the global work variables.
			_stockPrice = StockPrice;
			_timeToMaturity = TimeToMaturity;
			_dividendRate = DividendRate;
			_interestRate = InterestRate;
			_maxIter = MaxIter;
			// The row count comes from ExercisePrice alone. CallValue and PutValue are expected to
			// hold at least as many entries, one call and one put quote per strike.
			_itemCount        = ExercisePrice.GetLength(0);
			// The caller's arrays are stored by reference, not copied, so changing them while a
			// threaded run is in progress changes what the worker reads.
			_exercisePrices   = ExercisePrice;
			_callValues     = CallValue;
			_putValues      = PutValue;
			//
			// Initialize the return variables.
			IVolatilityCall = new double[_itemCount];
			IVolatilityPut  = new double[_itemCount];
			_callVolatilities         = IVolatilityCall;
			_putVolatilities          = IVolatilityPut;
			//
			// Check for a thread mode.
			if (m_ThreadMode)
			{
				InitWorker();
				// The thread is created only after InitWorker, and RunWorker is called with the
				// message prefix for this routine.
				_workerThread = new Thread(new ThreadStart(BSImpliedVolatilitySkewThd));
				RunWorker(p_Error);

				return;
			}
			else
				//
				// Start in the routine.
				BSImpliedVolatilitySkewThd();

		}

		/// <summary>
		/// The Black-Scholes put option formula.
		/// </summary>
		/// <param name="StockPrice"> NYSE composite price index
		/// <param name="ExercisePrice">Option price on which option will be natured
		/// <param name="InterestRate">The current rate of US Treasure Bill
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years)
		/// <param name="Volatility">The historical volatility
		/// <param name="DividendRate">The Dividend Rate
		/// <returns>Put Price
		/// <example>BSPutPrice(290.189,305,0.0552,0.006628674,0.280821918,12.6,500)</example>
		public double BSPutPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate)
		{
			string p_Error = "Error in BSPutPrice: ";
			double Dummy = 0.0, PPrice = 0.0;
			// Mode 1 fills only the put price. The second output is an unused dummy that keeps
			// its -999.0 sentinel.
			BSCore(1, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, DividendRate, 0, 0, 0, ref PPrice, ref Dummy);
			return PPrice;
		}

		/// <summary>
		/// The Black-Scholes put option price formula with calculated implied volatility
		/// </summary>
		/// <param name="StockPrice"> NYSE composite price index.</param>
		/// <param name="ExercisePrice">Option price on which option will be natured.</param>
		/// <param name="InterestRate">The current rate of US Treasure Bill.</param>
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years).</param>
		/// <param name="DividendRate">The Dividend Rate.</param>
		/// <param name="marketvalue">market value used to calculate implied vol.</param>
		/// <returns>Put Price uses implied vol instead of historic, so more accurate.</returns>
		/// <example>BSPutPrice(290.189,305,0.0552,0.006628674,0.280821918,12.6,500)</example>
		public double BSPutPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, double marketvalue)
		{
			string p_Error = "Error in BSPutPrice: ";
			double Dummy = 0.0, PPrice = 0.0;
			// This overload passes 100 as the iteration count and the market value in the put
			// slot, alongside the caller's Volatility, into mode 1.
			int MaxIter = 100;
			// Mode 1 writes only the put, priced at the caller's Volatility; it ignores the market
			// value and the iteration count, and the second output is an unused dummy.
			BSCore(1, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, DividendRate, 0, marketvalue, MaxIter, ref PPrice, ref Dummy);
			return PPrice;
		}
		/// <summary>
		/// The Black-Scholes rho formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current US Treasury bill rate.</param>
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years).</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="DividendRate">The Dividend Rate.</param>
		/// <returns>Rho</returns>
		public void BSRho(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, 
			double DividendRate, ref double CRho, ref double PRho)
		{
			string p_Error = "Error in BSRho: ";
			// Mode 6 returns call rho through the first output and put rho through the second.
			BSCore(6, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, DividendRate, 0, 0, 0, ref CRho, ref PRho);
		}

		/// <summary>
		/// The Black-Scholes theta formular.
		/// </summary>
		/// <param name="StockPrice"> NYSE composite price index
		/// <param name="ExercisePrice">Option price on which option will be natured
		/// <param name="InterestRate">The current rate of US Treasure Bill
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years)
		/// <param name="Volatility">The historical volatility
		/// <param name="DividendRate">The Dividend Rate
		/// <returns>Theta
		public void BSTheta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate
			, ref double CTheta, ref double PTheta)
		{
			string p_Error = "Error in BSTheta: ";
			// Mode 3 gives call theta first and put theta second.
			BSCore(3, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, DividendRate, 0, 0, 0, ref CTheta, ref PTheta);
		}

		/// <summary>
		/// The Black-Scholes vega formular.
		/// </summary>
		/// <param name="StockPrice"> NYSE composite price index
		/// <param name="ExercisePrice">Option price on which option will be natured
		/// <param name="InterestRate">The current rate of US Treasure Bill
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years)
		/// <param name="Volatility">The historical volatility
		/// <param name="DividendRate">The Dividend Rate
		/// <returns>Vega
		public void BSVega(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double DividendRate, ref double Vega)
		{
			string p_Error = "Error in BSVega: ";
			double Dummy = 0.0;
			// Mode 5 gives one vega shared by calls and puts, and the second slot is unused.
			BSCore(5, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, DividendRate, 0, 0, 0, ref Vega, ref Dummy);
		}

		/// <summary>
		///Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed members are released only on an explicit Dispose. On the finalizer path,
			// where disposing is false, they are left alone.
			if( disposing )
			{
				// The field may never have been created, so it is disposed only when it is set.
				if(components != null)
				{
					components.Dispose();
				}
			}
			// Base disposal runs last, after this component's own members have been released.
			base.Dispose( disposing );
		}
		/// <summary>
		/// The Flesaker-Hughston-84 call option price formula.
		/// </summary>
		/// <param name="StockPrice">100 NYSE composite price index</param>
		/// <param name="ExercisePrice">Option price on which option will be natured</param>
		/// <param name="InterestRate">The current rate of US Treasure Bill</param>
		/// <param name="CalDaysToMaturity">Calendar days to maturity</param>
		/// <param name="CalDaysPerYear">Calendar days in the year</param>
		/// <param name="TradingDaysToMaturity">The trading days to maturity</param>
		/// <param name="TradingDaysPerYear">The trading days in the year</param>
		/// <param name="Volatility">The historical volatility</param>
		/// <param name="DividendRate">The Dividend Rate</param>
		/// <returns>Call Price</returns>
		public double FR84CallPrice(double StockPrice, double ExercisePrice, double InterestRate, double CalDaysToMaturity, double CalDaysPerYear, 
			double TradingDaysToMaturity, double TradingDaysPerYear, double Volatility, double DividendRate)
		{
			string p_Error = "Error in FR84CallPrice:";
			double Dummy = 0.0, CPrice = 0.0;
			// FR84 uses four day counts instead of a single year fraction. For example, 12
			// calendar days out of 365 and 8 trading days out of 252 are passed separately and
			// combined inside the core.
			FR84Core(0, p_Error, StockPrice, ExercisePrice, InterestRate, 
				CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, Volatility, DividendRate, 
				0, 0, 0, ref CPrice, ref Dummy);
			return CPrice;
		}

		/// <summary>
		/// The Flesaker-Hughston-84 call and put delta formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current US Treasury bill rate.</param>
		/// <param name="CalDaysToMaturity">Calendar days to maturity.</param>
		/// <param name="CalDaysPerYear">Calendar days in the year.</param>
		/// <param name="TradingDaysToMaturity">The trading days to maturity.</param>
		/// <param name="TradingDaysPerYear">The trading days in the year.</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="DividendRate">The continuous dividend rate on the index.</param>
		/// <returns>Delta</returns>
		public void FR84Delta(double StockPrice, double ExercisePrice, double InterestRate, double CalDaysToMaturity, double CalDaysPerYear,
			double TradingDaysToMaturity, double TradingDaysPerYear, double Volatility, double DividendRate, ref double CDelta, ref double PDelta)
		{
			string p_Error = "Error in FR84Delta: ";
			// Call delta goes to the first output and put delta to the second.
			FR84Core(2, p_Error, StockPrice, ExercisePrice, InterestRate, 
				CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, Volatility, DividendRate, 
				0, 0, 0, ref CDelta, ref PDelta);
		}

		/// <summary>
		/// The Flesaker-Hughston-84 call and put gamma formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current US Treasury bill rate.</param>
		/// <param name="CalDaysToMaturity">Calendar days to maturity.</param>
		/// <param name="CalDaysPerYear">Calendar days in the year.</param>
		/// <param name="TradingDaysToMaturity">The trading days to maturity.</param>
		/// <param name="TradingDaysPerYear">The trading days in the year.</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="DividendRate">The continuous dividend rate on the index.</param>
		/// <returns>Gamma</returns>
		public void FR84Gamma(double StockPrice, double ExercisePrice, double InterestRate, double CalDaysToMaturity, 
			double CalDaysPerYear, double TradingDaysToMaturity, double TradingDaysPerYear, double Volatility, double DividendRate, ref double Gamma)
		{
			string p_Error = "Error in FR84Gamma: ";
			double Dummy = 0.0;
			// One gamma serves both calls and puts.
			FR84Core(4, p_Error, StockPrice, ExercisePrice, InterestRate, 
				CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, Volatility, DividendRate, 
				0, 0, 0, ref Gamma, ref Dummy);
		}

		/// <summary>
		/// The Flesaker-Hughston-84 implied volatility formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current rate of the constant T-Bill (r).</param>
		/// <param name="CalDaysToMaturity">Calendar days to maturity</param>
		/// <param name="CalDaysPerYear">Calendar days in the year.</param>
		/// <param name="TradingDaysToMaturity">The trading days to maturity.</param>
		/// <param name="TradingDaysPerYear">The trading days in the year.</param>
		/// <param name="DividendRate">The continuous dividend rate on the index.</param>
		/// <param name="CallValue">The option call value.</param>
		/// <param name="MaxIter">The Maximum number of search iterations.</param>
		/// <returns>The estimated volatility.</returns>
		public double FR84ImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, double CalDaysToMaturity, 
			double CalDaysPerYear, double TradingDaysToMaturity, double TradingDaysPerYear, double DividendRate,
			double CallValue, int MaxIter)
		{
			string p_Error = "Error in FR84ImpliedVolatility: ";
			double Dummy = 0.0, FR84IV = 0.0;
			//
			// Set the iteration search volatility.
			double Volatility = 0.10;
			// Mode 7 searches against the call value. The 10 percent volatility only passes the
			// input check.
			FR84Core(7, p_Error, StockPrice, ExercisePrice, InterestRate, 
				CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, Volatility, DividendRate, 
				CallValue, 0, MaxIter, ref FR84IV, ref Dummy);
			return FR84IV;
		}

		/// <summary>
		/// The Flesaker-Hughston-84 implied volatility formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current rate of the constant T-Bill (r).</param>
		/// <param name="CalDaysToMaturity">Calendar days to maturity</param>
		/// <param name="CalDaysPerYear">Calendar days in the year.</param>
		/// <param name="TradingDaysToMaturity">The trading days to maturity</param>
		/// <param name="TradingDaysPerYear">The trading days in the year.</param>
		/// <param name="DividendRate">The continuous dividend rate on the index.</param>
		/// <param name="PutValue">The option put value.</param>
		/// <param name="MaxIter">The Maximum number of search iterations.</param>
		/// <returns>The estimated volatility.</returns>
		/// <remarks>
		/// </remarks>
		public double FR84ImpliedVolatilityPut(double StockPrice, double ExercisePrice, double InterestRate, double CalDaysToMaturity, 
			double CalDaysPerYear, double TradingDaysToMaturity, double TradingDaysPerYear, double DividendRate,
			double PutValue, int MaxIter)
		{
			string p_Error = "Error in FR84ImpliedVolatilityPut: ";
			double Dummy = 0.0, FR84IV = 0.0;
			//
			// Set Volatility to a default value of 10%.
			double Volatility = 0.10;
			// The put search uses the put slot and leaves the call slot zero.
			FR84Core(8, p_Error, StockPrice, ExercisePrice, InterestRate, 
				CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, Volatility, DividendRate, 
				0, PutValue, MaxIter, ref FR84IV, ref Dummy);
			return FR84IV;
		}

		/// <summary>
		/// The Flesaker-Hughston-84 implied volatility skew formular.
		/// The function searches for the implied volatility at the specified options using the supplied call and put value for each option.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The exercise prices of options to be searched over.</param>
		/// <param name="InterestRate">The current rate of the constant T-Bill (r).</param>
		/// <param name="CalDaysToMaturity">Calendar days to maturity</param>
		/// <param name="CalDaysPerYear">Calendar days in the year.</param>
		/// <param name="TradingDaysToMaturity">The trading days to maturity</param>
		/// <param name="TradingDaysPerYear">The trading days in the year.</param>
		/// <param name="DividendRate">The continuous dividend rate on the index.</param>
		/// <param name="CallValue">The option call value.</param>
		/// <param name="PutValue">The option put value.</param>
		/// <param name="MaxIter">The Maximum number of search iterations.</param>
		/// <param name="IVolatilityCall">The estimated volatility for the calls.</param>
		/// <param name="IVolatilityPut">The estimated volatility for the puts.</param>
		/// <example>double[] X, Y, Z, QAreCallVol, QAreVolPuts;
		///X = new double[5] {281.2894, 286.7733, 297.5139, 308.8796, 319.7331};
		///Y = new double[5] {230.5, 151.3, 52, 10.9, 0.5};
		///Z = new double[5] {0.3, 0.5, 5.1, 17.8, 29.5};
		///FR84ImpliedVolatilitySkew(306.0302,X,0.06628674,0.032876712,0.003156164,0.036073062,0,0,Y,Z,500,QAreCallVol,QAreVolPuts);
		///The price and call/put pairs were taken from SP500 options of May 5, 2000.</example>
		///<remarks>
		///The calculated implied volatility is expressed as a percentage.
		///If an error occurs during processing an arithmetic exception will be thrown.  Trap this exception in your code.
		public void FR84ImpliedVolatilitySkew(double StockPrice, ref double[] ExercisePrice, double InterestRate, double CalDaysToMaturity, double CalDaysPerYear,
			double TradingDaysToMaturity, double TradingDaysPerYear, double DividendRate, ref double[] CallValue, ref double[] PutValue, int MaxIter,
			ref double[] IVolatilityCall, ref double[] IVolatilityPut)
		{
			string p_Error = "Error in FR84ImpliedVolatilitySkew";

			//
			// Initialize the returned arrays.
			IVolatilityCall = new double[0];
			IVolatilityPut  = new double[0];
			// Resets the shared status before the run starts.
			_errorNumber = 0;
			//
			// Assign the client variables to the global work variables.
			_stockPrice       = StockPrice;
			_calDaysToMaturity     = CalDaysToMaturity;
			_calDaysPerYear    = CalDaysPerYear;
			_tradingDaysToMaturity  = TradingDaysToMaturity; 
			_tradingDaysPerYear = TradingDaysPerYear; 
			_dividendRate        = DividendRate;
			_interestRate         = InterestRate;
			_maxIter        = MaxIter;
			// The strike count sets the size of both result arrays. The value arrays are expected
			// to be at least this long.
			_itemCount              = ExercisePrice.GetLength(0);
			_exercisePrices        = ExercisePrice;
			_callValues          = CallValue;
			_putValues           = PutValue;
			//
			// Initialize the return variables.
			IVolatilityCall = new double[_itemCount];
			IVolatilityPut  = new double[_itemCount];
			_callVolatilities         = IVolatilityCall;
			_putVolatilities          = IVolatilityPut;
			//
			// Check for a thread mode.
			if (m_ThreadMode)
			{
				InitWorker();
				_workerThread = new Thread(new ThreadStart(FR84ImpliedVolatilitySkewThd));
				RunWorker(p_Error);

				return;
			}
			else
				//
				// Start in the routine.
				FR84ImpliedVolatilitySkewThd();

		}

		/// <summary>
		/// The Flesaker-Hughston-84 put option price formula.
		/// </summary>
		/// <param name="StockPrice"> NYSE composite price index.</param>
		/// <param name="ExercisePrice">Option price on which option will be natured</param>
		/// <param name="InterestRate">The current rate of US Treasure Bill.</param>
		/// <param name="CalDaysToMaturity">Calendar days to maturity</param>
		/// <param name="CalDaysPerYear">Calendar days in the year.</param>
		/// <param name="TradingDaysToMaturity">The trading days to maturity.</param>
		/// <param name="TradingDaysPerYear">The trading days in the year.</param>
		/// <param name="Volatility">The historical volatility</param>
		/// <param name="DividendRate">The Dividend Rate</param>
		/// <returns>Put Price</returns>
		public double FR84PutPrice(double StockPrice, double ExercisePrice, double InterestRate, double CalDaysToMaturity, double CalDaysPerYear, 
			double TradingDaysToMaturity, double TradingDaysPerYear, double Volatility, double DividendRate)
		{
			string p_Error = "Error in FR84PutPrice: ";
			double Dummy = 0.0, PPrice = 0.0;
			// Mode 1 here returns the put through the first output.
			FR84Core(1, p_Error, StockPrice, ExercisePrice, InterestRate, 
				CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, Volatility, DividendRate, 
				0, 0, 0, ref PPrice, ref Dummy);
			return PPrice;
		}

		/// <summary>
		/// The Flesaker-Hughston-84 call and put rho formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current US Treasury bill rate.</param>
		/// <param name="CalDaysToMaturity">Calendar days to maturity.</param>
		/// <param name="CalDaysPerYear">Calendar days in the year.</param>
		/// <param name="TradingDaysToMaturity">The trading days to maturity.</param>
		/// <param name="TradingDaysPerYear">The trading days in the year.</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="DividendRate">The continuous dividend rate on the index.</param>
		/// <returns>Rho</returns>
		public void FR84Rho(double StockPrice, double ExercisePrice, double InterestRate, double CalDaysToMaturity, double CalDaysPerYear, 
			double TradingDaysToMaturity, double TradingDaysPerYear, double Volatility, double DividendRate, ref double CRho, ref double PRho)
		{
			string p_Error = "Error in FR84Rho: ";
			// Call rho first, then put rho.
			FR84Core(6, p_Error, StockPrice, ExercisePrice, InterestRate, 
				CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, Volatility, DividendRate, 
				0, 0, 0, ref CRho, ref PRho);
		}

		/// <summary>
		/// The Flesaker-Hughston-84 call and put theta formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current US Treasury bill rate.</param>
		/// <param name="CalDaysToMaturity">Calendar days to maturity.</param>
		/// <param name="CalDaysPerYear">Calendar days in the year.</param>
		/// <param name="TradingDaysToMaturity">The trading days to maturity.</param>
		/// <param name="TradingDaysPerYear">The trading days in the year.</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="DividendRate">The continuous dividend rate on the index.</param>
		/// <returns>Theta</returns>
		public void FR84Theta(double StockPrice, double ExercisePrice, double InterestRate, double CalDaysToMaturity, double CalDaysPerYear, 
			double TradingDaysToMaturity, double TradingDaysPerYear, double Volatility, double DividendRate, ref double CTheta, ref double PTheta)
		{
			string p_Error = "Error in FR84Theta: ";
			// Call theta first, then put theta.
			FR84Core(3, p_Error, StockPrice, ExercisePrice, InterestRate, 
				CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, Volatility, DividendRate, 
				0, 0, 0, ref CTheta, ref PTheta);
		}

		/// <summary>
		/// The Flesaker-Hughston-84 call and put vega formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current US Treasury bill rate.</param>
		/// <param name="CalDaysToMaturity">Calendar days to maturity.</param>
		/// <param name="CalDaysPerYear">Calendar days in the year.</param>
		/// <param name="TradingDaysToMaturity">The trading days to maturity.</param>
		/// <param name="TradingDaysPerYear">The trading days in the year.</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="DividendRate">The continuous dividend rate on the index.</param>
		/// <returns>Vega</returns>
		public void FR84Vega(double StockPrice, double ExercisePrice, double InterestRate, double CalDaysToMaturity, double CalDaysPerYear, 
			double TradingDaysToMaturity, double TradingDaysPerYear, double Volatility, double DividendRate, ref double Vega)
		{
			string p_Error = "Error in FR84Vega: ";
			double Dummy = 0.0;
			// Single vega, with the second slot unused.
			FR84Core(5, p_Error, StockPrice, ExercisePrice, InterestRate, 
				CalDaysToMaturity, CalDaysPerYear, TradingDaysToMaturity, TradingDaysPerYear, Volatility, DividendRate, 
				0, 0, 0, ref Vega, ref Dummy);
		}

		/// <summary>
		/// N Garman-and-Kohlhagen call option price formula.
		/// </summary>
		/// <param name="StockPrice">100 NYSE composite price index</param>
		/// <param name="ExercisePrice">Option price on which option will be natured</param>
		/// <param name="InterestRate">The current rate of US Treasure Bill</param>
		/// <param name="TimeToMaturity">The natrured time of option in unit of years</param>
		/// <param name="Volatility">The historical volatility</param>
		/// <param name="ForeignRate">The continuous foreign risk-free interest rate.</param>
		/// <returns>Call Price</returns>
		public double GKCallPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double ForeignRate)
		{
			string p_Error = "Error in GKCallPrice:";
			double Dummy = 0.0, CPrice = 0.0;
			// For GK the ForeignRate takes the position that holds the dividend rate in the
			// Black-Scholes core calls.
			GKCore(0, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, ForeignRate, 0, 0, 0, ref CPrice, ref Dummy);
			return CPrice;
		}

		/// <summary>
		/// The Garman-Kohlhagen calc and put delta formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current US Treasury bill rate.</param>
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years).</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="ForeignRate">The continuous foreign risk-free interest rate.</param>
		/// <returns>Delta</returns>
		public void GKDelta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, 
			double Volatility, double ForeignRate, ref double CDelta, ref double PDelta)
		{
			string p_Error = "Error in GKDelta: ";
			// Call delta first, then put delta.
			GKCore(2, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, ForeignRate, 0, 0, 0, ref CDelta, ref PDelta);
		}

		/// <summary>
		/// The Garman-Kohlhagen call and put gamma formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current US Treasury bill rate.</param>
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years).</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="ForeignRate">The continuous foreign risk-free interest rate.</param>
		/// <returns>Gamma</returns>
		public void GKGamma(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, 
			double Volatility, double ForeignRate, ref double Gamma)
		{
			string p_Error = "Error in GKGamma: ";
			double Dummy = 0.0;
			// One gamma for both calls and puts.
			GKCore(4, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, ForeignRate, 0, 0, 0, ref Gamma, ref Dummy);
		}

		/// <summary>
		/// Garman-Kohlhagen implied volatility formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current rate of the constant T-Bill (r).</param>
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years)</param>
		/// <param name="ForeignRate">The continuous foreign risk-free interest rate.</param>
		/// <param name="CallValue">The option call value.</param>
		/// <param name="MaxIter">The Maximum number of search iterations.</param>
		/// <returns>The estimated volatility.</returns>
		public double GKImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, 
			double ForeignRate, double CallValue, int MaxIter)
		{
			string p_Error = "Error in GKImpliedVolatility: ";
			double Dummy = 0.0, GKIV = 0.0;
			//
			// Set the search volatility.
			double Volatility = 0.10;
			// 0.10 only passes the input check. The result comes back as a fraction.
			GKCore(7, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, ForeignRate, CallValue, 0, MaxIter, ref GKIV, ref Dummy);
			return GKIV;
		}

		/// <summary>
		/// The Garman-Kohlhagen implied volatility formular.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current rate of the constant T-Bill (r).</param>
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years).</param>
		/// <param name="ForeignRate">The continuous foreign risk-free interest rate.</param>
		/// <param name="PutValue">The option put value.</param>
		/// <param name="MaxIter">The Maximum number of search iterations.</param>
		/// <returns>The estimated volatility.</returns>
		public double GKImpliedVolatilityPut(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, 
			double ForeignRate, double PutValue, int MaxIter)
		{
			string p_Error = "Error in GKImpliedVolatilityPut: ";
			double Dummy = 0.0, GKIV = 0.0;
			//
			// Set the search volatility.
			double Volatility = 0.10;
			// Put search, with the call slot left zero.
			GKCore(8, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, ForeignRate, 0, PutValue, MaxIter, ref GKIV, ref Dummy);
			return GKIV;
		}

		/// <summary>
		/// The Garman-Kohlhagen implied volatility skew function.
		/// The function searches for the implied volatility at the specified options using the supplied 
		/// call and put value for each option.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The exercise prices of options to be searched over.</param>
		/// <param name="InterestRate">The current rate of the constant T-Bill (r).</param>
		/// <param name="TimeToMaturity">The time to maturity of the options (in unit of years).  This function assumes times are measured in time to years.</param>
		/// <param name="ForeignRate">The continuous foreign risk-free interest rate.</param>
		/// <param name="CallValue">The option call value.</param>
		/// <param name="PutValue">The option put value.</param>
		/// <param name="MaxIter">The Maximum number of search iterations.</param>
		/// <param name="IVolatilityCall">The estimated volatility for the calls.</param>
		/// <param name="IVolatilityPut">The estimated volatility for the puts.</param>
		/// <example>double[] X, Y, Z, QAreCallVol, QAreVolPuts;
		///X = new double[5] {109.4,109.8,111.8,113.9,115.9};
		///Y = new double[5] {24.9,16.4,7.1,2.1,0.5};
		///Z = new double[5] {0.8,1.1,2.3,4.4,4.5};
		///GKImpliedVolatilitySkew(109.8,X,0.052,0.133616438,0.00903,Y,Z,500,QAreCallVol,QAreVolPuts);
		///The price and call/put pairs were taken from Japanese Y options on February 15, 2002.</example>
		///<remarks>
		///The calculated implied volatility is expressed as a percentage.
		///If an error occurs during processing an arithmetic exception will be thrown.  Trap this exception in your code.
		public void GKImpliedVolatilitySkew(double StockPrice, ref double[] ExercisePrice, double InterestRate, double TimeToMaturity,
			double ForeignRate, ref double[] CallValue, ref double[] PutValue, int MaxIter,
			ref double[] IVolatilityCall, ref double[] IVolatilityPut)
		{
			string p_Error = "Error in GKImpliedVolatilitySkew";
			// Only this skew routine and the MJD one pass the rate through EnsureNonZero before
			// storing it, so the stored rate can differ from the value the caller passed in.
			InterestRate = EnsureNonZero(InterestRate);
			//
			// Initialize the returned arrays.
			IVolatilityCall = new double[0];
			IVolatilityPut  = new double[0];
			// Clears the shared status before the run.
			_errorNumber = 0;
			//
			// Assign the client variables to the global work variables.
			_stockPrice = StockPrice;
			_timeToMaturity = TimeToMaturity;
			// GK stores the foreign rate where the other routines store a dividend rate.
			_foreignRate = ForeignRate;
			_interestRate = InterestRate;
			_maxIter = MaxIter;
			// Both result arrays take their length from ExercisePrice.
			_itemCount = ExercisePrice.GetLength(0);
			_exercisePrices = ExercisePrice;
			_callValues = CallValue;
			_putValues = PutValue;
			//
			// Initialize the return variables.
			IVolatilityCall = new double[_itemCount];
			IVolatilityPut  = new double[_itemCount];
			_callVolatilities = IVolatilityCall;
			_putVolatilities = IVolatilityPut;
			//
			// Check for a thread mode.
			if (m_ThreadMode)
			{
				InitWorker();
				_workerThread = new Thread(new ThreadStart(GKImpliedVolatilitySkewThd));
				RunWorker(p_Error);

				return;
			}
			else
				//
				// Start in the routine.
				GKImpliedVolatilitySkewThd();
		}

		/// <summary>
		/// The Garmen-and-Kohlhagen put option generalized Black-Scholes model.
		/// </summary>
		/// <param name="StockPrice">100 NYSE composite price index</param>
		/// <param name="ExercisePrice">Option price on which option will be natured</param>
		/// <param name="InterestRate">The current rate of US Treasure Bill</param>
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years)</param>
		/// <param name="Volatility">The historical volatility</param>
		/// <param name="ForeignRate">The continuous foreign risk-free interest rate.</param>
		/// <returns>Put Price</returns>
		public double GKPutPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double ForeignRate)
		{
			string p_Error = "Error in GKPutPrice: ";
			double Dummy = 0.0, PPrice = 0.0;
			// Mode 1 puts the put price in the first output.
			GKCore(1, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, ForeignRate, 0, 0, 0, ref PPrice, ref Dummy);
			return PPrice;
		}

		/// <summary>
		/// Garman-and-Kohlhagen call and put rho formular.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current US Treasury bill rate.</param>
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years).</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="ForeignRate">The continuous foreign risk-free interest rate.</param>
		/// <returns>Rho</returns>
		public void GKRho(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, 
			double Volatility, double ForeignRate, ref double CRho, ref double PRho)
		{
			string p_Error = "Error in GKRho: ";
			// Call rho first, then put rho.
			GKCore(6, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, ForeignRate, 0, 0, 0, ref CRho, ref PRho);
		}

		/// <summary>
		/// The Garman-Kohlhagen call and put theta formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current US Treasury bill rate.</param>
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years).</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="ForeignRate">The continuous foreign risk-free interest rate.</param>
		/// <returns>Theta</returns>
		public void GKTheta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, 
			double Volatility, double ForeignRate, ref double CTheta, ref double PTheta)
		{
			string p_Error = "Error in GKTheta: ";
			// Call theta first, then put theta.
			GKCore(3, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, ForeignRate, 0, 0, 0, ref CTheta, ref PTheta);
		}

		/// <summary>
		/// The Garman-and-Kohlhagen call and put vega formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current US Treasury bill rate.</param>
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years).</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="ForeignRate">The continuous foreign risk-free interest rate.</param>
		/// <returns>Vega</returns>
		public void GKVega(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, double ForeignRate, ref double Vega)
		{
			string p_Error = "Error in GKVega: ";
			double Dummy = 0.0;
			// Single vega, with a dummy second output.
			GKCore(5, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, ForeignRate, 0, 0, 0, ref Vega, ref Dummy);
		}

		/// <summary>
		/// Calculates historical volatility of spot prices and a specified number of trading days on Sheet.
		/// </summary>
		/// <param name="Prices">The price data with an implied assumption that data is ordered by time (down).
		/// Assumes the array is rank 2.</param>
		/// <param name="TradingDays">The number of time intervals to use in the calculation.</param>
		/// <returns>The collection of historical volatilities.</returns>
		/// <remarks>TradingDays must be less than the number of rows for Prices.  Only rank 2 arrays will produce
		/// results using this method.</remarks>
		/// <example>
		/// double[,] X = new double[20, 2];
		/// for(int i=0; i<X.GetUpperBound(0)+1; i++)
		///	{
		///		for(int j=0; j<X.GetUpperBound(1)+1; j++)
		///		{
		///			X[i,j] = 1.1;
		///		}
		///	}
		/// Vh = HistoricalVolatility(ref X, 11);
		/// </example>
		public double[] HistoricalVolatility(ref double[,] Prices, int TradingDays)
		{
			string p_Error = "Error in HistoricalVolatility";
			// Rows are the time steps and columns are separate price series. One volatility is
			// produced per column.
			int NbrRows    = Prices.GetLength(0);
			int NbrCols    = Prices.GetLength(1);
			// Every entry starts at -999.0. Columns still holding -999.0 afterwards were not
			// computed, for example when the input check fails or while a threaded run is still
			// going.
			double[] Volatilities = new double[NbrCols];
			for(int i=0; i<NbrCols; i++)
			{Volatilities[i] = -999.0;}

			// A nonzero status from CheckHist skips the whole calculation and leaves the -999.0
			// placeholders in place.
			_errorNumber = CheckHist(p_Error, ref Prices, TradingDays);
			if (_errorNumber != 0)
				p_Error += " Invalid input parameter(s).";
			//
			// Start the threads when the dimensions are consistent.
			if (_errorNumber == 0)
			{
				p_Error       = NoErrorText;
				// The worker reads the prices and the window length from shared fields, and writes
				// into the same array that is returned below.
				_priceMatrix       = Prices;
				_tradingDays = TradingDays;
				_volatilities       = Volatilities;
				if (m_ThreadMode)
				{
					InitWorker();
					_workerThread = new Thread(new ThreadStart(HistoricalVolatilityWorker));
					RunWorker(p_Error);
					// The array is returned while the worker may still be writing to it, so it can
					// hold -999.0 values when first read.
					return Volatilities;
				}
				else
					HistoricalVolatilityWorker();
			}
			// Without thread mode the array is fully computed at this point.
			return Volatilities;

		}

		/// <summary>
		/// Calculates historical volatility of spot prices on Sheet.
		/// </summary>
		/// <param name="Prices">The collection of prices</param>
		/// <param name="TradingDays">The number of time intervals to use in the calculation.</param>
		/// <returns>The collection of historical volatilities.</returns>
		/// <example>
		/// double[] X = new double[20];
		/// for(int i=0; i<X.Length; i++)		
		/// {
		///		X[i] = 1.1;
		///	}
		/// double Vh = HistoricalVolatility1(ref X, 11);
		/// </example>
		public double HistoricalVolatility1(ref double[] Prices, int TradingDays)
		{
			string p_Error = "Error in HistoricalVolatility1";
			int NbrRows    = Prices.GetLength(0);
			// -999.0 is returned when the check rejects the input.
			double RetVal  = -999.0;

			// CheckHist1 validates the one-dimensional series against the TradingDays window.
			_errorNumber = CheckHist1(p_Error, ref Prices, TradingDays);
			if (_errorNumber != 0)
				p_Error += " Invalid input parameter(s).";
			//Return if there is invalid data.
			if (_errorNumber != 0)
				return RetVal;
			//
			// Start the threads when the dimensions are consistent.
			p_Error       = NoErrorText;
			// The worker reads the series and the window from shared fields.
			_priceVector       = Prices;
			_tradingDays = TradingDays;
			// The result is read from a shared field right after the worker is started, so in
			// thread mode the value returned may not come from this run.
			if (m_ThreadMode)
			{
				InitWorker();
				_workerThread = new Thread(new ThreadStart(HistoricalVolatility1Worker));
				RunWorker(p_Error);
			}
			else
				HistoricalVolatility1Worker();
			//
			// Return the calculated value.
			return _volatility;

		}

		/// <summary>
		/// Loads a MATLAB options file.
		/// </summary>
		/// <param name="X">The Spereadsheet range to be loaded.</param>
		/// <param name="FileName">The full path name of the file.</param>
		/// <exception cref="ApplicationException">Error trapping is included in all methods.</exception>
		/// <remarks>This version reads in column major order.  Array size information is stored in the 
		/// file before the large array of data.</remarks>
		public void LoadData(ref double[] X, string FileName)
		{
			// The array starts at length 1 only as a placeholder until the row count has been read
			// from the file.
			Int64 p_NbrRows   = 1;

			string p_Error = "Error in LoadData:";

			// The file is checked before any state is changed.
			CheckFile(p_Error, FileName);
			_fileName = FileName;
			//
			// Initialize the return range.
			X      = new Double[p_NbrRows];
			_dataVector = X;
			//
			// Start the processing when the dimensions are consistent.
			if (m_ThreadMode)
			{
				// The first pass reads the size information. StartAndWait is called here, unlike the
				// second pass below, which uses RunWorker.
				InitWorker();
				_workerThread = new Thread(new ThreadStart(CountVectorWorker));
				StartAndWait(ref p_Error);
			}
			else
				CountVectorWorker();
			bool p_RowsVerified = true;
			// The first pass left the row count in the shared count field, and the final array is
			// sized from it.
			p_NbrRows = _itemCount;
			CheckRows(p_Error,p_NbrRows);
			//
			// Process the data when there is information.
			if (p_RowsVerified)
			{
				//
				// Initialize the return range.
				X      = new Double[p_NbrRows];
				_dataVector = X;
				//
				// Start the processing.
				if (m_ThreadMode)
				{
					// The second pass fills the array it was handed through the shared field.
					InitWorker();
					_workerThread = new Thread(new ThreadStart(ReadVectorWorker));
					RunWorker(p_Error);
				}
				else
					ReadVectorWorker();
			}
		}

		/// <summary>
		/// Loads a vector written on one line with a delimiter between values.
		/// </summary>
		/// <param name="X">The range to be loaded.</param>
		/// <param name="FileName">The full path name of the file.</param>
		/// <param name="Delimiter">0 space, 1 comma, 2 tab.</param>
		/// <exception cref="ApplicationException">Error trapping is included in all methods.</exception>
		public void LoadData(ref double[] X, string FileName, int Delimiter)
		{
			Int64 p_NbrRows   = 1;

			string p_Error = "Error in LoadData:";

			CheckFile(p_Error, FileName);
			CheckLoadDelimiter(p_Error, FileName, Delimiter);
			_fileName = FileName;
			_delimiter = Delimiter;
			//
			// Initialize the return range.
			X      = new Double[p_NbrRows];
			_dataVector = X;
			//
			// The first pass counts the items.
			if (m_ThreadMode)
			{
				InitWorker();
				_workerThread = new Thread(new ThreadStart(CountDelimitedVectorWorker));
				StartAndWait(ref p_Error);
			}
			else
				CountDelimitedVectorWorker();
			p_NbrRows = _itemCount;
			CheckRows(p_Error,p_NbrRows);
			//
			// Initialize the return range.
			X      = new Double[p_NbrRows];
			_dataVector = X;
			//
			// The second pass reads the items.
			if (m_ThreadMode)
			{
				InitWorker();
				_workerThread = new Thread(new ThreadStart(ReadDelimitedVectorWorker));
				RunWorker(p_Error);
			}
			else
				ReadDelimitedVectorWorker();
		}

		/// <summary>
		/// Loads a MATLAB options file.
		/// </summary>
		/// <param name="X">The range to be loaded.</param>
		/// <param name="FileName">The full path name of the file.</param>
		/// <param name="Delimiter">The character specification for any delimiter in the file.  Blanks are valid
		/// values.</param>
		/// <exception cref="ApplicationException">Error trapping is included in all methods.</exception>
		/// <remarks>This version reads in column major order.  Array size information is stored in the 
		/// file before the large array of data.</remarks>
		public void LoadData(ref double[,] X, string FileName, int Delimiter)
		{
			// Both dimensions start at 1 as placeholders until the file has been sized.
			Int64 p_NbrCols      = 1;
			Int64 p_NbrRows      = 1;

			string p_Error = "Error in LoadData:";

			CheckFile(p_Error, FileName);
			// The delimiter is validated against the file before loading.
			CheckLoadDelimiter(p_Error, FileName, Delimiter);
			_fileName    = FileName;
			_delimiter = Delimiter;
			//
			// Initialize the return range.
			X = new Double[p_NbrRows,p_NbrCols];
			_dataMatrix = X;
			//
			// Start the processing when the dimensions are consistent.
			if (m_ThreadMode)
			{
				InitWorker();
				_workerThread = new Thread(new ThreadStart(CountMatrixWorker));
				// The sizing pass ends with StartAndWait, and its results are read just below.
				StartAndWait(ref p_Error);
			}
			else
				CountMatrixWorker();
			// The sizing pass sets the verified flag and both dimensions. These three reads depend
			// on that pass having finished.
			bool p_RowsVerified = _rowsConsistent;
			p_NbrRows = _rowCount;
			p_NbrCols = _itemCount;
			// The dimensions are checked before the array is allocated at that size.
			CheckMatrixSize(p_Error,p_NbrRows,p_NbrCols);
			CheckRowsConsistent(p_Error, FileName, p_RowsVerified);
			//
			// Process the data when there is information.
			if (p_RowsVerified)
			{
				//
				// Initialize the return range.
				X = new Double[p_NbrRows,p_NbrCols];
				_dataMatrix = X;
				//
				// Start the processing.
				if (m_ThreadMode)
				{
					// The second pass fills the shared two-dimensional array.
					InitWorker();
					_workerThread = new Thread(new ThreadStart(ReadMatrixWorker));
					RunWorker(p_Error);
				}
				else
					ReadMatrixWorker();
			}
		}

		/// <summary>
		/// Merton (1976) Jump-Diffusion call Option Pricing formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.  This parameter is normalized to 100 in the S.Core function. K Variable</param>
		/// <param name="ExercisePrice">The option exercise prices.</param>
		/// <param name="InterestRate">The current rate of the constant T-Bill (r).</param>
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years).</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="Gamma">The option jump size.</param>
		/// <param name="Lambda">The jump frequency.</param>
		/// <returns>Call estimate.</returns>
		/// <example>MJDCallPrice(109.4,85,0.052,0.133616438,0.104919707,0.209839413,1.1)</example>
		public double MJDCallPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, 
			double Gamma, double Lambda)
		{
			string p_Error = "Error in MJDCallPrice:";
			double Dummy = 0.0, CPrice = 0.0;
			// Merton takes two extra inputs, Gamma for jump size and Lambda for jump frequency.
			// They occupy separate slots, so the core call has one argument more than the
			// Black-Scholes calls.
			MJDCore(0, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, Gamma, Lambda, 0, 0, 0, ref CPrice, ref Dummy);
			return CPrice;
		}

		/// <summary>
		/// Merton (1976) Jump-Diffusion Delta formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current US Treasury bill rate.</param>
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years).</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="Gamma">The option jump size</param>
		/// <param name="Lambda">The jump frequency.</param>
		/// <returns>Delta</returns>
		public void MJDDelta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, 
			double Volatility, double Gamma, double Lambda, ref double CDelta, ref double PDelta)
		{
			string p_Error = "Error in MJDDelta: ";
			// Call delta first, then put delta.
			MJDCore(2, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, Gamma, Lambda, 0, 0, 0, ref CDelta, ref PDelta);
		}

		/// <summary>
		/// Merton (1976) Jump-Diffusion Model Gamma
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current US Treasury bill rate.</param>
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years).</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="GammaJ">The option jump size.</param>
		/// <param name="Lambda">The jump frequency.</param>
		/// <returns>Gamma</returns>
		public void MJDGamma(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity,
			double Volatility, double GammaJ, double Lambda, ref double Gamma)
		{
			string p_Error = "Error in MJDGamma: ";
			double Dummy = 0.0;
			// GammaJ is the jump size, and the gamma result goes to the Gamma output.
			MJDCore(4, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, GammaJ, Lambda, 0, 0, 0, ref Gamma, ref Dummy);
		}

		/// <summary>
		/// Merton (1976) Jump-Diffusion implied volatility formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current rate of the constant T-Bill (r).</param>
		/// <param name="TimeToMaturity">The natrured time of option.</param>
		/// <param name="CallValue">The option call value.</param>
		/// <param name="Gamma">The option jump size.</param>
		/// <param name="Lambda">The jump frequency.</param>
		/// <param name="MaxIter">The Maximum number of search iterations.</param>
		/// <exception cref="ApplicationException">Error trapping is included in all methods.</exception>
		/// <returns>The estimated Black-Scholes implied volatility.</returns>
		///<example>MJDImpliedVolatility(109.4,85.0,0.052,0.133616438,29.8,1.1,0.5,1000)</example>
		public double MJDImpliedVolatility(double StockPrice, double ExercisePrice, double InterestRate, 
			double TimeToMaturity, double CallValue, double Gamma, double Lambda, int MaxIter)
		{
			string p_Error = "Error in MJDImpliedVolatility: ";
			double Dummy = 0.0, MJDIV = 0.0;
			//
			// Set the search volatility.
			double Volatility = 0.10;
			// 0.10 only passes the input check, and mode 7 holds the jump inputs at the caller's
			// values.
			MJDCore(7, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, Gamma, Lambda, CallValue, 0, MaxIter, ref MJDIV, ref Dummy);
			return MJDIV;
		}

		/// <summary>
		/// Merton (1976) Jump-Diffusion implied volatility formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current rate of the constant T-Bill (r).</param>
		/// <param name="TimeToMaturity">The natrured time of option.</param>
		/// <param name="PutValue">The option put value.</param>
		/// <param name="Gamma">The option jump size.</param>
		/// <param name="Lambda">The jump frequency.</param>
		/// <param name="MaxIter">The Maximum number of search iterations.</param>
		/// <exception cref="ApplicationException">Error trapping is included in all methods.</exception>
		/// <returns>The estimated Black-Scholes implied volatility.</returns>
		///<example>MJDImpliedVolatility(109.4,151.5,0.052,0.133616438,42.5,1.1,0.5,1000)</example>
		public double MJDImpliedVolatilityPut(double StockPrice, double ExercisePrice, double InterestRate, 
			double TimeToMaturity, double PutValue, double Gamma, double Lambda, int MaxIter)
		{
			string p_Error = "Error in MJDImpliedVolatilityPut: ";
			double Dummy = 0.0, MJDIV = 0.0;
			//
			// Set the search volatility.
			double Volatility = 0.10;
			// Put search, with the call slot left zero.
			MJDCore(8, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, Gamma, Lambda, 0, PutValue, MaxIter, ref MJDIV, ref Dummy);
			return MJDIV;
		}

		/// <summary>
		/// Merton (1976) Jump-Diffusion implied volatility skew function.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.  This parameter is normalized to 100 in the S.Core function.</param>
		/// <param name="ExercisePrice">The exercise prices of options to be searched over.</param>
		/// <param name="InterestRate">The current rate of the constant T-Bill (r).</param>
		/// <param name="TimeToMaturity">The time to maturity of the options (in unit of years).  This function assumes times are measured in time to years.</param>
		/// <param name="CallValue">The option call values.</param>
		/// <param name="PutValue">The option put values.</param>
		/// <param name="Gamma">The option jump size.</param>
		/// <param name="Lambda">The jump frequency.</param>
		/// <param name="MaxIter">The Maximum number of search iterations.</param>
		/// <param name="IVolatilityCall">The estimated volatility for the calls.</param>
		/// <param name="IVolatilityPut">The estimated volatility for the puts.</param>
		/// <example>double[] X, Y, Z, QAreCallVol, QAreVolPuts;
		///X = new double[5] {281.2894, 286.7733, 297.5139, 308.8796, 319.7331};
		///Y = new double[5] {230.5, 151.3, 52, 10.9, 0.5};
		///Z = new double[5] {0.3, 0.5, 5.1, 17.8, 29.5};
		///MJDImpliedVolatilitySkew(306.0302,X, 0.06628674, 0.03607306,Y,Z,0,0,500,QAreCallVol,QAreVolPuts);
		///The price and call/put pairs were taken from SP500 options of May 5, 2000.</example>
		///<remarks>
		///The calculated implied volatility is expressed as a percentage.
		///If an error occurs during processing an arithmetic exception will be thrown.  Trap this exception in your code.
		///</remarks>
		///<example>MJDImpliedVolatilitySkew(109.4,x,0.052,0.133616438,y,z,1.1,0.5,500,&ret,&ret)</example>
		public void MJDImpliedVolatilitySkew(double StockPrice, ref double[] ExercisePrice, double InterestRate, double TimeToMaturity,
			ref double[] CallValue, ref double[] PutValue, double Gamma, double Lambda, int MaxIter,
			ref double[] IVolatilityCall, ref double[] IVolatilityPut)
		{
			string p_Error = "Error in MJDImpliedVolatilitySkew";
			// The rate is passed through EnsureNonZero before it is stored, as in the GK skew
			// routine.
			InterestRate = EnsureNonZero(InterestRate);
			//
			// Initialize the returned arrays.
			IVolatilityCall = new double[0];
			IVolatilityPut  = new double[0];
			// Clears the shared status before the run.
			_errorNumber = 0;
			//
			// Assign the client variables to the global work variables.
			_stockPrice = StockPrice;
			_timeToMaturity = TimeToMaturity;
			// The jump inputs go into shared fields that the worker reads.
			_gamma = Gamma;
			_jumpIntensity = Lambda;
			_interestRate = InterestRate;
			_maxIter = MaxIter;
			// The strike count sets the size of both result arrays.
			_itemCount        = ExercisePrice.GetLength(0);
			_exercisePrices   = ExercisePrice;
			_callValues     = CallValue;
			_putValues      = PutValue;
			//
			// Initialize the return variables.
			IVolatilityCall = new double[_itemCount];
			IVolatilityPut  = new double[_itemCount];
			_callVolatilities         = IVolatilityCall;
			_putVolatilities          = IVolatilityPut;
			//
			// Check for a thread mode.
			if (m_ThreadMode)
			{
				InitWorker();
				_workerThread = new Thread(new ThreadStart(MJDImpliedVolatilitySkewThd));
				RunWorker(p_Error);

				return;
			}
			else
				//
				// Start in the routine.
				MJDImpliedVolatilitySkewThd();
		}

		/// <summary>
		/// Merton (1976) Jump-Diffusion put Option Pricing formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.  This parameter is normalized to 100 in the S.Core function. K Variable</param>
		/// <param name="ExercisePrice">The option exercise prices.</param>
		/// <param name="InterestRate">The current rate of the constant T-Bill (r).</param>
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years).</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="Gamma">The option jump size.</param>
		/// <param name="Lambda">The jump frequency.</param>
		/// <returns>Put estimate.</returns>
		/// <example>MJDPutPrice(109.4,117.3,0.052,0.133616438,0.104919707,0.209839413,1.1)</example>
		public double MJDPutPrice(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, double Volatility, 
			double Gamma, double Lambda)
		{
			string p_Error = "Error in MJDPutPrice: ";
			double Dummy = 0.0, PPrice = 0.0;
			// Mode 1 puts the put price in the first output.
			MJDCore(1, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, Gamma, Lambda, 0, 0, 0, ref PPrice, ref Dummy);
			return PPrice;
		}

		/// <summary>
		/// Merton (1976) Jump-Diffusion Rho formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current US Treasury bill rate.</param>
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years).</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="Gamma">The option jump size.</param>
		/// <param name="Lambda">The jump frequency.</param>
		/// <returns> A list containing the call rho and the put rho.</returns>
		public void MJDRho(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, 
			double Volatility, double Gamma, double Lambda, ref double CRho, ref double PRho)
		{
			string p_Error = "Error in MJDRho: ";
			// Call rho first, then put rho.
			MJDCore(6, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, Gamma, Lambda, 0, 0, 0, ref CRho, ref PRho);
		}

		/// <summary>
		/// Merton (1976) Jump-Diffusion Theta formula.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current US Treasury bill rate.</param>
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years).</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="Gamma">The option jump size.</param>
		/// <param name="Lambda">The jump frequency.</param>
		/// <returns>A list containing the Call Theta and the Put Theta.</returns>
		public void MJDTheta(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, 
			double Volatility, double Gamma, double Lambda, ref double CTheta, ref double PTheta)
		{
			string p_Error = "Error in MJDTheta: ";
			// Call theta first, then put theta.
			MJDCore(3, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, Gamma, Lambda, 0, 0, 0, ref CTheta, ref PTheta);
		}

		/// <summary>
		/// Merton (1976) Jump-Diffusion model Vega.
		/// </summary>
		/// <param name="StockPrice">The market index or composite price.</param>
		/// <param name="ExercisePrice">The option exercise price.</param>
		/// <param name="InterestRate">The current US Treasury bill rate.</param>
		/// <param name="TimeToMaturity">The natrured time of option (in unit of years).</param>
		/// <param name="Volatility">The Black-Scholes volatility.</param>
		/// <param name="Gamma">The option jump size.</param>
		/// <param name="Lambda">The jump frequency.</param>
		/// <returns>Vega</returns>
		public void MJDVega(double StockPrice, double ExercisePrice, double InterestRate, double TimeToMaturity, 
			double Volatility, double Gamma, double Lambda, ref double Vega)
		{
			string p_Error = "Error in MJDVega: ";
			double Dummy = 0.0;
			// Single vega, with a dummy second output.
			MJDCore(5, p_Error, StockPrice, ExercisePrice, InterestRate, 
				TimeToMaturity, Volatility, Gamma, Lambda, 0, 0, 0, ref Vega, ref Dummy);
		}
		#endregion
	}
}
