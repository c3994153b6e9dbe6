/*
 * Holds a read-only set of circuit features under a CircuitConfigurationName: switch and volume
 * control types, directionality, and telecoil, GMR and inward facing mic flags.
 */
namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public class CircuitConfiguration
    {
        public CircuitConfiguration(CircuitConfigurationName name, SwitchType switchType, PhysicalVolumeControlType physicalVolumeControlType,
            bool isDirectional, bool hasTelecoil, bool hasGmr, bool hasIfm)
        {
            Name = name;
            SwitchType = switchType;
            PhysicalVolumeControlType = physicalVolumeControlType;
            IsDirectional = isDirectional;
            HasTelecoil = hasTelecoil;
            HasGmr = hasGmr;
            HasInwardFacingMic = hasIfm;
        }

        /// <summary>
        /// Builds a new instance on every read, with None for the name and types and every flag
        /// false.
        /// </summary>
        public static CircuitConfiguration NoFeatures { get { return new CircuitConfiguration(
            CircuitConfigurationName.None, SwitchType.None, PhysicalVolumeControlType.None, false, false, false, false); } }

        public SwitchType SwitchType { get; }

        public PhysicalVolumeControlType PhysicalVolumeControlType { get; }

        public bool IsDirectional { get; }

        public bool HasTelecoil { get; }

        public bool HasGmr { get; }

        public bool HasInwardFacingMic { get; }

        public CircuitConfigurationName Name { get; }

        public override string ToString()
        {
            // Underscores in the enum member name become spaces, so a name ending in _IFM displays
            // as ending in " IFM".
            return Name.ToString().Replace('_', ' ');
        }
    }
}
