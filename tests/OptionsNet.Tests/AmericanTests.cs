/*
 * Checks the American-exercise and jump-diffusion pricers of OptionsNET (BAW, BJE, RGW, MJD) in
 * two ways: prices against fixed reference figures, and every greek against a finite difference of
 * the same model's own price. Small wrappers fix every input but spot, rate, time and volatility,
 * so D1 and D2 can move one of them at a time. Implied volatility is checked by pricing at a known
 * sigma and inverting that price. Skews go through SkewBothModes, which repeats the run with
 * ThreadMode on and then off.
 */
using System;
using System.Linq;
using Xunit;

namespace OptionsNet.Tests
{
    // Greeks: theta = -dV/dT per year; vega per 1.00 of sigma; rho per 1.00 of r (carry follows r).
    public class AmericanTests
    {
        // BAW/BJE input: b = r - q = -0.04, so both the call and the put carry an early-exercise premium.
        const double S = 100, X = 100, R = .08, T = .25, V = .2, Q = .12;
        /// <summary>
        /// Model selector passed to the BAW and BJE calls; the skew tests pass 3 instead, with the
        /// dividend slot 0 and a foreign rate of .12 in the last slot.
        /// </summary>
        const int M = 1;
        // RGW input (textbook example) and MJD input (a large lambda*T).
        const double RS = 80, RX = 82, RR = .06, RT = 1.0 / 3, RV = .3, D = 4, DT = .25;
        /// <summary>
        /// ML = 10 with T = 1 is what gives lambda*T = 10 in the MJD tests; MG is passed through
        /// unchanged to every MJD call.
        /// </summary>
        const double MG = .5, ML = 10;

        /// <summary>
        /// xUnit builds a new AmericanTests for every test, so this instance, and any ThreadMode
        /// set on it, never carries over to another test.
        /// </summary>
        readonly OptionsNET o = new OptionsNET();

        /// <summary>
        /// Absolute, inclusive band: Near(1.8769, c, 1e-4) passes for any c from 1.8768 to 1.8770.
        /// </summary>
        static void Near(double expected, double actual, double tol) => Assert.InRange(actual, expected - tol, expected + tol);
        /// <summary>
        /// Relative band of 0.3 % of the finite difference: fd = 0.5 accepts 0.4985 to 0.5015. If
        /// fd were exactly 0 the band would shrink to equality.
        /// </summary>
        static void Fd(double fd, double actual) => Near(fd, actual, 3e-3 * Math.Abs(fd));
        /// <summary>
        /// Central first difference with truncation error of order h squared; the tests use h = .01
        /// on spot and 1e-4 on time, rate and volatility.
        /// </summary>
        static double D1(Func<double, double> f, double x, double h) => (f(x + h) - f(x - h)) / (2 * h);
        /// <summary>
        /// Second difference for gamma. Rounding in the three prices is divided by h*h, so the
        /// tests move spot by .1, giving a divisor of .01 rather than the 1e-4 that h = .01 would
        /// give.
        /// </summary>
        static double D2(Func<double, double> f, double x, double h) => (f(x + h) - 2 * f(x) + f(x - h)) / (h * h);

        /// <summary>
        /// Matches the ref-array tail shared by the BAW, BJE and MJD skew methods, so each lambda
        /// can bind its model's other arguments while SkewBothModes supplies the arrays.
        /// </summary>
        delegate void Skew(ref double[] k, ref double[] c, ref double[] p, ref double[] ic, ref double[] ip);

        // Quotes at sigma .3 for strikes 90/100/110; the skew must give .3 back, threaded and not.
        void SkewBothModes(Func<double, double> call, Func<double, double> put, Skew run)
        {
            // The threaded pass runs first, and the loop leaves ThreadMode false, which only this
            // test's instance sees.
            foreach (var threaded in new[] { true, false })
            {
                o.ThreadMode = threaded;
                // ic and ip start null and are filled by the skew call through ref; k, c and p are
                // rebuilt on each pass.
                double[] k = { 90, 100, 110 }, ic = null, ip = null;
                // Each quote is the model's own price at sigma .3, so an exact inversion must
                // return .3.
                double[] c = k.Select(call).ToArray(), p = k.Select(put).ToArray();
                int done = 0, code = -1;
                DoneHandler h = (s, e) => { done++; code = e.ErrorCode; };
                // The handler is attached only around the call and removed afterwards, so the
                // inline pass starts with no handler left over from the threaded pass.
                o.Done += h;
                run(ref k, ref c, ref p, ref ic, ref ip);
                o.Done -= h;
                // The Done count and code are asserted only in threaded mode; the inline pass
                // checks just the volatilities.
                if (threaded) { Assert.Equal(1, done); Assert.Equal(0, code); }
                var all = ic.Concat(ip).ToArray();
                // Three strikes, each with a call and a put, give six volatilities.
                Assert.Equal(6, all.Length);
                Assert.All(all, iv => Near(.3, iv, 1e-5));
            }
        }

        /// <summary>
        /// These wrappers hold X, Q, M and a last slot of 0 fixed (the slot that carries the
        /// foreign rate in the skew tests), so a lambda can vary one of s, r, t or v.
        /// </summary>
        double BawC(double s, double r, double t, double v) => o.BAWCallPrice(s, X, r, t, v, Q, M, 0);
        double BawP(double s, double r, double t, double v) => o.BAWPutPrice(s, X, r, t, v, Q, M, 0);
        double BjeC(double s, double r, double t, double v) => o.BJECallPrice(s, X, r, t, v, Q, M, 0);
        double BjeP(double s, double r, double t, double v) => o.BJEPutPrice(s, X, r, t, v, Q, M, 0);
        double Rgw(double s, double r, double t, double v) => o.RGWCallPrice(s, RX, r, t, v, D, DT);
        double MjdC(double s, double r, double t, double v) => o.MJDCallPrice(s, 100, r, t, v, MG, ML);
        double MjdP(double s, double r, double t, double v) => o.MJDPutPrice(s, 100, r, t, v, MG, ML);

        // b = 0 (r = q = .1): BAW formula 1.8769, BS-1993 1.8751, 500-step American CRR tree 1.8756 (python).
        [Fact] public void BAWCallPrice_Carry0() { var c = o.BAWCallPrice(100, 100, .1, .1, .15, .1, 1, 0); Near(1.8769, c, 1e-4); Near(1.8756, c, .003); }
        /// <summary>
        /// The test expects the put to equal the call, since S = X and b = 0 make them coincide.
        /// Each price is held tightly to its formula value and loosely, within .003, to the tree
        /// value.
        /// </summary>
        [Fact] public void BAWPutPrice_Carry0() { var p = o.BAWPutPrice(100, 100, .1, .1, .15, .1, 1, 0); Near(1.8769, p, 1e-4); Near(1.8756, p, .003); }
        /// <summary>
        /// BJE expects a lower figure than BAW on the same input, but both must stay within .003 of
        /// the tree value.
        /// </summary>
        [Fact] public void BJECallPrice_Carry0() { var c = o.BJECallPrice(100, 100, .1, .1, .15, .1, 1, 0); Near(1.8751, c, 1e-4); Near(1.8756, c, .003); }
        [Fact] public void BJEPutPrice_Carry0() { var p = o.BJEPutPrice(100, 100, .1, .1, .15, .1, 1, 0); Near(1.8751, p, 1e-4); Near(1.8756, p, .003); }

        [Fact]
        public void BAWDelta_CentralDifference()
        {
            // Both deltas are compared with the central difference of their own price in spot,
            // with h = .01.
            double c = 0, p = 0; o.BAWDelta(S, X, R, T, V, Q, M, 0, ref c, ref p);
            Fd(D1(s => BawC(s, R, T, V), S, .01), c); Fd(D1(s => BawP(s, R, T, V), S, .01), p);
        }

        [Fact]
        public void BAWGamma_CentralDifferenceOfCall()
        {
            // BAWGamma returns a single value, so only the call's second difference is used.
            double g = 0; o.BAWGamma(S, X, R, T, V, Q, M, 0, ref g);
            Fd(D2(s => BawC(s, R, T, V), S, .1), g);
        }

        [Fact]
        public void BAWTheta_CentralDifference()
        {
            // The sign is flipped because the difference is taken in time to expiry, which shrinks
            // as calendar time passes.
            double c = 0, p = 0; o.BAWTheta(S, X, R, T, V, Q, M, 0, ref c, ref p);
            Fd(-D1(t => BawC(S, R, t, V), T, 1e-4), c); Fd(-D1(t => BawP(S, R, t, V), T, 1e-4), p);
        }

        [Fact]
        public void BAWVega_CentralDifferenceOfCall()
        {
            double v = 0; o.BAWVega(S, X, R, T, V, Q, M, 0, ref v);
            // BAWVega returns one value, checked against the call's volatility difference.
            Fd(D1(x => BawC(S, R, T, x), V, 1e-4), v);
        }

        [Fact]
        public void BAWRho_CentralDifference()
        {
            double c = 0, p = 0; o.BAWRho(S, X, R, T, V, Q, M, 0, ref c, ref p);
            // Rho varies r while Q stays fixed, so the carry r - q moves with r too.
            Fd(D1(r => BawC(S, r, T, V), R, 1e-4), c); Fd(D1(r => BawP(S, r, T, V), R, 1e-4), p);
        }

        /// <summary>
        /// Inverts the BAW call priced at sigma .3, with 100 as the last argument, and expects .3
        /// back within 1e-5.
        /// </summary>
        [Fact] public void BAWImpliedVolatility_Roundtrip() => Near(.3, o.BAWImpliedVolatility(S, X, R, T, Q, M, 0, BawC(S, R, T, .3), 100), 1e-5);
        [Fact] public void BAWImpliedVolatilityPut_Roundtrip() => Near(.3, o.BAWImpliedVolatilityPut(S, X, R, T, Q, M, 0, BawP(S, R, T, .3), 100), 1e-5);

        // Model 3 (foreign rate .12, no dividend) so that the foreign-rate slot reaches the worker.
        [Fact]
        public void BAWImpliedVolatilitySkew_BothThreadModes() => SkewBothModes(
            k => o.BAWCallPrice(S, k, R, T, .3, 0, 3, .12), k => o.BAWPutPrice(S, k, R, T, .3, 0, 3, .12),
            (ref double[] k, ref double[] c, ref double[] p, ref double[] ic, ref double[] ip) =>
                o.BAWImpliedVolatilitySkew(S, ref k, R, T, 0, 3, .12, ref c, ref p, 100, ref ic, ref ip));

        [Fact]
        public void BJEDelta_CentralDifference()
        {
            // Same checks as the BAW block, with the BJE pricer in the wrappers.
            double c = 0, p = 0; o.BJEDelta(S, X, R, T, V, Q, M, 0, ref c, ref p);
            Fd(D1(s => BjeC(s, R, T, V), S, .01), c); Fd(D1(s => BjeP(s, R, T, V), S, .01), p);
        }

        [Fact]
        public void BJEGamma_CentralDifferenceOfCall()
        {
            double g = 0; o.BJEGamma(S, X, R, T, V, Q, M, 0, ref g);
            Fd(D2(s => BjeC(s, R, T, V), S, .1), g);
        }

        [Fact]
        public void BJETheta_CentralDifference()
        {
            double c = 0, p = 0; o.BJETheta(S, X, R, T, V, Q, M, 0, ref c, ref p);
            Fd(-D1(t => BjeC(S, R, t, V), T, 1e-4), c); Fd(-D1(t => BjeP(S, R, t, V), T, 1e-4), p);
        }

        [Fact]
        public void BJEVega_CentralDifferenceOfCall()
        {
            double v = 0; o.BJEVega(S, X, R, T, V, Q, M, 0, ref v);
            Fd(D1(x => BjeC(S, R, T, x), V, 1e-4), v);
        }

        [Fact]
        public void BJERho_CentralDifference()
        {
            double c = 0, p = 0; o.BJERho(S, X, R, T, V, Q, M, 0, ref c, ref p);
            Fd(D1(r => BjeC(S, r, T, V), R, 1e-4), c); Fd(D1(r => BjeP(S, r, T, V), R, 1e-4), p);
        }

        [Fact] public void BJEImpliedVolatility_Roundtrip() => Near(.3, o.BJEImpliedVolatility(S, X, R, T, Q, M, 0, BjeC(S, R, T, .3), 100), 1e-5);
        [Fact] public void BJEImpliedVolatilityPut_Roundtrip() => Near(.3, o.BJEImpliedVolatilityPut(S, X, R, T, Q, M, 0, BjeP(S, R, T, .3), 100), 1e-5);

        /// <summary>
        /// The BJE skew uses the same model 3 and foreign rate .12 input as the BAW skew.
        /// </summary>
        [Fact]
        public void BJEImpliedVolatilitySkew_BothThreadModes() => SkewBothModes(
            k => o.BJECallPrice(S, k, R, T, .3, 0, 3, .12), k => o.BJEPutPrice(S, k, R, T, .3, 0, 3, .12),
            (ref double[] k, ref double[] c, ref double[] p, ref double[] ic, ref double[] ip) =>
                o.BJEImpliedVolatilitySkew(S, ref k, R, T, 0, 3, .12, ref c, ref p, 100, ref ic, ref ip));

        // Roll-Geske-Whaley textbook example.
        [Fact] public void RGWCallPrice_Textbook() => Near(4.3860, o.RGWCallPrice(RS, RX, RR, RT, RV, D, DT), 1e-4);

        /// <summary>
        /// RGW prices a call only, so each greek has one ref output. The wrappers vary spot, rate,
        /// time or volatility around the textbook input, with dividend D paid at DT.
        /// </summary>
        [Fact] public void RGWDelta_CentralDifference() { double d = 0; o.RGWDelta(RS, RX, RR, RT, RV, D, DT, ref d); Fd(D1(s => Rgw(s, RR, RT, RV), RS, .01), d); }
        [Fact] public void RGWGamma_CentralDifference() { double g = 0; o.RGWGamma(RS, RX, RR, RT, RV, D, DT, ref g); Fd(D2(s => Rgw(s, RR, RT, RV), RS, .1), g); }
        [Fact] public void RGWTheta_CentralDifference() { double t = 0; o.RGWTheta(RS, RX, RR, RT, RV, D, DT, ref t); Fd(-D1(x => Rgw(RS, RR, x, RV), RT, 1e-4), t); }
        [Fact] public void RGWVega_CentralDifference() { double v = 0; o.RGWVega(RS, RX, RR, RT, RV, D, DT, ref v); Fd(D1(x => Rgw(RS, RR, RT, x), RV, 1e-4), v); }
        [Fact] public void RGWRho_CentralDifference() { double r = 0; o.RGWRho(RS, RX, RR, RT, RV, D, DT, ref r); Fd(D1(x => Rgw(RS, x, RT, RV), RR, 1e-4), r); }
        /// <summary>
        /// The round trip uses sigma .25 rather than the textbook .3, so the inversion cannot
        /// simply return the input volatility.
        /// </summary>
        [Fact] public void RGWImpliedVolatility_Roundtrip() => Near(.25, o.RGWImpliedVolatility(RS, RX, RR, RT, D, DT, Rgw(RS, RR, RT, .25), 100), 1e-5);

        // Merton series with lambda*T = 10 (50-term Poisson sum); parity C - P = S - X e^(-rT) = 4.8771.
        [Fact] public void MJDCallPrice_LargeLambdaT() => Near(14.1960, MjdC(100, .05, 1, .3), 1e-4);

        /// <summary>
        /// The put is checked against its own figure and, through the call, against put-call
        /// parity. For the MJD series, parity holds only if enough Poisson terms are summed for
        /// their weights to total nearly 1.
        /// </summary>
        [Fact]
        public void MJDPutPrice_LargeLambdaT_Parity()
        {
            var p = MjdP(100, .05, 1, .3);
            Near(9.3189, p, 1e-4); Near(4.8771, MjdC(100, .05, 1, .3) - p, 1e-4);
        }

        [Fact]
        public void MJDDelta_CentralDifference()
        {
            double c = 0, p = 0; o.MJDDelta(100, 100, .05, 1, .3, MG, ML, ref c, ref p);
            Fd(D1(s => MjdC(s, .05, 1, .3), 100, .01), c); Fd(D1(s => MjdP(s, .05, 1, .3), 100, .01), p);
        }

        [Fact] public void MJDGamma_CentralDifference() { double g = 0; o.MJDGamma(100, 100, .05, 1, .3, MG, ML, ref g); Fd(D2(s => MjdC(s, .05, 1, .3), 100, .1), g); }

        [Fact]
        public void MJDTheta_CentralDifference()
        {
            double c = 0, p = 0; o.MJDTheta(100, 100, .05, 1, .3, MG, ML, ref c, ref p);
            Fd(-D1(t => MjdC(100, .05, t, .3), 1, 1e-4), c); Fd(-D1(t => MjdP(100, .05, t, .3), 1, 1e-4), p);
        }

        [Fact] public void MJDVega_CentralDifference() { double v = 0; o.MJDVega(100, 100, .05, 1, .3, MG, ML, ref v); Fd(D1(x => MjdC(100, .05, 1, x), .3, 1e-4), v); }

        [Fact]
        public void MJDRho_CentralDifference()
        {
            double c = 0, p = 0; o.MJDRho(100, 100, .05, 1, .3, MG, ML, ref c, ref p);
            Fd(D1(r => MjdC(100, r, 1, .3), .05, 1e-4), c); Fd(D1(r => MjdP(100, r, 1, .3), .05, 1e-4), p);
        }

        /// <summary>
        /// MJD implied volatility takes the quote before MG and ML, whereas the pricers take MG and
        /// ML last.
        /// </summary>
        [Fact] public void MJDImpliedVolatility_Roundtrip() => Near(.25, o.MJDImpliedVolatility(100, 100, .05, 1, MjdC(100, .05, 1, .25), MG, ML, 100), 1e-5);
        [Fact] public void MJDImpliedVolatilityPut_Roundtrip() => Near(.25, o.MJDImpliedVolatilityPut(100, 100, .05, 1, MjdP(100, .05, 1, .25), MG, ML, 100), 1e-5);

        /// <summary>
        /// The MJD skew has no dividend, model or foreign-rate slots; its quotes still come from
        /// the model at sigma .3.
        /// </summary>
        [Fact]
        public void MJDImpliedVolatilitySkew_BothThreadModes() => SkewBothModes(
            k => o.MJDCallPrice(100, k, .05, 1, .3, MG, ML), k => o.MJDPutPrice(100, k, .05, 1, .3, MG, ML),
            (ref double[] k, ref double[] c, ref double[] p, ref double[] ic, ref double[] ip) =>
                o.MJDImpliedVolatilitySkew(100, ref k, .05, 1, ref c, ref p, MG, ML, 100, ref ic, ref ip));
    }
}
