using System;

namespace ProFit.Application.Main
{
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

    public class RegionVisibilityUserPreferencesHandler : CurveVisibilityHandler
    {
        #region Fields

        private GeneralTabUserPreferencesFacade m_generalPrefsFacade
            = new GeneralTabUserPreferencesFacade();

        #endregion

        #region Construction / Initialization / Destruction

        public RegionVisibilityUserPreferencesHandler()
        {
            m_generalPrefsFacade.DisplayShadingOnSplGraphChanged +=
                this.m_generalPrefsFacade_DisplayShadingOnSplGraphChanged;
        }

        #endregion

        #region IVisibilityOverride members

        /// <summary>
        /// Determines whether respectrum differences are visible according to the user's
        /// preferences.
        /// </summary>
        /// <value>
        /// True if it is visible, False otherwise.
        /// </value>
        public override bool LoudVisible
        {
            get
            {
                return this.m_generalPrefsFacade.DisplayShadingOnSplGraph;
            }
        }

        /// <summary>
        /// Determines whether respectrum differences are visible according to the user's
        /// preferences.
        /// </summary>
        /// <value>
        /// True if it is visible, False otherwise.
        /// </value>
        public override bool SoftVisible
        {
            get
            {
                return this.m_generalPrefsFacade.DisplayShadingOnSplGraph;
            }
        }

        /// <summary>
        /// Determines whether average respectrum differences are visible according to the user's
        /// preferences.
        /// </summary>
        /// <value>
        /// True if it is visible, False otherwise.
        /// </value>
        public override bool AverageVisible
        {
            get
            {
                return this.m_generalPrefsFacade.DisplayShadingOnSplGraph;
            }
        }

        /// <summary>
        /// Determines whether respectrum differences are visible according to the user's
        /// preferences.
        /// </summary>
        /// <value>
        /// True if it is visible, False otherwise.
        /// </value>
        public override bool MaxOutputVisible
        {
            get
            {
                return this.m_generalPrefsFacade.DisplayShadingOnSplGraph;
            }
        }

        /// <summary>
        /// Determines whether respectrum differences are visible according to the user's
        /// preferences.
        /// </summary>
        /// <value>
        /// True if it is visible, False otherwise.
        /// </value>
        public override bool ThresholdVisible
        {
            get
            {
                return this.m_generalPrefsFacade.DisplayShadingOnSplGraph;
            }
        }

        public override bool MulticurveInputStimulusVisible
        {
            get
            {
                return false; // Shaded region not visible for multicurve input stimulus (per spec)
            }
        }
        #endregion

        #region Event handling

        private void m_generalPrefsFacade_DisplayShadingOnSplGraphChanged()
        {
            FireVisibleChanged();
        }

        #endregion

        #region IDisposable members

        public override void Dispose()
        {
            this.m_generalPrefsFacade.DisplayShadingOnSplGraphChanged -=
                this.m_generalPrefsFacade_DisplayShadingOnSplGraphChanged;
        }

        #endregion
    }
}
