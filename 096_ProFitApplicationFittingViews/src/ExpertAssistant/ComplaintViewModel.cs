/*
 * Builds one complaint row by merging the left and right complaints' actions into paired action
 * rows keyed by NameStringKey. Actions that are unavailable for the preset are skipped. Keys
 * duplicated on the left side are marked hidden. Paired and right-only rows follow the right
 * side's order, and left-only rows are appended last. Unlike complaints, the actions are not
 * sorted.
 */
using System.Collections.Generic;
using PRINOZO.App.HearingAid.Services.ExpertAssistant;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.ExpertAssistant {
    public class ComplaintViewModel : PropertyChangedViewModel {
        private bool _isSelected;
        private bool _isExpanded;

        public ComplaintViewModel(IExpertAssistantComplaint left, IExpertAssistantComplaint right, int presetIndex) {
            Left = left;
            Right = right;

            var actionLookup = new Dictionary<string, IExpertAssistantAction> { };
            var actions = new List<ActionViewModel>();
            // Holds keys that appear more than once among the available left actions.
            var hiddenActions = new HashSet<string>();

            if (left != null) {
                foreach(var action in left.Actions) {
                    if(action.IsAvailableForPreset(presetIndex)) {
                        if(!actionLookup.ContainsKey(action.NameStringKey)) {
                            actionLookup.Add(action.NameStringKey, action);
                        } else {
                            // Only the first left action with a key stays in the lookup, and the
                            // key is recorded as hidden.
                            hiddenActions.Add(action.NameStringKey);
                        }
                    }
                }
            }
            if(right != null) {
                foreach(var action in right.Actions) {
                    if(action.IsAvailableForPreset(presetIndex)) {
                        // Example: left [A, A] and right [A, A] gives one paired A row. After the
                        // pairing, the second right A finds no lookup entry, and because A is
                        // hidden it is dropped.
                        if(actionLookup.TryGetValue(action.NameStringKey, out var left_action)) {
                            actions.Add(new ActionViewModel(left_action, action, presetIndex));
                            actionLookup.Remove(left_action.NameStringKey);
                        } else if(!hiddenActions.Contains(action.NameStringKey)) {
                            actions.Add(new ActionViewModel(null, action, presetIndex));
                        }
                    }
                }
            }

            // Left actions never matched on the right are added as left-only rows.
            foreach(var action in actionLookup.Values) {
                actions.Add(new ActionViewModel(action, null, presetIndex));
            }

            Actions = actions;
            // The text uses the left complaint when present and falls back to the raw key when
            // untranslated.
            Text = NGTranslationUtils.GetDormerex2String(Complaint.NameStringKey) ?? Complaint.NameStringKey;
        }

        public string Text { get; }

        public bool Include {
            // True when either side's complaint is included.
            get { return Left?.Include == true || Right?.Include == true; }
        }

        public IExpertAssistantComplaint Left { get; }
        public IExpertAssistantComplaint Right { get; }
        public IExpertAssistantComplaint Complaint => Left ?? Right;
        public List<ActionViewModel> Actions { get; }

        public bool IsSelected {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool IsExpanded {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }
    }
}
