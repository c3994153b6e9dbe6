/*
 * Names three endpoints with values 0 to 2. The last three members are aliases of those values, so
 * for example SetCustomPresets equals UpdateCustomMemoriesEndpoint, which is 1.
 */
namespace ProFit.RemoteProgramming.Data.Enums
{
    public enum Endpoint
    {
        GetCustomMemoriesForPatientEndpoint,

        UpdateCustomMemoriesEndpoint,

        GetPatientByOfficeSystemIdEndpoint,

        // 028 (CloudServiceProvider): the mockable endpoints under its names
        SetCustomPresets = UpdateCustomMemoriesEndpoint,
        GetCustomPresetsList = GetCustomMemoriesForPatientEndpoint,
        GetPatientByOfficeSystemId = GetPatientByOfficeSystemIdEndpoint
    }
}
