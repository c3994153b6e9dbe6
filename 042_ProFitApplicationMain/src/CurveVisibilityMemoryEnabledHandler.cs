using System;

namespace ProFit.Application.Main
{
    using ProFit.Application.MVC;

    /// <summary>
    /// Visibility vote that hides every level curve of the current side whenever the current memory
    /// is disabled. It is only consulted while registered with a manager;
    /// ResponseCurvesVisibilityManager switches it off during streaming views.
    /// </summary>
    public class CurveVisibilityMemoryEnabledHandler : CurveVisibilityHandler
    {
        #region Fields

        private SideContext m_associatedContext;

        #endregion


        #region Construction / Initialization / Destruction

        /// <summary>
        /// Prohibit default construction.
        /// </summary>
        private CurveVisibilityMemoryEnabledHandler()
        {
        }

        /// <summary>
        /// Constructor within constructor that expects the context
        /// with which it is associated. 
        /// </summary>
        /// <param name="associatedContext">
        /// The parent context of this visibility handler.
        /// </param>
        public CurveVisibilityMemoryEnabledHandler(SideContext associatedContext)
        {
            // The context is kept so each getter reads the live enabled state instead of a
            // snapshot taken at construction.
            this.m_associatedContext = associatedContext;

            // Without this subscription the manager would not re-query this handler when the
            // memory is enabled or disabled, and the graph would keep stale curves. Dispose
            // removes it again.
            this.m_associatedContext.CurrentPresetEnabledChanged +=
                new EventHandler(this.AssociatedContext_CurrentMemoryEnabledChanged);
        }

        #endregion


        #region IVisibilityOverride members

        /// <summary>
        /// Determines whether the current loud curve is visible. The current loud curve 
        /// is visible if the current preset (memory) is enabled. 
        /// </summary>
        /// <value>
        /// True if the current memory (preset) is enabled, False otherwise.
        /// </value>
        /// <remarks>
        /// Note that it is possible to disable the curves in memories that are not
        /// the current memory. Thus, data synchronization issues might occur in the
        /// context's GUI in which unselected memories might have their curves
        /// disabled. 
        /// 
        /// However, this is merely for the purpose of trying to match their curves in
        /// the GUI with the current memory in the HA. Although unselected memories might
        /// migrilly seem synchronized with the HA because their curves are disabled, this
        /// not is the case because they will need to be refreshed before the new states of the
        /// curves are visible when they are either reselected or copied from. 
        /// </remarks>
        public override bool LoudVisible
        {
            get
            {
                // All five level curves share the same rule, so enabling or disabling the memory
                // shows or hides them together.
                return this.m_associatedContext.IsCurrentPresetEnabled;
            }
        }

        /// <summary>
        /// Determines whether the current soft curve is visible. The current soft curve 
        /// is visible if the current preset (memory) is enabled. 
        /// </summary>
        /// <value>
        /// True if the current memory (preset) is enabled, False otherwise.
        /// </value>
        /// <remarks>
        /// Note that it is possible to disable the curves in memories that are not
        /// the current memory. Thus, data synchronization issues might occur in the
        /// context's GUI in which unselected memories might have their curves
        /// disabled. 
        /// 
        /// However, this is merely for the purpose of trying to match their curves in
        /// the GUI with the current memory in the HA. Although unselected memories might
        /// migrilly seem synchronized with the HA because their curves are disabled, this
        /// not is the case because they will need to be refreshed before the new states of the
        /// curves are visible when they are either reselected or copied from. 
        /// </remarks>
        public override bool SoftVisible
        {
            get
            {
                return this.m_associatedContext.IsCurrentPresetEnabled;
            }
        }

        /// <summary>
        /// Determines whether the current average curve is visible. The current average curve 
        /// is visible if the current preset (memory) is enabled. 
        /// </summary>
        /// <value>
        /// True if the current memory (preset) is enabled, False otherwise.
        /// </value>
        /// <remarks>
        /// Note that it is possible to disable the curves in memories that are not
        /// the current memory. Thus, data synchronization issues might occur in the
        /// context's GUI in which unselected memories might have their curves
        /// disabled. 
        /// 
        /// However, this is merely for the purpose of trying to match their curves in
        /// the GUI with the current memory in the HA. Although unselected memories might
        /// migrilly seem synchronized with the HA because their curves are disabled, this
        /// not is the case because they will need to be refreshed before the new states of the
        /// curves are visible when they are either reselected or copied from. 
        /// </remarks>
        public override bool AverageVisible
        {
            get
            {
                return this.m_associatedContext.IsCurrentPresetEnabled;
            }
        }

        /// <summary>
        /// Determines whether the current max output curve is visible. The current curve 
        /// is visible if the current preset (memory) is enabled. 
        /// </summary>
        /// <value>
        /// True if the current memory (preset) is enabled, False otherwise.
        /// </value>
        /// <remarks>
        /// Note that it is possible to disable the curves in memories that are not
        /// the current memory. Thus, data synchronization issues might occur in the
        /// context's GUI in which unselected memories might have their curves
        /// disabled. 
        /// 
        /// However, this is merely for the purpose of trying to match their curves in
        /// the GUI with the current memory in the HA. Although unselected memories might
        /// migrilly seem synchronized with the HA because their curves are disabled, this
        /// not is the case because they will need to be refreshed before the new states of the
        /// curves are visible when they are either reselected or copied from. 
        /// </remarks>
        public override bool MaxOutputVisible
        {
            get
            {
                return this.m_associatedContext.IsCurrentPresetEnabled;
            }
        }


        /// <summary>
        /// Determines whether the current threshold curve is visible. The current threshold curve 
        /// is visible if the current preset (memory) is enabled. 
        /// </summary>
        /// <value>
        /// True if the current memory (preset) is enabled, False otherwise.
        /// </value>
        /// <remarks>
        /// Note that it is possible to disable the curves in memories that are not
        /// the current memory. Thus, data synchronization issues might occur in the
        /// context's GUI in which unselected memories might have their curves
        /// disabled. 
        /// 
        /// However, this is merely for the purpose of trying to match their curves in
        /// the GUI with the current memory in the HA. Although unselected memories might
        /// migrilly seem synchronized with the HA because their curves are disabled, this
        /// not is the case because they will need to be refreshed before the new states of the
        /// curves are visible when they are either reselected or copied from. 
        /// </remarks>
        public override bool ThresholdVisible
        {
            get
            {
                return this.m_associatedContext.IsCurrentPresetEnabled;
            }
        }


        /// <summary>
        /// Determines whether the current multicurve input stimulus is visible. The current  
        /// curve is visible if the current type is MulticurveInputStimulus. 
        /// </summary>
        /// <value>
        /// True if the current type is MulticurveInputStimulus, False otherwise.
        /// </value>
        public override bool MulticurveInputStimulusVisible
        {
            get
            {
                // This handler never votes for the multicurve input stimulus, whatever the memory
                // state.
                return false;
            }
        }

        #endregion


        #region Event handling

        /// <summary>
        /// Only the current memory's enabled state is watched; curves of unselected memories are
        /// refreshed only when they are reselected or copied from.
        /// </summary>
        private void AssociatedContext_CurrentMemoryEnabledChanged(object sender, EventArgs e)
        {
            this.FireVisibleChanged();
        }

        #endregion


        #region IDisposable members

        /// <summary>
        /// Detaching here is required because the context outlives the handler; otherwise the
        /// context would keep this handler reachable and keep raising its change event.
        /// </summary>
        public override void Dispose()
        {
            // A new delegate over the same target and method still matches the one added in the
            // constructor, so the unsubscription takes effect.
            this.m_associatedContext.CurrentPresetEnabledChanged -=
                new EventHandler(this.AssociatedContext_CurrentMemoryEnabledChanged);
        }

        #endregion
    }
}
