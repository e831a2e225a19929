/*
 * Exercises the file outputs of a hit. A TXT and a SEG-Y file are written into an Export folder
 * beside the hit, an Excel sheet is filled from two sensor arrays, a WAV is built from an Excel
 * sheet, and a PDF report is written. Each test builds its input in a fresh folder through the
 * TestFiles helpers, calls one helper method and inspects the bytes or cells it produced.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Spectr.Helpers;
using Spectr.Models;
using Xunit;

namespace Spectr.Tests
{
    /// <summary>
    /// Exports (TXT, SEG-Y, Excel), the Excel import and the PDF report.
    /// </summary>
    public class ExportTests
    {
        [Fact]
        public void TxtHoldsOneLinePerSampleWithTheChannelsSideBySide()
        {
            var dir = TestFiles.NewFolder();
            var hit = TestFiles.Open(TestFiles.Wav(dir, "hit.wav", TestFiles.Signal(2000), TestFiles.Signal(500)));

            // With true, each written value is the negated sample, as the check on the second line
            // shows; the two channels share a line, separated by a tab.
            var path = ExportHelper.ExportToTxt(hit, true);

            Assert.Equal(Path.Combine(dir, "Export", "hit.txt"), path);
            var lines = File.ReadAllLines(path);
            // 2048 lines, one for each sample of the hit.
            Assert.Equal(2048, lines.Length);
            Assert.Equal((-hit.Signal1[1]).ToString(CultureInfo.InvariantCulture) + "\t" +
                         (-hit.Signal2[1]).ToString(CultureInfo.InvariantCulture), lines[1]);
        }

        [Fact]
        public void SgyHoldsTheHeadersAndOneTracePerChannel()
        {
            var dir = TestFiles.NewFolder();
            var hit = TestFiles.Open(TestFiles.Wav(dir, "hit.wav", TestFiles.Signal(2000), TestFiles.Signal(500)));

            var bytes = File.ReadAllBytes(ExportHelper.ExportToSgy(hit, false));

            // SEG-Y stores values big-endian, so Int16 assembles the high byte first and Float
            // reverses the four bytes before BitConverter reads them.
            short Int16(int offset) => (short)(bytes[offset] << 8 | bytes[offset + 1]);
            float Float(int offset) => BitConverter.ToSingle(new[] { bytes[offset + 3], bytes[offset + 2], bytes[offset + 1], bytes[offset] }, 0);
            // The layout is a 3200-byte text header and a 400-byte binary header, then for each
            // channel a 240-byte trace header and 2048 four-byte samples.
            Assert.Equal(3600 + 2 * (240 + 2048 * 4), bytes.Length);
            Assert.Equal("C 1 ", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
            // The binary header fields sit at their standard offsets: 2 traces per ensemble, a
            // sample interval of 21 µs (1,000,000 / 46,875 ≈ 21.3, kept whole), 2048 samples per
            // trace and format code 5 for IEEE floats. Offset 114 in a trace header holds its
            // sample count.
            Assert.Equal(2, Int16(3200 + 12));
            Assert.Equal(21, Int16(3200 + 16));
            Assert.Equal(2048, Int16(3200 + 20));
            Assert.Equal(5, Int16(3200 + 24));
            Assert.Equal(2048, Int16(3600 + 114));
            // Sample 1 sits 4 bytes into each trace's data; with false, the values are written
            // without negation.
            Assert.Equal((float)hit.Signal1[1], Float(3600 + 240 + 4));
            Assert.Equal((float)hit.Signal2[1], Float(3600 + 240 + 2048 * 4 + 240 + 4));
        }

        [Fact]
        public void ExcelHoldsTimeAndEachSensorInItsColumn()
        {
            using (var book = new XLWorkbook())
            {
                var sheet = book.Worksheets.Add("Sheet1");

                // The header reads "Time, µs". At 500000 samples a second, each sample is 2 µs, so
                // row 4 (the third sample) reads 4. With these arguments the sensor values come
                // out multiplied by 256.
                ExcelHelper.ExportToExcel(sheet, new[] { 1.0, 2, 3 }, new[] { -4.0 }, 500000, 16);

                Assert.Equal("Время, мкс", sheet.Cell(1, 1).GetString());
                Assert.Equal(4, sheet.Cell(4, 1).GetDouble(), 12);
                Assert.Equal(3 * 256, sheet.Cell(4, 2).GetDouble());
                Assert.Equal(-4 * 256, sheet.Cell(2, 3).GetDouble());
                // The second sensor holds one value, so its column stays blank from row 3 on.
                Assert.True(sheet.Cell(3, 3).IsEmpty());
            }
        }

        [Fact]
        public void ExcelImportMakesAWavThatOpens()
        {
            var dir = TestFiles.NewFolder();
            var source = Path.Combine(dir, "signal.xlsx");
            using (var book = new XLWorkbook())
            {
                var sheet = book.Worksheets.Add("Sheet1");
                for (var row = 1; row <= 2048; row++)
                {
                    // Column 1 carries row × 10 and column 2 carries −row, over 2048 rows.
                    sheet.Cell(row, 1).Value = row * 10;
                    sheet.Cell(row, 2).Value = -row;
                }
                book.SaveAs(source);
            }

            var path = ExcelHelper.ImportFromExcel(source, TestFiles.Metadata("imported"));

            // The WAV is written beside the source workbook, and both columns become channels: 10,
            // 20 and 30 start channel 1, and −2048 ends channel 2.
            Assert.Equal(dir, Path.GetDirectoryName(path));
            var hit = TestFiles.Open(path);
            Assert.Equal(2, hit.NumOfChannels);
            Assert.Equal(new[] { 10.0, 20, 30 }, hit.Signal1.Take(3));
            Assert.Equal(-2048, hit.Signal2[2047]);
            Assert.Equal(("Bridge", "imported", path), (hit.Metadata.ObjectName, hit.Metadata.Comment, hit.Metadata.Datetime));

            using (var book = new XLWorkbook(source))
            {
                // A text cell in a data column makes the import fail with FormatException.
                book.Worksheet(1).Cell(5, 2).Value = "n/a";
                book.Save();
            }
            Assert.Throws<FormatException>(() => ExcelHelper.ImportFromExcel(source, TestFiles.Metadata()));
        }

        [Fact]
        public void ReportPdfIsWritten()
        {
            // The report reads %SystemRoot%\Fonts\Arial.ttf; on Linux that whole path is one file name.
            var systemRoot = TestFiles.NewFolder();
            File.Copy("/usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf", systemRoot + @"\Fonts\Arial.ttf");
            Environment.SetEnvironmentVariable("SystemRoot", systemRoot);
            // The file name carries a timestamp in the form SignalFileNameToDt reads.
            var hit = TestFiles.Open(TestFiles.Wav(TestFiles.NewFolder(), "hit_20240506070809.wav", TestFiles.Signal(900)));
            var report = Path.Combine(TestFiles.NewFolder(), "Reports", "3_Report.pdf");
            var graphParams = PileHitGraphParams.Builder().Velocity(3800).TrackBar(5).IsFiltrLowpass(true).MakeGraphParams();

            // The Reports folder does not exist yet, so it must be created before the PDF is
            // written.
            ExportHelper.CreateFileDirIfNotExist(report);
            PdfHelper.CreateReport(report, hit.FileName, TestFiles.Metadata(), null, null, hit.Metadata, graphParams);

            var pdf = File.ReadAllBytes(report);
            // A PDF begins with the bytes "%PDF"; the size check only guards against an almost
            // empty file.
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
            Assert.True(pdf.Length > 1000);
        }
    }
}
