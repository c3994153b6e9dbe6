/*
 * Coordinates self-diagnosis for the left and right instruments held by a FittingDataManager.
 * Three binaural command executors are created lazily, each pairing a left and a right monaural
 * proxy. The constructor subscribes to completion of the baseline and test executors and to both
 * side managers' StatusChanged, which it re-raises as its own StatusChanged. Status and baseline
 * queries go to the per-side SelfDiagnosisSideManager, and Binaural queries OR the two sides
 * together. Through MemoryReadSequenceBase it listens for communication events after Initialize
 * and stops listening per side once that side's read has settled.
 */
using System;
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Fitting.Services.SelfCheck;
using ProFit.Application.FittingLogicCore.FeatureCommands;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore
{
    public class SelfDiagnosisManager : MemoryReadSequenceBase
    {
        public enum SelfDiagnosisStatus
        {
            Unavailable,
            NoBaselineExists,
            BaselineExistsButNoResults,
            Pass,
            Fail
        }

        public const int PassingPercent = 75;
        public const int FailingPercent = 25;
        /// <summary>
        /// Source of both instruments. It is set in the constructor and cleared by Dispose, which
        /// is why InitialReadCompleteChanged checks it for null.
        /// </summary>
        private FittingDataManager _fittingDataManager;
        private FeatureCommandExecutor _baselineCommandManager;
        private FeatureCommandExecutor _testCommandManager;
        private FeatureCommandExecutor _clearResultCommandManager;

        /// <summary>
        /// These are looked up on each access, so they follow whatever instrument the data manager
        /// currently holds for each side.
        /// </summary>
        private SelfDiagnosisSideManager LeftSideManager => GetFittingInstrument(Side.Left).SelfDiagnosisSideManager;

        private SelfDiagnosisSideManager RightSideManager => GetFittingInstrument(Side.Right).SelfDiagnosisSideManager;

        public event EventHandler StatusChanged;


        /// <summary>
        /// Created on first access. The constructor reads this getter, so the executor already
        /// exists by the time construction finishes.
        /// </summary>
        public FeatureCommandExecutor BaselineCommandManager
        {
            get
            {
                if (null == _baselineCommandManager)
                {
                    // The baseline proxies receive only their side, while the test and clear
                    // proxies below also receive this manager.
                    _baselineCommandManager = new FeatureCommandExecutor(_fittingDataManager.Instruments.Left, _fittingDataManager.Instruments.Right,
                        new BinauralFeatureCommandProxy(
                            new MonauralSelfDiagnosisBaselineCommandProxy(Side.Left),
                            new MonauralSelfDiagnosisBaselineCommandProxy(Side.Right)));
                }
                return _baselineCommandManager;
            }
        }

        public FeatureCommandExecutor TestCommandManager
        {
            get
            {
                if (null == _testCommandManager)
                {
                    _testCommandManager = new FeatureCommandExecutor(_fittingDataManager.Instruments.Left, _fittingDataManager.Instruments.Right,
                        new BinauralFeatureCommandProxy(
                            new MonauralSelfDiagnosisTestCommandProxy(Side.Left, this),
                            new MonauralSelfDiagnosisTestCommandProxy(Side.Right, this)));
                }
                return _testCommandManager;
            }
        }

        /// <summary>
        /// Unlike the baseline and test executors, this one is created only when a caller first
        /// reads it, because the constructor never touches it.
        /// </summary>
        public FeatureCommandExecutor ClearResultCommandManager
        {
            get
            {
                if (null == _clearResultCommandManager)
                {
                    _clearResultCommandManager = new FeatureCommandExecutor(_fittingDataManager.Instruments.Left, _fittingDataManager.Instruments.Right,
                        new BinauralFeatureCommandProxy(
                            new MonauralSelfDiagnosisClearCommandProxy(Side.Left, this),
                            new MonauralSelfDiagnosisClearCommandProxy(Side.Right, this)));
                }
                return _clearResultCommandManager;
            }
        }

        public SelfDiagnosisManager(FittingDataManager fittingDataManager) : base(fittingDataManager.CommServices)
        {
            // This must be assigned before the executor getters below run, because they read
            // _fittingDataManager.Instruments.
            this._fittingDataManager = fittingDataManager;

            BaselineCommandManager.FeatureCommandCompleted += OnBaselineCommandManagerStatusChanged;
            TestCommandManager.FeatureCommandCompleted += OnTestCommandManagerStatusChanged;

            // A change on either side raises this manager's StatusChanged with this manager as the
            // sender, not the side manager.
            RightSideManager.StatusChanged += SideManager_StatusChanged;
            LeftSideManager.StatusChanged += SideManager_StatusChanged;
        }

        private void SideManager_StatusChanged(object sender, EventArgs e)
        {
            OnStatusChanged();
        }

        private void OnStatusChanged()
        {
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Listening must start before the first Refresh so that initial-read notifications for
        /// either side are not missed.
        /// </summary>
        public void Initialize()
        {
            StartListeningForCommunicationEvents();
            Refresh();
        }

        public void Refresh()
        {
        }

        public SelfDiagnosisManager.SelfDiagnosisStatus GetNonCachedSelfDiagnosisStatus(Side side, bool allowDefaultData)
        {
            return GetFittingInstrument(side).SelfDiagnosisSideManager.GetNonCachedSelfDiagnosisStatus(allowDefaultData);
        }

        /// <summary>
        /// Left or Right asks that side's manager. Binaural returns true if either side has a
        /// baseline, so a left false and a right true give true. Undefined and None throw
        /// ArgumentException.
        /// </summary>
        public bool HasBaseline(FittingSide side)
        {
            if (side == FittingSide.Undefined || side == FittingSide.None)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid side {0} fed to get HasBaseline", side));
            }
            else if (side == FittingSide.Binaural)
            {
                return HasBaseline(FittingSide.Left) || HasBaseline(FittingSide.Right);
            }

            return GetFittingInstrument(side.ToSide()).SelfDiagnosisSideManager.HasBaseline();
        }

        /// <summary>
        /// Uses the same side dispatch as HasBaseline, but reports whether the side's self-check
        /// service supports a baseline.
        /// </summary>
        public bool SupportsBaseline(FittingSide side)
        {
            if (side == FittingSide.Undefined || side == FittingSide.None)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid side {0} fed to get HasBaseline", side));
            }
            else if (side == FittingSide.Binaural)
            {
                return SupportsBaseline(FittingSide.Left) || SupportsBaseline(FittingSide.Right);
            }

            return GetFittingInstrument(side.ToSide()).SelfDiagnosisSideManager.SupportsBaseline();
        }

        /// <summary>
        /// Lets the base sequence reach instruments by side through the data manager.
        /// </summary>
        protected override IFittingInstrument GetFittingInstrument(Side side)
        {
            return _fittingDataManager.Instruments[side];
        }

        /// <summary>
        /// There are two exits. If the instrument can communicate live and already has a self-check
        /// service, listening stops with no refresh. Otherwise, only when no feature-command reads
        /// are pending and the source is Live does listening stop and the side manager refresh,
        /// which raises StatusChanged. After Dispose the null data manager skips the first block,
        /// and the null-conditional makes the Live check false.
        /// </summary>
        protected override void InitialReadCompleteChanged(Side side)
        {
            if (null != _fittingDataManager)
            {
                var instrument = _fittingDataManager.Instruments[side];
                if (instrument.CanCommunicateWithLiveInstrument && instrument.SelfDiagnosisSideManager.SelfCheckService != null)
                {
                    StopListeningForCommunicationEvents(side);
                    return;
                }
            }

            if (GetFeatureCommandReadPendingState(side) == ReadPendingState.NoReadsPending)
            {
                var instrument = _fittingDataManager?.Instruments[side];
                if (instrument?.Source == FittingInstrumentSource.Live)
                {
                    StopListeningForCommunicationEvents(side);
                    GetFittingInstrument(side).SelfDiagnosisSideManager.Refresh();
                }
            }
        }

        /// <summary>
        /// Completion of a test or baseline command both lead to Refresh.
        /// </summary>
        private void OnTestCommandManagerStatusChanged(object sender, FeatureCommandCompletedEventArgs e)
        {
            Refresh();
        }

        private void OnBaselineCommandManagerStatusChanged(object sender, FeatureCommandCompletedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// The side managers are unsubscribed before _fittingDataManager is cleared, because
        /// LeftSideManager and RightSideManager resolve through it.
        /// </summary>
        public override void Dispose()
        {
            BaselineCommandManager.FeatureCommandCompleted -= OnBaselineCommandManagerStatusChanged;
            BaselineCommandManager.Dispose();

            TestCommandManager.FeatureCommandCompleted -= OnTestCommandManagerStatusChanged;
            TestCommandManager.Dispose();

            RightSideManager.StatusChanged -= SideManager_StatusChanged;
            LeftSideManager.StatusChanged -= SideManager_StatusChanged;

            base.Dispose();

            _fittingDataManager = null;
        }
    }
}
