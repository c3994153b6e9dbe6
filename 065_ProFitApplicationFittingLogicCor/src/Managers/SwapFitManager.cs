/*
 * Builds a binaural command proxy from left and right swap-fit proxies once, at construction, and
 * on first request builds a command executor over the fitting's left and right instruments that
 * sends commands through that same proxy. Dispose releases the proxy, and the cancel-on-failure
 * setting is passed straight to it.
 */
namespace ProFit.Application.FittingLogicCore.Managers
{
    using System;

    using ProFit.Framework.Components;

    using ProFit.Application.FittingLogicCore.FeatureCommands;

    public class SwapFitManager : IDisposable
    {
        private readonly FittingDataManager _fittingDataManager;

        private readonly BinauralFeatureCommandProxy _binaryFeatureCommandProxy;
        
        private FeatureCommandExecutor _swapFitCommandManager;

        public SwapFitManager(FittingDataManager fittingDataManager)
        {
            _fittingDataManager = fittingDataManager;
            _binaryFeatureCommandProxy = new BinauralFeatureCommandProxy(new SwapFitProxy(FittingSide.Left), new SwapFitProxy(FittingSide.Right));
        }

        public void Dispose()
        {
            _binaryFeatureCommandProxy.Dispose();
        }

        public FeatureCommandExecutor SwapFitCommandManager
        {
            get
            {
                // Created on first access, so the instruments are read from the data manager at
                // that time and later reads return the same executor.
                if (_swapFitCommandManager == null)
                {
                    this._swapFitCommandManager = new FeatureCommandExecutor(_fittingDataManager.Instruments.Left, _fittingDataManager.Instruments.Right, _binaryFeatureCommandProxy);
                }
                return _swapFitCommandManager;
            }
        }

        public void CancelPendingCommandsOnFailed(bool flag)
        {
            if (_binaryFeatureCommandProxy != null)
            {
                _binaryFeatureCommandProxy.CancelPendingCommandsOnFailed(flag);
            }
        }
    }
}
