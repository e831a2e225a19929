using System.Collections.Generic;
using System.IO;
using System.Linq;
using IpFuncLib.Helpers;
using Spectr.ViewModels;

namespace Spectr.Config
{
    /// <summary>
    /// The settings kept between runs in settings.xml: last folder, velocity, language and the
    /// recent files, most recent first.
    /// </summary>
    public class XmlSettingsHolder : ICustomSerializable
    {
        public string LastFolder { get; set; }

        /// <summary>
        /// Wave velocity in metres per second.
        /// </summary>
        public int Speed { get; set; }

        /// <summary>
        /// LanguageEnum member name.
        /// </summary>
        public string Language { get; set; }

        public List<string> EarlierOpenedFiles { get; set; } = new List<string>();

        /// <summary>
        /// Null when the file is missing or cannot be read as settings.
        /// </summary>
        public static XmlSettingsHolder LoadFromXml(string path)
        {
            if (!File.Exists(path))
                return null;

            var settings = SerializeHelper.DeserializeXml<XmlSettingsHolder>(path, out var error);
            return error == null ? settings : null;
        }

        /// <summary>
        /// Copies the settings from the model, ready to be written with SerializeHelper.
        /// </summary>
        public static XmlSettingsHolder SaveSettings(MainViewModel model)
        {
            return new XmlSettingsHolder
            {
                LastFolder = model.LastFolder,
                Speed = model.Velocity,
                Language = model.Language.ToString(),
                EarlierOpenedFiles = model.RecentFiles.ToList()
            };
        }
    }
}
