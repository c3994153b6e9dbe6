/*
 * Turns one instrument's details into display strings: product name, serial numbers, firmware,
 * user control, circuit, microphone, receiver and acoustic options. DetailsChanged signals that
 * these strings may have changed.
 */
using System.Collections.Generic;
using ProFit.Framework.Communications;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System;
using System.Diagnostics.CodeAnalysis;
using ProFit.Resources.GlobalResources;

namespace ProFit.Application.FittingLogicCore
{
	public interface IFittingInstrumentDetailsDisplayAdapter
	{
		event EventHandler DetailsChanged;

		/// <summary>
		/// All parameters are optional. By default the name includes tier and style, leaves out the
		/// CROS part, and does not use the other side's adapter.
		/// </summary>
		string GetMarketedProductName(bool includeTierWhenApplicable = true, bool includeStyle = true, CrosTypeProductNameFormat crosFormat = CrosTypeProductNameFormat.Exclude, IFittingInstrumentDetailsDisplayAdapter otherSideDisplayAdapter = null);

		string SerialNumber { get; }
		string OtherSideSerialNumber { get; }

		string GetFirmwareVersion(bool simplified);

		string GetUserControl();
		string GetCircuit();
		string GetMicrophone();
		string GetReceiverMatrix();
		string GetReceiverCableLength();
		/// <summary>
		/// Returns a sequence of strings, with no earbud suffix and with vent measurements shown
		/// unless told otherwise.
		/// </summary>
		IEnumerable<string> GetEarpieceAcousticOptions(bool includeEarbudSuffix = false, bool showVentMeasurements = true);
		/// <summary>
		/// Passing the other side's adapter is optional, and it defaults to null.
		/// </summary>
		IEnumerable<string> GetCurrentlyPairedAccessories(IFittingInstrumentDetailsDisplayAdapter otherSideDisplayAdapter = null);
	}
}
