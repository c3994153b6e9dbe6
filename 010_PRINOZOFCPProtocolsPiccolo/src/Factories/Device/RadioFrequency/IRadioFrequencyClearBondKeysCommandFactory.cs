/*
 * Declares how to get a Piccolo command that takes no input and whose response is typed as
 * INullResponse. Its only method covers all bond keys at once.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.RadioFrequency;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.ClearBondKeysV1 instead.")]
    public interface IRadioFrequencyClearBondKeysCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// There is no overload that targets a single key. Every call builds the clear-all request.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommandToClearAllBondKeys();
    }
}
