/*
 * Groups a max-stable-gain type, a coupler mode and a full-on-gain constraint flag into one key
 * value. Equality compares the gain type by its Name, while hashing uses the gain type's own hash.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    internal class MaxStableGainSpectrumKey
    {
        public MaxStableGainType MaxStableGainType;
        public CouplerMode CouplerMode;
        public bool ConstrainedByFullOnGain;

        public MaxStableGainSpectrumKey(MaxStableGainType maxStableGainType, CouplerMode couplerMode, bool constrainedByFullOnGain)
        {
            MaxStableGainType = maxStableGainType;
            CouplerMode = couplerMode;
            ConstrainedByFullOnGain = constrainedByFullOnGain;
        }

        public override bool Equals(object other)
        {
            var otherKey = other as MaxStableGainSpectrumKey;
            // Two keys are equal only when the gain type names, coupler modes and flags all match.
            return MaxStableGainType.Name == otherKey.MaxStableGainType.Name &&
                   CouplerMode == otherKey.CouplerMode &&
                   ConstrainedByFullOnGain == otherKey.ConstrainedByFullOnGain;
        }

        public override int GetHashCode()
        {
            // Sums the three field hashes, so swapping field values gives the same hash.
            return MaxStableGainType.GetHashCode() + CouplerMode.GetHashCode() + ConstrainedByFullOnGain.GetHashCode();
        }
    }
}
