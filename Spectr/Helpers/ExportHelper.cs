using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using Spectr.Models;

namespace Spectr.Helpers
{
    /// <summary>
    /// Writes the signals of a hit as text or SEG-Y into an Export folder beside the source file,
    /// and fills Excel cells.
    /// </summary>
    public static class ExportHelper
    {
        private const string ExportDirName = "Export";

        private const int SgyTextHeaderSize = 3200;
        private const int SgyBinaryHeaderSize = 400;
        private const int SgyTraceHeaderSize = 240;
        private const int SgyTextLineLength = 80;

        /// <summary>
        /// Creates the folder of the file when it does not exist yet.
        /// </summary>
        public static void CreateFileDirIfNotExist(string filePath)
        {
            var dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }

        #region Excel

        /// <summary>
        /// Row and column are 0-based: (0, 0) is cell A1.
        /// </summary>
        public static void SetCell(this IXLWorksheet sheet, int row, int col, string value)
        {
            sheet.Cell(row + 1, col + 1).Value = value;
        }

        /// <summary>
        /// Row and column are 0-based: (0, 0) is cell A1. The number is shown in the Excel number
        /// format given, e.g. "0.00000".
        /// </summary>
        public static void SetCell(this IXLWorksheet sheet, int row, int col, double value, string numberFormat)
        {
            var cell = sheet.Cell(row + 1, col + 1);
            cell.Value = value;
            cell.Style.NumberFormat.Format = numberFormat;
        }

        #endregion

        #region Txt

        /// <summary>
        /// One line per sample, the channels separated by tabs, in invariant culture; a shorter
        /// channel leaves its field empty. Returns the path written.
        /// </summary>
        public static string ExportToTxt(PileHitSingle pileHit, bool invert)
        {
            var channels = GetExportChannels(pileHit, invert);
            var fileName = MakeExportFileName(pileHit.FileName, ".txt");
            CreateFileDirIfNotExist(fileName);

            var count = channels.Count == 0 ? 0 : channels.Max(a => a.Length);
            using (var writer = new StreamWriter(fileName))
            {
                for (var i = 0; i < count; i++)
                {
                    writer.WriteLine(string.Join("\t",
                        channels.Select(a => i < a.Length ? a[i].ToString(CultureInfo.InvariantCulture) : "")));
                }
            }

            return fileName;
        }

        #endregion

        #region Sgy

        /// <summary>
        /// SEG-Y revision 1: a 3200-byte ASCII text header, a 400-byte binary header, then one
        /// trace per channel, each a 240-byte trace header and 4-byte IEEE floats. All numbers are
        /// big-endian. Returns the path written.
        /// </summary>
        public static string ExportToSgy(PileHitSingle pileHit, bool invert)
        {
            var channels = GetExportChannels(pileHit, invert);
            var fileName = MakeExportFileName(pileHit.FileName, ".sgy");
            CreateFileDirIfNotExist(fileName);

            var samplesCount = (ushort)(channels.Count == 0 ? 0 : channels.Max(a => a.Length));
            // Sample interval in microseconds, e.g. 21 for 46875 Hz.
            var sampleInterval = (ushort)Math.Round(1e6 / pileHit.Freq);

            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(MakeSgyTextHeader(pileHit.FileName, channels.Count, samplesCount, sampleInterval));
                writer.Write(MakeSgyBinaryHeader(channels.Count, samplesCount, sampleInterval));

                for (var trace = 0; trace < channels.Count; trace++)
                {
                    var traceHeader = new byte[SgyTraceHeaderSize];
                    // Trace sequence numbers within the line and within the file.
                    PutBigEndian(traceHeader, 0, trace + 1);
                    PutBigEndian(traceHeader, 4, trace + 1);
                    // Trace identification code: 1 is seismic data.
                    PutBigEndian(traceHeader, 28, (short)1);
                    PutBigEndian(traceHeader, 114, (short)samplesCount);
                    PutBigEndian(traceHeader, 116, (short)sampleInterval);
                    writer.Write(traceHeader);

                    // A shorter channel is padded with zeros to the common trace length.
                    var samples = new byte[samplesCount * 4];
                    var signal = channels[trace];
                    for (var i = 0; i < signal.Length; i++)
                        PutBigEndian(samples, i * 4, (float)signal[i]);
                    writer.Write(samples);
                }
            }

            return fileName;
        }

        private static byte[] MakeSgyTextHeader(string sourceFileName, int tracesCount, int samplesCount,
            int sampleInterval)
        {
            var lines = new[]
            {
                "SPECTR PILE HIT EXPORT",
                "SOURCE FILE: " + Path.GetFileName(sourceFileName),
                "TRACES: " + tracesCount + ", ONE PER SENSOR CHANNEL",
                "SAMPLES PER TRACE: " + samplesCount,
                "SAMPLE INTERVAL: " + sampleInterval + " US",
                "SAMPLE FORMAT: 4-BYTE IEEE FLOATING POINT, ADC CODES"
            };

            var text = new StringBuilder(SgyTextHeaderSize);
            for (var i = 0; i < SgyTextHeaderSize / SgyTextLineLength; i++)
            {
                var content = i < lines.Length ? lines[i] : "";
                if (i == 38)
                    content = "SEG Y REV1";
                else if (i == 39)
                    content = "END TEXTUAL HEADER";

                // Card images "C 1 " to "C40 ", each padded or cut to 80 characters.
                var line = string.Format(CultureInfo.InvariantCulture, "C{0,2} {1}", i + 1, content);
                text.Append(line.Length > SgyTextLineLength
                    ? line.Substring(0, SgyTextLineLength)
                    : line.PadRight(SgyTextLineLength));
            }

            // Characters outside ASCII become '?', keeping one byte per character.
            return Encoding.ASCII.GetBytes(text.ToString());
        }

        private static byte[] MakeSgyBinaryHeader(int tracesCount, ushort samplesCount, ushort sampleInterval)
        {
            // Offsets are from the start of the binary header, i.e. file byte 3201 is offset 0.
            var header = new byte[SgyBinaryHeaderSize];
            PutBigEndian(header, 12, (short)tracesCount);
            PutBigEndian(header, 16, (short)sampleInterval);
            PutBigEndian(header, 18, (short)sampleInterval);
            PutBigEndian(header, 20, (short)samplesCount);
            PutBigEndian(header, 22, (short)samplesCount);
            // Data sample format code 5: 4-byte IEEE floating point.
            PutBigEndian(header, 24, (short)5);
            // SEG-Y revision 1.0, fixed-length traces, no extended text headers.
            PutBigEndian(header, 300, (short)0x0100);
            PutBigEndian(header, 302, (short)1);
            return header;
        }

        private static void PutBigEndian(byte[] target, int offset, short value)
        {
            target[offset] = (byte)(value >> 8);
            target[offset + 1] = (byte)value;
        }

        private static void PutBigEndian(byte[] target, int offset, int value)
        {
            target[offset] = (byte)(value >> 24);
            target[offset + 1] = (byte)(value >> 16);
            target[offset + 2] = (byte)(value >> 8);
            target[offset + 3] = (byte)value;
        }

        private static void PutBigEndian(byte[] target, int offset, float value)
        {
            var bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            Array.Copy(bytes, 0, target, offset, bytes.Length);
        }

        #endregion

        /// <summary>
        /// The signals as exported: channel 1, then channel 2 when the hit has one.
        /// </summary>
        private static List<double[]> GetExportChannels(PileHitSingle pileHit, bool invert)
        {
            pileHit.GetSignalsForExport(invert, out var signal1, out var signal2);
            return new[] { signal1, signal2 }.Where(a => a != null).ToList();
        }

        /// <summary>
        /// E.g. "D:\Data\hit3.wav" gives "D:\Data\Export\hit3.txt".
        /// </summary>
        private static string MakeExportFileName(string sourceFileName, string extension)
        {
            return Path.Combine(Path.GetDirectoryName(sourceFileName) ?? string.Empty, ExportDirName,
                Path.GetFileNameWithoutExtension(sourceFileName) + extension);
        }
    }
}
