/*
 * Declares a query whose result holds five booleans, an AuracastBroadcastStates value, a
 * StreamTypesV2 value and a device list index byte. Both the async getter and CreateCommand return
 * that same response type.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetStreaming2ControlStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetStreaming2ControlStateV1Response> GetStreaming2ControlStateAsync();

		IPiccoloCommand<IUiGetStreaming2ControlStateV1Response> CreateCommand();
	}

	/// <summary>
	/// Unlike the V1 and V1a streaming responses, this one has no SourceType but adds broadcast
	/// fields and DeviceListIndex.
	/// </summary>
	public interface IUiGetStreaming2ControlStateV1Response
	{
		bool TxPresent { get; }

		bool SilentStreamActive { get; }

		bool LeaLowBandwidthMode { get; }

		bool BroadcastDevice { get; }

		bool BisSyncSuspended { get; }

		AuracastBroadcastStates BroadcastState { get; }

		StreamTypesV2 StreamType { get; }

		byte DeviceListIndex { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
