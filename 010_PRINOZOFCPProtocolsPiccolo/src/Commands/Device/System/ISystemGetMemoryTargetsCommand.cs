/*
 * Declares an obsolete async command that returns a list of MemoryIdentifier values, along with
 * the inherited command code and capability bit.
 */
using PRINOZO.Common.Parameters.MemoryModel;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetMemoryTargetsV1 instead.")]
    public interface ISystemGetMemoryTargetsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<IList<MemoryIdentifier>> GetSupportedMemoryTargetsAsync();
    }
}
