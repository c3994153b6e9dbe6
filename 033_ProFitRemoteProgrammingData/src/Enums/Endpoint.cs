namespace ProFit.RemoteProgramming.Data.Enums
{
    /// <summary>
    /// Identifies which cloud operation a request targets.
    /// </summary>
    public enum Endpoint
    {
        GetCustomMemoriesForPatientEndpoint,

        UpdateCustomMemoriesEndpoint,

        GetPatientByOfficeSystemIdEndpoint,

        // 028 (h042): the names the Firebase provider's mock responses use
        SetCustomPresets = UpdateCustomMemoriesEndpoint,
        GetCustomPresetsList = GetCustomMemoriesForPatientEndpoint,
        GetPatientByOfficeSystemId = GetPatientByOfficeSystemIdEndpoint
    }
}
