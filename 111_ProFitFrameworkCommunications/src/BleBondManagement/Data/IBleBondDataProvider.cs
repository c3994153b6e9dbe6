/*
 * Stores BLE bond records that tie a patient ID, a programmer identity and an aid identity
 * together. Each write call returns a bool for success.
 */
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace ProFit.Framework.Communications.BleBondManagement.Data;

public interface IBleBondDataProvider
{
    bool UpdatePatientId(long oldPatientId, long newPatientId);

    bool InsertOrUpdateProgrammer(IBleDeviceIdentity programmerIdentity);

    IEnumerable<IBleDeviceIdentity> GetBonds(long patientId, IBleDeviceIdentity programmerIdentity);

    bool InsertBond(long patientId, IBleDeviceIdentity programmerIdentity, IBleDeviceIdentity aidIdentity, string aidSerialNumber);

    bool UpdateBonds(IBleDeviceIdentity programmerIdentity, IBleDeviceIdentity aidIdentity);

    bool DeleteBonds(IBleDeviceIdentity programmerIdentity, IBleDeviceIdentity aidIdentity);

    /// <summary>
    /// Unlike DeleteBonds, this takes no programmer identity, so no programmer narrows the removal.
    /// </summary>
    bool DeleteAllAidBondsAcrossProgrammersForDevice(IBleDeviceIdentity aidIdentity);
}
