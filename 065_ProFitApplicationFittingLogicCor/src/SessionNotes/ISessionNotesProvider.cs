using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.Managers.AcousticOptionsAffectedFeatures;

namespace ProFit.Application.FittingLogicCore.SessionNotes
{
    /// <summary>
    /// This interface is used by descendends of the BaseFittingManager
    /// class to provide the information neccessary for the engine to
    /// create a Session Notes Entry for any feature created by these
    /// components.
    /// </summary>
    public interface ISessionNotesProvider
    {
        /// <summary>
        /// Provides the session notes details for the feature, which describes
        /// its feature type, localized name, and the feature name hash for its
        /// current position index.
        /// </summary>
        SessionNotesAdjustmentDetails SessionNotesDetails { get; }

        /// <summary>
        /// Gets the localized name of the current feature.
        /// </summary>
        string? LocalizedAdjustmentNameOverride { get; }

        /// <summary>
        /// Gets the normalized name of the current feature.
        /// </summary>
        string? NormalizedAdjustmentNameOverride { get; }

        /// <summary>
        /// Returns the old and new position of the custom feature if
        /// the position changes.  The ISessionNotesAdjustmentEngine
        /// uses this provider to store the old position value, and then
        /// after the adjustment has concluded, check this method to update
        /// the new position value.  If they different, it will create
        /// a human readable description of the adjustment and it will
        /// be reported to the user in the Session Notes.
        /// </summary>
        /// <param name="normalized">What kind of position do you need? Default or normalized</param>
        /// <returns>Returns the old and new position value for a feature,
        /// otherwise null values if either the adjustment didn't occur,
        /// or if the position value reported different between old and new</returns>
        public (string? localNameAdjustment, string? adjustment) GetPositionChange(bool increment, bool normalized);
        
        /// <summary>
        /// Gets all of the current position strings for all the adjustments for this provider.
        /// </summary>
        string GetCurrentPositionString(bool normalized);

        /// <summary>
        /// Gets all of the current position indices for all the adjustments for this provider.
        /// </summary>
        List<int> GetCurrentPositionIndices();

        /// <summary>
        /// Gets all of the current adjustment hashcodes for all the adjustments for this provider.
        /// </summary>
        List<int> GetAdjustmentHashCodes();
    }
}
