/*
 * Factory for microphone attenuation option view models that ties each instrument's option
 * adjustment to the hearing aid's environment adjustment for the same preset. The base factory is
 * built with the AND binaural enabling mode. The view model overload pairs the adjustment with
 * that environment adjustment, and the mediator overload builds a plain OptionAdjustmentMediator
 * over the two sides' adjustment infos.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using System;
using Zenrovio.Shared.Controls.WPF;
using ProFit.Controls.General.WPF;
namespace ProFit.Application.FittingViews.WirelessConfiguration
{
    public class MicrophoneAttenuationViewModelFactory<T> : OptionAdjustmentViewModelFactory<T>
    {
        #region Private Fields

        private int _presetIndex;

        #endregion // Private Fields
        #region Constructor
        public MicrophoneAttenuationViewModelFactory(int presetIndex) : base(BinauralEnablingMode.AND)
        {
            this._presetIndex = presetIndex;
        }
        #endregion // Constructor
        #region Public Method
        public override OptionAdjustmentViewModel<T> CreateOptionAdjustmentViewModel(
            IFittingInstrument fi,
            OptionAdjustmentMediator<T> mediator,
            AdjustmentInfo<T> adjustmentInfo)
        {
            // The preset is taken from adjustmentInfo, so each call looks up the environment
            // adjustment for the preset that this adjustment info names.
            IAdjustment<EnvironmentName> microphoneMode = fi.VirtualHearingAid.GetEnvironmentsAdjustment(adjustmentInfo.PresetIndex);
                        
            return new OptionAdjustmentViewModel<T>(mediator, fi.Side.ToFittingSide(), adjustmentInfo.Adjustment, ChoiceToolTipSource, Sorter, microphoneMode, true);
        }

        public override OptionAdjustmentMediator<T> CreateOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, 
            Pair<AdjustmentInfo<T>> mediatedAdjustmentInfos, IEventTransactionManager eventTransactionManager)
        {
            // Null is passed as the mediator's last argument, while the binaural callback, both
            // adjustment infos and the transaction manager are handed straight through.
            return new OptionAdjustmentMediator<T>(applyChangesBinaurally, mediatedAdjustmentInfos, eventTransactionManager, null);
        }
        #endregion // Public Methods
    }
}
