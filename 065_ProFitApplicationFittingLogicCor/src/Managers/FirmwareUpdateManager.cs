using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataTracking = ProFit.DataTracking;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Fitting.Services.DeviceFirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
using PRINOZO.TeldeLia.Definition.ProductStructures;

using ProFit.Application.FittingLogicCore.LongRunningProcess;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingLogicCore.Managers
{
    public class FirmwareUpdateManager : IDisposable
    {

#region Private Fields

        private readonly FittingDataManager _fittingDataManager;
        private ILongRunningProcessRunner _firmwareUpdater;
        /// <summary>
        /// <see cref="IPair{T}"/> object for retrieving <see cref="IDeviceFirmwareUpdateService"/> objects, which are created when update is available and released when
        /// instrument is released. At present this is constant throughout the timeline of an instrument's connection - if this changes, this should be made not-lazy
        /// and moved to start of FirmwareUpdateManager lifetime.
        /// Wraps sides from the app's perspective (left is left)
        /// </summary>
        private readonly IPair<IDeviceFirmwareUpdateService> _deviceFirmwareUpdateServices;
        /// <summary>
        /// Provides info about our available upgrade path, in form of a Tuple containing a base DFU package and the available upgrade path (or null if no upgrade available).
        /// </summary>
        private Pair<Tuple<IDeviceFirmwareUpdatePackage, IProductUpdatePath>> _upgradeInfo;
        
#endregion Private Fields

#region Construction, Destruction 
        public FirmwareUpdateManager(FittingDataManager fittingDataManager)
        {
            _fittingDataManager = fittingDataManager;

            // each time an instrument gets made visible (Qualified) or invisible, update my info about the service (in case it's appeared or disappeared)
            _deviceFirmwareUpdateServices = new Pair<IDeviceFirmwareUpdateService>();

            // Subscribes to the instruments present now; the same collection is walked in Dispose
            // to unsubscribe, so it must not be swapped out in between.
            foreach(var fittingInstrument in _fittingDataManager.Instruments)
            {
                fittingInstrument.InstrumentConnectionStatusChanged += FittingInstrument_InstrumentConnectionStatusChanged;
            }
        }

        /// <summary>
        /// Dispose of any <see cref="IDeviceFirmwareUpdateService"/> objects held by this manager unconditionally. BeginFirmwareUpdate() shouldn't be used after this has been called.
        /// </summary>
        public void Dispose()
        {
            foreach (var fittingInstrument in _fittingDataManager.Instruments)
            {
                fittingInstrument.InstrumentConnectionStatusChanged -= FittingInstrument_InstrumentConnectionStatusChanged;
            }

            // this is dodgy, in that two sides might reference the same object.
            // if that happens to be the case the object effectively gets disposed twice here.
            // if that happens it will be handled okay - might want to check same instance at both sides. Oh well.
            foreach (var service in _deviceFirmwareUpdateServices)
            {
                service?.Dispose();
            }
        }

#endregion Construction, Destruction 

#region Private Methods

        private void FittingInstrument_InstrumentConnectionStatusChanged(object sender, ProFit.Framework.Communications.Interfaces.InstrumentConnectionStatusEventArgs e)
        {
            // if an instrument drops the service might need to be cleaned up
            if (e.NewStatus != ProFit.Framework.Communications.InstrumentConnectionStatus.Qualified)
            {
                // Relies on the sender being an IFittingInstrument, since only those instances
                // were subscribed in the constructor.
                var side = (sender as IFittingInstrument).Side;
                // Anything other than Qualified drops the cached service for this side, so the
                // next GetProductUpdaterAsync builds a fresh one after reconnection.
                _deviceFirmwareUpdateServices[side]?.Dispose();
                _deviceFirmwareUpdateServices[side] = null;
            }
        }

        private IDeviceFirmwareUpdateFactoryService GetServiceFactoryFor (IFittingInstrument fittingInstrument)
        {
            // Looked up on each call rather than cached, so it follows the instrument's current
            // controller.
            return fittingInstrument.MarketedHearingAidController.HearingAidController.GetComponent<IDeviceFirmwareUpdateFactoryService>();
        }

        /// <summary>
        /// <see cref="Pair{T}"/>-based <see cref="Tuple"/> containing details of available upgrades - or null for a side for which no upgrade is available.
        /// The tuple contains the base DFU package and the available update path. Both items are accessed using .Item1 and .Item2, with .Item1 being DFU package (packing List Item)
        /// and .Item2 being SupportedUpgradePath
        /// </summary>
        private Pair<Tuple<IDeviceFirmwareUpdatePackage, IProductUpdatePath>> UpgradeInfo
        {
            get
            {
                // compute the first time it's accessed
                if(_upgradeInfo == null)
                {
                    _upgradeInfo = new Pair<Tuple<IDeviceFirmwareUpdatePackage, IProductUpdatePath>>();

                    foreach (var side in _fittingDataManager.SupportedSide.GetSingleDormerex2SideIterator())
                    {
                        IFittingInstrument fittingInstrument= _fittingDataManager.Instruments[side];
                        // Sides whose instrument is missing, not Live, or unable to communicate
                        // are skipped, so their entry stays null and reads as "no update
                        // available".
                        if (IsActiveLiveInstrument(fittingInstrument))
                        {
                            // Blocks the calling thread until the factory returns its asset list;
                            // an empty or null list leaves this side with no upgrade.
                            var availableFirmwarePackageAssets = GetServiceFactoryFor(fittingInstrument).GetAvailableFirmwarePackageAssetsAsync(true).AwaitSynchronously();
                            if (availableFirmwarePackageAssets != null && availableFirmwarePackageAssets.Any())
                            {
                                // determine what updates are possible for the connected fittingInstrument
                                var mha = NGDataUtils.GetMarketedConfiguration(fittingInstrument.MarketedHearingAidController.MarketedHearingAidConfigurationKey);
                                var allowedPath = NGDataUtils.GetNextFirmwareUpdatePath(mha, fittingInstrument.FirmwareVersion);
                                // if an upgrade is possible find the matching DFU package
                                if (allowedPath != null)
                                {
                                    // Only the package whose firmware version equals the path's
                                    // target version is used; if no asset matches, this side stays
                                    // null and no update is offered even though a path exists.
                                    var dfuPackage = availableFirmwarePackageAssets.FirstOrDefault(p => p.FirmwareVersion == allowedPath.TargetMarketedVersion.Version);
                                    // if they exist then cache the info we need for produing an updater.
                                    if(dfuPackage != null)
                                    {
                                        _upgradeInfo[side] = new Tuple<IDeviceFirmwareUpdatePackage, IProductUpdatePath>(dfuPackage, allowedPath);
                                    }
                                }
                            }
                        }
                    }
                }
                return _upgradeInfo;
            }
        }
#endregion Private Methods

#region Public Methods
        public void BeginFirmwareUpdate(FittingSide side)
        {
            // are we wireless for Haven/Piccolo purposes?
            var isWireless = _fittingDataManager.CommServices.CommunicationsManager.ProgrammerModel.IsProgrammerWireless;
            // Each call replaces the previous runner, so FirmwareUpdateRunner always reports the
            // most recent update; the Both flag tells the factory that both sides update together.
            _firmwareUpdater = new DeviceUpdateRunner(_fittingDataManager.Instruments, new FirmwareUpdateFactory(GetProductUpdaterAsync, isWireless, side == FittingSide.Binaural));
            // Not awaited; this method returns as soon as the run has started and progress must be
            // followed through FirmwareUpdateRunner.
            _firmwareUpdater.RunAsync(side);
        }

        public bool IsFirmwareUpdateAvailable(FittingSide side)
        {
            // A side counts as available only if it is both requested and present in UpgradeInfo,
            // so asking for Both returns true when either ear alone can update.
            var updateSide = new SideHelper(side).GetIntersection(UpgradeInfo.SupportedSide);
            return updateSide != FittingSide.None;
        }

        public IProductUpdatePath GetUpdateInfo(Side side)
        {
            // Null when this side has no usable package or path.
            return UpgradeInfo[side]?.Item2;
        }
#endregion Public Methods

        public async Task<IDeviceFirmwareUpdateService> GetProductUpdaterAsync(Side side)
        {
            // if not yet made make it
            if (_deviceFirmwareUpdateServices[side] == null)
            {
                try
                {
                    var fittingInstrument = _fittingDataManager.Instruments[side];
                    var service = GetServiceFactoryFor(fittingInstrument);
                    // Returns null without caching, so a later call checks again; tracking is also
                    // skipped on this path because the return happens before the success report.
                    if (IsActiveLiveInstrument(fittingInstrument) == false || GetUpdateInfo(side) == null)
                    {
                        return null;
                    }
                    // Reads the field directly rather than UpgradeInfo; this is valid only because
                    // GetUpdateInfo above has already forced the lazy computation.
                    var dfuPackage = _upgradeInfo[side].Item1;
                    // specify the params used by PacketByteLength to make packets up
                    _deviceFirmwareUpdateServices[side] = await service.GetDeviceFirmwareUpdateServiceAsync(dfuPackage, ParcelDataByteLength._256, ParcelDataByteLength._256, null);
                }
                catch (Exception ex)
                {
                    Logger.Common().BindCategory("ProFitDFU").Error($"Caught {ex.Message} attempting to create a DFU fitting service instance on {side}", ex);
                    DataTracking.TrackData.TrackDfuAgentProgress(side, DataTracking.DataTrackingObjects.DfuProgress.Initialization, false, ex.Message);
                    // Rethrows after logging so the runner sees the failure; the slot stays null,
                    // letting a later call retry creation.
                    throw;
                }
                DataTracking.TrackData.TrackDfuAgentProgress(side, DataTracking.DataTrackingObjects.DfuProgress.Initialization, true, null);
            }
            return _deviceFirmwareUpdateServices[side];
        }


        public ILongRunningProcessRunner FirmwareUpdateRunner
        {
            get
            {
                return _firmwareUpdater;
            }
        }

        /// <summary>
        /// All three conditions are needed before the hearing aid is queried for firmware assets or
        /// a DFU service.
        /// </summary>
        private static bool IsActiveLiveInstrument( IFittingInstrument instrument)
        {
            return instrument != null && instrument.Source == FittingInstrumentSource.Live && instrument.CanCommunicateWithLiveInstrument;
        }
    }
}
