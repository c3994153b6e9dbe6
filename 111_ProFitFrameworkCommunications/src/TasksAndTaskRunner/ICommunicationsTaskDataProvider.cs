using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Fitting.HearingAid;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Communications.TasksAndTaskRunner
{
	/// <summary>
	/// An interface defining all services required to properly execute a task.
	/// </summary>
	public interface ICommunicationsTaskDataProvider
	{
		/// <summary>
		/// Gets a reference to the IInstrumentConnectionStatusProvider. First tries to retrieve it by the given Side and then by FittingSide if not found.
		/// </summary>
		/// <returns></returns>
		IInstrumentConnectionStatusProvider GetInstrumentConnectionStatus( Side side );

		/// <summary>
		/// Gets a reference to the IProgrammerConnection.
		/// </summary>
		IProgrammerConnection ProgrammerConnection { get; }
		/// <summary>
		/// Gets a reference to the IProgrammerInformation.
		/// </summary>
		IProgrammerInformation ProgrammerInfo { get;}
		/// <summary>
		/// Gets a reference to the FittingType.
		/// </summary>
		FittingType FittingType { get;}

		/// <summary>
		/// Returns the IDeviceModel based on the given Side. First tries to retrieve it by the given Side and then by FittingSide if not found.
		/// </summary>
		/// <param name="side"></param>
		/// <returns></returns>
		IDeviceModel GetDeviceModel( Side side );

		/// <summary>
		/// /Returns the IHearingAidController based on the given Side. First tries to retrieve it by the given Side and then by FittingSide if not found.
		/// </summary>
		/// <param name="side"></param>
		/// <returns></returns>
		IHearingAidController GetHearingAidController( Side side );

		/// <summary>
		/// Returns the IProFitDeviceConnection based on the given Side. First tries to retrieve it by the given Side and then by FittingSide if not found.
		/// </summary>
		/// <param name="side"></param>
		/// <returns></returns>
		IProFitDeviceConnection GetProFitDeviceConnection(Side side);
		
		/// <summary>
		/// Returns the IFirmwareControl based on the given Side. First tries to retrieve it by the given Side and then by FittingSide if not found.
		/// </summary>
		/// <param name="side"></param>
		/// <returns></returns>
		IFirmwareControl GetFirmwareControl( Side side );
		
		/// <summary>
		/// Returns the IProtocol based on the given Side. First tries to retrieve it by the given Side and then by FittingSide if not found.
		/// </summary>
		/// <param name="side"></param>
		/// <returns></returns>
		IProtocol GetProtocol( Side side );
		
		/// <summary>
		/// Returns the IPiccoloProtocol based on the given Side. First tries to retrieve it by the given Side and then by FittingSide if not found.
		/// </summary>
		/// <param name="side"></param>
		/// <returns></returns>
		IPiccoloProtocol GetPiccoloProtocol( Side side );
		
		/// <summary>
		/// Returns the IPiccoloProtocolServices based on the given Side. First tries to retrieve it by the given Side and then by FittingSide if not found.
		/// </summary>
		/// <param name="side"></param>
		/// <returns></returns>
		IPiccoloProtocolServices GetPiccoloProtocolServices( Side side );
	}
}
