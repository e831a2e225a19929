/*
 * Holds one signal's points and an add flag for a small graph view, plus a command that runs the
 * supplied callback; changes to points or flag notify bound listeners through PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IpFuncLib.Misc;

namespace Spectr.Models
{
    public class SmallGraphData : INotifyPropertyChanged
    {
        private SignalPoints _points;
        private bool _needAdd = true;

        public SmallGraphData(Action callback, SignalPoints signalPoints)
        {
            CmdOneGraphCheck = new RelayCommand(callback);
            // Set through the property, but no handler is attached yet during construction, so the
            // notification reaches no one.
            Points = signalPoints;
        }

        public RelayCommand CmdOneGraphCheck { get; }

        public SignalPoints Points
        {
            get { return _points; }
            set
            {
                // Static object.Equals treats two nulls or equal instances as unchanged, so no
                // event is raised.
                if (Equals(_points, value))
                    return;
                _points = value;
                RaisePropertyChanged();
            }
        }

        public bool NeedAdd
        {
            get { return _needAdd; }
            set
            {
                if (_needAdd == value)
                    return;
                _needAdd = value;
                RaisePropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling setter's name, so the setters pass no argument.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
