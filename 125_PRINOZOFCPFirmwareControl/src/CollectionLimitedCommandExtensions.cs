using System.Linq;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.FCP.FirmwareControl
{
    public static class CollectionLimitedCommandExtensions
    {
        /// <summary>
        /// A command whose type or one of its interfaces is marked [HiddenCommand]: it stays in the
        /// collection to fulfil dependencies but is not offered as an available command.
        /// </summary>
        public static bool IsCollectionLimitedCommand(this object command)
        {
            var type = command.GetType();
            return type.IsDefined(typeof(HiddenCommandAttribute), true)
                   || type.GetInterfaces().Any(i => i.IsDefined(typeof(HiddenCommandAttribute), false));
        }
    }
}
