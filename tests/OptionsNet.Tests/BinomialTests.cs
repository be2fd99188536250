/*
 * Checks the binomial pricers of OptionsNET against closed-form or independent figures. European
 * trees are compared with Black-Scholes and American trees with tree or RGW values. The Div
 * variants, which take discrete dividend amounts and times by ref, are compared with Black-Scholes
 * on the escrowed spot. Arguments run spot, strike, rate, time and volatility, then a yield or the
 * dividend arrays, a model selector, one more rate slot, the step count and an exercise flag (1
 * European, 0 American). Implied volatility tests price a quote on a tree and invert it on the
 * same tree; the skew tests also watch Done in threaded mode.
 */
using System;
using Xunit;

namespace OptionsNet.Tests
{
    // Greeks convention: theta = dV/dt per year (negative for a long option), vega and rho per 1.00 (not per 1 %).
    // Plain greeks: S 100, K 100, r .05, T .5, sigma .3, model 0, European, 200 steps.
    // Dividend greeks: S 100, K 95, D 5 at .25, model 1, European, 200 steps; escrowed Black-Scholes on S' = S - 5e^(-.05*.25) = 95.0621.
    public class BinomialTests
    {
        /// <summary>
        /// These are mutable instance fields because the Div methods take them by ref, and C#
        /// rejects a readonly field there outside a constructor. The new instance per test keeps
        /// any change local.
        /// </summary>
        double[] D = { 5 }, Dt = { .25 };

        /// <summary>
        /// Relative band, 1 % by default: Near(0.58859, cd) accepts about 0.58270 to 0.59448. An
        /// expected value of 0 would demand exact equality.
        /// </summary>
        static void Near(double expected, double actual, double rel = .01) =>
            Assert.InRange(actual, expected - Math.Abs(expected) * rel, expected + Math.Abs(expected) * rel);

        [Fact]
        public void BinPrice_European500_MatchesBlackScholes()
        {
            var o = new OptionsNET(); double c = 0, p = 0;
            // 500 steps with flag 1 (European) bring the tree value within .002 of the closed
            // form.
            o.BinPrice(42, 40, .1, .5, .2, 0, 0, 0, 500, 1, ref c, ref p);
            // This xUnit overload takes an absolute tolerance, unlike the integer precision used
            // in the implied-volatility tests.
            Assert.Equal(4.7594, c, .002); // Black-Scholes
            Assert.Equal(0.8086, p, .002);
        }

        [Fact]
        public void BinCallPrice_AmericanNoDividend_EqualsBlackScholes()
        {
            var o = new OptionsNET(); double c = 0;
            // Flag 0 asks for American exercise. With no yield the early-exercise right adds
            // nothing, so the European figure still applies.
            o.BinCallPrice(42, 40, .1, .5, .2, 0, 0, 0, 500, 0, ref c);
            Assert.Equal(4.7594, c, .002); // American call without dividends = European (Black-Scholes)
        }

        [Fact]
        public void BinPutPrice_American500()
        {
            var o = new OptionsNET(); double p = 0;
            // Same input as the b = 0 cases in AmericanTests (r = q = .1, model 1), so this put
            // should match the tree value that those tests bracket.
            o.BinPutPrice(100, 100, .1, .1, .15, .1, 1, 0, 500, 0, ref p);
            Assert.Equal(1.8756, p, 1e-4); // CRR American put, 500 steps
        }

        [Fact]
        public void BinDelta_European_MatchesBlackScholes()
        {
            var o = new OptionsNET(); double cd = 0, pd = 0;
            // 200 steps with European exercise; the 1 % band absorbs the tree's discretisation
            // error against N(d1).
            o.BinDelta(100, 100, .05, .5, .3, 0, 0, 0, 200, 1, ref cd, ref pd);
            Near(0.58859, cd); Near(-0.41141, pd); // N(d1), N(d1) - 1
        }

        [Fact]
        public void BinCallDelta_European_MatchesBlackScholes()
        {
            var o = new OptionsNET(); double cd = 0;
            o.BinCallDelta(100, 100, .05, .5, .3, 0, 0, 0, 200, 1, ref cd);
            Near(0.58859, cd);
        }

        [Fact]
        public void BinPutDelta_European_MatchesBlackScholes()
        {
            var o = new OptionsNET(); double pd = 0;
            o.BinPutDelta(100, 100, .05, .5, .3, 0, 0, 0, 200, 1, ref pd);
            Near(-0.41141, pd);
        }

        [Fact]
        public void BinGamma_European_MatchesBlackScholes()
        {
            var o = new OptionsNET(); double g = 0;
            // Gamma is one number shared by the call and the put.
            o.BinGamma(100, 100, .05, .5, .3, 0, 0, 0, 200, 1, ref g);
            Near(0.018341, g);
        }

        [Fact]
        public void BinTheta_European_MatchesBlackScholesPerYear()
        {
            var o = new OptionsNET(); double ct = 0, pt = 0;
            // Figures are per year: a day's decay of the call is about 10.7145 / 365 = 0.0294.
            o.BinTheta(100, 100, .05, .5, .3, 0, 0, 0, 200, 1, ref ct, ref pt);
            Near(-10.7145, ct); Near(-5.8380, pt);
        }

        [Fact]
        public void BinVega_European_MatchesBlackScholes()
        {
            var o = new OptionsNET(); double v = 0;
            o.BinVega(100, 100, .05, .5, .3, 0, 0, 0, 200, 1, ref v);
            Near(27.511, v);
        }

        [Fact]
        public void BinRho_European_MatchesBlackScholes()
        {
            var o = new OptionsNET(); double cr = 0, pr = 0;
            o.BinRho(100, 100, .05, .5, .3, 0, 0, 0, 200, 1, ref cr, ref pr);
            Near(24.612, cr); Near(-24.153, pr); // +-K T e^(-rT) N(+-d2)
        }

        [Fact]
        public void BinPriceGreeks_European_MatchesBlackScholes()
        {
            var o = new OptionsNET(); double c = 0, p = 0, cd = 0, pd = 0, ct = 0, pt = 0, g = 0, v = 0, cr = 0, pr = 0;
            // Every output in one call. The two true arguments sit just before the vega and rho
            // outputs, and with both set the test expects those outputs filled.
            o.BinPriceGreeks(100, 100, .05, .5, .3, 0, 0, 0, 200, 1, ref c, ref p, ref cd, ref pd, ref ct, ref pt, ref g, true, ref v, true, ref cr, ref pr);
            Near(9.6349, c); Near(7.1659, p); Near(0.58859, cd); Near(-0.41141, pd);
            Near(-10.7145, ct); Near(-5.8380, pt); Near(0.018341, g); Near(27.511, v); Near(24.612, cr); Near(-24.153, pr);
        }

        [Fact]
        public void BinImpliedVolatility_ReturnsQuoteVolatility()
        {
            var o = new OptionsNET(); double c = 0, p = 0;
            // The quote is an American option priced with yield .02, model 1 and 100 steps. The
            // inversion reuses exactly those settings, so it can recover .3 to the four places
            // asserted.
            o.BinPrice(100, 100, .05, .5, .3, .02, 1, 0, 100, 0, ref c, ref p);
            // Here the integer 4 is a number of decimal places to round to, not a tolerance.
            Assert.Equal(.3, o.BinImpliedVolatility(100, 100, .05, .5, .02, 1, 0, 100, 0, c, 100), 4);
        }

        [Fact]
        public void BinCallImpliedVolatility_ReturnsQuoteVolatility()
        {
            var o = new OptionsNET(); double c = 0, p = 0;
            o.BinPrice(100, 100, .05, .5, .3, .02, 1, 0, 100, 0, ref c, ref p);
            Assert.Equal(.3, o.BinCallImpliedVolatility(100, 100, .05, .5, .02, 1, 0, 100, 0, c, 100), 4);
        }

        [Fact]
        public void BinImpliedVolatilityPut_ReturnsQuoteVolatility()
        {
            var o = new OptionsNET(); double c = 0, p = 0;
            o.BinPrice(100, 100, .05, .5, .3, .02, 1, 0, 100, 0, ref c, ref p);
            Assert.Equal(.3, o.BinImpliedVolatilityPut(100, 100, .05, .5, .02, 1, 0, 100, 0, p, 100), 4);
        }

        [Fact]
        public void BinPutImpliedVolatility_ReturnsQuoteVolatility()
        {
            var o = new OptionsNET(); double c = 0, p = 0;
            o.BinPrice(100, 100, .05, .5, .3, .02, 1, 0, 100, 0, ref c, ref p);
            Assert.Equal(.3, o.BinPutImpliedVolatility(100, 100, .05, .5, .02, 1, 0, 100, 0, p, 100), 4);
        }

        [Fact]
        public void BinImpliedVolatilitySkew_BothThreadModes_ReturnQuoteVolatility()
        {
            var o = new OptionsNET(); double[] K = { 95, 100, 105 }, c = new double[3], p = new double[3], ivc = null, ivp = null;
            // ref c[i] lets the pricer write straight into each array element.
            for (int i = 0; i < 3; i++) o.BinPrice(100, K[i], .05, .5, .25, .02, 1, 0, 100, 0, ref c[i], ref p[i]);
            int n = 0, code = -1;
            // Subscribed once before the loop, so n counts across both passes. The threaded pass
            // runs first, so n == 1 there sees only its own event.
            o.Done += (s, e) => { n++; code = e.ErrorCode; };
            foreach (var tm in new[] { true, false })
            {
                o.ThreadMode = tm;
                // ivc and ivp start null and are filled by ref; the inline pass overwrites them.
                o.BinImpliedVolatilitySkew(100, ref K, .05, .5, .02, 1, 0, 100, 0, ref c, ref p, 100, ref ivc, ref ivp);
                if (tm) { Assert.Equal(1, n); Assert.Equal(0, code); }
                for (int i = 0; i < 3; i++) { Assert.Equal(.25, ivc[i], 4); Assert.Equal(.25, ivp[i], 4); }
            }
        }

        [Fact]
        public void BinPriceDiv_European500_MatchesEscrowedBlackScholes()
        {
            // A local .5 dividend rather than the field D, still paid at Dt = .25.
            var o = new OptionsNET(); double c = 0, p = 0; double[] d = { .5 };
            o.BinPriceDiv(42, 40, .1, .5, .2, 0, ref d, ref Dt, 1, 0, 500, 1, ref c, ref p);
            Assert.Equal(4.3856, c, .002); // Black-Scholes on S' = 42 - .5e^(-.025)
            Assert.Equal(0.9224, p, .002);
        }

        [Fact]
        public void BinCallPriceDiv_AmericanEarlyExercise_MatchesRollGeskeWhaley()
        {
            var o = new OptionsNET(); double c = 0;
            // American exercise with a dividend of 5. The tree must capture the gain from
            // exercising before the payout, which lifts it well above the European figure.
            o.BinCallPriceDiv(100, 95, .05, .5, .3, 0, ref D, ref Dt, 1, 0, 500, 0, ref c);
            Assert.Equal(10.0951, c, .002); // Roll-Geske-Whaley (European on S' only 9.1897)
        }

        [Fact]
        public void BinPutPriceDiv_American()
        {
            var o = new OptionsNET(); double p = 0;
            // Flag 0 and 200 steps; the reference uses the same step count, hence the tight 1e-4
            // tolerance.
            o.BinPutPriceDiv(100, 100, .05, .5, .3, 0, ref D, ref Dt, 1, 0, 200, 0, ref p);
            Assert.Equal(9.7355, p, 1e-4); // Hull's escrowed-dividend CRR tree, 200 steps, computed independently
        }

        [Fact]
        public void BinDeltaDiv_European_MatchesEscrowedBlackScholes()
        {
            var o = new OptionsNET(); double cd = 0, pd = 0;
            // Escrowed reference: S' = 95.0621 against strike 95 gives 0.58979 for the call and
            // 0.58979 - 1 for the put.
            o.BinDeltaDiv(100, 95, .05, .5, .3, 0, ref D, ref Dt, 1, 0, 200, 1, ref cd, ref pd);
            Near(0.58979, cd); Near(-0.41021, pd);
        }

        [Fact]
        public void BinCallDeltaDiv_European_MatchesEscrowedBlackScholes()
        {
            var o = new OptionsNET(); double cd = 0;
            o.BinCallDeltaDiv(100, 95, .05, .5, .3, 0, ref D, ref Dt, 1, 0, 200, 1, ref cd);
            Near(0.58979, cd);
        }

        [Fact]
        public void BinPutDeltaDiv_European_MatchesEscrowedBlackScholes()
        {
            var o = new OptionsNET(); double pd = 0;
            o.BinPutDeltaDiv(100, 95, .05, .5, .3, 0, ref D, ref Dt, 1, 0, 200, 1, ref pd);
            Near(-0.41021, pd);
        }

        [Fact]
        public void BinGammaDiv_European_MatchesEscrowedBlackScholes()
        {
            var o = new OptionsNET(); double g = 0;
            o.BinGammaDiv(100, 95, .05, .5, .3, 0, ref D, ref Dt, 1, 0, 200, 1, ref g);
            // Gamma on S' exceeds the plain 0.018341, since S' sits close to the lower strike of
            // 95.
            Near(0.019280, g);
        }

        [Fact]
        public void BinThetaDiv_European_MatchesEscrowedBlackScholes()
        {
            var o = new OptionsNET(); double ct = 0, pt = 0;
            o.BinThetaDiv(100, 95, .05, .5, .3, 0, ref D, ref Dt, 1, 0, 200, 1, ref ct, ref pt);
            // Holding S' fixed means the dividend's present value is not re-discounted as time
            // moves.
            Near(-10.1842, ct); Near(-5.5514, pt); // Black-Scholes theta at S' (S' held fixed)
        }

        [Fact]
        public void BinVegaDiv_European_MatchesEscrowedBlackScholes()
        {
            var o = new OptionsNET(); double v = 0;
            o.BinVegaDiv(100, 95, .05, .5, .3, 0, ref D, ref Dt, 1, 0, 200, 1, ref v);
            Near(26.134, v);
        }

        [Fact]
        public void BinRhoDiv_European_MatchesEscrowedBlackScholes()
        {
            var o = new OptionsNET(); double cr = 0, pr = 0;
            o.BinRhoDiv(100, 95, .05, .5, .3, 0, ref D, ref Dt, 1, 0, 200, 1, ref cr, ref pr);
            Near(24.166, cr); Near(-23.395, pr); // d/dr of BS(S - D e^(-r tD)): rho + delta * D tD e^(-r tD)
        }

        [Fact]
        public void BinPriceGreeksDiv_European_MatchesEscrowedBlackScholes()
        {
            var o = new OptionsNET(); double c = 0, p = 0, cd = 0, pd = 0, ct = 0, pt = 0, g = 0, v = 0, cr = 0, pr = 0;
            // Combined call; every figure must match the separate Div tests above.
            o.BinPriceGreeksDiv(100, 95, .05, .5, .3, 0, ref D, ref Dt, 1, 0, 200, 1, ref c, ref p, ref cd, ref pd, ref ct, ref pt, ref g, true, ref v, true, ref cr, ref pr);
            Near(9.1897, c); Near(6.7821, p); Near(0.58979, cd); Near(-0.41021, pd);
            Near(-10.1842, ct); Near(-5.5514, pt); Near(0.019280, g); Near(26.134, v); Near(24.166, cr); Near(-23.395, pr);
        }

        [Fact]
        public void BinImpliedVolatilityDiv_ReturnsQuoteVolatility()
        {
            var o = new OptionsNET(); double c = 0, p = 0;
            // Quotes come from an American tree with dividend 5 and strike 100, and inversion on
            // the same tree must give .3.
            o.BinPriceDiv(100, 100, .05, .5, .3, 0, ref D, ref Dt, 1, 0, 100, 0, ref c, ref p);
            Assert.Equal(.3, o.BinImpliedVolatilityDiv(100, 100, .05, .5, 0, ref D, ref Dt, 1, 0, 100, 0, c, 100), 4);
        }

        [Fact]
        public void BinCallImpliedVolatilityDiv_ReturnsQuoteVolatility()
        {
            var o = new OptionsNET(); double c = 0, p = 0;
            o.BinPriceDiv(100, 100, .05, .5, .3, 0, ref D, ref Dt, 1, 0, 100, 0, ref c, ref p);
            Assert.Equal(.3, o.BinCallImpliedVolatilityDiv(100, 100, .05, .5, 0, ref D, ref Dt, 1, 0, 100, 0, c, 100), 4);
        }

        [Fact]
        public void BinImpliedVolatilityPutDiv_ReturnsQuoteVolatility()
        {
            var o = new OptionsNET(); double c = 0, p = 0;
            o.BinPriceDiv(100, 100, .05, .5, .3, 0, ref D, ref Dt, 1, 0, 100, 0, ref c, ref p);
            Assert.Equal(.3, o.BinImpliedVolatilityPutDiv(100, 100, .05, .5, 0, ref D, ref Dt, 1, 0, 100, 0, p, 100), 4);
        }

        [Fact]
        public void BinPutImpliedVolatilityDiv_ReturnsQuoteVolatility()
        {
            var o = new OptionsNET(); double c = 0, p = 0;
            o.BinPriceDiv(100, 100, .05, .5, .3, 0, ref D, ref Dt, 1, 0, 100, 0, ref c, ref p);
            Assert.Equal(.3, o.BinPutImpliedVolatilityDiv(100, 100, .05, .5, 0, ref D, ref Dt, 1, 0, 100, 0, p, 100), 4);
        }

        [Fact]
        public void BinImpliedVolatilitySkewDiv_BothThreadModes_ReturnQuoteVolatility()
        {
            // The skew quotes use a dividend of 1, held in local d, rather than the field's 5.
            var o = new OptionsNET(); double[] K = { 95, 100, 105 }, c = new double[3], p = new double[3], ivc = null, ivp = null, d = { 1 };
            for (int i = 0; i < 3; i++) o.BinPriceDiv(100, K[i], .05, .5, .3, 0, ref d, ref Dt, 1, 0, 100, 0, ref c[i], ref p[i]);
            int n = 0, code = -1;
            o.Done += (s, e) => { n++; code = e.ErrorCode; };
            foreach (var tm in new[] { true, false })
            {
                o.ThreadMode = tm;
                o.BinImpliedVolatilitySkewDiv(100, ref K, .05, .5, 0, ref d, ref Dt, 1, 0, 100, 0, ref c, ref p, 100, ref ivc, ref ivp);
                // Done is checked only on the threaded pass, which runs first.
                if (tm) { Assert.Equal(1, n); Assert.Equal(0, code); }
                for (int i = 0; i < 3; i++) { Assert.Equal(.3, ivc[i], 4); Assert.Equal(.3, ivp[i], 4); }
            }
        }

        [Fact]
        public void BinMethod_SelectsOneOrTwoStepDelta()
        {
            var o = new OptionsNET(); double c0 = 0, p0 = 0, c1 = 0, p1 = 0;
            // BinMethod 0 is the default one-step delta; setting it to 1 switches this instance to
            // the two-step form for the second call.
            o.BinDelta(100, 100, .05, .5, .3, 0, 0, 0, 200, 0, ref c0, ref p0);
            o.BinMethod = 1;
            o.BinDelta(100, 100, .05, .5, .3, 0, 0, 0, 200, 0, ref c1, ref p1);
            // CRR American tree, 200 steps: (f11 - f10) / (S(u - d)) and (f22 - f20) / (S(u^2 - d^2))
            Assert.Equal(0.588480, c0, 1e-6); Assert.Equal(-0.430150, p0, 1e-6);
            Assert.Equal(0.588457, c1, 1e-6); Assert.Equal(-0.430175, p1, 1e-6);
            // The two forms differ by about 0.000023 for the call and 0.000025 for the put, well
            // inside 1e-3.
            Assert.Equal(c0, c1, 1e-3); Assert.Equal(p0, p1, 1e-3);
        }

        [Fact]
        public void BinImpliedVolatilityPut_MaxIter2_ReturnsFinalMidpoint()
        {
            var o = new OptionsNET(); double c = 0, p = 0;
            o.BinPrice(100, 100, .05, .5, .3, 0, 1, 0, 100, 0, ref c, ref p);
            // The quote's volatility is .3, so the midpoints 2.5 and then 1.25 both lie above it,
            // leaving [0, 1.25], whose midpoint .625 is the expected value.
            Assert.Equal(.625, o.BinImpliedVolatilityPut(100, 100, .05, .5, 0, 1, 0, 100, 0, p, 2), 6); // [0,5] halved twice
            // The Div path repeats the check, with c and p reused for the dividend quotes.
            o.BinPriceDiv(100, 100, .05, .5, .3, 0, ref D, ref Dt, 1, 0, 100, 0, ref c, ref p);
            Assert.Equal(.625, o.BinImpliedVolatilityPutDiv(100, 100, .05, .5, 0, ref D, ref Dt, 1, 0, 100, 0, p, 2), 6);
        }

        [Fact]
        public void BinDeltaDiv_TwoStep_DividesByEscrowedPrice()
        {
            // Two-step delta on a European tree with K = 100; the put delta is the call delta
            // minus 1, as the expected figures show.
            var o = new OptionsNET { BinMethod = 1 }; double cd = 0, pd = 0;
            o.BinDeltaDiv(100, 100, .05, .5, .3, 0, ref D, ref Dt, 1, 0, 200, 1, ref cd, ref pd);
            Assert.Equal(0.49394, cd, 1e-5); Assert.Equal(-0.50606, pd, 1e-5); // two-step CRR delta on S - PV; N(d1) = 0.49410
        }
    }
}
