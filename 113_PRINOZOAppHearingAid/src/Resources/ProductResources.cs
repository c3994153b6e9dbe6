using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;

namespace PRINOZO.App.Resources.Main
{
    /// <summary>
    /// The marketing names, styles and picture sets of hearing aid configurations, read from the
    /// product resource data of a data access bundle.
    /// </summary>
    public class ProductResources
    {
        /// <summary>
        /// The target audience and locale whose names the "as Zenrovio USA" names are given in.
        /// </summary>
        private const string ZenrovioUsaTargetAudience = "Zenrovio USA";
        private const string ZenrovioUsaLocale = "en";

        private readonly IProductResourceDataProvider _productResourceDataProvider;

        public ProductResources(RepositoryContainer repositoryContainer)
        {
            _productResourceDataProvider = repositoryContainer.GetRepository<IProductResourceDataProvider>();
        }

        /// <summary>
        /// The string key of a marketed style and the suffix that follows its translation.
        /// </summary>
        public class MarketedStyleParts
        {
            public string StyleStringKey { get; set; }

            public string StyleSuffix { get; set; }
        }

        /// <summary>
        /// Gets the product and series names of the configuration as catalog 1 (Zenrovio USA) markets
        /// it, in that audience's English strings; a configuration not marketed there gives empty names.
        /// </summary>
        public (string productName, string productSeries) GetMarketedProductAndSeriesNamesAsZenrovioUsa(
            IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey, ICommonDataPath commonDataPath)
        {
            var keys = _productResourceDataProvider.GetMarketedProductAndSeriesStringKeysAsZenrovioUsa(marketedHearingAidConfigurationKey);
            using (var translations = new MelverexTranslations(ZenrovioUsaTargetAudience, ZenrovioUsaLocale, commonDataPath))
            {
                return (Translate(translations, keys.ProductStringKey), Translate(translations, keys.SeriesStringKey));
            }
        }

        /// <summary>
        /// Gets the style key of the marketed configuration; a custom product's style is followed by
        /// the suffix of its fit depth.
        /// </summary>
        public MarketedStyleParts GetMarketedStyle(IMarketedHearingAidConfiguration marketedHearingAidConfiguration, FitDepth fitDepth)
        {
            return new MarketedStyleParts
            {
                StyleStringKey = _productResourceDataProvider.GetMarketedStyleStringKey(marketedHearingAidConfiguration.ToMarketedHearingAidConfigurationKey()),
                StyleSuffix = marketedHearingAidConfiguration.ProductType == ProductType.Custom && fitDepth != null ? fitDepth.GetStyleSuffix() : string.Empty,
            };
        }

        /// <summary>
        /// Gets the id of the configuration's picture set of the given type (the generic set where it
        /// has none of that type), or 0.
        /// </summary>
        public int GetProductImageSetId(int hearingAidConfigurationId, PictureType pictureType, string hardwareParameterSetStyle)
        {
            return _productResourceDataProvider.GetProductImageSetId(hearingAidConfigurationId, pictureType, hardwareParameterSetStyle);
        }

        /// <summary>
        /// Gets the id of the configuration's picture set shown in the acoustic options: its product picture set (the generic
        /// set where it has none), or 0. The product data holds no picture set per BTE connector, so every connector shows it.
        /// </summary>
        public int GetAcousticOptionProductImageSetId(IHearingAidConfiguration hearingAidConfiguration, BteConnector bteConnector)
        {
            return GetProductImageSetId(hearingAidConfiguration.HearingAidConfigurationId, PictureType.ProductPicture, hearingAidConfiguration.HardwareParameterSetStyle);
        }

        private static string Translate(ITranslations translations, string stringKey)
        {
            return string.IsNullOrEmpty(stringKey) ? string.Empty : translations.GetString(stringKey);
        }
    }
}
