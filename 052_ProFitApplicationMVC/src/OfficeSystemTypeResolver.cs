/*
 * Registers mappings from older assembly and type names to current classes with XmlTextSerializer,
 * including the name that FittingStateSerializer.ReadXml checks, so saved XML under those names
 * can be resolved. A static flag makes repeated calls return without registering again.
 */
using ProFit.Framework.Components.Xml;
using ProFit.ProductSelection;

namespace ProFit.Application.MVC
{
    public class OfficeSystemTypeResolver
    {
        #region Members

        private static bool _called;

        #endregion

        #region Methods

        public static void ResolveTypeMappings()
        {
            if(_called)
            {
                return;
            }

            XmlTextSerializer.AddTypeResolution(
                "Zenrovio.Inspire.Framework.MVC",
                "Zenrovio.Inspire.Framework.MVC.FittingStateSerializer",
                typeof(FittingStateSerializer));

            XmlTextSerializer.AddTypeResolution(
                "Zenrovio.Dormerex.Fitting.ProductSelection",
                "Zenrovio.Dormerex.Fitting.ProductSelection.ProductSelectionManagerState",
                typeof(ProductSelectionManagerState));

            ////assembly name is unkown
            XmlTextSerializer.AddTypeResolution(
                null,
                "Zenrovio.Dormerex.Fitting.ProductSelection.ProductSelectionSide",
                typeof(ProductSelectionSide));
            // The flag is set only after all three registrations, so a call that throws partway
            // through registers everything again on the next call.
            _called = true;
        }

        #endregion
    }
}
