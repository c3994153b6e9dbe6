using System;

namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// Raises the PatientBase API's notifications.
    /// </summary>
    public interface IPatientBaseEventPublisher
    {
        event EventHandler Notify;
    }
}
