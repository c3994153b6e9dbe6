/*
 * Wraps an already built hearing aid controller behind IHearingAidControllerProvider. The
 * constructor rejects null, and the property is excluded from data-contract serialization.
 */
using System.Runtime.Serialization;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.HearingAid;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// Provides an actual hearing aid controller
    /// </summary>
    public class HearingAidControllerProvider : IHearingAidControllerProvider
    {
        public HearingAidControllerProvider(IHearingAidController hac)
        {
            GetHearingAidController = hac.ThrowIfNull("hac");
        }
        [IgnoreDataMember]
        public IHearingAidController GetHearingAidController { get; }
    }
}
