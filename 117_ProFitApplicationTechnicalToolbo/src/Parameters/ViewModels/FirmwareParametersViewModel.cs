/*
 * Holds the firmware parameter view for each supported side of a fitting. Initialize builds one
 * side view model per supported side from that instrument's serialization orchestrator, read-only
 * parameter cache and parameter descriptions. Descriptions come from a web service once per
 * firmware configuration and are cached in a static dictionary shared by all instances. Dispose
 * releases the side view models before the base.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Parameters.Interfaces;
using Newtonsoft.Json;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using System.Net.Http;

namespace ProFit.Application.TechnicalToolbox.Parameters.ViewModels
{
	public class FirmwareParametersViewModel : SideAwareViewModel
	{
		public override string Title => "Firmware Parameters";
		/// <summary>
		/// Null until Initialize has run.
		/// </summary>
		public FirmwareParametersSideViewModel LeftFirmwareParameters => _firmwareParametersViewModels?[FittingSide.Left];
		public FirmwareParametersSideViewModel RightFirmwareParameters => _firmwareParametersViewModels?[FittingSide.Right];

		private const string MELVEREX_PARMETER_DESCRIPTION_URI = "https://parameters.example/api/v0/lpi-parameter-search/get-descriptions";
		private Pair<FirmwareParametersSideViewModel> _firmwareParametersViewModels;
		/// <summary>
		/// Keyed by the firmware configuration version string. Because it is shared across
		/// instances, a later fitting with the same configuration skips the request.
		/// </summary>
		private static readonly Dictionary<string, IDictionary<string, string>> _parameterDescriptions = new Dictionary<string, IDictionary<string, string>>();

		public FirmwareParametersViewModel( FittingModel fittingModel ) : base(fittingModel)
		{
		}

		protected override void Dispose( bool disposing )
		{
			if (_firmwareParametersViewModels != null)
			{
				foreach (var firmwareParametersViewModel in _firmwareParametersViewModels)
				{
					firmwareParametersViewModel?.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		public void Initialize( FittingSide supportedSide )
		{
			// Each call replaces the pair without disposing earlier side view models.
			_firmwareParametersViewModels = new Pair<FirmwareParametersSideViewModel>();
			foreach (var side in supportedSide.GetSingleSideIterator())
			{
				var instrument = FittingModel.FittingInstruments[side];
				var parameterDescriptions = GetParameterDescriptions(instrument.VirtualHearingAid.FirmwareConfigurationVersion.ToString());
				// When the controller has no firmware control, the side view model receives a null
				// cache.
				_firmwareParametersViewModels[side] = new FirmwareParametersSideViewModel(instrument, instrument.VirtualHearingAid.SerializationOrchestrator, instrument.MarketedHearingAidController.HearingAidController.FirmwareControl?.GetComponent<IReadOnlyParameterCache>(), parameterDescriptions);
			}
		}

		//Grabs the parameter descriptions from the CFP->LPI web service
		private static IDictionary<string, string> GetParameterDescriptions( string fwConfig )
		{
			if (!_parameterDescriptions.ContainsKey(fwConfig))
			{
				try
				{
					var jsonData = GetJsonHttpResponse(MELVEREX_PARMETER_DESCRIPTION_URI + $"?fwconfig={fwConfig}");
					// The template array only tells DeserializeAnonymousType the expected shape: a
					// JSON array of objects with name and description.
					var dummyItems = new[] { new { name = string.Empty, description = string.Empty } };
					var items = JsonConvert.DeserializeAnonymousType(jsonData, dummyItems);
					// ToDictionary throws on a repeated name, which lands in the catch.
					_parameterDescriptions.Add(fwConfig, items.ToDictionary(kvp => kvp.name, kvp => kvp.description));
				}
				catch
				{
					// Failures are not cached, so the next call for this configuration sends the
					// request again. Until then the side gets no descriptions.
					return new Dictionary<string, string>();
				}
			}
			return _parameterDescriptions[fwConfig];
		}

		private static string GetJsonHttpResponse( string uri )
		{
			// Sends the process's default credentials with the request.
			var httpClientHandler = new HttpClientHandler() {UseDefaultCredentials = true};
			using ( var client = new HttpClient(httpClientHandler) )
			using ( var response = client.GetAsync(uri).Result )
			{
				// A non-success status throws here, and the caller's catch turns it into an empty
				// dictionary. Both Result calls block the calling thread until the response and
				// its body arrive.
				response.EnsureSuccessStatusCode();
				return response.Content.ReadAsStringAsync().Result;
			}
		}
	}
}
