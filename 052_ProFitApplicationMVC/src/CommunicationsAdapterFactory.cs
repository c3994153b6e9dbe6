/*
 * Creates one CommunicationsAdapter for each communications manager it is handed. Every adapter
 * shares the controller and the begin-invoke dispatcher given at construction. The communications
 * UI comes from a delegate called at each creation, so each adapter gets whatever UI the delegate
 * returns at that moment.
 */
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using System;

namespace ProFit.Application.MVC
{
    public class CommunicationsAdapterFactory : ICommunicationsServiceProviderFactory
    {
        private readonly Func<ICommunicationsUI> _getCommunicationsUi;
        private readonly ICommunicationsController _commController;
        private readonly IBeginInvoke _beginInvoke;

        public CommunicationsAdapterFactory(ICommunicationsController commController,  Func<ICommunicationsUI> getCommunicationsUi, 
            IBeginInvoke beginInvoke)
        {
            _getCommunicationsUi = getCommunicationsUi;
            _commController = commController.ThrowIfNull("commController");
            _beginInvoke = beginInvoke.ThrowIfNull("beginInvoke");
        }

        public ICommunicationsServiceProvider GetCommunicationsServiceProvider(ICommunicationsManager communicationsManager)
        {
            // A null manager is rejected by the adapter's constructor.
            return new CommunicationsAdapter(communicationsManager, _commController, _getCommunicationsUi(), _beginInvoke);
        }
    }
}
