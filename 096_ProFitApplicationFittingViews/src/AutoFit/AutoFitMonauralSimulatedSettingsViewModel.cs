/*
 * Exposes three boolean flags of one AutoFitSimulatedResultBuilder for binding, for the side given
 * at construction. Each property reads and writes the builder directly and stores nothing itself.
 * A write raises PropertyChanged after the builder is updated, but changes made to the builder
 * elsewhere raise no notification here.
 */
using PRINOZO.Common.ComponentFramework.Data;

using ProFit.Application.FittingLogicCore.AutoFit;

using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.AutoFit
{
    public class AutoFitMonauralSimulatedSettingsViewModel : PropertyChangedViewModel
    {
        private AutoFitSimulatedResultBuilder _builder;

        #region Constructors

        public AutoFitMonauralSimulatedSettingsViewModel(AutoFitSimulatedResultBuilder builder, Side side)
        {
            _builder = builder;
            Side = side;
        }

        #endregion

        #region Public Interface

        public bool LeakDetectionFlag
        {
            get { return _builder.LeakDetectionFlagged; }
            set
            {
                _builder.LeakDetectionFlagged = value;
                OnPropertyChanged(nameof(LeakDetectionFlag));
            }
        }

        /// <summary>
        /// Fixed at construction, so it has no change notification.
        /// </summary>
        public Side Side { get; }

        public bool UnreliableMeasurementFlag
        {
            get { return _builder.UnreliableMeasurementFlagged; }
            set
            {
                _builder.UnreliableMeasurementFlagged = value;
                OnPropertyChanged(nameof(UnreliableMeasurementFlag));
            }
        }

        public bool WearDetectionFlag
        {
            get { return _builder.WearDetectionFlagged; }
            set
            {
                _builder.WearDetectionFlagged = value;
                OnPropertyChanged(nameof(WearDetectionFlag));
            }
        }

        #endregion
    }
}
