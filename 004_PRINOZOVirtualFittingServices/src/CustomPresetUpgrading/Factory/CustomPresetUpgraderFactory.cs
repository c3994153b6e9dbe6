/*
 * Picks the upgrader class for a custom preset type: Standard gets a professional upgrader,
 * EdgeMode an edge mode upgrader, and Environmental an environment upgrader. All three receive the
 * live device metadata, logger and optional activity-based upgrade, and any other type throws
 * ArgumentOutOfRangeException.
 */
using System;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.VirtualFitting.Services.CustomPresetUpgrading.Implementation;
using PRINOZO.VirtualFitting.Services.StatelessEnvironments;

namespace PRINOZO.VirtualFitting.Services.CustomPresetUpgrading.Factory
{
	public class CustomPresetUpgraderFactory : ICustomPresetUpgraderFactory
	{
        /// <summary>
        /// Both trailing parameters default to null and are passed on unchanged to the upgrader.
        /// </summary>
        public ICustomPresetUpgrader GetUpgraderForCustomPresetType(CustomPresetType type, ILogicalFirmwareMetadata liveDeviceMetadata, ICategorizedLogger logger, RepositoryContainer repo, ZurichActivityBasedAdaptationPresetUpgrade preZurichUpgradeService = null, IStatelessEnvironmentsService statelessEnvironmentsService = null)
		{
			switch (type)
			{
				case CustomPresetType.Standard:
					{
						return new ProfessionalPresetUpgrader(liveDeviceMetadata, logger, preZurichUpgradeService);
					}
				case CustomPresetType.EdgeMode:
					{
						return new EdgeModePresetUpgrader(liveDeviceMetadata, logger, preZurichUpgradeService);
					}
				case CustomPresetType.Environmental:
					{
						// Only the environmental upgrader receives the repository container and
						// the stateless environments service.
						return new EnvironmentPresetUpgrader(liveDeviceMetadata, logger, repo, preZurichUpgradeService, statelessEnvironmentsService);
					}
				// Any value outside the three handled cases, including an undefined value cast to
				// the enum, ends here.
				default:
					{
						throw new ArgumentOutOfRangeException("type", "The value entered was null or invalid.");
					}
			}
		}
	}
}
