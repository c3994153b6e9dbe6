/*
 * Graph data source for the fitting report. The memory index is a locally stored value rather than
 * the live preset, and no model events are subscribed, so change notifications come only from
 * setting CurrentMemoryIndex. Axis labels and the watermark are derived on demand, the Y-axis
 * range comes from the base class's GetAutoCenterStrategy, and input-stimulus curves are not
 * offered.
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

using Side = PRINOZO.Common.ComponentFramework.Data.Side;

namespace ProFit.Application.Main
{
    public class ReportGraphingData : GraphingDataBase
    {
        /// <summary>
        /// Starts at 0 and changes only through CurrentMemoryIndex. It never follows the
        /// instrument's current preset.
        /// </summary>
        private int _currentMemoryIndex;

        public ReportGraphingData(ProFitFittingController controller, Side side) : base(controller, side)
        {
        }

        public override int CurrentMemoryIndex
        {
            get
            {
                return _currentMemoryIndex;
            }
            set
            {
                _currentMemoryIndex = value;
                // TargetCurves and IsDirectionalOnly are announced too, since IsDirectionalOnly is
                // read per program from this index. All three notifications are raised even when
                // the value is unchanged.
                OnPropertyChanged("CurrentMemoryIndex");
                OnPropertyChanged("TargetCurves");
                OnPropertyChanged("IsDirectionalOnly");
            }
        }

        public override string XAxisLabelValue
        {
            get
            {
                // Chooses the controller's left or right instrument directly from Side; any side
                // other than Left uses the right instrument. Only TestStim and RecordedSpeech get
                // a translated label, and any other stimulus leaves the label empty.
                var parameters = Side == Side.Left ? Controller.LeftInstrument.ModelAndTargetParameters : Controller.RightInstrument.ModelAndTargetParameters;

                string xAxisLabelValue = string.Empty;
                switch (parameters.InputStimulus)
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
                string watermark = string.Empty;
                // Only fittings initialized from the file system get the simulated watermark. Live
                // connection state plays no part here, unlike in the standard graph data.
                if (AssociatedContext.ContextInitializeInstrumentSource == FittingInstrumentSource.FileSystem)
                {
                    watermark = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SimulatedFittingWithWatermark);
                }
                return watermark;
            }
        }

        public override void CalculateAutoCenter(Func<MecoModelInputSource> getModelInput)
        {
            // Both overloads choose the strategy from the display mode, optionally apply curve
            // visibility, and then copy the bounds into the base fields.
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

        public override IResponseCurvesVisibilityManager CreateResponseCurvesVisibilityManager(IResponseCurvesVisibilityUpdatesClient updatesClient, bool onFittingReport)
        {
            return new ReportResponseCurvesVisibilityManager(updatesClient, RealTimePresentationMediator,
                FittingState.FittingDataManager.Instruments[Side], onFittingReport);
        }

        public override ITargetCurvesVisibilityManager CreateTargetCurvesVisibilityManager(ITargetCurvesVisibilityUpdatesClient updatesClient, bool onFittingReport)
        {
            return new ReportTargetCurvesVisibilityManager(updatesClient, RealTimePresentationMediator,
                FittingState.FittingDataManager.Instruments[Side], onFittingReport);
        }

        public override IInputStimulusCurvesVisibilityManager CreateInputStimulusCurvesVisibilityManager(IInputStimulusCurvesVisibilityUpdatesClient updatesClient)
        {
            // The report has no input-stimulus manager, so callers must not request one from a
            // report graph.
            throw new System.NotSupportedException();
        }

        public override bool IsDirectionalOnly
        {
            get
            {
                // Queries the provider per program, using the locally stored memory index rather
                // than the provider's current directional state.
                return MaxStableGainDataProvider.IsDirectionalOnlyForProgram(CurrentMemoryIndex);
            }
        }
    }
}
