/*
 * Finds the first message in a batch that starts with the remote fitting protocol prefix and
 * passes it to the remote fitting message manager. Messages without the prefix, and any later
 * matching ones, are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using ProFit.Host.Common.Interfaces;
using static PRINOZO.Common.Extensions.System.ObjectExtensions;
using static ProFit.Host.Common.RemoteFitting.RemoteFittingApplicationHelper;

namespace ProFit.Host.Common.ApplicationMessaging
{
	public class ApplicationMessageHandler : IApplicationMessageHandler
	{
		private readonly IRemoteFittingMessageManager _remoteFittingMessageManager;

		public ApplicationMessageHandler(IRemoteFittingMessageManager remoteFittingMessageManager)
		{
			_remoteFittingMessageManager = remoteFittingMessageManager.ThrowIfNull(nameof(remoteFittingMessageManager));
		}

		public void HandleMessages(IEnumerable<string> messages)
		{
			var remoteFittingInitiationMessage = messages.FirstOrDefault(IsRemoteFittingInitiationAction);
			if (remoteFittingInitiationMessage != null)
			{
				// Passing false sends the request down the running-application path rather than
				// the startup path.
				_remoteFittingMessageManager.HandleRemoteFittingInitiationMessage(remoteFittingInitiationMessage, false);
			}
		}
	}
}
