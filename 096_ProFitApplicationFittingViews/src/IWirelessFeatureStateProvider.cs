using System;
using PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation.Enums;

namespace ProFit.Application.FittingViews
{
	/// <summary>
	/// Provides the states for wireless-related features
	/// </summary>
	public interface IWirelessFeatureStateProvider
	{
		/// <summary>
		/// Occurs when the SCIF state changes
		/// </summary>
		event EventHandler ScifStateChanged;
		/// <summary>
		/// Occurs when the Patient BLE blocked state changes
		/// </summary>
		event EventHandler IsPatientBleBlockedChanged;


		/// <summary>
		/// Gets a boolean value representing whether SCIF is enabled (Hello-SCIF)
		/// </summary>
		bool IsScifEnabled { get; }
		/// <summary>
		/// Gets a boolean value representing whether SCIF is allowed
		/// </summary>
		bool IsScifAllowed { get; }
		/// <summary>
		/// Gets the compatibility state of the current fitting configuration
		/// </summary>
		ScifCompatibility ScifCompatibility { get; }

		/// <summary>
		/// Gets a value indicating whether Patient BLE blocked status is available
		/// </summary>
		bool IsPatientBleBlockedAvailable { get; }
		/// <summary>
		/// Gets a boolean value indicating whether the Patient BLE is blocked
		/// </summary>
		bool IsPatientBleBlocked { get; }
	}
}
