using System;

namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// One session of a patient.
    /// </summary>
    public interface ISession : IEntity
    {
        IActions Actions { get; }
        DateTime CreateDate { get; }
    }
}
