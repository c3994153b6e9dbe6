using PRINOZO.VirtualFitting.HearingAid;
using System;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant
{
    /// <summary>
    /// Makes one kind of action for a virtual hearing aid; <see cref="ExpertAssistantService"/> discovers
    /// every implementation in its assembly.
    /// </summary>
    public interface IExpertAssistantActionFactory
    {
        /// <summary>
        /// Gets the type of the action this factory makes; complaints look actions up by it.
        /// </summary>
        Type InstanceType { get; }

        /// <summary>
        /// Makes the action, or returns null when the virtual hearing aid does not support it.
        /// </summary>
        IExpertAssistantAction CreateAction(IVirtualHearingAid vha, Action<ExpertAssistantCustomAction> customCallback);
    }
}
