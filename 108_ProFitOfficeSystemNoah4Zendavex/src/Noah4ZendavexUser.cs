/*
 * Adapts a service user record to IUser, exposing name and initials and relaying setup data
 * through blocking module API calls.
 */
using System.Runtime.Versioning;
using ModuleApiProxyLib;
using ProFit.OfficeSystem.Noah4;
using SharedLib.Models;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.OfficeSystem.Noah4Zendavex
{
	[SupportedOSPlatform("windows")]
	internal class Noah4ZendavexUser(User user) : IUser
	{
		private readonly User _user = user;

		public string Name { get; } = user?.Name;
		public string Initials { get; } = user?.Initials;

		public byte[] GetSetupData()
		{
			return AsyncHelper.RunSync(ModuleApiLib.Instance.GetUserSetupData);
		}

		public void SetSetupData(byte[] data)
		{
			AsyncHelper.RunSync(async () =>
			{
				await ModuleApiLib.Instance.SetUserSetupData(data);
			});
		}

		/// <summary>
		/// Reports false when built from a null record; Name and Initials are then null too.
		/// </summary>
		public bool IsSet()
		{
			return _user != null;
		}
	}
}
