namespace PRINOZO.VirtualFitting.Features.Meco
{
    using PRINOZO.Common.ComponentFramework.Data;

    /// <summary>
    /// Whether adaptive tuning follows the acoustic environment (dynamic) or stays fixed (static).
    /// </summary>
    public class AdaptiveTuningMode : StringEnumerationBase<AdaptiveTuningMode>
    {
        public AdaptiveTuningMode() { }

        public AdaptiveTuningMode(string setting)
            : base(setting)
        {
        }

        public static AdaptiveTuningMode Dynamic { get; } = new AdaptiveTuningMode("Dynamic");
        public static AdaptiveTuningMode Static { get; } = new AdaptiveTuningMode("Static");
    }
}
