/*
 * Holds no state or behaviour; the model has only a parameterless constructor.
 */
using PRINOZO.VirtualFitting.Features;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using PRINOZO.VirtualFitting.HearingAid;

namespace ProFit.Application.MVC
{
    public sealed class CommunicationsModel
    {
        public CommunicationsModel()
        {
        }
	}
}
