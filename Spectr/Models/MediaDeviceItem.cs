/*
 * Models a media device as a two-level tree. The public constructor builds a root item with the
 * device's model, manufacturer and serial number, plus one child per given directory path. Each
 * child copies the same device fields and keeps its own path, so children have no children of
 * their own. DirectoryPath is set only on children.
 */
using System.IO;
using System.ComponentModel;
using MediaDevices;
using IpFuncLib.Helpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PropertyChanged;

namespace Spectr.Models
{
    public class MediaDeviceItem : INotifyPropertyChanged
    {

        /// <summary>
        /// Every item, root or child, starts out marked.
        /// </summary>
        public bool IsMarked { get; set; } = true;
        public string ModelName { get; }
        public string Manufacturer { get; }
        public string SerialNumber { get; }
        public ObservableCollection<MediaDeviceItem> Directories { get; } = new ObservableCollection<MediaDeviceItem>();

        public string DirectoryPath { get; }
        /// <summary>
        /// For a path ending in "DCIM" this gives "DCIM"; on the root, DirectoryPath is null, so
        /// this is null too.
        /// </summary>
        public string DirectoryShort => Path.GetFileName(DirectoryPath);

        public MediaDeviceItem(MediaDevice device, IEnumerable<string> directories)
        {
            ModelName = device.Model;
            Manufacturer = device.Manufacturer;
            SerialNumber = device.SerialNumber;

            // The directory sequence is enumerated once here, and each string becomes a child
            // through the private constructor.
            Directories.AddRange(directories.Select(a => new MediaDeviceItem(device, a)));
        }

        private MediaDeviceItem(MediaDevice device, string directory)
        {
            DirectoryPath = directory;
            ModelName = device.Model;
            Manufacturer = device.Manufacturer;
            SerialNumber = device.SerialNumber;
        }


        public event PropertyChangedEventHandler PropertyChanged;
    }
}
