/*
 * Holds one pile-hit recording: channel samples, several derived signal arrays, sample rate, bit
 * depth, metadata and an error text. The constructors fill only the channel fields and leave the
 * DataSignal and DataSecondSignal arrays null for other code to set.
 */
using System.Collections.Generic;

namespace Spectr.Models
{
    public class PileHitData
    {
        public PileHitData()
        {
        }

        /// <summary>
        /// Allocates a fixed 2048-sample buffer for channel 1 only, so DataChannel2 stays null
        /// whatever the channel count. The count is narrowed to ushort.
        /// </summary>
        public PileHitData(int numOfChannels)
        {
            NumOfChannels = (ushort) numOfChannels;
            Length = 2048;
            DataChannel1 = new double[2048];
        }

        public PileHitData(PileHitSingle pileHit)
        {
            NumOfChannels = pileHit.NumOfChannels;
            Length = pileHit.SignalSize;
            DataChannel1 = pileHit.Signal1;
            DataChannel2 = pileHit.Signal2;
            SignalBitsPerSample = 24;
        }


        public int Length { get; set; }
        public ushort NumOfChannels { get; set; }
        public string Error { get; set; }
        public IReadOnlyList<double> DataChannel1 { get; set; }
        public IReadOnlyList<double> DataChannel2 { get; set; }

        public double[] DataSignal1 { get; set; }
        public double[] DataSignal2 { get; set; }
        public double[] DataSignal3 { get; set; }

        public double[] DataSecondSignal1 { get; set; }
        public double[] DataSecondSignal2 { get; set; }
        public double[] DataSecondSignal3 { get; set; }

        public uint Freq { get; set; } = 46875u;

        public PileHitMetadata Metadata { get; set; }

        public ushort SignalBitsPerSample { get; set; } = 24;
    }
}
