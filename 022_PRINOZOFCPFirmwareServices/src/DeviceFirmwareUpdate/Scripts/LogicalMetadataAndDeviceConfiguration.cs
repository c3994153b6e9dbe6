using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
	/// <summary>
	/// MIP scripts flipped in R7 to where metadata is no longer embedded within the MIP file. However,
	/// metadata is still needed during execution of the migration translators and custom process tasks,
	/// so initialize and add the needed data to the execution environment during init task execution.
	/// </summary>
	public class LogicalMetadataAndDeviceConfiguration
	{
		/// <summary>
		/// These values are filled in by the init task, not read from the MIP file.
		/// </summary>
		public ILogicalParameterDefinitionAndInstantiation LogicalParameterMetadata { get; set; }

		public FirmwareConfigurationVersion FirmwareConfiguration { get; set; }

		public IHearingAidConfigurationKey HearingAidConfiguration { get; set; }

		public FirmwareVersion FirmwareVersion { get; set; }
	}
}
