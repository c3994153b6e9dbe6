using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    /// <summary>
    /// Phone and streaming adjustment whose environment can differ from one side to the other. Each
    /// side's entry has to be mapped to the matching entry on the other side.
    /// </summary>
    public interface IPhoneSuppportAdjustment
    {
        /// <summary>
        /// Gets the environment name associated with this adjustment
        /// </summary>
        EnvironmentName ParentEnvironment { get; }

        /// <summary>
        /// Method that returns the hearing aid side associated with this adjustment
        /// </summary>
        /// <param name="envName">the environment name which is streaming or not</param>
        /// <returns>the Hearing aid side</returns>
        FittingSide GetApplicableSide(EnvironmentName envName);

        /// <summary>
        /// Method that return true if this adjustment can be streamed
        /// </summary>
        /// <returns>adjustment can be streamed</returns>
        bool GetIsStreaming(EnvironmentName envName);
        
        /// <summary>
        /// Finds the environment name in <paramref name="otherSideParent"/>'s StreamingTable that corresponds to the environment name
        /// of a collection of child adjustments in our collection.
        /// </summary>
        /// <param name="childEnvName">The environment name of this instance's child adjustments</param>
        /// <param name="otherSideParent">The adjustment which should be used as the parent to compare this side with</param>
        EnvironmentName GetOtherSideAssociatedParentEnvironmentNameFromChild(EnvironmentName childEnvName, IAdjustment<EnvironmentName>? otherSideParent, bool isStreaming);
    }
}
