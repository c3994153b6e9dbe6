/*
 * Holds six integer values keyed by environment, used as a value type with field-by-field
 * equality. Two instances are equal only when all six fields match. The hash combines the same six
 * fields, so equal instances always hash alike.
 */
namespace PRINOZO.Fitting.Services.DataLog
{
    public struct MaxEnvironmentGainAdaptationData
    {
        public override bool Equals(object obj) => obj is MaxEnvironmentGainAdaptationData && Equals((MaxEnvironmentGainAdaptationData)obj);
        public bool Equals(MaxEnvironmentGainAdaptationData other) => WindNoise == other.WindNoise && WindNoisePdiSupported == other.WindNoisePdiSupported && MachineNoise == other.MachineNoise && NoiseManagement == other.NoiseManagement && Quiet == other.Quiet && NoiseOnly == other.NoiseOnly;
        public static bool operator ==(MaxEnvironmentGainAdaptationData left, MaxEnvironmentGainAdaptationData right) => left.Equals(right);
        public static bool operator !=(MaxEnvironmentGainAdaptationData left, MaxEnvironmentGainAdaptationData right) => !left.Equals(right);

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so only WindNoise is scaled by 397 before the
            // other field hashes are XORed in.
            return WindNoise * 397 ^ WindNoisePdiSupported.GetHashCode() ^ MachineNoise.GetHashCode() ^ NoiseManagement.GetHashCode() ^ Quiet.GetHashCode() ^ NoiseOnly.GetHashCode();
        }

        public int WindNoise;
        public int WindNoisePdiSupported;
        public int MachineNoise;
        public int NoiseManagement;
        public int Quiet;
        public int NoiseOnly;
    }
}
