/*
 * Runs one set of inputs through OptionsNET: call and put prices, their deltas, and the volatility
 * recovered from the call price. It then builds a three-strike skew from quotes priced at sigma
 * 0.25, so each recovered call and put volatility should print near 0.25. The Done handler is
 * attached first so that it reports for any of these calls that raises it.
 */
using System;
using OptionsNet;

class Program
{
    static void Main()
    {
        var options = new OptionsNET();
        options.Done += (sender, e) => Console.WriteLine("Done: code {0}, {1}", e.ErrorCode, e.Message);

        // The inputs are spot 42, strike 40, rate 0.1, half a year, sigma 0.2 and a final 0, and
        // the delta and volatility calls below reuse them.
        double call = options.BSCallPrice(42, 40, 0.1, 0.5, 0.2, 0);
        double put = options.BSPutPrice(42, 40, 0.1, 0.5, 0.2, 0);
        Console.WriteLine("Call {0:F4}  Put {1:F4}", call, put);

        double callDelta = 0, putDelta = 0;
        options.BSDelta(42, 40, 0.1, 0.5, 0.2, 0, ref callDelta, ref putDelta);
        Console.WriteLine("Delta call {0:F4}  put {1:F4}", callDelta, putDelta);

        // The quote is the call priced above at sigma 0.2, so the result should come back near
        // 0.2.
        double vol = options.BSImpliedVolatility(42, 40, 0.1, 0.5, 0, call, 100);
        Console.WriteLine("Implied volatility of the call {0:F4}", vol);

        double[] strikes = { 36, 40, 44 };
        double[] calls = new double[3], puts = new double[3];
        for (int i = 0; i < 3; i++)
        {
            calls[i] = options.BSCallPrice(42, strikes[i], 0.1, 0.5, 0.25, 0);
            puts[i] = options.BSPutPrice(42, strikes[i], 0.1, 0.5, 0.25, 0);
        }
        // Both outputs start null, and the skew call fills them through ref before the loop below
        // indexes them.
        double[] callVols = null, putVols = null;
        options.BSImpliedVolatilitySkew(42, ref strikes, 0.1, 0.5, 0, ref calls, ref puts, 100, ref callVols, ref putVols);
        for (int i = 0; i < 3; i++)
            Console.WriteLine("Strike {0}: call vol {1:F4}  put vol {2:F4}", strikes[i], callVols[i], putVols[i]);
    }
}
