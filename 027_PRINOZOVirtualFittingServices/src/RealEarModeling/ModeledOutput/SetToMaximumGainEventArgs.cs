using System;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput
{
    /// <summary>
    /// Maximum gain detection events.
    /// </summary>
    public class SetToMaximumGainEventArgs : EventArgs
    {
        /// <summary>
        /// Callers set the public field after construction, so a new instance reports false until
        /// it is assigned.
        /// </summary>
        public SetToMaximumGainEventArgs()
        { }

        /// <summary>
        /// A mutable public field, so a handler can change it before later handlers read it.
        /// </summary>
        public bool IsSetToMaximumGain;
    }
}
