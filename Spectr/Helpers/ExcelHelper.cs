/*
 * Moves two-channel sample data between a worksheet and the program. ExportToExcel writes a time
 * column in microseconds plus one column per non-null signal. ImportFromExcel reads two integer
 * columns from the first sheet of a workbook, wraps them with the caller's metadata and saves them
 * as a new .wav file beside the source, returning its path. The .wav path comes from
 * FormatCurrentSignalName and is also stored as the metadata's Datetime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;
using IpFuncLib.Helpers;
using Serilog;
using Spectr.Functions;
using Spectr.Models;

namespace Spectr.Helpers
{
    public static class ExcelHelper
    {
        public static void ExportToExcel(IXLWorksheet sheet, double[] signal1, double[] signal2, uint freq, ushort signalBitsPerSample)
        {
            // A null signal counts as length 0, so the time column follows the longer signal; with
            // both null only the header is written.
            int lenTime = Math.Max(signal1 != null ? signal1.Length : 0, signal2 != null ? signal2.Length : 0);

            // Заголовки
            ExportHelper.SetCell(sheet, 0, 0, "Время, мкс");

            // Время
            for (int t = 0; t < lenTime; t++)
            {
                // Microseconds, as the header says: with freq 500000, row 3 (t = 2) shows
                // 4.00000; freq 0 yields infinity or NaN.
                ExportHelper.SetCell(sheet, t + 1, 0, (t * 1000000.0 / freq), "0.00000");
            }

            // With 16 bits per sample each value is multiplied by 256 on export, so a sample of 3
            // is written as 768; any other depth writes it unchanged.
            int coefmult = signalBitsPerSample == 16 ? 256 : 1;

            // 1 сигнал
            if (signal1 != null)
            {
                ExportHelper.SetCell(sheet, 0, 1, "Датчик 1, АЦП");
                for (int t = 0; t < signal1.Length; t++)
                {
                    ExportHelper.SetCell(sheet, t + 1, 1, signal1[t] * coefmult , "0");
                }
            }

            // 2 сигнал
            if (signal2 != null)
            {
                ExportHelper.SetCell(sheet, 0, 2, "Датчик 2, АЦП");
                for (int t = 0; t < signal2.Length; t++)
                {
                    ExportHelper.SetCell(sheet, t + 1, 2, signal2[t] * coefmult, "0");
                }
            }

        }
 
        public static string ImportFromExcel(string excelFileName, PileHitMetadata metadata)
        {
            using (var excelBook = new XLWorkbook(excelFileName))
            {
                var ioSheet = excelBook.Worksheet(1);


                string currSignalName = FormatCurrentSignalName(excelFileName);
                ExportHelper.CreateFileDirIfNotExist(currSignalName);


                var sig1 = new List<double>();
                var sig2 = new List<double>();

                string st = null;

                try
                {
                    // Reads exactly rows 1 to 2048 of columns 1 and 2; any cell whose text is not
                    // an integer, including an empty one, raises FormatException.
                    for (int cell = 1; cell <= 2048; cell++)  // Ячейки
                    {
                        st = ioSheet.Cell(cell, 1).Value.ToString();
                        sig1.Add(Int32.Parse(st));

                        st = ioSheet.Cell(cell, 2).Value.ToString();
                        sig2.Add(Int32.Parse(st));
                    }
                }
                catch(FormatException exc)
                {
                    // st still holds the text that failed to parse, so the log shows the bad
                    // value; the directory for the .wav has already been created when this
                    // rethrows.
                    Log.Error(exc?.ToString() + " " + st);
                    throw;
                }

                var hit = new PileHitSingle(currSignalName, sig1.ToArray(), sig2.ToArray());

                metadata.Datetime = currSignalName;

                WaveFileFunc.SaveToWavFile( new PileHitData(hit) {Metadata = metadata}, currSignalName);

                return currSignalName;
            }
        }

        private static string FormatCurrentSignalName(string sourceFileName)
        {
            // GetDirectoryName gives null for a root path, and the fallback then leaves just the
            // file name; C:\data\hit.xlsx becomes C:\data\hit_ followed by the resource text, the
            // current time and .wav.
            return Path.Combine(Path.GetDirectoryName(sourceFileName) ?? string.Empty,
                Path.GetFileNameWithoutExtension(sourceFileName) +
                "_" + LocalizationHelper.ResourceText("SignalFileNamePrefix") +
                StringUtils.ToСontinuousString(DateTime.Now) + ".wav");
        }
    }
}
