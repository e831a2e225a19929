namespace Spectr.Misc
{
    /// <summary>
    /// Which recorded channel is drawn: sensor 1, sensor 2, both sensors, or sensor 1 with the
    /// hammer channel.
    /// </summary>
    public enum SignalSource
    {
        Sensor1,
        Sensor2,
        Sensor12,
        SensorHummer,

        /// <summary>
        /// Same value as Sensor1: the first channel of a recording.
        /// </summary>
        FirstSignal = Sensor1
    }
}
