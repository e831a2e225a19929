/*
 * Converts axis values between a time scale and a length scale using a velocity, and for nonzero
 * velocity the two private helpers undo each other. ConvertToCurrentScale always applies one
 * conversion, chosen by the view model's flag. The other two public methods return the value
 * unchanged when the length scale is off.
 */
using Spectr.Functions;
using Spectr.ViewModels;

namespace Spectr.Models
{
    public static class AxisScaleConvertor
    {
        public static double ConvertToCurrentScale(MainViewModel model, double source)
        {
            return model.IsLengthScale
                ? ToLengthScale(source, model.Velocity)
                : ToTimeScale(source, model.Velocity);
        }

        public static double TimeScaleToCurrent(double source, bool isLengthScale, double velocity)
        {
            return !isLengthScale
                ? source
                : ToLengthScale(source, velocity);
        }

        public static double CurrentToTimeScale(double source, bool isLengthScale, double velocity)
        {
            return !isLengthScale
                ? source
                : ToTimeScale(source, velocity);
        }

        private static double ToLengthScale(double source, double velocity)
        {
            // For example, velocity 4000 and source 1000 give 4000 * 1000 / 2e6 = 2, and
            // ToTimeScale maps 2 back to 1000.
            return velocity * source / 2e6;
        }

        private static double ToTimeScale(double source, double velocity)
        {
            return 2e6 * source / velocity;
        }
    }
}
