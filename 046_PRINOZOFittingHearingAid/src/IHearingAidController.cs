using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.HearingAid
{
    /// <summary>
    /// One interface to manipulate a virtual or live hearing aid: its components, its pending
    /// parameter values and the commit of those values to the device.
    /// </summary>
    public interface IHearingAidController : IComponentContainer, IDisposable
    {
        /// <summary>
        /// Raised when a feature's state changed (serialized values were added to the pending set).
        /// </summary>
        event EventHandler FeatureStateChanged;

        /// <summary>
        /// The virtual part of this hearing aid; null for a controller recovering a failed firmware update.
        /// </summary>
        IVirtualHearingAid VirtualHearingAid { get; }

        /// <summary>
        /// The control of the physical device; null in a simulated fit.
        /// </summary>
        IFirmwareControl FirmwareControl { get; }

        /// <summary>
        /// True when a device is attached (<see cref="FirmwareControl"/> is set).
        /// </summary>
        bool IsLiveFitting { get; }

        /// <summary>
        /// True when the device's firmware update failed and it can only be recovered.
        /// </summary>
        bool FirmwareUpdateFailed { get; }

        /// <summary>
        /// A copy of the parameter values that still wait to be written to the device.
        /// </summary>
        ReadOnlyModeledInstrumentValues GetPendingParameterValues();

        /// <summary>
        /// Writes the pending parameter values to the device.
        /// </summary>
        Task CommitFeatureChangesAsync(bool refreshContexts, bool refreshDynamicContexts = false);
    }
}
