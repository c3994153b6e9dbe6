/*
 * Graph data source for live fitting mode. It subscribes to model, data-manager, instrument,
 * side-context, display-mode mediator and max-stable-gain events, and turns each one into a
 * PropertyChanged notification so bound graphs refresh. Activate attaches the handlers during
 * construction and Dispose removes them through DeActivate. Both are guarded by _activated and
 * IsSideSupported, so a side without a valid context at construction never subscribes.
 * CurrentMemoryIndex reads and writes the live preset, and the watermark distinguishes simulated
 * sides from disconnected ones.
 */
using System;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.MVC;
using ProFit.Framework.Components;

using Zenrovio.Shared.Controls.WPF;

using Side = PRINOZO.Common.ComponentFramework.Data.Side;

namespace ProFit.Application.Main
{
    public class StandardGraphingData : GraphingDataBase
    {
        #region Fields

        /// <summary>
        /// True while the handlers below are attached. It prevents subscribing twice and removing
        /// handlers that were never added.
        /// </summary>
        private bool _activated;

        #endregion

        #region Constructors

        public StandardGraphingData(ProFitFittingController controller, Side side)
            : base(controller, side)
        {
            // A side whose context is invalid at this point stays unsubscribed unless Activate is
            // called again later.
            Activate();
        }

        #endregion

        #region Event Handling/Registration Methods

        protected void Activate()
        {
            // Handlers are attached to the AssociatedContext and MaxStableGainDataProvider of the
            // current Side, so they stay tied to those objects.
            if (_activated == false && IsSideSupported)
            {
                _activated = true;
                FittingState.SideChanged += FittingState_SideChanged;
                FittingState.FittingDataManager.BinauralFittingDataChanged += FittingDataManager_BinauralFittingDataChanged;
                AssociatedContext.FittingInstrument.LiveDisconnectedModeChanged += FittingInstrument_LiveDisconnnectedModeChanged;
                AssociatedContext.CurrentPresetEnabledChanged += AssociatedContext_CurrentPresetEnabledChanged;
                FittingState.FittingDataManager.AudiogramChanged += FittingDataManager_AudiogramChanged;
                FittingState.PresetChanged += FittingState_MemoryChanged;
                Controller.GraphDisplayModeMediator.ShowingGainChanged += GraphDisplayModeMediator_ShowingGainChanged;
                Controller.GraphDisplayModeMediator.CurrentGraphDisplayTypeChanged += GraphDisplayModeMediator_CurrentGraphDisplayTypeChanged;
                MaxStableGainDataProvider.DirectionalStatusChanged += MaxStableGainDataProvider_DirectionalStatusChanged;
            }
        }

        protected virtual void DeActivate()
        {
            // IsSideSupported is rechecked because the removals dereference AssociatedContext and
            // MaxStableGainDataProvider again.
            if (_activated && IsSideSupported)
            {
                _activated = false;
                FittingState.SideChanged -= FittingState_SideChanged;
                FittingState.FittingDataManager.BinauralFittingDataChanged -= FittingDataManager_BinauralFittingDataChanged;
                AssociatedContext.FittingInstrument.LiveDisconnectedModeChanged -= FittingInstrument_LiveDisconnnectedModeChanged;
                AssociatedContext.CurrentPresetEnabledChanged -= AssociatedContext_CurrentPresetEnabledChanged;
                FittingState.FittingDataManager.AudiogramChanged -= FittingDataManager_AudiogramChanged;
                FittingState.PresetChanged -= FittingState_MemoryChanged;
                MaxStableGainDataProvider.DirectionalStatusChanged -= MaxStableGainDataProvider_DirectionalStatusChanged;

                // The mediator is null-checked only here, so the two display-mode handlers are
                // removed only while the controller still holds a mediator.
                if (Controller.GraphDisplayModeMediator != null)
                {
                    Controller.GraphDisplayModeMediator.ShowingGainChanged -= GraphDisplayModeMediator_ShowingGainChanged;
                    Controller.GraphDisplayModeMediator.CurrentGraphDisplayTypeChanged -= GraphDisplayModeMediator_CurrentGraphDisplayTypeChanged;
                }
            }
        }

        #endregion

        #region Event Handlers

        private void MaxStableGainDataProvider_DirectionalStatusChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("IsDirectionalOnly");
        }

        private void GraphDisplayModeMediator_CurrentGraphDisplayTypeChanged(object sender, EventArgs e)
        {
            // Names such as GraphDisplayType, ShowingGain and Audiogram are not properties of this
            // class. They act only as change signals for whatever listens for those names.
            OnPropertyChanged("GraphDisplayType");
        }

        private void GraphDisplayModeMediator_ShowingGainChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("ShowingGain");
        }

        /// <summary>
        /// Both arguments are ignored, so a preset change on either side raises CurrentMemoryIndex.
        /// </summary>
        private void FittingState_MemoryChanged(int memoryIndex, FittingSide side)
        {
            // There is a bug in the graphControl that will not properly draw
            // if the color only is changed.  This trick allows it to repopulate
            // the values and update the display
            OnPropertyChanged("CurrentMemoryIndex");
        }

        private void FittingDataManager_AudiogramChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("Audiogram");
        }

        /// <summary>
        /// Updates the current feature graph, and the current main graph when current preset is enabled/disabled. When it disables
        /// the feature graph, auto center does not work for current preset disabled case.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void AssociatedContext_CurrentPresetEnabledChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("IsCurrentPresetEnabled");
        }

        /// <summary>
        /// Handles the FittingInstrument.LiveDisconnnectedModeChanged event.
        /// This really doesn't need to live twice, but lets not deal with it any more.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void FittingInstrument_LiveDisconnnectedModeChanged(object sender, EventArgs e)
        {
            // The live-communication flag and the watermark both depend on the disconnected state,
            // so both are announced again.
            OnPropertyChanged("CanCommunicateWithLiveInstrument");
            OnPropertyChanged("ConnectionStatusWatermarkText");
        }

        private void FittingDataManager_BinauralFittingDataChanged(object sender, BinauralFittingDataChangedEventArgs e)
        {
            // The args sit in the shared base field only while this handler runs, so listeners
            // reacting to TargetCurves can queue deferred work through
            // AddDeferredActionToBinauralFittingDataChangedEvent. Clearing the field afterwards
            // stops later calls from queuing onto a finished event. TargetCurves is raised only
            // when this side's targets changed.
            activeBinauralFittingDataChangedEventArgs = e;
            if (e.GetTargetsChanged(Side.ToFittingSide()))
               {
                OnPropertyChanged("TargetCurves");
               }
            activeBinauralFittingDataChangedEventArgs = null;
        }

        /// <summary>
        /// Handles the CurrentSideChanged event of the FittingState control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void FittingState_SideChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("CurrentSide");
        }

        #endregion

        #region Dispose Methods

        public override void Dispose()
        {
            // Subscriptions are removed before the base disposal runs.
            DeActivate();
            base.Dispose();
        }

        #endregion

        #region Properties

        public override string YAxisLabelValue
        {
            get
            {
                return Controller.GraphDisplayModeMediator.GetGraphDisplayModeTitle(Side);
            }
        }

        public override string ConnectionStatusWatermarkText
        {
            get
            {
                string connectionStatusWatermark = string.Empty;

                // A simulated side gets the simulated watermark only if it started live. A
                // non-simulated side gets the disconnected watermark when its instrument cannot
                // communicate. In every other case the text is empty.
                if (FittingState.IsSideSimulated(Side))
                {
                    //ProFit 7.0 Specific: Old functionality shows the watermarkText only if the instrument was originally Live.
                    if (AssociatedContext.WasSideOriginallyLive)
                    {
                        connectionStatusWatermark = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SimulatedFittingWithWatermark);
                    }
                }
                else if (!FittingState.FittingDataManager.Instruments[Side].CanCommunicateWithLiveInstrument)
                {
                    connectionStatusWatermark = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingsRemoteControlDisconnectedWithWatermark);
                }

                return connectionStatusWatermark;
            }
        }

        public override void CalculateAutoCenter(Func<MecoModelInputSource> getModelInput)
        {
            // The first overload takes the strategy's bounds as they are. The second applies
            // response-curve visibility before copying them.
            var autoCenter_ModelStrategy = GetAutoCenterStrategy(getModelInput);
            _centeredYAxisMin = autoCenter_ModelStrategy.YAxisMin;
            _centeredYAxisMax = autoCenter_ModelStrategy.YAxisMax;
        }
        public override void CalculateAutoCenter(bool softVisible, bool averageVisible, bool loudVisible, bool maxOutputVisible, Func<MecoModelInputSource> getModelInput)
        {
            var autoCenter_ModelStrategy = GetAutoCenterStrategy(getModelInput);
            var response_visibilityCriteria = new AutoCenterResponseVisibilityCriteria(softVisible, averageVisible, loudVisible, maxOutputVisible);
            autoCenter_ModelStrategy.ApplyCriteriaRules(response_visibilityCriteria);
            _centeredYAxisMin = autoCenter_ModelStrategy.YAxisMin;
            _centeredYAxisMax = autoCenter_ModelStrategy.YAxisMax;
        }

        public override int CurrentMemoryIndex
        {
            get
            {
                // Reads the side context's own preset index, while the setter goes through the
                // model's SetCurrentPresetIndexAsync.
                return AssociatedContext.CurrentPresetIndex;
            }
            set
            {
                // Runs the asynchronous preset change through AsyncHelper.RunSync. No
                // PropertyChanged is raised here; notification relies on the PresetChanged
                // subscription made in Activate.
                AsyncHelper.RunSync(() => Controller.Model.SetCurrentPresetIndexAsync(value));
            }
        }

        public override string XAxisLabelValue
        {
            get
            {
                // Reads the stimulus from the data manager's instrument for Side. Only TestStim
                // and RecordedSpeech produce a label, and any other stimulus leaves it empty.
                var inputStimulus = FittingState.FittingDataManager.Instruments[Side].ModelAndTargetParameters.InputStimulus;

                string xAxisLabelValue = string.Empty;
                switch (inputStimulus)
                {
                    case InputStimulusType.TestStim:
                        xAxisLabelValue = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Graph_TestStim);
                        break;
                    case InputStimulusType.RecordedSpeech:
                        xAxisLabelValue = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Graph_RecordedSpeech);
                        break;
                }
                return xAxisLabelValue;
            }
        }

        public override IResponseCurvesVisibilityManager CreateResponseCurvesVisibilityManager(IResponseCurvesVisibilityUpdatesClient updatesClient, bool onFittingReport)
        {
            // Unlike the other factories, the response manager receives the whole model, the
            // controller and the side context rather than a single instrument.
            return new ResponseCurvesVisibilityManager(updatesClient, FittingState, Controller, AssociatedContext, onFittingReport);
        }

        public override ITargetCurvesVisibilityManager CreateTargetCurvesVisibilityManager(ITargetCurvesVisibilityUpdatesClient updatesClient,  bool onFittingReport)
        {
            return new TargetCurvesVisibilityManager(updatesClient,  Controller.RealTimePresentationMediator,  Controller.GraphDisplayModeMediator,  FittingState.FittingDataManager.Instruments[Side], onFittingReport);
        }

        public override IInputStimulusCurvesVisibilityManager CreateInputStimulusCurvesVisibilityManager(IInputStimulusCurvesVisibilityUpdatesClient updatesClient)
        {
            return new InputStimulusCurvesVisibilityManager(updatesClient, Controller.RealTimePresentationMediator, Controller.GraphDisplayModeMediator, FittingState.FittingDataManager.Instruments[Side]);
        }

        public override bool IsDirectionalOnly
        {
            get
            {
                // Uses the provider's current directional state, not the per-program query the
                // report graph makes. DirectionalStatusChanged keeps bindings up to date.
                return MaxStableGainDataProvider.IsDirectionalOnly;
            }
        }

        #endregion
    }
}
