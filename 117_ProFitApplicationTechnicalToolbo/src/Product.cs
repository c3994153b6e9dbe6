/*
 * Products the toolbox can tell apart, with Unknown as the zero default.
 */
namespace ProFit.Application.TechnicalToolbox
{
    enum Product
    {
        Unknown,
        TVStreamer,
        FlooGoo,
    }
}
