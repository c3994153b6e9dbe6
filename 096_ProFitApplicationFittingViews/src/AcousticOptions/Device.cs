using PRINOZO.Common.ComponentFramework.Data;
using Zenrovio.Shared.Framework.MVVM;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.AcousticOptions
{
   /// <summary>
   /// Class used for setting device with selected side and other settins
   /// All DeviceSettings, such as ReceiverType
   /// </summary>
   public class Device : PropertyChangedViewModel
   {
      #region Fields

      private Side _side;
      private Side _receiverSide;
      private DeviceType _deviceType = DeviceType.None;
      private bool _incompleteReceiverChange;
      private bool _connected;
      private bool _receiverConnected;
      private ReceiverChangeUpdateState _updatingState;
      private ImageSource _deviceImageSource;
      private ImageSource _earpieceImageSource;
      private DeviceSetting _receiverType;
      private DeviceSetting _deviceMatrix;
      private DeviceSetting _receiverMatrix;
      private DeviceSetting _bteConnector;
      private DeviceSetting _tubeSize;
      private DeviceSetting _earpiece;
      private DeviceSetting _earbud;
      private DeviceSetting _modelingVent;
      private int _percentComplete;

      #endregion

      #region Properties
      /// <summary>
      /// Side of the device
      /// </summary>
      public Side Side
      {
         get => _side;
         set
         {
            if (SetProperty(ref _side, value))
            {
               OnPropertyChanged(nameof(IncompatibleReceiver));
               OnPropertyChanged(nameof(UpdatingState));
               OnPropertyChanged(nameof(ReceiverMatrixVisible));
            }
         }
      }

      /// <summary>
      /// Side of the receiver
      /// </summary>
      /// <remarks>For eCROS, each device will have a corresponding receiver on the side.
      /// For other devices that have a common receiver, the side should be set as left equals. </remarks>
      public Side ReceiverSide
      {
         get => _receiverSide;
         set
         {
            if (SetProperty(ref _receiverSide, value))
            {
               OnPropertyChanged(nameof(IncompatibleReceiver));
               OnPropertyChanged(nameof(UpdatingState));
               OnPropertyChanged(nameof(ReceiverMatrixVisible));
            }
         }
      }

      /// <summary>
      /// Indicates device side and receiver side is not compatible
      /// </summary>
      public bool IncompatibleReceiver
      {
         // Only RIC devices care about the receiver side; other types are never incompatible.
         get => _side != _receiverSide && DeviceType == DeviceType.RIC;
      }

      /// <summary>
      /// Indicates the device contains information
      /// </summary>
      public bool HasDevice
      {
         get => DeviceType != DeviceType.None;
      }

      /// <summary>
      /// Type of the device
      /// </summary>
      public DeviceType DeviceType
      {
         get => _deviceType;
         set
         {
            // Nearly every derived flag reads _deviceType, so all of them must be re-raised when
            // it changes or bound views go stale.
            if (SetProperty(ref _deviceType, value))
            {
               OnPropertyChanged(nameof(Connected));
               OnPropertyChanged(nameof(ConnectedOrNotApplicable));
               OnPropertyChanged(nameof(IncompleteReceiverChange));
               OnPropertyChanged(nameof(IncompatibleReceiver));
               OnPropertyChanged(nameof(ReceiverConnected));
               OnPropertyChanged(nameof(ReceiverConnectedOrNotApplicable));
               OnPropertyChanged(nameof(UpdatingState));
               OnPropertyChanged(nameof(ReceiverMatrixVisible));
               OnPropertyChanged(nameof(HasDevice));
            }
         }
      }

      /// <summary>
      /// Indicates receiver change is not complete
      /// </summary>
      public bool IncompleteReceiverChange
      {
         // The stored flag is masked while updating, so the screen never shows "incomplete" and
         // "updating" at the same time.
         get => DeviceType == DeviceType.RIC && _incompleteReceiverChange && _updatingState != ReceiverChangeUpdateState.Updating;
         set
         {
            if (SetProperty(ref _incompleteReceiverChange, value))
            {
               OnPropertyChanged(nameof(UpdatingState));
               OnPropertyChanged(nameof(ReceiverMatrixVisible));
            }
         }
      }

      /// <summary>
      /// Indicates the device is connected 
      /// </summary>
      public bool Connected
      {
         // The stored flag is kept even when DeviceType is None, so the device reads as connected
         // again once a type is set.
         get => _deviceType != DeviceType.None && _connected;
         set
         {
            // ReceiverConnected and UpdatingState both depend on _connected, so they are re-raised
            // here too.
            if (SetProperty(ref _connected, value))
            {
               OnPropertyChanged(nameof(ReceiverConnected));
               OnPropertyChanged(nameof(ReceiverConnectedOrNotApplicable));
               OnPropertyChanged(nameof(ConnectedOrNotApplicable));
               OnPropertyChanged(nameof(UpdatingState));
               OnPropertyChanged(nameof(ReceiverMatrixVisible));
            }
         }
      }

      /// <summary>
      /// Indicates the device is connected or receiver change is not applicable
      /// </summary>
      public bool ConnectedOrNotApplicable
      {
         // Reads the fields directly; a device with no type counts as not needing a connection.
         get => _deviceType == DeviceType.None || _connected;
      }

      /// <summary>
      /// Indicates the receiver device is connected or receiver change is not applicable
      /// </summary>
      public bool ReceiverConnectedOrNotApplicable
      {
         // True for any non-RIC device, including None, because only RIC has a separate receiver
         // to connect.
         get => 
            _deviceType != DeviceType.RIC ||
            (_connected && _receiverConnected);
      }

      /// <summary>
      /// Indicates the receiver device is connected 
      /// </summary>
      public bool ReceiverConnected
      {
         get => _deviceType != DeviceType.None && _connected && _receiverConnected;
         set
         {
            // UpdatingState branches on ReceiverConnected, so it and the visibility flag must be
            // refreshed.
            if (SetProperty(ref _receiverConnected, value))
            {
               OnPropertyChanged(nameof(ReceiverConnectedOrNotApplicable));
               OnPropertyChanged(nameof(UpdatingState));
               OnPropertyChanged(nameof(ReceiverMatrixVisible));
            }
         }
      }

      /// <summary>
      /// Indicates RIC is updating
      /// </summary>
      public ReceiverChangeUpdateState UpdatingState
      {
         // Non-RIC or side-mismatched devices never report progress. When the receiver is
         // disconnected a stale Pending is hidden, but Updating and Completed still show. When
         // connected with an incomplete change, anything but Updating is reported as Pending.
         get =>
            _deviceType != DeviceType.RIC || IncompatibleReceiver ? ReceiverChangeUpdateState.None :
            !ReceiverConnected ? (_updatingState == ReceiverChangeUpdateState.Pending ? ReceiverChangeUpdateState.None : _updatingState) :
            IncompleteReceiverChange ?
            (_updatingState == ReceiverChangeUpdateState.Updating ? _updatingState : ReceiverChangeUpdateState.Pending) : _updatingState;
         set
         {
            // IncompleteReceiverChange reads _updatingState, so its notification is raised
            // alongside this one.
            if (SetProperty(ref _updatingState, value))
            {
               OnPropertyChanged(nameof(IncompleteReceiverChange));
               OnPropertyChanged(nameof(ReceiverMatrixVisible));
            }
         }
      }

      public bool ReceiverMatrixVisible
      {
         get
         {
            // Uses the derived UpdatingState, not the field, so visibility follows the same
            // masking rules.
            switch (UpdatingState)
            {
               case ReceiverChangeUpdateState.Pending:
               case ReceiverChangeUpdateState.Updating:
               case ReceiverChangeUpdateState.Completed:
                  return true;
               default:
                  return false;
            }
         }
      }

      /// <summary>
      /// Indicates there is an device image to display.
      /// </summary>
      public bool HasDeviceImage
      {
         get => _deviceImageSource != null;
      }

      /// <summary>
      /// Device image source
      /// </summary>
      public ImageSource DeviceImageSource
      {
         get => _deviceImageSource;
         set
         {
            // Freezing makes the image read-only and usable across threads; images that cannot be
            // frozen are stored as they are.
            if (value?.CanFreeze == true)
            {
               value.Freeze();
            }
            SetProperty(ref _deviceImageSource, value);
            // Raised even when the value is unchanged; harmless, since HasDeviceImage only
            // reflects null or not.
            OnPropertyChanged(nameof(HasDeviceImage));
         }
      }

      /// <summary>
      /// Indicates there is an earpiece image to display.
      /// </summary>
      public bool HasEarpieceImage
      {
         get => _earpieceImageSource != null;
      }

      /// <summary>
      /// Earpiece image source
      /// </summary>
      public ImageSource EarpieceImageSource
      {
         get => _earpieceImageSource;
         set
         {
            if (value?.CanFreeze == true)
            {
               value.Freeze();
            }
            SetProperty(ref _earpieceImageSource, value);
            OnPropertyChanged(nameof(HasEarpieceImage));
         }
      }

      /// <summary>
      /// Settings for physical receiver type
      /// </summary>
      public DeviceSetting ReceiverType
      {
         get => _receiverType;
         set => SetProperty(ref _receiverType, value);
      }

      public DeviceSetting DeviceMatrix
      {
         get => _deviceMatrix;
         set => SetProperty(ref _deviceMatrix, value);
      }

      /// <summary>
      /// Update both device and receiver matrix
      /// </summary>
      /// <param name="deviceMatrix">device matrix</param>
      /// <param name="receiverMatrix">receover matrix</param>
      /// <param name="hasChange">indicates receiver matrix has changed</param>
      public void UpdateDeviceAndReceiverMatrix(string deviceMatrix, string receiverMatrix, bool hasChange)
      {
         // Either matrix setting may be absent for this device, in which case its value is
         // dropped.
         if (DeviceMatrix != null)
         {
            DeviceMatrix.Value = deviceMatrix;
         }
         if (ReceiverMatrix != null)
         {
            ReceiverMatrix.Value = receiverMatrix;
         }

         // An update in progress is left alone; only the finish of the change may move it on.
         if (_updatingState != ReceiverChangeUpdateState.Updating)
         {
            // A new change gives Pending. With no change, a previous Completed stays Completed
            // (and an Updating would become Completed, though the guard keeps that branch
            // unreached); otherwise the state resets to None.
            UpdatingState =
               hasChange ? ReceiverChangeUpdateState.Pending :
               (_updatingState == ReceiverChangeUpdateState.Completed || _updatingState == ReceiverChangeUpdateState.Updating) ? ReceiverChangeUpdateState.Completed :
               ReceiverChangeUpdateState.None;
         }
      }

      /// <summary>
      /// Settings for receiver matrix
      /// </summary>
      public DeviceSetting ReceiverMatrix
      {
         get => _receiverMatrix;
         set => SetProperty(ref _receiverMatrix, value);
      }

      /// <summary>
      /// Settings for BTE connector
      /// </summary>
      public DeviceSetting BTEConnector
      {
         get => _bteConnector;
         set => SetProperty(ref _bteConnector, value);
      }

      /// <summary>
      /// Settings for tube size
      /// </summary>
      public DeviceSetting TubeSize
      {
         get => _tubeSize;
         set => SetProperty(ref _tubeSize, value);
      }

      /// <summary>
      /// Settings for earpeice
      /// </summary>
      public DeviceSetting Earpiece
      {
         get => _earpiece;
         set => SetProperty(ref _earpiece, value);
      }

      /// <summary>
      /// Settings for earbud
      /// </summary>
      public DeviceSetting Earbud
      {
         get => _earbud;
         set => SetProperty(ref _earbud, value);
      }

      /// <summary>
      /// Settings for modeling venting
      /// </summary>
      public DeviceSetting ModelingVent
      {
         get => _modelingVent;
         set => SetProperty(ref _modelingVent, value);
      }

      /// <summary>
      /// Indicates percent complete of device setting
      /// </summary>
      public int PercentComplete
      {
         get => _percentComplete;
         set => SetProperty(ref _percentComplete, value);
      }
      #endregion
   }
}
