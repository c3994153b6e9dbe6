/*
 * Meco soundpoint contract: gives a preset's response points, from the preset index alone or from
 * given gain values, and starts a session over chosen points, with a virtual hearing-aid factory
 * that may be left null.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.HearingAid.Factory;

namespace PRINOZO.Fitting.Services.Soundpoint
{
    public interface IMecoSoundpointService : IFittingService
    {
        IEnumerable<IResponsePoint> GetResponsePoints(int presetIndex);

        IEnumerable<IResponsePoint> GetResponsePoints(DigitalInstrumentValues presetGainValues, int presetIndex);

        ISoundpointSession StartSoundpointSession(int presetIndex,
            IEnumerable<IResponsePoint> responsePoints,
            IVirtualHearingAidFactory virtualHearingAidFactory = null);
    }
}
