/*
 * Declares the RF subsystem commands. Each command interface pairs an async method with a
 * CreateCommand method taking the same parameters, and the type argument of the IPiccoloCommand it
 * builds matches the async result, with INullResponse used where the async method returns a plain
 * Task. Several commands come in numbered variants (V1, V1a, V1b, V1c, V2, V2a) whose responses
 * add or regroup fields. The client-UID, track and broadcast-device queries return a base response
 * that can be turned into one of several typed views.
 */
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IRfClearBleFaultLogV1Command : IIsSupportedCommand
    {
        Task ClearBleFaultLogAsync();
        IPiccoloCommand<INullResponse> CreateCommand();
    }

    public interface IRfClearBondKeysV1Command : IIsSupportedCommand
    {
        Task ClearBondKeysAsync();
        IPiccoloCommand<INullResponse> CreateCommand();
    }

    public interface IRfCreateAuracastSyncV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// The first four parameters have the same types as Sid, AddressType, Address and
        /// BroadcastId on IRfAuracastSourceFoundV1Notification, and language is a String like the
        /// BroadcastLanguage of the Auracast status types; the result is a DevReturnCodes value
        /// rather than a typed response.
        /// </summary>
        Task<DevReturnCodes> CreateAuracastSyncAsync(Byte sid, AuracastAddressTypes addressType, IReadOnlyList<Byte> address, IReadOnlyList<Byte> broadcastId, String language, String broadcastCode);
        IPiccoloCommand<DevReturnCodes> CreateCommand(Byte sid, AuracastAddressTypes addressType, IReadOnlyList<Byte> address, IReadOnlyList<Byte> broadcastId, String language, String broadcastCode);
    }

    public interface IRfDeleteAccessoryV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Unlike the bonded-device and broadcast-device deletes below, this one yields no return
        /// code, since its command is typed with INullResponse.
        /// </summary>
        Task DeleteAccessoryAsync(Byte index);
        IPiccoloCommand<INullResponse> CreateCommand(Byte index);
    }

    public interface IRfDeleteBondedDeviceV1Command : IIsSupportedCommand
    {
        Task<DevReturnCodes> DeleteBondedDeviceAsync(Byte index);
        IPiccoloCommand<DevReturnCodes> CreateCommand(Byte index);
    }

    public interface IRfDeleteBroadcastDeviceV1Command : IIsSupportedCommand
    {
        Task<DevReturnCodes> DeleteBroadcastDeviceAsync(Byte index);
        IPiccoloCommand<DevReturnCodes> CreateCommand(Byte index);
    }

    public interface IRfDeleteDeviceByUidV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// uid is a UInt32, the same type as Id in the client-device UID responses below.
        /// </summary>
        Task<DevReturnCodes> DeleteDeviceByUidAsync(UInt32 uid);
        IPiccoloCommand<DevReturnCodes> CreateCommand(UInt32 uid);
    }

    public interface IRfExtendPairableModeV1Command : IIsSupportedCommand
    {
        Task ExtendPairableModeAsync();
        IPiccoloCommand<INullResponse> CreateCommand();
    }

    public interface IRfGetAuracastStatusV1Command : IIsSupportedCommand
    {
        Task<IRfGetAuracastStatusV1Response> GetAuracastStatusAsync();
        IPiccoloCommand<IRfGetAuracastStatusV1Response> CreateCommand();
    }

    public interface IRfGetAuracastStatusV1Response
    {
        AuracastStatuses Status { get; }
        String BroadcastLanguage { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    /// <summary>
    /// Holds the common part of the reply: ReturnCode, Index and the raw ResponseBytes. The Default
    /// view adds the decoded broadcast-source fields, the Invalid view keeps only ReturnCode and
    /// Index, and the NotReady view keeps only Index. The interface does not state which view
    /// applies to a given ReturnCode.
    /// </summary>
    public interface IRfGetBroadcastDeviceByIndexV1BaseResponse
    {
        DevReturnCodes ReturnCode { get; }
        Byte Index { get; }
        IReadOnlyList<Byte> ResponseBytes { get; }

        IRfGetBroadcastDeviceByIndexV1DefaultResponse ToDefaultResponse();
        IRfGetBroadcastDeviceByIndexV1InvalidResponse ToInvalidResponse();
        IRfGetBroadcastDeviceByIndexV1NotReadyResponse ToNotReadyResponse();
        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfGetBroadcastDeviceByIndexV1Command : IIsSupportedCommand
    {
        Task<IRfGetBroadcastDeviceByIndexV1BaseResponse> GetBroadcastDeviceByIndexAsync(Byte index);
        IPiccoloCommand<IRfGetBroadcastDeviceByIndexV1BaseResponse> CreateCommand(Byte index);
    }

    /// <summary>
    /// Shares Sid, AddressType, Address, BroadcastId and the encryption and quality flags with
    /// IRfAuracastSourceFoundV1Notification, and adds IsValid, BroadcastCode and BroadcastName.
    /// </summary>
    public interface IRfGetBroadcastDeviceByIndexV1DefaultResponse
    {
        DevReturnCodes ReturnCode { get; }
        Byte Index { get; }
        Boolean IsValid { get; }
        Boolean IsEncrypted { get; }
        Boolean HasStandardQuality { get; }
        Boolean HasHighQuality { get; }
        Byte Sid { get; }
        AuracastAddressTypes AddressType { get; }
        IReadOnlyList<Byte> Address { get; }
        IReadOnlyList<Byte> BroadcastId { get; }
        String BroadcastCode { get; }
        String BroadcastName { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfGetBroadcastDeviceByIndexV1InvalidResponse
    {
        DevReturnCodes ReturnCode { get; }
        Byte Index { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfGetBroadcastDeviceByIndexV1NotReadyResponse
    {
        Byte Index { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfGetCapabilitiesV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Returns an ISet&lt;int&gt;, the same set type IPiccoloCommandCapabilities uses for
        /// RfCapabilities.
        /// </summary>
        Task<ISet<int>> GetCapabilitiesAsync();
        IPiccoloCommand<ISet<int>> CreateCommand();
    }

    /// <summary>
    /// Offers Default, Failed and Success views. Default and Success both carry Id, but only
    /// Default also carries ReturnCode; the Failed view carries nothing beyond its bytes.
    /// </summary>
    public interface IRfGetClientDeviceUidV1BaseResponse
    {
        DevReturnCodes ReturnCode { get; }
        IReadOnlyList<Byte> ResponseBytes { get; }

        IRfGetClientDeviceUidV1DefaultResponse ToDefaultResponse();
        IRfGetClientDeviceUidV1FailedResponse ToFailedResponse();
        IRfGetClientDeviceUidV1SuccessResponse ToSuccessResponse();
        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfGetClientDeviceUidV1Command : IIsSupportedCommand
    {
        Task<IRfGetClientDeviceUidV1BaseResponse> GetClientDeviceUidAsync();
        IPiccoloCommand<IRfGetClientDeviceUidV1BaseResponse> CreateCommand();
    }

    public interface IRfGetClientDeviceUidV1DefaultResponse
    {
        DevReturnCodes ReturnCode { get; }
        UInt32 Id { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfGetClientDeviceUidV1FailedResponse
    {
        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfGetClientDeviceUidV1SuccessResponse
    {
        UInt32 Id { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfGetControlFlagsV1Command : IIsSupportedCommand
    {
        Task<IRfGetControlFlagsV1Response> GetControlFlagsAsync();
        IPiccoloCommand<IRfGetControlFlagsV1Response> CreateCommand();
    }

    /// <summary>
    /// V1 reports the inhibit state as two separate Booleans, InhibitWireless and
    /// InhibitScatternet.
    /// </summary>
    public interface IRfGetControlFlagsV1Response
    {
        Boolean InhibitWireless { get; }
        Boolean InhibitScatternet { get; }
        Boolean ForceReset { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfGetControlFlagsV2Command : IIsSupportedCommand
    {
        Task<IRfGetControlFlagsV2Response> GetControlFlagsAsync();
        IPiccoloCommand<IRfGetControlFlagsV2Response> CreateCommand();
    }

    /// <summary>
    /// V2 reports inhibit as a single Byte in place of the V1 Booleans, and this interface does not
    /// give the layout of that byte; ForceReset stays a Boolean.
    /// </summary>
    public interface IRfGetControlFlagsV2Response
    {
        Byte Inhibit { get; }
        Boolean ForceReset { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfGetControlFlagsV2aCommand : IIsSupportedCommand
    {
        Task<IRfGetControlFlagsV2aResponse> GetControlFlagsAsync();
        IPiccoloCommand<IRfGetControlFlagsV2aResponse> CreateCommand();
    }

    /// <summary>
    /// V2a carries only InhibitLeAudioBroadcast and ForceReset, with no wireless or scatternet
    /// inhibit flags.
    /// </summary>
    public interface IRfGetControlFlagsV2aResponse
    {
        Boolean InhibitLeAudioBroadcast { get; }
        Boolean ForceReset { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfGetStatusV1Command : IIsSupportedCommand
    {
        Task<IRfGetStatusV1Response> GetStatusAsync();
        IPiccoloCommand<IRfGetStatusV1Response> CreateCommand();
    }

    /// <summary>
    /// The four status versions grow by one Boolean each: V1a adds BondableMode, V1b adds
    /// BleE2eConnected and V1c adds RadioDebugImage, keeping every earlier field in the same order.
    /// </summary>
    public interface IRfGetStatusV1Response
    {
        Boolean Ready { get; }
        Boolean ActiveImageType { get; }
        Boolean HighSpeedMode { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfGetStatusV1aCommand : IIsSupportedCommand
    {
        Task<IRfGetStatusV1aResponse> GetStatusAsync();
        IPiccoloCommand<IRfGetStatusV1aResponse> CreateCommand();
    }

    public interface IRfGetStatusV1aResponse
    {
        Boolean Ready { get; }
        Boolean ActiveImageType { get; }
        Boolean HighSpeedMode { get; }
        Boolean BondableMode { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfGetStatusV1bCommand : IIsSupportedCommand
    {
        Task<IRfGetStatusV1bResponse> GetStatusAsync();
        IPiccoloCommand<IRfGetStatusV1bResponse> CreateCommand();
    }

    public interface IRfGetStatusV1bResponse
    {
        Boolean Ready { get; }
        Boolean ActiveImageType { get; }
        Boolean HighSpeedMode { get; }
        Boolean BondableMode { get; }
        Boolean BleE2eConnected { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfGetStatusV1cCommand : IIsSupportedCommand
    {
        Task<IRfGetStatusV1cResponse> GetStatusAsync();
        IPiccoloCommand<IRfGetStatusV1cResponse> CreateCommand();
    }

    public interface IRfGetStatusV1cResponse
    {
        Boolean Ready { get; }
        Boolean ActiveImageType { get; }
        Boolean HighSpeedMode { get; }
        Boolean BondableMode { get; }
        Boolean BleE2eConnected { get; }
        Boolean RadioDebugImage { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfInjectMessageV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Takes a Boolean, a one-byte code and a byte payload, and yields no reply data, since its
        /// command is typed with INullResponse.
        /// </summary>
        Task InjectMessageAsync(Boolean toRf, Byte code, IReadOnlyList<Byte> payload);
        IPiccoloCommand<INullResponse> CreateCommand(Boolean toRf, Byte code, IReadOnlyList<Byte> payload);
    }

    public interface IRfNoOpV1Command : IIsSupportedCommand
    {
        Task NoOpAsync();
        IPiccoloCommand<INullResponse> CreateCommand();
    }

    public interface IRfPhy2MbpsEnableV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// The enable argument is a Byte, not a Boolean, and this signature does not fix which
        /// values are accepted.
        /// </summary>
        Task Phy2MbpsEnableAsync(Byte enable);
        IPiccoloCommand<INullResponse> CreateCommand(Byte enable);
    }

    public interface IRfReadIsoStatsLogV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// connectionIndex is a Byte, so only indices 0 to 255 can be addressed;
        /// ResetIsoStatsLogAsync takes the same parameter.
        /// </summary>
        Task<IRfReadIsoStatsLogV1Response> ReadIsoStatsLogAsync(Byte connectionIndex);
        IPiccoloCommand<IRfReadIsoStatsLogV1Response> CreateCommand(Byte connectionIndex);
    }

    /// <summary>
    /// Counter widths differ: event and error totals are UInt32, while the RSSI counters and both
    /// histograms' buckets are UInt16. This interface does not fix the histogram lengths.
    /// </summary>
    public interface IRfReadIsoStatsLogV1Response
    {
        DevReturnCodes ReturnCode { get; }
        UInt16 ConnectionHandle { get; }
        RfStatsIsoConnectionTypes ConnectionType { get; }
        UInt32 EventCount { get; }
        UInt32 TxErrorCount { get; }
        UInt32 RxErrorCount { get; }
        UInt16 RssiVeryHighCount { get; }
        UInt16 RssiVeryLowCount { get; }
        UInt16 RssiInvalidCount { get; }
        IReadOnlyList<UInt16> RssiHistogram { get; }
        IReadOnlyList<UInt16> ChannelHistogram { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfReadMacAddressV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Yields the address as a raw byte array, and the command type uses the same byte[]
        /// result.
        /// </summary>
        Task<Byte[]> ReadMacAddressAsync(RfMacAddressTypesV1 type);
        IPiccoloCommand<byte[]> CreateCommand(RfMacAddressTypesV1 type);
    }

    public interface IRfResetIsoStatsLogV1Command : IIsSupportedCommand
    {
        Task<DevReturnCodes> ResetIsoStatsLogAsync(Byte connectionIndex);
        IPiccoloCommand<DevReturnCodes> CreateCommand(Byte connectionIndex);
    }

    public interface IRfRetrieveTestStatsV2Command : IIsSupportedCommand
    {
        Task RetrieveTestStatsAsync();
        IPiccoloCommand<INullResponse> CreateCommand();
    }

    /// <summary>
    /// Mirrors IRfGetClientDeviceUidV1BaseResponse field for field, down to its three views, yet
    /// SetClientDeviceToTrackAsync takes no argument, so the call itself names no device.
    /// </summary>
    public interface IRfSetClientDeviceToTrackV1BaseResponse
    {
        DevReturnCodes ReturnCode { get; }
        IReadOnlyList<Byte> ResponseBytes { get; }

        IRfSetClientDeviceToTrackV1DefaultResponse ToDefaultResponse();
        IRfSetClientDeviceToTrackV1FailedResponse ToFailedResponse();
        IRfSetClientDeviceToTrackV1SuccessResponse ToSuccessResponse();
        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfSetClientDeviceToTrackV1Command : IIsSupportedCommand
    {
        Task<IRfSetClientDeviceToTrackV1BaseResponse> SetClientDeviceToTrackAsync();
        IPiccoloCommand<IRfSetClientDeviceToTrackV1BaseResponse> CreateCommand();
    }

    public interface IRfSetClientDeviceToTrackV1DefaultResponse
    {
        DevReturnCodes ReturnCode { get; }
        UInt32 Id { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfSetClientDeviceToTrackV1FailedResponse
    {
        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfSetClientDeviceToTrackV1SuccessResponse
    {
        UInt32 Id { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfSetControlFlagsV1Command : IIsSupportedCommand
    {
        Task SetControlFlagsAsync(Boolean setBitsToOne, RfSetControlFlagsV1ControlFlags controlFlags);
        IPiccoloCommand<INullResponse> CreateCommand(Boolean setBitsToOne, RfSetControlFlagsV1ControlFlags controlFlags);
    }

    public interface IRfSetControlFlagsV2Command : IIsSupportedCommand
    {
        /// <summary>
        /// Both setters take setBitsToOne first; V2 adds an inhibit Byte of the same type as
        /// Inhibit in IRfGetControlFlagsV2Response and uses its own flags type.
        /// </summary>
        Task SetControlFlagsAsync(Boolean setBitsToOne, Byte inhibit, RfSetControlFlagsV2ControlFlags controlFlags);
        IPiccoloCommand<INullResponse> CreateCommand(Boolean setBitsToOne, Byte inhibit, RfSetControlFlagsV2ControlFlags controlFlags);
    }
}
