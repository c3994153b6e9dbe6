using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FittingGraphs.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared), Export]
    public class ExperienceLevelGraphIndicatorButtonViewModel : GraphIndicatorButtonViewModelBase
    {
        #region Constructors

        [ImportingConstructor]
        public ExperienceLevelGraphIndicatorButtonViewModel(IFittingViewModelContext vmContext)
            : base(vmContext)
        {
            if ((GetNavigationCommand(navServices => navServices.NavigateToExperienceManager) is IButtonCommand navigationCommand))
            {
                // The wrapped action records the click before navigating. If no navigation command
                // is found, _navigationCommand stays null and the indicator is not available.
                _navigationCommand = new WrappedButtonCommand<IButtonCommand>(navigationCommand, null, null, null, obj =>
                {
                    TrackData.TrackExperienceLevelGraphLinkClicked();
                    navigationCommand.Execute(obj);
                });
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// These values are bit-like (1, 2, 4) and are local to this class. Level 0 means an
        /// unknown or unmapped experience position.
        /// </summary>
        private const int NoviceExperienceLevel = 1;
        private const int FamiliarExperienceLevel = 2;
        private const int ExtraGainExperienceLevel = 4;

        private readonly IButtonCommand _navigationCommand;
        private readonly System.Collections.Generic.HashSet<int> _experienceLevelsRequiringIndicator = new System.Collections.Generic.HashSet<int>
        {
            NoviceExperienceLevel,
            FamiliarExperienceLevel,
            ExtraGainExperienceLevel
        };
        private IManualGainAcclimationSubFeature _feature;

        #endregion

        #region Properties
        /// <summary>
        /// Maps the feature position to a local level. Any position not listed, including Unknown,
        /// gives 0, which hides the indicator and its tooltip.
        /// </summary>
        public int CurrentExperienceLevel
        {
            get
            {
                if (CurrentExperienceManagerLevel == GainExperience.Novice)
                {
                    return NoviceExperienceLevel;
                }

                if (CurrentExperienceManagerLevel == GainExperience.Familiar)
                {
                    return FamiliarExperienceLevel;
                }

                if (CurrentExperienceManagerLevel == GainExperience.ExtraGain)
                {
                    return ExtraGainExperienceLevel;
                }

                return 0;
            }
        }

        public override ICommand Command => _navigationCommand;

        /// <summary>
        /// The indicator shows only when the base allows it, the feature offers the ExtraGain
        /// position, navigation is available, and the level is one of the three mapped ones.
        /// </summary>
        public override bool IsAvailable => base.IsAvailable && SupportsExperienceLevelIndicator && _navigationCommand?.IsAvailable == true &&
                                            _experienceLevelsRequiringIndicator.Contains(CurrentExperienceLevel);

        public override string ToolTip
        {
            get
            {
                switch (CurrentExperienceLevel)
                {
                    case NoviceExperienceLevel:
                        return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ExperienceManagerIconNoviceTooltip);
                    case FamiliarExperienceLevel:
                        return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ExperienceManagerIconFamiliarTooltip);
                    case ExtraGainExperienceLevel:
                        return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ExperienceManagerIconExtraGainTooltip);
                }

                return null;
            }
        }

        public override string AutomationId => "FittingGraph_ExperienceLevelIndicator";

        #endregion

        #region Instance Members

        /// <summary>
        /// Called when the view becomes active, this intended for "base" viewmodels to initialize resources when they
        /// become active.  Any derived viewmodels overriding this method probably want to call it on their base when done.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();
            // The feature is looked up again on every activation because the fitting instrument
            // can change between activations.
            _feature = FittingInstrument.VirtualHearingAid?.GetComponent<IGainAcclimationFeature>()?.ManualGainAcclimation;
            if (_feature != null)
            {
                // The handler is attached only when support exists; the property notifications
                // below run in every case.
                if (SupportsExperienceLevelIndicator)
                {
                    _feature.ExperienceLevel.PositionChanged += ExperienceLevel_PositionChanged;
                }
            }
            OnPropertyChanged(nameof(CurrentExperienceLevel));
            OnPropertyChanged(nameof(IsAvailable));
            OnPropertyChanged(nameof(ToolTip));
        }
        /// <summary>
        /// Called when the view is made inactive, this intended for "base" viewmodels to free resources when the associated
        /// view is no longer visible.  Any derived viewmodels overriding this method probably want to call it on their
        /// base when done.
        /// </summary>
        protected override void SetInactive()
        {
            base.SetInactive();
            // This relies on support not changing while active. If it does, the handler can stay
            // attached, or removal runs against a null feature.
            if (!SupportsExperienceLevelIndicator)
            {
                return;
            }
            _feature.ExperienceLevel.PositionChanged -= ExperienceLevel_PositionChanged;
        }

        #endregion

        #region Event Handlers

        private void ExperienceLevel_PositionChanged(object sender, PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<GainExperience> e)
        {
            OnPropertyChanged(nameof(CurrentExperienceLevel));
            OnPropertyChanged(nameof(IsAvailable));
            OnPropertyChanged(nameof(ToolTip));
        }

        #endregion

        #region Instance Helpers

        /// <summary>
        /// Support is detected by whether ExtraGain exists in the position map. With no feature it
        /// counts as unsupported.
        /// </summary>
        private bool SupportsExperienceLevelIndicator =>
            _feature?.ExperienceLevel.PositionMap.ContainsPosition(GainExperience.ExtraGain) ?? false;

        private GainExperience CurrentExperienceManagerLevel => _feature?.ExperienceLevel.Position ?? GainExperience.Unknown;

        #endregion
    }
}
