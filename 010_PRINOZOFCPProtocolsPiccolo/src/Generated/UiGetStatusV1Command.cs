/*
 * Declares a query and its response. GetStatusAsync and CreateCommand both yield
 * IUiGetStatusV1Response, whose five boolean getters and GetBytes make up its whole surface.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiGetStatusV1Command : IIsSupportedCommand
	{
		Task<IUiGetStatusV1Response> GetStatusAsync();

		IPiccoloCommand<IUiGetStatusV1Response> CreateCommand();
	}

	public interface IUiGetStatusV1Response
	{
		bool Ready { get; }

		bool FeatureInProgress { get; }

		bool IndicatorInProgress { get; }

		bool GmrSensorActive { get; }

		bool LocalUiReady { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
