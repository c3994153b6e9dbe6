/*
 * Looks up marketing string keys by marketed configuration key, and product pictures in two steps.
 * GetProductImageSetId finds a set for a configuration, picture type and style.
 * GetProductImageBytes then reads one side's image from that set.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Marketing resource keys and product picture sets of hearing aid configurations.
    /// </summary>
    public interface IProductResourceDataProvider
    {
        string GetMarketedProductStringKey(IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey);

        (string ProductStringKey, string SeriesStringKey) GetMarketedProductAndSeriesStringKeysAsZenrovioUsa(IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey);

        /// <summary>
        /// Keyed by an int, with the string keys for each entry; the flag narrows which entries are
        /// included.
        /// </summary>
        Dictionary<int, ConfigurationStringKeys> GetAllMarketedStringKeysAsZenrovioUsa(bool onlyPiccoloAndForward);

        string GetMarketedStyleStringKey(IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey);

        int GetProductImageSetId(int hearingAidConfigurationId, PictureType pictureType, string hardwareParameterSetStyle);

        byte[] GetProductImageBytes(int imageSetId, Side side);
    }
}
