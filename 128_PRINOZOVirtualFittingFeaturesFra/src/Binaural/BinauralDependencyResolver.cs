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
                ResolveSingle(component, slave, logger);
            foreach (var component in slave)
                ResolveSingle(component, master, logger);
            foreach (var listener in master.Concat(slave).OfType<IBinauralDependencyResolutionListener>())
                listener.OnDependenciesResolved();
        }

        /// <summary>
        /// A member whose partner the other side does not hold stays unset: the components that ask the other side for
        /// what is optional on their own (the target match service's frequency translation modeling, the preset movement
        /// service's and directionality's environment classification) read that partner as possibly null.
        /// </summary>
        private static void ResolveSingle(object component, IEnumerable<object> otherSide, ICategorizedLogger logger)
        {
            try
            {
                DependencyResolver.ResolveSingle<NeedsBinauralDependencyAttribute, INotBinauralListener>(component, otherSide, logger: logger);
            }
            catch (UnknownComponentDependencyException exception)
            {
                logger?.LogMessage(LogLevel.Info, exception.Message);
            }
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
