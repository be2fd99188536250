/*
 * Covers OptionsNET's data utilities and its threading controls. Each test gets a fresh temporary
 * folder, created in the constructor and deleted in Dispose. Tests write files there with SaveData
 * or by hand, then read them back with LoadData; delimiter codes 0, 1 and 2 stand for space, comma
 * and tab. Sorting returns both the values and each value's original index, and historical
 * volatility is checked against hand-worked log returns. Refused inputs must throw
 * OptionsNETException. The threading tests use Codes to record Done error codes and Skew to run a
 * binomial skew, comparing worker, inline, blocking and aborted runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace OptionsNet.Tests
{
    /// <summary>
    /// xUnit calls Dispose after each test, which deletes the folder along with every file the test
    /// left.
    /// </summary>
    public class DataAndThreadTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance keeps concurrent or leftover runs from sharing files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "optnet-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Mixes a negative value and a short fraction, so a round trip must keep the sign and
        /// every digit.
        /// </summary>
        private static readonly double[] V = { 1.5, -2, 0.00325 };
        /// <summary>
        /// Two rows and three columns, with a negative entry and fractions.
        /// </summary>
        private static readonly double[,] M = { { 1.5, 2, -7 }, { 3, 4.25, 0.125 } };

        public DataAndThreadTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        private string F(string name) { return Path.Combine(dir, name); }

        /// <summary>
        /// Must be called before the operation, since only events raised after subscribing are
        /// recorded; the list grows each time Done fires.
        /// </summary>
        private static List<int> Codes(OptionsNET o)
        {
            var codes = new List<int>();
            o.Done += (s, e) => codes.Add(e.ErrorCode);
            return codes;
        }

        private static void SameMatrix(double[,] expected, double[,] actual)
        {
            Assert.Equal(expected.GetLength(0), actual.GetLength(0));
            Assert.Equal(expected.GetLength(1), actual.GetLength(1));
            // Cast flattens in row-major order, so after the shape checks both the values and
            // their places are compared.
            Assert.Equal(expected.Cast<double>(), actual.Cast<double>());
        }

        private static double[][] Skew(OptionsNET o, int steps)
        {
            var K = new[] { 95.0, 100, 105 };
            // Quotes come from a separate instance, so any Done it raises never reaches a list
            // attached to o.
            var bs = new OptionsNET();
            var c = K.Select(k => bs.BSCallPrice(100, k, .05, .5, .25, 0)).ToArray();
            var p = K.Select(k => bs.BSPutPrice(100, k, .05, .5, .25, 0)).ToArray();
            double[] ivc = null, ivp = null;
            // Exercise flag 1 with the given steps. The quotes are European prices at sigma .25,
            // so the tree should give back roughly .25.
            o.BinImpliedVolatilitySkew(100, ref K, .05, .5, 0, 0, 0, steps, 1, ref c, ref p, 100, ref ivc, ref ivp);
            // The copies detach the returned figures from the arrays the call filled.
            return new[] { (double[])ivc.Clone(), (double[])ivp.Clone() };
        }

        [Fact]
        public void HistoricalVolatility1_IsSampleStdOfLogReturnsTimesRootDays()
        {
            // log returns .02 .05 -.01: mean .02, s = sqrt((0 + .03^2 + .03^2) / 2) = .03, times sqrt(256) = .48
            var p = new[] { 0, .02, .07, .06 }.Select(x => 100 * Math.Exp(x)).ToArray();
            // Ten decimal places: the prices are built from exact log levels, so only rounding
            // separates the result from .48.
            Assert.Equal(0.48, new OptionsNET().HistoricalVolatility1(ref p, 256), 10);
        }

        [Fact]
        public void HistoricalVolatility_GivesOneVolatilityPerColumn()
        {
            // column 1: log returns .01 .03 .05: mean .03, s = sqrt((.02^2 + 0 + .02^2) / 2) = .02, times 16 = .32
            var a = new[] { 0, .02, .07, .06 };
            var b = new[] { 0, .01, .04, .09 };
            var m = new double[4, 2];
            for (int i = 0; i < 4; i++) { m[i, 0] = 100 * Math.Exp(a[i]); m[i, 1] = 50 * Math.Exp(b[i]); }
            var hv = new OptionsNET().HistoricalVolatility(ref m, 256);
            // One volatility per column, computed from that column's own returns.
            Assert.Equal(2, hv.Length);
            Assert.Equal(0.48, hv[0], 10);
            Assert.Equal(0.32, hv[1], 10);
        }

        [Fact]
        public void SaveData_Vector_WritesOneValueALineThatLoadDataReadsBack()
        {
            var o = new OptionsNET();
            double[] v = (double[])V.Clone(), r = null, s = null;
            o.SaveData(ref v, F("v.txt"));
            // Delimiter code 3 is also accepted for a vector, and its file reads back with the
            // default LoadData, the same as the plain file.
            o.SaveData(ref v, F("v3.txt"), 3);
            Assert.Equal(3, File.ReadAllLines(F("v.txt")).Length);
            o.LoadData(ref r, F("v.txt"));
            o.LoadData(ref s, F("v3.txt"));
            Assert.Equal(V, r);
            Assert.Equal(V, s);
        }

        [Fact]
        public void SaveData_VectorWithDelimiter_WritesOneLineThatLoadDataReadsBack()
        {
            var o = new OptionsNET();
            for (int d = 0; d <= 2; d++)
            {
                double[] v = (double[])V.Clone(), r = null;
                string f = F("v" + d);
                o.SaveData(ref v, f, d);
                Assert.Single(File.ReadAllLines(f));
                // Indexing the string maps codes 0, 1 and 2 to space, comma and tab.
                Assert.Contains(" ,\t"[d], File.ReadAllText(f));
                o.LoadData(ref r, f, d);
                Assert.Equal(V, r);
            }
        }

        [Fact]
        public void SaveData_MatrixWithDelimiter_LoadsBackWithTheSameDelimiter()
        {
            var o = new OptionsNET();
            // Comma matrices are covered separately, together with the Done codes.
            foreach (int d in new[] { 0, 2 })
            {
                double[,] m = (double[,])M.Clone(), r = null;
                string f = F("m" + d);
                o.SaveData(ref m, f, d);
                Assert.Contains(" ,\t"[d], File.ReadAllText(f));
                o.LoadData(ref r, f, d);
                SameMatrix(M, r);
            }
        }

        [Fact]
        public void SaveData_Matrix_WritesSpaceSeparatedRows()
        {
            var o = new OptionsNET();
            double[,] m = (double[,])M.Clone(), r = null;
            o.SaveData(ref m, F("m.txt"));
            // The default matrix save writes one line per row, read back here with code 0.
            Assert.Equal(2, File.ReadAllLines(F("m.txt")).Length);
            o.LoadData(ref r, F("m.txt"), 0);
            SameMatrix(M, r);
        }

        [Fact]
        public void LoadData_SkipsPercentCommentsAndBlankLines()
        {
            var o = new OptionsNET();
            // Both shapes must drop the % line and the empty line, leaving two rows.
            File.WriteAllText(F("m.txt"), "% prices\n1 2\n\n3 4\n");
            File.WriteAllText(F("v.txt"), "% prices\n1\n\n2\n");
            double[,] m = null;
            double[] v = null;
            o.LoadData(ref m, F("m.txt"), 0);
            o.LoadData(ref v, F("v.txt"));
            SameMatrix(new double[,] { { 1, 2 }, { 3, 4 } }, m);
            Assert.Equal(new double[] { 1, 2 }, v);
        }

        [Fact]
        public void LoadData_SpaceDelimiterTakesARunOfSpacesAsOneSeparator()
        {
            var o = new OptionsNET();
            // Runs of spaces must not create empty fields, or the rows would not come out three
            // wide.
            File.WriteAllText(F("m.txt"), "1  2   3\n4 5  6\n");
            File.WriteAllText(F("v.txt"), "1  2   3\n");
            double[,] m = null;
            double[] v = null;
            o.LoadData(ref m, F("m.txt"), 0);
            o.LoadData(ref v, F("v.txt"), 0);
            SameMatrix(new double[,] { { 1, 2, 3 }, { 4, 5, 6 } }, m);
            Assert.Equal(new double[] { 1, 2, 3 }, v);
        }

        [Fact]
        public void SortData_Vector_DefaultIsAscendingWithOriginalPositions()
        {
            double[] src = { 3, 1, 2, 5, 4 }, s = null, r = null;
            new OptionsNET().SortData(ref src, ref s, ref r);
            Assert.Equal(new double[] { 1, 2, 3, 4, 5 }, s);
            // Each rank entry is the original index of the value at that sorted position: 1 was at
            // 1, 2 at 2, 3 at 0, 4 at 4 and 5 at 3.
            Assert.Equal(new double[] { 1, 2, 0, 4, 3 }, r);
        }

        [Fact]
        public void SortData_Vector_NonzeroOrderIsDescending()
        {
            double[] src = { 3, 1, 2, 5, 4 }, s = null, r = null;
            new OptionsNET().SortData(ref src, ref s, ref r, 1);
            Assert.Equal(new double[] { 5, 4, 3, 2, 1 }, s);
            // Descending: 5 came from index 3, 4 from 4, 3 from 0, 2 from 2 and 1 from 1.
            Assert.Equal(new double[] { 3, 4, 0, 2, 1 }, r);
        }

        [Fact]
        public void SortData_Matrix_DefaultSortsEachColumnAscending()
        {
            double[,] src = { { 3, 10 }, { 1, 30 }, { 2, 20 } }, s = null, r = null;
            new OptionsNET().SortData(ref src, ref s, ref r);
            SameMatrix(new double[,] { { 1, 10 }, { 2, 20 }, { 3, 30 } }, s);
            // Columns sort independently, so rows are not kept together: column 0 (3, 1, 2) gives
            // indices 1, 2, 0 and column 1 (10, 30, 20) gives 0, 2, 1.
            SameMatrix(new double[,] { { 1, 0 }, { 2, 2 }, { 0, 1 } }, r);
        }

        [Fact]
        public void SortData_Matrix_NonzeroOrderSortsEachColumnDescending()
        {
            double[,] src = { { 3, 10 }, { 1, 30 }, { 2, 20 } }, s = null, r = null;
            new OptionsNET().SortData(ref src, ref s, ref r, 1);
            SameMatrix(new double[,] { { 3, 30 }, { 2, 20 }, { 1, 10 } }, s);
            SameMatrix(new double[,] { { 0, 1 }, { 2, 2 }, { 1, 0 } }, r);
        }

        [Fact]
        public void Refusals_ThrowOptionsNETException()
        {
            var o = new OptionsNET();
            double[] v = (double[])V.Clone(), none = new double[0], two = { 100, 101 };
            double[,] m = (double[,])M.Clone(), rm = null;
            double[] rv = null;
            // m.txt is written first, so the code-3 load refusals below come from the delimiter
            // and not from a missing file.
            o.SaveData(ref m, F("m.txt"), 0);
            File.WriteAllText(F("ragged.txt"), "1 2\n3\n");
            // Each case is its own lambda, so one throw cannot mask another. The cases are missing
            // files, a folder that does not exist, delimiter codes 3 and 4, ragged rows, an empty
            // vector, two prices that give only one log return, zero days and a negative spot.
            var refused = new Action[]
            {
                () => o.LoadData(ref rv, F("missing.txt")),
                () => o.LoadData(ref rv, F("missing.txt"), 0),
                () => o.LoadData(ref rm, F("missing.txt"), 0),
                () => o.SaveData(ref v, Path.Combine(dir, "no", "v.txt"), 0),
                () => o.SaveData(ref v, F("v.txt"), 4),
                () => o.SaveData(ref m, F("m4.txt"), 4),
                () => o.LoadData(ref rv, F("m.txt"), 3),
                () => o.LoadData(ref rm, F("m.txt"), 3),
                () => o.LoadData(ref rm, F("ragged.txt"), 0),
                () => o.SaveData(ref none, F("e.txt")),
                () => o.SortData(ref none, ref rv, ref rv),
                () => o.HistoricalVolatility1(ref two, 252),
                () => o.HistoricalVolatility(ref m, 0),
                () => o.BSCallPrice(-42, 40, .1, .5, .2, 0),
            };
            foreach (var a in refused) Assert.Throws<OptionsNETException>(a);
        }

        [Fact]
        public void CommaMatrixLoadsBackAsTwoByTwoWithDoneCodeZero()
        {
            var o = new OptionsNET();
            var codes = Codes(o);
            double[,] m = { { 1.5, 2 }, { 3, 4.25 } }, r = null;
            o.SaveData(ref m, F("d10.csv"), 1);
            o.LoadData(ref r, F("d10.csv"), 1);
            SameMatrix(new double[,] { { 1.5, 2 }, { 3, 4.25 } }, r);
            // One Done per call, each with code 0.
            Assert.Equal(new[] { 0, 0 }, codes);
        }

        [Fact]
        public void Done_ReportsAWorkerFailureWithCodeAndMessage()
        {
            var o = new OptionsNET();
            var seen = new List<DoneEventArgs>();
            o.Done += (s, e) => seen.Add(e);
            File.WriteAllText(F("bad.txt"), "a b\n");
            double[,] r = null;
            // No exception is expected here; the parse failure must come back through Done with a
            // code and a message mentioning error.
            o.LoadData(ref r, F("bad.txt"), 0);
            var e1 = Assert.Single(seen);
            Assert.Equal(7001, e1.ErrorCode);
            Assert.Contains("error", e1.Message, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void ThreadMode_BinomialSkewGivesTheSameFiguresOnAWorkerAsInline()
        {
            var threaded = new OptionsNET();
            // ThreadMode is on by default.
            Assert.True(threaded.ThreadMode);
            var codes = Codes(threaded);
            var onWorker = Skew(threaded, 100);
            var inline = Skew(new OptionsNET { ThreadMode = false }, 100);
            // Only the threaded instance is watched, and it must report exactly one Done with code
            // 0.
            Assert.Equal(new[] { 0 }, codes);
            Assert.All(onWorker.SelectMany(x => x), iv => Assert.InRange(iv, .248, .252));
            // Exact equality: running on a worker must not change any figure.
            Assert.Equal(inline[0], onWorker[0]);
            Assert.Equal(inline[1], onWorker[1]);
        }

        [Fact]
        public void BlockingMode_PumpsTheMessageLoopWhileWaiting()
        {
            // Runs the same skew with BlockingMode off or on, and returns the timer ticks seen,
            // the volatilities and the Done codes.
            Func<bool, Tuple<int, double[][], List<int>>> run = blocking =>
            {
                var o = new OptionsNET { BlockingMode = blocking };
                var codes = Codes(o);
                int ticks = 0;
                // A Windows Forms timer ticks only when this thread's message loop runs, so the
                // tick count shows whether the wait pumped messages.
                using (var t = new System.Windows.Forms.Timer { Interval = 1 })
                {
                    t.Tick += (s, e) => ticks++;
                    t.Start();
                    var iv = Skew(o, 100);
                    t.Stop();
                    return Tuple.Create(ticks, iv, codes);
                }
            };
            var joined = run(false);
            var pumped = run(true);
            // Without blocking mode the wait never pumps messages, so no tick can arrive.
            Assert.Equal(0, joined.Item1);
            Assert.True(pumped.Item1 > 0);
            Assert.Equal(new[] { 0 }, pumped.Item3);
            // Pumping while waiting must not change the figures.
            Assert.Equal(joined.Item2[0], pumped.Item2[0]);
            Assert.Equal(joined.Item2[1], pumped.Item2[1]);
        }

        [Fact]
        public void Abort_StopsALongBinomialSkewPromptly()
        {
            var o = new OptionsNET();
            var codes = Codes(o);
            var K = new[] { 95.0, 100, 105 };
            var c = new[] { 8.0, 5, 3 };
            var p = new[] { 2.0, 4, 7 };
            double[] ivc = null, ivp = null;
            // 3000 steps and quotes not priced by any model make the run long. It runs on its own
            // thread because the call returns only when it finishes or is aborted.
            var run = new Thread(() => o.BinImpliedVolatilitySkew(100, ref K, .05, .5, 0, 0, 0, 3000, 1, ref c, ref p, 100, ref ivc, ref ivp)) { IsBackground = true };
            var clock = Stopwatch.StartNew();
            run.Start();
            // Half a second lets the skew start before Abort is called from a third thread.
            Thread.Sleep(500);
            var stop = new Thread(o.Abort) { IsBackground = true };
            stop.Start();
            // Bounded joins turn a hang into a failure instead of a stalled test run.
            Assert.True(stop.Join(10000));
            Assert.True(run.Join(10000));
            Assert.InRange(clock.Elapsed.TotalSeconds, 0, 10);
            // Exactly one Done for the aborted run; its code is not checked.
            Assert.Single(codes);
        }

        [Fact]
        public void ProductVersion_IsTitleAndMajorMinorVersion()
        {
            var v = typeof(OptionsNET).Assembly.GetName().Version;
            // Built from the assembly's major and minor version numbers only.
            Assert.Equal("OptionsNet Ver. " + v.Major + "." + v.Minor, new OptionsNET().ProductVersion);
        }

        [Fact]
        public void About_ShowsProductVersionInAMessageBox()
        {
            var o = new OptionsNET();
            string shown = null;
            // About shows a modal box and returns only once it closes, so a timer on the same
            // message loop finds the box, reads its text and closes it.
            using (var t = new System.Windows.Forms.Timer { Interval = 50 })
            {
                t.Tick += (s, e) =>
                {
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().FullName.Contains("MessageBox")).ToList())
                    {
                        // Stopped first so that no later tick acts on a box that is closing.
                        t.Stop();
                        // Reads the box's non-public msgbox_text field by reflection, which relies
                        // on the runtime's MessageBox form having that field.
                        shown = (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box);
                        box.Close();
                    }
                };
                t.Start();
                o.About();
            }
            Assert.Equal(o.ProductVersion, shown);
        }
    }
}
