using System;

namespace ProFit.Application.Main
{
using ProFit.Application.MVC;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

    /// <summary>
    /// Vote based on the saved target-level and display preferences, plus the fitting formula of
    /// the given instrument.
    /// </summary>
    public class CurveVisibilityUserPreferencesHandler : CurveVisibilityHandler
    {
        #region Fields

        private readonly IFittingInstrument _fittingInstrument;
        /// <summary>
        /// Each handler owns its own facades, so the change subscriptions below belong to this
        /// instance and are undone in Dispose.
        /// </summary>
        private FittingTargetUserPreferencesFacade _targetPrefsFacade
            = new FittingTargetUserPreferencesFacade();
        private GeneralTabUserPreferencesFacade _generalPrefsFacade
            = new GeneralTabUserPreferencesFacade();

        #endregion

        #region Construction / Initialization / Destruction

        public CurveVisibilityUserPreferencesHandler(IFittingInstrument fi)
        {
            _fittingInstrument = fi;

            // The threshold vote depends on the fitting formula, so a formula change must trigger
            // a re-vote even when no preference changed.
            _fittingInstrument.ModelAndTargetParameters.FittingFormulaChanged +=
                this.ModelAndTargetParameters_FittingFormulaChanged;

            _targetPrefsFacade.FittingTargetsChanged +=
                this.targetPrefsFacade_FittingTargetsChanged;

            _generalPrefsFacade.DisplayMaxOutputCurveChanged +=
                this.generalPrefsFacade_DisplayMaxOutputCurveChanged;

            _generalPrefsFacade.DisplayThresholdsOnSplGraphChanged +=
                this.m_generalPrefsFacade_DisplayThresholdsOnSplGraphChanged;
        }

        #endregion


        #region IVisibilityOverride members

        /// <summary>
        /// Determines whether the loud target curve is visible according to the user's
        /// preferences.
        /// </summary>
        /// <value>
        /// True if it is visible, False otherwise.
        /// </value>
        public override bool LoudVisible
        {
            get
            {
                // A target level of -1 means that level is switched off in the preferences. Any
                // other value, including 0, shows the curve.
                return this._targetPrefsFacade.TargetPrefs.TargetLevelLoud
                    == -1 ? false : true;
            }
        }

        /// <summary>
        /// Determines whether the soft target curve is visible according to the user's
        /// preferences.
        /// </summary>
        /// <value>
        /// True if it is visible, False otherwise.
        /// </value>
        public override bool SoftVisible
        {
            get
            {
                return this._targetPrefsFacade.TargetPrefs.TargetLevelSoft
                    == -1 ? false : true;
            }
        }

        /// <summary>
        /// Determines whether the average target curve is visible according to the user's
        /// preferences.
        /// </summary>
        /// <value>
        /// True if it is visible, False otherwise.
        /// </value>
        public override bool AverageVisible
        {
            get
            {
                return this._targetPrefsFacade.TargetPrefs.TargetLevelMedium
                    == -1 ? false : true;
            }
        }

        /// <summary>
        /// Determines whether the max output curve is visible according to the user's
        /// preferences.
        /// </summary>
        /// <value>
        /// True if it is visible, False otherwise.
        /// </value>
        public override bool MaxOutputVisible
        {
            get
            {
                return this._generalPrefsFacade.DisplayMaxOutputCurve;
            }
        }


        /// <summary>
        /// Determines whether the threshold target curve is visible according to the 
        /// user's preferences.
        /// </summary>
        /// <value>
        /// True if it is visible, False otherwise.
        /// </value>
        public override bool ThresholdVisible
        {
            get
            {
                // The threshold curve is forced on under the Dslio5Rule formula, even when the
                // user preference is off.
                return this._generalPrefsFacade.DisplayThresholdsOnSplGraph ||
                    _fittingInstrument.ModelAndTargetParameters.FittingFormula ==
                PRINOZO.VirtualFitting.ComponentFramework.Data.FittingFormulaName.Dslio5Rule;
            }
        }


        /// <summary>
        /// Determines whether the multicurve input stimulus curve is visible according to the 
        /// user's preferences.
        /// </summary>
        /// <value>
        /// Always True; the other handlers decide.
        /// </value>
        public override bool MulticurveInputStimulusVisible
        {
            get
            {
                // Returning true keeps this vote neutral, so derived classes and other handlers
                // decide whether the stimulus is shown.
                return true; // Defer to other handlers for now (per spec)
            }
        }

        #endregion Overrides of CurveVisibilityHandler

        #region Event handling

        private void targetPrefsFacade_FittingTargetsChanged()
        {
            FireVisibleChanged();
        }

        private void generalPrefsFacade_DisplayMaxOutputCurveChanged()
        {
            FireVisibleChanged();
        }

        void m_generalPrefsFacade_DisplayThresholdsOnSplGraphChanged()
        {
            FireVisibleChanged();
        }

        private void ModelAndTargetParameters_FittingFormulaChanged(
            object sender, FittingFormulaChangedEventArgs e)
        {
            FireVisibleChanged();
        }

        #endregion Event handling

        #region IDisposable members

        /// <summary>
        /// All four subscriptions made in the constructor are removed here; adding a new one there
        /// needs a matching removal here.
        /// </summary>
        public override void Dispose()
        {
            this._fittingInstrument.ModelAndTargetParameters.FittingFormulaChanged -=
                this.ModelAndTargetParameters_FittingFormulaChanged;

            _targetPrefsFacade.FittingTargetsChanged -=
                this.targetPrefsFacade_FittingTargetsChanged;

            _generalPrefsFacade.DisplayMaxOutputCurveChanged -=
                this.generalPrefsFacade_DisplayMaxOutputCurveChanged;

            _generalPrefsFacade.DisplayThresholdsOnSplGraphChanged -=
                this.m_generalPrefsFacade_DisplayThresholdsOnSplGraphChanged;
        }

        #endregion IDisposable members
    }
}
