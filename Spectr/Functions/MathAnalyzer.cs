/*
 * Estimates a length from one sampled signal by spectral analysis refined by correlation. The
 * constructor copies the input, possibly inverted, into _sourceArray. The other methods then
 * rewrite _filtered, _calcArray and _spectrum in place, so each step reads what the previous one
 * left. CalculateLength is the main path: it filters the source, compares spectral peaks with
 * troughs, and derives a predicted length from the peak spacing. It then searches correlations of
 * a pulse portrait near that prediction and stores the final indices and correlation that later
 * getters read. Both inner filters are static and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FftSharp;
using IpFuncLib.Helpers;
using Serilog;
using static System.Math;
using static Spectr.Functions.MathUtils;
using Filter = Spectr.Functions.Filter;
using Log = Serilog.Log;

namespace Spectr.Functions
{
    public partial class MathAnalyzer
    {
        /// <summary>
        /// IsLengthResolved compares the absolute final correlation against this; for example, −0.9
        /// passes.
        /// </summary>
        private const double CorrelationThreshold = 0.85;

        /// <summary>
        /// Both filter files are read from the application directory. If one is missing, Filter
        /// shows a message and that filter outputs zeros.
        /// </summary>
        private static readonly string
            _innerFiltrLowpassName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inner_filter_lowpass.fcf");

        private static readonly string _innerFiltrHipassName =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inner_filter_hipass.fcf");


        /// <summary>
        /// Receives the integral of _filtered, with the same length as the input signal.
        /// </summary>
        private readonly double[] _calcArray;
        private readonly double _freq;
        private readonly double _freqHi;
        private readonly double _freqLow;
        private readonly double[] _sourceArray;
        private readonly int _velocity;

        private static readonly Filter _innerFilterHipass = new Filter(_innerFiltrHipassName);
        private static readonly Filter _innerFilterLowpass = new Filter(_innerFiltrLowpassName);
        private double _corrFinal;
        /// <summary>
        /// CalculateLength resets these to zero and only its low-ratio branch sets them.
        /// CalculateFinalSecondChannel reads them.
        /// </summary>
        private int _finalTd;
        private int _finalTdEnd;

        private double _finalMa;
        private double[] _filtered;
        private const int LMax = 40;
        private const int PreRecord = 0;

        /// <summary>
        /// The extremum search covers bins 1 to 140 and also reads bin 141, so the spectrum needs
        /// at least 142 bins.
        /// </summary>
        private const int MaxSpectrIdx = 140;
        private const double SignalThreshold = 50;
        private const double IntegralSignalThreshold = 0.01;
        private double[] _spectrum;
        private int _startFinalIdx;
        private int _stopFinalIdx;

        /// <summary>
        /// _spectrum stays empty until FindExtremum or CalculateCurrentSpectr fills it.
        /// </summary>
        public MathAnalyzer(IReadOnlyCollection<double> signal, double freq, int velocity, double freqLow, double freqHi,
            bool invert)
        {
            var len = signal.Count;
            _sourceArray = signal.CopyInvert(invert);
            _filtered = new double[len];
            _calcArray = new double[len];
            _freq = freq;
            _velocity = velocity;
            _spectrum = Array.Empty<double>();
            _freqLow = freqLow;
            _freqHi = freqHi;
        }

        /// <summary>
        /// Truncates length·2·_freq/_velocity to a sample count. Example: length 10, _freq 20000,
        /// _velocity 4000 gives 100.
        /// </summary>
        private int CalculateIntegerLength(double length)
        {
            return (int)(length * 2 * _freq / _velocity);
        }

        /// <summary>
        /// Writes the integral of the current _filtered into _calcArray with step 1/_freq. Methods
        /// here call it before reading _calcArray so that it matches _filtered.
        /// </summary>
        public void Integrate()
        {
            IntegrateSignal(_filtered, _calcArray, 1 / _freq);
        }


        /// <summary>
        /// false restarts from the source; true filters whatever _filtered holds. In
        /// CalculateLength, _filtered was just rebuilt from the source by MultiplyExpMa, so the
        /// signal is filtered only once either way.
        /// </summary>
        private void ApplyFilters(bool fromFiltered)
        {
            _innerFilterLowpass.Apply(_filtered, fromFiltered ? _filtered : _sourceArray);
            _innerFilterHipass.Apply(_filtered, _filtered);
        }

        public void ApplyLowpassFilter()
        {
            _filtered = FftSharp.Filter.LowPass(_filtered, _freq, _freqLow);
        }

        public void ApplyBandpassFilter()
        {
            // Keeps the band between _freqHi and _freqLow, the cutoffs the high-pass and low-pass
            // methods use.
            _filtered = FftSharp.Filter.BandPass(_filtered, _freq, _freqHi, _freqLow);
        }

        public void ApplyHipassFilter()
        {
            _filtered = FftSharp.Filter.HighPass(_filtered, _freq, _freqHi);
        }

        public void MultiplyExpMaByLength(double tdBegin, double tdEnd, double ma, bool skipBeforeMax = false)
        {
            MultiplyExpMaByCount(LengthToCount(tdBegin, _velocity, _freq),
                LengthToCount(tdEnd, _velocity, _freq), ma, skipBeforeMax);
        }

        private void MultiplyExpMaByCount(int tdBegin, int tdEnd, double ma, bool skipBeforeMax = false)
        {
            _filtered = MultiplyExpMa(_sourceArray, tdBegin, tdEnd, ma, skipBeforeMax);
        }

        /// <summary>
        /// The weight is 1 up to tdBegin, then exp(ma·(i − tdBegin)) up to tdEnd, then held at
        /// exp(ma·(tdEnd − tdBegin)). Example: tdBegin 0, tdEnd 100, ma 0.002 weights sample 50 by
        /// e^0.1 ≈ 1.105 and samples past 100 by e^0.2 ≈ 1.221. With skipBeforeMax, samples before
        /// the maximum keep weight 1, but the exponent still counts from tdBegin.
        /// </summary>
        private static double[] MultiplyExpMa(IReadOnlyList<double> signal, int tdBegin, int tdEnd, double ma,
            bool skipBeforeMax = false)
        {
            var res = new double[signal.Count];
            var maxIdx = 0;
            if (skipBeforeMax)
            {
                maxIdx = FindIdxOfMax(signal);
            }

            for (var i = 0; i < signal.Count; i++)
            {
                var k = i <= tdBegin || i < maxIdx ?
                    1 :
                    i <= tdEnd ? Exp(ma * (i - tdBegin)) : Exp(ma * (tdEnd - tdBegin));

                res[i] = k * signal[i];
            }

            return res;
        }

        /// <summary>
        /// Cuts the first pulse: from the first sample ≥ SignalThreshold through the negative lobe
        /// that follows it. Example with startIdx 0 and source [10, 60, 30, −5, −2, 4]: maxIdx 1,
        /// the first non-positive sample is at 3, the next non-negative is at 5, so stopIdx is 4,
        /// the portrait is [60, 30, −5, −2] and offset is 1. If no sample is ever ≤ 0, the portrait
        /// is empty.
        /// </summary>
        private static void MakePortraitSignal(double[] source, out double[] ardPortrait, int startIdx,
            out int offset)
        {
            var maxIdx = 0;
            var stopIdx = 0;
            for (var i = startIdx; i < source.Length; i++)
                if (source[i] >= SignalThreshold)
                {
                    maxIdx = i;
                    break;
                }

            for (var i = maxIdx; i < source.Length; i++)
                if (source[i] <= 0)
                {
                    stopIdx = i;
                    break;
                }

            for (var i = stopIdx; i < source.Length; i++)
                if (source[i] >= 0)
                {
                    stopIdx = i - 1;
                    break;
                }


            var len = stopIdx - maxIdx + 1;
            if (len < 0)
            {
                len = 0;
            }

            ardPortrait = new double[len];
            offset = maxIdx;
            Array.Copy(source, maxIdx, ardPortrait, 0, len);
        }

        /// <summary>
        /// Normalized cross-correlation of the portrait with the window at startIdx, between −1 and
        /// 1. The window must fit inside source. A window or portrait with zero energy gives 0/0,
        /// which is NaN.
        /// </summary>
        private static double Correlation(double[] source, double[] portrait, int startIdx)
        {
            double sum = 0;
            for (var i = startIdx; i < startIdx + portrait.Length; i++)
                sum += source[i] * portrait[i - startIdx];

            double sourceSum = 0;
            double portraitSum = 0;
            for (var i = startIdx; i < startIdx + portrait.Length; i++)
            {
                sourceSum += Pow(source[i], 2);
                portraitSum += Pow(portrait[i - startIdx], 2);
            }

            return sum / Sqrt(sourceSum * portraitSum);
        }

        /// <summary>
        /// Energy ratio of the window to the portrait, equal to 1 when both have the same energy.
        /// </summary>
        private static double PseudoCorrelation(double[] source, double[] portrait, int startIdx)
        {
            double sourceSum = 0;
            double portraitSum = 0;
            for (var i = startIdx; i < startIdx + portrait.Length; i++)
            {
                sourceSum += Pow(source[i], 2);
                portraitSum += Pow(portrait[i - startIdx], 2);
            }

            return sourceSum / portraitSum;
        }

        private SpectralComponent[] FindMaximums()
        {
            return FindExtremum((current, next) => current > next);
        }

        private SpectralComponent[] FindMinimums()
        {
            return FindExtremum((current, next) => current < next);
        }

        /// <summary>
        /// Recomputes _spectrum from the current _filtered with a rectangular window, without
        /// changing _filtered. Comparisons are strict, so a flat top or bottom whose neighbours are
        /// equal is not counted.
        /// </summary>
        private SpectralComponent[] FindExtremum(Func<double, double, bool> compareFunc)
        {
            Window window = new FftSharp.Windows.Rectangular();
            _spectrum = FFT.Magnitude(FFT.Forward(window.Apply(_filtered, false)));

            var extrema = new List<SpectralComponent>();
            for (var i = 1; i <= MaxSpectrIdx; i++)
                if (compareFunc(_spectrum[i], _spectrum[i + 1]) &&
                    compareFunc(_spectrum[i], _spectrum[i - 1]))
                {
                    extrema.Add(new SpectralComponent(i, _spectrum[i]));
                }

            return extrema.ToArray();
        }

        /// <summary>
        /// Averages the bin spacing of consecutive extrema, ignoring spacings more than one
        /// population standard deviation from the mean. Example: bins 10, 20, 30, 41, 70 give
        /// spacings 10, 10, 11, 29 with mean 15 and deviation ≈ 8.09; 29 is dropped, giving ≈
        /// 10.33. Empty input returns 0.1 with deviation 0.
        /// </summary>
        private static double CalcDifference(SpectralComponent[] spectr, out double standardDeviation)
        {
            standardDeviation = 0;
            if (spectr.Length == 0)
            {
                return 0.1;
            }

            var prev = spectr[0].MiIdx;
            var diff = new int[spectr.Length - 1];
            for (var i = 1; i < spectr.Length; i++)
            {
                diff[i - 1] = spectr[i].MiIdx - prev;
                prev = spectr[i].MiIdx;
            }

            var average = CalculateAverage(diff);
            var deviation = diff.Sum(t => Pow(t - average, 2));
            deviation /= diff.Length;
            deviation = Sqrt(deviation);
            standardDeviation = deviation;
            var extendFreqs = diff.Where(t => Abs(t - average) <= deviation).ToArray();
            average = CalculateAverage(extendFreqs);
            return average;
        }

        /// <summary>
        /// Integrates, skips non-positive samples from td, then counts the following run of
        /// positive samples. Example: [−1, 0, 2, 3, 1, −4] from td gives 3. Both scans stop at the
        /// last sample.
        /// </summary>
        private int CalcDuration(int td)
        {
            Integrate();
            var i = td;
            while (_calcArray[i] <= 0)
            {
                i += 1;
                if (i >= _calcArray.Length)
                {
                    i = _calcArray.Length - 1;
                    break;
                }
            }

            var j = i;
            while (_calcArray[i] > 0)
            {
                i += 1;
                if (i >= _calcArray.Length)
                {
                    i = _calcArray.Length - 1;
                    break;
                }
            }

            return i - j;
        }


        /// <summary>
        /// Keeps a peak only if no bin from idx − h to idx + h − 1, with h = (int)(faverage / 2),
        /// is higher. Example: faverage 10 checks bins idx−5 to idx+4.
        /// </summary>
        private SpectralComponent[] FindFinalMaximums(SpectralComponent[] spectr, double faverage)
        {
            var res = new List<SpectralComponent>();
            foreach (var item in spectr)
            {
                var ok = true;
                var idx = item.MiIdx;
                for (var i = idx - (int)(faverage / 2); i < idx + (int)(faverage / 2); i++)
                {
                    if (i < 0 || !(_spectrum[i] > item.MdValue)) continue;
                    ok = false;
                    break;
                }

                if (ok)
                {
                    res.Add(item);
                }
            }

            return res.ToArray();
        }

        /// <summary>
        /// Example: velocity 4000, average 10, _freq 20480 gives 4000 / (2·100) = 20, which
        /// CalculateIntegerLength turns back into 204 samples.
        /// </summary>
        private double FreqToLength(int velocity, double average)
        {
            return velocity / (2 * (average * _freq / 2048));
        }

        /// <summary>
        /// The average peak magnitude over the average trough magnitude decides the branch in
        /// CalculateLength. Example: 50 over 5 gives 10, which takes the else branch.
        /// </summary>
        private static double CalculateMaxMin(SpectralComponent[] maximums, SpectralComponent[] minimums)
        {
            var maxs = new double[maximums.Length];
            for (var i = 0; i < maxs.Length; i++)
                maxs[i] = maximums[i].MdValue;

            var mins = new double[minimums.Length];
            for (var i = 0; i < mins.Length; i++)
                mins[i] = minimums[i].MdValue;

            var maxVal = CalculateAverage(maxs);
            var minVal = CalculateAverage(mins);
            return maxVal / minVal;
        }

        /// <summary>
        /// Pairs each maximum with the trough after it. minimums[i+1] is used when there is one
        /// more minimum than maxima, which means a leading trough. A peak is kept when its trough
        /// lies strictly between it and the next peak and the peak/trough ratio exceeds 0.9 +
        /// maxMin/10 (2.9 for maxMin 20). The last peak is never kept.
        /// </summary>
        private static SpectralComponent[] FilteredMicroMaximums(SpectralComponent[] maximums,
            SpectralComponent[] minimums, double maxMin)
        {
            var res = new List<SpectralComponent>();
            var filterSpec = 0.9 + maxMin / 10;
            for (var i = 0; i < maximums.Length - 1; i++)
            {
                var v = maximums[i];
                var nv = maximums[i + 1];
                if (i > minimums.Length - 1) break;
                var minv = minimums.Length == maximums.Length + 1 ? minimums[i + 1] : minimums[i];

                if (v.MiIdx >= minv.MiIdx ||
                    nv.MiIdx <= minv.MiIdx ||
                    !(v.MdValue / minv.MdValue > filterSpec)) continue;
                res.Add(v);
            }

            return res.ToArray();
        }

        public double CalculateLength(out double deviation, out double pseudoCorr)
        {
            deviation = 0;
            pseudoCorr = 0;
            var result = new CorrelationResult();
            ApplyFilters(false);
            var maximums = FindMaximums();
            var minimums = FindMinimums();

            var maxMin = CalculateMaxMin(maximums, minimums);

            // Zeroing these makes CalculateFinalSecondChannel apply weight 1 everywhere after an
            // else-branch run.
            _finalTd = _finalTdEnd = 0;
            _finalMa = 0;
            var len = 0d;
            if (maxMin < 5)
            {
                var ma = 0.002;
                var tdBegin = 0;
                // Equals CalculateIntegerLength(LMax) truncated: for _freq 20000 and _velocity
                // 4000 it is 400 samples.
                var tdEnd = (int)(_freq * LMax * 2.0 / _velocity);
                MultiplyExpMaByCount(tdBegin, tdEnd, ma);
                ApplyFilters(true);
                maximums = FindMaximums();
                var ldiff = CalcDifference(maximums, out deviation);
                var td = CalcDuration(tdBegin);
                // Extends the weighting by a span derived from the first peak spacing plus the
                // positive run found by CalcDuration. Example: ldiff 10 and td 30 with tdBegin 0
                // gives 275.
                tdEnd = (int)(2457.6 / ldiff + tdBegin + td);
                MultiplyExpMaByCount(tdBegin, tdEnd, ma);
                ApplyFilters(true);
                maximums = FindMaximums();
                minimums = FindMinimums();
                minimums = CheckFirstMinimum(minimums, maximums[0]);
                maxMin = CalculateMaxMin(maximums, minimums);
                double maxMinPrev;
                var maxMinNext = maxMin;
                // Raises ma by 0.001 until the max/min ratio stops growing, or is no longer a
                // number, then steps back to the last ma before the drop.
                do
                {
                    ma += 0.001;
                    tdBegin = 0;
                    MultiplyExpMaByCount(tdBegin, tdEnd, ma);
                    ApplyFilters(true);
                    maximums = FindMaximums();
                    minimums = FindMinimums();
                    CalcDifference(maximums, out deviation);
                    maxMinPrev = maxMinNext;
                    maxMinNext = CalculateMaxMin(maximums, minimums);
                } while (maxMinNext >= maxMinPrev);

                ma -= 0.001;
                _finalTd = tdBegin;
                _finalTdEnd = tdEnd;
                _finalMa = ma;
                // The loop's last pass used the larger ma, so _filtered is rebuilt with the chosen
                // one before the final peaks are taken.
                MultiplyExpMaByCount(tdBegin, tdEnd, ma);
                ApplyFilters(true);
                maximums = FindMaximums();
                maximums = FindFinalMaximums(maximums, ldiff);
                ldiff = CalcDifference(maximums, out deviation);
                len = FreqToLength(_velocity, ldiff);

                MakePortraitSignal(_filtered, out var ardPortrait, tdBegin, out var offsetPortrait);
                double[] iardPortrait;
                int idx;
                try
                {
                    // On failure this returns 0 before FindFinalLengthParams runs, so the final
                    // indices keep their earlier values.
                    MakePortraitIntegralSignal(out iardPortrait, tdBegin, out idx);
                }
                catch (Exception e1)
                {
                    Log.Error(e1.ToString());
                    len = 0;
                    return len;
                }

                // The loops fill indexes below _sourceArray.Length minus the portrait length, so
                // these 2048-entry arrays hold the whole scan only when that difference is at most
                // 2048.
                var filteredPseudoCorrelations = new double[2048];
                for (var i = 0; i < _sourceArray.Length - ardPortrait.Length; i++)
                    filteredPseudoCorrelations[i] = PseudoCorrelation(_filtered, ardPortrait, i);

                var correlations = new double[2048];

                for (var i = 0; i < _sourceArray.Length - iardPortrait.Length; i++)
                    correlations[i] = Correlation(_calcArray, iardPortrait, i);

                var pseudoCorrelations = new double[2048];

                for (var i = 0; i < _sourceArray.Length - iardPortrait.Length; i++)
                    pseudoCorrelations[i] = PseudoCorrelation(_calcArray, iardPortrait, i);


                try
                {
                    len = CalculateLength(correlations, idx, len, td,
                        result, out var maxCorrelationIdx);
                    _corrFinal = correlations[maxCorrelationIdx];
                    // Moves the match index from the integral portrait's position (idx) to the
                    // filtered portrait's position (offsetPortrait).
                    pseudoCorr = filteredPseudoCorrelations[offsetPortrait + maxCorrelationIdx - idx];
                }
                catch (IndexOutOfRangeException e1)
                {
                    Log.Error(e1.ToString());
                    len = 0;
                }
            }
            else
            {
                maximums = FilteredMicroMaximums(maximums, minimums, maxMin);
                var ldiff = CalcDifference(maximums, out deviation);
                // The positive run of the integral of the filtered source from sample 0 serves as
                // the search half-width.
                var intLen = CalcDuration(0);
                len = FreqToLength(_velocity, ldiff);
                ApplyFilters(false);
                


                MakePortraitSignal(_filtered, out var ardPortrait, 0, out var offsetPortrait);
                var correlations = new double[2048];

                for (var i = 0; i < _sourceArray.Length - ardPortrait.Length; i++)
                    correlations[i] = Correlation(_filtered, ardPortrait, i);

                var pseudoCorrelations = new double[2048];

                for (var i = 0; i < _sourceArray.Length - ardPortrait.Length; i++)
                    pseudoCorrelations[i] = PseudoCorrelation(_filtered, ardPortrait, i);

                try
                {
                    len = CalculateLength(correlations, offsetPortrait, len, intLen, result, out var maxCorrelationIdx);
                    _corrFinal = correlations[maxCorrelationIdx];
                    pseudoCorr = pseudoCorrelations[maxCorrelationIdx];
                }
                catch (IndexOutOfRangeException e)
                {
                    Log.Error(e.ToString());
                    len = 0;
                }
            }

            // Runs after both branches, including when an index error set len to 0.
            var finalLengthParams = FindFinalLengthParams(result);
            _startFinalIdx = finalLengthParams[0];
            _stopFinalIdx = finalLengthParams[1];
            return len;
        }

        /// <summary>
        /// Finds the reflection from the pile toe: the highest correlation after the first pulse
        /// (from startIdx + td on) within ±td of the index the spectral length predicts,
        /// startIdx + CalculateIntegerLength(len). Stores startIdx and that index in result and
        /// returns the length between them. A window reaching past the correlation array throws
        /// IndexOutOfRangeException; an empty window gives maxCorrelationIdx -1, on which the
        /// callers' lookup throws the same.
        /// </summary>
        private double CalculateLength(double[] correlation, int startIdx, double len, int td,
            CorrelationResult result, out int maxCorrelationIdx)
        {
            var predictedIdx = startIdx + CalculateIntegerLength(len);
            var firstIdx = Max(startIdx + td, predictedIdx - td);
            var lastIdx = predictedIdx + td;

            maxCorrelationIdx = -1;
            for (var i = firstIdx; i <= lastIdx; i++)
                if (maxCorrelationIdx < 0 || correlation[i] > correlation[maxCorrelationIdx])
                {
                    maxCorrelationIdx = i;
                }

            result.MiStartIdx = startIdx;
            result.MiStopIdx = maxCorrelationIdx;
            return CountToLength(startIdx, maxCorrelationIdx, _velocity, _freq);
        }

        /// <summary>
        /// Works like MakePortraitSignal on the integral, but starts above IntegralSignalThreshold
        /// and keeps only the positive lobe, with the first non-positive sample excluded.
        /// </summary>
        private void MakePortraitIntegralSignal(out double[] portrait, int startIdx, out int idxOffset)
        {
            Integrate();
            var maxIdx = 0;
            var stopIdx = 0;
            for (var i = startIdx; i < _calcArray.Length; i++)
                if (_calcArray[i] > IntegralSignalThreshold)
                {
                    maxIdx = i;
                    break;
                }

            for (var i = maxIdx; i < _calcArray.Length; i++)
                if (_calcArray[i] <= 0)
                {
                    stopIdx = i;
                    break;
                }


            var len = stopIdx - maxIdx;
            if (len < 0)
            {
                len = 0;
            }

            portrait = new double[len];
            idxOffset = maxIdx;
            Array.Copy(_calcArray, maxIdx, portrait, 0, len);
        }

        /// <summary>
        /// Drops a trough that lies before the first peak so that troughs and peaks alternate
        /// starting with a peak.
        /// </summary>
        private static SpectralComponent[] CheckFirstMinimum(SpectralComponent[] minimums,
            SpectralComponent firstMaximum)
        {
            if (minimums[0].MiIdx < firstMaximum.MiIdx)
            {
                var localArray = new SpectralComponent[minimums.Length - 1];
                Array.Copy(minimums, 1, localArray, 0, localArray.Length);
                return localArray;
            }

            return minimums;
        }

        public double[] GetFinalSpectr()
        {
            return _spectrum.Copy();
        }

        public double[] GetFinalSignal()
        {
            Integrate();
            return _calcArray.Copy();
        }

        /// <summary>
        /// Finds the first positive run of _calcArray, then trims both ends to the part ≥ 0.1.
        /// Example: [0, 0.05, 0.3, 0.5, 0.2, 0.05, −0.1] gives a run from 1 to 5, trimmed to 2 to
        /// 4, and returns 3.
        /// </summary>
        private int CalculateHitLength()
        {
            const int threshold = 0;
            var maxIdx = 0;
            var stopIdx = 0;
            for (var i = 0; i < _calcArray.Length; i++)
                if (_calcArray[i] > threshold)
                {
                    maxIdx = i;
                    break;
                }

            for (var i = maxIdx; i < _calcArray.Length; i++)
                if (_calcArray[i] <= threshold)
                {
                    stopIdx = i - 1;
                    break;
                }

            for (var i = stopIdx; i > maxIdx; --i)
                if (_calcArray[i] >= 0.1)
                {
                    stopIdx = i;
                    break;
                }

            for (var i = maxIdx; i < stopIdx; ++i)
                if (_calcArray[i] >= 0.1)
                {
                    maxIdx = i;
                    break;
                }


            return stopIdx - maxIdx + 1;
        }

        /// <summary>
        /// Searches from half a hit length after MiStartIdx, skipping negative samples, then moves
        /// to the next maximum. The stop index lies 0.8 of the new hit length past MiStopIdx.
        /// Example: MiStartIdx 100 with maximum at 125 gives hitLen 25; with MiStopIdx 300 the
        /// search starts at 320. Index errors return three zeros.
        /// </summary>
        private int[] FindFinalLengthParams(CorrelationResult result)

        {
            try
            {
                Integrate();
                var hitLen = CalculateHitLength();
                const int threshold = 0;
                var maxIdx = result.MiStartIdx + hitLen / 2;
                if (maxIdx >= _calcArray.Length)
                {
                    maxIdx = _calcArray.Length - 1;
                }

                if (_calcArray[maxIdx] < threshold)
                {
                    while (_calcArray[maxIdx] < threshold)
                    {
                        maxIdx = maxIdx + 1;
                        if (maxIdx >= _calcArray.Length)
                        {
                            maxIdx = result.MiStartIdx + hitLen;
                            break;
                        }
                    }
                }

                maxIdx = FindFirstMax(_calcArray, maxIdx);

                hitLen = maxIdx - result.MiStartIdx;
                var idx = result.MiStopIdx + (int)(hitLen * 0.8);
                idx = _calcArray[idx] < threshold ? FindFirstMin(_calcArray, idx) : FindFirstMax(_calcArray, idx);

                return new[] { maxIdx, idx, hitLen };
            }
            catch (IndexOutOfRangeException e1)
            {
                Log.Error(e1.ToString());
                return new int[3];
            }
        }

        public double[] GetCalculated()
        {
            return _calcArray.Copy();
        }

        public double[] GetFiltered()
        {
            return _filtered.Copy();
        }

        /// <summary>
        /// Needs at least 2048 samples, or 32768 when extended. A length that is not a power of two
        /// (n &amp; (n−1) ≠ 0) is cut to the largest listed power below it; for example, 5000
        /// becomes 4096.
        /// </summary>
        public void CalculateCurrentSpectr(bool extended)
        {
            var len = extended ? 32768 : 2048;
            if (_filtered.Length < len)
            {
                System.Windows.MessageBox.Show("Ошибка вычисления спектра CalculateCurrentSpectr");
                return;
            }

            if ((_filtered.Length & (_filtered.Length - 1)) != 0)
            {
                _filtered = LimitSourceCount(_filtered);
            }

            _spectrum = FFT.Magnitude(FFT.Forward(_filtered));
        }

        private static double[] LimitSourceCount(IReadOnlyCollection<double> filtered)
        {
            var len = filtered.Count switch
            {
                > 65536 => 65536,
                > 32768 => 32768,
                > 16384 => 16384,
                > 8192 => 8192,
                > 4096 => 4096,
                > 2048 => 2048,
                _ => filtered.Count
            };

            return filtered.Take(len).ToArray();
        }

        public double[] GetSpectrum()
        {
            return _spectrum.Copy();
        }


        /// <summary>
        /// Applies the weighting saved by CalculateLength and both inner filters in place.
        /// Integration overwrites _calcArray, so GetCalculated afterwards returns this channel.
        /// </summary>
        public double[] CalculateFinalSecondChannel(IReadOnlyList<double> signal, bool integrate)
        {
            var res = MultiplyExpMa(signal, _finalTd, _finalTdEnd, _finalMa);
            _innerFilterLowpass.Apply(res, res);
            _innerFilterHipass.Apply(res, res);
            if (integrate)
            {
                IntegrateSignal(res, _calcArray, 1 / _freq);
                res = _calcArray.Copy(signal.Count);
            }

            return res;
        }

        public double GetDoubleLength()
        {
            return CountToLength(_startFinalIdx, _stopFinalIdx, _velocity, _freq);
        }

        public int GetStartFinalIdx()
        {
            return _startFinalIdx;
        }

        public int GetStopFinalIdx()
        {
            return _stopFinalIdx;
        }

        public bool IsLengthResolved()
        {
            return Abs(_corrFinal) > CorrelationThreshold;
        }

        /// <summary>
        /// Written by the private CalculateLength and read by FindFinalLengthParams.
        /// </summary>
        private class CorrelationResult
        {
            public int MiStartIdx;
            public int MiStopIdx;
        }

        /// <summary>
        /// One spectrum bin: its index and magnitude.
        /// </summary>
        private class SpectralComponent
        {
            public readonly double MdValue;
            public readonly int MiIdx;

            public SpectralComponent(int idx, double value)
            {
                MiIdx = idx;
                MdValue = value;
            }
        }
    }
}
