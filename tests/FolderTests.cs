/*
 * Covers the folder side of the program. It lists the hit files of a folder, orders folder names,
 * and keeps soil layer lengths and colours per folder, turning them into strips under a signal. It
 * also reads back saved settings and checks the recent-files list. The soil test uses
 * SoilDataHolder's shared instance: it loads a folder, changes it, saves and reloads it, and
 * finishes by closing it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using IpFuncLib.Helpers;
using IpFuncLib.Misc;
using Spectr.Config;
using Spectr.Helpers;
using Spectr.Misc;
using Spectr.Models;
using Xunit;

namespace Spectr.Tests
{
    /// <summary>
    /// The folder list and its order, the soil layers of a folder, and the settings kept between
    /// runs.
    /// </summary>
    public class FolderTests
    {
        [Fact]
        public void FolderListsReadableHitsInNaturalOrder()
        {
            var dir = TestFiles.NewFolder();
            TestFiles.Wav(dir, "hit10.wav", TestFiles.Signal(100));
            TestFiles.Wav(dir, "hit2.wav", TestFiles.Signal(200), TestFiles.Signal(50));
            File.WriteAllLines(Path.Combine(dir, "hit1.txt"), new[] { "5" });
            File.WriteAllText(Path.Combine(dir, "broken.wav"), "not a wave");
            File.WriteAllText(Path.Combine(dir, "notes.doc"), "");

            // Only readable .wav and .txt files are listed, so broken.wav and notes.doc are left
            // out. Names sort by their numbers, which puts hit2 before hit10.
            var files = PileHitProcess.LoadHitFileParams(dir).ToList();

            Assert.Equal(new[] { "hit1.txt", "hit2.wav", "hit10.wav" }, files.Select(a => a.FileName));
            // FilePathShort is the folder's own name joined with the file name.
            Assert.Equal(Path.Combine(Path.GetFileName(dir), "hit2.wav"), files[1].FilePathShort);
            Assert.Equal(TestFiles.Signal(50), files[1].DataForChannel(SignalSource.Sensor2));
            Assert.Equal(5, files[0].DataForChannel(SignalSource.FirstSignal)[0]);
        }

        [Fact]
        public void FoldersFollowInNaturalOrder()
        {
            var folders = new[] { "Pile10", "pile2", "Pile1b", "Pile1a", "Pile01" };

            // Digits compare as numbers and letters ignore case. Pile01 and Pile1a both carry 1,
            // and pile2 sorts between Pile1b and Pile10 despite its small letter.
            Assert.Equal(new[] { "Pile01", "Pile1a", "Pile1b", "pile2", "Pile10" },
                folders.OrderBy(a => a, new FolderComparer()));
        }

        [Fact]
        public void SoilLayersAreKeptPerFolderAndDrawnUnderTheSignal()
        {
            var soil = SoilDataHolder.Instance();
            var dir = TestFiles.NewFolder();
            soil.LoadSoilData(dir);
            // A folder with no saved layers gives the defaults: layer 0 of 1 m, a maximum of 10
            // and red.
            Assert.Equal((1d, 10d, Color.Red.ToArgb()), (soil.GetLength(0), soil.GetMaxLength(), soil.GetColor(0).ToArgb()));

            soil.SetLength(1, 2.5);
            soil.SetColor(1, Color.Olive);
            soil.SaveSoilDataAndClose(dir);
            // Loading with no folder falls back to the defaults, so layer 1 reads 2 here;
            // reloading the folder brings back 2.5 and olive.
            soil.LoadSoilData(null);
            Assert.Equal(2d, soil.GetLength(1));
            soil.LoadSoilData(dir);
            Assert.Equal((2.5, Color.Olive.ToArgb()), (soil.GetLength(1), soil.GetColor(1).ToArgb()));

            // Layer 1 is off, so the depths down to layer 2's 2.5 m all go to layer 2.
            var signal = new SignalPoints(new[] { new Point3D(0, -10), new Point3D(1, 10) });
            var strips = Enumerable.Range(0, 10).Select(_ => new SignalPoints()).ToList();
            var graphParams = PileHitGraphParams.Builder().Velocity(4000).SampleRate(46875).PileHitDir(dir)
                .LayerEnableList(new List<bool> { false, true, false, false, false, false, false, false, false, false })
                .MakeGraphParams();

            // The ten strips, one per layer, are filled by depth.
            PileHitProcess.FillSoilGraphs(signal, strips, graphParams);

            Assert.Empty(strips[0]);
            // 59 points whose last X lies between 2.4 and 2.5 fit a depth step of 4000 / 46875 / 2
            // ≈ 0.0427 m, since 58 steps reach about 2.475 m. Each point sits at −10.5, under the
            // signal's lowest value of −10.
            Assert.Equal(59, strips[1].Count);
            Assert.All(strips[1], a => Assert.Equal(-10.5, a.Y, 10));
            Assert.InRange(strips[1].Max(a => a.X), 2.4, 2.5);
            Assert.All(strips.Skip(2), Assert.Empty);
            // Closing with no folder leaves the shared instance without a folder once the test
            // ends.
            soil.SaveSoilDataAndClose(null);
        }

        [Fact]
        public void SettingsAreReadBackAndAMissingOrBrokenFileGivesNone()
        {
            var dir = TestFiles.NewFolder();
            var path = Path.Combine(dir, "settings.xml");
            var settings = new XmlSettingsHolder
            {
                LastFolder = dir, Speed = 4100, Language = "Italian", EarlierOpenedFiles = new List<string> { "b.wav", "a.wav" }
            };

            // SerializeToXml reports success through its return value, and LoadFromXml returns
            // null for a missing or unparsable file rather than throwing.
            Assert.True(settings.SerializeToXml(path, out _));
            var read = XmlSettingsHolder.LoadFromXml(path);

            Assert.Equal((dir, 4100, "Italian"), (read.LastFolder, read.Speed, read.Language));
            Assert.Equal(new[] { "b.wav", "a.wav" }, read.EarlierOpenedFiles);
            Assert.Null(XmlSettingsHolder.LoadFromXml(Path.Combine(dir, "none.xml")));
            File.WriteAllText(path, "<broken");
            Assert.Null(XmlSettingsHolder.LoadFromXml(path));
        }

        [Fact]
        public void RecentFilesPutTheNewestFirstWithinTheirCapacity()
        {
            var recent = new FixedStringList(3);
            Assert.True(recent.IsEmpty);

            // Traced with capacity 3: a, b, c gives c, b, a. Adding a again moves it to the front
            // (a, c, b), and d pushes b out (d, a, c). Removing c leaves d, a, and InnerAdd puts z
            // at the end.
            foreach (var file in new[] { "a", "b", "c", "a", "d" })
                recent.Add(file);
            recent.Remove("c");
            recent.InnerAdd("z");

            Assert.Equal(new[] { "d", "a", "z" }, recent);
            Assert.False(recent.IsEmpty);
        }
    }
}
