/*
 * Carries the settings for drawing a pile-hit graph: display toggles, filter switches and cutoffs,
 * velocity, sample rate, time bounds, layer visibility and markers. Most properties have private
 * setters and are filled through the nested fluent ParamsBuilder, which Builder() returns. A few
 * stay publicly settable, so other code can update them after the object is built. LengthOnAxis
 * turns a pair of sample indices into a distance using the stored velocity and sample rate.
 */
using System.Collections.Generic;
using Spectr.Misc;

namespace Spectr.Models
{
    public class PileHitGraphParams
    {
        /// <summary>
        /// Each setter writes straight into the one PileHitGraphParams created in the constructor
        /// and returns the builder itself. Calls can therefore be chained in any order, and a later
        /// call for the same setting overwrites an earlier one. Settings never called keep their
        /// defaults of false, zero or null.
        /// </summary>
        public class ParamsBuilder
        {
            private readonly PileHitGraphParams _params;

            public ParamsBuilder()
            {
                _params = new PileHitGraphParams();
            }

            /// <summary>
            /// Returns the same instance on every call rather than a new one, so builder calls made
            /// afterwards still change an object already handed out.
            /// </summary>
            public PileHitGraphParams MakeGraphParams()
            {
                return _params;
            }

            public ParamsBuilder SetSource(SignalSource value)
            {
                _params.Source = value;
                return this;
            }

            public ParamsBuilder IsHand(bool value)
            {
                _params.IsHand = value;
                return this;
            }

            public ParamsBuilder IsSpectr(bool value)
            {
                _params.IsSpectr = value;
                return this;
            }

            public ParamsBuilder IsSignal(bool value)
            {
                _params.IsSignal = value;
                return this;
            }

            public ParamsBuilder IsAverageMode(bool value)
            {
                // Sets the IsAverageSignal property, whose name differs from this builder
                // method's.
                _params.IsAverageSignal = value;
                return this;
            }

            public ParamsBuilder IsIntegrator(bool value)
            {
                _params.IsIntegrator = value;
                return this;
            }

            public ParamsBuilder IsInvert(bool value)
            {
                _params.IsInvert = value;
                return this;
            }

            public ParamsBuilder IsExpCoef(bool value)
            {
                _params.IsExpCoef = value;
                return this;
            }

            public ParamsBuilder IsFiltrLowpass(bool value)
            {
                _params.IsFiltrLowpass = value;
                return this;
            }

            public ParamsBuilder IsFiltrHipass(bool value)
            {
                _params.IsFiltrHipass = value;
                return this;
            }

            public ParamsBuilder IsExtendedSpectr(bool value)
            {
                _params.IsExtendedSpectr = value;
                return this;
            }

            public ParamsBuilder IsSpectrumLength(bool value)
            {
                _params.IsSpectrumLength = value;
                return this;
            }

            public ParamsBuilder IsTimeAxis(bool value)
            {
                _params.IsTimeAxis = value;
                return this;
            }

            /// <summary>
            /// Stores the caller's list itself, so later edits to that list show through
            /// LayerEnableList.
            /// </summary>
            public ParamsBuilder LayerEnableList(List<bool> value)
            {
                _params.LayerEnableList = value;
                return this;
            }

            public ParamsBuilder Velocity(int value)
            {
                _params.Velocity = value;
                return this;
            }

            public ParamsBuilder TrackBar(int value)
            {
                _params.TrackBar = value;
                return this;
            }

            public ParamsBuilder TdEnd(double value)
            {
                _params.TdEnd = value;
                return this;
            }

            public ParamsBuilder SampleRate(double value)
            {
                _params.SampleRate = value;
                return this;
            }

            public ParamsBuilder TdBegin(double value)
            {
                _params.TdBegin = value;
                return this;
            }

            public ParamsBuilder FiltrLowpassFreq(double value)
            {
                _params.FiltrLowpassFreq = value;
                return this;
            }

            public ParamsBuilder FiltrHipassFreq(double value)
            {
                _params.FiltrHipassFreq = value;
                return this;
            }

            public ParamsBuilder PileHitDir(string value)
            {
                _params.PileHitDir = value;
                return this;
            }
        }

        /// <summary>
        /// The nested ParamsBuilder can reach these private setters, and it is the only code here
        /// that assigns them.
        /// </summary>
        public bool IsHand { get; private set; }
        public bool IsSpectr { get; private set; }
        public bool IsSignal { get; private set; }
        public bool IsAverageSignal { get; private set; }
        public bool IsInvert { get; private set; }
        public bool IsIntegrator { get; set; }
        public SignalSource Source { get; set; }
        public int Velocity { get; private set; }
        public double SampleRate { get; private set; }
        public bool IsExpCoef { get; private set; }
        public int TrackBar { get; private set; }
        public double TdEnd { get; private set; }
        public double TdBegin { get; private set; }

        public bool IsFiltrLowpass { get; private set; }
        public bool IsFiltrHipass { get; private set; }
        public double FiltrLowpassFreq { get; private set; }
        public double FiltrHipassFreq { get; private set; }

        public bool IsExtendedSpectr { get; private set; }
        public bool IsSpectrumLength { get; private set; }
        public string PileHitDir { get; private set; }
        public bool IsTimeAxis   { get; private set; }
        /// <summary>
        /// MeasuredLength and the two final markers have no builder method and are set directly on
        /// the built object.
        /// </summary>
        public double MeasuredLength { get; set; }
        public double FinalMarker1 { get; set; }
        public double FinalMarker2 { get; set; }
        public List<bool> LayerEnableList { get; set; }
        /// <summary>
        /// Defaults to 24 and has no builder method, so it changes only by direct assignment.
        /// </summary>
        public ushort SignalBitsPerSample { get; set; } = 24;

        /// <summary>
        /// Delegates to MathUtils.CountToLength with this object's Velocity and SampleRate, which
        /// are zero unless the builder set them.
        /// </summary>
        public double LengthOnAxis(int startIndex, int targetIndex)
        {
            return Functions.MathUtils.CountToLength(startIndex, targetIndex, Velocity, SampleRate);
        }

        /// <summary>
        /// Starts a fresh builder, so each call yields an independent params object.
        /// </summary>
        public static ParamsBuilder Builder()
        {
            return new ParamsBuilder();
        }
    }
}
