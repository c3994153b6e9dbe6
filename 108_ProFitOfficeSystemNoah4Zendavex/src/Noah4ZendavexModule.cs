using System.Collections.Generic;
using System.Runtime.Versioning;
using ModuleApiProxyLib;
using ProFit.OfficeSystem.Noah4;
using SharedLib.Models;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.OfficeSystem.Noah4Zendavex
{
	// OfficeSystem implementation of Module returned on call from client to GetActiveModule
	[SupportedOSPlatform("windows")]
	internal class Noah4ZendavexModule : IModule, IIMCServerEx
	{
		private readonly bool _isSet;
		private readonly List<IProtocol> _protocols = new();
			
		/// <summary>
		/// A null module yields an empty instance whose IsSet is false and whose fields keep
		/// defaults.
		/// </summary>
		public Noah4ZendavexModule(SharedLib.Models.Module module)
		{
			_isSet = module != null;
			if (module != null)
			{
				ModuleId = module.ModuleId;
				Name = module.Name;
				Path = module.Path;
				IMCServer = module.IMCServer;
				// Each protocol keeps only its number.
				foreach (var protocol in module.Protocols)
				{
					_protocols.Add(new Noah4ZendavexProtocol(protocol.Number));
				}
			}
		}

		public int ModuleId { get; set; }
		public string Name { get; set; }
		public string Path { get; set; }
		public string IMCServer { get; }
		public List<IProtocol> Protocols => _protocols;

		/// <summary>
		/// Data and result pass in and are overwritten with the service's reply, so callers see the
		/// response values.
		/// </summary>
		public void CommandEx(int commandID, int info, ref object data, ref int result)
		{
			var serverCmd = new IMCServerCommand { CommandID = commandID, Info = info, Result = result, Data = data };
			var response = AsyncHelper.RunSync(async () =>
			{
				return await ModuleApiLib.Instance.IMCCommand(serverCmd);
			});

			result = response.Result;
			data = response.Data;
		}

		// called after module is Closed to clean-up any module-specific resources
		public void Stop()
		{
			AsyncHelper.RunSync(ModuleApiLib.Instance.StopIMCServer);
			// Clearing the active client after stop keeps later commands from reaching a closed
			// module.
			Noah4ZendavexApi.SetActiveImcClient(null, null);
		}

		public void LaunchIMCModule(IIMCClient imcClient)
		{
			// Register the client before launching so it is already active when the module starts.
			Noah4ZendavexApi.SetActiveImcClient(imcClient, this);

			AsyncHelper.RunSync(async () =>
			{
				return await ModuleApiLib.Instance.LaunchIMC(Noah4ZendavexApi.FromModule(imcClient.Module));
			});
		}

		// catch all method added in MIT Noah Api version 2, when module is set to something other
		// than empty module (created when IMCClient.Module is called)
		public bool IsSet()
		{
			return _isSet;
		}
	}
}
