/*
 * Wraps one file's pile-hit data for display. It keeps the file name, a shortened full path and
 * the data, and graph data can be assigned later. DataForChannel returns the series for a
 * requested signal source.
 */
using System.ComponentModel;
using System.Collections.Generic;
using PropertyChanged;
using Spectr.Helpers;
using Spectr.Functions;
using Spectr.Misc;
using System.IO;

namespace Spectr.Models
{
    public class PileHitFolder : INotifyPropertyChanged
    {
        public PileHitFolder(FileSystemInfo file, PileHitData pileHitData)
        {
            FileName = file.Name;
            FilePathShort = MiscHelper.GetShortPath(file.FullName);
            HitData = pileHitData;
        }

        public string FilePathShort { get; }
        public string FileName { get; }
        public PileHitData HitData { get; }
        public SmallGraphData GraphData { get; set; }

        public IReadOnlyList<double> DataForChannel(SignalSource source)
        {
            // When channel 1 data is null, the three per-signal series of the chosen source are
            // averaged. Otherwise the stored channel series is returned as is.
            if (HitData.DataChannel1 == null)
            {
                return source == SignalSource.FirstSignal
                    ? MathUtils.CalculateAverage(HitData.DataSignal1, HitData.DataSignal2, HitData.DataSignal3)
                    : MathUtils.CalculateAverage(HitData.DataSecondSignal1, HitData.DataSecondSignal2, HitData.DataSecondSignal3);
            }
            // Any source other than FirstSignal selects channel 2.
            return source == SignalSource.FirstSignal ? HitData.DataChannel1 : HitData.DataChannel2;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
