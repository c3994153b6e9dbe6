/*
 * Creates ActiveProgrammer instances for programmer descriptions, but only for types it accepts.
 * The constructor stores the shared dependencies that are passed to every programmer it creates.
 * CreateActiveProgrammer checks the description's type, obtains a communications UI from the
 * supplied delegate and then builds the programmer. It throws for any type that is not accepted.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.Framework.Communications.ProgrammerManagement
{
    internal class ActiveProgrammerFactory : IActiveProgrammerFactory
    {
        private readonly IPatientDataProvider _patientDataProvider;
        private readonly IProgrammerStatusUpdater _statusUpdater;
        /// <summary>
        /// Types accepted in addition to Remote and the null-programmer type, which are accepted
        /// even when this list is empty.
        /// </summary>
        private readonly IList<ProgrammerType> _allowedTypes;
        private readonly ICommunicationsServiceProviderFactory _serviceProviderFactory;
        private readonly IBeginInvoke _beginInvoke;
        /// <summary>
        /// Stored without a check here, but the ActiveProgrammer constructor rejects a null
        /// delegate, so a null value only fails when a programmer is created.
        /// </summary>
        private readonly Func<ICloudRemoteSessionConnectionManager> _getCloudRemoteSessionConnectionManager;

        internal ActiveProgrammerFactory(ICommunicationsServiceProviderFactory serviceProviderFactory, IBeginInvoke beginInvoke, IPatientDataProvider patientDataProvider, 
            IList<ProgrammerType> allowedProgrammerTypes, IProgrammerStatusUpdater statusUpdater, Func<ICloudRemoteSessionConnectionManager> getCloudRemoteSessionManager)
        {
            _patientDataProvider = patientDataProvider;
            _statusUpdater = statusUpdater;
            _serviceProviderFactory = serviceProviderFactory.ThrowIfNull(nameof(serviceProviderFactory));
            _beginInvoke = beginInvoke.ThrowIfNull(nameof(beginInvoke));
            _allowedTypes = allowedProgrammerTypes.ThrowIfNull(nameof(allowedProgrammerTypes));
            _getCloudRemoteSessionConnectionManager = getCloudRemoteSessionManager;
        }

        /// <summary>
        /// The UI delegate is only invoked after the type check passes, so no UI is obtained for a
        /// rejected type.
        /// </summary>
        public IActiveProgrammer CreateActiveProgrammer(IProgrammerInformation programmerInformation, Func<ICommunicationsUI> getCommunicationsUi)
        {
            getCommunicationsUi.ThrowIfNull(nameof(getCommunicationsUi));
            
            programmerInformation.ThrowIfNull(nameof(programmerInformation));
            // Example: with an empty allowed list, a Remote description or the null-programmer
            // description is still created, while any other type reaches the throw below.
            if (_allowedTypes.Contains(programmerInformation.ProgrammerType) || programmerInformation.ProgrammerType == ProgrammerType.Remote || programmerInformation.ProgrammerType == ProgrammerInformation.NullProgrammerInformation.NullProgrammerType)
            {
                return new ActiveProgrammer(programmerInformation, getCommunicationsUi(), _patientDataProvider, _statusUpdater, _beginInvoke, _serviceProviderFactory, _getCloudRemoteSessionConnectionManager);
            }

            throw new ArgumentOutOfRangeException($"The supplied {nameof(programmerInformation)} is for a {nameof(ProgrammerType)} that is not currently allowed. Value: {programmerInformation.ProgrammerType.Name}");
        }
    }
}
