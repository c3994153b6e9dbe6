/*
 * Presents a left and a right OptionAdjustmentViewModel as one binaural adjustment. It builds a
 * merged list of BinauralOptionAdjustmentChoice objects whose entries are matched to each side's
 * choice by Position. The constructor subscribes to both sides' PropertyChanged and builds the
 * list at once. Later changes are forwarded or trigger a rebuild. Selecting a binaural choice
 * selects the choice with the same Position on each side. The mediator can ask for notifications
 * and rebuilds to be skipped while the two sides briefly have different choice counts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class BinauralOptionAdjustmentViewModel<T> : Zenrovio.Shared.Framework.MVVM.PropertyChangedViewModel, NGIOptionAdjustmentViewModel<T>
    {
        #region Members

        // Two lists that will be populated and iterated when adjustments are being performed.
        private List<OptionAdjustmentChoice<T>> _rightChoices;
        private List<OptionAdjustmentChoice<T>> _leftChoices;

        // Reference to the right and left context.
        private readonly OptionAdjustmentViewModel<T> _rightContext;
        private readonly OptionAdjustmentViewModel<T> _leftContext;

        // Reference to the shared mediator instance.
        private readonly OptionAdjustmentMediator<T> _mediator;

        /// <summary>
        /// Decides whether IsEnabled needs one side enabled (OR) or both sides enabled.
        /// </summary>
        private readonly BinauralEnablingMode _binauralEnablingLogic;

        #endregion

        #region Constructor/Finalizer
        /// <summary>
        /// Chains with no merge, sort or child-adjustment functions, so RefreshAvailableChoices
        /// takes the branch that mirrors the right side's choices.
        /// </summary>
        public BinauralOptionAdjustmentViewModel(
            OptionAdjustmentMediator<T> mediator,
            OptionAdjustmentViewModel<T> rightContext,
            OptionAdjustmentViewModel<T> leftContext,
            BinauralEnablingMode binauralEnablingLogic = BinauralEnablingMode.OR)
            : this(mediator, rightContext, leftContext, null, null, null)
        {
            // Set after the chained constructor has already built the choices, which is harmless
            // because RefreshAvailableChoices does not read this field.
            _binauralEnablingLogic = binauralEnablingLogic;
        }

        /// <summary>
        /// Creates a BinauralOptionAdjustmentViewModel.
        /// </summary>
        /// <param name="rightContext">The OptionAdjustmentViewModel containing information pertinent to the right device.</param>
        /// <param name="leftContext">The OptionAdjustmentViewModel containing information pertinent to the left device.</param>
        /// <exception cref="BinauralDifferencesNotSupportedException">Thrown when the available choices differ on each side.</exception>
        public BinauralOptionAdjustmentViewModel(
            OptionAdjustmentMediator<T> mediator,
            OptionAdjustmentViewModel<T> rightContext,
            OptionAdjustmentViewModel<T> leftContext,
            Func<IEnumerable<NGIOptionAdjustmentChoice<T>>, IEnumerable<NGIOptionAdjustmentChoice<T>>, IEnumerable<NGIOptionAdjustmentChoice<T>>> mergeChoices,
            Func<IEnumerable<NGIOptionAdjustmentChoice<T>>, IEnumerable<NGIOptionAdjustmentChoice<T>>> sortChoices,
            Func<T, NGIOptionAdjustmentViewModel<T>> getChildAdjustment)
        {
            // Initialize properties
            _mediator = mediator;
            // The contexts must be assigned before RefreshAvailableChoices runs below, because it
            // reads both sides' AvailableChoices.
            _rightContext = rightContext;
            _leftContext = leftContext;
            _mergeChoices = mergeChoices;
            _sortChoices = sortChoices;
            _getChildAdjustment = getChildAdjustment;

            // Add property changed events so that they can be propogated up to the active view.
            _leftContext.PropertyChanged += AdjustmentViewModel_PropertyChanged;
            _rightContext.PropertyChanged += AdjustmentViewModel_PropertyChanged;
            RefreshAvailableChoices();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Order matters: the right side is visited first, so in merged names the right name comes
        /// before the left one.
        /// </summary>
        private readonly IEnumerable<FittingSide> _choiceSides = new[] { FittingSide.Right, FittingSide.Left };

        public string AdjustmentName { get; set; }

        /// <summary>
        /// With no binaural selection, the tooltip is shared only when both sides have selected
        /// choices with the same name. For example, left "Mild" and right "Mild" gives the left
        /// choice's tooltip, while left "Mild" and right "Strong" gives an empty string.
        /// </summary>
        public string ToolTip
        {
            get
            {
                if (SelectedChoice != null) return SelectedChoice.ToolTip;

                OptionAdjustmentChoice<T> leftToolTip = _leftChoices.First(o => o.IsSelected);
                OptionAdjustmentChoice<T> rightToolTip = _rightChoices.First(o => o.IsSelected);
                OptionAdjustmentChoice<T> isEqual = (leftToolTip != null && leftToolTip.Name == rightToolTip.Name) ? leftToolTip : null;


                OptionAdjustmentChoice<T> selectedChoice = (_availableChoices.FirstOrDefault(o => o.IsSelected && o.Side == FittingSide.Binaural) ?? isEqual);
                try
                {
                    return selectedChoice != null ? selectedChoice.ToolTip : string.Empty;
                }
                catch { return string.Empty; }
            }
        }

        public IEnumerable<NGIOptionAdjustmentChoice<T>> AvailableChoices { get { return _availableChoices; } }

        /// <summary>
        /// Follows the same fallback as ToolTip but returns the name. It returns the common name
        /// when both sides' selected choices match, and an empty string otherwise.
        /// </summary>
        public string BinauralDisplayText
        {
            get
            {
                if (SelectedChoice != null) return SelectedChoice.Name;

                OptionAdjustmentChoice<T> leftToolTip = _leftChoices.First(o => o.IsSelected);
                OptionAdjustmentChoice<T> rightToolTip = _rightChoices.First(o => o.IsSelected);
                OptionAdjustmentChoice<T> isEqual = (leftToolTip != null && leftToolTip.Name == rightToolTip.Name) ? leftToolTip : null;

                OptionAdjustmentChoice<T> selectedChoice = (_availableChoices.FirstOrDefault(o => o.IsSelected && o.Side == FittingSide.Binaural) ?? isEqual);
                return selectedChoice == null ? string.Empty : selectedChoice.Name;
            }
        }

        public bool ShouldDisplayBinaurally
        {
            get
            {
                // Display binaurally if we have a selected choice.
                if (SelectedChoice != null) return true;

                // Or if both ears share the same enabled state and each has only a single choice.
                return _leftContext.IsEnabled == _rightContext.IsEnabled && _leftChoices.Count == 1 && _rightChoices.Count == 1;
            }
        }
        /// <summary>
        /// The getter returns only a choice marked as both selected and Binaural-sided. A choice
        /// that exists on just one side never counts as the binaural selection.
        /// </summary>
        public NGIOptionAdjustmentChoice<T> SelectedChoice
        {
            get
            {
                return _availableChoices.FirstOrDefault(o => o.IsSelected && o.Side == FittingSide.Binaural);
            }
            set
            {
                // Null selects nothing and only raises the change notifications.
                if (value != null)
                {
                    // First locate the correct choice for each side.
                    foreach (FittingSide side in _choiceSides)
                    {
                        // Matching is by Position through object.Equals. A side with no choice at
                        // that Position is left unchanged, and choices already selected are not
                        // set again.
                        OptionAdjustmentChoice<T> choice = GetChoices(side).FirstOrDefault(o => Equals(o.Position, value.Position));
                        if (choice != null && !choice.IsSelected)
                        {
                            choice.IsSelected = true;
                        }
                    }
                }

                OnPropertyChanged("SelectedChoice");

                OnPropertyChanged("SelectedChoice");
                OnPropertyChanged("ToolTip");
            }
        }
        /// <summary>
        /// Always true for the binaural wrapper.
        /// </summary>
        public bool IsAdjustmentActive
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// For example, with left enabled and right disabled, OR mode gives true and the other mode
        /// gives false.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                // Enabled if *any* size is enabled.
                if (_binauralEnablingLogic == BinauralEnablingMode.OR) return _leftContext.IsEnabled || _rightContext.IsEnabled;

                // Enabled only if *both* sides are enabled
                return _leftContext.IsEnabled && _rightContext.IsEnabled;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Unsubscribes before disposing the side contexts, so their teardown cannot call back into
        /// this instance. It then unwires every binaural choice built so far.
        /// </summary>
        public void Dispose()
        {
            // Release handlers.
            _leftContext.PropertyChanged -= AdjustmentViewModel_PropertyChanged;
            _rightContext.PropertyChanged -= AdjustmentViewModel_PropertyChanged;

            _leftContext.Dispose();
            _rightContext.Dispose();
            if (_availableChoices != null)
            {
                foreach (BinauralOptionAdjustmentChoice<T> item in _availableChoices)
                {
                    item.UnWireHandlers();
                }
            }
        }
                
        /// <summary>
        /// Relays side changes. IsEnabled is re-raised as is, SelectedChoice also refreshes
        /// ToolTip, and AvailableChoices rebuilds the merged list.
        /// </summary>
        private void AdjustmentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsEnabled")
            {
                OnPropertyChanged("IsEnabled");
            }
            // While the mediator tolerates a temporary count mismatch, selection notifications are
            // suppressed, because the binaural list may not match the sides yet.
            if (e.PropertyName == "SelectedChoice")
            {

                // Don't fire off if the count doesn't match and the mediator tells us it's valid to do so.
                if (_leftChoices.Count != _rightChoices.Count && _mediator.IgnoreTemporaryNonMatchingChoiceCount())
                {
                    return;
                }
                
                OnPropertyChanged("SelectedChoice");

                OnPropertyChanged("SelectedChoice");
                OnPropertyChanged("ToolTip");
            }
            if (e.PropertyName == "AvailableChoices")
            {

                RefreshAvailableChoices();
            }
        }

        /// <summary>
        /// Rebuilds _availableChoices from snapshots of both sides. A sort function selects a
        /// merged list with per-position names and sides. Otherwise the right list is mirrored as
        /// Binaural, provided the counts or enabled counts agree; if not, the instance tears itself
        /// down and throws.
        /// </summary>
        private void RefreshAvailableChoices()
        {
            // Cast throws InvalidCastException if a side exposes a choice that is not an
            // OptionAdjustmentChoice<T>.
            _leftChoices = _leftContext.AvailableChoices.Cast<OptionAdjustmentChoice<T>>().ToList();
            _rightChoices = _rightContext.AvailableChoices.Cast<OptionAdjustmentChoice<T>>().ToList();

            // Don't fire off if the count doesn't match and the mediator tells us it's valid to do so.
            if (_rightChoices.Count != _leftChoices.Count && _mediator.IgnoreTemporaryNonMatchingChoiceCount())
            {
                // Keeps the previous list as it is, or starts an empty one on first build, and
                // returns without unwiring or notifying.
                _availableChoices = _availableChoices ?? new List<BinauralOptionAdjustmentChoice<T>>();
                return;
            }

            // Old choices are unwired before being replaced so they stop reacting to their side
            // choices.
            if (_availableChoices != null)
            {
                foreach (BinauralOptionAdjustmentChoice<T> item in _availableChoices)
                {
                    item.UnWireHandlers();
                }
            }
            IEnumerable<NGIOptionAdjustmentChoice<T>> sourceChoices = null;
            Func<NGIOptionAdjustmentChoice<T>, string> getName = null;
            Func<NGIOptionAdjustmentChoice<T>, FittingSide> getSide = null;

            if (_sortChoices != null)
            {
                // A non-null sort function is what selects this branch, and the merge function is
                // called without a check, so both must be supplied together. The merge receives
                // the right list first.
                sourceChoices = _sortChoices(_mergeChoices(_rightChoices, _leftChoices));

                // Builds the display name from the side choices at the same Position, right first.
                // Right "Low" and left "High" with equal selection state gives "Low/High". Right
                // unselected and left selected gives "High". Right selected and left unselected
                // keeps "Low". A position found on only one side takes that side's name.
                getName = (sourceChoice) =>
                {
                    string name = string.Empty;
                    bool isSelected = false;
                    foreach (FittingSide side in _choiceSides)
                    {
                        OptionAdjustmentChoice<T> item = GetChoices(side).FirstOrDefault(o => object.Equals(o.Position, sourceChoice.Position));
                        if (item != null)
                        {
                            if (name == string.Empty)
                            {
                                name = item.Name; isSelected = item.IsSelected;
                            }
                            else if (name != item.Name && isSelected == item.IsSelected)
                            {
                                name = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}/{1}", name, item.Name); 
                            }
                            else if(!isSelected )
                            {
                                name= item.Name;
                            }

                        }
                    }
                    return name;
                };
                // Adds each side that has a choice at the position and returns the combined side.
                // Choices present on only one side therefore carry that side rather than a shared
                // one.
                getSide = (sourceChoice) =>
                {
                    SideHelper side = new SideHelper();
                    foreach (FittingSide otherSide in _choiceSides)
                    {
                        if (GetChoices(otherSide).FirstOrDefault(o => object.Equals(o.Position, sourceChoice.Position)) != null)
                        {
                            side.Add(otherSide);
                        }
                    }

                    return side.Side;
                };
            }
            else if (_rightChoices.Count == _leftChoices.Count || (_rightChoices.Where(x => x.IsEnabled == true).Count() == _leftChoices.Where(x => x.IsEnabled == true).Count()))
            {
                // Reached when counts match, or when enabled counts match. For example, right with
                // 4 choices and left with 3, each having 3 enabled, is accepted, and all 4 right
                // choices are used.
                sourceChoices = _rightChoices.Cast<NGIOptionAdjustmentChoice<T>>();
                getName = sourceChoice => sourceChoice.Name;
                getSide = sourceChoice => FittingSide.Binaural;
            }
            else
            {
                // Unsubscribes and disposes both side contexts before throwing, so the instance
                // cannot be used afterwards.
                Dispose();
                throw new BinauralDifferencesNotSupportedException("Binaural adjustments with different side adjustments was not specified.");
            }


            List<BinauralOptionAdjustmentChoice<T>> availableChoices = new List<BinauralOptionAdjustmentChoice<T>>();
            // sourceChoice is declared inside the loop, so each GetToolTip lambda captures its own
            // source choice.
            for (int i = 0; i < sourceChoices.Count(); i++)
            {
                NGIOptionAdjustmentChoice<T> sourceChoice = sourceChoices.ElementAt(i);
                // RightChoice and LeftChoice are linked by Position and are null on a side that
                // has no choice there. ChildAdjustment is null when no child factory was given.
                BinauralOptionAdjustmentChoice<T> choice = new BinauralOptionAdjustmentChoice<T>
                {
                    Name = getName(sourceChoice),
                    Position = sourceChoice.Position,
                    GroupName = sourceChoice.GroupName,
                    Index = sourceChoice.Index,
                    Side = getSide(sourceChoice),
                    IsSelectionPreviewed = false,
                    OptionAdjustmentMediator = _mediator,
                    GetToolTip = (c, tts) => sourceChoice.ToolTip,
                    ChildAdjustment = _getChildAdjustment?.Invoke(sourceChoice.Position),
                    RightChoice = _rightChoices.FirstOrDefault(o => Equals(o.Position, sourceChoice.Position)),
                    LeftChoice = _leftChoices.FirstOrDefault(o => Equals(o.Position, sourceChoice.Position))
                };
                availableChoices.Add(choice);
            }
            _availableChoices = availableChoices;
            OnPropertyChanged("AvailableChoices");

            OnPropertyChanged("AvailableChoices");
        }
        /// <summary>
        /// Any side other than Right, including Binaural, yields the left list.
        /// </summary>
        private List<OptionAdjustmentChoice<T>> GetChoices( FittingSide side)
        {
            return side == FittingSide.Right ? _rightChoices : _leftChoices;
        }

        #endregion

        #region IOptionAdjustmentViewModel Explicit Implementation (Obsolete)

        /// <summary>
        /// Returns the same list as the generic AvailableChoices.
        /// </summary>
        [Obsolete("Use IEnumerable<NGIOptionAdjustmentChoice<T>> AvailableChoices instead.")]
        System.Collections.Generic.IEnumerable<IOptionAdjustmentChoice> IOptionAdjustmentViewModel.AvailableChoices
        {
            get { return _availableChoices; }
        }

        [Obsolete("Use NGIOptionAdjustmentChoice<T> SelectedChoice instead.")]
        IOptionAdjustmentChoice IOptionAdjustmentViewModel.SelectedChoice
        {
            get
            {
                return _availableChoices.FirstOrDefault(o => o.IsSelected && o.Side == FittingSide.Binaural);
            }
            // Selection through the old interface is refused, so callers must use the generic
            // SelectedChoice setter.
            set { throw new InvalidOperationException(@"This setter is obsolete. Use NGIOptionAdjustmentChoice SelectedChoice instead."); }
        }

        #endregion

        private List<BinauralOptionAdjustmentChoice<T>> _availableChoices;
        /// <summary>
        /// Merge, sort and child-adjustment functions are null when built through the four-argument
        /// constructor.
        /// </summary>
        private Func<IEnumerable<NGIOptionAdjustmentChoice<T>>, IEnumerable<NGIOptionAdjustmentChoice<T>>, IEnumerable<NGIOptionAdjustmentChoice<T>>> _mergeChoices;
        private Func<IEnumerable<NGIOptionAdjustmentChoice<T>>, IEnumerable<NGIOptionAdjustmentChoice<T>>> _sortChoices;
        private Func<T, NGIOptionAdjustmentViewModel<T>> _getChildAdjustment;
    }
}
