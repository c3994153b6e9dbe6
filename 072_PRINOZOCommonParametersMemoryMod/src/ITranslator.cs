namespace PRINOZO.Common.Parameters.MemoryModel
{
    /// <summary>Object conversation between DSP/Param domains.</summary>
    public interface ITranslator
    {
        /// <summary>Converts the value of a runtime parameter into a type that can be saved to nonvolatile memory.</summary>
        double ParamToDsp(double paramValue);

        /// <summary>Converts the value of a runtime parameter into a type that is stored in volatile memory.</summary>
        double DspToParam(double dspValue);

        /// <summary>Gets a value indicating whether the value will be negated.</summary>
        bool ImpliedNegative { get; }

        /// <summary>Gets a value indicating whether the conversion is linear.</summary>
        bool IsLinear { get; }
    }
}
