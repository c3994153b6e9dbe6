/*
 * Builds and keeps the list of selectable choices for one side of an option adjustment whose
 * positions have type T, and tracks which choice is selected. Construction registers this instance
 * with the OptionAdjustmentMediator under its Side. It also subscribes to the adjustment, its
 * position map, an optional preset environment adjustment and the mediator. Most of these events
 * end in RefreshAvailableChoices, which walks the position map and asks the mediator which
 * positions are visible and how to name them. It sorts them with the supplied delegate, then
 * either publishes the new list or discards it. It then recomputes each choice's enabled and
 * selected state from the adjustment's Position. A position-list change instead has the mediator
 * rebuild the opposite side.
 */
using Newtonsoft.Json;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class OptionAdjustmentViewModel<T> : PropertyChangedViewModel, NGIOptionAdjustmentViewModel<T>
    {
        /// <summary>
        /// Applied to the unsorted list on every refresh; its output order becomes the order of
        /// AvailableChoices and takes part in the check that decides whether the list is replaced.
        /// </summary>
        private readonly Func<IEnumerable<NGIOptionAdjustmentChoice<T>>, IEnumerable<NGIOptionAdjustmentChoice<T>>> _sortChoices;
        protected readonly OptionAdjustmentMediator<T> _Mediator;
        private readonly ToolTipSource _toolTipSource;
        private readonly IAdjustment<EnvironmentName> _presetEnvironmentAdjustment;

        private bool _isEnabled;
        private NGIOptionAdjustmentChoice<T> _selectedChoice;

        public FittingSide Side { get; set; }

        protected internal IAdjustment<T> OptionAdjustment { get; }

        /// <summary>
        /// With createChoicesImmediately false, AvailableChoices stays empty until a caller runs
        /// RefreshAvailableChoices; when true, the first build forces recreation.
        /// </summary>
        public OptionAdjustmentViewModel(OptionAdjustmentMediator<T> mediator, FittingSide side, IAdjustment<T> adjustment, ToolTipSource toolTipSource, Func<IEnumerable<NGIOptionAdjustmentChoice<T>>, IEnumerable<NGIOptionAdjustmentChoice<T>>> sortChoices, IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null, bool createChoicesImmediately = true)
        {
            OptionAdjustment = adjustment;
            _Mediator = mediator;
            Side = side;
            _toolTipSource = toolTipSource;
            _sortChoices = sortChoices;
            _presetEnvironmentAdjustment = presetEnvironmentAdjustment;

            Initialize(createChoicesImmediately);
        }

        private void Initialize(bool createChoicesImmediately)
        {
            // Stores this instance as the mediator's view model for Side before any event can
            // arrive.
            _Mediator.AdjustmentViewModels[Side] = this;
            OptionAdjustment.PositionChanged += OptionAdjustment_PositionChanged;
            OptionAdjustment.EnabledChanged += OptionAdjustment_EnabledChanged;
            OptionAdjustment.PositionMap.AnyPositionItemChanged += PositionMap_AnyPositionItemChanged;

            if (_presetEnvironmentAdjustment != null)
            {
                _presetEnvironmentAdjustment.PositionChanged += PresetEnvironmentAdjustment_PositionChanged;
            }

            // PositionListChanged exists only on IFittingAdjustment<T>, so other adjustments never
            // trigger the cross-side rebuild.
            if (OptionAdjustment is IFittingAdjustment<T>)
                ((IFittingAdjustment<T>)OptionAdjustment).PositionListChanged += Adjustment_PositionListChanged;

            _Mediator.SelectionPreviewedPositionChanged += Mediator_SelectionPreviewedPositionChanged;

            if (createChoicesImmediately)
            {
                RefreshAvailableChoices(true);
            }
        }

        private void PositionMap_AnyPositionItemChanged(object sender, EventArgs e)
        {
            RefreshAvailableChoices();
        }

        private void OptionAdjustment_EnabledChanged(object sender, EventArgs e)
        {
            RefreshAvailableChoices();
        }

        private void OptionAdjustment_PositionChanged(object sender, PositionChangedEventArgs<T> e)
        {
            RefreshAvailableChoices();
        }

        /// <summary>
        /// With no preset adjustment the null-conditional comparison is false, so the preset counts
        /// as not disabled.
        /// </summary>
        private bool IsParentPresetDisabled()
        {
            return _presetEnvironmentAdjustment?.Position == EnvironmentName.Disabled;
        }


        /// <summary>
        /// Acts only when the event's side includes this Side; each choice is cast to
        /// OptionAdjustmentChoice&lt;T&gt;, so choices made by an overridden CreateChoice must be
        /// of that type here.
        /// </summary>
        private void Mediator_SelectionPreviewedPositionChanged(object sender, SideEventArgs e)
        {
            if (e.Side.IsSideIncluded(Side))
            {
                foreach (var choice in AvailableChoices)
                {
                    ((OptionAdjustmentChoice<T>)choice).RefreshSelectionPreviewed();
                }
            }
        }

        /// <summary>
        /// View models wrapping the same adjustment produce the same hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return OptionAdjustment.GetHashCode();
        }

        /// <summary>
        /// Removes each subscription made in Initialize, then releases the child adjustment and
        /// handlers of each current choice.
        /// </summary>
        public virtual void Dispose()
        {
            OptionAdjustment.PositionChanged -= OptionAdjustment_PositionChanged;
            OptionAdjustment.EnabledChanged -= OptionAdjustment_EnabledChanged;
            OptionAdjustment.PositionMap.AnyPositionItemChanged -= PositionMap_AnyPositionItemChanged;

            if (_presetEnvironmentAdjustment != null)
            {
                _presetEnvironmentAdjustment.PositionChanged -= PresetEnvironmentAdjustment_PositionChanged;
            }

            if (OptionAdjustment is IFittingAdjustment<T>)
                ((IFittingAdjustment<T>)OptionAdjustment).PositionListChanged -= Adjustment_PositionListChanged;

            _Mediator.SelectionPreviewedPositionChanged -= Mediator_SelectionPreviewedPositionChanged;

            foreach (IOptionAdjustmentChoice choice in AvailableChoices)
            {
                choice.ChildAdjustment?.Dispose();
                choice.UnWireHandlers();
            }
        }

        private void PresetEnvironmentAdjustment_PositionChanged(object sender, PositionChangedEventArgs<EnvironmentName> e)
        {
            if (e.NewPosition == EnvironmentName.Disabled || e.OldPosition == EnvironmentName.Disabled)
            {
                RefreshAvailableChoices();
            }
        }

        /// <summary>
        /// A change to this side's position list makes the mediator rebuild the opposite side, with
        /// recreation forced.
        /// </summary>
        private void Adjustment_PositionListChanged(object sender, EventArgs e)
        {
            _Mediator.RefreshAvailableChoices(Side.OtherSide(), true);
        }

        protected virtual object GetIdFromIndex(int index)
        {
            // Finds the first position whose map item is the same item (== comparison) as the one
            // at index and returns its text; if none matches, the text of default(T) is returned,
            // which is null for reference types.
            return OptionAdjustment.PositionMap.OrderedPositions.FirstOrDefault(key => OptionAdjustment.PositionMap.OrderedPositionItems[index] == OptionAdjustment.PositionMap[key])?.ToString() ?? default(T)?.ToString();
        }

        protected virtual T GetPositionFromIndex(int index)
        {
            return OptionAdjustment.PositionMap.OrderedPositions[index];
        }

        /// <summary>
        /// Checks run in order: a disabled adjustment or a disabled preset parent disables every
        /// choice before the position's own flag is read.
        /// </summary>
        protected virtual bool IsChoiceEnabled(T position)
        {
            // IF the master adjustment is disabled, done here
            if (! OptionAdjustment.Enabled)
            {
                return false;
            }

            // IF parent preset is disabled, done here
            if (IsParentPresetDisabled())
            {
                return false;
            }

            return IsPositionEnabled(position);
        }

        protected virtual bool IsPositionEnabled(T position)
        {
            return OptionAdjustment.PositionMap[position].Enabled;
        }

        /// <summary>
        /// Refreshes the internal list of available choices based on the underlying option adjustment data source
        /// and updates the IsSelected statuses of those choices.
        /// </summary>
        public void RefreshAvailableChoices()
        {
            RefreshAvailableChoices(false);
        }

        /// <summary>
        /// Refreshes the internal list of available choices based on the underlying option adjustment data source
        /// and updates the IsSelected statuses of those choices.
        /// </summary>
        /// <param name="forceChoiceRecreation">If true, throws out the existing choice objects and creates new ones for the list. If false, existing choice objects will be updated as much as possible.</param>
        public virtual void RefreshAvailableChoices(bool forceChoiceRecreation)
        {
            // Build a new sorted collection of choices
            var choices = new List<NGIOptionAdjustmentChoice<T>>();
            // The index i selects the position, is passed to the mediator's name lookup, and is
            // stored on the choice as Index.
            for (int i = 0; i < OptionAdjustment.PositionMap.Count; i++)
            {
                T position = GetPositionFromIndex(i);

                // Check the OA Master Mediator to see if we should create one for the position at the current index
                if (_Mediator.IsChoiceVisible(Side, position))
                {
                    string name = _Mediator.GetMediatedNameFromOptionAdjustment(Side, i);
                    var choice = CreateChoice(position, i, name);
                    // An overriding CreateChoice can return null to leave that position out.
                    if (choice != null)
                        choices.Add(choice);
                }
            }

            choices = _sortChoices(choices).AsList();

            // Refresh the list now that it's done.
            if (forceChoiceRecreation || AvailableChoices.Count() != choices.Count || !AvailableChoices.SequenceEqual(choices))
            {
                // Unhook all the old choice objects to prevent memory leaks
                foreach (var choice in AvailableChoices)
                {
                    choice.UnWireHandlers();
                    choice.ChildAdjustment?.Dispose();
                }

                AvailableChoices = choices;
            }
            else
            {
                // When the lists match, the published objects are kept so existing bindings stay
                // attached, and the freshly built duplicates, never published, are released.
                foreach (var choice in choices)
                {
                    choice.UnWireHandlers();
                    choice.ChildAdjustment?.Dispose();
                }
            }

            // Update IsEnabled and IsSelected on all of the choices now.
            OptionAdjustmentChoice<T> selectedChoice = null;
            foreach (OptionAdjustmentChoice<T> choice in AvailableChoices)
            {
                // Positions are compared with EqualityComparer<T>.Default; with the adjustment at
                // position B, only choices whose Position equals B get true.
                bool selectedState = EqualityComparer<T>.Default.Equals(choice.Position, OptionAdjustment.Position);

                choice.IsEnabled = IsChoiceEnabled(choice.Position);
                // IsAdjustmentActive is always true here, so selectedState passes through
                // unchanged.
                choice.SetSelectedWithoutMediator(selectedState && IsAdjustmentActive);
                choice.RefreshIsSelected();

                // If several choices report selected, the last one in list order becomes the
                // selected choice.
                if (choice.IsSelected)
                    selectedChoice = choice;
            }

            // The field is set directly, bypassing the SelectedChoice setter, so the change
            // notifications are raised explicitly below.
            _selectedChoice = selectedChoice;

            OnPropertyChanged("SelectedChoice");
            OnPropertyChanged("ToolTip");
            OnPropertyChanged("IsAdjustmentActive");
            // IsEnabled follows the same two checks as IsChoiceEnabled but without any
            // per-position flag.
            IsEnabled = OptionAdjustment.Enabled && !IsParentPresetDisabled();
        }

        protected virtual NGIOptionAdjustmentChoice<T> CreateChoice()
        {
            return new OptionAdjustmentChoice<T>();
        }

        protected virtual NGIOptionAdjustmentChoice<T> CreateChoice(T position, int index, string mediatedName)
        {
            var choice = CreateChoice();

            // Only OptionAdjustmentChoice<T> instances are configured; other types from an
            // overridden parameterless CreateChoice are returned as created.
            if (choice is OptionAdjustmentChoice<T> oaChoice)
            {
                oaChoice.GroupName = _Mediator.GetGroupName(mediatedName);
                oaChoice.OptionAdjustmentMediator = _Mediator;
                oaChoice.Name = mediatedName;
                oaChoice.Index = index;
                oaChoice.Position = position;
                oaChoice.Side = Side;
                oaChoice.IsEnabled = IsChoiceEnabled(position);
                oaChoice.GetToolTip = GetToolTip;
            }

            return choice;
        }

        /// <summary>
        /// UseBaseTooltipForAllChoices gives every choice the adjustment-level tooltip; any other
        /// source asks for the tooltip of the choice's Position, and an empty or whitespace result
        /// becomes null.
        /// </summary>
        protected string GetToolTip(OptionAdjustmentChoice<T> choice, string toolTipSide)
        {
            string catTooltip;
            switch (_toolTipSource)
            {
                case ToolTipSource.UseBaseTooltipForAllChoices:
                    catTooltip = OptionAdjustment.GetCatTooltipForAdjustment();
                    break;
                case ToolTipSource.Default:
                default:
                    if (OptionAdjustment is FittingAdjustmentBase<T> adjustment)
                        catTooltip = ((IAdjustment<T>)adjustment).GetCatTooltipForPosition(choice.Position);
                    else
                        catTooltip = OptionAdjustment.GetCatTooltipForPosition(choice.Position);
                    break;
            }

            string customToolTip = catTooltip;

            if (!string.IsNullOrWhiteSpace(customToolTip))
            {
                return customToolTip;
            }

            return null;
        }

        public string ToolTip
        {
            get
            {
                // First, if we're here we want to ensure the tooltip is based on the selected
                // choice and not necessarily the master position.
                if (_selectedChoice != null)
                {
                    return _selectedChoice.ToolTip;
                }
                // No choice selected, this can occur when an empty option adjustment is displayed
                // during presets when the position is in an unknown state.

                // Returns the first selection, otherwise we cannot return the tooltip
                var selectedChoice = _availableChoices.FirstOrDefault(o => o.IsSelected);

                // Only reading the found choice's ToolTip is guarded; any exception there yields
                // null.
                try
                {
                    return selectedChoice?.ToolTip;
                }
                catch
                {
                    return null;
                }
            }
        }

        public string AdjustmentName { get; set; }

        public bool IsAdjustmentActive { get { return true; } }

        public IEnumerable<NGIOptionAdjustmentChoice<T>> AvailableChoices {
            get { return _availableChoices; }
            set {
                SetProperty(ref _availableChoices, value);
            }
        }
        private IEnumerable<NGIOptionAdjustmentChoice<T>> _availableChoices = new List<NGIOptionAdjustmentChoice<T>>();

        
        public bool IsEnabled { 
            get { return _isEnabled; }
            protected set
            {
                SetProperty(ref _isEnabled, value);
            }
        }

      public virtual NGIOptionAdjustmentChoice<T> SelectedChoice
      {
         get => _selectedChoice;
         // A null value is ignored. The target is looked up by Position in AvailableChoices, so
         // value may be a different object with the same position, and First throws when no choice
         // matches. A choice that is already selected at the adjustment's current position is
         // marked without the mediator; otherwise its IsSelected setter runs.
         set
         {
            // Only set the selected choice if we were passed a choice.
            if (value != null)
            {
               // If we're selecting the focused choice, do it quietly.
               var oaChoice = value.IsSelected && OptionAdjustment.Position.Equals(value.Position)
                  ? AvailableChoices.First(c => c.Position.Equals(value.Position)) as OptionAdjustmentChoice<T>
                  : null;

               if (oaChoice != null)
                  oaChoice.SetSelectedWithoutMediator(true);
               else
                  // Otherwise use the standard setter.
                  AvailableChoices.First(c => c.Position.Equals(value.Position)).IsSelected = true;

               OnPropertyChanged("ToolTip");
            }
         }
      }

        /// <summary>
        /// True whenever the last refresh recorded a selected choice.
        /// </summary>
        public bool ShouldDisplayBinaurally => SelectedChoice != null;

        /// <summary>
        /// Falls back to an empty string, never null, when nothing is selected.
        /// </summary>
        public string BinauralDisplayText => SelectedChoice?.Name ?? string.Empty;

        [Obsolete("Use IEnumerable<NGIOptionAdjustmentChoice<T>> AvailableChoices instead.")]
        IEnumerable<IOptionAdjustmentChoice> IOptionAdjustmentViewModel.AvailableChoices => _availableChoices.AsEnumerable<IOptionAdjustmentChoice>();

        [Obsolete("Use NGIOptionAdjustmentChoice<T> SelectedChoice instead.")]
        IOptionAdjustmentChoice IOptionAdjustmentViewModel.SelectedChoice { get => _selectedChoice; set => SelectedChoice = value as NGIOptionAdjustmentChoice<T>; }
    }
}
