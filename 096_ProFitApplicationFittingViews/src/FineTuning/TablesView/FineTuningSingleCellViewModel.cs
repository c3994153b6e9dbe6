/*
 * Wraps a SingleCellModel for one fitting side as a table cell view model, passing Value reads and
 * writes straight to the model and exposing its frequency, curve level and OCL+ state. The model's
 * ValueChanged is subscribed in the constructor and removed in PerformDispose, which keeps the
 * model from holding on to a disposed view model through the handler.
 */
using System;
using System.Text;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.TableView;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    public class FineTuningSingleCellViewModel : SingleCellViewModel
    {
        /// <summary>
        /// The automation name combines side, curve level and frequency, formatted invariantly.
        /// </summary>
        public FineTuningSingleCellViewModel(FittingSide side, FineTuningCellSelectionInfo cellSelectionInfo, SingleCellModel model)
            : base(cellSelectionInfo, FormattableString.Invariant($"FineTuningSingleCell_{side}_{model.CurveInputLevel}_{model.Frequency}"))
        {
            SingleCellModel = model;
            model.ValueChanged += ModelValueChanged;
        }

        /// <summary>
        /// The model raises one event for both value and OCL+ changes, so all three dependent
        /// properties are refreshed each time.
        /// </summary>
        private void ModelValueChanged(object sender, System.EventArgs eventArgs)
        {
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(InOclPlusRange));
            OnPropertyChanged(nameof(ToolTip));
        }

        public SingleCellModel SingleCellModel { get; private set; }
        public CurveInputLevel CurveInputLevel => SingleCellModel.CurveInputLevel;

        #region IFrequencyAndValue Members

        public override double Value
        {
            get { return SingleCellModel.Value; }
            set { SingleCellModel.Value = value; }
        }

        public override int Frequency => SingleCellModel.Frequency;

        #endregion

        public bool InOclPlusRange => SingleCellModel.InOclPlusRange;

        public string ToolTip
        {
            get
            {
                // Returning null hides the tooltip outside the OCL+ range.
                if (!InOclPlusRange) return null;

                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.OclPlusAmplification_Tooltip);
            }
        }

        protected override void PerformDispose()
        {
            SingleCellModel.ValueChanged -= ModelValueChanged;
            base.PerformDispose();
        }
    }
}
