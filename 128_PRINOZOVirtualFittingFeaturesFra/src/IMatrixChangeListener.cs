using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Framework
{
    /*
    This interface defines methods that need to be implemented to get called in the event of a new matrix version
    being loaded. Each feature that needs matrix values updated in the event of a new matrix being loaded should
    implement this interface and register itself with the FeatureSnapshotBuilder.
    */
    public interface IMatrixChangeListener
    {
        /// <summary>
        /// Receives the new configuration and receiver together, so an implementer can update from
        /// both in a single call.
        /// </summary>
        void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver);
    }
}
