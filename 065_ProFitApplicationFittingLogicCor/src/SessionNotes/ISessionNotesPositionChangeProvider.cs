using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore.SessionNotes
{
    /// <summary>
    /// This interface allows the session notes engine to display a session note
    /// for each difference in an adjustments between the beginning and end of the use, e.g. increment or decrement.
    /// </summary>
    public interface ISessionNotesPositionChangeProvider<T>
    {
        /// <summary>
        /// Returns adjustment that changed and its change provided to support session notes adjustment.
        /// </summary>
        /// <param name="position">adjustment's current position</param>
        /// <param name="side">Instrument side</param>
        /// <param name="normalized">Use normalized value</param>
        /// <returns>Adjustment and change that it made to the adjustment position.</returns>
        (string? localNameAdjustment, string? adjustment) GetPositionChange(T position, Side side, bool normalized);
    }
}
