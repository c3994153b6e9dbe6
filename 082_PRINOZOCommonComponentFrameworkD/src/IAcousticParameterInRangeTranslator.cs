namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// A translator whose parameter has a valid range: value pairs clamp their anchor through it.
    /// </summary>
    public interface IAcousticParameterInRangeTranslator<T>
    {
        /// <summary>Returns <paramref name="newValue"/>, given in the frame <paramref name="inputCameFrom"/>, limited to the parameter's range.</summary>
        T PutValueInParameterRange(AnchoredAcousticProperty inputCameFrom, T newValue);
    }
}
