/*
 * Base container that answers component queries by delegating to a DependencyResolvingContainer
 * built by the subclass's CreateCommandSet. That set is built lazily on first use, and
 * ReinitializeCommandSet swaps in a new lazy wrapper so the next query builds it again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.ComponentFramework
{
    public abstract class ComponentContainer : IComponentContainer
    {
        private Lazy<DependencyResolvingContainer> _commands;

        protected ComponentContainer()
        {
            // Only the Lazy wrapper is created here; CreateCommandSet does not run during base
            // construction but on the first read of Commands.
            ReinitializeCommandSet();
        }

        protected DependencyResolvingContainer Commands => _commands.Value;

        protected void ReinitializeCommandSet()
        {
            // Replacing the wrapper drops the built set for later queries, while a set already
            // returned by Commands stays with its holder.
            _commands = new Lazy<DependencyResolvingContainer>(CreateCommandSet);
        }

        protected abstract DependencyResolvingContainer CreateCommandSet();

        public T GetComponent<T>() where T : class
        {
            return Commands.GetComponent<T>();
        }

        public IEnumerable<T> GetComponentsOfType<T>() where T : class
        {
            // Filters by runtime type, so a component reaching T through a base class or interface
            // is included.
            return Commands.GetAvailableComponents().OfType<T>();
        }

        public IEnumerable<string> AvailableComponents
        {
            get { return Commands.GetAvailableComponentNames(); }
        }

        public bool IsComponentSupported<T>(bool includeHidden = false) where T : class
        {
            return Commands.Contains<T>(includeHidden);
        }

        public virtual bool IsComponentSupported(Type componentType, bool includeHidden = false)
        {
            return Commands.Contains(componentType, includeHidden);
        }

        public DependencyResolvingContainer BuildDependentCommandSet(object[] commands, ICategorizedLogger logger, object[] privateCommands = null)
        {
            return Commands.BuildDependentCollection(commands, privateCommands, logger);
        }

        public bool CanFulfillDependencies(Type typeNeedingDependencies)
        {
            return Commands.CanFulfillDependencies(typeNeedingDependencies);
        }

    }
}
