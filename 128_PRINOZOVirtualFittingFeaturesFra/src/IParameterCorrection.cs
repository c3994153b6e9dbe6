namespace PRINOZO.VirtualFitting.Features.Framework
{
    /// <summary>
    /// Features can implement this interface and register with the VirtualFittingEngine to correct bad parameter values, for example values that
    /// have been extracted from HA2 memory, but is an invalid value from before Newtone, or the value is now out of range and should be clamped to
    /// the minimum or maximum value.
    /// </summary>
    public interface IParameterCorrection
    {
        /// <summary>
        /// Takes no arguments, so each implementer finds and corrects its own parameter values.
        /// </summary>
        void CorrectParameterValues();
    }
}
