using System;
using System.IO;
using System.Linq;
using Spectr.Helpers;
using Spectr.Models;

namespace Spectr.Tests
{
    /// <summary>
    /// Small hit files the tests make for themselves, in a folder of their own.
    /// </summary>
    internal static class TestFiles
    {
        public static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "spectr-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// 2048 signed 24-bit codes: a decaying wave of the given amplitude.
        /// </summary>
        public static double[] Signal(double amplitude) =>
            Enumerable.Range(0, 2048).Select(i => Math.Round(amplitude * Math.Sin(i / 7.0) * Math.Exp(-i / 500.0))).ToArray();

        public static PileHitMetadata Metadata(string comment = "") =>
            new PileHitMetadata { ObjectName = "Bridge", PileNum = "12", HitNum = "3", Comment = comment, Datetime = "20240102030405" };

        /// <summary>
        /// Writes a 24-bit, 46875 Hz .wav through the program's own writer.
        /// </summary>
        public static string Wav(string dir, string name, double[] channel1, double[] channel2 = null, string comment = "")
        {
            var path = Path.Combine(dir, name);
            new PileHitData
            {
                NumOfChannels = (ushort)(channel2 == null ? 1 : 2),
                Length = 2048,
                DataChannel1 = channel1,
                DataChannel2 = channel2,
                Metadata = Metadata(comment)
            }.SaveToWavFile(path);
            return path;
        }

        public static PileHitSingle Open(string path)
        {
            var hit = new PileHitSingle(path);
            if (!hit.LoadFileData())
                throw new InvalidOperationException(hit.ErrorMessage);
            return hit;
        }
    }
}
