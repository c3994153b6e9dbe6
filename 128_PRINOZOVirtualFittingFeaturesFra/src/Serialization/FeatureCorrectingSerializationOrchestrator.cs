/*
 * Wraps another orchestrator. After the base deserialization has run, it calls every parameter
 * correction in the order the sequence supplied them. This means corrections see the freshly
 * deserialized values.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using static PRINOZO.Common.Extensions.System.EnumerableExtensions;
using static PRINOZO.Common.Extensions.System.ObjectExtensions;

namespace PRINOZO.VirtualFitting.Features.Framework.Serialization
{
    public class FeatureCorrectingSerializationOrchestrator : WrappedDeserializationOrchestrator
    {
        private readonly IReadOnlyCollection<IParameterCorrection> _corrections;

        public FeatureCorrectingSerializationOrchestrator(ISerializationOrchestrator wrappedSerializationOrchestrator, IEnumerable<IParameterCorrection> corrections)
            : base(wrappedSerializationOrchestrator)
        {
            // A null correction sequence becomes an empty array, so the loop in
            // DeserializeProtected simply does nothing.
            _corrections = corrections?.AsReadOnlyList() ?? Array.Empty<IParameterCorrection>();
        }

        protected override void DeserializeProtected(InstrumentValues instrumentValues)
        {
            base.DeserializeProtected(instrumentValues);

            foreach (var correction in _corrections)
            {
                correction.CorrectParameterValues();
            }
        }
    }
}
