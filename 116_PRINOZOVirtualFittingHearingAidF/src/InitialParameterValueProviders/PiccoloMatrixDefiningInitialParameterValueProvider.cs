/*
 * Copies one stored value onto every requested parameter in two name groups: names starting with
 * GainAtThresholdKneePoint, and the exact name OclThreshold. For each group the value comes from
 * the first matching entry in the values handed to the constructor, so all requested identifiers
 * in a group receive the same object. Both public methods run the same fill into a new modeled or
 * digital container and ignore the hearing aid and quantizer. Requested identifiers outside both
 * groups are left out, and a group with no requested identifiers needs no stored value.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    public class PiccoloMatrixDefiningInitialParameterValueProvider : IInitialParameterValueProvider
    {
        /// <summary>
        /// Matched with an ordinal, case-sensitive StartsWith, so a name such as
        /// GainAtThresholdKneePoint3 belongs to the group.
        /// </summary>
        private const string GainAtThresholdKneepointParameterNamePrefix = "GainAtThresholdKneePoint";

        /// <summary>
        /// Matched by exact string equality, unlike the prefix group.
        /// </summary>
        private const string OCLThresholdParameterName = "OclThreshold";

        private readonly InstrumentValues _psmInitialParameterValues;

        public PiccoloMatrixDefiningInitialParameterValueProvider(InstrumentValues psmInitialParameterValues)
        {
            this._psmInitialParameterValues = psmInitialParameterValues.ThrowIfNull("psmInitialParameterValues");
        }

        public ModeledInstrumentValues GetInitialModeledInstrumentValues(IVirtualHearingAid virtualHearingAid, System.Collections.Generic.IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            ModeledInstrumentValues modeledInstrumentValues = new ModeledInstrumentValues();
            this.FillInstrumentValuesFromPsm(parameterIdentifiers, modeledInstrumentValues);
            return modeledInstrumentValues;
        }

        public DigitalInstrumentValues GetInitialDigitalInstrumentValues(IVirtualHearingAid virtualHearingAid, System.Collections.Generic.IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
        {
            DigitalInstrumentValues digitalInstrumentValues = new DigitalInstrumentValues();
            this.FillInstrumentValuesFromPsm(parameterIdentifiers, digitalInstrumentValues);
            return digitalInstrumentValues;
        }

        private void FillInstrumentValuesFromPsm(System.Collections.Generic.IEnumerable<ParameterIdentifier> parameterIdentifiers, InstrumentValues instrumentValues)
        {
            ParameterIdentifier[] gainAtThresholdKneepointIdentifiers = parameterIdentifiers.Where((ParameterIdentifier a) => a.Name.StartsWith(GainAtThresholdKneepointParameterNamePrefix, StringComparison.Ordinal)).ToArray();
            if (gainAtThresholdKneepointIdentifiers.Length != 0)
            {
                // Only the first stored entry with the prefix is used, whatever its full name or
                // element; if that value is null the method throws.
                object gainAtThresholdKneepointValue = (from a in this._psmInitialParameterValues
                    where a.Key.Name.StartsWith(GainAtThresholdKneepointParameterNamePrefix, StringComparison.Ordinal)
                    select a).FirstOrDefault().Value;
                if (gainAtThresholdKneepointValue == null)
                {
                    throw new InvalidOperationException("Missing GainAtThresholdKneepoint in psm initial parameter values.");
                }
                foreach (ParameterIdentifier key in gainAtThresholdKneepointIdentifiers)
                {
                    instrumentValues.Add(key, gainAtThresholdKneepointValue);
                }
            }
            ParameterIdentifier[] oclThresholdIdentifiers = parameterIdentifiers.Where((ParameterIdentifier a) => a.Name == OCLThresholdParameterName).ToArray();
            // Returning here means a missing stored OclThreshold is only an error when one was
            // actually requested.
            if (oclThresholdIdentifiers.Length == 0)
            {
                return;
            }
            object oclThresholdValue = (from a in this._psmInitialParameterValues
                where a.Key.Name == OCLThresholdParameterName
                select a).FirstOrDefault().Value;
            if (oclThresholdValue == null)
            {
                throw new InvalidOperationException("Missing OclThreshold in psm initial parameter values.");
            }
            foreach (ParameterIdentifier key in oclThresholdIdentifiers)
            {
                instrumentValues.Add(key, oclThresholdValue);
            }
        }
    }
}
