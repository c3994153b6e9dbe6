/*
 * Vendors the toolbox can tell apart, with Unknown as the zero default.
 */
namespace ProFit.Application.TechnicalToolbox
{
    enum Vendor
    {
        Unknown,
        Zenrovio,
    }
}
