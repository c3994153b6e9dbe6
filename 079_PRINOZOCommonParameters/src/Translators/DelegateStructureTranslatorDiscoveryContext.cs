/*
 * Wraps two delegates and a flag behind the discovery context interface. AvailableParameters and
 * ElementCount call their delegate on every access, so each answer is whatever the delegate
 * returns at that moment. IsPiccolo is fixed when the object is built.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters.Translators
{
    /// <summary>
    /// Asks its delegates, when a factory asks it, which parameters exist and how many elements each has.
    /// </summary>
    public class DelegateStructureTranslatorDiscoveryContext : IParameterRenamingTranslatorDiscoveryContext
    {
        private readonly Func<ParameterIdentifier, int> _elementCount;
        private readonly Func<IEnumerable<ParameterIdentifier>> _availableParameters;

        public DelegateStructureTranslatorDiscoveryContext(Func<ParameterIdentifier, int> elementCount, Func<IEnumerable<ParameterIdentifier>> availableParameters, bool isPiccolo)
        {
            // The delegates are stored without a null check; a null delegate only throws when the
            // member that calls it is used.
            _elementCount = elementCount;
            _availableParameters = availableParameters;
            IsPiccolo = isPiccolo;
        }

        /// <summary>
        /// Nothing is cached, so each enumeration runs the delegate again.
        /// </summary>
        public IEnumerable<ParameterIdentifier> AvailableParameters => _availableParameters();

        public bool IsPiccolo { get; }

        public int ElementCount(ParameterIdentifier parameter) => _elementCount(parameter);
    }
}
