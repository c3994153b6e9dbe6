namespace PRINOZO.FCP.Parameters.Interfaces
{
    using System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework.Data;

    /// <summary>
    /// Writes one parameter value and commits it to the device.
    /// </summary>
    public static class DigitalParameterAccessWriteExtensions
    {
        public static Task WriteValueAsync(this IDigitalParameterAccess access, ParameterIdentifier parameterIdentifier, object value)
        {
            var values = new DigitalInstrumentValues();
            values.Add(parameterIdentifier, value);
            access.WriteValues(values);
            return access.CommitWritesAsync();
        }
    }
}
