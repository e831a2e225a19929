/*
 * Loads a recorded one- or two-channel signal from a .txt or .wav file, turns it into chart
 * series, and writes it back as wav. LoadFileData must run first. It fills Signal1, Signal2 and
 * the sample rate. For wav files that carry three separate recordings, it fills the six
 * per-recording arrays and averages them into Signal1 and Signal2. FillGraphData stores the
 * parameters in HitParams, then fills the spectrum series and then the time or length series,
 * choosing channels by parameters.Source. CreateReportPdf reads HitParams and Metadata afterwards,
 * and SavePile writes the loaded state back through WaveFileFunc.
 */
using System.IO;
using System.Linq;
using Spectr.Misc;
using System;
using System.Collections.Generic;
using IpFuncLib.Helpers;
using Spectr.Functions;
using Spectr.Helpers;

namespace Spectr.Models
{
    public class PileHitSingle
    {
        /// <summary>
        /// Per-recording arrays for the first channel, taken as read from the wav file. LoadFromWav
        /// averages them into Signal1 only when no plain channel was read. SavePile writes them
        /// back as they are.
        /// </summary>
        private double[] _signalForAverage1;
        private double[] _signalForAverage2;
        private double[] _signalForAverage3;
        /// <summary>
        /// Same as the three arrays above but for the second channel; they are averaged into
        /// Signal2 only when all three are present.
        /// </summary>
        private double[] _secondSignalForAverage1;
        private double[] _secondSignalForAverage2;
        private double[] _secondSignalForAverage3;
        /// <summary>
        /// Set only when a load fails, from the reader's Error text; an unknown extension returns
        /// false without setting it.
        /// </summary>
        public string ErrorMessage { get; private set; }
        public bool IsAverageMode { get; private set; }
        public IReadOnlyList<double> Signal1 { get; private set; }
        public IReadOnlyList<double> Signal2 { get; private set; }
        public string FileName { get; }
        /// <summary>
        /// Reads Signal1.Count, so Signal1 must already be set by the three-argument constructor or
        /// by a successful load.
        /// </summary>
        public int SignalSize => Signal1.Count;
        /// <summary>
        /// Sample period in seconds, 1 / Freq, set only by loading; for .txt input it is 1 / 46875,
        /// about 21.3 microseconds.
        /// </summary>
        public double DeltaT { get; private set; }

        public PileHitGraphParams HitParams { get; private set; }

        public PileHitMetadata Metadata { get; set; }
    
        /// <summary>
        /// Defaults to 24; a wav load replaces it with the file's value, and SavePile passes it on
        /// to the writer.
        /// </summary>
        public ushort SignalBitsPerSample { get; set; } = 24;

        public bool IsWavFile { get; }
        public uint Freq { get; private set; }
        public ushort NumOfChannels { get; private set; }

        /// <summary>
        /// Only records the name; no samples exist until LoadFileData succeeds.
        /// </summary>
        public PileHitSingle(string fileName)
        {
            FileName = fileName;
            // The check ignores case, as LoadFileData does when it loads ".WAV" files as wav.
            IsWavFile = FileName != null && FileName.EndsWith(".wav", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds from arrays already in memory: NumOfChannels is 2 when signal2 is given, else 1,
        /// while Freq and DeltaT stay 0 and IsAverageMode stays false.
        /// </summary>
        public PileHitSingle(string fileName, double[] signal1, double[] signal2) : this(fileName)
        {
            Signal1 = signal1;
            Signal2 = signal2;
            NumOfChannels = (ushort)(signal2 == null ? 1 : 2);
        }

        /// <summary>
        /// Draws the three first-channel recordings on three separate series. All three share one
        /// last index, which CalcMaxIndex computes for a 2048-sample length from startNullIdx.
        /// </summary>
        public void Fill3GraphData(SignalPoints vList1, SignalPoints vList2,
            SignalPoints vList3, int startNullIdx,
            PileHitGraphParams parameters)
        {
            int maxIdx = PileHitProcess.CalcMaxIndex(parameters, startNullIdx, 2048);
            PileHitProcess.AddSignalToGraph(_signalForAverage1, vList1, startNullIdx, parameters, maxIdx);
            PileHitProcess.AddSignalToGraph(_signalForAverage2, vList2, startNullIdx, parameters, maxIdx);
            PileHitProcess.AddSignalToGraph(_signalForAverage3, vList3, startNullIdx, parameters, maxIdx);
        }

        /// <summary>
        /// Fills the spectrum series first and the signal series second, and returns
        /// FillSignalData's start index (0 without Signal1). In non-hand mode the call also writes
        /// MeasuredLength and the final markers into parameters. HitParams is set here, so
        /// CreateReportPdf gets null parameters until this has run.
        /// </summary>
        public int FillGraphData(SignalPoints dataLine1, SignalPoints dataLine2,
            SignalPoints dataLineSpectr,
            SignalPoints dataSpectrBar1,
            SignalPoints dataSpectrBar2, SignalPoints dataSpectrLine1,
            SignalPoints dataSpectrLine2, List<SignalPoints> soilGraphs,
            PileHitGraphParams parameters,
            out double y1Min, out double y1Max,
            out double y2Min, out double y2Max, out double spectrLineYMin, out double spectrLineYMax,
            out double spectrY1Max, out double spectrY2Max)
        {
            HitParams = parameters;
            FillSpectrData(parameters, dataSpectrLine1, dataSpectrLine2,
                dataSpectrBar1, dataSpectrBar2, dataLineSpectr,
                out spectrY1Max, out spectrY2Max, out spectrLineYMin, out spectrLineYMax);
            return FillSignalData(dataLine1, dataLine2, soilGraphs, parameters,
                out y1Min, out y1Max,
                out y2Min, out y2Max);
        }

        /// <summary>
        /// Creates the report's directory first; the date comes from Metadata, and is null when no
        /// metadata was loaded.
        /// </summary>
        public void CreateReportPdf(string reportName, PileHitMetadata extParams,
            MemoryStream chartSignal, MemoryStream chartSpectrum)
        {
            ExportHelper.CreateFileDirIfNotExist(reportName);
            PdfHelper.CreateReport(reportName, Metadata?.Datetime, extParams, chartSignal, chartSpectrum, Metadata, HitParams);
        }

        /// <summary>
        /// Writes the current state to FileName in wav form with Length fixed at 2048 and returns
        /// the writer's result. messageError is null on success and pile.Error on failure.
        /// </summary>
        public bool SavePile(out string messageError)
        {
            // A file of three blows is stored as its blows again (the average is left out, as the
            // writer takes the three-blow layout only without a first channel), so reloading a
            // saved file restores average mode.
            var pile = new PileHitData()
            {
                NumOfChannels = NumOfChannels,
                Length = 2048,
                Metadata = Metadata,
                Freq = Freq,
                DataChannel1 = IsAverageMode ? null : Signal1,
                DataChannel2 = IsAverageMode ? null : Signal2,
                DataSignal1 = _signalForAverage1,
                DataSignal2 = _signalForAverage2,
                DataSignal3 = _signalForAverage3,
                DataSecondSignal1 = _secondSignalForAverage1,
                DataSecondSignal2 = _secondSignalForAverage2,
                DataSecondSignal3 = _secondSignalForAverage3,
                SignalBitsPerSample = SignalBitsPerSample
            };

            bool save = WaveFileFunc.SaveToWavFile(pile, FileName);
            messageError = null;
            if (!save)
            {
                messageError = pile.Error;
            }

            return save;
        }

        public bool HasSecondChannel() => Signal2 != null;

        /// <summary>
        /// Builds the time-domain series for one or two channels and returns the start index the x
        /// axis is measured from. Hand mode locates the start from amplified signals and reports
        /// the y range. Otherwise MathAnalyzer computes length, markers and the final signal, and
        /// the y outputs stay 0. It returns 0 with no series when Signal1 is null.
        /// </summary>
        private int FillSignalData(SignalPoints vList, SignalPoints vList2, List<SignalPoints> soilGraphs,
            PileHitGraphParams parameters, out double y1Min, out double y1Max,
            out double y2Min, out double y2Max)
        {
            y1Min = 0;
            y1Max = 0;
            y2Min = 0;
            y2Max = 0;
            if (Signal1 == null)
            {
                return 0;
            }
            int startIdx;
            IReadOnlyList<double> origSignal1 = Signal1;
            // Channel choice, for example: with two channels, Source Sensor1 gives one graph of
            // channel 1, Sensor2 gives one graph of channel 2 after the swap below, and any other
            // source gives two graphs. With no second channel, every source plots channel 1 alone.
            bool are2Graphs = Signal2 != null && parameters.Source != SignalSource.Sensor1;
            IReadOnlyList<double> origSignal2 = null;
            if (are2Graphs)
            {
                origSignal2 = Signal2;
            }

            if (Signal2 != null && parameters.Source == SignalSource.Sensor2)
            {
                are2Graphs = false;
                origSignal1 = Signal2;
                origSignal2 = null;
            }

            // Built after the swap, so sensor 2 alone is analysed from channel 2.
            MathAnalyzer mathAnalyzer = new MathAnalyzer(origSignal1, parameters.SampleRate, parameters.Velocity,
                parameters.FiltrLowpassFreq, parameters.FiltrHipassFreq, parameters.IsInvert);

            int maxIdx;
            if (parameters.IsHand)
            {
                // Going by the argument order used for the second channel below, this copy has the
                // exponential coefficient and both filters off and the integrator on. It is used
                // only to find the pile index that FindStartIdx starts from.
                double[] signalFiltered = MathUtils.CalculateAmplifierSignal(
                    origSignal1, false, false, false,
                    true, parameters.IsInvert, parameters.SampleRate,
                    parameters.Velocity, parameters.TrackBar,
                    parameters.TdEnd, parameters.TdBegin, parameters.FiltrLowpassFreq, parameters.FiltrHipassFreq);
                double[] fVibro = MathUtils.CalculateAmplifierSignal(origSignal1, parameters);
                startIdx = PileHitProcess.FindStartIdx(fVibro, parameters.IsIntegrator, PileHitProcess.FindPileIdx(signalFiltered), parameters.IsInvert);
                // This bound is reused by the second-channel loop, so channel 2 is plotted over
                // the same index range as channel 1.
                maxIdx = PileHitProcess.CalcMaxIndex(parameters, startIdx, fVibro.Length);
                // Both limits start at 0, so the reported range always includes zero; values all
                // between 2 and 5 give y1Min 0 and y1Max 5.
                double y1MinValue = 0;
                double y1MaxValue = 0;
                var pointList = new List<Point3D>();
                for (var i = 0; i < maxIdx; i++)
                {
                    var val = WaveFileFunc.ConvertFromAdcCodeToAcceleration(fVibro[i], parameters);
                    MiscHelper.AddPoint(pointList, PileHitProcess.GetXValueByAxisType(i, startIdx, parameters), val, "Signal1Line");
                    y1MinValue = Math.Min(val, y1MinValue);
                    y1MaxValue = Math.Max(val, y1MaxValue);
                }
                vList.AddRange(pointList);
                y1Min = y1MinValue;
                y1Max = y1MaxValue;
            }
            else
            {
                // CalculateLength must run before the getters below, which read the results it
                // produces.
                mathAnalyzer.CalculateLength(out _, out _);
                bool isLengthResolved = mathAnalyzer.IsLengthResolved();
                double lengthResolved = mathAnalyzer.GetDoubleLength();
                // Double.MinValue marks a length the analyzer could not resolve.
                parameters.MeasuredLength = isLengthResolved ? lengthResolved : Double.MinValue;
                int startCheckOffset = mathAnalyzer.GetStartFinalIdx();
                int stopCheckOffset = mathAnalyzer.GetStopFinalIdx();
                parameters.FinalMarker1 = 0;
                // Markers run from 0 to the axis distance between the analyzer's start and stop
                // indices; the start index also becomes the x origin of the plot.
                parameters.FinalMarker2 = parameters.LengthOnAxis(startCheckOffset, stopCheckOffset);
                startIdx = startCheckOffset;
                double[] signalFiltered = mathAnalyzer.GetFinalSignal();
                maxIdx = PileHitProcess.CalcMaxIndex(parameters, startIdx, signalFiltered.Length);
                var pointList = new List<Point3D>();
                for (var i = 0; i < maxIdx; i++)
                {
                    MiscHelper.AddPoint(pointList, parameters.LengthOnAxis(startIdx, i),
                        WaveFileFunc.ConvertFromAdcCodeToAcceleration(signalFiltered[i], parameters), null);
                }
                vList.AddRange(pointList);
            }

            if (are2Graphs)
            {
                var pointList = new List<Point3D>();
                if (parameters.IsHand)
                {
                    var src = parameters.Source;
                    // In hand mode only SensorHummer and Sensor12 produce a second series; other
                    // sources add an empty list and leave y2Min and y2Max at 0.
                    if (src == SignalSource.SensorHummer || src == SignalSource.Sensor12)
                    {
                        // Within this branch the expression is true for Sensor12 and false for
                        // SensorHummer, so only Sensor12 integrates the second channel.
                        bool isHummerIntegrator = parameters.Source != SignalSource.SensorHummer ||
                                                  (parameters.IsIntegrator && parameters.Source == SignalSource.Sensor12);
                        origSignal2 = MathUtils.CalculateAmplifierSignal(origSignal2, parameters.IsExpCoef, parameters.IsFiltrLowpass, parameters.IsFiltrHipass,
                            isHummerIntegrator, parameters.IsInvert, parameters.SampleRate,
                            parameters.Velocity, parameters.TrackBar, parameters.TdEnd, parameters.TdBegin,
                            parameters.FiltrLowpassFreq, parameters.FiltrHipassFreq);
                        double y2MinValue = 0;
                        double y2MaxValue = 0;
                        
                        for (var i = 0; i < maxIdx; i++)
                        {
                            double val = WaveFileFunc.ConvertFromAdcCodeToAcceleration(origSignal2[i], parameters);
                            MiscHelper.AddPoint(pointList, PileHitProcess.GetXValueByAxisType(i, startIdx, parameters), val, "Signal2Line");
                            y2MinValue = Math.Min(val, y2MinValue);
                            y2MaxValue = Math.Max(val, y2MaxValue);
                        }
                        y2Min = y2MinValue;
                        y2Max = y2MaxValue;
                    }
                }
                else
                {
                    // Only Sensor12 sends channel 2 through the analyzer with integration; other
                    // sources plot its raw samples, converted from ADC code alone.
                    if (parameters.Source == SignalSource.Sensor12)
                    {
                        origSignal2 = mathAnalyzer.CalculateFinalSecondChannel(origSignal2, integrate: true);
                    }
                    for (int i = 0; i < maxIdx; i++)
                    {
                        MiscHelper.AddPoint(pointList, parameters.LengthOnAxis(startIdx, i),
                            WaveFileFunc.ConvertFromAdcCodeToAcceleration(origSignal2[i], parameters), "Signal2Line");
                    }
                }             
                vList2.AddRange(pointList);
            }
            // Soil graphs are derived from the first series, so this must follow the filling of
            // vList.
            PileHitProcess.FillSoilGraphs(vList, soilGraphs, parameters);
            return startIdx;
        }

        /// <summary>
        /// Builds the frequency spectrum of the selected channels from samples converted to
        /// acceleration, using the same channel choice as FillSignalData. Only the first
        /// GetSpectrLinesCount bins are plotted. The line series can also be recast against length.
        /// A failed spectrum shows a message box and returns, leaving the outputs at whatever they
        /// held, 0 for the first channel.
        /// </summary>
        private void FillSpectrData(PileHitGraphParams parameters,
            SignalPoints dataSpectrLine1, SignalPoints dataSpectrLine2,
            SignalPoints dataSpectrBar1,
            SignalPoints dataSpectrBar2, SignalPoints spectrLine,
            out double spectrY1Max, out double spectrY2Max, out double spectrLineYMin,
            out double spectrLineYMax)
        {
            spectrY1Max = 0;
            spectrY2Max = 0;
            spectrLineYMax = 0;
            spectrLineYMin = 0;
            if (Signal1 == null)
            {
                return;
            }

            // Conversion runs before the Sensor2 swap, so with that source channel 2 is converted
            // twice and the first buffer is replaced.
            double[] buf1 = ConvertAdcArray(Signal1, parameters);
            bool are2Graphs = Signal2 != null && parameters.Source != SignalSource.Sensor1;
            double[] buf2 = null;
            if (are2Graphs)
            {
                buf2 = ConvertAdcArray(Signal2, parameters);
            }

            if (Signal2 != null && parameters.Source == SignalSource.Sensor2)
            {
                are2Graphs = false;
                buf1 = ConvertAdcArray(Signal2, parameters);
                buf2 = null;
            }

            double[] spectr;
            if (parameters.IsHand)
            {
                if (!MathUtils.CalculateAmplifierSpectr(buf1, out spectr, parameters.IsFiltrLowpass,
                    parameters.IsFiltrHipass, parameters.FiltrLowpassFreq, parameters.FiltrHipassFreq,
                    parameters.IsExtendedSpectr, parameters.SampleRate, parameters.Velocity,
                    parameters.TdEnd))
                {
                    System.Windows.MessageBox.Show("Ошибка расчета CAS");
                    return;
                }
            }
            else
            {
                MathAnalyzer mathAnalyzer = new MathAnalyzer(buf1, parameters.SampleRate, parameters.Velocity,
                    parameters.FiltrLowpassFreq, parameters.FiltrHipassFreq, false);
                mathAnalyzer.CalculateLength(out _, out _);
                spectr = mathAnalyzer.GetFinalSpectr();
            }

            // The loops below read spectr[i] and freq[i] for i below this count, so the count must
            // not exceed the spectrum length.
            var numLine = MiscHelper.GetSpectrLinesCount(parameters);
            var pointListBar = new List<Point3D>();
            var pointListLine = new List<Point3D>();

            // Length bins beyond one and a half times TdEnd are dropped; TdEnd 10 gives a cutoff
            // of 15.
            double tdEndFiltered = parameters.TdEnd * 1.5;
            // Bin frequencies come from the sample rate and the spectrum length, so bin i is at i
            // times SampleRate over the transform length, 2 * (spectrum length - 1).
            double[] freq = FftSharp.FFT.FrequencyScale(spectr.Length, parameters.SampleRate);

            for (var i = 0; i < numLine; i++)
            {
                spectrY1Max = Math.Max(spectrY1Max, spectr[i]);
                MiscHelper.AddPoint(pointListBar, freq[i], spectr[i]);
                MiscHelper.AddPoint(pointListLine, freq[i], spectr[i]);
            }
            dataSpectrBar1?.AddRange(pointListBar);
            dataSpectrLine1?.AddRange(pointListLine);
            // Bin 0 is skipped here, so each remaining bin's frequency is turned into a length by
            // CalculateLengthByDeltaFreq with the velocity. The y limits again start at 0.
            if (spectrLine != null && parameters.IsSpectrumLength)
            {
                var pointListLen = new List<Point3D>();
                for (var i = 1; i < numLine; i++)
                {
                    var length = MathUtils.CalculateLengthByDeltaFreq(parameters.Velocity, freq[i]);
                    if (length > tdEndFiltered)
                    {
                        continue;
                    }

                    MiscHelper.AddPoint(pointListLen, length, spectr[i]);
                    spectrLineYMin = Math.Min(spectr[i], spectrLineYMin);
                    spectrLineYMax = Math.Max(spectr[i], spectrLineYMax);
                }

                spectrLine.AddRange(pointListLen);
            }


            if (!are2Graphs)
            {
                return;
            }

            if (parameters.IsHand)
            {
                if (!MathUtils.CalculateAmplifierSpectr(buf2, out spectr, parameters.IsFiltrLowpass,
                    parameters.IsFiltrHipass, parameters.FiltrLowpassFreq, parameters.FiltrHipassFreq,
                    parameters.IsExtendedSpectr, parameters.SampleRate, parameters.Velocity,
                    parameters.TdEnd))
                {
                    System.Windows.MessageBox.Show("Ошибка расчета CAS");
                    return;
                }
            }
            else
            {
                // In non-hand mode the second channel gets the analyzer's second-channel
                // processing without integration. Its spectrum is then taken with filters and
                // extended spectrum turned off. CalculateLength is not called on this analyzer.
                var mathAnalyzer = new MathAnalyzer(buf2, parameters.SampleRate, parameters.Velocity,
                    parameters.FiltrLowpassFreq, parameters.FiltrHipassFreq, invert: false);
                buf2 = mathAnalyzer.CalculateFinalSecondChannel(buf2, integrate: false);

                if (!MathUtils.CalculateAmplifierSpectr(buf2, out spectr, false, false, 0, 0, false, parameters.SampleRate, parameters.Velocity, parameters.TdEnd))
                {
                    System.Windows.MessageBox.Show("Ошибка расчета CAS");
                    return;
                }
            }

            // Reuses the frequency scale computed from the first spectrum's length.
            var pointListBar2 = new List<Point3D>();
            var pointListLine2 = new List<Point3D>();
            for (var i = 0; i < numLine; i++)
            {
                spectrY2Max = Math.Max(spectrY2Max, spectr[i]);
                MiscHelper.AddPoint(pointListBar2, freq[i], spectr[i]);
                MiscHelper.AddPoint(pointListLine2, freq[i], spectr[i]);
            }

            dataSpectrBar2?.AddRange(pointListBar2);
            dataSpectrLine2?.AddRange(pointListLine2);
        }

        private static double[] ConvertAdcArray(IEnumerable<double> source, PileHitGraphParams parameters)
        {
            return source.Select(a => WaveFileFunc.ConvertFromAdcCodeToAcceleration(a, parameters)).ToArray();
        }
        
        /// <summary>
        /// Export variant of FillSpectrData. It works on the stored samples without ADC conversion
        /// and writes every bin instead of the display count, with no maximum outputs. In hand mode
        /// the first channel's extended-spectrum flag is forced off, while the second channel uses
        /// IsExtendedSpectr.
        /// </summary>
        public void FillExportSpectrData(PileHitGraphParams parameters,
            SignalPoints dataSpectrLine1, SignalPoints dataSpectrLine2)
        {
            if (Signal1 == null)
            {
                return;
            }

            double[] buf1 = Signal1.Copy();
            bool are2Graphs = Signal2 != null && parameters.Source != SignalSource.Sensor1;
            double[] buf2 = null;
            if (are2Graphs)
            {
                buf2 = Signal2.Copy();
            }

            if (Signal2 != null && parameters.Source == SignalSource.Sensor2)
            {
                are2Graphs = false;
                buf1 = Signal2.Copy();
                buf2 = null;
            }

            double[] spectr;
            if (parameters.IsHand)
            {
                if (!MathUtils.CalculateAmplifierSpectr(buf1, out spectr, parameters.IsFiltrLowpass,
                    parameters.IsFiltrHipass, parameters.FiltrLowpassFreq, parameters.FiltrHipassFreq,
                    false, parameters.SampleRate, parameters.Velocity,
                    parameters.TdEnd))
                {
                    System.Windows.MessageBox.Show("Ошибка расчета CAS");
                    return;
                }
            }
            else
            {
                MathAnalyzer mathAnalyzer = new MathAnalyzer(buf1, parameters.SampleRate, parameters.Velocity,
                    parameters.FiltrLowpassFreq, parameters.FiltrHipassFreq, false);
                mathAnalyzer.CalculateLength(out _, out _);
                spectr = mathAnalyzer.GetFinalSpectr();
            }

            var pointListLine1 = new List<Point3D>();
            double[] freq = FftSharp.FFT.FrequencyScale(spectr.Length, parameters.SampleRate);

            // Every bin is exported, so freq and spectr have the same length by construction of
            // the scale.
            for (var i = 0; i < spectr.Length; i++)
            {
                MiscHelper.AddPoint(pointListLine1, freq[i], spectr[i]);
            }

            dataSpectrLine1?.AddRange(pointListLine1);

            if (!are2Graphs)
            {
                return;
            }

            if (parameters.IsHand)
            {
                if (!MathUtils.CalculateAmplifierSpectr(buf2, out spectr, parameters.IsFiltrLowpass,
                    parameters.IsFiltrHipass, parameters.FiltrLowpassFreq, parameters.FiltrHipassFreq,
                    parameters.IsExtendedSpectr, parameters.SampleRate, parameters.Velocity,
                    parameters.TdEnd))
                {
                    System.Windows.MessageBox.Show("Ошибка расчета CAS");
                    return;
                }
            }
            else
            {
                var mathAnalyzer = new MathAnalyzer(buf2, parameters.SampleRate, parameters.Velocity,
                    parameters.FiltrLowpassFreq, parameters.FiltrHipassFreq, invert: false);
                buf2 = mathAnalyzer.CalculateFinalSecondChannel(buf2, integrate: false);

                if (!MathUtils.CalculateAmplifierSpectr(buf2, out spectr, false, false, 0, 0, false, parameters.SampleRate, parameters.Velocity, parameters.TdEnd))
                {
                    System.Windows.MessageBox.Show("Ошибка расчета CAS");
                    return;
                }
            }

            var pointListLine2 = new List<Point3D>();
            for (var i = 0; i < spectr.Length; i++)
            {
                MiscHelper.AddPoint(pointListLine2, freq[i], spectr[i]);
            }
            dataSpectrLine2?.AddRange(pointListLine2);
        }
        
        /// <summary>
        /// Metadata is cleared first, so a failed load leaves none. The extension is lower-cased,
        /// so ".WAV" takes the wav path, and any other extension returns false. FileName must be
        /// non-null, since the extension result is lower-cased directly.
        /// </summary>
        public bool LoadFileData()
        {
            Metadata = null;

            string ext = Path.GetExtension(FileName).ToLower();
            switch (ext)
            {
                case ".txt":
                    return LoadFromTxt();
                case ".wav":
                    return LoadFromWav();
                default:
                    return false;
            }
        }


        private bool LoadFromWav()
        {
            // The header step runs before the read, so ReadWavFile sees the file after any change
            // it makes.
            WaveFileFunc.FixWaveHeaderIfNeeded(FileName);
            if (WaveFileFunc.ReadWavFile(FileName, out var wavData))
            {
                SignalBitsPerSample = wavData.SignalBitsPerSample;
                Signal1 = wavData.DataChannel1;
                Signal2 = wavData.DataChannel2;
                Freq = wavData.Freq;
                _signalForAverage1 = wavData.DataSignal1;
                _signalForAverage2 = wavData.DataSignal2;
                _signalForAverage3 = wavData.DataSignal3;
                _secondSignalForAverage1 = wavData.DataSecondSignal1;
                _secondSignalForAverage2 = wavData.DataSecondSignal2;
                _secondSignalForAverage3 = wavData.DataSecondSignal3;
                NumOfChannels = wavData.NumOfChannels;
                
                // Double division: Freq 46875 gives about 2.13e-5, and Freq 0 gives infinity
                // rather than an exception.
                DeltaT = 1 / (double) Freq;
                // Average mode needs both plain channels absent and all three first-channel
                // recordings present. The second channel is averaged only when all three of its
                // recordings exist; otherwise Signal2 stays null.
                if (Signal1 == null && Signal2 == null && _signalForAverage1 != null &&
                    _signalForAverage2 != null && _signalForAverage3 != null)
                {
                    IsAverageMode = true;
                    Signal1 = MathUtils.CalculateAverage(new [] {_signalForAverage1, _signalForAverage2, _signalForAverage3});
                    if (_secondSignalForAverage1 != null && _secondSignalForAverage2 != null && _secondSignalForAverage3 != null)
                    {
                        Signal2 = MathUtils.CalculateAverage(new [] {_secondSignalForAverage1, _secondSignalForAverage2, _secondSignalForAverage3});
                    }
                }
                else
                {
                    IsAverageMode = false;
                }
                
                Metadata = wavData.Metadata;
                return true;
            }

            // On failure none of the fields above is assigned; only the reader's error text is
            // kept.
            ErrorMessage = wavData.Error;
            return false;
        }

        /// <summary>
        /// Text input always has one channel and a fixed 46875 Hz rate. Signal2 and the
        /// per-recording arrays are not touched here, and NumOfChannels is set to 1 even when
        /// reading fails.
        /// </summary>
        private bool LoadFromTxt()
        {
            NumOfChannels = 1;
            if (PileHitProcess.ReadTxtFile(FileName, out var txtData))
            {
                Signal1 = txtData.DataChannel1;
                IsAverageMode = false;
                Freq = 46875;
                DeltaT = 1 / 46875D;
                return true;
            }

            ErrorMessage = txtData.Error;
            return false;
        }

        /// <summary>
        /// A channel that is absent gives a null output; the invert flag is passed to CopyInvert
        /// for each present channel.
        /// </summary>
        public void GetSignalsForExport(bool invertSignal, out double[] signal1, out double[] signal2)
        {
            signal1 = null;
            signal2 = null;
            if (Signal1 != null)
            {
                signal1 = Signal1.CopyInvert(invertSignal);
            }
            if (Signal2 != null)
            {
                signal2 = Signal2.CopyInvert(invertSignal);
            }
        }
    }
}
