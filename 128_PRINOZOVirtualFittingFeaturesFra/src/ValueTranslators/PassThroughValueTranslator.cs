/*
 * Identity translator for one type T. It uses the upcasting translator's return-as-is Translate,
 * and the private constructor leaves Common as its only instance per T.
 */
using static PRINOZO.Common.Extensions.System.ThreadSafe;

namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public class PassThroughValueTranslator<T> : UpcastingValueTranslator<T, T>
    {
        private static PassThroughValueTranslator<T> _common;
        public static PassThroughValueTranslator<T> Common => LazyInit(ref _common, () => new PassThroughValueTranslator<T>());

        private PassThroughValueTranslator()
        {
        }
    }
}
