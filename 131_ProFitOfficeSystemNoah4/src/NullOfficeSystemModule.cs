/*
 * Minimal IModule holding an id and a name set at construction. Path is left unset, IMCServer is
 * null, Protocols returns a new empty list on each read, and IsSet always reports true.
 */
using System.Collections.Generic;

namespace ProFit.OfficeSystem.Noah4
{
    class NullOfficeSystemModule
        : IModule
    {
        public NullOfficeSystemModule(int moduleId, string name)
        {
            ModuleId = moduleId;
            Name = name;
        }

        public int ModuleId
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Path
        {
            get;
            set;
        }

        public string IMCServer => null;

        public List<IProtocol> Protocols => new List<IProtocol>();

        public void LaunchIMCModule(IIMCClient imcClient)
        {
        }

        public bool IsSet()
        {
            return true;
        }
    }
}
