using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Fitting.Services.LEAudioDevice;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.VirtualFitting.Features.Accessories;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.TechnicalToolbox.Tools
{
    /// <summary>
    /// View model class for each side of the tools control
    /// </summary>
    public class ToolsSideViewModel : ViewModelBase
    {
        
        #region Private fields ---------------------------------------------------------
        
        /// <summary>
        /// The <see cref="IFittingInstrument"/> for this side
        /// </summary>
        private readonly IFittingInstrument _fittingInstrument;
        
        /// <summary>
        /// <see cref="IDeviceModel"/> object that gives us access to the information about the
        /// communcation with the device
        /// </summary>
        private readonly IDeviceModel _deviceModel;
        #endregion

        #region List of AFS files ------------------------------------------------------
        
        /// <summary>
        /// Backing store for the list of AFS files to show in the UI
        /// </summary>
        private readonly List<AfsFileViewModel> _afsFiles;

        /// <summary>
        /// Gets an <see cref="IEnumerable{T}"/> collection of the AFS files on the instrument
        /// </summary>
        public IEnumerable<AfsFileViewModel> AfsFiles
        {
            get
            {
                // The list is read lazily on first access, and only in live fitting with a
                // reachable instrument; an empty result lets a later access read again.
                if (_afsFiles.Count == 0 && _deviceModel.IsInLiveFitting && _fittingInstrument.CanCommunicateWithLiveInstrument)
                {
                    // Read file list from instrument and store result
                    TaskGetAfsDirectoryContents task = new TaskGetAfsDirectoryContents(_fittingInstrument.Side);
                    // This is a blocking call made inside a property getter, so it runs on the
                    // thread that reads the binding.
                    bool result = _fittingInstrument.CommServices.CommunicationsManager.TaskRunner.ExecuteTask(task);
                    if (result && task.Status == CommunicationsTaskStatus.Completed)
                    {
                        foreach((ushort fileNumber, LogFileIds logFileId, FileTypeIds fileTypeId) in task.Result)
                        {
                            // Use log file id if available
                            ushort fileId = logFileId != LogFileIds.Undefined ? (ushort)logFileId : fileNumber;
                            bool added = false;
                            // Insertion sort keeps the list ascending by FileId; an entry with an
                            // equal id goes after the existing ones, so duplicates keep their read
                            // order.
                            for ( int i=0; i < _afsFiles.Count && !added; i++)
                            {
                                AfsFileViewModel vm = _afsFiles[i];
                                if (fileId < vm.FileId)
                                {
                                    _afsFiles.Insert(i, new AfsFileViewModel(_fittingInstrument, fileId, logFileId, fileTypeId));
                                    added = true;
                                }
                            }
                            // An id larger than every existing id is appended at the end.
                            if (!added)
                            {
                                _afsFiles.Add(new AfsFileViewModel(_fittingInstrument, fileId, logFileId, fileTypeId));
                            }
                        }
                    }
                }

                return _afsFiles;
            }
        }
        #endregion
        
        #region UI #####----------------------------------------------------------------

        #region Commands managed by this view model ------------------------------------
        
        /// <inheritdoc cref="ClearBondKeysCommand"/>
        /// <summary>
        /// <see cref="IDelegateCommand"/> to clear the bond keys on the device
        /// </summary>
        public ICommand ClearBondKeysCommand { get; }

        /// <summary>
        /// Asynchronous function that clears the bond keys on the device
        /// </summary>
        /// <param name="obj">Unused parameter from MVVM pattern</param>
        private Task ClearBondKeysAsync(object obj)
        {
            // When the instrument is not reachable nothing is sent and the task completes at once.
            if (_fittingInstrument.CanCommunicateWithLiveInstrument)
            {
                TaskClearBondKeys task = new TaskClearBondKeys(_fittingInstrument.Side);
                return _fittingInstrument.CommServices.CommunicationsManager.TaskRunner.ExecuteTaskAsync(task);
            }

            return Task.CompletedTask;
        }

        #endregion
        
        /// <inheritdoc cref="ClearBroadcastDeviceListCommand"/>
        /// <summary>
        /// <see cref="IDelegateCommand"/> to clear the broadcast device list on the device
        /// </summary>
        public ICommand ClearBroadcastDeviceListCommand { get; }

        /// <summary>
        /// Asynchronous function that clears the broadcast device list on the device
        /// </summary>
        /// <param name="obj">Unused parameter from MVVM pattern</param>
        private Task ClearBroadcastDeviceListAsync(object obj)
        {
            // When the instrument is not reachable nothing is sent and the task completes at once.
            if (_fittingInstrument.CanCommunicateWithLiveInstrument)
            {
                TaskClearBroadcastDeviceList task = new TaskClearBroadcastDeviceList(_fittingInstrument.Side);
                return _fittingInstrument.CommServices.CommunicationsManager.TaskRunner.ExecuteTaskAsync(task);
            }

            return Task.CompletedTask;
        }
        
        #region Commands managed by this view model ------------------------------------
        
        /// <inheritdoc cref="ClearAccessoriesCommand"/>
        /// <summary>
        /// <see cref="IDelegateCommand"/> to clear the list of available bass source accessory slots on the device
        /// </summary>
        public ICommand ClearAccessoriesCommand { get; }

        /// <summary>
        /// Function that clears the pairing data of the available bass source accessory slots on the device
        /// </summary>
        /// <param name="obj">Unused parameter from MVVM pattern</param>
        private void ClearAccessories(object obj)
        {
            // The feature is fetched again at execution time; unlike the constructor, this assumes
            // GetComponent returns a non-null feature.
            var bleAccessoriesSubFeature = _fittingInstrument.VirtualHearingAid.GetComponent<IAccessoriesFeature>()
                .BleAccessories;
            if (bleAccessoriesSubFeature is not null && _fittingInstrument.CanCommunicateWithLiveInstrument)
            {
                bleAccessoriesSubFeature.ClearAllStreamingAccessorySlotsPairingInfoData();
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Constructor for the <see cref="ToolsSideViewModel"/> class
        /// </summary>
        /// <param name="fittingInstrument">The <see cref="IFittingInstrument"/> for this side</param>
        public ToolsSideViewModel(IFittingInstrument fittingInstrument)
        {
            // Store new member objects
            _afsFiles = new List<AfsFileViewModel>();
            _fittingInstrument = fittingInstrument;

            // The device model is fixed at construction, so it decides once whether the side is
            // treated as wireless.
            _deviceModel = _fittingInstrument.CommServices.CommunicationsManager.GetDeviceModel(_fittingInstrument!.Side);
            
            // All three clear commands are only enabled for wireless device models.
            var isWireless = _deviceModel is Framework.Communications.Interfaces.IWirelessDeviceModel;
            ClearBondKeysCommand = new AsyncDelegateCommand(ClearBondKeysAsync,
                _ => isWireless && _fittingInstrument.CanCommunicateWithLiveInstrument);
            
            // The service lookup is done once; a missing controller or service permanently
            // disables the broadcast-list command.
            var deviceService = fittingInstrument.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>();
            ClearBroadcastDeviceListCommand = new AsyncDelegateCommand(ClearBroadcastDeviceListAsync,
                _ => isWireless && (deviceService is not null) && _fittingInstrument.CanCommunicateWithLiveInstrument);

            // A missing accessories feature or BLE sub-feature permanently disables the
            // clear-accessories command.
            var bleAccessoriesSubFeature = fittingInstrument.VirtualHearingAid.GetComponent<IAccessoriesFeature>()
                ?.BleAccessories;
            ClearAccessoriesCommand = new DelegateCommand(ClearAccessories, 
                _ => isWireless && bleAccessoriesSubFeature is not null && _fittingInstrument.CanCommunicateWithLiveInstrument);
        }
    }
}
