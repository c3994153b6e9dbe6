/*
 * Pairs this hearing aid with the aid on the opposite side and checks whether two aids are paired
 * with each other. Each side keeps a writable record of its partner's pairing id, BLE MAC address
 * and NFMI address, and exposes its own identity through IPairingInformation. Both operations are
 * symmetric: a side updates or compares its own record, then asks the other service to do the
 * same, and guard flags stop the call that comes back. OnDependenciesResolved must run first,
 * because it fills the identity fields.
 */
namespace PRINOZO.Fitting.Services.OppositeSidePairing.Implementation
{
	using System;
	using System.Linq;
	using System.Threading.Tasks;

	using Common.ComponentFramework;
	using Common.ComponentFramework.Data;
	using Common.Extensions.System;
	using Common.Logging;
	using FCP.Parameters.Interfaces;
	using FCP.Programmers.Connection;
	using FCP.Programmers.Connection.SecurityManager;
	using VirtualFitting.Features.FittingConfiguration;

	public class OppositeSidePairingService : IOppositeSidePairingService, IPairingInformation, IDependencyResolutionListener
	{
		/// <summary>
		/// Required: IsPairedWith reads its wireless configuration without a null check.
		/// </summary>
		[NeedsDependency]
		private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

		/// <summary>
		/// Optional: without it the identity resolving key is never read, written or restored.
		/// </summary>
		[NeedsDependency(Required = false)]
		private readonly IDigitalParameterAccess _digitalParameterAccess;

		[NeedsDependency(Required = false)]
		private readonly IBleDeviceConnection _deviceConnection;

		private readonly Logger _logger;

		private IWirelessIdentity _wirelessIdentity;
		/// <summary>
		/// Holds the stored identity of the partner aid. It is null if the configured record is not
		/// writable, and the pairing methods read or write through it.
		/// </summary>
		private IWriteableWirelessIdentity _pairedAidWirelessIdentity;
		private IBleDeviceIdentity _deviceIdentity;

		/// <summary>
		/// Re-entry guards. Pairing and checking both call the other service, which calls back into
		/// this one; while a flag is set, that callback returns true at once instead of recursing.
		/// </summary>
		private bool _isPairing;
		private bool _isCheckingPairing;
		private ParameterIdentifier pairedIdentityResolvingKeyIdentifier = new ParameterIdentifier("BleSystem", "OtherHaIdentityResolvingKey");

		public OppositeSidePairingService(CrosDeviceType crosDeviceType, Logger logger)
		{
			CrosDeviceType = crosDeviceType;
			_logger = logger;
		}

		public void OnDependenciesResolved()
		{
			if (_fittingConfigurationFeature != null)
			{
				_wirelessIdentity = _fittingConfigurationFeature.WirelessConfiguration.ThisAidIdentity;
				_pairedAidWirelessIdentity = _fittingConfigurationFeature.WirelessConfiguration.PairedAidIdentity as IWriteableWirelessIdentity;
			}

			if (_deviceConnection != null)
			{
				// Left null when the connection is not a security-manager connection, which makes
				// IdentityResolvingKey null.
				_deviceIdentity = _deviceConnection.AsBleSecurityManagerDeviceConnection()?.DeviceIdentity;
			}
		}

		/// <summary>
		/// Example: A.IsPairedWith(B) compares A's stored partner record with B's own identity,
		/// then calls B.IsPairedWith(A). B compares its record with A's identity and calls
		/// A.IsPairedWith(B), which returns true because A's flag is set. The result is true only
		/// when both records match.
		/// </summary>
		public bool IsPairedWith(IOppositeSidePairingService otherAidPairingService)
		{
			if (otherAidPairingService == null || !_fittingConfigurationFeature.WirelessConfiguration.IsAidPaired())
			{
				return false;
			}

			// Provide a 'fake' Ghosting of a pairing check to help ensure this side is deemed paired
			// when we call otherSidePairingService.IsPairedWith (below)
			if (_isCheckingPairing)
			{
				return true;
			}

			_isCheckingPairing = true;

			try
			{
				bool matchingWirelessIdentities = false;

				var otherSidePairingInformation = otherAidPairingService as IPairingInformation;

				// When either side is CROS, only the NFMI address is compared. Otherwise the
				// pairing id, MAC address and NFMI address must all match.
				if (TreatAsCrosDevices(otherSidePairingInformation))
				{
					matchingWirelessIdentities = _pairedAidWirelessIdentity.NfmiAddress == otherSidePairingInformation?.NfmiAddress;
				}
				else
				{
					matchingWirelessIdentities =
						(_pairedAidWirelessIdentity.AidPairingId == otherSidePairingInformation.AidPairingId) &&
						(_pairedAidWirelessIdentity.BleMacAddress == otherSidePairingInformation.BleMacAddress) &&
						(_pairedAidWirelessIdentity.NfmiAddress == otherSidePairingInformation?.NfmiAddress);
				}

				var otherSidePairedWithThis = false;

				if (matchingWirelessIdentities)
				{
					otherSidePairedWithThis = otherAidPairingService.IsPairedWith(this);
				}

				return matchingWirelessIdentities && otherSidePairedWithThis;
			}
			finally
			{
				// Cleared even when a comparison or the other side throws, so later checks are not
				// short-circuited.
				_isCheckingPairing = false;
			}
		}

		public async Task RemoveAidPairingAsync()
		{
			_pairedAidWirelessIdentity.AidPairingId = string.Empty;
			_pairedAidWirelessIdentity.BleMacAddress = DeviceAddress.None;
			_pairedAidWirelessIdentity.NfmiAddress = null;

			// Comparing with true treats a missing parameter access (null) as false. The key is
			// overwritten with 16 zeros only when the device exposes that parameter.
			if (_digitalParameterAccess?.AvailableSimpleParameterNames.Contains(pairedIdentityResolvingKeyIdentifier) == true)
			{
				_digitalParameterAccess.WriteValues(new DigitalInstrumentValues()
				{
					{ pairedIdentityResolvingKeyIdentifier, System.Linq.Enumerable.Repeat(0, 16)},
				});
				await _digitalParameterAccess.CommitWritesAsync().ConfigureAwait(false);
			}
		}

		public async Task<bool> TryPairWithAsync(IOppositeSidePairingService otherAidPairingService)
		{
			otherAidPairingService.ThrowIfNull(nameof(otherAidPairingService));

			if (_isPairing)
			{
				return true;
			}

			_isPairing = true;

			var pairingStatus = false;
			// The original values are saved for rollback. The key stays null unless it is read
			// below, and in that case ResetPairingData leaves the key parameter alone.
			var originalPairedNfmiAddress = _pairedAidWirelessIdentity.NfmiAddress;
			var originalPairedMacAddress = _pairedAidWirelessIdentity.BleMacAddress;
			var originalPairedhearingAidId = _pairedAidWirelessIdentity.AidPairingId;
			System.Collections.Generic.List<int> originalIdentityResolvingKey = null;

			try
			{
				var otherSidePairingInformation = otherAidPairingService as IPairingInformation;

				if (TreatAsCrosDevices(otherSidePairingInformation))
				{
					// CROS pairing keeps only the partner's NFMI address and clears the pairing id
					// and MAC address.
					_pairedAidWirelessIdentity.AidPairingId = string.Empty;
					_pairedAidWirelessIdentity.BleMacAddress = DeviceAddress.None;
					_pairedAidWirelessIdentity.NfmiAddress = otherSidePairingInformation.NfmiAddress;

					pairingStatus = true;
				}
				else
				{
					if (_digitalParameterAccess?.AvailableSimpleParameterNames.Contains(pairedIdentityResolvingKeyIdentifier) == true)
					{
						originalIdentityResolvingKey = _digitalParameterAccess.ReadValue<System.Collections.Generic.List<int>>(pairedIdentityResolvingKeyIdentifier);

						// The partner's resolving key is written in reversed element order and
						// committed before the identity fields change.
						_digitalParameterAccess.WriteValues(new PRINOZO.Common.ComponentFramework.Data.DigitalInstrumentValues()
						{
							{ pairedIdentityResolvingKeyIdentifier, otherSidePairingInformation.IdentityResolvingKey.Reverse().ToArray() },
						});
						await _digitalParameterAccess.CommitWritesAsync().ConfigureAwait(false);

						pairingStatus = true;
					}

					// These fields are copied whether or not the key parameter exists, so pairing
					// goes ahead without a key write.
					_pairedAidWirelessIdentity.AidPairingId = otherSidePairingInformation.AidPairingId;
					_pairedAidWirelessIdentity.BleMacAddress = otherSidePairingInformation.BleMacAddress;
					_pairedAidWirelessIdentity.NfmiAddress = otherSidePairingInformation.NfmiAddress;

					pairingStatus = true;
				}

				if (pairingStatus)
				{
					// Pairing succeeds only if the other side also pairs with this one. Its call
					// back into this service returns true through the _isPairing guard.
					pairingStatus = await otherAidPairingService.TryPairWithAsync(this).ConfigureAwait(false);
				}

				// Rolls this side back when the other side refuses, so this side does not keep a
				// one-sided pairing.
				if (!pairingStatus)
				{
					await ResetPairingData(
							originalPairedNfmiAddress,
							originalPairedMacAddress,
							originalPairedhearingAidId,
							originalIdentityResolvingKey)
						.ConfigureAwait(false);
				}

				return pairingStatus;
			}
			catch (Exception e)
			{
				// A failure is logged, rolled back and reported as false. If the rollback itself
				// fails, that error is logged and rethrown.
				_logger.Error(nameof(TryPairWithAsync), e.Message, e);

				try
				{
					await ResetPairingData(
							originalPairedNfmiAddress,
							originalPairedMacAddress,
							originalPairedhearingAidId,
							originalIdentityResolvingKey)
						.ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					_logger.Error(nameof(TryPairWithAsync), ex.Message, ex);

					throw;
				}

				return false;
			}
			finally
			{
				_isPairing = false;
			}
		}

		private async Task ResetPairingData(
			int? originalPairedNfmiAddress,
			DeviceAddress originalPairedMacAddress,
			string originalPairedhearingAidId,
			System.Collections.Generic.List<int> originalIdentityResolvingKey)
		{
			// Restores the saved key first, then sets the three identity fields back to their
			// values from before the attempt.
			if (originalIdentityResolvingKey != null && _digitalParameterAccess != null)
			{
				_digitalParameterAccess.WriteValues(new PRINOZO.Common.ComponentFramework.Data.DigitalInstrumentValues()
					{
						{ pairedIdentityResolvingKeyIdentifier, originalIdentityResolvingKey },
					});
				await _digitalParameterAccess.CommitWritesAsync().ConfigureAwait(false);
			}

			_pairedAidWirelessIdentity.AidPairingId = originalPairedhearingAidId;
			_pairedAidWirelessIdentity.BleMacAddress = originalPairedMacAddress;
			_pairedAidWirelessIdentity.NfmiAddress = originalPairedNfmiAddress;
		}

		/// <summary>
		/// A single CROS side is enough to switch both pairing and checking to NFMI-only handling.
		/// </summary>
		private bool TreatAsCrosDevices(IPairingInformation otherSidePairingInformation)
		{
			return
				(CrosDeviceType == CrosDeviceType.Cros) ||
				(otherSidePairingInformation.CrosDeviceType == CrosDeviceType.Cros);
		}

		/// <summary>
		/// Null when there is no device identity, or when that identity does not carry an
		/// address-based resolving key.
		/// </summary>
		public IIdentityResolvingKeyCollection IdentityResolvingKey => (_deviceIdentity as IBleDeviceIdentityAddress)?.IdentityResolvingKey;

		/// <summary>
		/// These three properties expose this aid's own identity, which the partner compares with
		/// its stored record.
		/// </summary>
		public string AidPairingId => _wirelessIdentity.AidPairingId;

		public DeviceAddress BleMacAddress => _wirelessIdentity.BleMacAddress;

		public int? NfmiAddress => _wirelessIdentity.NfmiAddress;

		public CrosDeviceType CrosDeviceType { get; }
	}
}
