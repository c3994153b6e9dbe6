/*
 * Constant predicates. The overloads fit both Func<bool> and Func<object, bool>, such as the
 * availability and can-execute overrides that the button wrappers accept.
 */
namespace Zenrovio.Shared.Framework.MVVM
{
    public static class CommandUtils
    {
        public static bool AlwaysTrue()
        {
            return true;
        }

        public static bool AlwaysTrue(object commandParam)
        {
            return true;
        }

        public static bool AlwaysFalse()
        {
            return false;
        }

        public static bool AlwaysFalse(object commandParam)
        {
            return false;
        }

    }

}
