/*
 * Declares a query whose two forms both yield IUiGetMemoryControlStateV1Response. That response
 * exposes five booleans, an index byte, a bitmap byte and read-only bytes, and derives from
 * IPiccoloSubResponse.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetMemoryControlStateV1Command : IIsSupportedCommand
	{
		Task<IUiGetMemoryControlStateV1Response> GetMemoryControlStateAsync();

		IPiccoloCommand<IUiGetMemoryControlStateV1Response> CreateCommand();
	}

	public interface IUiGetMemoryControlStateV1Response : IPiccoloSubResponse
	{
		/// <summary>
		/// Declared here in addition to the state fields. Only this response and the other
		/// IPiccoloSubResponse-derived responses in this document carry a Length byte.
		/// </summary>
		byte Length { get; }

		bool E2eAtrActive { get; }

		bool AtrActive { get; }

		bool AutoSwitchActive { get; }

		bool DnnSeActive { get; }

		bool DemoActive { get; }

		byte Index { get; }

		byte TinnitusEnableBitmap { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
