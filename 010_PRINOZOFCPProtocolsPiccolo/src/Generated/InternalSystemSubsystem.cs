/*
 * Declares internal system commands for up time, memory reads, memory writes and reboot, each
 * pairing an awaited call with a command factory. An internal-only subsystem interface exposes
 * nine command properties, these four among them.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region command interfaces

    public interface IInternalSysGetUpTimeV1Command : IIsSupportedCommand
    {
        Task<uint> GetUpTimeAsync();

        IPiccoloCommand<uint> CreateCommand();
    }

    /// <summary>
    /// A memory read takes a target space, a ushort length and a uint address, in that order; the
    /// write below instead takes the address before the data.
    /// </summary>
    public interface IInternalSysReadMemoryV1Command : IIsSupportedCommand
    {
        Task<byte[]> ReadMemoryAsync(MemoryTargetIdsV1 spaceId, ushort length, uint address);

        IPiccoloCommand<byte[]> CreateCommand(MemoryTargetIdsV1 spaceId, ushort length, uint address);
    }

    /// <summary>
    /// A reboot takes both a boot type and a partition, in the awaited call and in the factory
    /// alike.
    /// </summary>
    public interface IInternalSysRebootV1Command : IIsSupportedCommand
    {
        Task RebootAsync(SysRebootV1BootType bootType, RebootPartitionsV1 partition);

        IPiccoloCommand<INullResponse> CreateCommand(SysRebootV1BootType bootType, RebootPartitionsV1 partition);
    }

    public interface IInternalSysWriteMemoryV1Command : IIsSupportedCommand
    {
        Task WriteMemoryAsync(MemoryTargetIdsV1 spaceId, uint address, IReadOnlyList<byte> data);

        IPiccoloCommand<INullResponse> CreateCommand(MemoryTargetIdsV1 spaceId, uint address, IReadOnlyList<byte> data);
    }

    #endregion

    /// <summary>
    /// Internal visibility keeps this aggregate inside the assembly, while the command interfaces
    /// themselves stay public.
    /// </summary>
    internal interface IInternalSystemSubsystem
    {
        IInternalSysCheckMemoryV1Command InternalCheckMemoryV1 { get; }
        IInternalSysCopyMemoryV1Command InternalCopyMemoryV1 { get; }
        IInternalSysEchoV1Command InternalEchoV1 { get; }
        IInternalSysEraseMemoryV1Command InternalEraseMemoryV1 { get; }
        IInternalSysGetTimestampV1Command InternalGetTimestampV1 { get; }
        IInternalSysGetUpTimeV1Command InternalGetUpTimeV1 { get; }
        IInternalSysReadMemoryV1Command InternalReadMemoryV1 { get; }
        IInternalSysRebootV1Command InternalRebootV1 { get; }
        IInternalSysWriteMemoryV1Command InternalWriteMemoryV1 { get; }
    }
}
