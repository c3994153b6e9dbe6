/*
 * Interface marked HiddenCommand. Each of its members returns a Spectrum for one named combination
 * of variant (adult, pediatric, short, J675, open ear) and filter (none, green, white). Not every
 * combination exists; open ear has only the no-filter case.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel
{
    [HiddenCommand]
    public interface IEarhookDataProvider
    {
        Spectrum GetAdultGreenFilter();
        Spectrum GetAdultNoFilter();
        Spectrum GetAdultShortGreenFilter();
        Spectrum GetAdultShortNoFilter();
        Spectrum GetAdultShortWhiteFilter();
        Spectrum GetAdultWhiteFilter();
        /// <summary>
        /// The only getter whose name carries no variant or filter.
        /// </summary>
        Spectrum GetFilter();
        Spectrum GetJ675AdultGreenFilter();
        Spectrum GetJ675AdultNoFilter();
        Spectrum GetJ675AdultWhiteFilter();
        Spectrum GetJ675PediatricGreenFilter();
        Spectrum GetJ675PediatricNoFilter();
        Spectrum GetJ675PediatricWhiteFilter();
        Spectrum GetOpenEarNoFilter();
        Spectrum GetPediatricGreenFilter();
        Spectrum GetPediatricNoFilter();
        Spectrum GetPediatricShortGreenFilter();
        Spectrum GetPediatricShortNoFilter();
        Spectrum GetPediatricShortWhiteFilter();
        Spectrum GetPediatricWhiteFilter();
    }
}
