/*
 * Turns a marketed hearing-aid configuration into DigitalInstrumentValues using one of two
 * serialization layouts, numbered 1 and 3. Two overloads pick the layout: one reads the firmware
 * configuration version, the other reads the set of parameter names a device exposes. Each
 * overload returns 1 or 3, or throws for products older than the supported range.
 * SerializeHearingAidConfiguration uses the firmware overload, builds a V1 or V3 serialization
 * object, and lets the factory's parameter serializer flatten it into parameter values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using static PRINOZO.Common.Extensions.System.ThreadSafe;
using PRINOZO.Common.Serialization.Parameters;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
	public class MarketedHearingAidConfigurationSerializer : IMarketedHearingAidConfigurationSerializer
	{
		#region "Singleton"

		/// <summary>
		/// Backing field for Common, filled through LazyInit when Common is first read.
		/// </summary>
		private static MarketedHearingAidConfigurationSerializer _common;
		public static IMarketedHearingAidConfigurationSerializer Common => LazyInit(ref _common);
		#endregion

		/// <summary>
		/// The version method returns only 1 or 3, so one case always runs and parameterValues is
		/// always set. An unsupported Piccolo version throws from that call before any
		/// serialization starts.
		/// </summary>
		public DigitalInstrumentValues SerializeHearingAidConfiguration(ParameterSerializerFactory parameterSerializerFactory, IMarketedHearingAidConfiguration marketedHearingAidConfiguration,
			FirmwareConfigurationVersion firmwareConfigurationVersion)
		{
			Dictionary<ParameterIdentifier, object> parameterValues = null;

			switch (GetHearingAidConfigurationSerializationVersion(firmwareConfigurationVersion))
			{
				case 1:
					var serializeV1 = HearingAidConfigurationV1Serialization.FromMarketedHearingAidConfiguration(marketedHearingAidConfiguration);
					parameterValues = parameterSerializerFactory.ParameterSerializerFor<HearingAidConfigurationV1Serialization>().GetParameterValues(serializeV1);
					break;
				case 3:

					// Unlike V1, which takes the configuration itself, V3 is built from the
					// configuration's key form.
					var serializeV3 = HearingAidConfigurationV3Serialization.FromMarketedHearingAidConfigurationKey(marketedHearingAidConfiguration.ToMarketedHearingAidConfigurationKey());
					parameterValues = parameterSerializerFactory.ParameterSerializerFor<HearingAidConfigurationV3Serialization>().GetParameterValues(serializeV3);
					break;
			}

			return new DigitalInstrumentValues(parameterValues);
		}

		/// <summary>
		/// Non-Piccolo platforms get layout 1 whatever their version number. Piccolo firmware below
		/// 20.1.1.110.0 throws. For example, 20.1.1.109.0 fails, while 20.1.1.110.0 is not less
		/// than the limit and gets 3.
		/// </summary>
		public int GetHearingAidConfigurationSerializationVersion(FirmwareConfigurationVersion firmwareConfigurationVersion)
		{
			if (!firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
				return 1;

			if (firmwareConfigurationVersion < new FirmwareConfigurationVersion(20, 1, 1, 110, 0))
				throw new InvalidOperationException("This product is not supported by PRINOZO any longer.  FirmwareConfig is less than 20.1.1.110.0.  If you have a saved session, please discard it.  If you have a live aid, please upgrade the firmware.");

			return 3;
		}

		/// <summary>
		/// Decides the layout from parameter names alone. MDA_ProductFamilyId is tested first, so
		/// its presence gives 1 even when System.Side is also present. System.Side without it
		/// throws. An empty collection, or one with neither name, gives 3.
		/// </summary>
		public int GetHearingAidConfigurationSerializationVersion(ICollection<ParameterIdentifier> availableParameters)
		{
			availableParameters.ThrowIfNull(nameof(availableParameters));

			if (availableParameters.Contains(new ParameterIdentifier("MDA_ProductFamilyId")))
				return 1;

			if (availableParameters.Contains(new ParameterIdentifier("System", "Side")))
				throw new InvalidOperationException("This product is not supported by PRINOZO any longer.  The parameter System.Side was detected.  If you have a saved session, please discard it.  If you have a live aid, please upgrade the firmware.");

			return 3;
		}
	}
}
