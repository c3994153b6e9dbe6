using System;
using PRINOZO.Common.ComponentFramework.Data;


namespace PRINOZO.Fitting.Services.ResetToFactorySettings
{
    /// <summary>
    /// Event arguments for <see cref="IResetToFactorySettings.ResetToFactorySettingsProgress"/>
    /// </summary>
    public class ResetToFactorySettingsProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ResetToFactorySettingsProgressEventArgs(ResetToFactorySettingsProgress resetToFactorySettingsProgress, Side side)
        {
            // Both values are fixed at construction, so each event reports one progress state for
            // one side.
            ResetToFactorySettingsProgress = resetToFactorySettingsProgress;
            Side = side;
        }


        /// <summary>
        /// Returns the progress of current Activity
        /// </summary>
        public ResetToFactorySettingsProgress ResetToFactorySettingsProgress { get; }

        /// <summary>
        /// Indicate for which side the events are fired
        /// </summary>
        public Side Side { get; }
    }
}
