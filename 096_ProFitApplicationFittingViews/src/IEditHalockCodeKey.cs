/*
 * Declares a single operation for editing the HA lock code key.
 */
namespace ProFit.Application.FittingViews
{
    public interface IEditHALockCodeKey
    {
        void EditHALockCodeKey();
    }
}
