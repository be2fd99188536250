/*
 * Tests the option pricing component's Black-Scholes, Black-76, Garman-Kohlhagen and French 1984
 * models, mostly by checking each model against itself rather than against stored tables. Fixed
 * expected values cover the prices and a few Greeks. Each Greek is compared with a central finite
 * difference of the same model's price functions. Each implied volatility is checked by pricing at
 * a known sigma and solving back for it. The skew solvers run through a shared helper that repeats
 * the check in threaded and plain mode and watches the Done event.
 */
using System;
using Xunit;

namespace OptionsNet.Tests
{
    // Greeks: theta = -dV/dT per year, vega and rho per 1.00. N(x) is the 7.5e-8 polynomial, so finite
    // differences of the component's prices match to about 1e-4 relative: tolerances are set for that.
    public class EuropeanTests
    {
        /// <summary>
        /// Shared inputs for the finite-difference and implied-volatility tests. CD/CY and TD/TY
        /// feed the FR84 methods as calendar-day and trading-day year fractions, 91/365 and 60/252.
        /// </summary>
        const double S = 100, K = 95, R = .05, T = .5, V = .25, Q = .02, CD = 91, CY = 365, TD = 60, TY = 252;
        /// <summary>
        /// Strikes for the skew tests. Tests clone this array before passing it by ref, so a skew
        /// method cannot change the static copy other tests read.
        /// </summary>
        static readonly double[] Ks = { 95, 100, 105 };
        /// <summary>
        /// xUnit builds a new test-class instance for every test, so ThreadMode changes and Done
        /// subscriptions on this field never carry over into another test.
        /// </summary>
        readonly OptionsNET o = new OptionsNET();

        /// <summary>
        /// Central first difference with error of order h squared. For example, with h = .01 on
        /// spot the call's delta becomes (C(100.01) - C(99.99)) / .02.
        /// </summary>
        static double D(Func<double, double> f, double x, double h) => (f(x + h) - f(x - h)) / (2 * h);
        /// <summary>
        /// Central second difference used for gamma. Dividing by h squared (1e-4 for h = .01)
        /// magnifies rounding in the prices, which is why gamma is checked only to 1e-5 absolute.
        /// </summary>
        static double D2(Func<double, double> f, double x, double h) => (f(x + h) - 2 * f(x) + f(x - h)) / (h * h);

        /// <summary>
        /// A custom delegate is needed because Func and Action cannot declare ref parameters, and
        /// the skew methods return their results through ref arrays.
        /// </summary>
        delegate void SkewRun(ref double[] ivc, ref double[] ivp);

        // Thread mode: Done raised once with code 0; then plain mode. Every IV must come back as sig.
        void AssertSkew(double sig, SkewRun run)
        {
            // Threaded mode runs first, then plain mode, on the same instance and with the same
            // inputs captured by the run delegate.
            foreach (var threaded in new[] { true, false })
            {
                o.ThreadMode = threaded;
                int n = 0, code = -1;
                // Counts how often Done is raised and keeps the last ErrorCode, so that both a
                // missing raise and a repeated raise can be detected.
                DoneHandler h = (s, e) => { n++; code = e.ErrorCode; };
                o.Done += h;
                // Both outputs start as null, so the Length checks below also prove that the skew
                // method allocates its own result arrays.
                double[] c = null, p = null;
                run(ref c, ref p);
                // Unsubscribing before the next pass keeps each pass's counter fed only by its own
                // run.
                o.Done -= h;
                // Done is checked only in threaded mode. In plain mode the test does not care
                // whether the event is raised.
                if (threaded) { Assert.Equal(1, n); Assert.Equal(0, code); }
                Assert.Equal(Ks.Length, c.Length); Assert.Equal(Ks.Length, p.Length);
                foreach (var v in c) Assert.Equal(sig, v, 1e-5);
                foreach (var v in p) Assert.Equal(sig, v, 1e-5);
            }
        }

        // ---------- Black-Scholes ----------
        [Fact] public void BSCallPrice_MatchesTextbook()
        {
            // This local shadows the field and uses a separate instance. The textbook case has
            // zero dividend yield.
            var o = new OptionsNET();
            Assert.Equal(4.7594, o.BSCallPrice(42, 40, 0.1, 0.5, 0.2, 0), 4);
        }
        [Fact] public void BSCallPrice_MarketValueOverload_PricesLikeSixArg()
        {
            Assert.Equal(4.7594, o.BSCallPrice(42, 40, .1, .5, .2, 0, 3.0), 4);
            // The seventh argument must not change the price at all: the two overloads must agree
            // to 12 decimal places, not just to the textbook's 4.
            Assert.Equal(o.BSCallPrice(42, 40, .1, .5, .2, 0), o.BSCallPrice(42, 40, .1, .5, .2, 0, 3.0), 12);
        }
        [Fact] public void BSPutPrice_MatchesTextbook()
        {
            Assert.Equal(0.8086, o.BSPutPrice(42, 40, .1, .5, .2, 0), 4);
            // The sixth argument is the dividend yield, here .05, unlike the zero-yield case
            // above.
            Assert.Equal(2.4648, o.BSPutPrice(100, 95, .1, .5, .2, .05), 4); // textbook, with dividend yield
        }
        [Fact] public void BSPutPrice_MarketValueOverload_PricesLikeSixArg()
        {
            Assert.Equal(2.4648, o.BSPutPrice(100, 95, .1, .5, .2, .05, 9.0), 4);
            Assert.Equal(o.BSPutPrice(100, 95, .1, .5, .2, .05), o.BSPutPrice(100, 95, .1, .5, .2, .05, 9.0), 12);
        }
        [Fact] public void BSDelta_MatchesFiniteDifference()
        {
            double c = 0, p = 0;
            o.BSDelta(S, K, R, T, V, Q, ref c, ref p);
            // Delta is compared with a spot step of .01. The 2e-5 tolerance covers both the
            // truncation error and the normal-CDF approximation.
            Assert.Equal(D(x => o.BSCallPrice(x, K, R, T, V, Q), S, .01), c, 2e-5);
            Assert.Equal(D(x => o.BSPutPrice(x, K, R, T, V, Q), S, .01), p, 2e-5);
        }
        [Fact] public void BSGamma_MatchesFiniteDifference()
        {
            double g = 0;
            o.BSGamma(S, K, R, T, V, Q, ref g);
            Assert.Equal(D2(x => o.BSCallPrice(x, K, R, T, V, Q), S, .01), g, 1e-5);
            // The same gamma value serves both calls and puts. Put-call parity makes the
            // difference between call and put linear in spot, so their second derivatives are
            // equal.
            Assert.Equal(D2(x => o.BSPutPrice(x, K, R, T, V, Q), S, .01), g, 1e-5);
        }
        [Fact] public void BSTheta_MatchesFiniteDifference()
        {
            double c = 0, p = 0;
            o.BSTheta(S, K, R, T, V, Q, ref c, ref p);
            // Theta is negated because it is defined as -dV/dT. The step of 1e-4 years keeps T
            // well away from zero.
            Assert.Equal(-D(t => o.BSCallPrice(S, K, R, t, V, Q), T, 1e-4), c, 1e-3);
            Assert.Equal(-D(t => o.BSPutPrice(S, K, R, t, V, Q), T, 1e-4), p, 1e-3);
        }
        [Fact] public void BSVega_MatchesFiniteDifference()
        {
            double v = 0;
            o.BSVega(S, K, R, T, V, Q, ref v);
            // Vega is per 1.00 of volatility, so it is compared with the raw derivative and not
            // divided by 100.
            Assert.Equal(D(s => o.BSCallPrice(S, K, R, T, s, Q), V, 1e-4), v, 1e-3);
            Assert.Equal(D(s => o.BSPutPrice(S, K, R, T, s, Q), V, 1e-4), v, 1e-3);
        }
        [Fact] public void BSRho_MatchesFiniteDifference()
        {
            double c = 0, p = 0;
            o.BSRho(S, K, R, T, V, Q, ref c, ref p);
            Assert.Equal(D(r => o.BSCallPrice(S, K, r, T, V, Q), R, 1e-5), c, 1e-3);
            Assert.Equal(D(r => o.BSPutPrice(S, K, r, T, V, Q), R, 1e-5), p, 1e-3);
        }
        /// <summary>
        /// Sigma is recovered from the model's own call price, so any mismatch points to the solver
        /// and not to the pricing.
        /// </summary>
        [Fact] public void BSImpliedVolatility_RecoversSigma() => Assert.Equal(V, o.BSImpliedVolatility(S, K, R, T, Q, o.BSCallPrice(S, K, R, T, V, Q), 100), 1e-5);
        [Fact] public void BSImpliedVolatilityPut_RecoversSigma() => Assert.Equal(V, o.BSImpliedVolatilityPut(S, K, R, T, Q, o.BSPutPrice(S, K, R, T, V, Q), 100), 1e-5);
        /// <summary>
        /// The last argument 1 selects the call, and the result comes back in percent. A price made
        /// at .3 must therefore return 30.0, within 1e-3 percentage points.
        /// </summary>
        [Fact] public void BuyImpliedVolatility_CallBid_ReturnsPercent() => Assert.Equal(30.0, o.BuyImpliedVolatility(100, 100, .05, .5, .2, 0, o.BSCallPrice(100, 100, .05, .5, .3, 0), 100, 1), 1e-3);
        /// <summary>
        /// The last argument 0 selects the put for the offer side.
        /// </summary>
        [Fact] public void SellImpliedVolatility_PutOffer_ReturnsPercent() => Assert.Equal(30.0, o.SellImpliedVolatility(100, 100, .05, .5, .2, 0, o.BSPutPrice(100, 100, .05, .5, .3, 0), 100, 0), 1e-3);
        [Fact] public void LTPImpliedVolatility_CallLast_ReturnsPercent() => Assert.Equal(30.0, o.LTPImpliedVolatility(100, 100, .05, .5, .2, 0, o.BSCallPrice(100, 100, .05, .5, .3, 0), 100, 1), 1e-3);
        [Fact] public void BSImpliedVolatilitySkew_RecoversSigma_BothThreadModes()
        {
            // Only k is cloned. The price arrays c and p are new arrays from ConvertAll and are
            // passed by ref directly.
            var k = (double[])Ks.Clone();
            var c = Array.ConvertAll(Ks, x => o.BSCallPrice(S, x, R, T, V, Q));
            var p = Array.ConvertAll(Ks, x => o.BSPutPrice(S, x, R, T, V, Q));
            // The lambda captures k, c and p, so both thread-mode passes solve the same three
            // strikes.
            AssertSkew(V, (ref double[] ic, ref double[] ip) => o.BSImpliedVolatilitySkew(S, ref k, R, T, Q, ref c, ref p, 100, ref ic, ref ip));
        }

        // ---------- Black-76 ----------
        [Fact] public void BLCallPrice_MatchesTextbook() => Assert.Equal(1.7011, o.BLCallPrice(19, 19, .1, .75, .28), 4);
        [Fact] public void BLPutPrice_MatchesTextbook() => Assert.Equal(1.7011, o.BLPutPrice(19, 19, .1, .75, .28), 4);
        [Fact] public void BLDelta_MatchesFiniteDifference()
        {
            double c = 0, p = 0;
            // Black-76 takes no dividend or carry argument, so only five inputs are varied.
            o.BLDelta(S, K, R, T, V, ref c, ref p);
            Assert.Equal(D(x => o.BLCallPrice(x, K, R, T, V), S, .01), c, 2e-5);
            Assert.Equal(D(x => o.BLPutPrice(x, K, R, T, V), S, .01), p, 2e-5);
        }
        [Fact] public void BLGamma_MatchesFiniteDifference()
        {
            double g = 0;
            o.BLGamma(S, K, R, T, V, ref g);
            Assert.Equal(D2(x => o.BLCallPrice(x, K, R, T, V), S, .01), g, 1e-5);
            Assert.Equal(D2(x => o.BLPutPrice(x, K, R, T, V), S, .01), g, 1e-5);
        }
        [Fact] public void BLTheta_MatchesFiniteDifference()
        {
            double c = 0, p = 0;
            o.BLTheta(S, K, R, T, V, ref c, ref p);
            Assert.Equal(-D(t => o.BLCallPrice(S, K, R, t, V), T, 1e-4), c, 1e-3);
            Assert.Equal(-D(t => o.BLPutPrice(S, K, R, t, V), T, 1e-4), p, 1e-3);
        }
        [Fact] public void BLVega_MatchesFiniteDifference()
        {
            double v = 0;
            o.BLVega(S, K, R, T, V, ref v);
            Assert.Equal(D(s => o.BLCallPrice(S, K, R, T, s), V, 1e-4), v, 1e-3);
            Assert.Equal(D(s => o.BLPutPrice(S, K, R, T, s), V, 1e-4), v, 1e-3);
        }
        [Fact] public void BLRho_MatchesFiniteDifference()
        {
            double c = 0, p = 0;
            o.BLRho(S, K, R, T, V, ref c, ref p);
            Assert.Equal(D(r => o.BLCallPrice(S, K, r, T, V), R, 1e-5), c, 1e-3);
            Assert.Equal(D(r => o.BLPutPrice(S, K, r, T, V), R, 1e-5), p, 1e-3);
        }
        [Fact] public void BLImpliedVolatility_RecoversSigma() => Assert.Equal(V, o.BLImpliedVolatility(S, K, R, T, o.BLCallPrice(S, K, R, T, V), 100), 1e-5);
        [Fact] public void BLImpliedVolatilityPut_RecoversSigma() => Assert.Equal(V, o.BLImpliedVolatilityPut(S, K, R, T, o.BLPutPrice(S, K, R, T, V), 100), 1e-5);
        [Fact] public void BLImpliedVolatilitySkew_RecoversSigma_BothThreadModes()
        {
            var k = (double[])Ks.Clone();
            var c = Array.ConvertAll(Ks, x => o.BLCallPrice(S, x, R, T, V));
            var p = Array.ConvertAll(Ks, x => o.BLPutPrice(S, x, R, T, V));
            AssertSkew(V, (ref double[] ic, ref double[] ip) => o.BLImpliedVolatilitySkew(S, ref k, R, T, ref c, ref p, 100, ref ic, ref ip));
        }

        // ---------- Garman-Kohlhagen ----------
        [Fact] public void GKCallPrice_MatchesTextbook() => Assert.Equal(0.0291, o.GKCallPrice(1.56, 1.60, .06, .5, .12, .08), 4);
        [Fact] public void GKPutPrice_MatchesParity()
        {
            // P = C - S e^{-rf T} + X e^{-rT} with C = 0.0291 (textbook): 0.0830
            Assert.Equal(0.0830, o.GKPutPrice(1.56, 1.60, .06, .5, .12, .08), 4);
        }
        [Fact] public void GKDelta_MatchesFiniteDifference()
        {
            double c = 0, p = 0;
            o.GKDelta(S, K, R, T, V, Q, ref c, ref p);
            Assert.Equal(D(x => o.GKCallPrice(x, K, R, T, V, Q), S, .01), c, 2e-5);
            Assert.Equal(D(x => o.GKPutPrice(x, K, R, T, V, Q), S, .01), p, 2e-5);
        }
        [Fact] public void GKGamma_MatchesTextbookAndFiniteDifference()
        {
            double g = 0;
            o.GKGamma(105, 100, .05, .5, .25, .02, ref g);
            // Checked against a fixed value to 6 decimal places and also by finite difference on
            // the call, using 105/100 inputs rather than the shared constants.
            Assert.Equal(0.019237, g, 6);
            Assert.Equal(D2(x => o.GKCallPrice(x, 100, .05, .5, .25, .02), 105, .01), g, 1e-5);
        }
        [Fact] public void GKTheta_MatchesFiniteDifference()
        {
            double c = 0, p = 0;
            o.GKTheta(S, K, R, T, V, Q, ref c, ref p);
            Assert.Equal(-D(t => o.GKCallPrice(S, K, R, t, V, Q), T, 1e-4), c, 1e-3);
            Assert.Equal(-D(t => o.GKPutPrice(S, K, R, t, V, Q), T, 1e-4), p, 1e-3);
        }
        [Fact] public void GKVega_MatchesTextbookAndFiniteDifference()
        {
            double v = 0;
            o.GKVega(105, 100, .05, .5, .25, .02, ref v);
            // Vega is per 1.00 of volatility, matching the raw finite difference on the next line.
            Assert.Equal(26.5105, v, 4);
            Assert.Equal(D(s => o.GKCallPrice(105, 100, .05, .5, s, .02), .25, 1e-4), v, 1e-3);
        }
        [Fact] public void GKRho_MatchesFiniteDifference()
        {
            double c = 0, p = 0;
            o.GKRho(S, K, R, T, V, Q, ref c, ref p);
            Assert.Equal(D(r => o.GKCallPrice(S, K, r, T, V, Q), R, 1e-5), c, 1e-3);
            Assert.Equal(D(r => o.GKPutPrice(S, K, r, T, V, Q), R, 1e-5), p, 1e-3);
        }
        [Fact] public void GKImpliedVolatility_RecoversSigma() => Assert.Equal(V, o.GKImpliedVolatility(S, K, R, T, Q, o.GKCallPrice(S, K, R, T, V, Q), 100), 1e-5);
        [Fact] public void GKImpliedVolatilityPut_RecoversSigma() => Assert.Equal(V, o.GKImpliedVolatilityPut(S, K, R, T, Q, o.GKPutPrice(S, K, R, T, V, Q), 100), 1e-5);
        [Fact] public void GKImpliedVolatilitySkew_RecoversSigma_BothThreadModes()
        {
            // the foreign rate .03 must reach the carry
            var k = (double[])Ks.Clone();
            // Literal inputs keep the foreign rate at .03, distinct from Q = .02, so skew results
            // that used the shared constant would not recover .25.
            var c = Array.ConvertAll(Ks, x => o.GKCallPrice(100, x, .05, .5, .25, .03));
            var p = Array.ConvertAll(Ks, x => o.GKPutPrice(100, x, .05, .5, .25, .03));
            AssertSkew(.25, (ref double[] ic, ref double[] ip) => o.GKImpliedVolatilitySkew(100, ref k, .05, .5, .03, ref c, ref p, 100, ref ic, ref ip));
        }

        // ---------- French 1984 (calendar days discount, trading days carry the variance) ----------
        double FC(double s, double r, double cd, double td, double v) => o.FR84CallPrice(s, K, r, cd, CY, td, TY, v, Q);
        double FP(double s, double r, double cd, double td, double v) => o.FR84PutPrice(s, K, r, cd, CY, td, TY, v, Q);
        [Fact] public void FR84CallPrice_MatchesTextbook()
        {
            // Here 182.5/365 and 126/252 both equal .5, so the two year fractions agree and the
            // price must equal the Black-Scholes textbook value checked earlier.
            Assert.Equal(4.7594, o.FR84CallPrice(42, 40, .1, 182.5, 365, 126, 252, .2, 0), 4); // = BS at T .5
            // Here the fractions differ, 91/365 for discounting and 60/252 for variance, so this
            // value tests the split.
            Assert.Equal(8.0755, FC(S, R, CD, TD, V), 4); // French (1984) formula, 91/365 and 60/252
        }
        [Fact] public void FR84PutPrice_MatchesTextbook()
        {
            Assert.Equal(0.8086, o.FR84PutPrice(42, 40, .1, 182.5, 365, 126, 252, .2, 0), 4); // = BS at T .5
            Assert.Equal(2.3960, FP(S, R, CD, TD, V), 4); // French (1984) formula, 91/365 and 60/252
        }
        [Fact] public void FR84Delta_MatchesFiniteDifference()
        {
            double c = 0, p = 0;
            o.FR84Delta(S, K, R, CD, CY, TD, TY, V, Q, ref c, ref p);
            Assert.Equal(D(x => FC(x, R, CD, TD, V), S, .01), c, 2e-5);
            Assert.Equal(D(x => FP(x, R, CD, TD, V), S, .01), p, 2e-5);
        }
        [Fact] public void FR84Gamma_MatchesFiniteDifference()
        {
            double g = 0;
            o.FR84Gamma(S, K, R, CD, CY, TD, TY, V, Q, ref g);
            Assert.Equal(D2(x => FC(x, R, CD, TD, V), S, .01), g, 1e-5);
            Assert.Equal(D2(x => FP(x, R, CD, TD, V), S, .01), g, 1e-5);
        }
        [Fact] public void FR84Theta_MatchesFiniteDifference()
        {
            // both year fractions move together: dT = dCal/365 = dTrading/252
            double c = 0, p = 0;
            o.FR84Theta(S, K, R, CD, CY, TD, TY, V, Q, ref c, ref p);
            // The derivative is taken at h = 0 in years. A step of 1e-4 moves the calendar days by
            // .0365 and the trading days by .0252.
            Assert.Equal(-D(h => FC(S, R, CD + h * CY, TD + h * TY, V), 0, 1e-4), c, 1e-3);
            Assert.Equal(-D(h => FP(S, R, CD + h * CY, TD + h * TY, V), 0, 1e-4), p, 1e-3);
        }
        [Fact] public void FR84Vega_MatchesFiniteDifference()
        {
            double v = 0;
            o.FR84Vega(S, K, R, CD, CY, TD, TY, V, Q, ref v);
            Assert.Equal(D(s => FC(S, R, CD, TD, s), V, 1e-4), v, 1e-3);
            Assert.Equal(D(s => FP(S, R, CD, TD, s), V, 1e-4), v, 1e-3);
        }
        [Fact] public void FR84Rho_MatchesFiniteDifference()
        {
            double c = 0, p = 0;
            o.FR84Rho(S, K, R, CD, CY, TD, TY, V, Q, ref c, ref p);
            Assert.Equal(D(r => FC(S, r, CD, TD, V), R, 1e-5), c, 1e-3);
            Assert.Equal(D(r => FP(S, r, CD, TD, V), R, 1e-5), p, 1e-3);
        }
        [Fact] public void FR84ImpliedVolatility_RecoversSigma() => Assert.Equal(V, o.FR84ImpliedVolatility(S, K, R, CD, CY, TD, TY, Q, FC(S, R, CD, TD, V), 100), 1e-5);
        [Fact] public void FR84ImpliedVolatilityPut_RecoversSigma() => Assert.Equal(V, o.FR84ImpliedVolatilityPut(S, K, R, CD, CY, TD, TY, Q, FP(S, R, CD, TD, V), 100), 1e-5);
        [Fact] public void FR84ImpliedVolatilitySkew_RecoversSigma_BothThreadModes()
        {
            var k = (double[])Ks.Clone();
            var c = Array.ConvertAll(Ks, x => o.FR84CallPrice(S, x, R, CD, CY, TD, TY, V, Q));
            var p = Array.ConvertAll(Ks, x => o.FR84PutPrice(S, x, R, CD, CY, TD, TY, V, Q));
            AssertSkew(V, (ref double[] ic, ref double[] ip) => o.FR84ImpliedVolatilitySkew(S, ref k, R, CD, CY, TD, TY, Q, ref c, ref p, 100, ref ic, ref ip));
        }

        /// <summary>
        /// In every case below the rate equals the yield, so carry is zero. Rho must still be the
        /// stock-style sensitivity. A futures-style rho, -T times the price, would make the call's
        /// rho negative, so the positive call values catch that mix-up.
        /// </summary>
        [Fact] public void Rho_WhenCarryIsZero_IsNotFuturesRho()
        {
            double c = 0, p = 0;
            o.BSRho(100, 100, .05, .5, .2, .05, ref c, ref p);
            Assert.Equal(23.0082, c, 4); Assert.Equal(-25.7573, p, 4);
            o.GKRho(100, 100, .03, .5, .2, .03, ref c, ref p);
            Assert.Equal(23.2395, c, 4); Assert.Equal(-26.0161, p, 4);
            o.FR84Rho(100, 100, .02, 182.5, 365, 126, 252, .2, .02, ref c, ref p);
            Assert.Equal(23.3560, c, 4); Assert.Equal(-26.1465, p, 4);
        }
        [Fact] public void BuyOnPutBid_SellOnCallOffer_ShiftByParity()
        {
            double c30 = o.BSCallPrice(100, 100, .05, .5, .3, 0), p30 = o.BSPutPrice(100, 100, .05, .5, .3, 0);
            // The put price with flag 0 on the buy side and the call price with flag 1 on the sell
            // side must both still give 30 percent, the volatility the price was made at.
            Assert.Equal(30.0, o.BuyImpliedVolatility(100, 100, .05, .5, .2, 0, p30, 100, 0), 1e-3);
            Assert.Equal(30.0, o.SellImpliedVolatility(100, 100, .05, .5, .2, 0, c30, 100, 1), 1e-3);
        }
        /// <summary>
        /// The last traded price of the put, with flag 0, must come back as that put's volatility
        /// of 30 percent.
        /// </summary>
        [Fact] public void LTPOnPutLast_IsPutVolatility() => Assert.Equal(30.0, o.LTPImpliedVolatility(100, 100, .05, .5, .2, 0, o.BSPutPrice(100, 100, .05, .5, .3, 0), 100, 0), 1e-3);
    }
}
