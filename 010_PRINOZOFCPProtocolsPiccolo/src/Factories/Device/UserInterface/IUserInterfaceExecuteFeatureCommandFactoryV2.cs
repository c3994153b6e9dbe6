/*
 * Declares a factory contract for a command built from a feature id, a feature argument and
 * control flags, yielding an int, plus the byte-sized flags enum it uses.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.ExecFeatureV2 instead.")]
    public interface IUserInterfaceExecuteFeatureCommandFactoryV2 : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<int> CreateCommand(int featureId, int featureArgument, UserInterfaceExecuteFeatureControlFlags controlFlags);
    }

    [Flags]
    public enum UserInterfaceExecuteFeatureControlFlags : byte
    {
        None = 0,
        /// <summary>
        /// Each member is one bit from 0 to 5; for example InhibitLocal | InhibitGatt is 0x0A.
        /// </summary>
        InhibitIndicator = 1 << 0,
        InhibitLocal = 1 << 1,
        InhibitEarToEar = 1 << 2,
        InhibitGatt = 1 << 3,
        InhibitDefaultVolume = 1 << 4,
        ForceDefaultVolume = 1 << 5
    }
}
