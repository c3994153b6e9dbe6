using System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Patient data that can be changed and tells its listeners when it does.
    /// </summary>
    public interface INotifyingPatientData : IPatientData
    {
        event EventHandler<EventArgs> Changed;

        IPatientData ToPatientData();
    }
}
