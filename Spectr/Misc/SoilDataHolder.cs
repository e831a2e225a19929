using System;
using System.Drawing;
using System.IO;
using System.Linq;
using IpFuncLib.Helpers;

namespace Spectr.Misc
{
    /// <summary>
    /// The ten soil layers of one folder: the depth in metres each layer reaches and its colour.
    /// They are kept in a file in that folder; a folder without one gets 1…10 m and the default
    /// colours.
    /// </summary>
    public class SoilDataHolder
    {
        private const string SoilFileName = "soil.xml";
        private const int LayersCount = 10;

        private static readonly Color[] DefaultColors =
        {
            Color.Red, Color.Purple, Color.Yellow, Color.Green, Color.Cyan,
            Color.SaddleBrown, Color.Blue, Color.Brown, Color.Orange, Color.Indigo
        };

        private static SoilDataHolder _instance;

        private readonly double[] _lengths = new double[LayersCount];
        private readonly Color[] _colors = new Color[LayersCount];

        /// <summary>
        /// Folder whose layers are held; meaningful only while _isLoaded is set.
        /// </summary>
        private string _dir;
        private bool _isLoaded;

        private SoilDataHolder()
        {
            SetDefaults();
        }

        public static SoilDataHolder Instance()
        {
            return _instance ??= new SoilDataHolder();
        }

        /// <summary>
        /// Reads the layers of the folder, or takes the defaults when dir is null or holds no
        /// readable soil file. Loading the folder already held does nothing, so changes made
        /// through the setters survive until SaveSoilDataAndClose.
        /// </summary>
        public void LoadSoilData(string dir)
        {
            if (_isLoaded && string.Equals(_dir, dir, StringComparison.OrdinalIgnoreCase))
                return;

            _dir = dir;
            _isLoaded = true;
            SetDefaults();
            if (dir == null)
                return;

            var path = Path.Combine(dir, SoilFileName);
            if (!File.Exists(path))
                return;

            var layers = SerializeHelper.DeserializeXml<SoilLayer[]>(path, out var error);
            if (error != null || layers == null)
                return;

            for (var i = 0; i < LayersCount && i < layers.Length; i++)
            {
                _lengths[i] = layers[i].Length;
                _colors[i] = Color.FromArgb(layers[i].Color);
            }
        }

        /// <summary>
        /// Writes the held layers into the folder's soil file (nothing is written when dir is null
        /// or does not exist); the next LoadSoilData reads its folder afresh.
        /// </summary>
        public void SaveSoilDataAndClose(string dir)
        {
            if (dir != null && Directory.Exists(dir))
            {
                var layers = Enumerable.Range(0, LayersCount)
                    .Select(i => new SoilLayer { Length = _lengths[i], Color = _colors[i].ToArgb() })
                    .ToArray();
                layers.SerializeToXml(Path.Combine(dir, SoilFileName), out _);
            }

            _isLoaded = false;
        }

        /// <summary>
        /// Depth in metres that layer idx (0 to 9) reaches.
        /// </summary>
        public double GetLength(int idx)
        {
            return _lengths[idx];
        }

        public void SetLength(int idx, double value)
        {
            _lengths[idx] = value;
        }

        public Color GetColor(int idx)
        {
            return _colors[idx];
        }

        public void SetColor(int idx, Color color)
        {
            _colors[idx] = color;
        }

        /// <summary>
        /// The deepest layer's length, below which no soil is drawn.
        /// </summary>
        public double GetMaxLength()
        {
            return _lengths.Max();
        }

        private void SetDefaults()
        {
            for (var i = 0; i < LayersCount; i++)
            {
                _lengths[i] = i + 1;
                _colors[i] = DefaultColors[i];
            }
        }

        /// <summary>
        /// One layer as stored in the soil file; the colour is kept as its ARGB value.
        /// </summary>
        public class SoilLayer : ICustomSerializable
        {
            public double Length { get; set; }
            public int Color { get; set; }
        }
    }
}
