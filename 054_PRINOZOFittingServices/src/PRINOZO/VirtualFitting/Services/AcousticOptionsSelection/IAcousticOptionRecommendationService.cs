/*
 * Fitting service contract for recommended acoustic parts: BTE connector, earbud, earpiece,
 * matrix, modeling vent, RIC receiver type and tube size. It adds a flag for whether to show them,
 * an event for when they change, and a method that applies them to the selection.
 */
using System;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.AcousticOptionsSelection
{
    /// <summary>
    /// Recommends the acoustic parts of one side and can set the selection to them.
    /// </summary>
    public interface IAcousticOptionRecommendationService : IFittingService
    {
        event EventHandler<RecommendationChangedEventArgs> RecommendationChanged;

        bool RecommendationsShouldBeShownToUser { get; }

        BteConnector RecommendedBteConnector { get; }

        Earbud RecommendedEarBud { get; }

        Earpiece RecommendedEarPiece { get; }

        Matrix RecommendedMatrix { get; }

        ModelingVent RecommendedModelingVent { get; }

        RicReceiverType RecommendedRicReceiverType { get; }

        TubeSize RecommendedTubeSize { get; }

        /// <summary>
        /// Both flags default to false, so callers may leave them out.
        /// </summary>
        void SetAcousticOptionsToRecommendations(bool resistiveIdReceiverCurrentlyAttached = false, bool forceRicReceiverTypeSelection = false);
    }
}
