namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
    using ProFit.Application.FittingLogicCore.EventTransactions;
    using ProFit.Application.FittingLogicCore.SessionNotes;
    using ProFit.Application.FittingViews.AdjustmentBinding;
    using ProFit.Framework.Components;
    using ProFit.Framework.Utils;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IEventTransactionManager = ProFit.Application.FittingViews.IEventTransactionManager;

    /// <summary>
    /// Monaural instance of View model for a status that represents an adjustable value
    /// </summary>
    public class MonauralStatusAdjustmentViewModel<T> : MonauralStatusObjectViewModel
    {
        #region Membervaribles

        /// <summary>
        /// May be null during log replay; every use must check for it.
        /// </summary>
        private readonly IAdjustment<T> _adjustment;
        /// <summary>
        /// Optional display order; when null, items keep the position map order.
        /// </summary>
        private readonly IList<T> _orderedPositions;
        private readonly IEventTransactionManager _eventTransactionManager;
        private List<AdjustmentStatusValue<T>> _items;

        /// <summary>
        /// Cancel function for position changes
        /// </summary>
        public CancelPositionChangeFunc<T> CancelPositionChangeFunc { get; set; }

        /// <summary>
        /// A position adjustment will never be <c>null</c>, but it could have <c>null</c> text and key which were set by the constructor
        /// </summary>
        private AdjustmentStatusValue<T> _selectedValue = new AdjustmentStatusValue<T>(default, string.Empty);
        #endregion Membervariables

        #region Constructor

        /// <summary>
        /// Constructor that takes in an adjustment that it will live sync to
        /// </summary>
        /// <param name="side">The side we are monitoring adjustments for</param>
        /// <param name="adjustment">The adjustment that we will use to keep the info on this object updated</param>
        /// <param name="orderedPositions">The list of positions that this adjustment will be in and what order they should be in</param>
        public MonauralStatusAdjustmentViewModel(Side side, IAdjustment<T> adjustment, IList<T> orderedPositions, IEventTransactionManager eventTransactionManager)
            : base(side)
        {
            IsEnabled = true;
            this.AdjustmentSupport = AdjustmentSupport.Supported;
            this.ImageSupport = false;
            _adjustment = adjustment;
            _orderedPositions = orderedPositions;
            // The transaction manager is required even when the adjustment is null, because
            // SelectedValue always opens a transaction.
            _eventTransactionManager = eventTransactionManager.ThrowIfNull(nameof(eventTransactionManager));

            // Discovered that the adjustment can be null during log replay, so have to check for it
            if (_adjustment != null)
            {
                // Subscribing keeps the list and selection in step with changes made elsewhere;
                // Dispose must remove this handler or the adjustment keeps this view model alive.
                _adjustment.PositionChanged += Adjustment_PositionChanged;
            }

            // Fills Items before first binding; with a null adjustment, Items stays null.
            RefreshAvailableItems();
        }
        #endregion Constructor

        #region Public Function Overrides

        /// <summary>
        /// Function that disposes the adjustment object
        /// </summary>
        public override void Dispose()
        {
            if (_adjustment != null)
            {
                _adjustment.PositionChanged -= Adjustment_PositionChanged;
            }
        }
        #endregion Public Function Overrides

        #region Private Functions
        /// <summary>
        /// Handles the Adjustment_PositionChanged
        /// </summary>
        /// <param name="sender">The sending object</param>
        /// <param name="e">Any event arguments associated with this event handler</param>
        void Adjustment_PositionChanged(object sender, EventArgs e)
        {
            // Any position change rebuilds the whole list, because enabled positions and labels
            // may change with it.
            RefreshAvailableItems();
        }

        /// <summary>
        /// Function that refreshes the available positions on the adjustment
        /// </summary>
        public void RefreshAvailableItems()
        {
            // With no adjustment, Items and the selection keep their previous values.
            if (_adjustment == null)
            {
                return;
            }
            List<AdjustmentStatusValue<T>> items = new List<AdjustmentStatusValue<T>>();
            foreach (var posItem in _adjustment.PositionMap.ToOrderedEnumerable())
            {
                // Disabled positions are left out of the list, so the current position may be
                // missing from it.
                if (_adjustment.PositionMap[posItem.Key].Enabled)
                {
                    var statusValue = new AdjustmentStatusValue<T>(posItem.Key, _adjustment.GetCatLabelForPosition<T>(posItem.Key), _adjustment.GetCatTooltipForPosition<T>(posItem.Key));
                    items.Add(statusValue);
                    // If the current position is disabled or absent, _selectedValue keeps its
                    // earlier value instead of being cleared.
                    if (EqualityComparer<T>.Default.Equals(posItem.Key, _adjustment.Position))
                    {
                        _selectedValue = statusValue;
                    }
                }
            }
            // Keys not in _orderedPositions get IndexOf -1 and therefore sort first; OrderBy is
            // stable, so those keep their map order.
            Items = _orderedPositions != null ? items.OrderBy(x => _orderedPositions.IndexOf(x.Key)).ToList() : items;
            // Raised without a setter call because the setter would write the position back to the
            // device.
            OnPropertyChanged(nameof(SelectedValue));
        }
        #endregion Private Functions

        #region Public Properties

        /// <summary>
        /// Whether or not this adjustment in enabled.  This is basically if the Sound or process
        /// for this adjustment is enabled
        /// </summary>
        public bool IsEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Name of this adjustment as it appears in the status category list
        /// For the customSoundID, this will be the Custom Sound Name
        /// For the customProcessID, this will be the Custom Process Name
        /// For non-custom adjustments, this is an english title of this adjustment
        /// </summary>
        public string AdjustmentName
        {
            get;
            set;
        }

        /// <summary>
        /// Tooltip for the adjustment status
        /// </summary>
        public string ToolTip
        {
            get;
            set;
        }

        /// <summary>
        /// The text that should be used for the undo
        /// </summary>
        public string UndoText
        {
            get;
            set;
        }

        /// <summary>
        /// The session notes adjustment tracked by this adjustment
        /// </summary>
        public SessionNotesAdjustment SessionNotesAdjustment
        {
            get;
            set;
        }

        /// <summary>
        /// Other side adjustment that is linked to this adjustment
        /// </summary>
        public MonauralStatusAdjustmentViewModel<T> OtherSideAdjustment { get; set; }

        /// <summary>
        /// A collection of items describing the available positions and the current selected position --- may be in a custom order
        /// </summary>
        public List<AdjustmentStatusValue<T>> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        /// <summary>
        /// The currently selected position on the adjustment, or the UI property in our case "SelectedValue"
        /// </summary>
        public AdjustmentStatusValue<T> SelectedValue
        {
            get => _selectedValue;
            set
            {
                // Struct equality compares key, text and tooltip, so re-selecting the current item
                // does nothing.
                if (!_selectedValue.Equals(value))
                {
                    // Only a linked other side with a real adjustment makes the change binaural.
                    var hasOtherSide = OtherSideAdjustment?._adjustment != null;
                    FittingSide targetSide = hasOtherSide ? FittingSide.Binaural : Side.ToFittingSide();
                    // A veto sends a deferred notification so the control rereads the old value
                    // after the current binding update finishes; a synchronous raise would be
                    // ignored mid-update.
                    if (CancelPositionChangeFunc != null && CancelPositionChangeFunc(targetSide, value.Key, null))
                    {
                        global::System.Windows.Application.Current.Dispatcher.BeginInvoke(new global::System.Action(() => { OnPropertyChanged(nameof(SelectedValue)); }), global::System.Windows.Threading.DispatcherPriority.Background);
                        return;
                    }

                    // The pair holds the sides being changed, so the session note and undo entry
                    // cover both ears when linked.
                    var adjustments = new Pair<IAdjustment<T>> { [Side] = _adjustment };
                    if (hasOtherSide)
                    {
                        adjustments[OtherSideAdjustment.Side] = OtherSideAdjustment._adjustment;
                    }
                    
                    var eventTransactionContext = SessionNotesEventTransactionContextFactory.CreateEventTransactionContext(
                        SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment),
                        adjustments,
                        value.Key,
                        adjustments.SupportedSide,
                        string.IsNullOrEmpty(UndoText) ? value.Text : UndoText);

                    // Both position writes happen inside one transaction, so a binaural change
                    // becomes a single undo step.
                    using (hasOtherSide ? _eventTransactionManager.CreateBinauralEventTransaction(eventTransactionContext) : _eventTransactionManager.CreateMonauralEventTransaction(eventTransactionContext, Side))
                    {
                       // Writing the position raises PositionChanged, which refreshes Items and
                       // SelectedValue on this view model.
                       _adjustment.Position = value.Key;

                       if (hasOtherSide)
                        {
                            OtherSideAdjustment._adjustment.Position = value.Key;
                        }
                    }
                }
            }
        }


        #endregion Public Properties

        /// <summary>
        /// Combines the displayed fields with the usual 17/31 scheme; for example, with only the
        /// first value non-null and hashing to 5, the first step gives 17*31+5 = 532.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 17;
            var values = new List<object>();
            values.Add(this.AdjustmentName);
            values.Add(this.IsEnabled);
            values.Add(this.ToolTip);
            values.Add(this.SelectedValue);
            values.Add(this.Items?.Count);
            // Items uses reference hashing, so a rebuilt list changes the hash even when its
            // contents are the same.
            values.Add(this.Items);

            foreach (var val in values)
            {
                hashCode = (hashCode * 31) + (val?.GetHashCode() ?? 0);
            }

            return hashCode;
        }
    }
}
