/*
 * View model exposing a length label and a command, both of which raise change notifications only
 * when their value changes. The constructor wires the command to PerformCmdAddToComment.
 * OnPropertyChanged takes the caller's member name, so each setter notifies about itself.
 */
using IpFuncLib.Misc;
using PropertyChanged;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Spectr.ViewModels
{
    public class MeasureLengthViewModel : INotifyPropertyChanged
    {
        private RelayCommand _cmdAddToComment;
        /// <summary>
        /// The label reads "L = ?" until a value is assigned.
        /// </summary>
        private string _lengthLabel = "L = ?";

        public MeasureLengthViewModel()
        {
            CmdAddToComment = new RelayCommand(PerformCmdAddToComment);
        }

        public string LengthLabel
        {
            get => _lengthLabel;
            set
            {
                // The comparison is ordinal, so a value differing only in letter case still counts
                // as a change and notifies.
                if (string.Equals(_lengthLabel, value, System.StringComparison.Ordinal)) return;
                _lengthLabel = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void PerformCmdAddToComment()
        {
        }

        public RelayCommand CmdAddToComment
        {
            get => _cmdAddToComment;
            set
            {
                // Assigning the same command instance, or null over null, raises no notification.
                if (Equals(_cmdAddToComment, value)) return;
                _cmdAddToComment = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
