/*
 * Adds an extension that reports a translator as linear only when its name is exactly "Linear",
 * compared case-sensitively.
 */
using CYNORIA.Translators;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    public static class CynoriaTranslatorExtensions
    {
        public static bool IsLinear(this CYNORIA.Translators.ITranslator cynoriaTranslator)
        {
            return cynoriaTranslator.Name == "Linear";
        }
    }
}
