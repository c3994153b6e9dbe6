/*
 * Holds the per-side device state that an acoustic options panel binds to: device type, connection
 * flags, receiver side and type checks, device and earpiece images, and the DeviceSetting entries
 * for the matrices, connector, tubing, earpiece, earbud and vent. Setters whose field feeds a
 * computed property store the value and, when SetProperty reports a change, raise notifications
 * for each computed property that reads it. Those computed properties have no setters, so this is
 * how their bindings stay current. At the end of that chain, the stored receiver-change state is
 * filtered through device type, validity checks and connection flags to give UpdatingState and
 * ReceiverMatrixVisible. UpdateDeviceAndReceiverMatrix writes the matrix values and moves that
 * state forward together.
 */
using System;
using System.Windows.Media;

using PRINOZO.Common.ComponentFramework.Data;

using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.AcousticOptions
{
	public class AcousticOptionsDeviceViewModel : PropertyChangedViewModel
	{
		#region Side (For Bilateral RIC)

		/// <summary>
		/// The side of the panel's own device, compared with _receiverSide to detect a receiver
		/// installed on the other side.
		/// </summary>
		Side _side;

		public Side Side
		{
			get => _side;
			set
			{
				// UpdatingState, InstalledReceiverSideInvalid and ReceiverMatrixVisible all read
				// _side, so each must be re-notified or the view keeps stale values.
				if( SetProperty( ref _side, value ) )
				{
					OnPropertyChanged( nameof( UpdatingState ) );
					OnPropertyChanged( nameof( InstalledReceiverSideInvalid ) );
					OnPropertyChanged( nameof( ReceiverMatrixVisible ) );
				}
			}
		}

		#endregion


		#region Receiver Side (For Bilateral RIC)

		Side _receiverSide;

		public Side ReceiverSide
		{
			get => _receiverSide;
			set
			{
				if( SetProperty( ref _receiverSide, value ) )
				{
					OnPropertyChanged( nameof( UpdatingState ) );
					OnPropertyChanged( nameof( InstalledReceiverSideInvalid ) );
					OnPropertyChanged( nameof( ReceiverMatrixVisible ) );
				}
			}
		}

		/// <summary>
		/// True only for a RIC device whose two sides differ. With mismatched sides on any other
		/// DeviceType, including None, it is false. When true, UpdatingState collapses to None and
		/// the receiver matrix hides.
		/// </summary>
		public bool InstalledReceiverSideInvalid => _side != _receiverSide && DeviceType == DeviceType.RIC;

		#endregion


		#region InvalidReceiverType

		private bool _installedReceiverTypeInvalid;

		public bool IsInstalledReceiverTypeInvalid
		{
			get => _installedReceiverTypeInvalid;
			set
			{
				// A true value forces UpdatingState to None, which hides the receiver matrix.
				if( SetProperty( ref _installedReceiverTypeInvalid, value ) )
				{
					OnPropertyChanged( nameof( UpdatingState ) );
					OnPropertyChanged( nameof( ReceiverMatrixVisible ) );
				}
			}
		}

		#endregion

		#region InvalidReceiverTypeText

		private string _invalidReceiverTypeText;

		public string InvalidReceiverTypeText
		{
			get => _invalidReceiverTypeText;
			set
			{
				if( SetProperty( ref _invalidReceiverTypeText, value ) )
				{
					OnPropertyChanged( nameof( ReceiverMatrixVisible ) );
				}
			}
		}

		#endregion


		#region CableMismatchText

		private string _cableMismatchText;

		public string CableMismatchText
		{
			get => _cableMismatchText;
			set
			{
				// Any non-empty text counts as a cable mismatch and forces UpdatingState to None;
				// null and empty both clear it.
				if( SetProperty( ref _cableMismatchText, value ) )
				{
					OnPropertyChanged( nameof( UpdatingState ) );
					OnPropertyChanged( nameof( ReceiverMatrixVisible ) );
				}
			}
		}

		#endregion


		#region MicToStandardCableText

		private string _micToStandardCableText;

		/// <summary>
		///  Null to hide the Behind-The-Ear Connector field.
		///  Non-Null to show it and include bound to <see cref="BTEConnector"/>.
		/// </summary>
		/// <remarks>MS-34618</remarks>
		public string MicToStandardCableText
		{
			get => _micToStandardCableText;
			set
			{
				if( SetProperty( ref _micToStandardCableText, value ) )
				{
					OnPropertyChanged( nameof( IsMicToStandardCable ) );
				}
			}
		}

		public Boolean IsMicToStandardCable
		{
			// An empty string hides the connector field just as null does, because both fail this
			// check.
			get => !String.IsNullOrEmpty( MicToStandardCableText );
		}

		#endregion


		public bool HasDevice => DeviceType != DeviceType.None;

		#region Connection State

		private DeviceType _deviceType = DeviceType.None;

		/// <summary>
		/// Nine computed properties read _deviceType, so a type change must re-notify every one of
		/// them.
		/// </summary>
		public DeviceType DeviceType
		{
			get => _deviceType;
			set
			{
				if( SetProperty( ref _deviceType, value ) )
				{
					OnPropertyChanged( nameof( Connected ) );
					OnPropertyChanged( nameof( ConnectedOrNotApplicable ) );
					OnPropertyChanged( nameof( IncompleteReceiverChange ) );
					OnPropertyChanged( nameof( InstalledReceiverSideInvalid ) );
					OnPropertyChanged( nameof( ReceiverConnected ) );
					OnPropertyChanged( nameof( ReceiverConnectedOrNotApplicable ) );
					OnPropertyChanged( nameof( UpdatingState ) );
					OnPropertyChanged( nameof( ReceiverMatrixVisible ) );
					OnPropertyChanged( nameof( HasDevice ) );
				}
			}
		}

		#endregion

		#region IncompleteReceiverChange

		private bool _incompleteReceiverChange;

		public bool IncompleteReceiverChange
		{
			// The stored flag is masked: it reads true only on a RIC device and only while the
			// state is not Updating, so a change already in progress is not also shown as
			// incomplete.
			get => DeviceType == DeviceType.RIC && _incompleteReceiverChange && _updatingState != ReceiverChangeUpdateState.Updating;
			set
			{
				if( SetProperty( ref _incompleteReceiverChange, value ) )
				{
					OnPropertyChanged( nameof( UpdatingState ) );
					OnPropertyChanged( nameof( ReceiverMatrixVisible ) );
				}
			}
		}

		#endregion

		#region Connected

		private bool _connected;

		public bool Connected
		{
			// A stale true flag is ignored once DeviceType is None.
			get => _deviceType != DeviceType.None && _connected;
			set
			{
				if( SetProperty( ref _connected, value ) )
				{
					OnPropertyChanged( nameof( ReceiverConnected ) );
					OnPropertyChanged( nameof( ReceiverConnectedOrNotApplicable ) );
					OnPropertyChanged( nameof( ConnectedOrNotApplicable ) );
					OnPropertyChanged( nameof( UpdatingState ) );
					OnPropertyChanged( nameof( ReceiverMatrixVisible ) );
				}
			}
		}

		/// <summary>
		/// With no device there is nothing to connect, so this reads true. Otherwise it follows the
		/// raw flag.
		/// </summary>
		public bool ConnectedOrNotApplicable { get => _deviceType == DeviceType.None || _connected; }

		/// <summary>
		/// True for every non-RIC type, None included. A RIC device needs both the device flag and
		/// the receiver flag.
		/// </summary>
		public bool ReceiverConnectedOrNotApplicable { get => _deviceType != DeviceType.RIC || ( _connected && _receiverConnected ); }

		#endregion

		#region ReceiverConnected

		private bool _receiverConnected;

		public bool ReceiverConnected
		{
			// Requires a device, the device connection and the receiver connection. A connected
			// receiver on a disconnected device reads false.
			get => _deviceType != DeviceType.None && _connected && _receiverConnected;
			set
			{
				if( SetProperty( ref _receiverConnected, value ) )
				{
					OnPropertyChanged( nameof( ReceiverConnectedOrNotApplicable ) );
					OnPropertyChanged( nameof( UpdatingState ) );
					OnPropertyChanged( nameof( ReceiverMatrixVisible ) );
				}
			}
		}
		private ReceiverChangeUpdateState _updatingState;

		/// <summary>
		/// Raw receiver-change state, filtered by the getter below before the view sees it.
		/// </summary>
		public ReceiverChangeUpdateState UpdatingState
		{
			get
			{
				// These conditions cancel any receiver change: not a RIC device, a side or type
				// mismatch, or cable mismatch text. Whatever the stored state is, the result is
				// None.
				if( _deviceType != DeviceType.RIC ||
					InstalledReceiverSideInvalid ||
					IsInstalledReceiverTypeInvalid ||
					!String.IsNullOrEmpty( CableMismatchText ) )
				{
					return ReceiverChangeUpdateState.None;
				}
				// With the receiver unplugged, a Pending change is dropped to None, but Updating
				// and Completed pass through so an ongoing or finished change stays visible.
				if( !ReceiverConnected )
				{
					if( _updatingState == ReceiverChangeUpdateState.Pending )
					{
						return ReceiverChangeUpdateState.None;
					}
					return _updatingState;
				}
				// Receiver connected with an incomplete change reports Pending. For example, a RIC
				// device with both flags connected, no mismatches, stored None and the incomplete
				// flag set reads Pending.
				if( IncompleteReceiverChange )
				{
					if( _updatingState == ReceiverChangeUpdateState.Updating )
					{
						return _updatingState;
					}
					return ReceiverChangeUpdateState.Pending;
				}
				return _updatingState;
			}
			set
			{
				// The IncompleteReceiverChange getter reads _updatingState directly, so it must be
				// re-notified along with the visibility.
				if( SetProperty( ref _updatingState, value ) )
				{
					OnPropertyChanged( nameof( IncompleteReceiverChange ) );
					OnPropertyChanged( nameof( ReceiverMatrixVisible ) );
				}
			}
		}

		#endregion


		#region ReceiverMatrixVisible

		public bool ReceiverMatrixVisible
		{
			get
			{
				// Reads the filtered UpdatingState, not the field. Any condition that forces None
				// therefore also hides the matrix.
				switch( UpdatingState )
				{
					case ReceiverChangeUpdateState.Pending:
					case ReceiverChangeUpdateState.Updating:
					case ReceiverChangeUpdateState.Completed:
						{
							return true;
						}
					default:
						{
							return false;
						}
				}
			}
		}
		#endregion

		#region Device Image (For Left/Right Device Panel)

		public bool HasDeviceImage => _deviceImageSource != null;

		private ImageSource _deviceImageSource;

		public ImageSource DeviceImageSource
		{
			get => _deviceImageSource;
			set
			{
				// Freezing a WPF Freezable makes it read-only and usable from other threads. It
				// acts on the caller's own object, so that object can no longer be modified
				// afterwards.
				if( value?.CanFreeze == true )
				{
					value.Freeze();
				}
				SetProperty( ref _deviceImageSource, value );
				// Raised on every assignment, even when SetProperty saw no change.
				OnPropertyChanged( nameof( HasDeviceImage ) );
			}
		}

		#endregion

		#region Earpiece Image (For Left/Right Device Panel)

		public bool HasEarpieceImage => _earpieceImageSource != null;

		private ImageSource _earpieceImageSource;

		public ImageSource EarpieceImageSource
		{
			get => _earpieceImageSource;
			set
			{
				if( value?.CanFreeze == true )
				{
					value.Freeze();
				}
				SetProperty( ref _earpieceImageSource, value );
				OnPropertyChanged( nameof( HasEarpieceImage ) );
			}
		}

		#endregion

		#region ProgrammedReceiverType

		private string _programmedReceiverType;

		public string ProgrammedReceiverType
		{
			get => _programmedReceiverType;
			set => SetProperty( ref _programmedReceiverType, value );
		}
		#endregion

		#region Matrices and Settings

		#region DeviceMatrix

		private DeviceSetting _deviceMatrix;

		public DeviceSetting DeviceMatrix
		{
			get => _deviceMatrix;
			set => SetProperty( ref _deviceMatrix, value );
		}

		/// <summary>
		/// Writes both matrix values, skipping any DeviceSetting that is still null, then derives
		/// the next raw update state unless a change is already in progress.
		/// </summary>
		public void UpdateDeviceAndReceiverMatrix( String deviceMatrix, String receiverMatrix, Boolean hasChange )
		{
			if( DeviceMatrix != null )
			{
				DeviceMatrix.Value = deviceMatrix;
			}
			if( ReceiverMatrix != null )
			{
				ReceiverMatrix.Value = receiverMatrix;
			}
			// While Updating, the state is left alone, so matrix refreshes during the update
			// cannot reset it.
			if( _updatingState != ReceiverChangeUpdateState.Updating )
			{
				// hasChange always gives Pending. Without a change, a stored Completed stays
				// Completed and anything else becomes None. For example, stored None with
				// hasChange true gives Pending, and stored Pending with hasChange false gives
				// None.
				UpdatingState = hasChange
					? ReceiverChangeUpdateState.Pending
					: _updatingState == ReceiverChangeUpdateState.Completed || _updatingState == ReceiverChangeUpdateState.Updating
						? ReceiverChangeUpdateState.Completed
						: ReceiverChangeUpdateState.None;
			}
		}

		#endregion DeviceMatrix

		#region ReceiverType

		private DeviceSetting _receiverType;

		public DeviceSetting ReceiverType
		{
			get => _receiverType;
			set => SetProperty( ref _receiverType, value );
		}

		#endregion ReceiverType

		#region ReceiverMatrix

		private DeviceSetting _receiverMatrix;

		public DeviceSetting ReceiverMatrix
		{
			get => _receiverMatrix;
			set => SetProperty( ref _receiverMatrix, value );
		}

		#endregion

		#region BTEConnector

		private DeviceSetting _bteConnector;

		public DeviceSetting BTEConnector
		{
			get => _bteConnector;
			set => SetProperty( ref _bteConnector, value );
		}

		#endregion

		#region TubeSize

		private DeviceSetting _tubeSize;

		public DeviceSetting TubeSize
		{
			get => _tubeSize;
			set => SetProperty( ref _tubeSize, value );
		}

		#endregion

		#region Earpiece

		private DeviceSetting _earpiece;

		public DeviceSetting Earpiece
		{
			get => _earpiece;
			set => SetProperty( ref _earpiece, value );
		}

		#endregion

		#region Earbud

		private DeviceSetting _earbud;

		public DeviceSetting Earbud
		{
			get => _earbud;
			set => SetProperty( ref _earbud, value );
		}

		#endregion

		#region Modeling Vent

		private DeviceSetting _modelingVent;

		public DeviceSetting ModelingVent
		{
			get => _modelingVent;
			set => SetProperty( ref  _modelingVent, value );
		}

		#endregion

		#region Loading percent

		private int _percentComplete;

		public int PercentComplete
		{
			get => _percentComplete;
			set => SetProperty( ref _percentComplete, value );
		}

		#endregion

		#endregion

	}
}
