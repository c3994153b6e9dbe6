using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.RemoteProgramming.Args;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.RemoteProgramming
{
	/// <summary>
	///     A manager class for managing cloud prespets.
	/// </summary>
	public class CloudPresetsManager : ICloudPresetsManager
	{
		#region ICloudPresetsManager Members

		/// <summary>
		/// Raised after a preset is finished loading into the current instrument.
		/// </summary>
		public event EventHandler<CustomPresetLoadedIntoCurrentInstrumentEventArgs> CustomPresetLoadedIntoCurrentInstrument;

		/// <summary>
		/// Raised whenever a valid currently loaded custom preset is about to be changed.
		/// A valid currently loaded custom preset is a preset that is loaded into either edge of the current device.
		/// Note that this will not be fired for presets changing between "Test Specific" presets and "My Changes".
		/// Presets changed by the user on the patient creation/edit screen loading into a patient (a Test Specific preset) will not cause this event to be raised because that is the current loaded preset.
		/// </summary>
		public event EventHandler<CustomPresetLoadedIntoCurrentInstrumentEventArgs> LoadedCustomPresetChanging;

		/// <summary>
		/// Raised after a preset is unloaded from the current instrument via user action.
		/// This occurs under 2 circumstances.
		/// 1) When "sync with office" is performed.
		/// 2) When the user reverses an "Apply" and decides not to change the fit and settings.
		/// </summary>
		public event EventHandler CustomPresetUnloadedFromCurrentInstrument;

		/// <summary>
		///		Raised when the automatic preset or automatic plan name of the current patient changes.
		/// </summary>
		public event EventHandler<CurrentPresetNameChangedEventArgs> CurrentPresetNameChanged;

		/// <summary>
		///		Raises the CurrentPresetNameChanged event.
		/// </summary>
		/// <param name="newPresetName">Parameter name to pass in the event args.</param>
		public void OnCurrentPresetNameChanged( string newPresetName )
		{
			// The sender passed is null, not this manager, so handlers must not depend on the
			// sender.
			CurrentPresetNameChanged?.Invoke( null, new CurrentPresetNameChangedEventArgs( newPresetName ) );
		}

		/// <summary>
		///     Unload a custom (or "cloud") preset from the current instrument.
		/// </summary>
		/// <param name="leftPresetLoadManager">
		///     Leftview device preset load manager
		/// </param>
		/// <param name="rightPresetLoadManager">
		///     Rightview device preset load manager
		/// </param>
		/// <param name="suppressEvent">
		///     Whether we'll suppress firing <see cref="CustomPresetUnloadedFromCurrentInstrument"/>
		///     after we do the loading.
		/// </param>
		public void UnloadCustomPreset( ICustomPresetLoadManager leftPresetLoadManager,
		                                ICustomPresetLoadManager rightPresetLoadManager,
		                                bool suppressEvent = false )
		{
			// A null manager counts as nothing unloaded. Both sides are always tried, because the
			// right side runs even when the left side has already unloaded.
			bool didUnload = leftPresetLoadManager?.UnloadCustomPreset() == true;
			didUnload |= rightPresetLoadManager?.UnloadCustomPreset() == true;

			// The event fires once when either side unloaded and not at all when neither did, even
			// if suppressEvent is false.
			if (didUnload && !suppressEvent)
			{
				CustomPresetUnloadedFromCurrentInstrument?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		///     Load a custom (or "cloud") preset into the current instrument.
		/// </summary>
		/// <param name="leftPresetLoadManager">
		///     Leftview device preset load manager
		/// </param>
		/// <param name="rightPresetLoadManager">
		///     Rightview device preset load manager
		/// </param>
		/// <param name="leftIgnoredParameters">
		///     HA2 Parameters to ignore while sending the command for the left device.
		/// </param>
		/// <param name="rightIgnoredParameters">
		///     HA2 Parameters to ignore while sending the command for the right device.
		/// </param>
		/// <param name="newCustomPresetIdentifier">
		///     The identifier of the preset we're going to change to.  This cannot be null.
		/// </param>
		/// <param name="oldCustomPresetIdentifier">
		///     The identifier of the preset we're switching away from.
		/// </param>
		public void LoadCustomPreset( ICustomPresetLoadManager leftPresetLoadManager,
		                              ICustomPresetLoadManager rightPresetLoadManager,
		                              IEnumerable<ParameterIdentifier> leftIgnoredParameters,
		                              IEnumerable<ParameterIdentifier> rightIgnoredParameters,
		                              string newCustomPresetIdentifier,
		                              string oldCustomPresetIdentifier )
		{
			// Raised before anything is checked, so it also fires when neither side ends up
			// loading the preset.
			LoadedCustomPresetChanging?.Invoke( this,
				new CustomPresetLoadedIntoCurrentInstrumentEventArgs( oldCustomPresetIdentifier, newCustomPresetIdentifier ) );

			// A side that is null or not ready is skipped silently and keeps its previous snapshot
			// identifier.
			if (leftPresetLoadManager?.IsReadyToLoadCustomPresets == true)
			{
				leftPresetLoadManager.LoadCustomPreset( newCustomPresetIdentifier, leftIgnoredParameters );
				// The identifier is recorded only after LoadCustomPreset returns. If that call
				// throws, the recorded preset stays the old one and the loaded event is not
				// raised.
				leftPresetLoadManager.CurrentlyLoadedCustomPresetSnapshotIdentifier = newCustomPresetIdentifier;
			}

			if (rightPresetLoadManager?.IsReadyToLoadCustomPresets == true)
			{
				rightPresetLoadManager.LoadCustomPreset( newCustomPresetIdentifier, rightIgnoredParameters );
				rightPresetLoadManager.CurrentlyLoadedCustomPresetSnapshotIdentifier = newCustomPresetIdentifier;
			}

			// Raised after both sides have been tried, whether or not either one actually loaded.
			CustomPresetLoadedIntoCurrentInstrument?.Invoke( this,
				new CustomPresetLoadedIntoCurrentInstrumentEventArgs( oldCustomPresetIdentifier, newCustomPresetIdentifier ) );
		}

		#endregion ICloudPresetsManager Members
	}
}
