using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters;

namespace PRINOZO.FCP.Parameters.Interfaces
{
    /// <summary>
    /// Reads and writes a device's parameters by the names the program uses. Writes are held until
    /// they are committed to the device or rolled back.
    /// </summary>
    public interface IDigitalParameterAccess : IParameterMetadataProvider,
                                               IParameterValueIsOutOfRangeNotifier, IDigitalParameterValuesQuantizer,
                                               IParameterPropertyAndQuantizationAccess
    {
        DigitalInstrumentValues ReadValues(bool verify = true, bool preferVolatileWhenAvailable = true);

        DigitalInstrumentValues ReadValues(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true);

        Task<DigitalInstrumentValues> ReadValuesAsync(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true);

        DigitalInstrumentValues ReadValuesForMemory(int memoryIndex, bool verify = true);

        /// <summary>Reads the values from the device again, whatever is cached.</summary>
        DigitalInstrumentValues RefreshCachedValues(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true);

        Task<DigitalInstrumentValues> RefreshCachedValuesAsync(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true);

        void WriteValues(DigitalInstrumentValues instrumentValues,
                         MirroredParameterOption mirroredParameterOption = MirroredParameterOption.MirrorToBothWhenAvailable,
                         bool throwOnReadOnly = true);

        void CommitWrites(bool verify = true);

        Task CommitWritesAsync(bool verify = true);

        void Rollback();

        bool IsReadOnly(ParameterIdentifier parameterName);

        void InvalidateCachedVolatileMemory();

        DigitalInstrumentValues GetDefaultValuesFor(IEnumerable<ParameterIdentifier> parameterIdentifiers);

        /// <summary>Reads a parameter's value; false, with the default value, when the aid does not have it.</summary>
        bool TryReadValue<T>(ParameterIdentifier parameterIdentifier, out T value)
        {
            value = default;
            if (!Contains(parameterIdentifier))
            {
                return false;
            }

            value = this.ReadValue<T>(parameterIdentifier);
            return true;
        }

        /// <summary>Writes a parameter's value (held until committed); false when the aid does not have it or it is read-only.</summary>
        bool TryWriteValue(ParameterIdentifier parameterIdentifier, object value)
        {
            if (!Contains(parameterIdentifier) || IsReadOnly(parameterIdentifier))
            {
                return false;
            }

            WriteValues(new DigitalInstrumentValues { [parameterIdentifier] = value });
            return true;
        }
    }
}
