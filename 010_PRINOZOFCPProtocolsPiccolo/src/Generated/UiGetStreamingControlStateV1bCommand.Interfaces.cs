/*
 * Declares a query whose result is a base response holding a raw flags byte, source and stream
 * types, and the response bytes. Callers convert the base through ToDefaultResponse or
 * ToGetStreamingControlStateDeviceListResponse into one of two typed views, each with four
 * booleans and StreamTypesV2. The default view keeps SourceType, while the device-list view drops
 * it and adds DeviceListIndex.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetStreamingControlStateV1bCommand : IIsSupportedCommand
	{
		Task<IUiGetStreamingControlStateV1bBaseResponse> GetStreamingControlStateAsync();

		IPiccoloCommand<IUiGetStreamingControlStateV1bBaseResponse> CreateCommand();
	}

	public interface IUiGetStreamingControlStateV1bBaseResponse
	{
		byte Flags { get; }

		AccessoryStreamingSourceTypes SourceType { get; }

		StreamTypesV2 StreamType { get; }

		/// <summary>
		/// This is a property, and GetBytes is declared as well, so the base offers its bytes
		/// through two members.
		/// </summary>
		IReadOnlyList<byte> ResponseBytes { get; }

		IUiGetStreamingControlStateV1bDefaultResponse ToDefaultResponse();

		IUiGetStreamingControlStateV1bGetStreamingControlStateDeviceListResponse ToGetStreamingControlStateDeviceListResponse();

		IReadOnlyList<byte> GetBytes();
	}

	public interface IUiGetStreamingControlStateV1bDefaultResponse
	{
		bool TxPresent { get; }

		bool SilentStreamActive { get; }

		bool LeaLowBandwidthMode { get; }

		bool BroadcastDevice { get; }

		AccessoryStreamingSourceTypes SourceType { get; }

		StreamTypesV2 StreamType { get; }

		IReadOnlyList<byte> GetBytes();
	}

	/// <summary>
	/// Its field set differs from the default view only in having DeviceListIndex instead of
	/// SourceType.
	/// </summary>
	public interface IUiGetStreamingControlStateV1bGetStreamingControlStateDeviceListResponse
	{
		bool TxPresent { get; }

		bool SilentStreamActive { get; }

		bool LeaLowBandwidthMode { get; }

		bool BroadcastDevice { get; }

		StreamTypesV2 StreamType { get; }

		byte DeviceListIndex { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
