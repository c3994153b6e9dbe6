using PRINOZO.TeldeLia.DataAccess;

namespace PRINOZO.CalteVo.FirmwareServices.ReceiverID.Factory
{
    /// <summary>
    /// Detects the receiver attached to a device and reads what it identifies as.
    /// </summary>
    public interface IReceiverInfoFeature
    {
        void DetectReceiverId();

        ResistiveIDResults GetReceiverInfo(ResistiveIDCatalog catalog);
    }
}
