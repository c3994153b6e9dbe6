/*
 * Extension on the parameter serializer factory that returns the V1 parameter values for a
 * marketed configuration directly. It takes the same steps as layout 1 in
 * SerializeHearingAidConfiguration, but skips the version check and returns the raw dictionary.
 */
using System.Collections.Generic;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Serialization.Parameters;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
	public static class ParameterSerializerFactoryExtensions
	{
		public static IDictionary<ParameterIdentifier, object> GetMarketedHearingAidConfigurationV1Parameters(this ParameterSerializerFactory serializerFactory,
			IMarketedHearingAidConfiguration marketedHearingAidConfiguration)
		{
			return serializerFactory.ParameterSerializerFor<HearingAidConfigurationV1Serialization>().GetParameterValues(HearingAidConfigurationV1Serialization.FromMarketedHearingAidConfiguration(marketedHearingAidConfiguration));
		}
	}
}
