using System;

namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// The outcome of a PatientBase log-in: who logged in, with which role and session.
    /// </summary>
    public interface ILoginData
    {
        Guid UserId { get; }
        Guid SessionToken { get; }
        PatientBaseRole Role { get; }
        bool LoginResult { get; set; }
        bool EulaSigned { get; set; }
        bool ShowCloudDialog { get; }
        bool ShowWelcomeDialog { get; }
        bool HasPatientRecords { get; }
        Guid DatabaseId { get; }
    }
}
