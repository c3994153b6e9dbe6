/*
 * Wraps single bits of a device status value as named status properties. Every class passes a
 * one-bit mask to the BitFlagStatusEntry base constructor and re-exposes the inherited IsStatusSet
 * under the name its status interface expects, so callers depend on interfaces such as IBusyStatus
 * rather than on bit positions. The default mask can be replaced through the constructor argument.
 * No code in this file talks to the device; each property only reports what the base currently
 * holds.
 */
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    public class HasWriteErrorOccurredStatusBufferFlag : BitFlagStatusEntry, IHasWriteErrorOccurredStatus
    {
        /// <summary>
        /// The default mask 64 is 1 &lt;&lt; 6; a caller may pass any other single-bit mask for a
        /// device that places this flag elsewhere.
        /// </summary>
        public HasWriteErrorOccurredStatusBufferFlag(ulong bit = 64UL) : base(bit)
        {
        }

        public bool HasWriteErrorOccurred => IsStatusSet;
    }

    /// <exclude />
    public class HeaderChecksumInvalidStatusBufferFlag : BitFlagStatusEntry, IHeaderChecksumInvalidStatus
    {
        public HeaderChecksumInvalidStatusBufferFlag(ulong bit = 16UL) : base(bit)
        {
        }

        public bool IsInvalid => IsStatusSet;
    }

    /// <exclude />
    public class ImageBootableStatusBufferFlag : BitFlagStatusEntry, IImageBootableStatus
    {
        public ImageBootableStatusBufferFlag(ulong bit = 128UL) : base(bit)
        {
        }

        public bool IsImageBootable => IsStatusSet;
    }

    /// <exclude />
    public class IndicatorPlayingStatusBufferFlag : BitFlagStatusEntry, IIndicatorPlayingStatus
    {
        public IndicatorPlayingStatusBufferFlag(ulong bit = 2UL) : base(bit)
        {
        }

        public bool IsIndicatorPlaying => IsStatusSet;
    }

    /// <exclude />
    public class IsBusyStatusBufferFlag : BitFlagStatusEntry, IBusyStatus
    {
        public IsBusyStatusBufferFlag(ulong bit = 512UL) : base(bit)
        {
        }

        public bool IsBusy => IsStatusSet;
    }

    /// <exclude />
    public class MutedStatusBufferFlag : BitFlagStatusEntry, IMutedStatus
    {
        public MutedStatusBufferFlag(ulong bit = 2048UL) : base(bit)
        {
        }

        /// <summary>
        /// Wraps the synchronous flag in an already completed task, so awaiting it never waits on
        /// the device and returns the value held at call time.
        /// </summary>
        public Task<bool> IsMutedAsync()
        {
            return Task.FromResult(IsStatusSet);
        }
    }

    /// <exclude />
    public class NewReceiverIdAvailableStatusBufferFlag : BitFlagStatusEntry, INewReceiverIdAvailableStatus
    {
        /// <summary>
        /// 32768 is 1 &lt;&lt; 15, the highest of the default masks in this file.
        /// </summary>
        public NewReceiverIdAvailableStatusBufferFlag(ulong bit = 32768UL) : base(bit)
        {
        }

        public bool IsNewReceiverIdAvailable => IsStatusSet;
    }

    /// <exclude />
    public class NfmiEnabledStatusBufferFlag : BitFlagStatusEntry, INfmiEnabledStatus
    {
        public NfmiEnabledStatusBufferFlag(ulong bit = 512UL) : base(bit)
        {
        }

        public bool IsNfmiEnabled => IsStatusSet;
    }

    /// <exclude />
    public class RadioEnabledStatusBufferFlag : BitFlagStatusEntry, IRadioEnabledStatus
    {
        public RadioEnabledStatusBufferFlag(ulong bit = 8UL) : base(bit)
        {
        }

        public bool IsRadioEnabled => IsStatusSet;
    }

    /// <exclude />
    public class RealTimeDataActiveStatusBufferFlag : BitFlagStatusEntry, IRealTimeDataActiveStatus
    {
        /// <summary>
        /// 1 is 1 &lt;&lt; 0, the lowest bit.
        /// </summary>
        public RealTimeDataActiveStatusBufferFlag(ulong bit = 1UL) : base(bit)
        {
        }

        public bool IsRealTimeDataActive => IsStatusSet;
    }
}
