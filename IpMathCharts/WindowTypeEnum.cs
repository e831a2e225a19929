using IpFuncLib.Misc;

namespace IpMathCharts
{
    /// <summary>
    /// Тип окна БПФ
    /// </summary>
    public enum WindowTypeEnum
    {
        /// <summary>
        /// Прямоугольное окно
        /// </summary>
        [DynamicResource("window_type_boxcar")]
        Boxcar = 0,
        /// <summary>
        /// Окно Блэкмана
        /// </summary>
        [DynamicResource("window_type_blackman")]
        Blackman = 1,
        /// <summary>
        /// Окно Ханнинга
        /// </summary>
        [DynamicResource("window_type_hann")]
        Hanning = 2
    }
}
