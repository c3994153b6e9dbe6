/*
 * Groups adjustment view models under one feature for display and deselects them when the group is
 * collapsed.
 */
using Zenrovio.Shared.Framework.MVVM;
using System.Collections.Generic;
using System.Linq;
using ProFit.Application.FittingLogicCore.SessionNotes;

namespace ProFit.Application.FittingViews.SessionNotes
{
    public class SessionAdjustmentGroupViewModel : PropertyChangedViewModel
    {
        /// <summary>
        /// Feature is taken from the first adjustment, so the group must not be empty; First()
        /// throws on an empty sequence.
        /// </summary>
        public SessionNotesFeature Feature => Adjustments.First().Feature;

        public string LocalizedFeatureName => Feature.ToLocalizedString();

        public IEnumerable<SessionAdjustmentViewModel> Adjustments { get; }

        private SessionNotesSelectionManager _selectionManager;

        private bool _isExpanded = true;
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }

            set
            {
                SetProperty(ref _isExpanded, value);

                // Collapsing deselects every adjustment in the group through the shared selection
                // manager, even if the group was already collapsed; expanding leaves the selection
                // unchanged.
                if (!_isExpanded)
                {
                    _selectionManager.DeselectAdjustments(Adjustments);
                }
            }
        }

        public SessionAdjustmentGroupViewModel(IEnumerable<SessionAdjustmentViewModel> adjustmentsInGroup, SessionNotesSelectionManager selectionManager)
        {
            Adjustments = adjustmentsInGroup;
            _selectionManager = selectionManager;
        }
    }
}
