using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace ProFit.Framework.Communications.Interfaces;

/// <summary>
/// Receiver details from the advertisement; the nullable members are meaningful only while a
/// receiver is connected.
/// </summary>
public interface IDiscoveredReceiverData
{
    /// <summary>
    /// Does the AID have a cable connected right now?
    /// </summary>
    bool IsReceiverConnected { get; }

    /// <summary>
    /// If <see cref="IsReceiverConnected"/>, what ear does the RIC support?
    /// </summary>
    Side? ReceiverSide { get; }

    /// <summary>
    /// If <see cref="IsReceiverConnected"/>, what type of RIC is connected?
    /// </summary>
    RICReceiverType? ReceiverType { get; }

    /// <summary>
    /// If <see cref="IsReceiverConnected"/>, the receiver power level.
    /// </summary>
    ReceiverPowerLevel PowerLevel { get; }

    /// <summary>
    /// Reports whether the receiver data includes IFM.
    /// </summary>
    bool HasIfm { get; }
}
