using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.VirtualFitting.Features.CROS
{
    /// <summary>
    /// Provides extension methods for the <see cref="ICrosFeature"/> interface.
    /// </summary>
    public static class CrosFeatureExtensions
    {
        /// <summary>
        /// Gets the CROS device type from the virtual hearing aid.
        /// </summary>
        /// <param name="virtualHearingAid">The virtual hearing aid.</param>
        /// <returns>The specific CROS device type or <see cref="CrosDeviceType.None"/> if the hearing aid does not have CROS capabilities.</returns>
        public static CrosDeviceType GetCrosDeviceType(this IVirtualHearingAid virtualHearingAid)
        {
            virtualHearingAid.ThrowIfNull(nameof(virtualHearingAid));

            // GetComponent may yield null, and the overload below maps that to None rather than
            // throwing.
            return virtualHearingAid.GetComponent<ICrosFeature>().GetCrosDeviceType();
        }

        /// <summary>
        /// Gets the CROS device type from the CROS feature.
        /// </summary>
        /// <param name="crosFeature">The CROS feature to get the CROS device type for.</param>
        /// <returns>The specific CROS device type or <see cref="CrosDeviceType.None"/> if the hearing aid does not have CROS capabilities or the <paramref name="crosFeature"/> argument is <see langword="null"/>.</returns>
        public static CrosDeviceType GetCrosDeviceType(this ICrosFeature crosFeature)
        {
            // A null feature means the hearing aid has no CROS capability, so it reports None.
            if (crosFeature == null)
            {
                return CrosDeviceType.None;
            }

            return crosFeature.CrosDeviceType;
        }
    }
}
