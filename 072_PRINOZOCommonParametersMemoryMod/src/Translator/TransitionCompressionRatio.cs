/*
 * Behaves exactly like NoiseCompressionRatio, under a separate type name for lookup.
 */
namespace PRINOZO.Common.Parameters.MemoryModel.Translator
{
    public class TransitionCompressionRatio : NoiseCompressionRatio
    {
    }
}
