namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    using System.Collections.Generic;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Logging;

    /// <summary>
    /// The chip's boot loader over its processing cores, each reached through the command set of its container. The
    /// protocol offers it among its commands; nothing in this source asks it for more yet.
    /// </summary>
    public class EzarioBootLoader
    {
        private readonly IReadOnlyDictionary<EzarioCore, ComponentContainer> _cores;

        private readonly ICategorizedLogger _logger;

        public EzarioBootLoader(IReadOnlyDictionary<EzarioCore, ComponentContainer> cores, ICategorizedLogger logger)
        {
            this._cores = cores;
            this._logger = logger;
        }
    }
}
