/*
 * Builds the hearing aid selection for one side from a marketed configuration. The constructor
 * copies the product fields, looks up the default hardware parameter set style, and forms the
 * configuration key from the ID, CROS type, side and that style. The full configuration is created
 * from the key only when it is first read. Setting CrosDeviceType replaces that configuration with
 * a copy that carries the new type. The caller supplies the style dictionary and this class fills
 * it, so instances that share it look up each configuration ID at most once.
 */
using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.ProductSelection.Data;
using CrosDeviceType = PRINOZO.Common.ComponentFramework.Data.CrosDeviceType;
using Matrix = PRINOZO.TeldeLia.Definition.ProductStructures.Matrix;
using Style = PRINOZO.TeldeLia.Definition.ProductStructures.Style;
using Tier = PRINOZO.TeldeLia.Definition.ProductStructures.Tier;

namespace ProFit.ProductSelection
{
	public class HearingAidSelectionConfiguration : IHearingAidSelectionConfiguration
	{
		/// <summary>
		/// Supplies the configuration factory and the instrument configuration provider, for the
		/// lazy build and the style lookup.
		/// </summary>
		private readonly RepositoryContainer _repositoryContainer;
		private readonly Side _side;
		private IHearingAidConfiguration _hearingAidConfiguration;
		/// <summary>
		/// Holds the enum's default until the setter runs; the key built in the constructor carries
		/// the CROS type taken from config instead.
		/// </summary>
		private CrosDeviceType _crosDeviceType;

		public HearingAidSelectionConfiguration(RepositoryContainer repositoryContainer, Side side, ProductSelectionConfiguration config, FirmwareConfigurationVersion firmwareConfigurationVersion,
			Dictionary<int, string> parameterSetStyleCache)
		{
			_repositoryContainer = repositoryContainer.ThrowIfNull(nameof(repositoryContainer));
			_side = side;

			// These copies must come before SetHearingAidConfigurationKeyWithHpss, because its
			// error message reads ProductProfile, Tier, Style, Matrix and
			// CircuitConfigurationName.
			ProductProfile = config.MarketedHearingAidConfiguration.ProductProfile;
			Style = config.MarketedHearingAidConfiguration.Style;
			Matrix = new Matrix(config.MarketedHearingAidConfiguration.Matrix.Output, config.MarketedHearingAidConfiguration.Matrix.Gain);
			CircuitConfigurationName = config.MarketedHearingAidConfiguration.CircuitConfiguration.Name;
			Tier = config.MarketedHearingAidConfiguration.Tier;
			MasterProductLineId = config.MarketedHearingAidConfiguration.MasterMarketingLineId;
			CatalogId = config.MarketedHearingAidConfiguration.CatalogId;
			FirmwareConfiguration = firmwareConfigurationVersion;

			SetHearingAidConfigurationKeyWithHpss(config, parameterSetStyleCache);
		}

		public IHearingAidConfigurationKey HearingAidConfigurationKey
		{
			get; private set;
		}

		public IHearingAidConfiguration HearingAidConfiguration
		{
			get
			{
				// The configuration is created once from the key and then reused;
				// UpdateHearingAidConfigurationFromCrosDeviceType may replace the instance later.
				if(_hearingAidConfiguration == null)
				{
					_hearingAidConfiguration = HearingAidConfigurationFactory.Common.CreateHearingAidConfiguration(HearingAidConfigurationKey, _repositoryContainer);
				}
				return _hearingAidConfiguration;
			}
		}
		public FirmwareConfigurationVersion FirmwareConfiguration
		{
			get; private set;
		}
		public string ProductProfile
		{
			get; set;
		}
		public Style Style
		{
			get; set;
		}
		public Tier Tier
		{
			get; set;
		}
		public CircuitConfigurationName CircuitConfigurationName
		{
			get; set;
		}
		public Matrix Matrix
		{
			get; set;
		}
		public CrosDeviceType CrosDeviceType
		{
			get
			{
				return _crosDeviceType;
			}
			set
			{
				_crosDeviceType = value;
				// Every set rebuilds the configuration, even when the value has not changed, and
				// HearingAidConfigurationKey stays as it was.
				UpdateHearingAidConfigurationFromCrosDeviceType();
			}
		}
		public int MasterProductLineId
		{
			get; set;
		}
		public int CatalogId
		{
			get; set;
		}

		private void UpdateHearingAidConfigurationFromCrosDeviceType()
		{
			// Reading HearingAidConfiguration here creates it from the key if needed, so every
			// field except the CROS type is copied from the current instance.
			_hearingAidConfiguration = new HearingAidConfiguration(
				HearingAidConfiguration.HearingAidConfigurationId,
				_crosDeviceType,
				HearingAidConfiguration.Side,
				HearingAidConfiguration.HardwareParameterSetStyle,
				HearingAidConfiguration.ProductProfile,
				HearingAidConfiguration.Tier,
				HearingAidConfiguration.Style,
				HearingAidConfiguration.Matrix,
				HearingAidConfiguration.MatrixPowerLevel,
				HearingAidConfiguration.LegacyCircuitFeaturePackageId,
				HearingAidConfiguration.ConnectivityCapabilities,
				HearingAidConfiguration.IsRechargeable,
				HearingAidConfiguration.LegacyProductFamilyId,
				HearingAidConfiguration.LegacyDesignGroupId,
				HearingAidConfiguration.CircuitConfiguration,
				HearingAidConfiguration.AllowedRicReceiverTypes,
				HearingAidConfiguration.ProgramReleased,
				HearingAidConfiguration.TierSortOrder,
				HearingAidConfiguration.IsHearingProtection);
		}

		private void SetHearingAidConfigurationKeyWithHpss(ProductSelectionConfiguration config, Dictionary<int, string> parameterSetStyleCache)
		{
			int hearingAidConfigurationId = config.MarketedHearingAidConfiguration.HearingAidConfigurationId;

			string parameterSetStyle;
			// A style is stored only when it is found; a null lookup throws before anything is
			// added, so a later call with the same ID queries the repository again.
			if(!parameterSetStyleCache.ContainsKey(hearingAidConfigurationId))
			{
				string hpss = _repositoryContainer.GetRepository<IInstrumentConfigurationProvider>().LookupDefaultHardwareParameterSetStyle(hearingAidConfigurationId);
				if(hpss == null)
				{
					throw new InvalidDataException("Cannot find default HardwareParameterSetStyle in PRINOZO data for IDs:  " + ProductProfile + ", " + Tier + ", " + Style + ", " + Matrix + ", " + CircuitConfigurationName
						+ ", HACId=" + hearingAidConfigurationId);
				}
				parameterSetStyleCache.Add(hearingAidConfigurationId, hpss);
			}
			parameterSetStyle = parameterSetStyleCache[hearingAidConfigurationId];

			// For example, if ID 17 is already cached with style S, no repository call is made and
			// the key receives S.
			HearingAidConfigurationKey = new HearingAidConfigurationKey(hearingAidConfigurationId, config.MarketedHearingAidConfiguration.CrosDeviceType, _side, parameterSetStyle);
		}
	}
}
