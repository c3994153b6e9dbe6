namespace ProFit.RemoteProgramming.Data.Enums
{
    /// <summary>
    /// Explicit values, so the numbers stay stable if they are stored or sent.
    /// </summary>
    public enum DatabaseEnvironment
    {
        None = 0,
        EngageDevelopment = 1,
        EngageIntegration = 2,
        EngageQualityAssurance = 3,
        EngageStage = 4,
        EngageProduction = 5,
        ChinaDevelopment = 6,
        ChinaIntegration = 7,
        ChinaStage = 8,
        ChinaProduction= 9,

        // 023 (EnumExtensions.GetDisplayText): the same environments under the names its display texts give them
        NexusDev = EngageDevelopment,
        NexusIntegration = EngageIntegration,
        NexusQualityAssurance = EngageQualityAssurance,
        NexusStage = EngageStage,
        NexusProduction = EngageProduction,
        ChinaDev = ChinaDevelopment,

        // 028 (CloudEndpointProvider): the environments under its names; 023: Prompt, the environment that asks
        Develop = EngageDevelopment,
        Integration = EngageIntegration,
        Qa = EngageQualityAssurance,
        Stage = EngageStage,
        Production = EngageProduction,
        ChinaDevelop = ChinaDevelopment,
        Prompt = 10,
    }
}
