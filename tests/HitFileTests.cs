/*
 * Checks opening hit files and writing them back. A WAV opens with its samples, channel count,
 * rate and metadata, and a WAV holding three blows per channel opens as their mean. A TXT gives
 * one sample per line at a fixed rate, and bad files fail with an error text. Saving keeps the
 * comment, and the header matches the data written. PileHitData writes the test files directly and
 * TestFiles.Open reads them back, so most tests are a write followed by a read.
 */
using System.IO;
using System.Linq;
using Spectr.Functions;
using Spectr.Helpers;
using Spectr.Models;
using Xunit;

namespace Spectr.Tests
{
    /// <summary>
    /// Opening hit files (.wav and .txt) and keeping the comment in the .wav.
    /// </summary>
    public class HitFileTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WavOpensWithSamplesChannelsRateAndMetadata(bool stereo)
        {
            var dir = TestFiles.NewFolder();
            var channel1 = TestFiles.Signal(8_000_000);
            // Mono files get no second channel, so Signal2 stays null.
            var channel2 = stereo ? TestFiles.Signal(-3_000_000) : null;
            var hit = TestFiles.Open(TestFiles.Wav(dir, "hit.wav", channel1, channel2));

            Assert.Equal(channel1, hit.Signal1);
            Assert.Equal(channel2, hit.Signal2);
            Assert.Equal(stereo ? 2 : 1, hit.NumOfChannels);
            // These files report a rate of 46875 and a sample width of 24 bits.
            Assert.Equal(46875u, hit.Freq);
            Assert.Equal(24, hit.SignalBitsPerSample);
            Assert.False(hit.IsAverageMode);
            Assert.Equal(("Bridge", "12", "3"), (hit.Metadata.ObjectName, hit.Metadata.PileNum, hit.Metadata.HitNum));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ThreeBlowFileOpensAsTheirMeanAndStaysSoWhenSaved(bool stereo)
        {
            var path = Path.Combine(TestFiles.NewFolder(), "average.wav");
            var blows = new[] { TestFiles.Signal(300), TestFiles.Signal(600), TestFiles.Signal(1200) };
            var second = new[] { TestFiles.Signal(-90), TestFiles.Signal(30), TestFiles.Signal(-1500) };
            // Three blows per channel are saved. On opening, IsAverageMode is set and each channel
            // is their mean, sample by sample.
            new PileHitData
            {
                NumOfChannels = (ushort)(stereo ? 2 : 1),
                Length = 2048,
                DataSignal1 = blows[0],
                DataSignal2 = blows[1],
                DataSignal3 = blows[2],
                DataSecondSignal1 = second[0],
                DataSecondSignal2 = second[1],
                DataSecondSignal3 = second[2],
                Metadata = TestFiles.Metadata()
            }.SaveToWavFile(path);

            var hit = TestFiles.Open(path);
            Assert.True(hit.IsAverageMode);
            Assert.Equal(Enumerable.Range(0, 2048).Select(i => blows.Sum(b => b[i]) / 3), hit.Signal1);
            // In the mono case the second-channel blows are not read, so Signal2 stays null.
            Assert.Equal(stereo ? Enumerable.Range(0, 2048).Select(i => second.Sum(b => b[i]) / 3) : null, hit.Signal2);
            // CalculateAverage gives null when its second input is null.
            Assert.Null(MathUtils.CalculateAverage(blows[0], null));

            hit.Metadata.Comment = "three blows";
            // SavePile keeps the three blows, so the reloaded file is still in average mode with
            // the same mean.
            Assert.True(hit.SavePile(out _));
            var reloaded = TestFiles.Open(path);
            Assert.True(reloaded.IsAverageMode);
            Assert.Equal(hit.Signal1, reloaded.Signal1);
            Assert.Equal("three blows", reloaded.Metadata.Comment);
        }

        [Fact]
        public void TxtOpensOneSampleALineAtTheFixedRate()
        {
            var path = Path.Combine(TestFiles.NewFolder(), "hit.txt");
            // Three lines fill the start of a 2048-sample signal and the rest is zero; "1e3"
            // parses as 1000.
            File.WriteAllLines(path, new[] { "1.5", "-2", "1e3" });

            var hit = TestFiles.Open(path);

            Assert.Equal(2048, hit.SignalSize);
            Assert.Equal(new[] { 1.5, -2, 1000, 0 }, hit.Signal1.Take(4));
            Assert.Equal(46875u, hit.Freq);
            Assert.Null(hit.Signal2);
        }

        [Fact]
        public void BadFilesFailWithAnErrorText()
        {
            var dir = TestFiles.NewFolder();
            var badHeader = Path.Combine(dir, "bad.wav");
            // A header of repeated bytes, a line that is not a number and a WAV of only 1000
            // samples each fail the load with the same message key.
            File.WriteAllBytes(badHeader, Enumerable.Repeat((byte)7, 100).ToArray());
            var badLine = Path.Combine(dir, "bad.txt");
            File.WriteAllLines(badLine, new[] { "1", "one" });
            var tooShort = Path.Combine(dir, "short.wav");
            new PileHitData { NumOfChannels = 1, Length = 1000, DataChannel1 = new double[1000], Metadata = TestFiles.Metadata() }
                .SaveToWavFile(tooShort);

            foreach (var path in new[] { badHeader, badLine, tooShort })
            {
                var hit = new PileHitSingle(path);
                Assert.False(hit.LoadFileData());
                Assert.Equal("invalid_data_format", hit.ErrorMessage);
            }
        }

        [Fact]
        public void SavedWavDeclaresTheSamplesItHolds()
        {
            var path = Path.Combine(TestFiles.NewFolder(), "short.wav");
            // Channel 2 holds 1500 samples against 2048 in channel 1, and the header declares
            // 1500, so the shorter channel sets the length.
            new PileHitData { NumOfChannels = 2, Length = 2048, DataChannel1 = new double[2048], DataChannel2 = new double[1500], Metadata = TestFiles.Metadata() }
                .SaveToWavFile(path);

            var bytes = File.ReadAllBytes(path);
            using (var stream = new MemoryStream(bytes))
            {
                var header = stream.ReadWaveHeader();
                Assert.Equal(1500, header.Length());
                // The INFO chunk starts right after the data, at the 44-byte header plus
                // Subchunk2Size.
                Assert.Equal("INFO", System.Text.Encoding.ASCII.GetString(bytes, 44 + (int)header.Subchunk2Size, 4));
            }
        }

        [Fact]
        public void ZeroSampleRateIsRepairedInThePlace()
        {
            var path = TestFiles.Wav(TestFiles.NewFolder(), "norate.wav", TestFiles.Signal(1000));
            var bytes = File.ReadAllBytes(path);
            // Bytes 24–31 of a standard WAV header hold SampleRate and ByteRate, so zeroing them
            // leaves a file with no rate.
            for (var i = 24; i < 32; i++)
                bytes[i] = 0;
            File.WriteAllBytes(path, bytes);

            // The header is rewritten in the same file; the expected ByteRate of 93750 is twice
            // the rate.
            WaveFileFunc.FixWaveHeaderIfNeeded(path);

            using (var stream = File.OpenRead(path))
            {
                var header = stream.ReadWaveHeader();
                Assert.Equal(46875u, header.SampleRate);
                Assert.Equal(93750u, header.ByteRate);
            }
            Assert.Equal(46875u, TestFiles.Open(path).Freq);
        }

        [Fact]
        public void CommentIsSavedIntoTheWav()
        {
            var path = TestFiles.Wav(TestFiles.NewFolder(), "hit.wav", TestFiles.Signal(5000), TestFiles.Signal(700));
            var hit = TestFiles.Open(path);

            // The comment contains spaces, '=' and '.', and must come back unchanged.
            hit.Metadata.Comment = "L = L2 - L1 = 7.25m";
            Assert.True(hit.SavePile(out var error));
            Assert.Null(error);

            var reloaded = TestFiles.Open(path);
            Assert.Equal("L = L2 - L1 = 7.25m", reloaded.Metadata.Comment);
            // Rewriting the metadata leaves the samples as they were.
            Assert.Equal(hit.Signal2, reloaded.Signal2);
        }

        [Fact]
        public void FileNameTimestampRoundTrips()
        {
            var time = new System.DateTime(2024, 5, 6, 7, 8, 9);
            // The name is a folder, a prefix and the continuous timestamp. SignalFileNameToDt
            // reads the time back from it and gives null when the name has no timestamp.
            var name = Path.Combine("data", "pile_" + StringUtils.ToСontinuousString(time) + ".wav");

            Assert.Equal(time, Spectr.Misc.MiscHelper.SignalFileNameToDt(name));
            Assert.Null(Spectr.Misc.MiscHelper.SignalFileNameToDt("pile.wav"));
        }
    }
}
