/*
 * An integer adjustment whose positions are the indexes 0 to n-1 of its label array, so callers
 * supply only labels and optional tooltips. Both UpdateAvailablePositions overloads rebuild the
 * map from the labels, pull the current position down to the highest enabled one if needed, and
 * then raise PositionListChanged. The base constructors pass an empty positions array, which works
 * because the overridden CreatePositionItemsList ignores positions. The Position setter clamps
 * out-of-range values to the ends instead of throwing, and raises PositionChanged on every set,
 * followed by any IsMax or IsMin change.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    /// <summary>
    /// This class isn't (currently) used by any derived adjustment, and only exists
    /// as a place to put usefull information for the "reporting integer based adjustments"
    /// </summary>
    public class FittingAdjustment : FittingAdjustmentBase<int>
    {
        /// <inheritdoc />
        public FittingAdjustment(string[] positionLabels, bool translatedStringsProvided = false)
            : base([], positionLabels, false, translatedStringsProvided) { }

        /// <inheritdoc />
        public FittingAdjustment(string[] positionLabels, string[] tooltips, bool translatedStringsProvided = false)
            : base([], positionLabels, tooltips, false, translatedStringsProvided) { }

        /// <summary>
        /// A parameterless ctor (for xml serialization)
        /// </summary>
        public FittingAdjustment() { }

        /// <summary> Update the available positions (it doesn't actually use the positions param)</summary>
        public override void UpdateAvailablePositions(int[] positions, string[] positionLabels, string[]? tooltips = null, bool translatedStringsProvided = false)
        {
            // The positions array is dropped here; the keys come from the label indexes instead.
            UpdateAvailablePositions(positionLabels, tooltips, translatedStringsProvided);
        }

        /// <summary> Update the positions available </summary>
        public void UpdateAvailablePositions(string[] positionLabels, string[]? tooltips = null, bool translatedStringsProvided = false)
        {
            // This is set before items are built because CreatePositionItemsList copies it into
            // each new item.
            PositionStringAlreadyProvided = translatedStringsProvided;
            if (PositionMap == null)
            {
                var items = CreatePositionItemsList(positionLabels, tooltips);
                PositionMap = new FittingPositionMap<int>(items, translatedStringsProvided);
            }
            else
            {
                // An existing map is refilled in place, which resets the map's own translated flag
                // to false, rather than being replaced.
                var items = CreatePositionItemsList(positionLabels, tooltips);
                ((FittingPositionMap<int>)PositionMap).CreateMapFromItems(items, false);
            }

            // Example: the list shrinks from 5 to 3 labels, all enabled, while the position is 4;
            // MaxEnabledPosition is 2, so the field becomes 2. The field is written directly, so
            // no PositionChanged is raised.
            if (_position > MaxEnabledPosition)
            {
                _position = MaxEnabledPosition;
            }

            OnPositionListChanged();
        }

        /// <inheritdoc />
        protected override List<KeyValuePair<int, IFittingPositionItem>> CreatePositionItemsList(int[] positions, string[] positionLabels, string[]? tooltips = null)
        {
            return CreatePositionItemsList(positionLabels, tooltips);
        }

        /// <summary>
        /// Keys are 0-based label indexes in array order, and IsDescending is not applied; when
        /// tooltips is null, each item gets a null tooltip.
        /// </summary>
        protected virtual List<KeyValuePair<int, IFittingPositionItem>> CreatePositionItemsList(string[] positionLabels, string[]? tooltips = null)
        {
            var result = new List<KeyValuePair<int, IFittingPositionItem>>();
            for (var i = 0; i < positionLabels.Count(); i++)
            {
                var item = new FittingPositionItem(positionLabels[i], tooltips?[i], PositionStringAlreadyProvided);
                result.Add(new KeyValuePair<int, IFittingPositionItem>(i, item));
            }

            return result;
        }

        /// <inheritdoc />
        public override int Position
        {
            get => _position;
            set
            {
                // These values are captured before the change so that the edge events below fire
                // only on a real transition.
                var wasMin = IsMin;
                var wasMax = IsMax;
                var oldPos = _position;

                if (_position != value)
                {
                    // Example with 5 positions: a value of -3 becomes 0, and a value of 10 becomes
                    // 4.
                    if (value <= 0)
                    {
                        _position = 0;
                        OnIsMinChanged();
                    }
                    else if (value >= PositionMap.Count - 1)
                    {
                        _position = PositionMap.Count - 1;
                        OnIsMaxChanged();
                    }
                    else
                    {
                        _position = value;
                    }
                    
                }
                // This is raised even when the value equals the current position, so repeated sets
                // still notify listeners.
                OnPositionChanged(new PositionChangedEventArgs<int>(oldPos, _position));

                if (wasMax != IsMax)
                {
                    OnIsMaxChanged();
                }
                if (wasMin!= IsMin)
                {
                    OnIsMinChanged();
                }
            }
        }
    }
}
