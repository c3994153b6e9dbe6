using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingViews
{
    /// <summary>
    /// Frequency lowering and BNR conflict with each other; the prompts return whether the user
    /// agreed to the change.
    /// </summary>
    public interface IPromptForFrequencyLoweringBnrConflict
    {
        /// <summary>
        /// Showing message for BNR conflict
        /// </summary>
        bool PromptUserToChangeBnr();

        /// <summary>
        /// Showing message for frequency lowering conflict
        /// </summary>
        bool PromptUserToChangeFrequencyLowering();

        /// <summary>
        /// Is bnr enabled
        /// </summary>
        bool IsBnrEnabled(Side singleSide);

        /// <summary>
        /// Is frequency lowering enabled
        /// </summary>
        bool IsFrequencyLoweringEnabled(int memoryIndex);

        /// <summary>
        /// Is frequency lowering enabled based on current memory
        /// </summary>
        bool IsFrequencyLoweringEnabled();
    }
}
