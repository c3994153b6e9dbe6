/*
 * Holds one side's receiver data as an immutable record: each property is required and init-only,
 * so every creation must set all of them, and two instances compare equal by value.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore.Managers
{
    public record ResistiveIDReceiver
    {
        public required Side Side { get; init; }
        public required Matrix Matrix { get; init; } = new Matrix();
        public required RicReceiverType ReceiverType { get; init; }
        /// <summary>
        /// Required only forces the initializer to name this property; null is still an allowed
        /// value.
        /// </summary>
        public required int? RicCableSize { get; init; }
        public required Spectrum ReceiverSensitivity { get; init; }
        public required Spectrum InwardFacingMicrophoneSensitivity { get; init; }
    }
}
