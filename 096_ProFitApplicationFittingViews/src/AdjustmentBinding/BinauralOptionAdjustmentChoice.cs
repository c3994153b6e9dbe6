/*
 * One choice that stands for both ears. It wraps a left and a right OptionAdjustmentChoice and
 * reads its selection and preview state from the shared mediator for each single side. Property
 * observers on the two single-side choices forward their changes as change notifications of this
 * choice. Enabled state is the OR of both sides, and selection is refreshed whenever a side choice
 * is bound. The SelectedSide and SidePreviewed setters turn off the mediator's binaural
 * propagation around each call, so only the sides they name are changed.
 */
using System.Diagnostics.CodeAnalysis;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class BinauralOptionAdjustmentChoice<T> : OptionAdjustmentChoice<T>
    {
        /// <summary>
        /// Indexed by Side; a slot stays null until LeftChoice or RightChoice is assigned.
        /// </summary>
        private readonly IPair<OptionAdjustmentChoice<T>> _singleSideChoices = new Pair<OptionAdjustmentChoice<T>>(null, null);
        /// <summary>
        /// The observer in each slot belongs to the choice in the matching _singleSideChoices slot
        /// and is replaced together with it.
        /// </summary>
        private readonly IPair<PropertyObserver<OptionAdjustmentChoice<T>>> _observers = new Pair<PropertyObserver<OptionAdjustmentChoice<T>>>(null, null);
        private string _customBinauralTooltip;

        public override FittingSide SelectedSide
        {
            get
            {
                // Asks the mediator about each single side and adds every side at which this
                // Position is selected. The combined FittingSide from SideHelper is returned, so
                // nothing selected gives whatever SideHelper reports for an empty set.
                var builder = new SideHelper();
                foreach (var side in Side.GetSingleSideIterator())
                {
                    if (this.OptionAdjustmentMediator.IsSelected(side, this.Position))
                    {
                        builder.Add(side);
                    }
                }

                return builder.Side;
            }

            set
            {
                //Because we need to explicitly set selected property when doing a binaural image element widget its ImageElementChoice the 'ApplyChangesBinaurally' flag forces this set
                var applyBinaural = this.OptionAdjustmentMediator.ApplyChangesBinaurally;
                this.OptionAdjustmentMediator.ApplyChangesBinaurally = () => false;
                this.OptionAdjustmentMediator.SetSelected(value, this.Position);
                // The previous delegate is put back after the call, so binaural propagation is
                // only off for this one SetSelected.
                this.OptionAdjustmentMediator.ApplyChangesBinaurally = applyBinaural;
                this.OnPropertyChanged(nameof(this.SelectedSide));
            }
        }

        public override FittingSide SidePreviewed
        {
            get
            {
                return this.OptionAdjustmentMediator.SelectionPreviewedSide;
            }
            set
            {
                var applyBinaural = this.OptionAdjustmentMediator.ApplyChangesBinaurally;
                this.OptionAdjustmentMediator.ApplyChangesBinaurally = () => false;

                // Binaural previews both ears. Left or Right previews that ear and clears the
                // other. None clears both. Any other value changes nothing but still raises the
                // notification.
                if (value == FittingSide.Binaural)
                {
                    this.OptionAdjustmentMediator.SetSelectionPreviewed(value, this.Position, true);
                }
                else if (value is FittingSide.Left or FittingSide.Right)
                {
                    this.OptionAdjustmentMediator.SetSelectionPreviewed(value, this.Position, true);
                    // OtherSide gives the opposite ear, so for Left this clears the Right preview.
                    this.OptionAdjustmentMediator.SetSelectionPreviewed(value.OtherSide(), this.Position, false);
                }
                else if (value == FittingSide.None)
                {
                    this.OptionAdjustmentMediator.SetSelectionPreviewed(FittingSide.Binaural, this.Position, false);
                }

                this.OptionAdjustmentMediator.ApplyChangesBinaurally = applyBinaural;
                this.OnPropertyChanged(nameof(this.SidePreviewed));
            }
        }

        internal OptionAdjustmentChoice<T> RightChoice
        {
            get { return this._singleSideChoices[PRINOZO.Common.ComponentFramework.Data.Side.Right]; }
            // Assigning rebinds the observers to the new choice; assigning null only detaches the
            // old one.
            set { this.BindToSingleSideChoice(PRINOZO.Common.ComponentFramework.Data.Side.Right, value); }
        }
        
        internal OptionAdjustmentChoice<T> LeftChoice
        {
            get { return this._singleSideChoices[PRINOZO.Common.ComponentFramework.Data.Side.Left]; }
            set { this.BindToSingleSideChoice(PRINOZO.Common.ComponentFramework.Data.Side.Left, value); }
        }

        /// <summary>
        /// The handlers of the previous observer are unregistered first, so a replaced choice no
        /// longer raises notifications on this one. New handlers then forward selection, enabled
        /// and preview changes, and the enabled and selected state are recomputed at the end.
        /// </summary>
        private void BindToSingleSideChoice(Side side, OptionAdjustmentChoice<T> newChoice)
        {
            if (this._observers[side] != null)
            {
                this._observers[side].UnregisterHandler(c => c.SelectedSide)
                                     .UnregisterHandler(c => c.IsSelected)
                                     .UnregisterHandler(c => c.IsEnabled)
                                     .UnregisterHandler(c => c.IsSelectionPreviewed);
            }

            if (newChoice != null)
            {
                this._observers[side] = new PropertyObserver<OptionAdjustmentChoice<T>>(newChoice)
                                            .RegisterHandler(c => c.SelectedSide, c =>
                                            {
                                                this.OnPropertyChanged(nameof(this.SelectedSide));
                                            })
                                            .RegisterHandler(c => c.IsSelected, c =>
                                            {
                                                // The combined IsSelected is read again from the
                                                // mediator before the change is announced, so
                                                // listeners see the new value.
                                                this.RefreshIsSelected();
                                                this.OnPropertyChanged(nameof(this.IsSelected));
                                            })
                                            .RegisterHandler(c => c.IsEnabled, c => this.RefreshChoiceEnabled())
                                            .RegisterHandler(c => c.IsSelectionPreviewed, c =>
                                            {
                                                this.OnPropertyChanged(nameof(this.SidePreviewed));
                                            });
            }

            // The slot is stored before the refreshes run, because RefreshChoiceEnabled reads the
            // slots.
            this._singleSideChoices[side] = newChoice;

            this.RefreshChoiceEnabled();
            this.RefreshIsSelected();
        }

        private void RefreshChoiceEnabled()
        {
            // With no side choices bound, or none of them enabled, the result is false.
            var enabled = false;
            foreach (Side side in SideHelper.BinauralSingleSideIterator)
            {
                if (this._singleSideChoices[side] != null)
                {
                    enabled |= this._singleSideChoices[side].IsEnabled;
                }
            }

            this.IsEnabled = enabled;
        }

        public override string ToolTip
        {
            get
            {
                // An empty or null custom tooltip falls back to the base tooltip, so passing null
                // to SetCustomBinauralTooltip restores the default.
                if (string.IsNullOrEmpty(this._customBinauralTooltip))
                    return base.ToolTip;
                else
                    return this._customBinauralTooltip;
            }
        }

        public void SetCustomBinauralTooltip(string tt)
        {
            this._customBinauralTooltip = tt;
            this.OnPropertyChanged(nameof(this.ToolTip));
        }
    }
}
