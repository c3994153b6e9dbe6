using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.MVC;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using ProFit.Resources.GlobalResources;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using System.Linq;

namespace ProFit.Application.GlobalViews.Utils
{
	public static class SessionCompatibilityExtensions
	{
		public static bool IsIncompatible(this SessionCompatibility compatibility)
		{
			return compatibility == SessionCompatibility.Incompatible ||
				compatibility == SessionCompatibility.IncompatibleCros;
		}
	}

	public class SessionCompatibilityHelper
	{
		/// <summary>
		/// Returns Incompatible as soon as any fitting fails a check; otherwise combines the
		/// per-side results: any Incompatible wins, all SessionConnect gives SessionConnect, and a
		/// mix of SwapFit and SessionConnect gives SwapFit.
		/// </summary>
		public static SessionCompatibility GetSessionCompatibility(
			IReadOnlyPair<IOfficeSystemFitting> fittings,
			IReadOnlyPair<IDetectedAid> selectedAids)
		{
			var log = BasicLogManager.GetLogger("SessionCompatibilityHelper");
			var pair = new Pair<SessionCompatibility?>();

			foreach (var fitting in fittings)
			{
				if (fitting.Side == Side.Unknown)
				{
					// This will happen with pre-transmitter files (the fittings metadata had no sides).
					log.Warn("Saved fitting session has invalid side.", null);
					return SessionCompatibility.Incompatible;
				}

				// Fittings whose side has no selected aid are skipped and add nothing to the
				// per-side results.
				IDetectedAid selectedAid = selectedAids[fitting.Side];
				if (selectedAid != null)
				{
					var fittingStateSerializer = fitting.Data as IFittingStateSerializer;
					if (fittingStateSerializer == null)
					{
						// Newer session payload didn't have a FittingStateSerializer at index 0 (thus what is
						// put in our fittingStateSerializer here isn't valid, causing an exception).
						log.Warn($"Saved fitting session has invalid fitting state serializer ({fitting.Data}).", null);
						return SessionCompatibility.Incompatible;
					}

					if (!fittingStateSerializer.HacIsValid)
					{
						log.Warn($"Saved fitting session has invalid HAC ({fitting.Data}).", null);
						return SessionCompatibility.Incompatible;
					}

					if (!fittingStateSerializer.DeserializedWasSideOriginallyLive)
					{
						// Can't resume connection to a scratch state device (scratch state would need to be
						// applied, which we assume is a precursor step that has happened prior to tacking -
						// otherwise scratch state or SwapFit / Clone wouldn't be allowed). Therefore, consider
						// it incompatible.
						return SessionCompatibility.Incompatible;
					}

					IVirtualHearingAidCompatibilityData compatibilityData = null;
					// Reading CompatibilityData may deserialize and throw; any exception is
					// treated as Incompatible rather than passed on.
					try
					{
						compatibilityData = fittingStateSerializer.CompatibilityData;
						if (compatibilityData == null)
						{
							log.Warn("Saved fitting session has null CompatibilityData.", null);
							return SessionCompatibility.Incompatible;
						}

						if (compatibilityData.HearingAidConfiguration == null)
						{
							log.Warn("Saved fitting session has null HearingAidConfiguration in CompatibilityData.",
								null);
							return SessionCompatibility.Incompatible;
						}
					}
					catch
					{
						log.Warn("Saved fitting session threw CompatibilityData deserialization error.", null);
						return SessionCompatibility.Incompatible;
					}

					var side = fitting.Side;

					// A transmitter aid with a non-receiver fitting records no result for that
					// side, so a session holding only such sides ends up with an empty pair.
					if (selectedAid.CrosType ==
						CrosDeviceType.Transmitter) // *vs*, e.g., IsHearingAidCros, as both CROS and HA can be hit simultaneously
					{
						// A transmitter aid can only fail here when the saved fitting was a CROS
						// receiver.
						if (fittingStateSerializer.DeserializedCrosType != CrosDeviceType.Receiver)
						{
							// Treat non-CROS, as well as transmitter, as a potentially legit target
							continue;
						}

						return SessionCompatibility.IncompatibleCros;
					}

					var compatibilityChecker = selectedAid.GetCompatibilityChecker();
					if (compatibilityChecker.IsSwapFitCompatibleWith(compatibilityData, false))
					{
						// Don't let non swap-fit compatible devices use Swap Fit
						pair[side] = SessionCompatibility.SwapFit;
					}
					else if (compatibilityChecker.IsSessionConnectCompatibleWith(compatibilityData))
					{
						// Don't let non session-connect compatible devices use Session Connect
						pair[side] = SessionCompatibility.SessionConnect;
					}
					else
					{
						// We won't need to do additional challenges to discover swap fit compatibility, as currently
						// swap fit compatibility is a subset of session connect compatibility
						pair[side] = SessionCompatibility.Incompatible;
					}
				}
			}

			// An empty pair, when no fitting side matched a selected aid or every match was
			// skipped, counts as Incompatible.
			if (!pair.Any())
			{
				// Pair may be empty if session fittings and device pair don't match
				return SessionCompatibility.Incompatible;
			}

			if (pair.Any(c => c == SessionCompatibility.Incompatible))
			{
				return SessionCompatibility.Incompatible;
			}

			if (pair.All(c => c == SessionCompatibility.SessionConnect))
			{
				return SessionCompatibility.SessionConnect;
			}

			return SessionCompatibility.SwapFit;
		}
	}
}
