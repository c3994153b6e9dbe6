/*
 * Groups a fresh AnchoredInstrumentValues and a fresh PartialInstrumentValues, both created in the
 * constructor. The getters are read-only, so the same two instances are held for the object's
 * lifetime.
 */
using PRINOZO.Common.ComponentFramework.Data.Serialization;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.ComponentFramework.Data
{
    public class AnchoredInstrumentElementValues : IAnchoredInstrumentElementValues
    {
        public AnchoredInstrumentElementValues()
        {
            AnchoredInstrumentValues = new AnchoredInstrumentValues();
            PartialInstrumentValues = new PartialInstrumentValues();
        }

        public AnchoredInstrumentValues AnchoredInstrumentValues { get; }
        public IPartialInstrumentValues PartialInstrumentValues { get; }
    }
}
