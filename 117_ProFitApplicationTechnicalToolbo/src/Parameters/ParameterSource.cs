/*
 * Lists the three places a parameter value can come from.
 */
namespace ProFit.Application.TechnicalToolbox.Parameters
{
    public enum ParameterSource
    {
        SerializationOrchestrator,

        ReadOnlyParameterCache,

        LiveAidAccess,
    }
}
