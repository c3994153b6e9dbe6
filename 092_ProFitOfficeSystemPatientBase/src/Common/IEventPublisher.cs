using System;

namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// Notifies the module of office system events.
    /// </summary>
    public interface IEventPublisher
    {
        event EventHandler Notify;
    }
}
