using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;

namespace PRINOZO.VirtualFitting.HearingAid
{
    /// <summary>
    /// The virtual hearing aid: the container of a hearing aid's features and services, with its configuration,
    /// electroacoustic model and parameter serialization.
    /// </summary>
    public interface IVirtualHearingAid : IComponentContainer, ICanAddDynamicComponents
    {
        /// <summary>Raised when a transaction begun by a matrix change is disposed.</summary>
        event EventHandler<EventArgs> HearingAidConfigurationChangeComplete;

        IElectroAcousticModel ElectroAcousticModel { get; }
        ISerializationOrchestrator SerializationOrchestrator { get; }
        IHearingAidConfiguration HearingAidConfiguration { get; }
        IPresetConfiguration PresetConfiguration { get; }
        IChannelConfiguration ChannelConfiguration { get; }
        FirmwareConfigurationVersion FirmwareConfigurationVersion { get; }
        ILogicalParameterInterfaceVersion LogicalParameterInterfaceVersion { get; }
        int ManufacturingVariationPackageId { get; }
        VirtualHearingAidCreationData VirtualHearingAidCreationData { get; }

        void SetPatientData(IPatientData patientData);
        void SetTargetPreferences(ITargetPreferences targetPreferences);
        void SetManufacturingVariationPackageId(int manufacturingVariationPackageId);
    }
}
