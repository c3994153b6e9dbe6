/*
 * A single flag telling whether the current fitting is done remotely.
 */
using ProFit.Framework.Communications;

namespace ProFit.Application.FittingLogicCore
{
    public interface ICloudFitting
    {
        bool IsRemoteFitting { get; }
    }
}
