/*
 * Factory contract pairing a command that yields a set of ints with GetSupportedMemories, which
 * takes a set of that same type and returns MemoryIdentifier values, so the command's result fits
 * straight in.
 */
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetMemoryTargetsV1 instead.")]
    public interface ISystemGetMemoryTargetsCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<ISet<int>> CreateCommand();
        IList<MemoryIdentifier> GetSupportedMemories(ISet<int> supportedMemorySpaceIds);
    }
}
