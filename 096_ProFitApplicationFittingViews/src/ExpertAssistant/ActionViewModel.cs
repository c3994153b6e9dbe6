/*
 * Presents a left/right pair of expert-assistant actions as one selectable, expandable list item.
 * Display text and visibility come from the left action when it exists, otherwise from the right
 * one. Apply runs each present action for the chosen fitting side and program, and returns both
 * results together.
 */
using PRINOZO.App.HearingAid.Services.ExpertAssistant;
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.ExpertAssistant {
    public class ActionViewModel : PropertyChangedViewModel {
        private IPair<IExpertAssistantAction> Actions;
        private bool _isSelected;
        private bool _isExpanded;

        public ActionViewModel(IExpertAssistantAction left, IExpertAssistantAction right, int presetIndex) {
            Actions = new Pair<IExpertAssistantAction>(left, right);
            // When the translation lookup returns null, the raw string key is shown instead.
            Text = NGTranslationUtils.GetDormerex2String(Action.NameStringKey) ?? Action.NameStringKey;
            UndoText = NGTranslationUtils.GetDormerex2String(Action.UndoStringKey) ?? Action.UndoStringKey;
            // Visibility checks only the action returned by Action, so a present left action
            // decides it and the right action's availability is not consulted.
            IsVisible = Action.IsAvailableForPreset(presetIndex);
        }

        public string Text { get; }
        public string UndoText { get; }
        public bool IsVisible { get; }

        /// <summary>
        /// Null only when both sides were constructed as null.
        /// </summary>
        public IExpertAssistantAction Action => Actions.Left ?? Actions.Right;

        /// <summary>
        /// An action runs only if it exists and the side is its own or Binaural. For example, side
        /// Right with only a left action leaves both results null.
        /// </summary>
        public ExpertAssistantResultViewModel Apply(FittingSide side, int programIndex) {
            ExpertAssistantActionResult resultLeft = null, resultRight = null;
            if(Actions.Left != null) {
                if(side == FittingSide.Left || side == FittingSide.Binaural)
                    resultLeft = Actions.Left.Apply(programIndex);
            }

            if(Actions.Right != null) {
                if(side == FittingSide.Right || side == FittingSide.Binaural)
                    resultRight = Actions.Right.Apply(programIndex);
            }

            return new ExpertAssistantResultViewModel(resultLeft, resultRight);
        }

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
