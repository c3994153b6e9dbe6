/*
 * Exposes IParameterPropertyAndQuantizationAccess and lets callers replace the access it wraps
 * through UpdateAccess.
 */
namespace PRINOZO.Common.Parameters
{
    public interface
        IParameterPropertyAndQuantizationAccessWrapper: IParameterPropertyAndQuantizationAccess
    {
        void UpdateAccess(IParameterPropertyAndQuantizationAccess access);
    }
}
