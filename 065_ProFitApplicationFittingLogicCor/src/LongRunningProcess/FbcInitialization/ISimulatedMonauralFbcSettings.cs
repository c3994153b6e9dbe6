namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization
{
    /// <summary>
    /// Interface ISimulatedMonauralFbcSettings
    /// </summary>
    public interface ISimulatedMonauralFbcSettings
    {
        /// <summary>
        /// Gets the type of the target result.
        /// </summary>
        /// <value>The type of the target result.</value>
        SimulatedTalnomexResultType TargetResultType { get; }

        /// <summary>
        /// Gets the target vent recommendation.
        /// </summary>
        /// <value>The target vent recommendation.</value>
        int TargetVentRecommendation { get; }

        /// <summary>
        /// Gets a value indicating whether [recommending for amo2].
        /// </summary>
        /// <value><c>true</c> if [recommending for amo2]; otherwise, <c>false</c>.</value>
        bool RecommendingForAmo2 { get; }
    }
}
