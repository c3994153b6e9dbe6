/*
 * Declares the environments data tracking can be set to, visible only inside this assembly.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace Zenrovio.Inspire.Framework.FittingLogicCore.Telriria
{
    internal enum TelririaDataTrackingEnvironment
    {
        /// <summary>
        /// Being the first member, Disabled is value zero, so an unset field of this type reads as
        /// Disabled.
        /// </summary>
        Disabled,
        Local,
        Staging,
        Production
    }
}
