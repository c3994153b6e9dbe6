using System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Target preferences that can be changed and tell their listeners when they do.
    /// </summary>
    public interface INotifyingTargetPreferences : ITargetPreferences
    {
        event EventHandler<EventArgs> Changed;

        ITargetPreferences ToTargetPreferences();
    }
}
