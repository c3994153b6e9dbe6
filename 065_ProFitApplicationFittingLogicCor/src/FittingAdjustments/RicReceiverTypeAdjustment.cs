/*
 * Offers the receiver types listed by an IAcousticOptionsSelectionService, plus a leading "Choose"
 * placeholder that stays disabled until SelectIncompletePosition is called. A real choice set here
 * is written to the service's RicReceiverTypeSelected. When the service reports that its matrix
 * list changed, the adjustment takes the service's selected type. The type given at construction,
 * or later through RefreshActualReceiverType, is the target for PositionReset.
 */
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore.Extensions;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    public class RicReceiverTypeAdjustment : FittingAdjustmentBase<RicReceiverType>
    {
        public static readonly RicReceiverType IncompleteReceiverType = new RicReceiverType("Choose");

        private readonly IAcousticOptionsSelectionService _acousticOptionsService;
        private RicReceiverType _actualReceiverType;

        /// <summary>
        /// The map is built before _position is assigned, and Enabled comes only from isLiveDevice.
        /// </summary>
        public RicReceiverTypeAdjustment(IAcousticOptionsSelectionService service, RicReceiverType actualReceiverType, bool isLiveDevice)
        {
            _acousticOptionsService = service;
            _acousticOptionsService.RicReceiverMatrixListChanged += AcousticOptionsService_RicReceiverMatrixListChanged;
            this._actualReceiverType = actualReceiverType;
            UpdatePositionMap();

            this._position = this._actualReceiverType;

            this.Enabled = isLiveDevice;
        }

        private void AcousticOptionsService_RicReceiverMatrixListChanged(object sender, EventArgs e)
        {
            // Skips the assignment when the value already matches. If the service's selected type
            // is not in the map, the setter throws.
            if (this.Position != _acousticOptionsService.RicReceiverTypeSelected)
            {
                this.Position = _acousticOptionsService.RicReceiverTypeSelected;
            }
        }

        private void UpdatePositionMap()
        {
            // The placeholder goes first, so the label list below must also start with its key to
            // keep labels paired with positions by index.
            var x = new List<RicReceiverType> { IncompleteReceiverType };
            x.AddRange(_acousticOptionsService.RicReceiverTypeList.ToList());

            var labelStringKeys = new List<ProFitStringEnums.ProFitStringKeys> {ProFitStringEnums.ProFitStringKeys.Wpf_FrameworkFittingPanels_IncompleteMatrix };

            foreach (var z in _acousticOptionsService.RicReceiverTypeList)
            {
                // Each real type's label key comes from its GetStringKey extension, added in the
                // same order as the types.
                labelStringKeys.Add(z.GetStringKey());
            }

            UpdateAvailablePositions(x.ToArray(), labelStringKeys.ToArray());

            // The placeholder is added to the map but disabled, so it is not offered until
            // SelectIncompletePosition enables it.
            PositionMap[IncompleteReceiverType].Enabled = false;
        }

        public override void PositionReset()
        {
            this.Position = this._actualReceiverType;
        }

        /// <summary>
        /// Only stores the reset target; the current position does not move until PositionReset.
        /// </summary>
        public void RefreshActualReceiverType(RicReceiverType receiverType)
        {
            this._actualReceiverType = receiverType;
        }

        public override RicReceiverType Position
        {
            get { return _position; }
            set
            {
                if (!PositionMap.ContainsPosition(value))
                {
                    throw new ArgumentOutOfRangeException(
                        FormattableString.Invariant($"The value: {value} was not found in the adjustment  {typeof(RicReceiverType).Name}   {GetType().Name}"));
                }


                var preMax = IsMax;
                var preMin = IsMin;

                var oldPosition = _position;
                if (!_position.Equals(value))
                {
                    _position = value;
                    // The placeholder never reaches the service, so the service always holds a
                    // real type.
                    if (value.Equals(IncompleteReceiverType) == false)
                    {
                        _acousticOptionsService.RicReceiverTypeSelected = _position;
                    }

                    // Moving off the placeholder hides it again.
                    if (oldPosition.Equals(IncompleteReceiverType))
                    {
                        PositionMap[IncompleteReceiverType].Enabled = false;
                    }

                    OnPositionChanged(new PositionChangedEventArgs<RicReceiverType>(oldPosition, this._position));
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

        protected override void Dispose(bool disposing)
        {
            _acousticOptionsService.RicReceiverMatrixListChanged -= AcousticOptionsService_RicReceiverMatrixListChanged;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Enables the placeholder and then moves onto it. The next real selection disables it
        /// again through the setter.
        /// </summary>
        public void SelectIncompletePosition()
        {
            PositionMap[IncompleteReceiverType].Enabled = true;
            Position = IncompleteReceiverType;
        }
    }
}
