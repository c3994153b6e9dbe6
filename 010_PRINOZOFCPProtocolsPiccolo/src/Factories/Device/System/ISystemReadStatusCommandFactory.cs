using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    /* 
     * The purpose of the System Get Status (0x21F0) command is to
     * report device status related to the System Status Flag Set if
     * requested. The command shall be used as a polling operation.
     */
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetStatusV1 instead.")]
    public interface ISystemReadStatusCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Returns the status flag set. Per the note above, callers poll this repeatedly rather
        /// than waiting on events.
        /// </summary>
        IPiccoloCommand<SystemStatusFlags> CreateCommand();
    }
}
