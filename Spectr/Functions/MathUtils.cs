using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Spectr.Models;

namespace Spectr.Functions
{
    public static class MathUtils
    {
        /// <summary>
        ///  Integrates the signal.
        /// </summary>
        /// <param name="signal">The signal.</param>
        /// <param name="result">The result.</param>
        /// <param name="deltaT">The sampling interval.</param>
        public static void IntegrateSignal(double[] signal, double[] result, double deltaT)
        {
            // The integral uses the previous input sample (x[n-1]), not the current one, so
            // result[0] is always 0 and the output lags the input by one sample. For example,
            // signal {1, 1, 1} with deltaT 0.5 gives {0, 0.5, 1.0}.
            double y_n_1 = 0;
            double x_n_1 = 0;
            
            for (int i = 0; i < signal.Length; i++)
            {
                // y[n] = y[n-1] + deltaT * x[n-1] is a rectangle rule. Swapping the update order
                // of y_n_1 and x_n_1 would turn it into a current-sample rule and shift the whole
                // result.
                var y_n = y_n_1 + deltaT * x_n_1;
                y_n_1 = y_n;
                x_n_1 = signal[i];
                result[i] = y_n;
            }
        }

        /// <summary>
        /// Differentiate the signal.
        /// </summary>
        /// <param name="signal">The signal.</param>
        /// <param name="result">The resilt.</param>
        /// <param name="deltaT">The sampling interval.</param>
        public static void DifferentiateSignal(double[] signal, double[] result, double deltaT)
        {
            // The sample before the start is taken as 0, so result[0] equals signal[0] / deltaT.
            // For example, {2, 3} with deltaT 0.5 gives {4, 2}.
            double x_n_1 = 0;
            
            for (int i = 0; i < signal.Length; i++)
            {
                // A backward difference. result must be at least as long as signal.
                var y_n = (signal[i] - x_n_1) / deltaT;
                x_n_1 = signal[i];
                result[i] = y_n;
            }
        }

        /// <summary>
        /// Calculates the average.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>Average of given array.</returns>
        public static double CalculateAverage(double[] source)
        {
            if (source.Length == 0)
            {
                return 0;
            }

            return source.Sum() / source.Length;
        }

        /// <summary>
        /// Calculates the average.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>Average of given array.</returns>
        public static double CalculateAverage(int[] source)
        {
            if (source.Length == 0)
            {
                return 0;
            }

            return (double)source.Sum() / source.Length;
        }

        /// <summary>
        /// Finds the first min.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="startIdx">Start index.</param>
        /// <returns>Returs last minimal item. If no minimum found (when signal is constant) returns startIndex.</returns>
        public static int FindFirstMin(IReadOnlyList<double> data, int startIdx)
        {
            return FindFirstExtremum(data, startIdx, (d1, d2) => d1 < d2);
        }

        /// <summary>
        /// Finds the first max.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="startIdx">Start index.</param>
        /// <returns>Returs last maximum item. If no maximum found (when signal is constant) returns startIndex.</returns>
        public static int FindFirstMax(IReadOnlyList<double> data, int startIdx)
        {
            return FindFirstExtremum(data, startIdx, (d1, d2) => d1 > d2);
        }

        /// <summary>
        /// Finds the first extremum.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="startIdx">Start index.</param>
        /// <param name="compareFunc">Compare function.</param>
        /// <returns>If no extremum then returns startIdx.</returns>
        private static int FindFirstExtremum(IReadOnlyList<double> data, int startIdx, System.Func<double, double, bool> compareFunc)
        {
            double val = data[startIdx];
            // The walk continues only while each sample strictly beats the best so far. An equal
            // sample ends it, so flat stretches count as the end of the run.
            for (int i = startIdx + 1; i < data.Count; i++)
            {
                if (compareFunc(data[i], val))
                {
                    val = data[i];
                }
                else
                {
                    // Returns the last improving index. If the first neighbour does not improve,
                    // this is startIdx itself.
                    return i - 1;
                }
            }

            // Reached only when the run improves all the way to the end of the data, or when
            // startIdx is the last index. In both cases startIdx is returned, not the end index.
            return startIdx;
        }

        /// <summary>
        /// Finds the previous maximum.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="startIdx">Start index.</param>
        /// <param name="isInvert">if set to <c>true</c> [is invert].</param>
        /// <returns>Returns <see cref="startIdx"/> if no max has been found.</returns>
        public static int FindPreviousMax(double[] data, int startIdx, bool isInvert)
        {
            double val = data[startIdx];

            int i = startIdx - 1;
            if (i < 0)
            {
                return startIdx;
            }

            for (; i >= 0; i--)
            {
                // When isInvert is true, the walk goes backwards looking for lower values instead
                // of higher ones.
                if (!isInvert ? data[i] > val : data[i] < val)
                {
                    val = data[i];
                }
                else
                {
                    return i + 1;
                }
            }

            return startIdx;
        }

        /// <summary>
        /// The coordinate units according to the beginning and end of the locator.
        /// </summary>
        /// <param name="startIdx">Start index.</param>
        /// <param name="stopIdx">Stop index.</param>
        /// <param name="velocity">The velocity.</param>
        /// <param name="freq">The freq.</param>
        /// <returns>Length of the units.</returns>
        public static double CountToLength(int startIdx, int stopIdx, int velocity, double freq)
        {
            return CountToLength(stopIdx - startIdx, velocity, freq);
        }

        /// <summary>
        /// Counts to length.
        /// </summary>
        /// <param name="count">The count.</param>
        /// <param name="velocity">The velocity, m\c.</param>
        /// <param name="freq">The sampling freq, Hz.</param>
        /// <returns>Length of the units.</returns>
        public static double CountToLength(int count, int velocity, double freq)
        {
            // For example, velocity 4000, freq 50000 and count 100 give 4000 * 100 / 50000 / 2 =
            // 4.
            return velocity * (1d / freq) * count / 2.0;
        }

        /// <summary>
        /// Length to counts.
        /// </summary>
        /// <param name="length">The length [m].</param>
        /// <param name="velocity">The velocity [m\c].</param>
        /// <param name="freq">The sampling freq. [Hz].</param>
        /// <returns>Count of the units.</returns>
        public static int LengthToCount(double length, int velocity, double freq)
        {
            // This is the inverse of CountToLength, and the cast truncates toward zero. For
            // example, 4 m at 4000 and 50000 gives 100. 3.99 m gives 99.75, which becomes 99.
            return (int)(length * 2.0 * freq / velocity);
        }

        /// <summary>
        /// Calculates the length from the spacing of the spectrum's resonance peaks.
        /// </summary>
        /// <param name="velocity">The velocity [m\c].</param>
        /// <param name="deltaFreq">The frequency spacing [Hz].</param>
        /// <returns>Length [m].</returns>
        public static double CalculateLengthByDeltaFreq(int velocity, double deltaFreq)
        {
            // A pile of length L resonates every v / (2L) Hz. For example, 4000 m/s and 200 Hz
            // give 10 m; a zero spacing gives infinity.
            return velocity / (2 * deltaFreq);
        }

        /// <summary>
        /// Calculates the average.
        /// </summary>
        /// <param name="signals">The signals must have equal length.</param>
        public static double[] CalculateAverage(params double[][] signals)
        {
            // Null is returned when any signal is null.
            if (signals.Any(a => a == null))
            {
                return null;
            }

            // The output is as long as the shortest signal, and samples past it are ignored.
            var minSignalLen = signals.Min(a => a.Length);
            var averageSignal = new double[minSignalLen];
            for (int i = 0; i < averageSignal.Length; ++i)
            {
                // The sum is divided by the number of signals passed, including every one counted
                // in signals.Length.
                averageSignal[i] = signals.Sum(a => a[i]) / signals.Length;
            }

            return averageSignal;
        }

        /// <summary>
        /// Finds the index of the maximum element in a signal.
        /// </summary>
        /// <param name="signal">The signal.</param>
        /// <returns>Index of the max element. If not found - returns -1.</returns>
        public static int FindIdxOfMax(IReadOnlyList<double> signal)
        {
            if (signal.Count == 0)
            {
                return -1;
            }

            double maxVal = signal[0];

            int idx = 0;

            // A strict comparison means that with equal maxima, the first occurrence is kept.
            for (int i = 0; i < signal.Count; i++)
            {
                if (signal[i] > maxVal)
                {
                    maxVal = signal[i];
                    idx = i;
                }
            }

            return idx;
        }

        public static void Normalize32(double[] signal, double max)
        {
            // Scales the signal so that a sample equal to max becomes int.MaxValue. For example,
            // max 2 gives a coefficient of about 1.07e9.
            double coef = int.MaxValue / max;

            for (int i = 0; i < signal.Length; i++)
            {
                signal[i] = signal[i] * coef;
            }
        }

        public static void LinearLeastSquares(Point[] source, out double a, out double b)
        {
            double mx2 = 0;
            double mx = 0;
            double mxy = 0;
            double my = 0;

            foreach (var p in source)
            {
                mx2 += p.X * p.X;
                mx += p.X;
                mxy += p.X * p.Y;
                my += p.Y;
            }

            // This is the determinant n·Σx² − (Σx)². It is zero when all X values are equal or
            // when there are fewer than two distinct X values, and then no line can be fitted.
            var div = (mx2 * source.Length) - (mx * mx);

            //  Zero divider.
            if(System.Math.Abs(div) < 1e-17)
                throw new System.ArgumentException(nameof(source));

            // Slope of y = a·x + b. For example, points (0,1) and (1,3) give Σx²=1, Σx=1, Σxy=3,
            // Σy=4, n=2 and div=1, so a = (6−4)/1 = 2.
            a = ((mxy * source.Length) - (mx * my)) / div;
            // Intercept. For the same points, b = (1·4 − 3·1)/1 = 1.
            b = ((mx2 * my) - (mxy * mx)) / div;
        }

        /// <summary>
        /// Calculates the amplifier signal.
        /// </summary>
        /// <param name="signal">The signal.</param>
        /// <param name="parameters">The chart parameters.</param>
        public static double[] CalculateAmplifierSignal(IReadOnlyCollection<double> signal, PileHitGraphParams parameters)
        {
            return CalculateAmplifierSignal(signal, parameters.IsExpCoef, parameters.IsFiltrLowpass,
                parameters.IsFiltrHipass, parameters.IsIntegrator, parameters.IsInvert,
                parameters.SampleRate, parameters.Velocity, parameters.TrackBar, parameters.TdEnd,
                parameters.TdBegin, parameters.FiltrLowpassFreq, parameters.FiltrHipassFreq);
        }

        /// <summary>
        /// Calculates the amplifier signal.
        /// </summary>
        /// <param name="signal">The signal.</param>
        /// <param name="expCoef">if set to <c>true</c> [exp coef].</param>
        /// <param name="filtrLowpass">if set to <c>true</c> [filtr lowpass].</param>
        /// <param name="filtrHipass">if set to <c>true</c> [filtr hipass].</param>
        /// <param name="integrator">if set to <c>true</c> [integrator].</param>
        /// <param name="invert">if set to <c>true</c> [invert].</param>
        /// <param name="sampleRate">The sample rate.</param>
        /// <param name="velocity">The velocity.</param>
        /// <param name="trackBar">Value, used for exponent coefficient.</param>
        /// <param name="tdEnd">The td end.</param>
        /// <param name="tdBegin">The td begin.</param>
        /// <param name="filtrLowpassFreq">The filtr lowpass freq.</param>
        /// <param name="filtrHipassFreq">The filtr hipass freq.</param>
        public static double[] CalculateAmplifierSignal(IReadOnlyCollection<double> signal, bool expCoef,
            bool filtrLowpass, bool filtrHipass, bool integrator, bool invert, double sampleRate,
            int velocity, int trackBar, double tdEnd, double tdBegin, double filtrLowpassFreq,
            double filtrHipassFreq)
        {
            var maCurr = new MathAnalyzer(signal, sampleRate, velocity, filtrLowpassFreq, filtrHipassFreq, invert);
            double ma = 0;
            if (expCoef)
            {
                // The track bar value is taken in thousandths. When expCoef is off, the
                // coefficient stays 0 but the length weighting call below still runs.
                ma = trackBar * 0.001;
            }

            // Weighting is applied before filtering. Reordering these steps changes the output,
            // because the filters then act on a differently weighted signal.
            maCurr.MultiplyExpMaByLength(tdBegin, tdEnd, ma, true);

            //  Filters.
            if (filtrLowpass & filtrHipass)
            {
                maCurr.ApplyBandpassFilter();
            }
            else if (filtrLowpass)
            {
                maCurr.ApplyLowpassFilter();
            }
            else if (filtrHipass)
            {
                maCurr.ApplyHipassFilter();
            }

            //  Integrate.
            double[] res;
            // The integrated result is returned only when the integrator flag is set. Otherwise
            // the filtered signal is returned.
            if (integrator)
            {
                maCurr.Integrate();
                res = maCurr.GetCalculated();
            }
            else
            {
                res = maCurr.GetFiltered();
            }

            return res;
        }

        /// <summary>
        /// Calculates the amplifier spectr.
        /// </summary>
        /// <param name="signal">The signal.</param>
        /// <param name="spectr">The spectr.</param>
        /// <param name="parameters">Ampliier parameters.</param>
        public static bool CalculateAmplifierSpectr(double[] signal, out double[] spectr, PileHitGraphParams parameters)
        {
            return CalculateAmplifierSpectr(signal, out spectr, parameters.IsFiltrLowpass,
                parameters.IsFiltrHipass, parameters.FiltrLowpassFreq,
                parameters.FiltrHipassFreq, parameters.IsExtendedSpectr, parameters.SampleRate,
                parameters.Velocity, parameters.TdEnd);
        }

        /// <summary>
        /// Calculates the amplifier spectr.
        /// </summary>
        /// <param name="signal">The signal.</param>
        /// <param name="spectr">The spectr.</param>
        /// <param name="filtrLowpass">if set to <c>true</c> [filtr lowpass].</param>
        /// <param name="filtrHipass">if set to <c>true</c> [filtr hipass].</param>
        /// <param name="extended">if set to <c>true</c> [extended].</param>
        /// <param name="sampleRate">The sample rate.</param>
        /// <param name="velocity">The velocity.</param>
        /// <param name="tdEnd">The td end.</param>
        /// <param name="freqLow">The low freq.</param>
        /// <param name="freqHi">The hi freq.</param>
        /// <returns>False if extended and signal.Length &lt; 2048.</returns>
        public static bool CalculateAmplifierSpectr(double[] signal, out double[] spectr,
            bool filtrLowpass,
            bool filtrHipass, double freqLow, double freqHi,
            bool extended, double sampleRate,
            int velocity, double tdEnd)
        {
            // spectr is assigned first so the out parameter has a value even on the early false
            // return.
            spectr = System.Array.Empty<double>();

            MathAnalyzer maCurr;

            if (extended)
            {
                // The extended spectrum needs at least 2048 samples.
                if (signal.Length < 2048)
                {
                    return false;
                }

                // The buffer holds 1 << 15 = 32768 samples. Only the first 2048 samples are copied
                // and the rest stay zero. Zero padding packs the spectrum bins more densely;
                // samples after the first 2048 are dropped.
                var signalZeroExt = new double[1 << 15];
                System.Array.Copy(signal, signalZeroExt, 2048);
                maCurr = new MathAnalyzer(signalZeroExt, sampleRate, velocity, freqLow, freqHi, false);
            }
            else
            {
                maCurr = new MathAnalyzer(signal, sampleRate, velocity, freqLow, freqHi, false);
            }

            // Begin is 0 and the coefficient is 0, and inversion is always off for the spectrum,
            // unlike the amplifier signal.
            maCurr.MultiplyExpMaByLength(0, tdEnd, 0, false);

            //  Filters.
            if (filtrLowpass & filtrHipass)
            {
                maCurr.ApplyBandpassFilter();
            }
            else if (filtrLowpass)
            {
                maCurr.ApplyLowpassFilter();
            }
            else if (filtrHipass)
            {
                maCurr.ApplyHipassFilter();
            }

            maCurr.CalculateCurrentSpectr(extended);
            spectr = maCurr.GetSpectrum();

            return true;
        }


        public static int FindIdxMaximum(Collection<Point3D> entries, int idx, int nearArea)
        {
            return FindIdxExtremum(entries, idx, nearArea, (current, next) => current > next);
        }

        public static int FindIdxMinimum(Collection<Point3D> entries, int idx, int nearArea)
        {
            return FindIdxExtremum(entries, idx, nearArea, (current, next) => current < next);
        }

        private static int FindIdxExtremum(IReadOnlyList<Point3D> entries, int idx, int nearArea, System.Func<double, double, bool> compareFunc)
        {
            // Stays -1 when no strict local extreme lies inside the window.
            int res = -1;

            // The window idx ± nearArea is clamped to the bounds of the list.
            var startIdx = idx - nearArea;
            if (startIdx < 0)
            {
                startIdx = 0;
            }

            var stopIdx = idx + nearArea;
            if (stopIdx > entries.Count - 1)
            {
                stopIdx = entries.Count - 1;
            }

            for (int i = startIdx + 1; i < stopIdx; i++)
            {
                var prev = entries[i - 1].Y;
                var curr = entries[i].Y;
                var next = entries[i + 1].Y;

                // Both neighbours must compare strictly, so a plateau is never reported as an
                // extreme.
                if (!compareFunc(curr, prev) || !compareFunc(curr, next))
                {
                    continue;
                }

                // Keeps the candidate closest to idx. On equal distance, the earlier index wins.
                if (res == -1 || System.Math.Abs(idx - res) > System.Math.Abs(idx - i))
                {
                    res = i;
                }
            }

            return res;
        }

    }
}
