using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Communications.Audiometer
{
    /// <summary>
    /// An event argument for the tone presentation event.
    /// </summary>
    public class TonePresentationEventArgs : EventArgs
    {
        /// <summary>
        /// Side of tone presentation.
        /// </summary>
        public readonly Side Side;

        /// <summary>
        /// Internal constructor, so only this assembly creates the base event args.
        /// </summary>
        internal TonePresentationEventArgs(Side side)
        {
            this.Side = side;
        }
    }

    /// <summary>
    /// An event argument for the single tone presentation event.
    /// </summary>
    public class SingleTonePresentationEventArgs : TonePresentationEventArgs
    {
        /// <summary>
        /// Frequency of the tone.
        /// </summary>
        public readonly int Frequency;
        /// <summary>
        /// Level of the tone in dB.
        /// </summary>
        public readonly double Level;

        /// <summary>
        /// Level is the value after unit conversion, so it is not always the level the caller
        /// passed in.
        /// </summary>
        public SingleTonePresentationEventArgs(Side side, int frequency, double level)
            : base(side)
        {
            this.Frequency = frequency;
            this.Level = level;
        }
    }
}
