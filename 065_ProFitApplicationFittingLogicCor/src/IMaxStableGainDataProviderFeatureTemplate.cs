/*
 * Internal, disposable contract whose only extra member resets it.
 */
using System;

namespace ProFit.Application.FittingLogicCore
{
    internal interface IMaxStableGainDataProviderFeatureTemplate : IDisposable
    {
        void Reset();
    }
}
