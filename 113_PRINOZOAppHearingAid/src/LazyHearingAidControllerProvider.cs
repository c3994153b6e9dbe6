using System;
using System.Runtime.Serialization;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.HearingAid;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// Provides a hearing aid controller after the <see cref="Lazy{T}"/> instance evaluates the hearing aid controller.
    /// Used for undo/redo when the hearing aid controller is not yet known upon deserializing.
    /// </summary>
    public class LazyHearingAidControllerProvider : IHearingAidControllerProvider
    {
        /// <summary>
        /// The controller is evaluated on the first read of GetHearingAidController, not at
        /// construction. This lets the provider exist before the controller is known.
        /// </summary>
        private readonly Lazy<IHearingAidController> _lazyHAC;

        internal LazyHearingAidControllerProvider(Lazy<IHearingAidController> lazyHac)
        {
            _lazyHAC = lazyHac;
        }

        /// <summary>
        /// Ignored for data contract serialization, so serializing the provider does not force the
        /// lazy value to be created.
        /// </summary>
        [IgnoreDataMember]
        public IHearingAidController GetHearingAidController => _lazyHAC.Value;
    }
}
