namespace ProFit.OfficeSystem.PatientBase
{
    /// <summary>
    /// NamespaceDoc - Namespace documentation class for .NET
    /// </summary>
    public class NamespaceDoc
    {
    }
}
