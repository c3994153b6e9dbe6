using PRINOZO.VirtualFitting.HearingAid;
using System;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant
{
    /// <summary>
    /// Base of the action factories: makes <typeparamref name="T"/> when <see cref="IsSupported"/> allows it,
    /// handing it the virtual hearing aid or the custom callback, whichever its constructor takes.
    /// </summary>
    /// <typeparam name="T">The action type made.</typeparam>
    public abstract class ExpertAssistantActionFactoryBase<T> : IExpertAssistantActionFactory
        where T : IExpertAssistantAction
    {
        public Type InstanceType => typeof(T);

        public IExpertAssistantAction CreateAction(IVirtualHearingAid vha, Action<ExpertAssistantCustomAction> customCallback)
        {
            if (!IsSupported(vha))
            {
                return null;
            }

            if (typeof(T).GetConstructor(new[] { typeof(IVirtualHearingAid) }) is { } vhaConstructor)
            {
                return (T)vhaConstructor.Invoke(new object[] { vha });
            }

            if (typeof(T).GetConstructor(new[] { typeof(Action<ExpertAssistantCustomAction>) }) is { } callbackConstructor)
            {
                return (T)callbackConstructor.Invoke(new object[] { customCallback });
            }

            return Activator.CreateInstance<T>();
        }

        /// <summary>
        /// Determines whether this virtual hearing aid is supported by the action.
        /// </summary>
        protected abstract bool IsSupported(IVirtualHearingAid vha);
    }
}
