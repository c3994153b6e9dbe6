using System;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications;

/// <summary>
/// Simulator version of <see cref="DeviceModel" /> providing device communications.
/// </summary>
public class SimulatorDeviceModel : DeviceModel
{
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="SimulatorDeviceModel"/> class.
    /// </summary>
    /// <param name="side">The side of the device model.</param>
    /// <param name="communicationsManager">The communications manager to use.</param>
    /// <param name="patientDataProvider">The patient data provider to use.</param>
    /// <param name="reconnectHearingAidPlan">The reconnect hearing aid plan.</param>
    /// <param name="deviceConnectionManagerFactory">The device connection manager factory.</param>
    /// <param name="getIsInFittingSession">A delegate for whether the communications manager is in an active fitting session.</param>
    public SimulatorDeviceModel(Side side, ICommunicationsManager communicationsManager,
                              IPatientDataProvider patientDataProvider, IReconnectHearingAidPlan reconnectHearingAidPlan, IDeviceConnectionManagerFactory deviceConnectionManagerFactory, Func<bool> getIsInFittingSession)
                            : base(side, communicationsManager, patientDataProvider, reconnectHearingAidPlan, deviceConnectionManagerFactory, getIsInFittingSession)
    {
    }   
    #endregion
}
