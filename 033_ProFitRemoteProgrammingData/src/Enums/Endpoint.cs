namespace ProFit.RemoteProgramming.Data.Enums
{
    /// <summary>
    /// Identifies which cloud operation a request targets.
    /// </summary>
    public enum Endpoint
    {
        GetCustomMemoriesForPatientEndpoint,

        UpdateCustomMemoriesEndpoint,

        GetPatientByOfficeSystemIdEndpoint
    }
}
