/*
 * Loads recordings from a folder and turns their samples into chart series for a single signal, a
 * set of aligned tracing charts and soil-layer strips. Each charting path runs a signal through
 * MathUtils.CalculateAmplifierSignal twice. One pass only feeds FindPileIdx, which locates the
 * peak. The other produces the values that are plotted, and FindStartIdx picks its zero sample.
 * CalcMaxIndex then limits how many samples are drawn. Several loops assume signals of 2048
 * samples, and SoilDataHolder is a shared instance that FillSoilGraphs reloads on each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using IpFuncLib.Helpers;
using IpFuncLib.Misc;
using IpMathCharts;
using Serilog;
using Spectr.Functions;
using Spectr.Misc;
using Spectr.Models;

namespace Spectr.Helpers
{
    public static class PileHitProcess
    {
        public const string FileExtPdf = ".pdf";
        public const string ReportFileNamePrefix = "Report_";
        public const int SpectrLine = 220;

        #region Load files
        /// <summary>
        /// Lazy iterator, so nothing is read until the result is enumerated, and every enumeration
        /// reads the disk again. Files come in SignalsComparer name order. Files that fail to read
        /// are skipped without a message, and extensions other than .wav and .txt are ignored.
        /// </summary>
        public static IEnumerable<PileHitFolder> LoadHitFileParams(string folderName)
        {
            DirectoryInfo di = new DirectoryInfo(folderName);
            var rgFiles = di.GetFiles();
            var sortedFiles = rgFiles.OrderBy(a => a.Name, new SignalsComparer());
            foreach (var fi in sortedFiles)
            {
                switch (fi.Extension)
                {
                    case ".wav":
                        // The header may be rewritten in place first, so the read below already
                        // sees the repaired sample rate.
                        WaveFileFunc.FixWaveHeaderIfNeeded(fi.FullName);

                        if (!WaveFileFunc.ReadWavFile(fi.FullName, out var pileHitData))
                            break;
                        yield return new PileHitFolder(fi, pileHitData);
                        break;

                    case ".txt":
                        if (ReadTxtFile(fi.FullName, out var data))
                            yield return new PileHitFolder(fi, data);
                        break;
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Appends to signalPoints without clearing it. The processed signal must have at least
        /// idxXMax values, and each Y value is converted from ADC code to acceleration.
        /// </summary>
        public static void AddSignalToGraph(double[] signal, SignalPoints signalPoints, int startNullIdx,
            PileHitGraphParams pileHitGraphParams, int idxXMax)
        {
            double[] result = MathUtils.CalculateAmplifierSignal(signal, pileHitGraphParams);

            var points = new List<Point3D>();
            for (var i = 0; i < idxXMax; i++)
            {
                MiscHelper.AddPoint(points, GetXValueByAxisType(i, startNullIdx, pileHitGraphParams),
                    WaveFileFunc.ConvertFromAdcCodeToAcceleration(result[i], pileHitGraphParams));
            }

            signalPoints.AddRange(points);
        }

        /// <summary>
        /// fullSignalPoints always gets 2048 points with X shifted so the start index is 0, and
        /// with unconverted Y values. The returned series is only the first CalcMaxIndex of them. A
        /// null signal gives empty results for both.
        /// </summary>
        public static SignalPoints FillOneGraph(IReadOnlyList<double> signal, PileHitGraphParams parameters,
            out List<Point2D> fullSignalPoints)
        {
            fullSignalPoints = new List<Point2D>();
            if (signal == null)
                return new SignalPoints();

            // This pass exists only to find the pile index, so its output is never plotted.
            var resultFindPile = MathUtils.CalculateAmplifierSignal(signal, false, false, false,
                true,
                parameters.IsInvert, parameters.SampleRate, parameters.Velocity, parameters.TrackBar, parameters.TdEnd,
                parameters.TdBegin, parameters.FiltrLowpassFreq, parameters.FiltrHipassFreq);

            double[] result = MathUtils.CalculateAmplifierSignal(signal, parameters);
            var startNullIdx = FindStartIdx(result, parameters.IsIntegrator, FindPileIdx(resultFindPile),
                parameters.IsInvert);

            for (var i = 0; i < 2048; i++)
            {
                fullSignalPoints.Add(new Point2D(i - startNullIdx, result[i]));
            }

            var idxXMax = CalcMaxIndex(parameters, startNullIdx, result.Length);

            var resultData = fullSignalPoints.Take(idxXMax).Select(a => new Point3D(a));
            return new SignalPoints(resultData);
        }

        /// <summary>
        /// Layer strips are drawn as points at one Y level below the signal. Each sample position
        /// goes to the first enabled layer of ten whose bound covers it. For example, if layer 0 is
        /// disabled and a length of 3 lies within both layer 0 and layer 1, the point goes to layer
        /// 1. soilGraphs and LayerEnableList need ten entries once any length is in range.
        /// </summary>
        public static void FillSoilGraphs(SignalPoints vList, List<SignalPoints> soilGraphs,
            PileHitGraphParams parameters, double? minYAll = null, double? maxYAll = null)
        {
            foreach (var sp in soilGraphs)
            {
                sp.Clear();
            }

            var soilData = SoilDataHolder.Instance();
            try
            {
                // A failed load is only logged, and the holder's existing contents are then used
                // as they stand.
                soilData.LoadSoilData(parameters.PileHitDir);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }


            // The defaults come from the signal's own Y range; the optional overrides are rounded
            // outward below.
            vList.MinMax(a => a.Y, out var minY, out var maxY);

            // main Y limits must be same for soil graphs
            if (minYAll.HasValue)
                minY = MathExtensions.FloorToSignificantDigits(minYAll.Value);

            if (maxYAll.HasValue)
                maxY = MathExtensions.CeilingToSignificantDigits(maxYAll.Value);

            // The strip sits half of a 5% margin below the minimum; for a range of -10 to 10 that
            // is 0.5 below, at -10.5.
            var diff = (maxY - minY) * 0.05;
            var yStart = minY - diff / 2;

            var maxLength = soilData.GetMaxLength();
            foreach (var sp in soilGraphs)
            {
                // Notifications are held back during the bulk adds and restored at the end.
                sp.SuppressNotifications();
            }

            for (int i = 0; i < 2048; i++)
            {
                double length = MathUtils.CountToLength(i, parameters.Velocity, parameters.SampleRate);
                // Samples before the zero of the length axis have no soil position.
                if (length < 0)
                    continue;

                if (length >= maxLength) // check for out of range
                    break;

                for (int j = 0; j < 10; j++)
                {
                    if (!parameters.LayerEnableList[j] || !(length <= soilData.GetLength(j)))
                        continue;

                    MiscHelper.AddPoint(soilGraphs[j], length, yStart);
                    break;
                }
            }

            foreach (var sp in soilGraphs)
            {
                sp.RestoreNotifications();
            }
        }

        /// <summary>
        /// Takes at most maxChartsCount folders. Folders without data for sensorSource still use up
        /// one of those places but get no chart number. Each chart after the first is shifted so
        /// its start index lines up with the first chart's start index. parameters is modified: it
        /// keeps the bits-per-sample of the last folder processed.
        /// </summary>
        public static void FillTracingGraphs(ObservableCollectionEx<TracingChartItem> tracingGraphs,
            SignalSource sensorSource, IEnumerable<PileHitFolder> sourceData,
            PileHitGraphParams parameters, int maxChartsCount)
        {
            tracingGraphs.SuppressNotifications();
            tracingGraphs.Clear();

            var count = 1;
            int idxStartFirst = 0;
            foreach (var pileHitFolder in sourceData.Take(maxChartsCount))
            {
                var data = pileHitFolder.DataForChannel(sensorSource);
                if (data == null)
                    continue;

                // Set before the conversion below, which picks its full-scale value from this
                // field.
                parameters.SignalBitsPerSample = pileHitFolder.HitData.SignalBitsPerSample;
                var signal = data.Copy();

                var resultFindPile = MathUtils.CalculateAmplifierSignal(signal, false, false, false,
                    true,
                    parameters.IsInvert, parameters.SampleRate, parameters.Velocity, parameters.TrackBar,
                    parameters.TdEnd, parameters.TdBegin, parameters.FiltrLowpassFreq, parameters.FiltrHipassFreq);
                double[] result = MathUtils.CalculateAmplifierSignal(signal, parameters.IsExpCoef,
                    parameters.IsFiltrLowpass, parameters.IsFiltrHipass, true,
                    parameters.IsInvert, parameters.SampleRate, parameters.Velocity, parameters.TrackBar,
                    parameters.TdEnd, parameters.TdBegin, parameters.FiltrLowpassFreq, parameters.FiltrHipassFreq);

                SignalPoints vector = new SignalPoints();
                var idxStart = FindStartIdx(result, parameters.IsIntegrator, FindPileIdx(resultFindPile),
                    parameters.IsInvert);

                var idxMax = CalcMaxIndex(parameters, idxStart, result.Length);

                // Both limits start at 0, so the axis range always includes zero.
                double accelMin = 0, accelMax = 0;
                List<Point3D> pointsGraph = new List<Point3D>();
                for (int i = 0; i < idxMax; i++)
                {
                    double accel = WaveFileFunc.ConvertFromAdcCodeToAcceleration(result[i], parameters);

                    MiscHelper.AddPoint(pointsGraph, GetXValueByAxisType(i, idxStart, parameters), accel);
                    accelMin = Math.Min(accel, accelMin);
                    accelMax = Math.Max(accel, accelMax);
                }

                vector.AddRange(pointsGraph);

                if (count == 1)
                {
                    idxStartFirst = idxStart;
                }

                // Example with a reference start of 10: a start of 13 drops 3 leading points, and
                // a start of 7 adds 3 points in front.
                if (idxStart > idxStartFirst)
                {
                    for (int i = 0; i < idxStart - idxStartFirst; i++)
                    {
                        vector.RemoveAt(0);
                    }
                }
                else if (idxStart < idxStartFirst)
                {
                    // This is the length of one sample step, matching CalcMaxIndex's index = 2 ×
                    // length × SampleRate / Velocity. Inserting at 0 each time leaves the new X
                    // values ascending: x0−3d, x0−2d, x0−d, x0.
                    double distCorr = parameters.Velocity / (2.0 * parameters.SampleRate);
                    double xValue = vector[0].X;
                    for (int i = 0; i < idxStartFirst - idxStart; i++)
                    {
                        vector.Insert(0, new Point3D(xValue - (i + 1) * distCorr));
                    }
                }

                var tracingItem = new TracingChartItem(count) { Data = vector };
                tracingItem.Axis.SetRange(accelMin, accelMax);
                tracingItem.FilePath = pileHitFolder.FilePathShort;

                tracingGraphs.Add(tracingItem);
                count++;
            }

            tracingGraphs.RestoreNotifications();
        }
        #endregion

        #region Utils static
        /// <summary>
        /// Counts the samples from index 0 up to 1.5 × TdEnd on the length axis, truncated and
        /// capped at signalLength, but not clamped below zero. Example: TdEnd 10 gives 15; if zero
        /// is −2, the span is 17, and with SampleRate 50000 and Velocity 4000 the result is 2 × 17
        /// × 50000 / 4000 = 425.
        /// </summary>
        public static int CalcMaxIndex(PileHitGraphParams parameters, int startNullIdx, int signalLength)
        {
            var zero = 0 - parameters.LengthOnAxis(0, startNullIdx);
            var tdEnd = parameters.TdEnd * 1.5;

            var idxMax = (int)(2.0 * (tdEnd - zero) * parameters.SampleRate / parameters.Velocity);
            if (idxMax > signalLength)
                idxMax = signalLength;
            return idxMax;
        }

        /// <summary>
        /// On the time axis the result is the index offset × 1,000,000 / SampleRate; for example,
        /// 100 samples at 50000 gives 2000. Otherwise the value comes from LengthOnAxis.
        /// </summary>
        public static double GetXValueByAxisType(int targetIndex, int startIndex, PileHitGraphParams parameters)
        {
            return parameters.IsTimeAxis ? (targetIndex - startIndex) * 1_000_000.0 / parameters.SampleRate
                : parameters.LengthOnAxis(startIndex, targetIndex);
        }

        /// <summary>
        /// Expects one number per line in en-US format. Values are parsed as float and widened to
        /// double. Lines after 2048 are ignored, and a shorter file leaves the remaining samples at
        /// 0. A single unparseable line, including an empty one, fails the whole read with a
        /// localized error.
        /// </summary>
        public static bool ReadTxtFile(string fileName, out PileHitData data)
        {
            data = new PileHitData(1);
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(fileName);
                string line;
                var idx = 0;
                CultureInfo culture = new CultureInfo("en-US");
                double[] samples = new double[2048];
                while ((line = sr.ReadLine()) != null)
                {
                    try
                    {
                        samples[idx] = Convert.ToSingle(line, culture);
                    }
                    catch (Exception)
                    {
                        data.Error = LocalizationHelper.ResourceText("invalid_data_format");
                        return false;
                    }

                    idx++;
                    if (idx >= 2048)
                        break;
                }

                data.DataChannel1 = samples;

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                data.Error = ex.Message;
                return false;
            }
            finally
            {
                // A failure while closing is only logged, so it does not change the result.
                if (sr != null)
                {
                    try
                    {
                        sr.Close();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Without the integrator the plot starts at sample 0. Otherwise the larger of the two
        /// candidate maxima around idxMax wins, and a tie keeps the first maximum.
        /// </summary>
        public static int FindStartIdx(double[] signal, bool integrator, int idxMax, bool isInvert)
        {
            if (!integrator)
                return 0;

            var idxFirstMax = MathUtils.FindFirstMax(signal, idxMax);
            var idxPreviousMax = MathUtils.FindPreviousMax(signal, idxMax, isInvert);
            if (signal[idxPreviousMax] > signal[idxFirstMax])
                return idxPreviousMax;

            return idxFirstMax;
        }

        /// <summary>
        /// Scans only the samples before the global maximum, using half of that maximum as
        /// threshold. It returns the index of the largest value in the first run above that
        /// threshold. For example, [0,6,8,7,2,9,10] has threshold 5; the run 6,8,7 ends at 2, so
        /// the result is 2. When nothing before the maximum exceeds the threshold, the result is 0.
        /// </summary>
        public static int FindPileIdx(double[] signal)
        {
            var idxOfMax = MathUtils.FindIdxOfMax(signal);
            var threshold = 0.5 * signal[idxOfMax];

            var inRun = false;
            double tmpMax = 0;
            int tmpArg = 0;
            for (int i = 0; i < idxOfMax; i++)
            {
                if (!inRun)
                {
                    if (signal[i] > threshold)
                    {
                        inRun = true;
                        tmpMax = signal[i];
                        tmpArg = i;
                    }
                }
                else
                {
                    if (!(signal[i] > threshold))
                        break;

                    if (signal[i] > tmpMax)
                    {
                        tmpMax = signal[i];
                        tmpArg = i;
                    }
                }
            }

            return tmpArg;
        }
        #endregion
    }
}
