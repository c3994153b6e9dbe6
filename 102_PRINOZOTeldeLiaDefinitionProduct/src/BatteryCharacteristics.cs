namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    /// <summary>
    /// Plain settable holder. Every value except IsRechargeable may be null, so readers must treat
    /// null as "not specified" rather than as zero.
    /// </summary>
    public class BatteryCharacteristics
    {
        /// <summary>
        /// Whether or not the battery is rechargeable.
        /// </summary>
        public bool IsRechargeable { get; set; }

        /// <summary>
        /// Available sizes include "10" and "312";
        /// 
        /// May contain null.
        /// </summary>
        public string NonRechargeableBatterySize { get; set; }

        /// <summary>
        /// May contain null.
        /// </summary>
        public double? NormalDrainInMilliAmps { get; set; }

        /// <summary>
        /// May contain null.
        /// </summary>
        public double? BleStreamingDrainInMilliAmps { get; set; }

        /// <summary>
        /// May contain null.
        /// </summary>
        public double? NfmiStreamingDrainInMilliAmps { get; set; }

        /// <summary>
        /// May contain null.
        /// </summary>
        public double? BatteryCapacityInMilliAmpHours { get; set; }

        /// <summary>
        /// May contain null.
        /// </summary>
        public string StateOfChargeTableKey { get; set; }
    }
}
