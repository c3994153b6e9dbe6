/*
 * A bindable view model for one selectable option of an adjustment, identified by its Position and
 * its ear Side. Its selection and preview state mirror an OptionAdjustmentMediator shared between
 * choices. Setters push changes to the mediator, and the Refresh methods pull the mediator's state
 * back without pushing it again. Selecting can be vetoed by the mediator's cancellation check. The
 * tooltip comes from a caller-supplied delegate with a translated side word. Equality and hashing
 * use Name and Position only.
 */
using System;
using System.Diagnostics;
using System.Linq;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.UnhandledExceptions;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    /// <summary>
    /// The debugger display shows index, side and name, and adds "Selected" when the choice is
    /// selected.
    /// </summary>
    [DebuggerDisplay("{Index} {Side} {Name}{IsSelected ? \" Selected\" : \"\",nq}")]
    public class OptionAdjustmentChoice<T> : PropertyChangedViewModel, NGIOptionAdjustmentChoice<T>
    {
        #region Fields

        /// <summary>
        /// The mediator shared with the other choices of the same adjustment; it holds the real
        /// selection and preview state.
        /// </summary>
        private OptionAdjustmentMediator<T> _optionAdjustmentMediator;

        private string _name = string.Empty;

        private bool _isEnabled;
        private bool _isSelected;
        private bool _isSelectionPreviewed;

        private bool _showExternalDescription;

        #endregion Fields

        #region Properties

        public string Name
        {
            get
            {
                return this._name;
            }

            set
            {
                this.SetProperty(ref this._name, value, nameof(this.Name));
            }
        }

        public T Position { get; set; }

        public int Index { get; set; }

        public string GroupName { get; set; }

        public FittingSide Side { get; set; }

        public OptionAdjustmentMediator<T> OptionAdjustmentMediator
        {
            get
            {
                return this._optionAdjustmentMediator;
            }

            // The handler is removed from the old mediator before the new one is subscribed, so
            // repeated assignment does not leave stale subscriptions.
            set
            {
                if (this._optionAdjustmentMediator != null)
                {
                    this.UnWireHandlers();
                }

                this._optionAdjustmentMediator = value;
                this._optionAdjustmentMediator.SelectionPreviewedSideChanged += this.OptionAdjustmentMediator_SelectionPreviewedSideChanged;
            }
        }

        public IOptionAdjustmentViewModel ChildAdjustment { get; internal set; }

        /// <summary>
        /// Disabled choices have no tooltip. For enabled ones, GetToolTip and the mediator must be
        /// set: the delegate gets the translated preview-side word, and any "&lt;side&gt;" in its
        /// result is replaced by the same word.
        /// </summary>
        public virtual string ToolTip
        {
            get
            {
                if (this.IsEnabled)
                {
                    string sideText = this.GetToolTipSide();
                    return this.GetToolTip.Invoke(this, sideText)?.Replace("<side>", sideText);
                }
                else
                {
                    return null;
                }
            }
        }

        public Func<OptionAdjustmentChoice<T>, string, string> GetToolTip { get; set; }

        public bool IsEnabled
        {
            get => this._isEnabled;

            set
            {
                // The tooltip depends on IsEnabled, so it is announced only when the value really
                // changes.
                if (this.SetProperty(ref this._isEnabled, value, nameof(this.IsEnabled)))
                {
                    this.OnPropertyChanged(nameof(this.ToolTip));
                }
            }
        }

        public bool IsSelected
        {
            get => this._isSelected;

            // Routed through the mediator, so the stored value after setting may differ from the
            // value assigned, or the change may be vetoed.
            set => this.SetSelectedWithMediator(value, this.OptionAdjustmentMediator);
        }

        public bool IsSelectionPreviewed
        {
            get => this._isSelectionPreviewed;

            set => this.SetSelectionPreviewed(value, true);
        }

        public virtual FittingSide SelectedSide
        {
            get
            {
                if (!this.IsSelected)
                    return FittingSide.None;

                return this.Side;
            }

            set
            {
                // The setter can only select: a side that overlaps Side selects this choice, and
                // any other side leaves it untouched rather than deselecting.
                if (new SideHelper(value).DoesSideIntersect(this.Side))
                    this.IsSelected = true;
            }
        }

        public virtual FittingSide SidePreviewed
        {
            get
            {
                if (!this.IsSelectionPreviewed)
                    return FittingSide.None;

                return this.Side;
            }

            set
            {
                // Unlike SelectedSide, this setter can also clear: a side that does not overlap
                // Side sets the preview to false.
                this.IsSelectionPreviewed = new SideHelper(value).DoesSideIntersect(this.Side);
            }
        }

        public bool ShowExternalDescription
        {
            get => this._showExternalDescription;
            set => this.SetProperty(ref this._showExternalDescription, value, nameof(this.ShowExternalDescription));
        }

        /// <summary>
        /// Returns the Position's string form and throws if Position is null.
        /// </summary>
        [Obsolete("Use T position instead")]
        public object ID
        {
            get
            {
                return this.Position.ToString();
            }
        }

        [Obsolete]
        public double Taper { get; set; }

        /// <summary>The meta-data associated with this option</summary>
        public object Tag { get; set; }

        #endregion Properties

        public void UnWireHandlers()
        {
            this.OptionAdjustmentMediator.SelectionPreviewedSideChanged -= this.OptionAdjustmentMediator_SelectionPreviewedSideChanged;
        }
        
        /// <summary>
        /// Reads the mediator's state for this Side and Position and raises both notifications,
        /// even when nothing changed.
        /// </summary>
        public void RefreshIsSelected()
        {
            if (this.OptionAdjustmentMediator != null)
            {
                this._isSelected = this.OptionAdjustmentMediator.IsSelected(this.Side, this.Position);
                this.OnPropertyChanged(nameof(this.IsSelected));
                this.OnPropertyChanged(nameof(this.SelectedSide));
            }
        }

        public void RefreshSelectionPreviewed()
        {
            if (this.OptionAdjustmentMediator != null)
            {
                // Previewed only if the mediator previews this exact Position and its previewed
                // side includes this choice's Side; for example, Binaural includes both Left and
                // Right choices.
                var previewed = Equals(this.OptionAdjustmentMediator.SelectionPreviewedPosition, this.Position) && (new SideHelper(this.OptionAdjustmentMediator.SelectionPreviewedSide).IsSideIncluded(this.Side));
                // The mediator is not updated here, because the value was just read from it.
                this.SetSelectionPreviewed(previewed, false);
            }
        }

        /// <summary>
        /// With no mediator there is no cancellation check, and the flag takes exactly the given
        /// value.
        /// </summary>
        internal void SetSelectedWithoutMediator(bool isSelected)
        {
            this.SetSelectedWithMediator(isSelected, null);
        }

        protected void OptionAdjustmentMediator_SelectionPreviewedSideChanged(object sender, EventArgs e)
        {
            // The tooltip text depends on the previewed side, but moving back to None raises no
            // notification.
            if (this.OptionAdjustmentMediator.SelectionPreviewedSide != FittingSide.None)
            {
                this.OnPropertyChanged(nameof(this.ToolTip));
            }
        }

        /// <summary>
        /// Only a real change to selected asks the mediator for cancellation, and a veto (true)
        /// returns before anything changes. Only selection is pushed to the mediator; afterwards
        /// the flag is always re-read from it, so a deselect request keeps whatever the mediator
        /// reports. Notifications follow the requested change, not the final state. Exceptions go
        /// to the unhandled-exception manager instead of the caller.
        /// </summary>
        protected void SetSelectedWithMediator(bool isSelected, OptionAdjustmentMediator<T> mediator)
        {
            try
            {
                var isSelectionChanging = this._isSelected != isSelected;

                // Call Selection cancellation to display confirmation box
                if (isSelected && isSelectionChanging)
                {
                    if (mediator?.SelectionCancellationCheck(this.Side, this.Position) == true)
                    {
                        return;
                    }
                }

                this._isSelected = isSelected;
                if (mediator != null)
                {
                    if (this._isSelected)
                    {
                        mediator.SetSelected(this.Side, this.Position);
                    }

                    this._isSelected = mediator.IsSelected(this.Side, this.Position);
                }

                if (isSelectionChanging)
                {
                    this.OnPropertyChanged(nameof(this.IsSelected));
                    this.OnPropertyChanged(nameof(this.SelectedSide));
                }
            }
            catch (Exception ex)
            {
                UnhandledExceptionManager.Instance.HandleUnhandledException(ex, nameof(this.SetSelectedWithMediator));
            }
        }

        protected void SetSelectionPreviewed(bool value, bool updateMediator)
        {
            // The field is assigned before the mediator is told, so a mediator event that calls
            // back into RefreshSelectionPreviewed finds no change and stops.
            var changed = this._isSelectionPreviewed != value;
            this._isSelectionPreviewed = value;

            if (changed)
            {
                if (updateMediator && (this.OptionAdjustmentMediator != null))
                {
                    this.OptionAdjustmentMediator.SetSelectionPreviewed(this.Side, this.Position, this.IsSelectionPreviewed);
                }

                this.OnPropertyChanged(nameof(this.IsSelectionPreviewed));
                this.OnPropertyChanged(nameof(this.SidePreviewed));
                this.OnPropertyChanged(nameof(this.ToolTip)); // When selection previewed changes tool tip also changes
            }
        }

        protected string GetToolTipSide()
        {
            // Uses the mediator's preview side, not this choice's Side, so all choices share the
            // same side word while a preview is shown.
            switch (this.OptionAdjustmentMediator.SelectionPreviewedSide)
            {
                case FittingSide.Left:
                    return UITranslator.GetString(ProFitStringKeys.Common_LeftProp);
                case FittingSide.Right:
                    return UITranslator.GetString(ProFitStringKeys.Common_RightProp);
                case FittingSide.Binaural:
                    return UITranslator.GetString(ProFitStringKeys.Common_BothProp);
                default:
                    return string.Empty;
            }
        }

        public override string ToString()
        {
            return this.Name;
        }
        
        #region IEquitable implementation

        public override bool Equals(object obj)
        {
            var other = obj as OptionAdjustmentChoice<T>;

            // Side and Index are not compared, so left and right choices with the same name and
            // position are equal.
            return other != null && (Equals(other.Position, this.Position) && Equals(other.Name, this.Name));
        }

        public override int GetHashCode()
        {
            // Null members are left out of the XOR. A null Position therefore hashes as the Name
            // alone, which stays consistent with Equals on the same two values.
            var objects = new object[] { this.Name, this.Position }
                .Where(x => x != null);

            return objects.Select(x => x.GetHashCode())
                .Aggregate((aggregation, current) => current ^ aggregation);
        }

        #endregion IEquitable implementation
    }
}
