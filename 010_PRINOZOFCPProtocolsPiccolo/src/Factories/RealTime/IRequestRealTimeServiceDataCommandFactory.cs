using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.RealTime
{
    /// <summary>
    /// Defines a way to build <see cref="IPiccoloCommand"/> objects for <see cref="PiccoloRequestID.PiccoloRequestRealTimeServiceData"/> attributes.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.RealTime.RequestDataV1 instead.")]
    public interface IRequestRealTimeServiceDataCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Creates the command.
        /// </summary>
        IPiccoloCommand CreateCommand();
    }
}
