using System.Globalization;
using ProFit.Framework.Components;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Traces the user's steps through the PatientBase screens to the log, while
    /// PatientBaseRoot.TraceEnabled is set.
    /// </summary>
    public static class PatientBaseTrace
    {
        public static void Info(LoggingCategory category, Comment comment)
        {
            BasicLogManager.GetLogger(typeof(PatientBaseTrace)).Info(string.Format(CultureInfo.InvariantCulture, "PatientBase trace: {0}: {1}", category, comment), null);
        }
    }

    public enum LoggingCategory
    {
        UserAction,
    }

    public enum Comment
    {
        ExitPatientBaseEntryView,
        SelectPatient,
        EnterModule,
    }
}
