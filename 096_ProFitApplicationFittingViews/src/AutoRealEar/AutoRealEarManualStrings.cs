/*
 * Each constant's value is its own name through nameof. Renaming a constant therefore changes the
 * key that is looked up, and a string resource with the new name must exist.
 */
namespace ProFit.Application.FittingViews.AutoRealEar
{
    /// <summary>
    /// Keys of the manual real-ear measurement's status strings, looked up by name through
    /// UITranslator.GetString(string).
    /// </summary>
    public static class AutoRealEarManualStrings
    {
        /// <summary>
        /// The value equals the identifier exactly, including its lowercase prefix.
        /// </summary>
        public const string iaearInitialMeasurementAtLevelInputDB = nameof(iaearInitialMeasurementAtLevelInputDB);
        public const string iaearValidationMeasurementAtLevelInputDB = nameof(iaearValidationMeasurementAtLevelInputDB);
        public const string iaearValidationMeasurementMPOSweepLevelDB = nameof(iaearValidationMeasurementMPOSweepLevelDB);
        public const string iaearValidationMeasurementManualAdjustAtLevelInputDB = nameof(iaearValidationMeasurementManualAdjustAtLevelInputDB);
        public const string iaearValidationMeasurementManualAdjustMPOSweepLevelDB = nameof(iaearValidationMeasurementManualAdjustMPOSweepLevelDB);
    }
}
