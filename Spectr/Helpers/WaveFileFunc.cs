/*
 * Reads and writes the recording WAV layout: a header, the sample data, then an optional ASCII
 * "INFO" tag followed by XML metadata. Reading goes header check, then data bytes, then ReadSignal
 * to split the samples into channels by channel count and length, then ReadMetadata. SaveToWavFile
 * writes the same sequence. FixWaveHeaderIfNeeded patches a zero sample rate in place before
 * reading, and ConvertFromAdcCodeToAcceleration scales sample codes for display.
 */
using System;
using System.IO;
using IpFuncLib.Helpers;
using IpFuncLib.Misc;
using Serilog;
using Spectr.Functions;
using Spectr.Misc;
using Spectr.Models;

namespace Spectr.Helpers
{
    public static class WaveFileFunc
    {
        #region Read

        /// <summary>
        /// Failures give false with data.Error set. data may already be partly filled at that
        /// point.
        /// </summary>
        public static bool ReadWavFile(string fileName, out PileHitData data)
        {
            data = new PileHitData();
            try
            {
                using (var fs = File.OpenRead(fileName))
                {
                    var wavHeader = fs.ReadWaveHeader();

                    if (!wavHeader.FormatIsOk())
                    {
                        data.Error = IpFuncLib.Helpers.LocalizationHelper.ResourceText("invalid_data_format");
                        return false;
                    }

                    data.NumOfChannels = wavHeader.NumChannels;
                    data.Freq = wavHeader.SampleRate;
                    data.Length = wavHeader.Length();
                    // Reading exactly Subchunk2Size bytes leaves the stream just after the
                    // samples, which is where ReadMetadata expects the tag.
                    var arrFileBytes = new byte[wavHeader.Subchunk2Size];

                    fs.ReadFromStreamToArray(arrFileBytes);

                    if (!ReadSignal(arrFileBytes, data, wavHeader))
                        return false;

                    if (!ReadMetadata(fs, data))
                        return false;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                data.Error = ex.Message;
                return false;
            }

            return true;
        }

        public static double ConvertFromAdcCodeToAcceleration(double codeAdc, PileHitGraphParams parameters)
        {
            // Any depth other than 24 bits uses the 16-bit full scale. Example: a 16-bit code of
            // 65535 gives 65535 × 6.6 / 65535 / 2 / 0.0024 = 1375.
            var maxV = parameters.SignalBitsPerSample == 24 ? 16777215 : 65535;

            return codeAdc * 6.6 / maxV / 2 / 0.0024;
        }

        /// <summary>
        /// Mono accepts 2048 samples, or 3 × 2048 as a triple recording. Longer mono data is cut to
        /// its first 2048 samples, and shorter data is rejected. Stereo accepts only 2048 or 3 ×
        /// 2048. Other channel counts skip these checks.
        /// </summary>
        static bool ReadSignal(byte[] source, PileHitData data, WavHeader header)
        {
            ushort bitsPerSample = header.BitsPerSample;
            data.SignalBitsPerSample = bitsPerSample;

            var isTripleRecording = false;
            switch (data.NumOfChannels)
            {
                case 1:
                    if (data.Length != 2048)
                    {
                        switch (data.Length)
                        {
                            case 2048 * 3:
                                isTripleRecording = true;
                                break;
                            default:

                                if (data.Length < 2048)
                                {
                                    data.Error = IpFuncLib.Helpers.LocalizationHelper.ResourceText("invalid_data_format");
                                    return false;
                                }

                                // for old irregular files
                                data.Length = 2048;
                                break;
                        }
                    }

                    break;
                case 2:
                    if (data.Length != 2048)
                    {
                        switch (data.Length)
                        {
                            case 2048 * 3:
                                isTripleRecording = true;
                                break;
                            default:
                                data.Error = IpFuncLib.Helpers.LocalizationHelper.ResourceText("invalid_data_format");
                                return false;
                        }
                    }

                    break;
            }

            if (isTripleRecording)
            {
                // Triple recordings are split into three equal segments per channel, read at
                // offsets 0, 1 and 2, and those of the second channel at 3, 4 and 5.
                var lengthOfChannel = header.Length() / 3;
                data.DataSignal1 = source.ReadSignalData(bitsPerSample, lengthOfChannel);
                data.DataSignal2 = source.ReadSignalData(bitsPerSample, lengthOfChannel, 1);
                data.DataSignal3 = source.ReadSignalData(bitsPerSample, lengthOfChannel, 2);

                if (data.NumOfChannels == 2)
                {
                    data.DataSecondSignal1 = source.ReadSignalData(bitsPerSample, lengthOfChannel, 3);
                    data.DataSecondSignal2 = source.ReadSignalData(bitsPerSample, lengthOfChannel, 4);
                    data.DataSecondSignal3 = source.ReadSignalData(bitsPerSample, lengthOfChannel, 5);
                }

                data.Length = lengthOfChannel;
            }
            else
            {
                if (data.NumOfChannels == 2)
                    data.DataChannel2 = new double[data.Length];

                data.DataChannel1 = new double[data.Length];

                // for compatibility
                try
                {
                    // Reads twice the header length and deinterleaves the first 2048 pairs. For
                    // example, [a0,b0,a1,b1,…] becomes channel 1 [a0,a1,…] and channel 2
                    // [b0,b1,…].
                    if (data.NumOfChannels == 2)
                    {
                        // try to handle unproper saved data
                        var array = source.ReadSignalData(bitsPerSample, header.Length() * 2);

                        var arr1 = new double[2048];
                        var arr2 = new double[2048];
                        for (int i = 0; i < 2048; i++)
                        {
                            arr1[i] = array[i * 2];
                            arr2[i] = array[i * 2 + 1];
                        }

                        data.DataChannel1 = arr1;
                        data.DataChannel2 = arr2;
                    }
                    else
                    {
                        data.DataChannel1 = source.ReadSignalData(bitsPerSample, data.Length);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex.ToString());
                    data.Error = IpFuncLib.Helpers.LocalizationHelper.ResourceText("invalid_data_format");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Any four bytes other than "INFO", including a short read at end of file, leave Metadata
        /// unchanged and still return true.
        /// </summary>
        static bool ReadMetadata(this Stream fr, PileHitData data)
        {
            string info;
            try
            {
                var bytes = new byte[4];
                fr.Read(bytes, 0, 4);
                info = System.Text.Encoding.ASCII.GetString(bytes, 0, 4);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                data.Error = IpFuncLib.Helpers.LocalizationHelper.ResourceText("invalid_data_format");
                return false;
            }

            if (info == "INFO")
                data.Metadata = SerializeHelper.DeserializeXml<PileHitMetadata>(fr, out _);

            return true;
        }

        #endregion

        #region Save

        /// <summary>
        /// Creates or truncates the file, and exceptions are not caught here. A triple recording
        /// declares Length × 3 in the header and writes its segments in the order that ReadSignal's
        /// offsets expect, with the second channel's segments after the first's.
        /// </summary>
        public static bool SaveToWavFile(this PileHitData data, string fileName)
        {
            data.Error = null;

            ushort bitsPerSample = data.SignalBitsPerSample;
            var numChannels = data.NumOfChannels;

            using (var fs = File.Open(fileName, FileMode.Create, FileAccess.Write))
            using (var bw = new BinaryWriter(fs))
            {
                if (data.DataChannel1 == null)
                {
                    if (data.DataSignal1 != null &&
                        data.DataSignal2 != null &&
                        data.DataSignal3 != null)
                    {
                        new WavHeader(numChannels, data.Freq, data.Length * 3, bitsPerSample).WriteToStream(fs);
                        bw.WriteSignalData(data.DataSignal1, bitsPerSample, data.Length);
                        bw.WriteSignalData(data.DataSignal2, bitsPerSample, data.Length);
                        bw.WriteSignalData(data.DataSignal3, bitsPerSample, data.Length);

                        if (numChannels == 2)
                        {
                            bw.WriteSignalData(data.DataSecondSignal1, bitsPerSample, data.Length);
                            bw.WriteSignalData(data.DataSecondSignal2, bitsPerSample, data.Length);
                            bw.WriteSignalData(data.DataSecondSignal3, bitsPerSample, data.Length);
                        }
                    }
                }
                else
                {
                    // Example: a declared length of 2048 with a 2000-sample channel writes 2000
                    // samples and declares 2000.
                    var lengthOfSignal = data.Length;
                    // Writes are cut to the shortest of the declared length and the channels, and
                    // the header declares that length.
                    if (data.DataChannel1.Count < lengthOfSignal)
                        lengthOfSignal = data.DataChannel1.Count;
                    if (numChannels == 2 && data.DataChannel2.Count < lengthOfSignal)
                        lengthOfSignal = data.DataChannel2.Count;

                    new WavHeader(numChannels, data.Freq, lengthOfSignal, bitsPerSample).WriteToStream(fs);
                    if (numChannels == 2)
                    {
                        bw.WriteSignalData(data.DataChannel1, data.DataChannel2, bitsPerSample, lengthOfSignal);
                    }
                    else
                    {
                        bw.WriteSignalData(data.DataChannel1, bitsPerSample, lengthOfSignal);
                    }
                }

                // The tag and XML follow the samples directly, matching what ReadMetadata looks
                // for.
                bw.Write(System.Text.Encoding.ASCII.GetBytes("INFO"));
                data.Metadata.SerializeToXml(fs, out _);

                return true;
            }
        }

        #endregion

        /// <summary>
        /// Acts only on a header that passes the format check and has a sample rate of 0. It
        /// rewrites just the header at the start of the file and keeps the original last-write
        /// time. Errors are only logged, so the caller goes on to read the file anyway.
        /// </summary>
        public static void FixWaveHeaderIfNeeded(string fileName)
        {
            try
            {
                var lastWriteTime = File.GetLastWriteTime(fileName);
                using (var fs = File.Open(fileName, FileMode.Open, FileAccess.ReadWrite))
                {
                    var wavHeader = fs.ReadWaveHeader();

                    if (!wavHeader.FormatIsOk() || wavHeader.SampleRate != 0)
                        return;

                    const uint sampleRateFix = 46875;
                    // The byte rate is set to twice the sample rate.
                    const uint byteRateFix = sampleRateFix * 2;
                    wavHeader.SampleRate = sampleRateFix;
                    wavHeader.ByteRate = byteRateFix;

                    fs.Seek(0, SeekOrigin.Begin);
                    wavHeader.WriteToStream(fs);
                }
                // Set after the stream is disposed, so the header rewrite does not leave a new
                // modification time.
                File.SetLastWriteTime(fileName, lastWriteTime);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
        }
    }
}
