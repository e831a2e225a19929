using System.ComponentModel;
using IpFuncLib.Misc;
using PropertyChanged;

namespace Spectr.Models
{
    public class TracingChartItem : INotifyPropertyChanged
    {
        public TracingChartItem(int num)
        {
            // Num has no setter, so the menu title never needs refreshing for it.
            Num = num;

            // команды
            CmdHideItem = new RelayCommand(() =>
            {
                // Only hides the trace.
                Visible = false;
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region property RelayCommand CmdHideItem

        /// <summary> Скрыть сигнал на графике </summary>
        public RelayCommand CmdHideItem { get; set; }

        #endregion

        #region property bool Visible

        /// <summary> Показать сигнал на графике </summary>
        public bool Visible { get; set; } = true;

        #endregion

        #region property int Num

        /// <summary> Порядковый номер трассы (т.к. не учитываем скрытые трассы) </summary>
        public int Num { get; }

        #endregion

        #region property SignalPoints Data

        /// <summary> Данные трасс на графике </summary>
        public SignalPoints Data { get; set; } = new SignalPoints();

        #endregion

        #region property MinMax Axis : double

        /// <summary> Оси трасс на графике </summary>
        public MinMax Axis { get; set; } = new AxisRange();

        #endregion


        #region property string FilePath

        private string _filePath;

        /// <summary> Путь к файлу </summary>
        public string FilePath
        {
            get { return _filePath; }

            set
            {
                // Skipping an equal value avoids raising both notifications again.
                if (string.Equals(_filePath, value)) return;

                _filePath = value;

                // MenuTitle is built from FilePath, so it is raised here too. Underscores are
                // doubled so the WPF menu shows them as text rather than as access-key marks: Num
                // 3 with "a_b.dat" gives "3. a__b.dat", shown as "3. a_b.dat". A null path gives
                // "3. ".
                OnPropertyChanged(nameof(MenuTitle));
                OnPropertyChanged(nameof(FilePath));
            }
        }

        #endregion

        /// <summary> Заголовок для пункта меню (можно кликнуть чтобы показать трассу) </summary>
        public string MenuTitle => $"{Num}. {FilePath?.Replace("_", "__")}";

    }
}
