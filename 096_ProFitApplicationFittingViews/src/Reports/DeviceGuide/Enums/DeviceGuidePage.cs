/*
 * Names a device guide page, with None meaning no page.
 */
namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Enums
{
    public enum DeviceGuidePage
    {
        None,

        FirstPage,

        SecondPage
    }
}
