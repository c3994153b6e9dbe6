/*
 * Holds the result of a login attempt: user and session identifiers, the user's role, the selected
 * database and flags for the EULA and for which dialogs to show. The constructor fixes all values,
 * but LoginResult and EulaSigned can still be changed afterwards.
 */
using ProFit.OfficeSystem.PatientBase.Common;
using System;

namespace ProFit.OfficeSystem.PatientBase.Data
{
    public class LoginData : ILoginData
    {
        /// <summary>
        /// Failure value: every Guid is Guid.Empty, the role is None and all five flags are false,
        /// including LoginResult.
        /// </summary>
        public static readonly LoginData FailedLogin = new LoginData(Guid.Empty, Guid.Empty, PatientBaseRole.None, Guid.Empty, false, false, false, false, false);

        public LoginData(
            Guid userId,
            Guid sessionToken,
            PatientBaseRole role,
            Guid databaseId,
            bool eulaSigned,
            bool loginResult,
            bool showCloudDialog,
            bool showWelcomeDialog,
            bool hasPatientRecords)
        {
            UserId = userId;
            SessionToken = sessionToken;
            Role = role;
            ShowCloudDialog = showCloudDialog;
            ShowWelcomeDialog = showWelcomeDialog;
            HasPatientRecords = hasPatientRecords;
            DatabaseId = databaseId;
            EulaSigned = eulaSigned;
            LoginResult = loginResult;
        }

        public Guid UserId { get; }

        public Guid SessionToken { get; }

        public PatientBaseRole Role { get; }

        public bool LoginResult { get; set; }

        public bool EulaSigned { get; set; }

        public bool ShowCloudDialog { get; }

        public bool ShowWelcomeDialog { get; }

        public bool HasPatientRecords { get; }

        public Guid DatabaseId { get; }
    }
}
