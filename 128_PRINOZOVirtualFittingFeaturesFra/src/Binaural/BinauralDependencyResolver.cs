using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;

namespace PRINOZO.VirtualFitting.Binaural.Framework
{
    /// <summary>
    /// Links the components of the two hearing aids of a binaural fitting: each member marked
    /// <see cref="NeedsBinauralDependencyAttribute"/> on one side is set to the matching component of the other side,
    /// then every <see cref="IBinauralDependencyResolutionListener"/> of both sides is told.
    /// </summary>
    public static class BinauralDependencyResolver
    {
        public static void Resolve(IEnumerable<object> masterComponents, IEnumerable<object> slaveComponents, ICategorizedLogger logger)
        {
            var master = masterComponents.Where(component => component != null).ToList();
            var slave = slaveComponents.Where(component => component != null).ToList();
            foreach (var component in master)
                DependencyResolver.ResolveSingle<NeedsBinauralDependencyAttribute, INotBinauralListener>(component, slave, logger: logger);
            foreach (var component in slave)
                DependencyResolver.ResolveSingle<NeedsBinauralDependencyAttribute, INotBinauralListener>(component, master, logger: logger);
            foreach (var listener in master.Concat(slave).OfType<IBinauralDependencyResolutionListener>())
                listener.OnDependenciesResolved();
        }

        /// <summary>
        /// Implemented by nothing: the resolver's own notification, which calls <see cref="IDependencyResolutionListener"/>,
        /// stays silent, since the binaural listeners are told through their own interface once both sides are linked.
        /// </summary>
        private interface INotBinauralListener : IDependencyResolutionListener
        {
        }
    }
}
