namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    using System.Collections.Generic;

    /// <summary>
    /// The chip's status as its debug port reports it, two bytes of which the first holds the flags read here:
    /// bit 0 processing core running, bit 1 software breakpoint enabled, bit 2 software breakpoint hit, bit 3 memory
    /// access allowed (bit 5 is the programmer's I2C error flag, see HiProDeviceConnection).
    /// </summary>
    public class EzairoStatus
    {
        private const byte DspRunningMask = 1 << 0;

        private const byte SoftwareBreakpointEnabledMask = 1 << 1;

        private const byte SoftwareBreakpointHitMask = 1 << 2;

        private const byte MemoryAccessAllowedMask = 1 << 3;

        private readonly byte _flags;

        public EzairoStatus(IReadOnlyList<byte> statusBytes)
        {
            this._flags = statusBytes.Count > 0 ? statusBytes[0] : (byte)0;
        }

        public bool IsDspRunning => (this._flags & DspRunningMask) != 0;

        public bool IsSoftwareBreakpointEnabled => (this._flags & SoftwareBreakpointEnabledMask) != 0;

        public bool IsSoftwareBreakpointHit => (this._flags & SoftwareBreakpointHitMask) != 0;

        public bool IsMemoryAccessAllowed => (this._flags & MemoryAccessAllowedMask) != 0;
    }
}
