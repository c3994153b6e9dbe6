/*
 * Exposes a choice among a set of unique integers (the digits 0 to 9 if no set is given) as a
 * fitting adjustment, with each label being the integer's invariant string. The public Position
 * speaks in choice values, while the base Position holds an index into the choices array.
 * Assigning GetValue pulls the current external value into Position. Position changes are pushed
 * out through SetValue before the base raises its event.
 */
using PRINOZO.Common.Serialization;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using System.Globalization;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments.NGFittingAdjustments
{
    public class SingleDigitAdjustment : FittingAdjustment
    {
        private readonly int[] _choices;

        public SingleDigitAdjustment(IEnumerable<int>? availableChoices = null)
        {
            // Duplicates are rejected because lookups use Array.IndexOf, which would always
            // resolve to the first copy.
            if (availableChoices != null && availableChoices.Distinct().Count() != availableChoices.Count())
            {
                throw new ArgumentException("Each item in the list of available choices must be unique.");
            }

            _choices = availableChoices != null ? availableChoices.ToArray() : new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };

            UpdateAvailablePositions(_choices.Select(x => x.ToString(CultureInfo.InvariantCulture)).ToArray(), null, true);
            RefreshAdjustment();
        }

        private Func<int>? _getValue;
        public Func<int>? GetValue
        {
            get
            {
                return _getValue;
            }
            set
            {
                _getValue = value;
                RefreshAdjustment();
            }
        }

        protected override void OnPositionChanged(PositionChangedEventArgs<int> positionChangedArgs)
        {
            SetValue?.Invoke(_choices.ElementAt(positionChangedArgs.NewPosition));
            base.OnPositionChanged(positionChangedArgs);
        }

        public Action<int>? SetValue { get; set; }

        /// <summary>
        /// Guards RefreshAdjustment against re-entry while it is still setting Position.
        /// </summary>
        private bool _IsRefreshing;

        protected void RefreshAdjustment()
        {
            if (_IsRefreshing)
            {
                return;
            }

            _IsRefreshing = true;

            // Without a GetValue delegate, refreshing does nothing and the position stays where it
            // is.
            if (GetValue != null)
            {
                this.Position = GetValue();
            }

            _IsRefreshing = false;
        }

        protected override List<KeyValuePair<int, IFittingPositionItem>> CreatePositionItemsList(
            string[] positionLabels, string[]? tooltips = null)
        {
            if (tooltips == null)
            {
                // One empty tooltip is made per label, so the indexing in the loop below stays in
                // range.
                tooltips = positionLabels.Select(s => string.Empty).ToArray();
            }

            List<KeyValuePair<int, IFittingPositionItem>> newItems = new();
            // Keys are the choice values themselves, in the given order, and positionLabels must
            // have at least as many entries as there are choices.
            for (var i = 0; i < _choices.Length; i++)
            {
                FittingPositionItem positionItem = new FittingPositionItem(positionLabels[i], tooltips[i], PositionStringAlreadyProvided);
                newItems.Add(new(_choices[i], positionItem));
            }

            return newItems;
        }

        public override int Position
        {
            get { return _choices.ElementAt(base.Position); }
            set
            {
                // Values outside the choices, or equal to the current one, are silently ignored.
                // For example, with choices {3, 7, 9}, setting 7 stores index 1 in base.Position,
                // and the getter maps 1 back to 7.
                if (_choices.ElementAt(base.Position) != value && _choices.Contains(value))
                {
                    base.Position = Array.IndexOf(_choices, value);
                }
            }
        }
    }
}
