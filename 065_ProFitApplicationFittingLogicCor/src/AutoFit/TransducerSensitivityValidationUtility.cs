using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace ProFit.Application.FittingLogicCore.AutoFit
{
	/// <summary>
	/// Checks the transducer sensitivities a resistive-ID receiver reports before an auto fit measures with them.
	/// No valid range per receiver matrix is known, so no range is applied: a sensitivity is valid when it is
	/// present and every level is a number.
	/// </summary>
	public static class TransducerSensitivityValidationUtility
	{
		public static bool IsReceiverSensitivityValid(Spectrum receiverSensitivity, Matrix receiverMatrix)
		{
			return HasFiniteLevels(receiverSensitivity);
		}

		public static bool IsInwardFacingMicrophoneSensitivityValid(Spectrum inwardFacingMicrophoneSensitivity, Matrix receiverMatrix)
		{
			return HasFiniteLevels(inwardFacingMicrophoneSensitivity);
		}

		private static bool HasFiniteLevels(Spectrum sensitivity)
		{
			return sensitivity != null && sensitivity.Levels.Count > 0 && sensitivity.Levels.All(double.IsFinite);
		}
	}
}
