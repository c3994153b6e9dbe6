/*
 * Pairs a hearing aid with the aid on the opposite side by writing the partner's serial number,
 * NFMI address, BLE MAC address, identity resolving keys and BLE bond keys into this aid's
 * parameters, and it also checks or removes such a pairing. All reads go through one lazily loaded
 * parameter snapshot, which ResetCache discards and each setter updates in place, and every group
 * of setter calls is followed by a CommitWritesAsync call. Pairing and pair checks run on both
 * sides: this service calls the peer's TryPairWithAsync or IsPairedWithAsync, the peer calls back
 * into this one, and the _isPairing and _isCheckingPairing flags end that recursion. A pairing
 * that reports failure restores the values read before it began. One that throws does so only when
 * that snapshot was complete and the aid is still connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

// ReSharper disable once CheckNamespace
namespace PRINOZO.FCP.FirmwareServices.OppositeSidePairing.Implementation
{
	/// <summary>
	/// Serves as the pairing driver for this aid and, through IPairingInformation, as the source
	/// from which a peer reads this aid's own serial number, NFMI address, MAC address, CROS type
	/// and keys.
	/// </summary>
	public class OppositeSidePairingService :
			IOppositeSidePairingServiceWithBondKeys,
			IOppositeSidePairingService,
			IPairingInformation
	{
		/// <summary>
		/// Not assigned by the constructor, so it must be set before any method that loads, writes
		/// or commits parameters runs, since all of them dereference it.
		/// </summary>
		[NeedsDependency]
		private readonly IDigitalParameterAccess _parameterAccess;

		private readonly IBleDeviceConnection _deviceConnection;
		private readonly ILpiRefreshContextsV1Command _refreshContextCommand;
		private readonly IOppositeSidePairingParameterProvider _parameterProvider;
		private readonly Logger _logger;

		/// <summary>
		/// True while TryPairWithAsync runs on this instance; a nested call made by the peer during
		/// that time returns true at once instead of starting a second pairing.
		/// </summary>
		private bool _isPairing;
		/// <summary>
		/// True while IsPairedWithAsync runs on this instance, so the peer's check back into this
		/// instance returns immediately.
		/// </summary>
		private bool _isCheckingPairing;

		/// <summary>
		/// 16-byte value written as the opposite-side IRK by RemoveAidPairingAsync, and by
		/// TryPairWithNonCros when the peer exposes no IRK.
		/// </summary>
		private readonly byte[] _defaultIRKValue = Enumerable.Repeat((byte)0, 16).ToArray();
		/// <summary>
		/// 16-byte value written as the binaural set IRK on removal, and returned by both set-IRK
		/// getters when the aid lacks those parameters.
		/// </summary>
		private readonly byte[] _defaultSetIRKValue = Enumerable.Repeat((byte)0xff, 16).ToArray();
		/// <summary>
		/// Opposite-side serial number that IsPairedAsync treats as unpaired, alongside blank
		/// values.
		/// </summary>
		private readonly string _suiteDefaultSerialNumber = "0";

		/// <summary>
		/// Snapshot of every parameter listed in CheckAndLoadParameterValuesAsync; null means not
		/// loaded, and the next getter reloads it.
		/// </summary>
		private DigitalInstrumentValues _parameterValues;

		/// <summary>
		/// Derives the binaural set IRK and, when none are passed in, the bond keys shared by both
		/// aids.
		/// </summary>
		private readonly IOutOfBandPairingAlgorithm _algorithm;

		public OppositeSidePairingService(
				IBleDeviceConnection deviceConnection,
				IOppositeSidePairingParameterProvider parameterProvider,
				ILpiRefreshContextsV1Command refreshContextsCommand,
				Logger logger,
				IOutOfBandPairingAlgorithm outOfBandPairingAlgorithm = null)
		{
			// The connection, provider and refresh command are required. The logger is stored as
			// given, and a missing algorithm falls back to one built from the default passwords.
			_deviceConnection = deviceConnection.ThrowIfNull(nameof(deviceConnection));
			_parameterProvider = parameterProvider.ThrowIfNull(nameof(parameterProvider));
			_refreshContextCommand = refreshContextsCommand.ThrowIfNull(nameof(refreshContextsCommand));
			_logger = logger;

			_algorithm = outOfBandPairingAlgorithm ??
					new OutOfBandPairingAlgorithm(
							OutOfBandPairingAlgorithm.DefaultIntermediatePassword,
							OutOfBandPairingAlgorithm.DefaultLongTermKeyPassword,
							OutOfBandPairingAlgorithm.DefaultEdivAndRandPassword);
		}

		/// <summary>
		/// Asynchronously check if this hearing aid is paired with suite 
		/// </summary>
		/// <returns></returns>
		public async Task<bool> IsPairedAsync()
		{
			// Only this aid's own data is read. For a CROS device the stored opposite-side NFMI
			// address must exceed 1, the value RemoveAidPairingAsync writes; otherwise the stored
			// opposite-side serial must be non-blank and differ from "0". After removal both tests
			// give false, because the serial is empty and the address is 1.
			if ((await GetCrosTypeAsync().ConfigureAwait(false))
					.IsPartOfCrosSystem())
			{
				int? nfmiAddress = await GetOppositeSideNfmiAddressAsync().ConfigureAwait(false);
				return nfmiAddress.HasValue && nfmiAddress.Value > 1;
			}

			string serialNumber =
					await GetOppositeSideAidSerialNumberAsync().ConfigureAwait(false);
			return !string.IsNullOrWhiteSpace(serialNumber) && serialNumber != _suiteDefaultSerialNumber;
		}

		/// <summary>
		/// Asynchronously check if this hearing aids are paired with eachother.
		/// </summary>
		/// <returns>
		/// <c>true</c> if this hearing aid is paired with the other paired offmi hearing aids; otherwise, <c>false</c>.
		/// </returns>
		public Task<bool> IsPairedWithAsync(IOppositeSidePairingService otherAidPairingService)
		{
			// The cast yields null for a peer that does not also implement IPairingInformation,
			// and the overload below then returns false.
			return IsPairedWithAsync(otherAidPairingService as IPairingInformation);
		}

		public async Task<bool> IsPairedWithAsync(IPairingInformation otherAidPairingInformation)
		{
			if (otherAidPairingInformation == null)
			{
				return false;
			}

			// A nested call that arrives while this instance is already checking, typically the
			// peer asking back from its own mutual check below, answers true so that the outer
			// call decides the result.
			if (_isCheckingPairing)
			{
				// We haven't reset yet, but we will be shortly.
				return true;
			}

			_isCheckingPairing = true;

			try
			{
				bool thisIsPaired = false;

				// Both snapshots are dropped so the comparison uses values read fresh from each
				// aid, not ones cached before a pairing change.
				ResetCache();
				(otherAidPairingInformation as OppositeSidePairingService)?.ResetCache();

				// With a CROS transmitter on either side, only the NFMI address is compared: the
				// address this aid stores for its partner must equal the peer's own address.
				if (await IsEitherAidATransmitter(otherAidPairingInformation)
						.ConfigureAwait(false))
				{
					int? nfmiAddress = await GetOppositeSideNfmiAddressAsync().ConfigureAwait(false);
					thisIsPaired =
							nfmiAddress == await otherAidPairingInformation.GetNfmiAddressAsync().ConfigureAwait(false);
				}
				else
				{
					// Without CROS, the serial number, BLE MAC address and NFMI address this aid
					// stores for its partner must each equal the peer's own value. They are
					// checked in that order, and the check stops at the first mismatch.
					string hearingAidSerialNumber =
							await GetOppositeSideAidSerialNumberAsync().ConfigureAwait(false);
					string otherSerialNumber =
							await otherAidPairingInformation.GetAidPairingIdAsync().ConfigureAwait(false);

					if (hearingAidSerialNumber == otherSerialNumber)
					{
						DeviceAddress macAddress =
								await GetOppositeSideBleMacAddressAsync().ConfigureAwait(false);
						if (macAddress ==
								await otherAidPairingInformation.GetBleMacAddressAsync().ConfigureAwait(false))
						{
							int? nfmiAddress =
									await GetOppositeSideNfmiAddressAsync().ConfigureAwait(false);
							thisIsPaired = nfmiAddress ==
									await otherAidPairingInformation.GetNfmiAddressAsync().ConfigureAwait(false);
						}
					}

					// If these are paired and support SIRK, we must also check the SIRK
					if (thisIsPaired && SupportsBinauralSetIdentityResolvingKey)
					{
						// Both sides must hold the same binaural set IRK, and it must equal the
						// key the algorithm derives from this side's provisioned set IRK followed
						// by the peer's. A match on the identifiers alone is not enough.
						IEnumerable<byte> thisSideProvisionedSetIdentityResolvingKey =
								await GetProvisionedSetIdentityResolvingKeyAsync().ConfigureAwait(false);
						IEnumerable<byte> otherSideProvisionedSetIdentityResolvingKey =
								await otherAidPairingInformation.GetProvisionedSetIdentityResolvingKeyAsync().ConfigureAwait(false);

						IEnumerable<byte> thisSideOppositeSideBinauralSetIdentityResolvingKey =
								await GetOppositeSideBinauralSetIdentityResolvingKeyAsync().ConfigureAwait(false);
						IEnumerable<byte> otherSideOppositeSideBinauralSetIdentityResolvingKey =
								await otherAidPairingInformation.GetOppositeSideBinauralSetIdentityResolvingKeyAsync().ConfigureAwait(false);

						// Calculate the expected SIRK of the binaural set based on both devices' SIRKs
						IReadOnlyCollection<byte> expectedBinaruralSetIdentityResolvingKey =
								_algorithm.GenerateBinauralSetIdentityResolvingKey(
										new IdentityResolvingKeyCollection(
												thisSideProvisionedSetIdentityResolvingKey),
										new IdentityResolvingKeyCollection(
												otherSideProvisionedSetIdentityResolvingKey));

						thisIsPaired = thisSideOppositeSideBinauralSetIdentityResolvingKey
										.SequenceEqual(expectedBinaruralSetIdentityResolvingKey) &&
									   otherSideOppositeSideBinauralSetIdentityResolvingKey
										.SequenceEqual(expectedBinaruralSetIdentityResolvingKey);
					}
				}

				// Stays true when the identifiers did not match, because the result is already
				// false then, or when the peer is only an IPairingInformation that cannot check
				// back.
				bool otherIsPaired = true;

				if (thisIsPaired)
				{
					// must do this for every service in pair to detect if the other side can still see this
					if (otherAidPairingInformation is IOppositeSidePairingService otherPairingService)
					{
						// The peer repeats the whole check against this aid. Its nested call back
						// into this instance hits the _isCheckingPairing guard and returns true,
						// so the recursion stops after one round. Example: A checks B, B checks A,
						// B's call into A returns true, and A's result is A's match and B's match.
						otherIsPaired = await otherPairingService.IsPairedWithAsync(this)
								.ConfigureAwait(false);
					}
				}

				return thisIsPaired && otherIsPaired;
			}
			finally
			{
				// Cleared even on exceptions, so a failed check does not leave later checks always
				// answering true.
				_isCheckingPairing = false;
			}
		}

		public async Task RemoveAidPairingAsync()
		{
			// Writes the unpaired values: an empty serial, NFMI address 1, the default IRK, and
			// the default set IRK (stored only when supported). It also writes no MAC address and
			// bond keys with a 16-byte zero long term key, diversifier 0 and an 8-byte zero random
			// value. These writes are committed next, and the contexts are refreshed only after
			// the commit.
			SetOppositeSideAidSerialNumberAsync(string.Empty);
			SetOppositeSideNfmiAddress(1); // suite value for opposite side nfmi address
			SetOppositeSideIdentityResolvingKey(_defaultIRKValue);
			SetOppositeSideBinauralSetIdentityResolvingKey(_defaultSetIRKValue);
			SetOppositeSideBleMacAddress(DeviceAddress.None);
			IBleDeviceBondKeys bondKeys = new BleDeviceBondKeys(
    null,
    Enumerable.Repeat((byte)0x0, 16).ToArray(), // Long Term Key
    0x0000, // Encrypted Diversifier
    Enumerable.Repeat((byte)0x0, 8).ToArray(),
    null
);
			// SetBondKeys reads EncryptedDiversifier.Value, so the diversifier passed here must
			// not be null.
			SetBondKeys(bondKeys);

			await _parameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

			await _refreshContextCommand.RefreshAllContextsAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// The public overloads funnel into the private TryPairWithAsync; a null bondKeys there
		/// lets TryPairWithNonCros derive the keys itself.
		/// </summary>
		public Task<bool> TryPairWithAsync(IOppositeSidePairingService otherAidPairingService)
		{
			return TryPairWithAsync(otherAidPairingService as IPairingInformation);
		}

		public Task<bool> TryPairWithAsync(
				IOppositeSidePairingService otherAidPairingService,
				IBleDeviceBondKeys bondKeys)
		{
			return TryPairWithAsync(otherAidPairingService as IPairingInformation, bondKeys);
		}

		public Task<bool> TryPairWithAsync(IPairingInformation otherAidPairingInformation)
		{
			return TryPairWithAsync(otherAidPairingInformation, null);
		}

		private async Task<bool> TryPairWithAsync(
				IPairingInformation otherAidPairingInformation,
				IBleDeviceBondKeys bondKeys)
		{
			// A null peer throws before any flag or parameter is touched.
			otherAidPairingInformation.ThrowIfNull(nameof(otherAidPairingInformation));

			if (_isPairing)
			{
				// If pairing is already in progress, report success; otherwise, you get an infinite loop trying to
				// pair both sides.
				return true;
			}

			_isPairing = true;

			bool result = false;
			// These fallbacks matter only if reading the current values throws part-way. The catch
			// block restores nothing in that case, because originalBleDeviceBondKeys is still
			// null.
			int? originalPairedNfmiAddress = 0;
			DeviceAddress originalPairedMacAddress = DeviceAddress.None;
			string originalPairedHearingAidId = string.Empty;
			IEnumerable<byte> originalIdentityResolvingKey = _defaultIRKValue;
			IEnumerable<byte> originalBinauralSetIdentityResolvingKey = _defaultSetIRKValue;
			IBleDeviceBondKeys originalBleDeviceBondKeys = null;

			// Snapshots are dropped so the values saved for rollback come from the aids, not from
			// an earlier read.
			ResetCache();
			(otherAidPairingInformation as OppositeSidePairingService)?.ResetCache();

			try
			{
				// Store the current pairing for reversion in case of pairing failure

				originalPairedNfmiAddress =
						await GetOppositeSideNfmiAddressAsync().ConfigureAwait(false);

				originalPairedMacAddress =
						await GetOppositeSideBleMacAddressAsync().ConfigureAwait(false);

				originalPairedHearingAidId =
						await GetOppositeSideAidSerialNumberAsync()
								.ConfigureAwait(false);

				originalIdentityResolvingKey =
						await GetOtherSideIdentityResolvingKeyAsync().ConfigureAwait(false);

				originalBinauralSetIdentityResolvingKey =
						await GetOppositeSideBinauralSetIdentityResolvingKeyAsync().ConfigureAwait(false);
				
				// Store the bond keys for the aid in case of pairing failure
				IReadOnlyCollection<byte> longTermKey =
						(await GetLongTermKeyAsync().ConfigureAwait(false))
								.AsReadOnlyCollection();
				// The diversifier is stored as an int. In the default unchecked context the cast
				// keeps its low 16 bits, so 70000 becomes 4464.
				int intEdiv = await GetEncryptedDiversifierAsync().ConfigureAwait(false);
				ushort? ediv = (ushort)intEdiv;
				IReadOnlyCollection<byte> randVal =
						(await GetRandomNumberBondKeyAsync().ConfigureAwait(false))
								.AsReadOnlyCollection();
				// Built last in the snapshot, so a non-null value tells the catch block that every
				// original value was read.
				originalBleDeviceBondKeys = new BleDeviceBondKeys(null, longTermKey, ediv, randVal);

				// A CROS transmitter on either side selects the NFMI-only pairing; otherwise the
				// full exchange of identifiers and keys runs.
				if (await IsEitherAidATransmitter(otherAidPairingInformation)
						.ConfigureAwait(false))
				{
					result = await TryPairWithCros(otherAidPairingInformation).ConfigureAwait(false);
				}
				else
				{
					result = await TryPairWithNonCros(otherAidPairingInformation, bondKeys)
							.ConfigureAwait(false);
				}

				// ResetPairingData writes and commits the saved values here without refreshing the
				// contexts again.
				if (!result)
				{
					// undo pairing on failure of pairing
					await ResetPairingData(
							originalPairedNfmiAddress,
							originalPairedMacAddress,
							originalPairedHearingAidId,
							originalIdentityResolvingKey,
							originalBinauralSetIdentityResolvingKey,
							originalBleDeviceBondKeys)
							.ConfigureAwait(false);
				}

				return result;
			}
			catch (Exception ex)
			{
				// pair failed; most likely because an exception was thrown during the process.
				_logger.Error(nameof(TryPairWithAsync), ex.Message, ex);

				// Rollback is attempted only when the snapshot was completed and the connection
				// still reports being connected; otherwise the method just returns false.
				if (originalBleDeviceBondKeys != null && _deviceConnection.IsConnected())
				{
					// Do not eat exceptions, alert to caller!
					try
					{
						await ResetPairingData(
								originalPairedNfmiAddress,
								originalPairedMacAddress,
								originalPairedHearingAidId,
								originalIdentityResolvingKey,
								originalBinauralSetIdentityResolvingKey,
								originalBleDeviceBondKeys)
								.ConfigureAwait(false);
					}
					catch (Exception resetEx)
					{
						_logger.Error(nameof(TryPairWithAsync), resetEx.Message, resetEx);
						// Rethrows the rollback exception, not the original one, which has already
						// been logged.
						throw;
					}
				}

				return false;
			}
			finally
			{
				// Cleared on every exit path, so a new pairing can start after this one returns or
				// throws.
				_isPairing = false;
			}
		}

		private async Task<bool> TryPairWithCros(IPairingInformation otherSidePairingInformation)
		{
			// For a CROS pair only the NFMI address identifies the partner, so the serial number
			// is cleared and the MAC address is set to none. All three values are committed before
			// the peer is asked to pair in return.
			SetOppositeSideAidSerialNumberAsync(string.Empty);
			SetOppositeSideNfmiAddress(
					await otherSidePairingInformation.GetNfmiAddressAsync().ConfigureAwait(false));
			SetOppositeSideBleMacAddress(DeviceAddress.None);

			await _parameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

			// On a Cros pair, we cause the opposite side to pair in return
			bool result = true;
			// Only a peer that is itself this class is asked to pair back, and its nested call
			// into this instance returns true through the _isPairing guard. For any other peer the
			// result stays true.
			if (otherSidePairingInformation is OppositeSidePairingService otherSideOppositeSidePairingService)
			{
				result = await otherSideOppositeSidePairingService
						.TryPairWithAsync((IPairingInformation)this)
						.ConfigureAwait(false);
			}

			// Contexts are refreshed after both sides are written, whatever the peer reported.
			await _refreshContextCommand.RefreshAllContextsAsync().ConfigureAwait(false);
			return result;
		}

		private async Task<bool> TryPairWithNonCros(
				IPairingInformation otherSidePairingInformation,
				IBleDeviceBondKeys bondKeys)
		{
			// Copies the peer's own serial number, NFMI address and MAC address into this aid's
			// opposite-side parameters.
			SetOppositeSideAidSerialNumberAsync(await otherSidePairingInformation.GetAidPairingIdAsync().ConfigureAwait(false));
			SetOppositeSideNfmiAddress(await otherSidePairingInformation.GetNfmiAddressAsync().ConfigureAwait(false));
			SetOppositeSideBleMacAddress(await otherSidePairingInformation.GetBleMacAddressAsync().ConfigureAwait(false));

			// The peer's IRK comes from its security-manager connection. It is null when that
			// connection or its identity key is unavailable.
			if (otherSidePairingInformation.LittleEndianIdentityResolvingKey != null)
			{
				SetOppositeSideIdentityResolvingKey(otherSidePairingInformation.LittleEndianIdentityResolvingKey);

				if (SupportsBinauralSetIdentityResolvingKey)
				{
					// The set IRK is derived with this aid's provisioned key first and the peer's
					// second, the same order IsPairedWithAsync uses when it recomputes it from
					// this side.
					IdentityResolvingKeyCollection myProvisionedSetIdentityResolvingKey =
							new IdentityResolvingKeyCollection(
									await GetProvisionedSetIdentityResolvingKeyAsync().ConfigureAwait(false));

					IdentityResolvingKeyCollection theOtherSideProvisionedSetIdentityResolvingKey =
							new IdentityResolvingKeyCollection(
									await otherSidePairingInformation.GetProvisionedSetIdentityResolvingKeyAsync().ConfigureAwait(false));

					// Calculate the SIRK of the binaural set based on both devices' SIRKs
					IReadOnlyCollection<byte> binaruralSetIdentityResolvingKey =
							_algorithm.GenerateBinauralSetIdentityResolvingKey(
									myProvisionedSetIdentityResolvingKey,
									theOtherSideProvisionedSetIdentityResolvingKey);

					SetOppositeSideBinauralSetIdentityResolvingKey(binaruralSetIdentityResolvingKey);
				}
			}
			else
			{
				// Without a peer IRK, the default IRK is written for both keys; the binaural one
				// is stored only if supported.
				SetOppositeSideIdentityResolvingKey(_defaultIRKValue);
				SetOppositeSideBinauralSetIdentityResolvingKey(_defaultIRKValue);
			}

			bool otherSidePaired = true;
			// A peer that can accept bond keys receives the same keys this aid stores, so both
			// sides share one set. Any peer of this class qualifies, since the class implements
			// that interface.
			if (otherSidePairingInformation is IOppositeSidePairingServiceWithBondKeys
					otherSideOppositeSidePairingServiceWithBondKeys)
			{
				// No keys from the caller means this is the first side of the exchange. Keys are
				// generated from this aid's IRK and the peer's IRK reversed back out of
				// little-endian order. The peer is then handed these keys and uses them as given
				// instead of generating its own.
				if (bondKeys == null)
				{
					IIdentityResolvingKeyCollection myIdentityResolvingKey =
							_deviceConnection.AsBleSecurityManagerDeviceConnection()?
									.DeviceIdentity.IdentityResolvingKey;
					IdentityResolvingKeyCollection theOtherSideIdentityResolvingKey =
							new IdentityResolvingKeyCollection(
									otherSidePairingInformation.LittleEndianIdentityResolvingKey.Reverse());

					IBleDeviceBondKeys innerBondKeys = _algorithm.GenerateBondKeys(
							myIdentityResolvingKey,
							theOtherSideIdentityResolvingKey);
					// Rebuilt with a null first argument, carrying over only the long term key,
					// diversifier and random value from the generated keys.
					bondKeys = new BleDeviceBondKeys(
							null,
							innerBondKeys.LongTermKey,
							innerBondKeys.EncryptedDiversifier,
							innerBondKeys.RandomValue);
				}

				// Writes the bond keys shared by both sides to this AID
				SetBondKeys(bondKeys);

				// Committed before the peer is called. If the peer then reports failure, this
				// side's committed values are restored through the rollback in TryPairWithAsync.
				await _parameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

				otherSidePaired = await otherSideOppositeSidePairingServiceWithBondKeys
						.TryPairWithAsync(this, bondKeys)
						.ConfigureAwait(false);
			}
			else
			{
				// Side A aid is not Piccolo, so we don't need to send the Bond Keys to it
				// because Piccolo uses them to secure the b-network.
				await _parameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

				// We cause the opposite side to pair in return
				if (otherSidePairingInformation is IOppositeSidePairingService
						otherSideOppositeSidePairingService)
				{
					// The peer's nested call back into this instance returns true through
					// _isPairing, so only the peer's own outcome counts. If the peer implements
					// neither interface, the result stays true.
					otherSidePaired = await otherSideOppositeSidePairingService
							.TryPairWithAsync(this)
							.ConfigureAwait(false);
				}
			}

			// The return value is only the peer's outcome; this side's own writes signal failure
			// only by throwing.
			await _refreshContextCommand.RefreshAllContextsAsync().ConfigureAwait(false);

			return otherSidePaired;
		}

		/// <summary>
		/// Writes back each saved value through the normal setters and commits once.
		/// originalBleDeviceBondKeys must be non-null and carry a diversifier, since SetBondKeys
		/// dereferences both, and callers reach this method only after the snapshot is complete.
		/// </summary>
		private async Task ResetPairingData(
				int? originalPairedNfmiAddress,
				DeviceAddress originalPairedMacAddress,
				string originalPairedhearingAidId,
				IEnumerable<byte> originalIdentityResolvingKey,
				IEnumerable<byte> originalBinarualSetIdentityResolvingKey,
				IBleDeviceBondKeys originalBleDeviceBondKeys)
		{
			SetOppositeSideAidSerialNumberAsync(originalPairedhearingAidId);

			SetOppositeSideNfmiAddress(originalPairedNfmiAddress);

			SetOppositeSideIdentityResolvingKey(
					originalIdentityResolvingKey.ToList());

			SetOppositeSideBinauralSetIdentityResolvingKey(
					originalBinarualSetIdentityResolvingKey);

			SetOppositeSideBleMacAddress(
					originalPairedMacAddress);

			SetBondKeys(originalBleDeviceBondKeys);

			await _parameterAccess.CommitWritesAsync(true)
					.ConfigureAwait(false);
		}

		private async Task<bool> IsEitherAidATransmitter(
				IPairingInformation otherSidePairingInformation)
		{
			// This aid's CROS type is read first, and the peer is asked only when this aid is not
			// a transmitter.
			bool transmit =
					await GetCrosTypeAsync().ConfigureAwait(false)
							== CrosDeviceType.Transmitter;

			if (!transmit)
			{
				transmit =
						await otherSidePairingInformation.GetCrosTypeAsync().ConfigureAwait(false)
								== CrosDeviceType.Transmitter;
			}

			return transmit;
		}

		/// <summary>
		/// Loads every parameter the service needs in one ReadValuesAsync call and keeps the result
		/// until ResetCache; while a snapshot exists, calls return at once. The two set-IRK
		/// parameters are included only when the aid exposes both, which is why their getters check
		/// support before reading.
		/// </summary>
		private async Task CheckAndLoadParameterValuesAsync()
		{
			if (_parameterValues != null)
			{
				return;
			}

			List<ParameterIdentifier> parametersToLoad =
					new List<ParameterIdentifier>
					{
							_parameterProvider.SerialNumberParameterIdentifier,
							_parameterProvider.BleRadioMacAddressParameterIdentifier,
							_parameterProvider.NfmiAddressParameterIdentifier,
							_parameterProvider.CrosTypeParameterIdentifier,
							_parameterProvider.OppositeSideSerialNumberParameterIdentifier,
							_parameterProvider.OppositeSideBleMacAddressParameterIdentifier,
							_parameterProvider.OppositeSideNfmiAddressParameterIdentifier,
							_parameterProvider.OppositeSidePairedIdentityResolvingKeyIdentifier,
							_parameterProvider.LongTermKeyParameterIdentifier,
							_parameterProvider.EncryptedDiversifierParameterIdentifier,
							_parameterProvider.RandomValueParameterIdentifier
					};

			// If we work with a device that supports SIRK, we add the binaural set SIRK and the provisioned SIRK
			if (SupportsBinauralSetIdentityResolvingKey)
			{
				parametersToLoad.Add(
						_parameterProvider.OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier);
				parametersToLoad.Add(
						_parameterProvider.ProvisionedSetIdentityResolvingKeyParameterIdentifier);
			}

			_parameterValues = await _parameterAccess.ReadValuesAsync(parametersToLoad)
					.ConfigureAwait(false);
		}

		public async Task<string> GetAidPairingIdAsync()
		{
			await CheckAndLoadParameterValuesAsync().ConfigureAwait(false);

			// This serial number is the pairing ID a peer stores as its opposite-side serial.
			return (string)_parameterValues[_parameterProvider.SerialNumberParameterIdentifier];
		}

		public async Task<int?> GetNfmiAddressAsync()
		{
			await CheckAndLoadParameterValuesAsync().ConfigureAwait(false);

			return (int?)_parameterValues[_parameterProvider.NfmiAddressParameterIdentifier];
		}

		public async Task<DeviceAddress> GetBleMacAddressAsync()
		{
			await CheckAndLoadParameterValuesAsync().ConfigureAwait(false);

			// The MAC parameter is stored as a byte list and converted to a DeviceAddress here.
			return (_parameterValues[_parameterProvider.BleRadioMacAddressParameterIdentifier]
					as List<byte>).ToDeviceAddress();
		}

		/// <summary>
		/// Gets the littleEndianIdentityResolvingKey.
		/// </summary>
		/// <value>The littleEndianIdentityResolvingKey.</value>
		public IEnumerable<byte> LittleEndianIdentityResolvingKey =>
				_deviceConnection
						.AsBleSecurityManagerDeviceConnection()
						?
						.DeviceIdentity
						.IdentityResolvingKey?
						.Reverse();

		public async Task<CrosDeviceType> GetCrosTypeAsync()
		{
			await CheckAndLoadParameterValuesAsync().ConfigureAwait(false);

			// The CROS type is stored as a string and mapped with ToCrosType.
			return ((string)_parameterValues[_parameterProvider.CrosTypeParameterIdentifier]).ToCrosType();
		}

		#region OppositeSideAidSerialNumber

		/// <summary>
		/// Gets aid serial number of the opposite side hearing aid in the pair.
		/// </summary>
		/// <value>The aid serial number.</value>
		public async Task<string> GetOppositeSideAidSerialNumberAsync()
		{
			await CheckAndLoadParameterValuesAsync().ConfigureAwait(false);

			return (string)_parameterValues[_parameterProvider.OppositeSideSerialNumberParameterIdentifier];
		}

		/// <summary>
		/// Sets the other side aid serial number.
		/// </summary>
		/// <param name="newValue">The new value for the current hearing aid.</param>
		private void SetOppositeSideAidSerialNumberAsync(string newValue)
		{
			// Like every setter here, this only calls WriteValues with the digital-only option;
			// callers follow with CommitWritesAsync. The snapshot is updated so later reads see
			// the new value without reloading.
			_parameterAccess.WriteValues(
					new DigitalInstrumentValues
					{
							{ _parameterProvider.OppositeSideSerialNumberParameterIdentifier, newValue }
					},
					MirroredParameterOption.DigitalOnly);

			UpdateLocalCache(_parameterProvider.OppositeSideSerialNumberParameterIdentifier, newValue);
		}

		#endregion OppositeSideAidSerialNumber

		#region NFMIAddress

		public async Task<int?> GetOppositeSideNfmiAddressAsync()
		{
			await CheckAndLoadParameterValuesAsync().ConfigureAwait(false);

			return (int?)_parameterValues[_parameterProvider.OppositeSideNfmiAddressParameterIdentifier];
		}

		private void SetOppositeSideNfmiAddress(int? newValue)
		{
			_parameterAccess.WriteValues(
					new DigitalInstrumentValues
					{
							{ _parameterProvider.OppositeSideNfmiAddressParameterIdentifier, newValue }
					},
					MirroredParameterOption.DigitalOnly);

			UpdateLocalCache(_parameterProvider.OppositeSideNfmiAddressParameterIdentifier, newValue);
		}

		#endregion NFMIAddress

		#region MacAddress

		public async Task<DeviceAddress> GetOppositeSideBleMacAddressAsync()
		{
			await CheckAndLoadParameterValuesAsync().ConfigureAwait(false);

			return (_parameterValues[_parameterProvider.OppositeSideBleMacAddressParameterIdentifier]
					as List<byte>).ToDeviceAddress();
		}

		private void SetOppositeSideBleMacAddress(DeviceAddress newValue)
		{
			// Stored as a byte list, the same shape GetOppositeSideBleMacAddressAsync converts
			// back into a DeviceAddress.
			List<byte> newAddress = newValue.ToBytesList();

			_parameterAccess.WriteValues(
					new DigitalInstrumentValues
					{
							{ _parameterProvider.OppositeSideBleMacAddressParameterIdentifier, newAddress }
					},
					MirroredParameterOption.DigitalOnly);

			UpdateLocalCache(_parameterProvider.OppositeSideBleMacAddressParameterIdentifier, newAddress);
		}

		#endregion MacAddress

		#region OppositeSidePairedIdentityResolvingKey

		public async Task<IEnumerable<byte>> GetOtherSideIdentityResolvingKeyAsync()
		{
			await CheckAndLoadParameterValuesAsync().ConfigureAwait(false);

			// The key is stored as integers, and each is cast back to a byte keeping its low 8
			// bits, so 300 would read as 44.
			return (_parameterValues[_parameterProvider.OppositeSidePairedIdentityResolvingKeyIdentifier]
					as IEnumerable<int>)
					.Select(x => (byte)x);
		}

		private void SetOppositeSideIdentityResolvingKey(IEnumerable<byte> newValue)
		{
			// Bytes are widened to ints to match the stored shape, and the same lazy sequence goes
			// to both the write and the cache.
			var value = newValue.Select(x => (int)x);

			_parameterAccess.WriteValues(
					new DigitalInstrumentValues
					{
							{ _parameterProvider.OppositeSidePairedIdentityResolvingKeyIdentifier, value }
					},
					MirroredParameterOption.DigitalOnly);

			UpdateLocalCache(_parameterProvider.OppositeSidePairedIdentityResolvingKeyIdentifier, value);
		}

		#endregion OppositeSidePairedIdentityResolvingKey

		#region Bond Keys

		public async Task<IEnumerable<byte>> GetLongTermKeyAsync()
		{
			await CheckAndLoadParameterValuesAsync().ConfigureAwait(false);

			return (_parameterValues
					[_parameterProvider.LongTermKeyParameterIdentifier]
					as IEnumerable<int>)
					.Select(x => (byte)x);
		}

		public async Task<int> GetEncryptedDiversifierAsync()
		{
			await CheckAndLoadParameterValuesAsync().ConfigureAwait(false);

			return (int)_parameterValues
					[_parameterProvider.EncryptedDiversifierParameterIdentifier];
		}

		public async Task<IEnumerable<byte>> GetRandomNumberBondKeyAsync()
		{
			await CheckAndLoadParameterValuesAsync()
					.ConfigureAwait(false);

			return (_parameterValues
					[_parameterProvider.RandomValueParameterIdentifier]
					as IEnumerable<int>)
					.Select(x => (byte)x);
		}

		private void SetBondKeys(IBleDeviceBondKeys bondKeys)
		{
			// Throws if bondKeys, its LongTermKey or its RandomValue is null, or if
			// EncryptedDiversifier has no value. All three keys are written in one WriteValues
			// call and then mirrored into the snapshot.
			var longTermKey = bondKeys.LongTermKey
					.Select(x => (int)x);
			var randVal = bondKeys.RandomValue
					.Select(x => (int)x);
			int ediv = bondKeys.EncryptedDiversifier.Value;

			_parameterAccess.WriteValues(
					new DigitalInstrumentValues
					{
							{ _parameterProvider.LongTermKeyParameterIdentifier, longTermKey },
							{ _parameterProvider.EncryptedDiversifierParameterIdentifier, ediv },
							{ _parameterProvider.RandomValueParameterIdentifier, randVal }
					},
					MirroredParameterOption.DigitalOnly);

			UpdateLocalCache(_parameterProvider.LongTermKeyParameterIdentifier, longTermKey);
			UpdateLocalCache(_parameterProvider.EncryptedDiversifierParameterIdentifier, ediv);
			UpdateLocalCache(_parameterProvider.RandomValueParameterIdentifier, randVal);
		}

		#endregion Bond Keys

		#region OppositeSideBinauralSetIdentityResolvingKey

		public async Task<IEnumerable<byte>> GetOppositeSideBinauralSetIdentityResolvingKeyAsync()
		{
			// Without set-IRK support nothing is read and the 16-byte default set IRK is returned,
			// so callers need no support check of their own.
			if (SupportsBinauralSetIdentityResolvingKey)
			{
				await CheckAndLoadParameterValuesAsync().ConfigureAwait(false);

				return _parameterValues[
								_parameterProvider
										.OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier]
						as IEnumerable<byte>;
			}

			return _defaultSetIRKValue;
		}

		public async Task<IEnumerable<byte>> GetProvisionedSetIdentityResolvingKeyAsync()
		{
			if (SupportsBinauralSetIdentityResolvingKey)
			{
				await CheckAndLoadParameterValuesAsync().ConfigureAwait(false);

				return _parameterValues[
								_parameterProvider
										.ProvisionedSetIdentityResolvingKeyParameterIdentifier]
						as IEnumerable<byte>;
			}

			return _defaultSetIRKValue;
		}

		private void SetOppositeSideBinauralSetIdentityResolvingKey(IEnumerable<byte> newValue)
		{
			// On an aid without the set-IRK parameters, the write and cache update are skipped.
			if (SupportsBinauralSetIdentityResolvingKey)
			{
				_parameterAccess.WriteValues(
						new DigitalInstrumentValues
						{
								{
										_parameterProvider.OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier,
										newValue
								}
						},
						MirroredParameterOption.DigitalOnly);

				UpdateLocalCache(
						_parameterProvider.OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier,
						newValue);
			}
		}

		/// <summary>
		/// Helper function to determine if this hearing aid supports the Binaural SIRK extension
		/// </summary>
		private bool SupportsBinauralSetIdentityResolvingKey
		{
			get
			{
				// Recomputed on every access from the aid's available parameter names, and both
				// set-IRK parameters must be present.
				List<ParameterIdentifier> availableSimpleParameters =
						_parameterAccess.AvailableSimpleParameterNames.ToList();

				return
						availableSimpleParameters.Contains(
								_parameterProvider.OppositeSideBinauralSetIdentityResolvingKeyParameterIdentifier)
						&&
						availableSimpleParameters.Contains(
								_parameterProvider.ProvisionedSetIdentityResolvingKeyParameterIdentifier);
			}
		}

		#endregion OppositeSideBinauralSetIdentityResolvingKey

		/// <summary>
		/// When no snapshot is loaded the value is not cached, and the next getter reloads every
		/// parameter through ReadValuesAsync.
		/// </summary>
		private void UpdateLocalCache<T>(ParameterIdentifier parameter, T value)
		{
			// Only update the local cache if it already contains the parameter. This is both an optimization and
			// iOS workaround. On iOS, the .NET Runtime does not know how to find the correct method to call because the
			// collection contains elements we do not necessarily use in this method.
			if (_parameterValues?.Contains(parameter) ?? false)
			{
				_parameterValues[parameter] = value;
			}
		}

		private void ResetCache()
		{
			// Forces the next getter to reload every parameter. IsPairedWithAsync and
			// TryPairWithAsync call it on both sides before reading.
			_parameterValues = null;
		}
	}
}
