/*
 * Exposes a device's parameters in acoustic terms by wrapping a digital parameter access and an
 * electro-acoustic model. Commits, rollbacks, element counts and availability pass straight to the
 * digital access. Read results are converted to modeled values with the model, and written values
 * are converted to digital form before they are handed down. Default, minimum and maximum queries
 * fetch the digital value first and then turn it into an acoustic value pair through a generator
 * taken lazily from the model, the only state kept besides the two dependencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.EAModel.SharedCalculations;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.Acoustics.Parameters.Implementation
{

    public class AcousticParameterAccess : IAcousticParameterAccess
    {
        /// <summary>
        /// Marked for dependency injection; every member dereferences it without a null check, so
        /// it must be set before any call.
        /// </summary>
        [NeedsDependency]
        private IDigitalParameterAccess _digitalParameterAccess;

        /// <summary>
        /// Also injected; it is used both to convert read results and as the source of the pair
        /// generator.
        /// </summary>
        [NeedsDependency]
        private IElectroAcousticModel _eaModel;

        private IAcousticValuePairGenerator _avpGenerator;

        /// <summary>
        /// Asks the model for the generator on first use and caches it; a null result is not
        /// cached, so the lookup repeats on the next access.
        /// </summary>
        private IAcousticValuePairGenerator AVPGenerator
        {
            get
            {
                if (_avpGenerator == null)
                {
                    _avpGenerator = this._eaModel.GetComponent<IAcousticValuePairGenerator>();
                }

                return _avpGenerator;
            }
        }

        public void CommitWrites(bool verify = true)
        {
            _digitalParameterAccess.CommitWrites(verify);
        }

        public ModeledInstrumentValues ReadValues(bool verify = true, bool preferVolatileWhenAvailable = true)
        {
            // verify and preferVolatileWhenAvailable reach the digital read unchanged, and the
            // digital result is then converted with the model.
            return _digitalParameterAccess.ReadValues(verify, preferVolatileWhenAvailable).ToModeledValues(this._eaModel);
        }

        public ModeledInstrumentValues ReadValuesForMemory(int memoryIndex, bool verify = true)
        {
            return _digitalParameterAccess.ReadValuesForMemory(memoryIndex, verify).ToModeledValues(this._eaModel);
        }

        public ModeledInstrumentValues ReadValues(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true)
        {
            return
                _digitalParameterAccess.ReadValues(parameterIdentifiers, verify, preferVolatileWhenAvailable).ToModeledValues(this._eaModel);
        }

        public async Task<ModeledInstrumentValues> ReadValuesAsync(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true)
        {
            // ConfigureAwait(false) lets the conversion after the await run without returning to
            // the caller's synchronization context.
            return (await _digitalParameterAccess.ReadValuesAsync(parameterIdentifiers, verify, preferVolatileWhenAvailable).ConfigureAwait(false)).ToModeledValues(this._eaModel);
        }

        public ModeledInstrumentValues RefreshCachedValues(IEnumerable<ParameterIdentifier> parameterIdentifiers, bool verify = true, bool preferVolatileWhenAvailable = true)
        {
            return _digitalParameterAccess.RefreshCachedValues(parameterIdentifiers, verify, preferVolatileWhenAvailable).ToModeledValues(this._eaModel);
        }

        public void Rollback()
        {
            _digitalParameterAccess.Rollback();
        }

        public void WriteValues(IInstrumentValuesConvertibleToDigital instrumentValues, MirroredParameterOption mirroredParameterOption = MirroredParameterOption.MirrorToBothWhenAvailable, bool throwOnReadOnly = true)
        {
            // The values are converted to digital before the write; mirroring and read-only
            // handling are left to the digital layer.
            _digitalParameterAccess.WriteValues(instrumentValues.ToDigitalValues(), mirroredParameterOption, throwOnReadOnly);
        }

        /// <summary>
        /// The as cast yields null when the generator's result is not an
        /// AcousticValuePair&lt;T&gt;, for example when T differs from the type the generator
        /// builds, and the Try methods turn that null into false.
        /// </summary>
        private AcousticValuePair<T> GetPairForDigital<T>(ParameterIdentifier parameterIdentifier, T digitalValue)
        {
            return AVPGenerator.GenerateAcousticValuePairFromDigital(_eaModel, parameterIdentifier, digitalValue) as AcousticValuePair<T>;
        }

        private IEnumerable<AcousticValuePair<T>> GetPairForDigital<T>(ParameterIdentifier parameterIdentifier, IEnumerable<T> digitalValue)
        {
            return AVPGenerator.GenerateAcousticValuePairFromDigital(_eaModel, parameterIdentifier, digitalValue) as IEnumerable<AcousticValuePair<T>>;
        }

        public bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out AcousticValuePair<T> value)
        {
            T val;
            // There are two ways to fail, and both leave value null: the digital access has no
            // default, or it has one but no pair of the requested type can be formed. For example,
            // a digital default found for T = int still returns false if the generated result is
            // not an AcousticValuePair<int>.
            if (!_digitalParameterAccess.TryGetDefaultValue(parameterName, out val))
            {
                value = null;
                return false;
            }
            value = this.GetPairForDigital(parameterName, val);
            return value != null;
        }

        public bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out IEnumerable<AcousticValuePair<T>> value)
        {
            IEnumerable<T> enumerable;
            // In the array form, the digital access must supply a sequence of T, which is
            // converted as a whole into a sequence of pairs.
            if (!_digitalParameterAccess.TryGetDefaultValue(parameterName, out enumerable))
            {
                value = null;
                return false;
            }

            value = this.GetPairForDigital(parameterName, enumerable);
            return value != null;
        }

        public bool TryGetMinValue<T>(ParameterIdentifier parameterName, out AcousticValuePair<T> value)
        {
            T val;
            // Uses the same two-stage lookup as TryGetDefaultValue, based on the digital minimum.
            if (!_digitalParameterAccess.TryGetMinValue(parameterName, out val))
            {
                value = null;
                return false;
            }
            value = this.GetPairForDigital(parameterName, val);
            return value != null;
        }


        public bool TryGetMinValue<T>(ParameterIdentifier parameterName, out IEnumerable<AcousticValuePair<T>> value)
        {
            IEnumerable<T> enumerable;
            if (!_digitalParameterAccess.TryGetMinValue(parameterName, out enumerable))
            {
                value = null;
                return false;
            }
            value = this.GetPairForDigital(parameterName, enumerable);
            return value != null;
        }

        public bool TryGetMaxValue<T>(ParameterIdentifier parameterName, out AcousticValuePair<T> value)
        {
            T val;
            // Uses the same two-stage lookup, based on the digital maximum.
            if (!_digitalParameterAccess.TryGetMaxValue(parameterName, out val))
            {
                value = null;
                return false;
            }
            value = this.GetPairForDigital(parameterName, val);
            return value != null;
        }

        public bool TryGetMaxValue<T>(ParameterIdentifier parameterName, out IEnumerable<AcousticValuePair<T>> value)
        {
            IEnumerable<T> enumerable;
            if (!_digitalParameterAccess.TryGetMaxValue(parameterName, out enumerable))
            {
                value = null;
                return false;
            }
            value = this.GetPairForDigital(parameterName, enumerable);
            return value != null;
        }

        public int ElementCount(ParameterIdentifier parameterName)
        {
            return _digitalParameterAccess.ElementCount(parameterName);
        }
        public bool Contains(ParameterIdentifier parameterName)
        {
            return _digitalParameterAccess.Contains(parameterName);
        }

        public IEnumerable<int> AvailableMemoryIndices
        {
            // Memory indices are the digital access's preset indices, passed through unchanged.
            get { return _digitalParameterAccess.AvailablePresetIndices; }
        }
        public IEnumerable<ParameterIdentifier> AvailableSimpleParameterNames
        {
            get { return _digitalParameterAccess.AvailableSimpleParameterNames; }
        }

        /// <summary>
        /// These forms return the raw digital value without acoustic conversion.
        /// IAcousticParameterAccess declares only the pair forms, so these can be reached only
        /// through this class. When the out argument is a pair or a sequence of pairs, C# overload
        /// resolution prefers the more specific pair overload.
        /// </summary>
        public bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out T value)
        {
            return _digitalParameterAccess.TryGetDefaultValue(parameterName, out value);
        }

        public bool TryGetMinValue<T>(ParameterIdentifier parameterName, out T value)
        {
            return _digitalParameterAccess.TryGetMinValue(parameterName, out value);
        }

        public bool TryGetMaxValue<T>(ParameterIdentifier parameterName, out T value)
        {
            return _digitalParameterAccess.TryGetMaxValue(parameterName, out value);
        }

    }
}
