/*
 * Declares the acoustic-level view of an instrument's parameters. Reads return modeled values,
 * writes accept values that can be turned into digital form, and pending writes are either
 * committed or rolled back. IAcousticParameterAvailabilityProvider, which IAcousticParameterAccess
 * extends, answers which parameters and memory indices exist and gives their default, minimum and
 * maximum as acoustic value pairs. In the implementation shown, each member delegates to a digital
 * parameter access and converts values wherever they change domain.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.Acoustics.Parameters
{
    public interface IAcousticParameterAccess : IAcousticParameterAvailabilityProvider
    {
        /// <summary>
        /// Completes writes staged by WriteValues; the implementation passes verify straight to the
        /// digital access.
        /// </summary>
        void CommitWrites(bool verify = true);

        /// Returns the complete set of values for this memory.
        ModeledInstrumentValues ReadValues(bool verify = true, bool preferVolatileWhenAvailable = true);
        
        ModeledInstrumentValues ReadValuesForMemory(int memoryIndex, bool verify = true);

        ModeledInstrumentValues ReadValues(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true);
        Task<ModeledInstrumentValues> ReadValuesAsync(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true);
        
        ModeledInstrumentValues RefreshCachedValues(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true);
        
        void Rollback();
        
        void WriteValues(IInstrumentValuesConvertibleToDigital instrumentValues, MirroredParameterOption mirroredParameterOption = MirroredParameterOption.MirrorToBothWhenAvailable, bool throwOnReadOnly = true);
    }
    
    public interface IAcousticParameterAvailabilityProvider
    {
        bool Contains(ParameterIdentifier parameterName);

        IEnumerable<int> AvailableMemoryIndices { get; }

        IEnumerable<ParameterIdentifier> AvailableSimpleParameterNames { get; }

        /// <summary>
        /// Each of the three queries comes in two forms: a single pair for scalar parameters and a
        /// sequence of pairs for array parameters. In the implementation, both forms return false
        /// when the digital value is missing or when no pair of the requested type can be formed.
        /// </summary>
        bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out AcousticValuePair<T> value);
        bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out IEnumerable<AcousticValuePair<T>> value);

        bool TryGetMinValue<T>(ParameterIdentifier parameterName, out AcousticValuePair<T> value);
        bool TryGetMinValue<T>(ParameterIdentifier parameterName, out IEnumerable<AcousticValuePair<T>> value);

        bool TryGetMaxValue<T>(ParameterIdentifier parameterName, out AcousticValuePair<T> value);
        bool TryGetMaxValue<T>(ParameterIdentifier parameterName, out IEnumerable<AcousticValuePair<T>> value);

        int ElementCount(ParameterIdentifier parameterName);
    }
}
