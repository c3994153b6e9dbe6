/*
 * Captures the directionality mode position of a source directionality preset, and
 * UpdateDestination later writes it onto a destination preset. When the source preset or its mode
 * adjustment is null, the field keeps its default value. Nothing is written to a null destination.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Services.PresetMovement.Implementation
{
	internal class DirectionalityData
	{
		private readonly DirectionalityMode _directionalityMode;

		public DirectionalityData(IDirectionalityFeaturePreset directionalityFeaturePreset)
		{
			IAdjustment<DirectionalityMode> directionalityMode = directionalityFeaturePreset?.DirectionalityMode;

			if (directionalityMode != null)
			{
				_directionalityMode = directionalityMode.Position;
			}
		}

		public void UpdateDestination(IDirectionalityFeaturePreset destinationDirectionalityFeaturePreset)
		{
			if (destinationDirectionalityFeaturePreset != null)
			{
				RestoreDirectionalityMode(destinationDirectionalityFeaturePreset);
			}
		}

		private void RestoreDirectionalityMode(IDirectionalityFeaturePreset destinationDirectionalityFeaturePreset)
		{
			if (_directionalityMode != null)
			{
				// The mode is written through the even-if-disabled setter rather than by assigning
				// Position.
				destinationDirectionalityFeaturePreset.DirectionalityMode.SetPositionEvenIfDisabled(_directionalityMode);
			}
		}
	}
}
