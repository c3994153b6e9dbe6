/*
 * Holds the wireless programmer connection and, for BLE connections, a bond manager backed by a
 * SQLite store. Patient selection, patient updates, device bond updates and bond deletion all go
 * through that manager. Changing the connection clears device connections and disposes the old
 * bond manager and the old connection. For a BLE connection it then creates a new manager unless
 * an app setting disables it, loads bonds for the current patient, and raises the
 * connection-changed event. Every bond operation does nothing while no bond manager exists.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.TeldeLia.DataAccess;
using ProFit.Framework.Communications.BleBondManagement;
using ProFit.Framework.Communications.BleBondManagement.Data.SQLite;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.DiscoveryData;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Configuration;

namespace ProFit.Framework.Communications.ProgrammerModels
{
    public class WirelessProgrammerModel : ProgrammerModel, IWirelessProgrammerModel
    {
        /// <summary>
        /// Initial delay in the backoff loop when reconnecting a BLE aid to an active fitting in the event of a connection failure
        /// </summary>
        private const int FailedBleConnectionBackoffMillisecondsStart = 2000;
        /// <summary>
        /// Maximum delay in the backoff loop when reconnecting a BLE aid to an active fitting in the event of a connection failure
        /// </summary>
        private const int FailedBleConnectionBackoffMillisecondsMax = 16000;

        /// <summary>
        /// The company id contained in the BLE advertising manufacturer data
        /// </summary>
        public static readonly ushort ZenrovioAdvertisingDataCompanyId = ZenrovioBleUuids.ZenrovioManufacturerDataAdvertisementValue.GetUInt16(0, false);

        public IInstrumentConfigurationProvider InstrumentConfigurationProvider { get; }
        public IWirelessAidDiscoveryDataFactory WirelessDiscoveryDataFactory { get; }
        public IPatientDataProvider PatientDataProvider { get; }

        /// <summary>
        /// Null when the connection is not BLE, when the bond database is disabled, or when
        /// creating the manager failed.
        /// </summary>
        private BleBondManager _bleBondManager;
        #region Constructor(s)

        public WirelessProgrammerModel(IActiveProgrammer activeProgrammer, IDeviceModelFactory deviceModelFactory, IPatientDataProvider patientDataProvider,
            IInstrumentConfigurationProvider instrumentConfigurationProvider, IWirelessAidDiscoveryDataFactory wirelessAidDiscoveryDataFactory, IProFitConnectionFactory proFitConnectionFactory)
            : base(activeProgrammer, deviceModelFactory, proFitConnectionFactory)
        {
            InstrumentConfigurationProvider = instrumentConfigurationProvider;
            WirelessDiscoveryDataFactory = wirelessAidDiscoveryDataFactory;
            PatientDataProvider = patientDataProvider;
        }
        #endregion

        public override void SetProgrammerConnection(IProgrammerConnection programmerConnection)
        {
            var oldProgrammerConnection = ProgrammerConnection;

            // Will Re-Initialize all devices if we change our programmer connection.  This 
            // should rarely happen so there is no need to optimize the actions taken by this method.
            ProgrammerConnection = programmerConnection;

            if (programmerConnection != oldProgrammerConnection)
            {
                // Device connections and the bond manager are torn down before the old connection
                // is disposed.
                ClearDeviceConnections();

                _bleBondManager?.Dispose();
                _bleBondManager = null;

                if (oldProgrammerConnection != null)
                {
                    // The replaced connection is disposed here, so callers must not go on using it
                    // after passing in a new one.
                    oldProgrammerConnection.Dispose();
                }

                if (ProgrammerConnection is IBleProgrammerConnection connection)
                {
                    // GetValueOrDefault turns a missing setting into false, which leaves the bond
                    // database enabled.
                    if (!AppConfigSettings.GetAppSettingBool("DisableBondKeyDatabase").GetValueOrDefault())
                    {
                        try
                        {
                            _bleBondManager = new BleBondManager(connection, SQLiteBleBondDataProvider.Instance);
                            // Loads bonds for the patient that PatientDataProvider currently
                            // supplies, so a new connection starts with that patient's bonds.
                            SelectNewPatient(PatientDataProvider);
                        }
                        catch (Exception ex)
                        {
                            // If construction throws, _bleBondManager stays null. If loading bonds
                            // throws, the manager created above stays assigned. In both cases the
                            // connection change still finishes and raises its event.
                            _log.Warn(nameof(BleBondManager), $"Unexpected error initializing BLE bond manager for {ProgrammerConnection.ProgrammerType}.", ex);
                        }
                    }
                }

                // Raised only on a real change, after the bond manager setup has been attempted.
                FireProgrammerConnectionChangedEvent();
            }
        }

        public async Task DeleteAllStoredBondsForDeviceIdentityAsync(IBleDeviceIdentity deviceIdentity)
        {
            if (_bleBondManager != null)
            {
                // Without a bond manager the task completes without doing anything.
                // ConfigureAwait(false) avoids resuming on the captured context.
                await _bleBondManager.DeleteAllAidBondsAcrossProgrammersForDeviceAsync(deviceIdentity).ConfigureAwait(false);
            }
        }

        public void SelectNewPatient(IPatientDataProvider patientData)
        {
            _bleBondManager?.LoadBondsForPatient(patientData);
        }

        public void UpdatePatientInfo(IPatientDataProvider patientData)
        {
            _bleBondManager?.UpdatePatientInfo(patientData);
        }

        public void UpdateBondInfoForDevice(IDeviceModel deviceModel)
        {
            _bleBondManager?.UpdateBondInfoForDevice(deviceModel);
        }
    }
}
