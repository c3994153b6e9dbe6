/*
 * A programmer model for wireless use that adds a discovery data factory, patient data and
 * instrument configuration providers, bond deletion and updating per device, and patient selection
 * and updates.
 */
namespace ProFit.Framework.Communications
{
    using System.Threading.Tasks;
    using PRINOZO.TeldeLia.DataAccess;
    using PRINOZO.FCP.Programmers.Connection.SecurityManager;
    using ProFit.Framework.Communications.DiscoveryData;

    public interface IWirelessProgrammerModel : IProgrammerModel
    {
        IWirelessAidDiscoveryDataFactory WirelessDiscoveryDataFactory { get; }
        IPatientDataProvider PatientDataProvider { get; }
        IInstrumentConfigurationProvider InstrumentConfigurationProvider { get; }
        /// <summary>
        /// The only asynchronous member here; it deletes every stored bond for one device identity.
        /// </summary>
        Task DeleteAllStoredBondsForDeviceIdentityAsync(IBleDeviceIdentity deviceIdentity);
        void UpdateBondInfoForDevice(IDeviceModel deviceModel);
        void SelectNewPatient(IPatientDataProvider patientData);
        void UpdatePatientInfo(IPatientDataProvider patientData);
    }
}
