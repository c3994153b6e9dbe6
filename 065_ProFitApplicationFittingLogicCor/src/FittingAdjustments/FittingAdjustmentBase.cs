using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    /// <summary>
    /// This is a base class for all fitting adjustments. The base class handles most of the "adjustment" stuff (specifically).
    /// </summary>
    public class FittingAdjustmentBase<T> : IFittingAdjustment<T>, IStringKeyOverride
    {
        // the adjustment's position
        protected T _position;

        /// <inheritdoc />
        public IPositionMap<T> PositionMap { get; protected set; }

        private bool _enabled = true;

        /// <summary> Ctor - Initializes the adjustment </summary>
        public FittingAdjustmentBase(T[] positions, ProFitStringKeys[] positionLabels, bool isDescending = false)
        {
            Initialize(
                positions,
                positionLabels.Select(x => x.ToString()).ToArray(),
                isDescending,
                false);
        }

        /// <summary> Ctor - Initializes the adjustment</summary>
        public FittingAdjustmentBase(T[] positions, ProFitStringKeys[] positionLabels, ProFitStringKeys[] tooltips, bool isDescending = false)
        {
            Initialize(
                positions,
                positionLabels.Select(x => x.ToString()).ToArray(),
                tooltips.Select(x => x.ToString()).ToArray(),
                isDescending,
                false);
        }

        /// <summary> Ctor - Initializes the adjustment </summary>
        public FittingAdjustmentBase(T[] positions, string[] positionLabelKeys, bool isDescending = false, bool translatedStringsProvided = false)
        {
            Initialize(positions, positionLabelKeys, isDescending, translatedStringsProvided);
        }

        /// <summary> Ctor - Initializes the adjustment </summary>
        public FittingAdjustmentBase(T[] positions, string[] positionLabelKeys, string[] tooltipLabelKeys, bool isDescending = false, bool translatedStringsProvided = false)
        {
            Initialize(positions, positionLabelKeys, tooltipLabelKeys, isDescending, translatedStringsProvided);
        }
        /// <summary> Ctor for FittingAdjustment derived types (xml de/serialization).</summary>
        /// <remarks> You should also call @"Initialize".</remarks>
        public FittingAdjustmentBase() { }


        /// <summary> Initializes the adjustment</summary>
        public void Initialize(T[] positions, string[] positionLabels, bool isDescending, bool translatedStringsProvided = false)
        {
            // One empty tooltip per label keeps the two arrays the same length.
            var tooltips = positionLabels.Select(s => string.Empty).ToArray();
            Initialize(positions, positionLabels, tooltips, isDescending, translatedStringsProvided);
        }

        /// <summary>
        /// Initializes the adjustment
        /// </summary>
        /// <param name="positions">The enum values of each possible adjustment position</param>
        /// <param name="positionLabels">The values to display on each adjustment position in the adjustment
        /// control opposite the linear gauge</param>
        /// <param name="toolTipList">The tooltip displayed when hovering over the voicing position</param>
        /// <param name="isDescending">Should the display positions be displayed in the opposite order than the original set is defined in the dictionary</param>
        public void Initialize(T[] positions, string[] positionLabels, string[] toolTipList, bool isDescending, bool translatedStringsProvided = false)
        {
            IsDescending = isDescending;
            // This must be assigned before the items are built, since each item copies it.
            PositionStringAlreadyProvided = translatedStringsProvided;
            var items = CreatePositionItemsList(positions, positionLabels, toolTipList);
            PositionMap = new FittingPositionMap<T>(items, translatedStringsProvided);
        }

        /// <inheritdoc />
        public virtual void UpdateAvailablePositions(T[] positions, ProFitStringKeys[] positionLabels, string[]? tooltips = null)
        {
            UpdateAvailablePositions(positions, positionLabels.Select(x => x.ToString()).ToArray(), tooltips);
        }
        
        /// <inheritdoc />
        public virtual void UpdateAvailablePositions(T[] positions, string[] positionLabels, string[]? tooltips = null, bool translatedStringsProvided = false)
        {
            PositionStringAlreadyProvided = translatedStringsProvided;
            if (PositionMap == null)
            {
                var items = CreatePositionItemsList(positions, positionLabels, tooltips);
                PositionMap = new FittingPositionMap<T>(items, false);
            }
            else
            {
                var items = CreatePositionItemsList(positions, positionLabels, tooltips);
                ((FittingPositionMap<T>)PositionMap).CreateMapFromItems(items, false);
            }
            OnPositionListChanged();
        }

        /// <summary>Parse out the string info into actual objects for the internal stuff to track</summary>
        protected virtual List<KeyValuePair<T, IFittingPositionItem>> CreatePositionItemsList(T[] positions, string[] positionLabels, string[]? tooltips = null)
        {
#pragma warning disable CS8597 // the "should have thrown" is intentional.
            // The null checks run before the length comparison, so a null array fails here and not
            // with a length message.
            positions.ThrowIfNull(nameof(positions));
            positionLabels.ThrowIfNull(nameof(positionLabels));
#pragma warning restore CS8597

            // Positions and labels pair up by index. A supplied tooltips array must be at least as
            // long as the labels.
            if (positions?.Length != positionLabels?.Length)
            {
                throw new ArgumentException(FormattableString.Invariant($"The length of the {nameof(positions)} and the {nameof(positionLabels)} arrays should match"));
            }

            if (tooltips == null)
            {
                tooltips = positionLabels.Select(s => string.Empty).ToArray();
            }

            var result = new List<KeyValuePair<T, IFittingPositionItem>>();
            // Descending reverses the order. Positions [A,B,C] are stored as C,B,A, so MinPosition
            // is C and MaxPosition is A.
            if (IsDescending)
            {
                for (var i = positionLabels.Count() - 1; i >= 0; i--)
                {
                    var item = new FittingPositionItem(positionLabels[i], tooltips[i], PositionStringAlreadyProvided);
                    result.Add(new KeyValuePair<T, IFittingPositionItem>(positions[i], item));
                }
            }
            else
            {
                for (var i = 0; i < positionLabels.Count(); i++)
                {
                    var item = new FittingPositionItem(positionLabels[i], tooltips[i], PositionStringAlreadyProvided);
                    result.Add(new KeyValuePair<T, IFittingPositionItem>(positions[i], item));
                }
            }

            return result;
        }

        /// <summary> Clears the list of all positions (DO NOT SEND ANY UPDATES TO A DEVICE).</summary>
        public virtual void ClearPositions()
        {
            UpdateAvailablePositions(
                Array.Empty<T>(),
                Array.Empty<string>(),
                null, 
                false);
        }

        /// <summary> Does the list of adjustment positions go from high to low (left-to-right).</summary>
        public bool IsDescending { get; private set; }

        /// <summary> Gets raised when the adjustment position fails to change (on a device).</summary>
        public event EventHandler<AdjustmentPositionChangeFailedEventArgs>? AdjustmentPositionChangeFailed;

        /// <summary> Raise @"AdjustmentPositionChangeFailed"</summary>
        protected void OnAdjustmentPositionChangeFailed(FittingSide side, string errorMessage)
        {
            AdjustmentPositionChangeFailed?.Invoke(this, new AdjustmentPositionChangeFailedEventArgs(side, errorMessage));
        }

        /// <summary> Gets raised when the list of positions has changed</summary>
        public event EventHandler? PositionListChanged;

        /// <summary> Raises @"PositionListChanged"</summary>
        protected void OnPositionListChanged()
        {
            PositionListChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                    return;

                _enabled = value;
                OnEnabledChanged();
            }
        }

        /// <summary> Gets raised when the <see cref="Enabled"/> property changes </summary>
        public event EventHandler? EnabledChanged;

        private void OnEnabledChanged()
        {
            EnabledChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Perform an adjustment specific position reset.</summary>
        public virtual void PositionReset()
        {
            throw new InvalidOperationException("Not implemented.");
        }

        /// <inheritdoc />
        public virtual T Position
        {
            get => _position;
            set
            {
                // Only positions present in the map are accepted; anything else throws instead of
                // being clamped.
                if (!PositionMap.ContainsPosition(value))
                {
                    throw new ArgumentOutOfRangeException(FormattableString.Invariant($"The value: {value} was not found in the adjustment {typeof(T).Name} {GetType().Name} (Min: {MinPosition}) (Max: {MaxPosition})"));
                }

                var wasMin = !(Position is null) && IsMin;
                var wasMax = !(Position is null) && IsMax;
                var oldPos = _position;

                if (_position is null || !_position.Equals(value))
                {
                    _position = value;
                }

                // The event fires even when the value is unchanged, so every assignment notifies
                // listeners.
                OnPositionChanged(new PositionChangedEventArgs<T>(oldPos, _position));
                // IsMin and IsMax events fire only when the state differs from the snapshot taken
                // before the assignment.
                if (wasMax != IsMax)
                {
                    OnIsMaxChanged();
                }
                if (wasMin != IsMin)
                {
                    OnIsMinChanged();
                }
            }
        }

        /// <inheritdoc />
        public event EventHandler<PositionChangedEventArgs<T>>? PositionChanged;

        /// <summary> Gets the max position for the adjustment</summary>
        public T MaxPosition => PositionMap.OrderedPositions.Last();

        /// <summary> Gets the min position for the adjustment</summary>
        public T MinPosition => PositionMap.OrderedPositions.First();

        /// <inheritdoc />
        public IEnumerable<T> Positions => PositionMap.OrderedPositions;

        /// <summary> This raises the property changed event for position.
        /// It is public so a specific attribute position's dependent properties can be updated
        /// when the position has changed outside of this adjustment. </summary>
        /// <param name="positionChangedArgs">e.args</param>
        protected virtual void OnPositionChanged(PositionChangedEventArgs<T> positionChangedArgs)
        {
            // The stored position is taken from the event args, so subclasses can set _position
            // just by raising this.
            _position = positionChangedArgs.NewPosition;
            // any current listeners (fittingparametercollection, anything else)
            PositionChanged?.Invoke(this, positionChangedArgs);
        }

        /// <inheritdoc/>
        public IEnumerable<T> EnabledPositions => PositionMap.GetEnabledPositions();

        /// <inheritdoc />
        public T MinEnabledPosition => EnabledPositions.FirstOrDefault();

        /// <inheritdoc />
        public T MaxEnabledPosition => EnabledPositions.LastOrDefault();

        /// <summary>
        /// Increments the adjustment to the next enabled position.
        /// </summary>
        public void IncrementToNextEnabled()
        {
            var sortedPositions = PositionMap.OrderedPositions.AsList();
            // Positions are compared by their index in the display order, not by value. This works
            // for descending lists and for a T without ordering. If no enabled position lies
            // ahead, nothing changes.
            var nextPos = EnabledPositions.Where(x => sortedPositions.IndexOf(x) > sortedPositions.IndexOf(Position)).ToList();
            if(nextPos.Any())
            {
                Position = nextPos.First();
            }
        }

        /// <summary>
        /// Decrements the adjustment to the next enabled position.
        /// </summary>
        public void DecrementToNextEnabled()
        {
            var sortedPositions = PositionMap.OrderedPositions.AsList();
            var nextPos = EnabledPositions.Where(x => sortedPositions.IndexOf(x) < sortedPositions.IndexOf(Position)).ToList();
            if(nextPos.Any())
            {
                // Last of the earlier enabled positions is the one closest below the current
                // position.
                Position = nextPos.Last();
            }
        }


        IReadOnlyPositionMap<T> IReadOnlyAdjustment<T>.PositionMap => PositionMap;


        /// <summary> Decrement the adjustment position one step</summary>
        public void Decrement()
        {
            var posIndex = PositionMap.OrderedPositions.AsList().IndexOf(Position);
            // At the minimum the same position is reassigned, which still raises PositionChanged.
            Position = IsMin ? Position : PositionMap.OrderedPositions[--posIndex];
        }

        /// <summary> Increment the adjustment position one step</summary>
        public void Increment()
        {
            var posIndex = PositionMap.OrderedPositions.AsList().IndexOf(Position);
            // At the maximum the same position is reassigned, which still raises PositionChanged.
            Position = IsMax ? Position : PositionMap.OrderedPositions[++posIndex];
        }

        /// <summary> Returns "true" when the adjustment is at it's maximum</summary>
        public bool IsMax => Position!.Equals(MaxPosition);

        /// <summary> Gets raised when @"IsMax" may have changed</summary>
        public event EventHandler? IsMaxChanged;

        /// <summary> Raises the @"IsMaxChanged" event</summary>
        protected void OnIsMaxChanged()
        {
            IsMaxChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary> Returns "true" when the adjustment is at it's minimum</summary>
        public bool IsMin => Position!.Equals(MinPosition);

        /// <summary> Gets raised when @"IsMin" may have changed</summary>
        public event EventHandler? IsMinChanged;

        /// <summary> Raises the @"IsMinChanged" event</summary>
        protected void OnIsMinChanged()
        {
            IsMinChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The text to use for the undo command</summary>
        public virtual string? UndoText { get; set; }

        /// <summary> Because the adjustment is IDisposable</summary>
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary> Disposes the adjustment (in particular is should stop listening to it's producer(s)).</summary>
        protected virtual void Dispose(bool disposing) { }

        /// <inheritdoc/>
        public IDisposable DependsOn<TIndependentPosition>(IReadOnlyAdjustment<TIndependentPosition> independentAdjustment, IAdjustmentPositionDependencyRule<TIndependentPosition, T> positionDependencyRule)
        {
            // Disposing the returned handle ends the dependency. The rule runs on each position
            // change of the independent adjustment.
            return independentAdjustment.SubscribeToPositionChanged((s, e) => positionDependencyRule.Apply(independentAdjustment, e, this));
        }

        /// <summary> Read only access to whether or not the position string was already provided outside of the adjustment</summary>
        public bool PositionStringAlreadyProvided { get; protected set; }
    }


}
