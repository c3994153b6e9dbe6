/*
 * Shows an RMS error value for the instrument on the imported side. The value is recomputed on
 * activation, on fitting data changes, when the show-RMS setting changes, and when the graph
 * reports a visibility change. A value is shown only when the setting is on, a graph view model is
 * attached, and the calculator returns something other than -1.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Utilities;
using ProFit.Framework.Components;
using System;
using System.ComponentModel.Composition;

namespace ProFit.Application.FittingViews.FittingGraphs.ViewModels
{
    [Export(), PartCreationPolicy(CreationPolicy.NonShared)]
    public class RMSViewModel : BinauralFittingViewModel
    {
        [Import]
        public FittingSide Side { get; set; }
        [Import]
        public IShowingRMSValue ShowingRMSValue { get; set; }

        IFittingInstrument FittingInstrument
        {
            get
            {
                return Instruments[Side];
            }
        }

        public double Value { get; set; }
        public bool IsShowing { get; set; }
        /// <summary>
        /// RefreshRMSValue shows nothing until this is assigned, because the calculation needs the
        /// graph's model input source.
        /// </summary>
        public FittingGraphViewModel FittingGraphViewModel { get; internal set; }

        [ImportingConstructor]
        public RMSViewModel(IFittingViewModelContext vmContext) : base(vmContext)
        {
        }

        protected override void SetActive()
        {
            base.SetActive();
            FittingInstrument.FittingDataChanged += FittingInstrument_FittingDataChanged;
            ShowingRMSValue.ShowingRMSValueChanged += ShowingRMSValue_ShowingRMSValueChanged;
            RefreshRMSValue();
        }

        /// <summary>
        /// Unsubscribes before calling the base, reversing the order used in SetActive.
        /// </summary>
        protected override void SetInactive()
        {
            FittingInstrument.FittingDataChanged -= FittingInstrument_FittingDataChanged;
            ShowingRMSValue.ShowingRMSValueChanged -= ShowingRMSValue_ShowingRMSValueChanged;
            base.SetInactive();
        }

        private void ShowingRMSValue_ShowingRMSValueChanged(object sender, System.EventArgs e)
        {
            RefreshRMSValue();
        }

        private void FittingInstrument_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            RefreshRMSValue();
        }

        /// <summary>
        /// IsShowing is reset first so it stays false unless a value is computed, and Value keeps
        /// its last number otherwise. The null property name notifies listeners that all properties
        /// may have changed.
        /// </summary>
        private void RefreshRMSValue()
        {
            IsShowing = false;
            if (ShowingRMSValue.ShowingRMSValue && FittingGraphViewModel != null)
            {
                double value = RMSErrorCalculator.CalculateRMSError(FittingInstrument, FittingGraphViewModel.GetModelInputSource);
                // A result of -1 is treated as no value, so the display stays hidden.
                if (value != -1)
                {
                    Value = value;
                    IsShowing = true;
                }
            }
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Called from outside when the graph's visibility changes; it simply recomputes the value.
        /// </summary>
        public void GraphVisibilityChanged()
        {
            RefreshRMSValue();
        }
    }
}
