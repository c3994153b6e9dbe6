using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    /// <summary>
    /// Maps a receiver matrix to a power level by gain thresholds checked from highest to lowest,
    /// so the first match wins; the reverse mapping is not defined.
    /// </summary>
    public static class RicReceiverMatrixExtensions
    {
        // We need to convert back and forth to use with the MSC, but conversion from power level to matrix isn't defined
        // But matrix to power level is defined
        public static ReceiverPowerLevel RicMatrixToPowerLevel(this Matrix matrix)
        {
            if (matrix.Gain >= 80)
            {
                return ReceiverPowerLevel.UpPlus;
            }

            if (matrix.Gain >= 70)
            {
                return ReceiverPowerLevel.Up;
            }

            if (matrix.Gain >= 65)
            {
                return ReceiverPowerLevel.UpMinus;
            }

            if (matrix.Gain >= 60)
            {
                return ReceiverPowerLevel.P;
            }

            // Gain 50 to 59 splits on output: output 114 gives MMinus, any other output gives M.
            // For example, gain 55 with output 114 gives MMinus, and with output 118 gives M.
            if (matrix.Gain >= 50)
            {
                if (matrix.Output == 114)
                {
                    return ReceiverPowerLevel.MMinus;
                }
                return ReceiverPowerLevel.M;
            }

            if (matrix.Gain >= 40)
            {
                return ReceiverPowerLevel.L;
            }

            if (matrix.Gain >= 35)
            {
                return ReceiverPowerLevel.LMinus;
            }

            // Any gain below 35, including the 0 of the incomplete matrix, maps to Disconnected.
            return ReceiverPowerLevel.Disconnected;
        }
    }

    /// <summary>
    /// Exposes the service's RIC matrix list as positions, plus a disabled incomplete placeholder
    /// that is kept last. Selections are pushed back to the service as strings.
    /// </summary>
    public class RicReceiverMatrixAdjustment : FittingAdjustmentBase<Matrix>
    {
        private readonly IAcousticOptionsSelectionService _acousticOptionsService;
        /// <summary>
        /// Shared placeholder that stands for no matrix chosen yet; it is compared by Equals
        /// throughout.
        /// </summary>
        private static readonly Matrix IncompleteMatrix = new Matrix(0, 0);
        private Matrix _actualDeviceMatrix;

        public RicReceiverMatrixAdjustment(IAcousticOptionsSelectionService service, Matrix actualDeviceMatrix, bool isLiveDevice)
        {
            _acousticOptionsService = service;
            _acousticOptionsService.RicReceiverMatrixSelectedChanged += _acousticOptionsService_RicReceiverMatrixSelectedChanged;
            _acousticOptionsService.RicReceiverMatrixListChanged += _acousticOptionsService_RicReceiverMatrixListChanged;
            this._actualDeviceMatrix = actualDeviceMatrix;
            // The map must be built before the position is seeded, or the device matrix would have
            // no entry to match.
            UpdatePositionMap();
            // Written to the field, not the property, so construction does not push a selection to
            // the service or raise change events.
            this._position = this._actualDeviceMatrix;
            this.Enabled = isLiveDevice;
        }

        /// <summary>
        /// Only records the matrix that later resets fall back to; it does not move the current
        /// position.
        /// </summary>
        public void RefreshActualDeviceMatrix(Matrix deviceMatrix)
        {
            this._actualDeviceMatrix = deviceMatrix;
        }

        private void UpdatePositionMap()
        {
            List<Matrix> newPositions = new List<Matrix>();

            foreach (var ricReceiverMatrixString in _acousticOptionsService.RicReceiverMatrixList)
            {
                newPositions.Add(new Matrix(ricReceiverMatrixString));
            }

            // Labels are taken from the service positions alone, before the placeholder is added,
            // so that each power-level name lines up with its matrix.
            List<string> newPositionLabels = newPositions.Select(x => x.RicMatrixToPowerLevel().Name).ToList();

            // We append this selection later because we don't want it's string added to the list as a string key
            newPositions.Add(IncompleteMatrix);
            newPositionLabels.Add(UITranslator.GetString(ProFitStringKeys.Wpf_FrameworkFittingPanels_IncompleteMatrix));

            // Rebuilding the map recreates the items, so the placeholder must be disabled again
            // afterwards.
            UpdateAvailablePositions(newPositions.ToArray(), newPositionLabels.ToArray(), null, true);

            // The incomplete should always be disabled
            PositionMap[IncompleteMatrix].Enabled = false;
        }

        private void _acousticOptionsService_RicReceiverMatrixSelectedChanged(object sender, EventArgs e)
        {
            // The service holds the selection as a string, so the match uses ToString. If nothing
            // matches, the first ordered position is used instead.
            Matrix newSelect = PositionMap.OrderedPositions.FirstOrDefault(x => x.ToString() == _acousticOptionsService.RicReceiverMatrixSelected);
            this.Position = newSelect ?? PositionMap.OrderedPositions.First();
        }

        private void _acousticOptionsService_RicReceiverMatrixListChanged(object sender, EventArgs e)
        {
            UpdatePositionMap();
        }

        public override Matrix Position
        {
            get { return _position; }
            set
            {
                // Any value outside the current map is rejected before state changes.
                if (!PositionMap.ContainsPosition(value))
                {
                    throw new ArgumentOutOfRangeException(
                        FormattableString.Invariant($"The value: {value} was not found in the adjustment  {typeof(Matrix).Name}   {GetType().Name}"));
                }


                // Edge flags are captured before the change so that IsMax and IsMin events fire
                // only on a real transition.
                var preMax = IsMax;
                var preMin = IsMin;

                var oldPosition = _position;
                if (!_position.Equals(value))
                {
                    _position = value;
                    // The placeholder is never written to the service, which only knows real
                    // matrices.
                    if (value.Equals(IncompleteMatrix) == false)
                    {
                        _acousticOptionsService.RicReceiverMatrixSelected = _position.ToString();
                    }

                    // Leaving the placeholder hides it again until ShouldSelectIncompletePosition
                    // re-enables it.
                    if (oldPosition.Equals(IncompleteMatrix))
                    {
                        PositionMap[IncompleteMatrix].Enabled = false;
                    }

                    OnPositionChanged(new PositionChangedEventArgs<Matrix>(oldPosition, this._position));
                }

                if (preMax != IsMax)
                {
                    OnIsMaxChanged();
                }

                if (preMin != IsMin)
                {
                    OnIsMinChanged();
                }
            }
        }

        /// <summary>
        /// This should be used when asking the user to select a new matrix. The new selection will no longer be the incomplete matrix, but the selected position will be
        /// the incomplete until the user selects a new position.
        /// Calling this function with false will set the position back to the available positions
        /// </summary>
        /// <param name="selectIncompletePosition"></param>
        public void ShouldSelectIncompletePosition(bool selectIncompletePosition)
        {
            // The placeholder must be enabled before it is assigned; when turned off, it is left
            // disabled and the position moves away.
            PositionMap[IncompleteMatrix].Enabled = selectIncompletePosition;

            // We must update the selection position to not be the incomplete anymore because they now have to select a new one
            var selectedRic = PositionMap.OrderedPositions.FirstOrDefault(x => x.ToString() == _acousticOptionsService.RicReceiverMatrixSelected);

            // Pushes up the position to the selection screen. 
            // This still needs to use the actual device position before the selection screen to make behavior consistent with tile - even if we don't use it in the screen yet
            Position = selectIncompletePosition ? IncompleteMatrix : selectedRic ?? this._actualDeviceMatrix;
        }

        public override void PositionReset()
        {
            this.Position = this._actualDeviceMatrix;
        }

        /// <summary>
        /// Unsubscribes from the service so it no longer keeps this instance alive or calls into it
        /// after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _acousticOptionsService.RicReceiverMatrixListChanged -= _acousticOptionsService_RicReceiverMatrixListChanged;
            _acousticOptionsService.RicReceiverMatrixSelectedChanged -= _acousticOptionsService_RicReceiverMatrixSelectedChanged;
            base.Dispose(disposing);
        }
    }
}
