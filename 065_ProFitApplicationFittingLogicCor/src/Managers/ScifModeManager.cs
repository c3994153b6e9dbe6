/*
 * Switches SCIF on or off for the fitting configuration features of the current instruments. The
 * features pair is rebuilt and the cached compatibility value is reset each time
 * FittingDataManager raises InstrumentChanged, so the properties reflect the instruments at the
 * last change. TrySetScifStateAsync first clears BLE bonds and accessory associations on the live
 * sides in parallel and records which sides succeeded in a shared pair. Only then does it write
 * the new state to the features, clear the undo stacks and raise ScifStateChanged. Dispose
 * detaches the handler subscribed in the constructor.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation.Enums;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProFit.Application.FittingLogicCore.Managers
{
    public class ScifModeManager : IDisposable
    {
        private readonly FittingDataManager _fittingDataManager;

        /// <summary>
        /// Sides whose bond clearing succeeded during the current TrySetScifStateAsync call;
        /// replaced with a fresh pair at the start of each call.
        /// </summary>
        private IPair<bool> _bleBondsCleared; // BLE only
        /// <summary>
        /// Set only by the InstrumentChanged handler, so every property and method here reads the
        /// features built at the last instrument change.
        /// </summary>
        private IPair<IFittingConfigurationFeature> _fittingConfigurationFeatures;
        private ScifCompatibility? _scifCompatibility;

        public event EventHandler ScifStateChanged;

        public ScifModeManager(FittingDataManager fittingDataManager)
        {
            _fittingDataManager = fittingDataManager;
            _fittingDataManager.InstrumentChanged += FittingDataManager_InstrumentChanged;
        }

        /// <summary>
        /// True only when every feature in the pair reports an enabled position; a null
        /// IsScifEnabled or Position counts as disabled.
        /// </summary>
        public bool IsScifEnabled => _fittingConfigurationFeatures
            .All(feature => feature.IsScifEnabled?.Position ?? false);

        /// <summary>
        /// Same rule for the allowed flag: a null value counts as not allowed.
        /// </summary>
        public bool IsScifAllowed => _fittingConfigurationFeatures
            .All(feature => feature.IsScifAllowed ?? false);

        public ScifCompatibility ScifCompatibility 
        {
            get
            {
                // Read once from the first feature and cached; it is reset when the
                // instruments change.
                if (_scifCompatibility is null)
                {
                    var scifCompatibility = _fittingConfigurationFeatures.FirstOrDefault().ScifCompatibility;
                    _scifCompatibility = scifCompatibility;
                    return scifCompatibility;
                }

                return _scifCompatibility.Value;
            }
        }

        /// <summary>
        /// Counts as live when any instrument comes from a live source, even if the other does not.
        /// </summary>
        protected bool IsLiveFitting => _fittingDataManager.Instruments
            .Any(x => x.Source == FittingInstrumentSource.Live);

        public async Task<bool> TrySetScifStateAsync(bool newState)
        {
            bool scifStateChanged = false;
            List<Task> tasks = new List<Task>();
            // Reset before clearing so that successes from an earlier call are not counted.
            _bleBondsCleared = new Pair<bool>();
            try
            {
                if (IsLiveFitting)
                {
                    // One clearing task per side in the view from the features' supported side;
                    // the tasks run concurrently and each writes only its own side of the shared
                    // pair.
                    foreach (var instrument in _fittingDataManager.Instruments.ViewFrom(_fittingConfigurationFeatures.SupportedSide))
                    {
                        tasks.Add(ClearBleBondsAndAccessoryAssociationsSingleSideAsync(instrument.Side));
                    }

                    await Task.WhenAll(tasks).ConfigureAwait(false);
                }
            }
            finally
            {
                // Runs even when a clearing task throws. The state is applied if the sides
                // recorded as cleared match the features' supported side, or if no instrument is
                // live; after a throw the exception still propagates and no value is returned.
                if (_bleBondsCleared.SupportedSide == _fittingConfigurationFeatures.SupportedSide ||
                    !IsLiveFitting)
                {
                    _fittingConfigurationFeatures.ForEach(feature =>
                    {
                        feature.IsScifEnabled.Position = newState;
                    });

                    // Undo history is cleared and ScifStateChanged is raised with a null sender
                    // only after the features have changed.
                    GlobalFittingData.Instance.UndoMgr.ClearStacks();
                    ScifStateChanged?.Invoke(null, EventArgs.Empty);
                    scifStateChanged = true;
                }
            }

            return scifStateChanged;
        }

        private async Task ClearBleBondsAndAccessoryAssociationsSingleSideAsync(Side side)
        {
            TaskClearBleBondsAndAccessoryAssociations clearBleBondsTask = new TaskClearBleBondsAndAccessoryAssociations(side);
            // Runs the clearing task through the communications task runner; on failure the side
            // stays false, which stops the comparison in TrySetScifStateAsync from matching.
            var successful = await _fittingDataManager.CommServices.CommunicationsManager.TaskRunner
                .ExecuteTaskAsync(clearBleBondsTask)
                .ConfigureAwait(false);
            if (successful)
            {
                _bleBondsCleared[side] = true;
            }
        }

        private void FittingDataManager_InstrumentChanged(object sender, SideEventArgs e)
        {
            IFittingConfigurationFeature leftFittingConfigurationFeature = _fittingDataManager.Instruments.Left.VirtualHearingAid?.GetComponent<IFittingConfigurationFeature>();
            IFittingConfigurationFeature rightFittingConfigurationFeature = _fittingDataManager.Instruments.Right.VirtualHearingAid?.GetComponent<IFittingConfigurationFeature>();
            _fittingConfigurationFeatures = new Pair<IFittingConfigurationFeature>(leftFittingConfigurationFeature, rightFittingConfigurationFeature);
            // Forces ScifCompatibility to be read again from the new features on its next access.
            _scifCompatibility = null;
        }

        public void Dispose()
        {
            _fittingDataManager.InstrumentChanged -= FittingDataManager_InstrumentChanged;
        }
    }
}
