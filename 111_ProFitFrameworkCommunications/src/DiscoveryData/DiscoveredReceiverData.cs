/*
 * Immutable value holding receiver state decoded from an advertisement, with value equality so
 * that two decodes can be compared.
 */
namespace ProFit.Framework.Communications.DiscoveryData
{
    using System;
    using System.Collections.Generic;
    using PRINOZO.Common.ComponentFramework.Data; /* Side */
    using PRINOZO.TeldeLia.ComponentFramework.Data;
    using PRINOZO.TeldeLia.Definition.ProductStructures; /* ReceiverPowerLevel */
    using ProFit.Framework.Communications.Interfaces;

    public class DiscoveredReceiverData : IDiscoveredReceiverData, IEquatable<DiscoveredReceiverData>
    {
        /// <summary>
        /// A null power level is replaced by Disconnected, so PowerLevel is never null.
        /// </summary>
        public DiscoveredReceiverData(bool receiverConnected, Side? receiverSide = null, RICReceiverType? receiverType = null, ReceiverPowerLevel powerLevel = null, bool hasIfm = false)
        {
            this.IsReceiverConnected = receiverConnected;
            this.ReceiverSide = receiverSide;
            this.ReceiverType = receiverType;
            this.PowerLevel = powerLevel ?? ReceiverPowerLevel.Disconnected;
            this.HasIfm = hasIfm;
        }

        public bool IsReceiverConnected { get; }
        public Side? ReceiverSide { get; }
        public RICReceiverType? ReceiverType { get; }
        public ReceiverPowerLevel PowerLevel { get; }
        public bool HasIfm { get; }

        public override bool Equals(object obj) => this.Equals(obj as DiscoveredReceiverData);

        /// <summary>
        /// Equality covers connection state, side, type and power level. HasIfm is not compared,
        /// and a null argument gives false.
        /// </summary>
        public bool Equals(DiscoveredReceiverData other) =>
            other is { } && this.IsReceiverConnected == other.IsReceiverConnected && this.ReceiverSide == other.ReceiverSide && this.ReceiverType == other.ReceiverType && EqualityComparer<ReceiverPowerLevel>.Default.Equals(this.PowerLevel, other.PowerLevel);

        /// <summary>
        /// Hashes the same four fields that Equals compares, so equal instances produce equal
        /// hashes.
        /// </summary>
        public override int GetHashCode() =>
            (((unchecked(-250435210 * -1521134295) + this.IsReceiverConnected.GetHashCode()) * -1521134295 + this.ReceiverSide.GetHashCode()) * -1521134295 + this.ReceiverType.GetHashCode()) * -1521134295 + EqualityComparer<ReceiverPowerLevel>.Default.GetHashCode(this.PowerLevel);

        public override string ToString() => $"Receiver Connected: {this.IsReceiverConnected}, Receiver Side: {this.ReceiverSide}, Receiver Type: {this.ReceiverType}, Receiver Power: {this.PowerLevel}";
    }
}
