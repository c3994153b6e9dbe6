/*
 * Gives communication tasks their view of the programmer and of each side's device. Every call
 * reads through the communications manager's programmer model, so nothing is cached and results
 * follow the manager's current state. Each per-side getter starts from that side's device model
 * and goes one step further. The protocol getters build on the connection getter.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Fitting.HearingAid;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.TasksAndTaskRunner
{
    /// <summary>
    /// Simple implementation of the task data provider.
    /// </summary>
    public class CommunicationsTaskDataProvider : ICommunicationsTaskDataProvider
    {
        private readonly ICommunicationsManager _communicationsManager;

        public CommunicationsTaskDataProvider(ICommunicationsManager communicationsManager)
        {
            _communicationsManager = communicationsManager.ThrowIfNull(nameof(communicationsManager));
        }

        /// <summary>
        /// Read from the manager on every access, not stored.
        /// </summary>
        public IProgrammerConnection ProgrammerConnection => _communicationsManager.ProgrammerModel.ProgrammerConnection;
        public IProgrammerInformation ProgrammerInfo => _communicationsManager.ProgrammerModel.ProgrammerInformation;
        public FittingType FittingType => _communicationsManager.FittingType;

        public IDeviceModel GetDeviceModel(Side side)
        {
            return _communicationsManager.ProgrammerModel.DeviceModels[side];
        }

        public IFirmwareControl GetFirmwareControl(Side side)
        {
            return GetDeviceModel(side).FirmwareControl;
        }

        public IHearingAidController GetHearingAidController(Side side)
        {
            // Yields null when the side's device model has no marketed controller.
            return GetDeviceModel(side).MarketedHearingAidController?.HearingAidController;
        }

        public IInstrumentConnectionStatusProvider GetInstrumentConnectionStatus(Side side)
        {
            return GetDeviceModel(side).InstrumentConnectionStatusProvider;
        }

        public IProFitDeviceConnection GetProFitDeviceConnection(Side side)
        {
            // Yields null when the side has no connection manager.
            return GetDeviceModel(side).DeviceConnectionManager?.DeviceConnection;
        }

        public IProtocol GetProtocol(Side side)
        {
            return GetProFitDeviceConnection(side).Protocol;
        }
        public IPiccoloProtocol GetPiccoloProtocol(Side side)
        {
            // The as cast yields null when the side's protocol is not a Piccolo protocol.
            // GetPiccoloProtocolServices then passes that null on instead of reading Services.
            return GetProtocol(side) as IPiccoloProtocol;
        }
        public IPiccoloProtocolServices GetPiccoloProtocolServices(Side side)
        {
            return GetPiccoloProtocol(side)?.Services;
        }
    }
}
