/*
 * Defines translators that merge several device parameters into one structure on the program side
 * and split that structure back. The non-generic base holds the target identifier and the piece
 * identifiers, and it exposes object-typed DynamicDeserialize and DynamicSerialize so callers can
 * handle translators of different structure types together. The generic subclass maps those calls
 * onto typed Deserialize and Serialize for T and reports typeof(T) as StructureType. The static
 * helpers flatten a set of translators into all their piece identifiers or all their target
 * identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters.Translators
{
    /// <summary>
    /// Builds one parameter (a structure) of the program from several parameters of the device
    /// (its pieces), and splits it back.
    /// </summary>
    public abstract class ParameterRenamingTranslator
    {
        protected ParameterRenamingTranslator(ParameterIdentifier renamedToParameterIdentifier, IEnumerable<ParameterIdentifier> variableIdentifiers)
        {
            RenamedToParameterIdentifier = renamedToParameterIdentifier;
            // ToArray enumerates the caller's sequence once and copies it, so later changes to
            // that sequence do not reach the translator.
            VariableIdentifiers = variableIdentifiers.ToArray();
        }

        public ParameterIdentifier RenamedToParameterIdentifier { get; }

        /// <summary>The device parameters the structure is built from.</summary>
        public IEnumerable<ParameterIdentifier> VariableIdentifiers { get; }

        /// <summary>Parameters read alongside the pieces, which the translation needs but does not replace.</summary>
        public virtual IEnumerable<ParameterIdentifier> AdditionalParametersNeededForTranslation => Enumerable.Empty<ParameterIdentifier>();

        /// <summary>
        /// Null by default, meaning this translator sets no element count of its own; a subclass
        /// returns a number to set one.
        /// </summary>
        public virtual int? OverrideElementCount => null;

        public abstract Type StructureType { get; }

        public abstract object DynamicDeserialize(DigitalInstrumentValues variables);

        public abstract DigitalInstrumentValues DynamicSerialize(object structure, IDictionary<ParameterIdentifier, object> parameters);
    }

    public abstract class ParameterRenamingTranslator<T> : ParameterRenamingTranslator
    {
        protected ParameterRenamingTranslator(ParameterIdentifier renamedToParameterIdentifier, IEnumerable<ParameterIdentifier> variableIdentifiers)
            : base(renamedToParameterIdentifier, variableIdentifiers)
        {
        }

        public override Type StructureType => typeof(T);

        public abstract T Deserialize(DigitalInstrumentValues variables);

        public abstract DigitalInstrumentValues Serialize(T structureToSerialize, IDictionary<ParameterIdentifier, object> parameters);

        public override object DynamicDeserialize(DigitalInstrumentValues variables) => Deserialize(variables);

        /// <summary>
        /// The cast throws InvalidCastException when structure is not a T. A null structure passes
        /// the cast only when T is a reference or nullable type.
        /// </summary>
        public override DigitalInstrumentValues DynamicSerialize(object structure, IDictionary<ParameterIdentifier, object> parameters) => Serialize((T)structure, parameters);
    }

    public static class ExtendParameterRenamingTranslator
    {
        /// <summary>
        /// SelectMany keeps duplicates, so a device parameter used by two translators appears
        /// twice. The query is deferred until it is enumerated.
        /// </summary>
        public static IEnumerable<ParameterIdentifier> VariableIdentifiers(IEnumerable<ParameterRenamingTranslator> translators) =>
            translators.SelectMany(translator => translator.VariableIdentifiers);

        public static IEnumerable<ParameterIdentifier> RenamedToParameterIdentifiers(IEnumerable<ParameterRenamingTranslator> translators) =>
            translators.Select(translator => translator.RenamedToParameterIdentifier);
    }
}
