using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.Common.Extensions.System;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    /// <summary>
    /// There is exactly one instance of this adjustment that exists (not 1 per side) so we cannot
    /// use the BidirectionalAdjustment as a start as it's one per side.
    /// </summary>
    public class MultiUpDownAdjustment : IMultiUpDownAdjustment
    {
        /// <summary>
        /// Used only to open an event transaction around each multi-child position change.
        /// </summary>
        private readonly IFittingInstrument _fittingInstrument;
        private readonly List<IAdjustment<int>> _childAdjustments;
        private int _position;

        /// <summary>
        /// Subscribes to every child's position and position-item events; Dispose must run to drop
        /// these handlers, or the children keep this instance alive. A null list or instrument
        /// throws here.
        /// </summary>
        public MultiUpDownAdjustment(List<IAdjustment<int>> childAdjustments, IFittingInstrument fittingInstrument)
        {
            _fittingInstrument = fittingInstrument.ThrowIfNull(nameof(fittingInstrument));
            _childAdjustments = childAdjustments.ThrowIfNull(nameof(childAdjustments));
            foreach (var childAdjustment in _childAdjustments)
            {
                childAdjustment.PositionChanged += OnPositionChanged;
                childAdjustment.PositionMap.AnyPositionItemChanged += FireAnyChildPositionItemChanged;
            }
        }

        public void Dispose()
        {
            if (_childAdjustments != null)
            {
                foreach (var childAdjustment in _childAdjustments)
                {
                    childAdjustment.PositionChanged -= OnPositionChanged;
                    childAdjustment.PositionMap.AnyPositionItemChanged -= FireAnyChildPositionItemChanged;
                }
            }
        }

        /// <summary>
        /// No bounds check: an index outside the child list throws.
        /// </summary>
        public IAdjustment<int> GetChildAdjustment(int index)
        {
            return _childAdjustments[index];
        }

        public List<int> GetChildAdjustmentHashCodes()
        {
            // Hash codes follow the child list order, so callers can match them by index against
            // other per-child results.
            return _childAdjustments.Select(x => x.GetHashCode()).ToList();
        }

        /// <summary>
        /// This function looks at every child adjustment for this MDUD and collects the
        /// index of the child adjustment.position in its available positions, using descriptions
        /// for each adjustment of what each index signifies.
        /// </summary>
        /// <returns>list of indices corresponding to the indecies of each child adjustment in its
        /// positionmap's enabled positions represented as a list.</returns>
        public List<int> GetChildAdjustmentPositionIndices()
        {
            // Children with no position map are skipped, so the result can be shorter than the
            // child list and indices no longer line up with GetChildAdjustment. A child position
            // that is not enabled gives -1.
            List<int> indices = new List<int>();
            foreach (var childAdjustment in _childAdjustments)
            {
                if (childAdjustment.PositionMap != null)
                {
                    int childPosition = childAdjustment.Position;
                    // Example: enabled positions 2, 4, 6 with the child at 4 gives index 1.
                    List<int> orderedEnabledKeys = childAdjustment.GetEnabledPositions().ToList();
                    indices.Add(orderedEnabledKeys.IndexOf(childPosition));
                }
            }
            return indices;
        }

        private void OnPositionChanged(object sender, PositionChangedEventArgs<int> e)
        {
            //trigger property changed to redraw enable/disable status for plus/minus buttons
            FireIsMaxChanged();
            FireIsMinChanged();
        }

        public void OnSelectionChanged()
        {
            //trigger property changed to redraw enable/disable status for plus/minus buttons
            FireIsMaxChanged();
            FireIsMinChanged();
        }

        /// <summary>
        /// Function to calculate the max of all child adjustments' positionmaps and return true or false.
        /// </summary>
        public bool IsMax
        {
            get
            {
                // Any failure, for example a child with no enabled position making Last throw, is
                // reported as "at max" so the plus button ends up disabled rather than the UI
                // failing.
                try
                {
                    // With no children there is nothing to raise, so the control reads as both max
                    // and min.
                    if(_childAdjustments == null || _childAdjustments.Count() == 0) //if list has no adjustments
                    {
                        return true;
                    }

                    foreach (var childAdjustment in _childAdjustments)
                    {
                        // Uses the highest enabled key in map order, not the highest key overall;
                        // disabled positions above it do not count.
                        int maxEnabledPosition = childAdjustment.PositionMap.ToOrderedEnumerable().Last(kvPair => kvPair.Value.Enabled).Key;
                        //if any child adjustment isn't at its max position, return false
                        if (childAdjustment.Position < maxEnabledPosition)
                        {
                            return false;
                        }
                    }
                    //all child adjustments are at max, return true
                    return true;
                }
                catch(Exception e)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Function to calculate the min of all child adjustments' positionmaps and return true or false.
        /// </summary>
        public bool IsMin
        {
            get
            {
                // As with IsMax, any failure reads as "at min" so the minus button disables.
                try
                {
                    if (_childAdjustments == null || _childAdjustments.Count() == 0) //if list has no adjustments
                    {
                        return true;
                    }

                    foreach (var childAdjustment in _childAdjustments)
                    {
                        // Lowest enabled key in map order; a child at or below it counts as at its
                        // minimum.
                        int minEnabledPosition = childAdjustment.PositionMap.ToOrderedEnumerable().First(kvPair => kvPair.Value.Enabled).Key;
                        //if any child adjustment isn't at its min position, return false
                        if (childAdjustment.Position > minEnabledPosition)
                        {
                            return false;
                        }
                    }
                    //all child adjustments are at min, return true
                    return true;
                }
                catch (Exception e)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Empty undo text; each child change brings its own undo entry.
        /// </summary>
        public string UndoText => "";

        public event EventHandler IsMaxChanged;
        public event EventHandler IsMinChanged;
        public event EventHandler Incremented;
        public event EventHandler Decremented;
        //pass along child changed event
        public event EventHandler AnyChildPositionItemChanged;

        private void FireIsMaxChanged()
        {
            IsMaxChanged?.Invoke(this, EventArgs.Empty);
        }

        private void FireIsMinChanged()
        {
            IsMinChanged?.Invoke(this, EventArgs.Empty);
        }

        private void FireIncremented()
        {
            Incremented?.Invoke(this, EventArgs.Empty);
        }

        private void FireDecremented()
        {
            Decremented?.Invoke(this, EventArgs.Empty);
        }

        private void FireAnyChildPositionItemChanged(object sender, EventArgs e)
        {
            AnyChildPositionItemChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// The stored value only gives the direction of a step; each change moves every child by
        /// one, whatever the size of the jump.
        /// </summary>
        public int Position
        {
            get { return _position; }
            set
            {
                // Example: going from 3 to 7 raises each child by one step, not by four.
                if (value != _position)
                {
                    // The field is updated before the children move, so handlers that read
                    // Position during the change see the new value.
                    bool positionIsRising = value > _position;
                    _position = value;

                    // Groups the child changes into one event transaction so listeners see a
                    // single combined update.
                    using (_fittingInstrument.CreateEventTransaction())
                    {
                        if (positionIsRising)
                        {
                            foreach (var childAdjustment in _childAdjustments)
                            {
                                // Children already at their highest enabled position stay put
                                // while the others move, so child settings can drift apart.
                                if (ChildAdjustmentCanIncrement(childAdjustment))
                                {
                                    // Steps the raw position by one; a disabled position just
                                    // above the current one is not skipped.
                                    childAdjustment.Position++;
                                }
                            }
                        }
                        else
                        {
                            foreach (var childAdjustment in _childAdjustments)
                            {
                                if (ChildAdjustmentCanDecrement(childAdjustment))
                                {
                                    childAdjustment.Position--;
                                }
                            }
                        }
                    }
                }
            }
        }

        private bool ChildAdjustmentCanIncrement(IAdjustment<int> adj)
        {
            var validPositions = adj.GetEnabledPositions();
            if (!validPositions.Any())
            {
                return false;
            }
            // Sorted by value, so this compares against the largest enabled position number.
            return adj.Position < validPositions.OrderBy(x => x).Last();
        }

        private bool ChildAdjustmentCanDecrement(IAdjustment<int> adj)
        {
            var validPositions = adj.GetEnabledPositions();
            if (!validPositions.Any())
            {
                return false;
            }
            return adj.Position > validPositions.OrderBy(x => x).First();
        }

        //we don't need this one, but we have to implement it for some reason
        public IDisposable DependsOn<TIndependentPosition>(IReadOnlyAdjustment<TIndependentPosition> independentAdjustment, IAdjustmentPositionDependencyRule<TIndependentPosition, int> positionDependencyRule)
        {
            // The returned subscription must be disposed to detach the dependency rule.
            return independentAdjustment.SubscribeToPositionChanged((s, e) => positionDependencyRule.Apply(independentAdjustment, e, this));
        }

        /// <summary>
        /// No position map of its own; the children's maps carry the positions.
        /// </summary>
        public IPositionMap<int> PositionMap => null;



        public event EventHandler EnabledChanged;

        public event EventHandler<PositionChangedEventArgs<int>> PositionChanged;

        public bool Enabled { get; set; }

        public string ToolTipTextBase => "";

        public string ToolTipTextWithSide => "";

        IReadOnlyPositionMap<int> IReadOnlyAdjustment<int>.PositionMap => null;

        //not needed, only for primitives and killer setup fitting stuff 
        public string LocalizedAdjustmentNameOverride => null;

        //don't currently need this but it is in the interface
        public string NormalizedAdjustmentNameOverride => null;
    }
}
